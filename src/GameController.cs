/*
 * Connects saved player preferences, the in-memory PlayerData, the HttpSocket server layer and the
 * UI and sound managers through one MonoBehaviour singleton. Awake fills the rank slots and loads
 * the saved attributes into PlayerData and SoundManager. Changes to lives, level, experience, rank
 * and best score go through SetPlayerData, which writes the preference string first and then the
 * matching PlayerData field. Outgoing server traffic passes through AddPacket, which posts a login
 * packet first whenever HttpSocket is not logged in. HttpPacketDone and HttpPacketFail route each
 * result by packet type to the login, save, rank and version handlers, and StartLogin begins the
 * whole sequence.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;

/// <summary>
/// One leaderboard row; the parameterless constructor gives rankGap -1, zero rank and point, and
/// empty strings.
/// </summary>
public class RankData {
	/// <summary>
	/// Bucket index 0 to 9 that SetRanks7 derives from the rank relative to the total user count.
	/// </summary>
	public int 			rankGap;
	public int 			rank;
	public string	 	country;
	public string		nick;
	public int			point;
	public string		level;
	public string		time;

	public RankData() {
		this.rankGap	= -1;
		this.point = this.rank = 0;
		this.time = this.level = this.nick = this.country = string.Empty;
	}

	public RankData(int rankGap, int rank, string country, string nick, int point, string level, string time) {
		this.rankGap	= rankGap;
		this.rank		= rank;
		this.country 	= country;
		this.nick 		= nick;
		this.point 		= point;
		this.level 		= level;
		this.time		= time;
	}
}

public class GameController : MonoBehaviour {
	public enum PanelStartType {
		MapEdit,
		MapTest,
		Game,
	}

	/// <summary>
	/// 86400 seconds, the 24-hour window used by ComputeRouletteTime.
	/// </summary>
	private	const	double		DAY_TO_SECONDS 		= 24 * 60 * 60;

	private	static	GameController	instance 		= null;

	private	bool	_isBgmMute;
	private	bool	_isEffectMute;
	/// <summary>
	/// Chooses which request GetRank sends: the top list, or the data around the player's own rank.
	/// </summary>
	private	bool	_isTopRank = false;
	private PanelStartType			_panelStartType;

	/// <summary>
	/// Set true only at the end of Awake, after the saved attributes have been loaded.
	/// </summary>
	private bool	inited			= false;

	private string		_nick;
	private string		_country;
	/// <summary>
	/// Holds a DateTime.ToBinary value for the moment the roulette becomes available again, or 0.
	/// </summary>
	private long		_rouletteTime;
	
	public	int[]		m_StartingItems 	= new int[6];
	public	int[]		m_SelIndexes 		= new int[3];
	/// <summary>
	/// Ten display slots filled by SetRanks7; Awake puts a default RankData in each, so no entry is
	/// null.
	/// </summary>
	public	RankData[]	m_ranks7			= new RankData[10];
    /// <summary>
    /// Login parameter string built by the Login coroutine; AddPacket reuses it to log in before
    /// other packets, and it is empty until Login has built it.
    /// </summary>
    private string loginInfo = string.Empty;
	public string nick {
		get {
			return this._nick;
		}
		private set {
			this._nick	= value;
		}
	}

	public string country {
		get {
			return this._country;
		}

		private set {
			this._country = value;
		}
	}

	public long rouletteTime {
		get {
			return this._rouletteTime;
		}
		
		private set {
			this._rouletteTime	= value;
		}
	}

	/// <summary>
	/// Reuses an existing GameController in the scene if there is one, otherwise creates a new
	/// GameObject carrying one, and caches the result.
	/// </summary>
	public static GameController GetInstance() {
		if (instance == null) {
			instance = FindObjectOfType(typeof(GameController)) as GameController;
			if (instance == null)
				instance = (new GameObject("GameController")).AddComponent<GameController>();
		}

		return instance;
	}

	/// <summary>
	/// Returns an empty string while PhoneData is not initialised or the cached price for this item
	/// is empty.
	/// </summary>
	public string GetItemPrice(ConstantObj.BillItems item) {
		if (PhoneData.GetInstance().IsInited() == false || string.IsNullOrEmpty(ConstantObj.priceList[(int)item]))
			return string.Empty;

		return ConstantObj.priceList[(int)item];
	}

	/// <summary>
	/// Asks the platform for the price of the product at this index; does nothing until PhoneData
	/// is initialised.
	/// </summary>
	public void RetriveItemPrice(int itemPackageIndex) {
		if (PhoneData.GetInstance().IsInited() == true)
			PhoneData.GetInstance().InAppGetItemPrice(ConstantObj.productIDList[itemPackageIndex]);
	}

	public void BuyItem(int itemPackageIndex) {
		if (PhoneData.GetInstance().IsInited() == true)
			PhoneData.GetInstance().InAppBuyItem((ConstantObj.BillItems)itemPackageIndex);
	}

	/// <summary>
	/// Walks the seven reward columns of this package's row in g_nItemRewords and skips counts of
	/// zero or less. The Life column goes to AddLives, and each other column goes to AddItem with
	/// its matching item, which also posts a SAVE_ITEM packet. For example, a row with 3 in the
	/// Life column and zeros elsewhere only calls AddLives(3).
	/// </summary>
	public void PurchaseOk (int itemPackageIndex) {
		for (int j = 0; j < 7; ++j) {
			int count = ConstantObj.g_nItemRewords[itemPackageIndex, j];
			if (count <= 0)
				continue;

			switch ((ConstantObj.ItemPackageIndexes)j) {
				case ConstantObj.ItemPackageIndexes.Life:
					AddLives(count);
					break;
				case ConstantObj.ItemPackageIndexes.Shuffle:
					AddItem((int)ConstantObj.Items.ShuffleItem, count);
					break;
				case ConstantObj.ItemPackageIndexes.Time:
					AddItem((int)ConstantObj.Items.Add10Second, count);
					break;
				case ConstantObj.ItemPackageIndexes.Combo:
					AddItem((int)ConstantObj.Items.ComboItem, count);
					break;
				case ConstantObj.ItemPackageIndexes.Hint:
					AddItem((int)ConstantObj.Items.HintItem, count);
					break;
				case ConstantObj.ItemPackageIndexes.Line:
					AddItem((int)ConstantObj.Items.LineItem, count);
					break;
                case ConstantObj.ItemPackageIndexes.Box:
                    AddItem((int)ConstantObj.Items.Box, count);
                    break; 
			}
		}
	}

	/// <summary>
	/// Grants the package contents first, then closes the purchase panel.
	/// </summary>
	public void ItemConsumed(int itemPackageIndex) {
		PurchaseOk(itemPackageIndex);
		PanelManager.GetInstance().OnShowPurchasePanel (false, false, -1);
	}

	public bool IsBgmMute() {
		return this._isBgmMute;
	}

	public bool IsEffectMute() {
		return this._isEffectMute;
	}

    /// <summary>
    /// Each read passes the current value as its default, so a missing key leaves the field
    /// unchanged. Mute flags are stored as "1" or "0". int.Parse and long.Parse throw if a stored
    /// value is not numeric. Lives and life-up time are loaded before CheckAlarm so it works from
    /// the saved values, and stage and exp are loaded before CheckLevelExp.
    /// </summary>
    public void GetBoardAttributes()
    {
        this.nick = EncryptedPlayerPrefs.GetString (MapPreferences.mapPreferencesString [(int)MapPreferences.MapPreferencesEnum.Nickname], this.nick);
        this.country = EncryptedPlayerPrefs.GetString (MapPreferences.mapPreferencesString [(int)MapPreferences.MapPreferencesEnum.Country], this.country);
        this._isBgmMute = EncryptedPlayerPrefs.GetString (MapPreferences.mapPreferencesString [(int)MapPreferences.MapPreferencesEnum.BgmMute], "0") == "1";
        this._isEffectMute = EncryptedPlayerPrefs.GetString (MapPreferences.mapPreferencesString [(int)MapPreferences.MapPreferencesEnum.EffectMute], "0") == "1";

        SoundManager.GetInstance().BgmMute(_isBgmMute);
        SoundManager.GetInstance().EffectMute(_isEffectMute);

        PlayerData.GetInstance().hp = int.Parse(EncryptedPlayerPrefs.GetString(MapPreferences.mapPreferencesString[(int)MapPreferences.MapPreferencesEnum.Lifes], PlayerData.GetInstance().hp.ToString()));
        PlayerData.GetInstance().timeWhenServe = long.Parse(EncryptedPlayerPrefs.GetString(MapPreferences.mapPreferencesString[(int)MapPreferences.MapPreferencesEnum.LifeUpTime], PlayerData.GetInstance().timeWhenServe.ToString()));
        CheckAlarm();

        PlayerData.GetInstance().stage = int.Parse(EncryptedPlayerPrefs.GetString(MapPreferences.mapPreferencesString[(int)MapPreferences.MapPreferencesEnum.Level], PlayerData.GetInstance().stage.ToString()));
        PlayerData.GetInstance().exp = int.Parse(EncryptedPlayerPrefs.GetString(MapPreferences.mapPreferencesString[(int)MapPreferences.MapPreferencesEnum.Exp], PlayerData.GetInstance().exp.ToString()));
        PlayerData.GetInstance().myRank7 = int.Parse(EncryptedPlayerPrefs.GetString(MapPreferences.mapPreferencesString[(int)MapPreferences.MapPreferencesEnum.Rank7], PlayerData.GetInstance().myRank7.ToString()));
        PlayerData.GetInstance().bestScore7 = int.Parse (EncryptedPlayerPrefs.GetString (MapPreferences.mapPreferencesString [(int)MapPreferences.MapPreferencesEnum.Best7], PlayerData.GetInstance().bestScore7.ToString()));

        CheckLevelExp(PlayerData.GetInstance().stage, PlayerData.GetInstance().exp);
    }

	/// <summary>
	/// Always saves val.ToString(), then updates PlayerData only for the keys listed below; other
	/// keys, such as Nickname, are only stored. The unboxing casts need val boxed as int, or as
	/// long for LifeUpTime; otherwise InvalidCastException is thrown after the string has already
	/// been saved.
	/// </summary>
	public void SetPlayerData(MapPreferences.MapPreferencesEnum attrKey, object val) {
		EncryptedPlayerPrefs.SetString(MapPreferences.mapPreferencesString[(int)attrKey], val.ToString());

		switch (attrKey) {
		case MapPreferences.MapPreferencesEnum.Lifes:
			PlayerData.GetInstance().hp = (int)val;
			break;
		case MapPreferences.MapPreferencesEnum.LifeUpTime:
			PlayerData.GetInstance().timeWhenServe = (long)val;
			break;
		case MapPreferences.MapPreferencesEnum.Level:
			PlayerData.GetInstance().stage = (int)val;
			break;
		case MapPreferences.MapPreferencesEnum.Exp:
			PlayerData.GetInstance().exp = (int)val;
			break;
		case MapPreferences.MapPreferencesEnum.Rank7:
			PlayerData.GetInstance().myRank7 = (int)val;
			break;
		case MapPreferences.MapPreferencesEnum.Best7:
			PlayerData.GetInstance().bestScore7 = (int)val;
			break;
		}
	}

	/// <summary>
	/// Takes a snapshot of refreshLeftSecs, recomputes it, and only acts when notifications are
	/// enabled and the value changed. It releases the device alarm when the new value is 0,
	/// otherwise sets the alarm for the remaining seconds, and skips both while PhoneData is not
	/// initialised.
	/// </summary>
	public void CheckAlarm() {
		long lastCountingLife = PlayerData.GetInstance().refreshLeftSecs;
		PlayerData.GetInstance ().ComputeLeftSeconds ();
		if (ConstantObj.NOTIFICATION_ENABLED && lastCountingLife != PlayerData.GetInstance().refreshLeftSecs)
		{
			if (PlayerData.GetInstance().refreshLeftSecs == 0) {
				if (PhoneData.GetInstance().IsInited() == true)
					PhoneData.GetInstance().ReleaseAlarm();
			}
			else {
				if (PhoneData.GetInstance().IsInited() == true)
					PhoneData.GetInstance().SetAlarm(PlayerData.GetInstance().refreshLeftSecs);
			}
		}
	}

	/// <summary>
	/// Saves only when PlayerData reports a change; hp and timeWhenServe are saved together so the
	/// refill timer stays consistent with the life count.
	/// </summary>
	public void DecreaseLives() {
		if (PlayerData.GetInstance().DecreaseLives() == true) {
			SetPlayerData(MapPreferences.MapPreferencesEnum.Lifes, PlayerData.GetInstance().hp);
			SetPlayerData(MapPreferences.MapPreferencesEnum.LifeUpTime, PlayerData.GetInstance().timeWhenServe);
			CheckAlarm();
		}
	}

    public void AddLives(int cnt) {
		PlayerData.GetInstance().AddLives(cnt);
		SetPlayerData(MapPreferences.MapPreferencesEnum.Lifes, PlayerData.GetInstance().hp);
		SetPlayerData(MapPreferences.MapPreferencesEnum.LifeUpTime, PlayerData.GetInstance().timeWhenServe);
		CheckAlarm();
	}

	/// <summary>
	/// CheckLife fills remainedTime by reference; when it returns true, the changed hp and refill
	/// time are saved. Returns whatever string CheckLife wrote, or an empty string.
	/// </summary>
	public string	ComputeRemainedTime() {
		string remainedTime = string.Empty;
		if (PlayerData.GetInstance().CheckLife(ref remainedTime) == true) {
			SetPlayerData(MapPreferences.MapPreferencesEnum.Lifes, PlayerData.GetInstance().hp);
			SetPlayerData(MapPreferences.MapPreferencesEnum.LifeUpTime, PlayerData.GetInstance().timeWhenServe);
		}
		return remainedTime;
	}

	/// <summary>
	/// Levels stop at 100. While exp is strictly greater than LEVEL_EXIT[level], that amount is
	/// subtracted and the level goes up. For example, level 3 with exp 250, LEVEL_EXIT[3]=100 and
	/// LEVEL_EXIT[4]=200 gives level 4 with exp 150. Exp exactly equal to the threshold does not
	/// level up, and at level 100 or more nothing is saved.
	/// </summary>
	public void CheckLevelExp (int level, int exp) {
		if (level < 100) {
			while (level<100 && exp>ConstantObj.LEVEL_EXIT[level]) {
				exp -= ConstantObj.LEVEL_EXIT[level];
				++level;
			}
			SetPlayerData(MapPreferences.MapPreferencesEnum.Level, level);
			SetPlayerData(MapPreferences.MapPreferencesEnum.Exp, exp);
		}
	}

	/// <summary>
	/// Clamps a five-position window [rankMin, rankMax] to the list, reading the last entry's rank
	/// as the upper bound; the list must not be empty. A negative rankMin gives 0 to 4, capped at
	/// the last rank. A rankMax past the last rank moves the window to the end, so a last rank of
	/// 12 gives 8 to 12. With fewer than five entries the window runs from the first rank to the
	/// last.
	/// </summary>
	private void ComputeRanksLength(ArrayList _ranks, ref int rankMin, ref int rankMax) {
		if (rankMin < 0) {
			rankMin = 0;
			rankMax = 4;
			if (rankMax > ((RankData)_ranks[_ranks.Count - 1]).rank)
				rankMax = ((RankData)_ranks[_ranks.Count - 1]).rank;
		}
		else if (rankMax > ((RankData)_ranks[_ranks.Count - 1]).rank) {
			rankMax = ((RankData)_ranks[_ranks.Count - 1]).rank;
			rankMin = rankMax - 4;
			if (rankMin < 0)
				rankMin = 0;
		}
		else if (_ranks.Count < 5) {
			rankMin = ((RankData)_ranks[0]).rank;
			rankMax = ((RankData)_ranks[_ranks.Count - 1]).rank;
		}
	}

	/// <summary>
	/// Fills all ten slots. Entries that are missing or have a negative rank become placeholders
	/// with gap 9, rank -1, level "0" and time "0". The gap is the rank per ten thousand users,
	/// computed with 10000L to avoid int overflow; the first rankTable index whose value is at
	/// least that number is used, and 9 if none is. For example, rank 50 of 1000 users gives 500.
	/// GetTotUser must not be zero.
	/// </summary>
	public void SetRanks7() {
		ArrayList _ranks = HttpSocket.GetInstance().GetRanks7();

		for (int i = 0; i < 10; ++i) {
			if (_ranks.Count > i && ((RankData)_ranks[i]).rank > -1) {
				int gap = (int)((((RankData)_ranks[i]).rank * 10000L) / HttpSocket.GetInstance().GetTotUser()); 
				int rankGap = 9;
				for (int j = 0; j < 10; ++j) {
					if (gap <= ConstantObj.rankTable[j]) {
						rankGap = j;
						break;
					}
				}

				// The slot refers to the same object as the list entry, so setting rankGap also
				// changes that entry.
				m_ranks7[i] = _ranks[i] as RankData;
				m_ranks7[i].rankGap = rankGap;
			}
			else {
				m_ranks7[i] = new RankData(9, -1, string.Empty, string.Empty, 0, "0", "0");
			}
		}

		// The lobby rebuilds its rank display only after all ten slots are set.
		PanelManager.GetInstance().lobbyPanel.MakeRanks();
	}

	/// <summary>
	/// An empty name is ignored, and a null name throws at Length. The name is saved before the
	/// optional re-login so the server receives it.
	/// </summary>
	public void SetNickName(string nick, bool toPost=true) {
		if (nick.Length == 0)
			return;
		
		this.nick = nick;
		EncryptedPlayerPrefs.SetString (MapPreferences.mapPreferencesString [(int)MapPreferences.MapPreferencesEnum.Nickname], this.nick);
		if (toPost)
			DoLogin();
	}

	/// <summary>
	/// Same pattern as SetNickName: ignore empty input, save, then optionally log in again.
	/// </summary>
	public void SetCountry(string country, bool refreshRank=true) {
		if (country.Length == 0)
			return;

		this.country = country;
		EncryptedPlayerPrefs.SetString (MapPreferences.mapPreferencesString [(int)MapPreferences.MapPreferencesEnum.Country], this.country);

		if (refreshRank)
			DoLogin();
	}

	/// <summary>
	/// Applies the new state to SoundManager and saves it as "1" or "0", the format
	/// GetBoardAttributes reads back.
	/// </summary>
	public void InvertBgmMute() {
		this._isBgmMute = !this._isBgmMute;

		SoundManager.GetInstance().BgmMute(this._isBgmMute);
		EncryptedPlayerPrefs.SetString(MapPreferences.mapPreferencesString[(int)MapPreferences.MapPreferencesEnum.BgmMute], this._isBgmMute ? "1" : "0");
	}

	public void InvertEffectMute() {
		this._isEffectMute = !this._isEffectMute;

		SoundManager.GetInstance().EffectMute(this._isEffectMute);
		EncryptedPlayerPrefs.SetString(MapPreferences.mapPreferencesString[(int)MapPreferences.MapPreferencesEnum.EffectMute], this._isEffectMute ? "1" : "0");
	}
	
	public bool IsTopRank() {
		return this._isTopRank;
	}

	/// <summary>
	/// Compares the server version with the built-in one, split on dots. Identical strings return
	/// false. A different number of parts, or any part that is not an integer, returns true.
	/// Otherwise the first part that differs decides. For example, "1.2.10" against "1.2.9" returns
	/// true, and "1.1.0" against "1.2" also returns true because the part counts differ.
	/// </summary>
	private bool NeedToUpdate() {
		string ver_new = HttpSocket.GetInstance().GetVersionString();
		string ver_cur = ConstantObj.VERSION;

		if (ver_new == ver_cur)
			return false;

		char[] seps = new char[] {'.'};
		string[] store_new = ver_new.Split(seps);
		string[] store_cur = ver_cur.Split(seps);
		int len_new = store_new.Length, len_cur = store_cur.Length;
		
		if (len_new != len_cur)
			return true;
		
		for (int i = 0; i < len_new; ++i) {
			int int_new = 0;
			int int_cur = 0;
			
			if (
				Int32.TryParse(store_new[i], out int_new) == false ||
				Int32.TryParse(store_cur[i], out int_cur) == false
			)
				return true;
			
			if (int_new > int_cur)
				return true;
			else if (int_new < int_cur)
				return false;
		}
		
		return false;
	}

	/// <summary>
	/// Unless VERSION_UPDATE is set, a newer server version stops every coroutine on this
	/// component, including a pending Login, and shows the update prompt.
	/// </summary>
	public void HttpVersionDone() {
		if ( ConstantObj.VERSION_UPDATE == false && NeedToUpdate() ) {
			StopAllCoroutines ();
			PanelManager.GetInstance().OnNeedUpdate();
		}
	}

	/// <summary>
	/// When HttpSocket is not logged in and this packet is not LOGIN, a login using loginInfo is
	/// posted ahead of it.
	/// </summary>
	public void AddPacket(HttpSocket.PacketType ptype, string parameter) {
		if (HttpSocket.GetInstance().isLogin == false && ptype != HttpSocket.PacketType.LOGIN)
			HttpSocket.GetInstance().POST(HttpSocket.PacketType.LOGIN, "P", loginInfo);
		HttpSocket.GetInstance().POST(ptype, "P", parameter);
	}

	/// <summary>
	/// Joins the parameters with commas before posting; for example ("k", "0", "9") becomes
	/// "k,0,9".
	/// </summary>
	public void AddPacket(HttpSocket.PacketType ptype, params string[] parameter) {
		System.Text.StringBuilder sb = new StringBuilder();
		for (int i=0; i<parameter.Length-1; ++i) {
			sb.Append(parameter[i]);
			sb.Append(",");
		}
		if (parameter.Length > 1)
			sb.Append(parameter[parameter.Length-1]);
		AddPacket(ptype, sb.ToString());
	}

	public void HttpPacketDone(HttpSocket.PacketType ptype) {
		HttpPacketResult(ptype, true);
	}

	public void HttpPacketFail(HttpSocket.PacketType ptype) {
		HttpPacketResult(ptype, false);
	}

	/// <summary>
	/// Failures produce no action for any type, SET_VERSION is ignored, and TOP rank results are
	/// told apart from DATA results by the flag passed to HttpRankDone.
	/// </summary>
	private	void HttpPacketResult (HttpSocket.PacketType ptype, bool success) {
		switch (ptype) {
		case HttpSocket.PacketType.LOGIN:
			if (success)
				HttpLoginDone();
			break;
		case HttpSocket.PacketType.SAVE_DATA:
			if (success)
				HttpSaveDone();
			break;
		case HttpSocket.PacketType.GET_RANK7_TOP:
		case HttpSocket.PacketType.GET_RANK9_TOP:
			if (success)
				HttpRankDone(true);
			break;
		case HttpSocket.PacketType.GET_RANK7_DATA:
		case HttpSocket.PacketType.GET_RANK9_DATA:
			if (success)
				HttpRankDone(false);
			break;
		case HttpSocket.PacketType.SET_VERSION:
			break;
		case HttpSocket.PacketType.GET_VERSION:
			if (success)
				HttpVersionDone();
			break;
		}
	}

	/// <summary>
	/// Seconds elapsed = server timestamp minus attention time, and the wait left is 86400 minus
	/// that. For example, an elapsed 3600 leaves 82800, stored as local now plus 82800 seconds.
	/// Equal timestamps, or a day or more elapsed, store 0.
	/// </summary>
	private void ComputeRouletteTime() {
		if (HttpSocket.GetInstance().timestampServer == HttpSocket.GetInstance().attentionTime) {
			this.rouletteTime = 0;
			return;
		}
		
		TimeSpan	ts	= new TimeSpan( 0, 0, (int)(HttpSocket.GetInstance().timestampServer - HttpSocket.GetInstance().attentionTime) );
		
		double	leftSecond = (DAY_TO_SECONDS - ts.TotalSeconds);
		if (leftSecond > 0) {
			DateTime dt = DateTime.Now;
			dt = dt.AddSeconds(leftSecond);
			this.rouletteTime = dt.ToBinary();
		}
		else {
			this.rouletteTime = 0;
		}
	}
	
	/// <summary>
	/// Sets the next roulette availability to 24 hours after the current local time.
	/// </summary>
	public void ComputeRouletteDone() {
		DateTime dt = DateTime.Now;
		dt = dt.AddDays(1.0);
		this.rouletteTime = dt.ToBinary();
	}
	
	public void DoLogin() {
		StartCoroutine("Login");
	}
	
	/// <summary>
	/// Sends a login only on Android; on other platforms it ends without posting. It polls every
	/// 0.1 s until PhoneData is ready, fills an empty country from the SIM and saves it, and, when
	/// Facebook is used, waits in 1 s steps for Facebook to initialise, plus one more second if an
	/// id exists. loginInfo is stored before posting so AddPacket can replay it later.
	/// </summary>
	private IEnumerator Login() {
		if (Application.platform == RuntimePlatform.Android) {
		    while (PhoneData.GetInstance().IsInited() == false)
		        yield return new WaitForSeconds(0.1f);

		    if (string.IsNullOrEmpty(this.country) == true) {
		        this.country = PhoneData.GetInstance().GetSimCountry();
		        EncryptedPlayerPrefs.SetString(MapPreferences.mapPreferencesString[(int)MapPreferences.MapPreferencesEnum.Country], this.country);
		    }
		    
		    if (ConstantObj.FACEBOOK_USAGE == true) {
		        while (FacebookManager.GetInstance().IsInited() == false)
		            yield return new WaitForSeconds(1);

		        if (FacebookManager.GetInstance().MyFacebookId != string.Empty) {
		            yield return new WaitForSeconds(1);
		        }
		    }
		    
		    StringBuilder sb = new StringBuilder();
		    
		    sb.Append(PhoneData.GetInstance().GetDeviceID());
		    sb.Append(",");
		    sb.Append(this.nick);
		    sb.Append(",");
            sb.Append("0");
		    sb.Append(",");
		    sb.Append(PhoneData.GetInstance().GetVersion());
		    sb.Append(",");
		    sb.Append(PhoneData.GetInstance().GetSimCountry());
		    sb.Append(",");
		    sb.Append(PhoneData.GetInstance().GetLocale());
		    sb.Append(",");
		    sb.Append(PhoneData.GetInstance().GetPhoneModel());
		    sb.Append(",");
		    sb.Append(PhoneData.GetInstance().GetAccounts());
		    sb.Append(",");
		    sb.Append(this.country);
		    sb.Append(",");
		    
		    long	userId = 0;
		    // The Facebook flag is "1" followed by the id only when the id parses as a long;
		    // otherwise it is "0" with a trailing comma.
		    if (ConstantObj.FACEBOOK_USAGE == true && long.TryParse(FacebookManager.GetInstance().MyFacebookId, out userId)) {
		        sb.Append("1");
		        sb.Append(",");
                sb.Append(FacebookManager.GetInstance().MyFacebookId);
		        loginInfo = sb.ToString();
		    }
		    else {
		        sb.Append("0");
		        sb.Append(",");
		        loginInfo = sb.ToString();
		    }
		    AddPacket(HttpSocket.PacketType.LOGIN, loginInfo);
		}
		yield return null;
	}

	/// <summary>
	/// Reconciles server and local progress. A higher server level replaces both level and exp; an
	/// equal level takes the server exp only if it is larger; a lower server level keeps local
	/// data. A higher server best score is adopted, while a higher local best is pushed to the
	/// board and sent to the server. Rank and items are requested afterwards.
	/// </summary>
	public void HttpLoginDone () {
		ComputeRouletteTime();
		
		if (HttpSocket.GetInstance().GetLevel() > PlayerData.GetInstance().stage) {
			SetPlayerData(MapPreferences.MapPreferencesEnum.Level, HttpSocket.GetInstance().GetLevel());
			SetPlayerData(MapPreferences.MapPreferencesEnum.Exp, HttpSocket.GetInstance().GetExp());
		}
		else if (HttpSocket.GetInstance().GetLevel() == PlayerData.GetInstance().stage) {
			if (HttpSocket.GetInstance().GetExp() > PlayerData.GetInstance().exp)
				SetPlayerData(MapPreferences.MapPreferencesEnum.Exp, HttpSocket.GetInstance().GetExp());
		}

		if (HttpSocket.GetInstance().GetBest7() > PlayerData.GetInstance().bestScore7) {
			SetPlayerData(MapPreferences.MapPreferencesEnum.Best7, HttpSocket.GetInstance().GetBest7());
		}
		else if (HttpSocket.GetInstance().GetBest7() < PlayerData.GetInstance().bestScore7) {
			BoardController.GetInstance().SetBest(PlayerData.GetInstance().bestScore7);
			SendPlayData ();
		}
		GetRank ();
		GetItems ();
	}

	/// <summary>
	/// Marks the rank as needing an update only when the mode actually changes, but always sends a
	/// new rank request.
	/// </summary>
	public void SwitchTopRank(bool isTop) {
		if ((HttpSocket.GetInstance() != null) && (this._isTopRank != isTop)) {
			HttpSocket.GetInstance().m_bRankNeedUpdate7 = true;
		}

		this._isTopRank = isTop;
		GetRank();
	}

	/// <summary>
	/// Sends the player key followed by "0","9" for the top list, or "0","0" for the player's own
	/// rank data.
	/// </summary>
	public void GetRank (bool toTop=false) {
		if (this._isTopRank || toTop)
			AddPacket(HttpSocket.PacketType.GET_RANK7_TOP, HttpSocket.GetInstance().GetPlayerKey(), "0", "9");
		else
			AddPacket(HttpSocket.PacketType.GET_RANK7_DATA, HttpSocket.GetInstance().GetPlayerKey(), "0", "0");
	}

	/// <summary>
	/// After a DATA response whose rank is below 5, the top list is requested as well. A TOP
	/// response passes true and never asks again, so the two requests cannot loop.
	/// </summary>
	public	void HttpRankDone (bool forceTop=false) {
		SetPlayerData(MapPreferences.MapPreferencesEnum.Rank7, HttpSocket.GetInstance ().GetRank7 ());
		SetRanks7 ();
		if (!forceTop && PlayerData.GetInstance().myRank7 < 5)
			GetRank(true);
	}

	/// <summary>
	/// Returns -1 while there is no HttpSocket instance.
	/// </summary>
	public int GetMyRank () {
		if (HttpSocket.GetInstance () == null)
			return -1;

		return PlayerData.GetInstance().myRank7;
	}

	/// <summary>
	/// When an update is pending, this starts a request but still returns the current slots at
	/// once; the slots change later through SetRanks7.
	/// </summary>
	public RankData[] GetRanks () {
		if (HttpSocket.GetInstance() != null && HttpSocket.GetInstance ().m_bRankNeedUpdate7)
			GetRank();

		return m_ranks7;
	}

	/// <summary>
	/// Builds a row for the local player with rank and gap 0, using the saved best score and stage.
	/// </summary>
	public RankData GetMyRankData () {
		return new RankData (0, 0, this.country, this.nick, PlayerData.GetInstance().bestScore7, PlayerData.GetInstance().stage.ToString(), PlayerData.GetInstance().playTime);
	}

	public	void	GetItems () {
		AddPacket(HttpSocket.PacketType.GET_ITEMS, HttpSocket.GetInstance().GetPlayerKey());
	}

	/// <summary>
	/// With backup, the local starting-item count is also decremented and repainted; the
	/// server-side count always drops by one.
	/// </summary>
	public void ConsumeItem(int itemIndex, bool backup=false) {
		if (backup) {
			m_StartingItems[itemIndex]--;
			GamePanel.GetInstance().RepaintItems();
		}
		DecreaseItem(itemIndex);
	}

	public void AddItem(int itemIndex, int amount=1) {
		SaveItemCounts(itemIndex, amount);
	}

	public void DecreaseItem(int itemIndex, int amount=-1) {
		SaveItemCounts(itemIndex, amount);
	}

	/// <summary>
	/// Adjusts the local count in HttpSocket immediately, then posts the change with a one-based,
	/// two-digit item id. For example, index 4 with amount -1 sends "05" and "-1".
	/// </summary>
	void SaveItemCounts(int itemIndex, int amount) {
		HttpSocket.GetInstance().m_Items[itemIndex] += amount;
		AddPacket(HttpSocket.PacketType.SAVE_ITEM, HttpSocket.GetInstance().GetPlayerKey(),
				       (itemIndex+1).ToString("D2"), amount.ToString());
	}

	public void SaveRewordCounts(string slots, string items) {
		AddPacket(HttpSocket.PacketType.SAVE_REWORD, HttpSocket.GetInstance().GetPlayerKey(), slots, items);
	}

	/// <summary>
	/// Fields sent in order: player key, board best score, empty field, "7", stage, exp.
	/// </summary>
	public	void SendPlayData() {
		AddPacket(HttpSocket.PacketType.SAVE_DATA, HttpSocket.GetInstance().GetPlayerKey(),
			BoardController.GetInstance().BestScore.ToString(),
			string.Empty, "7",
			PlayerData.GetInstance().stage.ToString(), PlayerData.GetInstance().exp.ToString());
	}

	/// <summary>
	/// Refreshes the rank after a confirmed save only if an update was flagged.
	/// </summary>
	public	void	HttpSaveDone() {
		if (HttpSocket.GetInstance().m_bRankNeedUpdate7)
			GetRank();
	}

	public	PanelStartType		GetPanelStartType() {
		return _panelStartType;
	}

	public void	SetPanelStartType(PanelStartType panelStartType) {
		_panelStartType	= panelStartType;
	}

    public bool IsInited() {
        return this.inited;
    }

    /// <summary>
    /// Destroying this component quits the application.
    /// </summary>
    public void OnDestroy() {
        Application.Quit();
    }
	
	/// <summary>
	/// Plays the lobby music, requests the server version, and starts Facebook so Login's wait loop
	/// can finish, then logs in.
	/// </summary>
	public void StartLogin() {
		SoundManager.GetInstance ().PlaySound (true, Sounds.Sounds_BG_lobby, true, 1f, 1f, true);
		// Getting real current version from http server.
		HttpSocket.GetInstance().GetVersion();
		if (ConstantObj.FACEBOOK_USAGE)
			FacebookManager.GetInstance().InitFacebook();
		
		DoLogin();
	}
	
	/// <summary>
	/// Fills the rank slots before loading saved attributes, and marks the component as initialised
	/// only after both.
	/// </summary>
	void Awake() {
		for (int i = 0; i < 10; ++i)
			m_ranks7[i] = new RankData();

		GetBoardAttributes();
		inited			= true;
	}

	/// <summary>
	/// Escape is handled as the device back button; on every other frame the board's idle update
	/// runs.
	/// </summary>
	void Update() {
		if (Input.GetKeyUp(KeyCode.Escape) == true) {
			// 실제 디바이스의 뒤로 가기 버튼 처리
			PanelManager.GetInstance().MoveBack();
		} else {
			BoardController.GetInstance().UpdateIdle ();
		}
	}
}
