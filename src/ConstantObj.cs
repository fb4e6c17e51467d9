/*
 * Holds one scene component, reached through GetInstance, which caches the first ConstantObj it
 * finds and creates a bare one if the scene has none, plus static tables that the game reads by
 * index. Instance fields are per-scene settings that the host's Settings fills when it builds a
 * scene; static fields belong to the type, so they outlive scene loads. Several tables are
 * parallel and must keep the same order and length: item arrays by InGameItems, shop arrays by row
 * of g_nItemRewords in BillItems order, and the two country arrays by position.
 */
using UnityEngine;
using System.Linq;

/// <summary>
/// Scene object holding what the inspector fills (prefabs, sounds, pick mask, board spacings, mode
/// flags), plus the game's static settings and tables.
/// </summary>
public class ConstantObj : MonoBehaviour {

	/// <summary>
	/// Unity's null check also holds for a destroyed component, so after the scene's object is
	/// destroyed the next GetInstance call searches again.
	/// </summary>
	static ConstantObj s_Instance = null;
	static public ConstantObj GetInstance() {
		if ( s_Instance == null ) {
			s_Instance = FindObjectOfType(typeof(ConstantObj)) as ConstantObj;
			if ( s_Instance == null )
				s_Instance = new GameObject("ConstantObj").AddComponent<ConstantObj>();
		}
		return s_Instance;
	}

	// Set in the inspector
	public GameObject[] m_pfTilePrefab = new GameObject[(int)TileType.Wilt + 1];	// by TileType
	/// <summary>
	/// Likewise one slot per CellType value from 0 through RandC14.
	/// </summary>
	public GameObject[] m_pfCellPrefab = new GameObject[(int)CellType.RandC14 + 1];	// by CellType
	public GameObject m_pfDirPrefab, m_pfCirclePrefab;		// line and circle bomb markers
	public GameObject m_pfCellScore, m_pfBombScore;			// score labels
	public GameObject m_pfComboAni, m_pfLastBombBonusAni;
	/// <summary>
	/// Sounds_MAX sets the length, so Sounds values below it index this array.
	/// </summary>
	public SoundContainer[] m_sounds = new SoundContainer[(int)Sounds.Sounds_MAX];	// by Sounds, entries may be null
	/// <summary>
	/// Bit n selects layer n; the host sets 1 &lt;&lt; 8, so the raycast hits only the tiles'
	/// layer.
	/// </summary>
	public int m_maskPick;									// layer mask of the board raycast
	/// <summary>
	/// These defaults are the same values Settings assigns.
	/// </summary>
	public float m_rowSpacing = 59.76f, m_colSpacing = 52.56f;	// BoardController.ChangeSpacing4RowCol resets them per board
	public float m_TopSpacing = 0f, m_LeftSpacing = 0f;
	public bool m_bVer3 = false;							// map stages (ver3) instead of random boards
	public bool m_bEditMode = false;						// set by MapEditorPanel

	// Build switches
	public static string VERSION = "1.0.0";
	public static bool VERSION_UPDATE = false;		// true skips the store version check
	public static bool FACEBOOK_USAGE = true;
	public static bool g_bIsIAP = true;				// false shows the purchase test buttons
	public static bool NOTIFICATION_ENABLED = true;
	public static bool DEBUG_BUILD = false;
	public static bool IsRealServer = false;
	public static bool m_bNormal = true;			// lobby login/logout test buttons follow the login state

	// Board
	public static Vector3 bombDirOffset = Vector3.zero;
	public static Vector3 circleBombDirOffset = Vector3.zero;
	public static Vector3 showScoreLabel = new Vector3(0f, 30f, 0f);
	public static int[] DivideCounts = { 6, 5, 4, 3, 3, 2, 2, 2, 2 };	// frames per row of a legacy drop
	public static int[] CrystalBall = { 5, 10, 15, 20, 25 };			// combos that each queue one clock bomb
	/// <summary>
	/// Worked example: combo 15 is not below 10 but is below 20, so it scores ADDRATE_COMBO[1], 120
	/// percent; combo 5 gives 100, and combo 30 or more gives 200.
	/// </summary>
	public static int[] ADDRATE_BY_COMBO_TIER = { 10, 20, 30 };		// combo below tier i scores ADDRATE_COMBO[i]
	public static int[] ADDRATE_COMBO = { 100, 120, 150, 200 };		// percent; the last one above every tier

	// Levels: index is the level (1 to 100)
	public static int[] LEVEL_EXIT = Enumerable.Range(0, 100).Select(i => 100 * (i + 1)).ToArray();	// exp to leave a level
	/// <summary>
	/// 101 entries, index i holding i / 100: index 0 is 0, index 50 is 0.5, index 100 is 1.
	/// </summary>
	public static float[] STAGE_BONUS = Enumerable.Range(0, 101).Select(i => i / 100f).ToArray();	// score bonus rate, 1% a level
	/// <summary>
	/// Ten ascending thresholds.
	/// </summary>
	public static int[] rankTable = { 100, 500, 1000, 2000, 3000, 4000, 5000, 6000, 8000, 10000 };	// ten-thousandths of all users

	// Items: inventory and in-play order
	public enum InGameItems { Shuffle, Line, Combo, Hint, Time, Box }
	public enum Items { ShuffleItem, LineItem, ComboItem, HintItem, Add10Second, Box }
	public enum InGameItemTypes { Fixed, Toggle }	// Fixed: counted, used by a click in play; Toggle: on for one stage
	/// <summary>
	/// Shuffle and Line are Fixed; Combo, Hint, Time and Box are Toggle.
	/// </summary>
	public static InGameItemTypes[] ItemTypes = { InGameItemTypes.Fixed, InGameItemTypes.Fixed, InGameItemTypes.Toggle, InGameItemTypes.Toggle, InGameItemTypes.Toggle, InGameItemTypes.Toggle };
	/// <summary>
	/// Only the four Toggle items have a non-zero price here.
	/// </summary>
	public static int[] ITEM_PRICE = { 0, 0, 1, 1, 1, 1 };		// non-zero: consumed when the stage starts
	/// <summary>
	/// Shuffle and Line can be held up to 3 times, the others once.
	/// </summary>
	public static int[] MaxItemCounts = { 3, 3, 1, 1, 1, 1 };

	// Shop: a product per row of g_nItemRewords, columns in ItemPackageIndexes order.
	// Rows 0-6 single items, 7-12 one-reward, 13-20 two-reward, 21-27 three-reward bundles, 28 everything.
	public enum ItemPackageIndexes { Life, Shuffle, Time, Combo, Hint, Line, Box }
	/// <summary>
	/// 29 members, one per reward row: 7 singles, 6 packs, Bundle13 to Bundle27 named after their
	/// row numbers, and AllInOne as row 28.
	/// </summary>
	public enum BillItems { Life, Shuffle, Time, Combo, Hint, Line, Box, ShufflePack, TimePack, ComboPack, HintPack, LinePack, BoxPack,
		Bundle13, Bundle14, Bundle15, Bundle16, Bundle17, Bundle18, Bundle19, Bundle20,
		Bundle21, Bundle22, Bundle23, Bundle24, Bundle25, Bundle26, Bundle27, AllInOne }
	/// <summary>
	/// Row r holds the counts that product r grants, one column per ItemPackageIndexes value: row
	/// 14 gives 5 Shuffle and 5 Time, and row 28 gives 10 of each.
	/// </summary>
	public static int[,] g_nItemRewords = {
		{ 5, 0, 0, 0, 0, 0, 0 }, { 0, 3, 0, 0, 0, 0, 0 }, { 0, 0, 3, 0, 0, 0, 0 }, { 0, 0, 0, 3, 0, 0, 0 }, { 0, 0, 0, 0, 3, 0, 0 }, { 0, 0, 0, 0, 0, 3, 0 }, { 0, 0, 0, 0, 0, 0, 3 },
		{ 0, 10, 0, 0, 0, 0, 0 }, { 0, 0, 10, 0, 0, 0, 0 }, { 0, 0, 0, 10, 0, 0, 0 }, { 0, 0, 0, 0, 10, 0, 0 }, { 0, 0, 0, 0, 0, 10, 0 }, { 0, 0, 0, 0, 0, 0, 10 },
		{ 5, 5, 0, 0, 0, 0, 0 }, { 0, 5, 5, 0, 0, 0, 0 }, { 0, 0, 5, 5, 0, 0, 0 }, { 0, 0, 0, 5, 5, 0, 0 }, { 0, 0, 0, 0, 5, 5, 0 }, { 0, 0, 0, 0, 0, 5, 5 }, { 5, 0, 0, 0, 0, 0, 5 }, { 5, 0, 5, 0, 0, 0, 0 },
		{ 5, 5, 0, 5, 0, 0, 0 }, { 0, 5, 5, 0, 5, 0, 0 }, { 0, 0, 5, 5, 0, 5, 0 }, { 0, 0, 0, 5, 5, 0, 5 }, { 5, 0, 0, 0, 5, 5, 0 }, { 0, 5, 0, 0, 0, 5, 5 }, { 5, 0, 5, 0, 0, 0, 5 },
		{ 10, 10, 10, 10, 10, 10, 10 } };
	/// <summary>
	/// The store product IDs for rows 0 to 28; the D2 format pads to two digits, so row 7 is
	/// "item07".
	/// </summary>
	public static string[] productIDList = Enumerable.Range(0, 29).Select(i => "item" + i.ToString("D2")).ToArray();
	/// <summary>
	/// One price per row, in productIDList order, grouped by the row ranges above.
	/// </summary>
	public static string[] priceList = { "$0.99", "$0.99", "$0.99", "$0.99", "$0.99", "$0.99", "$0.99", "$1.99", "$1.99", "$1.99", "$1.99", "$1.99", "$1.99",
		"$2.99", "$2.99", "$2.99", "$2.99", "$2.99", "$2.99", "$2.99", "$2.99", "$3.99", "$3.99", "$3.99", "$3.99", "$3.99", "$3.99", "$3.99", "$4.99" };	// the store's prices replace them
	/// <summary>
	/// Same row order: ItemName00 to ItemName28, with matching help keys on the next line.
	/// </summary>
	public static string[] g_sItemNames = Enumerable.Range(0, 29).Select(i => "ItemName" + i.ToString("D2")).ToArray();	// Localization keys
	public static string[] g_sHelpMessage = Enumerable.Range(0, 29).Select(i => "ItemHelp" + i.ToString("D2")).ToArray();

	// Roulette: 12 sectors, columns in ItemPackageIndexes order
	public static int[,] g_nRouletteReward = {
		{ 1, 0, 0, 0, 0, 0, 0 }, { 0, 1, 0, 0, 0, 0, 0 }, { 0, 0, 1, 0, 0, 0, 0 }, { 0, 0, 0, 1, 0, 0, 0 }, { 0, 0, 0, 0, 1, 0, 0 }, { 0, 0, 0, 0, 0, 1, 0 },
		{ 0, 0, 0, 0, 0, 0, 1 }, { 2, 0, 0, 0, 0, 0, 0 }, { 0, 1, 0, 0, 0, 1, 0 }, { 0, 0, 0, 1, 1, 0, 0 }, { 0, 0, 1, 0, 0, 0, 1 }, { 1, 1, 1, 0, 0, 0, 0 } };

	// Countries: ISO 3166-1 alpha-2 codes in lower case (as a SIM reports them; also the flag sprite names)
	public static string[] COUNTRY_CODE = {
		"ad", "ae", "af", "ag", "ai", "al", "am", "ao", "aq", "ar", "as", "at", "au", "aw", "ax", "az", "ba", "bb",
		"bd", "be", "bf", "bg", "bh", "bi", "bj", "bl", "bm", "bn", "bo", "bq", "br", "bs", "bt", "bv", "bw", "by",
		"bz", "ca", "cc", "cd", "cf", "cg", "ch", "ci", "ck", "cl", "cm", "cn", "co", "cr", "cu", "cv", "cw", "cx",
		"cy", "cz", "de", "dj", "dk", "dm", "do", "dz", "ec", "ee", "eg", "eh", "er", "es", "et", "fi", "fj", "fk",
		"fm", "fo", "fr", "ga", "gb", "gd", "ge", "gf", "gg", "gh", "gi", "gl", "gm", "gn", "gp", "gq", "gr", "gs",
		"gt", "gu", "gw", "gy", "hk", "hm", "hn", "hr", "ht", "hu", "id", "ie", "il", "im", "in", "io", "iq", "ir",
		"is", "it", "je", "jm", "jo", "jp", "ke", "kg", "kh", "ki", "km", "kn", "kp", "kr", "kw", "ky", "kz", "la",
		"lb", "lc", "li", "lk", "lr", "ls", "lt", "lu", "lv", "ly", "ma", "mc", "md", "me", "mf", "mg", "mh", "mk",
		"ml", "mm", "mn", "mo", "mp", "mq", "mr", "ms", "mt", "mu", "mv", "mw", "mx", "my", "mz", "na", "nc", "ne",
		"nf", "ng", "ni", "nl", "no", "np", "nr", "nu", "nz", "om", "pa", "pe", "pf", "pg", "ph", "pk", "pl", "pm",
		"pn", "pr", "ps", "pt", "pw", "py", "qa", "re", "ro", "rs", "ru", "rw", "sa", "sb", "sc", "sd", "se", "sg",
		"sh", "si", "sj", "sk", "sl", "sm", "sn", "so", "sr", "ss", "st", "sv", "sx", "sy", "sz", "tc", "td", "tf",
		"tg", "th", "tj", "tk", "tl", "tm", "tn", "to", "tr", "tt", "tv", "tw", "tz", "ua", "ug", "um", "us", "uy",
		"uz", "va", "vc", "ve", "vg", "vi", "vn", "vu", "wf", "ws", "ye", "yt", "za", "zm", "zw" };
	/// <summary>
	/// Entry i names the country whose code is COUNTRY_CODE[i], so the two arrays must keep the
	/// same length and order.
	/// </summary>
	public static string[] COUNTRY_NAME = {
		"Andorra", "United Arab Emirates", "Afghanistan", "Antigua and Barbuda", "Anguilla", "Albania", "Armenia",
		"Angola", "Antarctica", "Argentina", "American Samoa", "Austria", "Australia", "Aruba", "Åland Islands",
		"Azerbaijan", "Bosnia and Herzegovina", "Barbados", "Bangladesh", "Belgium", "Burkina Faso", "Bulgaria",
		"Bahrain", "Burundi", "Benin", "Saint Barthélemy", "Bermuda", "Brunei Darussalam",
		"Bolivia, Plurinational State of", "Bonaire, Sint Eustatius and Saba", "Brazil", "Bahamas", "Bhutan",
		"Bouvet Island", "Botswana", "Belarus", "Belize", "Canada", "Cocos (Keeling) Islands",
		"Congo, The Democratic Republic of the", "Central African Republic", "Congo", "Switzerland", "Côte d'Ivoire",
		"Cook Islands", "Chile", "Cameroon", "China", "Colombia", "Costa Rica", "Cuba", "Cabo Verde", "Curaçao",
		"Christmas Island", "Cyprus", "Czechia", "Germany", "Djibouti", "Denmark", "Dominica", "Dominican Republic",
		"Algeria", "Ecuador", "Estonia", "Egypt", "Western Sahara", "Eritrea", "Spain", "Ethiopia", "Finland", "Fiji",
		"Falkland Islands (Malvinas)", "Micronesia, Federated States of", "Faroe Islands", "France", "Gabon",
		"United Kingdom", "Grenada", "Georgia", "French Guiana", "Guernsey", "Ghana", "Gibraltar", "Greenland",
		"Gambia", "Guinea", "Guadeloupe", "Equatorial Guinea", "Greece",
		"South Georgia and the South Sandwich Islands", "Guatemala", "Guam", "Guinea-Bissau", "Guyana", "Hong Kong",
		"Heard Island and McDonald Islands", "Honduras", "Croatia", "Haiti", "Hungary", "Indonesia", "Ireland",
		"Israel", "Isle of Man", "India", "British Indian Ocean Territory", "Iraq", "Iran, Islamic Republic of",
		"Iceland", "Italy", "Jersey", "Jamaica", "Jordan", "Japan", "Kenya", "Kyrgyzstan", "Cambodia", "Kiribati",
		"Comoros", "Saint Kitts and Nevis", "Korea, Democratic People's Republic of", "Korea, Republic of", "Kuwait",
		"Cayman Islands", "Kazakhstan", "Lao People's Democratic Republic", "Lebanon", "Saint Lucia", "Liechtenstein",
		"Sri Lanka", "Liberia", "Lesotho", "Lithuania", "Luxembourg", "Latvia", "Libya", "Morocco", "Monaco",
		"Moldova, Republic of", "Montenegro", "Saint Martin (French part)", "Madagascar", "Marshall Islands",
		"North Macedonia", "Mali", "Myanmar", "Mongolia", "Macao", "Northern Mariana Islands", "Martinique",
		"Mauritania", "Montserrat", "Malta", "Mauritius", "Maldives", "Malawi", "Mexico", "Malaysia", "Mozambique",
		"Namibia", "New Caledonia", "Niger", "Norfolk Island", "Nigeria", "Nicaragua", "Netherlands", "Norway",
		"Nepal", "Nauru", "Niue", "New Zealand", "Oman", "Panama", "Peru", "French Polynesia", "Papua New Guinea",
		"Philippines", "Pakistan", "Poland", "Saint Pierre and Miquelon", "Pitcairn", "Puerto Rico",
		"Palestine, State of", "Portugal", "Palau", "Paraguay", "Qatar", "Réunion", "Romania", "Serbia",
		"Russian Federation", "Rwanda", "Saudi Arabia", "Solomon Islands", "Seychelles", "Sudan", "Sweden",
		"Singapore", "Saint Helena, Ascension and Tristan da Cunha", "Slovenia", "Svalbard and Jan Mayen", "Slovakia",
		"Sierra Leone", "San Marino", "Senegal", "Somalia", "Suriname", "South Sudan", "Sao Tome and Principe",
		"El Salvador", "Sint Maarten (Dutch part)", "Syrian Arab Republic", "Eswatini", "Turks and Caicos Islands",
		"Chad", "French Southern Territories", "Togo", "Thailand", "Tajikistan", "Tokelau", "Timor-Leste",
		"Turkmenistan", "Tunisia", "Tonga", "Türkiye", "Trinidad and Tobago", "Tuvalu", "Taiwan, Province of China",
		"Tanzania, United Republic of", "Ukraine", "Uganda", "United States Minor Outlying Islands", "United States",
		"Uruguay", "Uzbekistan", "Holy See (Vatican City State)", "Saint Vincent and the Grenadines",
		"Venezuela, Bolivarian Republic of", "Virgin Islands, British", "Virgin Islands, U.S.", "Viet Nam", "Vanuatu",
		"Wallis and Futuna", "Samoa", "Yemen", "Mayotte", "South Africa", "Zambia", "Zimbabwe" };
}
