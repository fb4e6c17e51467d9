/*
 * Runs the map editor as a single MonoBehaviour, found or created through GetInstance, that wires
 * its buttons, tab toggles and panels in Awake and then reacts to their NGUI callbacks. Map
 * settings move between the overview tab's inputs and the shared BoardCommon and MapDataManager
 * singletons: CheckMapVariables copies them out, and OnFileLoaded copies them back in. Board
 * clicks arrive through TileCellClicked and are routed by the selected tab either to replace a
 * tile or to edit a cell. Each edit keeps MapDataManager's block, board and bomb lists in step
 * with the objects on screen. BoardCommon.m_bRandomShowHide serves as the play-test-running flag
 * that Play, Stop and OnEndPlay check.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;



public class MapEditorPanel : MonoBehaviour
{
	private static MapEditorPanel m_instance = null;

	// Total Controls
	UIButton m_btnClose;
	UIButton m_btnPlay;
	UIButton m_btnStop, m_btnLoadMap;
	UILabel m_message;

	
	/// <summary>
	/// Values are used as indexes into m_TabPanels, so the child order under _MapTabPanels must
	/// follow this enum.
	/// </summary>
	enum TabEnums
	{
		OverView = 0,
		MapTile,
		StartCell,
		InPlay,		// Test play
		Ending,		// end mission msg
		XML			// xml edit
	};
	List<UIToggle> m_TabButtons = new List<UIToggle>();
	List<GameObject> m_TabPanels = new List<GameObject>();
	TabEnums m_TabSelected;
	/// <summary>
	/// Counts onChange events from the tab toggles until it first equals the number of tabs; see
	/// OnTabChanged.
	/// </summary>
	int m_clickCountForInitial = 0;

	/// <summary>
	/// Each value from Map7x7 on is the index of its label in s_MapSize and in the size popup,
	/// which is filled in that order; None stands for no size.
	/// </summary>
	enum MapSize
	{
		None = -1,
		Map7x7 = 0,
		Map7x9,
		Map7x11,
		Map9x9,
		Map9x11,
		Map5x5,
	};
	static string[] s_MapSize = {
		"7x7", "7x9", "7x11",
		"9x9", "9x11", "5x5"
	};

	/// <summary>
	/// Fills the cached instance on first use, first from any MapEditorPanel already in the scene,
	/// else by creating a new GameObject with one.
	/// </summary>
	public static MapEditorPanel GetInstance()
	{
		if (m_instance == null) {
			m_instance = FindObjectOfType(typeof(MapEditorPanel)) as MapEditorPanel;
			if (  m_instance == null )
			{
				m_instance = new GameObject("MapEditorPanel").AddComponent<MapEditorPanel>();
			}
		}
		return m_instance;
	}
	
	void Awake()
	{
		// Default
		ConstantObj.GetInstance().m_bEditMode = true;
		// Starts with the play-test flag cleared; OnClickedPlay, OnClickedStop and OnEndPlay all
		// read it.
		BoardCommon.GetInstance().m_bRandomShowHide = false;

		// Awake0OverView, Awake1MapTile and Awake2StartCell index m_TabPanels, so AwakeTotalPanels
		// must run first to fill it.
		AwakeTotalPanels();

		Awake0OverView();
		Awake1MapTile();
		Awake2StartCell();
	}
	void OnEnable()
	{
		// Keeps the map list hidden until the Load button shows it.
		MapListPanel.GetInstance().gameObject.SetActive(false);
	}

	public void SetMessage(string a_strMsg)
	{
		m_message.text = a_strMsg;
	}

	// Left TitleBar Button For Total
	void AwakeTotalPanels()
	{
		m_btnClose = GameObject.Find("MapBtnClose").GetComponent<UIButton>();
		EventDelegate.Add( m_btnClose.onClick, new EventDelegate.Callback(OnClickedBtnExit) );
		m_btnPlay = GameObject.Find("TestBtnPlay").GetComponent<UIButton>();
		EventDelegate.Add( m_btnPlay.onClick, new EventDelegate.Callback(OnClickedPlay));
		// Play and Stop start disabled; Remake or a successful file load enables Play.
		m_btnPlay.enabled = false;
		m_btnStop = GameObject.Find("TestBtnStop").GetComponent<UIButton>();
		EventDelegate.Add( m_btnStop.onClick, new EventDelegate.Callback(OnClickedStop));
		m_btnStop.enabled = false;
		m_message = GameObject.Find("MessageLabel").GetComponent<UILabel>();

		Transform tr1 = GameObject.Find("_MapTabBtns").transform;
		// Only children carrying a UIToggle become tab buttons, and each gets OnTabChanged as its
		// change handler.
		for (int i = 0; i < tr1.childCount; i++) {
			Transform child = tr1.GetChild(i);
			if (child.GetComponent<UIToggle>() == null)
				continue;
			m_TabButtons.Add(child.GetComponent<UIToggle>());
			int n = m_TabButtons.Count - 1;
			EventDelegate.Add(m_TabButtons[n].onChange, new EventDelegate.Callback(OnTabChanged));
		}

		Transform tr2 = GameObject.Find("_MapTabPanels").transform;
		// Every child becomes a panel and starts hidden, so panel i pairs with the i-th tab button
		// only if both parents list them in the same order.
		for (int i = 0; i < tr2.childCount; i++) {
			Transform child = tr2.GetChild(i);
			m_TabPanels.Add(child.gameObject);
			m_TabPanels[i].SetActive(false);
		}
	}
	void OnClickedBtnExit()
	{
		Application.Quit();
	}
	void OnClickedPlay()
	{
		// Ignores the click while a play test is already running.
		if ( BoardCommon.GetInstance().m_bRandomShowHide )
			return;
		BoardCommon.GetInstance().m_bRandomShowHide = true;
		m_btnPlay.enabled = false;	
		m_btnStop.enabled = true;
		// Pushes the overview inputs into BoardCommon before the test starts; a false result does
		// not stop the test, and fields that failed to parse are stored as 0.
		CheckMapVariables();

		BoardController.GetInstance().StartStage4PlayTest();
	}
	void OnClickedStop()
	{
		// Only asks the board to end the game; this method leaves the flag and buttons for
		// OnEndPlay to reset.
		if ( !BoardCommon.GetInstance().m_bRandomShowHide )
			return;
		BoardController.GetInstance().ShowGameEnd();
	}
	public void OnEndPlay()
	{
		// Acts only while a play test is running, so a repeated call does nothing.
		if ( !BoardCommon.GetInstance().m_bRandomShowHide )
			return;
		BoardCommon.GetInstance().m_bRandomShowHide = false;
		m_btnPlay.enabled = true;	
		m_btnStop.enabled = false;

		// Rebuilds the board objects from the stored tile types after the test.
		BoardController.GetInstance().CreateTileFromTiletypes();
	}
	void OnTabChanged()
	{
		// UIToggle.current is the toggle whose change fired this call; only its panel, and only
		// when it is now on, is shown, and every other panel is hidden.
		for( int i=0; i<m_TabButtons.Count; i++ )
		{
			ShowTabs(i, UIToggle.current == m_TabButtons[i] && UIToggle.current.value);
		}
		// One-time start-up selection: the extra increment moves the count past the number of tabs
		// so the branch cannot run again. With 6 tabs, the 6th event makes it 7 and turns tab 0
		// on; later events give 8, 9 and so on. The panel is activated directly, so m_TabSelected
		// is not set here.
		if (++m_clickCountForInitial == m_TabButtons.Count ) {
			m_clickCountForInitial++;
			m_TabButtons[0].value = true;
			m_TabPanels[0].SetActive(true);
		}
	}
	void ShowTabs(int a_index, bool bShow)
	{
		// Showing acts only on an inactive panel, so repeated events do not reapply the cell
		// visibility.
		if ( bShow )
		{
			if ( !m_TabPanels[a_index].activeSelf )
			{
				m_TabPanels[a_index].SetActive(bShow);
				m_TabSelected = (TabEnums)a_index;
				// The MapTile tab hides the board cells; every other tab shows them.
				if ( m_TabSelected == TabEnums.MapTile )
				{
					BoardCommon.GetInstance().ShowHideCells(false);
				}
				else
				{
					BoardCommon.GetInstance().ShowHideCells(true);
				}
			}
		}
		else if ( m_TabPanels[a_index].activeSelf )
			m_TabPanels[a_index].SetActive(bShow);
	}








	// TAB MapOverView
	// TAB MapOverView
	UIInput m_inputMapFilename;
	UIButton m_btnSave, m_btnLoad, m_btnOpenFolder, m_btnRemake;
	UIPopupList m_popSize;
	UIInput m_inputColors, m_inputLimit;
	UIPopupList m_popLimit;
	List<UIToggle> m_Missions = new List<UIToggle>();
	List<UIInput> m_MissionColors = new List<UIInput>();
	UIInput m_MissionScore;
	
	/// <summary>
	/// Finds the overview controls under the first tab panel by child name and wires the file
	/// buttons; Save stays disabled until a map is remade or loaded.
	/// </summary>
	void Awake0OverView()
	{
		Transform tr = m_TabPanels[0].transform;
		Transform one;
		// File
		Transform tr2 = tr.Find("MapFileName");
		m_inputMapFilename = tr2.GetComponent<UIInput>();
		m_btnLoad = tr2.Find("MapBtnLoad").GetComponent<UIButton>();
		EventDelegate.Add( m_btnLoad.onClick, new EventDelegate.Callback(OnClickedLoad));
		m_btnSave = tr2.Find("MapBtnSave").GetComponent<UIButton>();
		EventDelegate.Add( m_btnSave.onClick, new EventDelegate.Callback(OnClickedSave));
		m_btnSave.enabled = false;
		m_btnOpenFolder = tr2.Find("MapBtnFolder").GetComponent<UIButton>();
		EventDelegate.Add( m_btnOpenFolder.onClick, new EventDelegate.Callback(OnClickedOpenFolder));

		
		Transform tr3 = tr.Find("MapSize");
		m_popSize = tr3.Find("MapSizeType").GetComponent<UIPopupList>();
		// Popup items go in s_MapSize order, so an item's index is its MapSize value.
		for( int i=0; i<s_MapSize.Length; i++)
		{
			m_popSize.AddItem(s_MapSize[i]);
		}
		m_btnRemake = tr3.Find("MapBtnRemake").GetComponent<UIButton>();
		EventDelegate.Add( m_btnRemake.onClick, new EventDelegate.Callback(OnClickedMapRemake));

		Transform tr4 = tr.Find("MapInputColors");
		m_inputColors = tr4.GetComponent<UIInput>();
		m_inputColors.value = BoardCommon.GetInstance().m_nCellCount.ToString();

		
		Transform tr5 = tr.Find("MapLimit");
		m_popLimit = tr5.Find("MapLimitType").GetComponent<UIPopupList>();
		for(int i=0; i<MapPreferences.LimitType2Stirng.Length; i++)
		{
			m_popLimit.AddItem(MapPreferences.LimitType2Stirng[i]);
		}
		// m_eLimitType is used as an index into LimitType2Stirng, so the enum and the string array must
		// stay in the same order.
		m_popLimit.value = MapPreferences.LimitType2Stirng[(int)BoardCommon.GetInstance().m_eLimitType];
		m_inputLimit = tr5.Find("MapInputLimit").GetComponent<UIInput>();
		m_inputLimit.value = BoardCommon.GetInstance().m_nTimeLimit.ToString();

		// Mission
		one = tr.Find("MapMission");
		// Every child of MapMission is added in child order; CheckMapVariables and OnFileLoaded
		// turn a toggle's index into a MissionType and back.
		for( int i=0; i<one.childCount; i++)
		{
			m_Missions.Add( one.GetChild(i).GetComponent<UIToggle>() );
		}
		Transform tr6 = one.Find("ColorClear");
		for( int i=0; i<tr6.childCount; i++)
		{
			Transform child = tr6.GetChild(i);
			// Only children with exactly one child are read, and only when that child has a
			// UIInput; these are the color-mission inputs.
			if ( child.childCount != 1 )
				continue;
			UIInput input = child.GetChild(0).GetComponent<UIInput>();
			if ( input )
			{
				m_MissionColors.Add(input);
			}
		}
		
		// ScoreClear
		Transform tr7 = tr.Find("MapMissionScore");
		m_MissionScore = tr7.Find("Score0").GetComponent<UIInput>();
	}
	// OverView
	// OverView
	void OnClickedMapRemake()
	{
		// Remake enables Play and Save, then stores the current inputs and builds a blank map of
		// the selected size.
		m_btnPlay.enabled = true;
		m_btnSave.enabled = true;

		CheckMapVariables();
		// IndexOf gives the popup item's position, which is its MapSize value; an item not in the
		// list gives -1 and MakeMap does nothing.
		MakeMap( m_popSize.items.IndexOf(m_popSize.value));
	}
	MapSize m_mapSize;
	/// <summary>
	/// Sets the row and column counts for the size, e.g. index 1 is Map7x9, giving 7 rows and 9
	/// columns, then resets the three map lists to GetBoardSize entries and rebuilds the board. An
	/// index outside the six sizes returns before anything changes.
	/// </summary>
	void MakeMap(int a_sizeIndex)
	{
		switch( (MapSize)a_sizeIndex )
		{
		case MapSize.Map7x7:
			BoardCommon.GetInstance().m_nSizeRow = 7;
			BoardCommon.GetInstance().m_nSizeCol = 7;
			break;
		case MapSize.Map7x9:
			BoardCommon.GetInstance().m_nSizeRow = 7;
			BoardCommon.GetInstance().m_nSizeCol = 9;
			break;
		case MapSize.Map7x11:
			BoardCommon.GetInstance().m_nSizeRow = 7;
			BoardCommon.GetInstance().m_nSizeCol = 11;
			break;
		case MapSize.Map9x9:
			BoardCommon.GetInstance().m_nSizeRow = 9;
			BoardCommon.GetInstance().m_nSizeCol = 9;
			break;
		case MapSize.Map9x11:
			BoardCommon.GetInstance().m_nSizeRow = 9;
			BoardCommon.GetInstance().m_nSizeCol = 11;
			break;
		case MapSize.Map5x5:
			BoardCommon.GetInstance().m_nSizeRow = 5;
			BoardCommon.GetInstance().m_nSizeCol = 5;
			break;
		default:
			return;
		}
		m_mapSize = (MapSize)a_sizeIndex;
		// Spacing is recalculated for the new row and column counts before the lists are refilled.
		BoardController.GetInstance().ChangeSpacing4RowCol();
		// A fresh map has every tile Normal, every cell Random and no bombs.
		MapDataManager.GetInstance().mapBlockList.Clear();
		for( int i=0; i<BoardCommon.GetInstance().GetBoardSize(); i++ )
		{
			MapDataManager.GetInstance().mapBlockList.Add((int)TileType.Normal);
		}
		MapDataManager.GetInstance().mapBoardList.Clear();
		for( int i=0; i<BoardCommon.GetInstance().GetBoardSize(); i++ )
		{
			MapDataManager.GetInstance().mapBoardList.Add((int)CellType.Random);
		}
		MapDataManager.GetInstance().mapBombList.Clear();
		for( int i=0; i<BoardCommon.GetInstance().GetBoardSize(); i++ )
		{
			MapDataManager.GetInstance().mapBombList.Add((int)CellBombType.NONE);
		}
		BoardController.GetInstance().CreateTileFromTiletypes();
	}
	// Open Load List
	void OnClickedLoad()
	{
		// Only opens the list; the chosen file comes back through OnFileLoaded.
		MapListPanel.GetInstance().gameObject.SetActive(true);
	}
	// MapListPanel OnClickedMapList Callback
	public void OnFileLoaded()
	{
		// A block list that does not match the board size is discarded and the editor UI is left
		// as it was.
		if ( MapDataManager.GetInstance().mapBlockList.Count != BoardCommon.GetInstance().GetBoardSize() )
		{
			MapDataManager.GetInstance().mapBlockList.Clear();
			return;
		}
		m_btnPlay.enabled = true;
		m_btnSave.enabled = true;

		// m_mapSize
		switch( BoardCommon.GetInstance().m_nSizeRow )
		{
		case 7:
			switch( BoardCommon.GetInstance().m_nSizeCol )
			{
			case 7:	m_mapSize = MapSize.Map7x7;		break;
			case 9:	m_mapSize = MapSize.Map7x9;		break;
			case 11:	m_mapSize = MapSize.Map7x11;	break;
			default:	return;
			}
			break;
		case 9:
			switch( BoardCommon.GetInstance().m_nSizeCol )
			{
			case 9:	m_mapSize = MapSize.Map9x9;		break;
			case 11:	m_mapSize = MapSize.Map9x11;	break;
			default:	return;
			}
			break;
		case 5:
			switch( BoardCommon.GetInstance().m_nSizeCol )
			{
			case 5:	m_mapSize = MapSize.Map5x5;		break;
			default:	return;
			}
			break;
		default:	return;
		}
		m_popSize.value = s_MapSize[ (int)m_mapSize ];
		m_inputColors.value = BoardCommon.GetInstance().m_nCellCount.ToString();

		m_inputMapFilename.value = MapDataManager.GetInstance().loadMapFileName;
		m_popLimit.value = MapPreferences.LimitType2Stirng[ (int)BoardCommon.GetInstance().m_eLimitType ];
		m_inputLimit.value = BoardCommon.GetInstance().m_nTimeLimit.ToString();
		// m_eMissionType indexes the mission toggles directly, which assumes every MissionType
		// value has a matching toggle.
		m_Missions[ (int)BoardCommon.GetInstance().m_eMissionType ].value = true;
		// Every color input is reset to 0 first, so inputs beyond the loaded color list, or all of
		// them for other mission types, show 0.
		for( int i=0; i<m_MissionColors.Count; i++ )
		{
			m_MissionColors[i].value = "0";
		}
		switch( BoardCommon.GetInstance().m_eMissionType )
		{
		case MapPreferences.MissionType.Color:
			for( int i=0; i<m_MissionColors.Count && i < BoardCommon.GetInstance().m_arrColorsForMission.Count; i++ )
			{
				UIInput input = m_MissionColors[i];
				input.value = BoardCommon.GetInstance().m_arrColorsForMission[i].ToString();
			}
			break;
		}
		m_MissionScore.value = BoardCommon.GetInstance().m_nMissionScore.ToString();

		// Board and bomb lists that do not match the board size are rebuilt: cells from each
		// tile's type through GetCellType_DefendOnTile, bombs all NONE.
		if ( MapDataManager.GetInstance().mapBoardList.Count != BoardCommon.GetInstance().GetBoardSize() )
		{
			MapDataManager.GetInstance().mapBoardList.Clear();
			for( int i=0; i<BoardCommon.GetInstance().GetBoardSize(); i++ )
			{
				MapDataManager.GetInstance().mapBoardList.Add((int)( GetCellType_DefendOnTile( (TileType)MapDataManager.GetInstance().mapBlockList[i] ) ) );
			}
		}
		if ( MapDataManager.GetInstance().mapBombList.Count != BoardCommon.GetInstance().GetBoardSize() )
		{
			MapDataManager.GetInstance().mapBombList.Clear();
			for( int i=0; i<BoardCommon.GetInstance().GetBoardSize(); i++ )
			{
				MapDataManager.GetInstance().mapBombList.Add((int)CellBombType.NONE);
			}
		}
		BoardController.GetInstance().CreateTileFromTiletypes();
	}
	// File Save&Load
	bool CheckMapVariables()
	{
		// Copies every overview input into BoardCommon and m_strFilename even when a value fails
		// to parse; each error replaces the message, so only the last shows, and the result tells
		// whether all passed.
		bool bRet = true;
		SetMessage(string.Empty);

		// m_nCellCount
		int nValue = 0;
		// "Parse" and "TryParse" methods convert a string into a number, but "Parse" will throw an exception if it fails.
		if ( !int.TryParse(m_inputColors.value, out nValue) )
		{
			SetMessage("MapInputColors Error");
			bRet = false;
		}
		// TryParse leaves nValue at 0 on failure, so a bad entry is stored as 0.
		BoardCommon.GetInstance().m_nCellCount = nValue;

		// Only an empty filename is rejected, and it is still copied to m_strFilename.
		if ( m_inputMapFilename.value == string.Empty )
		{
			SetMessage("MapFileName is null");
			bRet = false;
		}
		m_strFilename = m_inputMapFilename.value;

		// The limit type is the selected item's index in the popup, which was filled from
		// LimitType2Stirng in enum order; a value not in the list gives -1.
		BoardCommon.GetInstance().m_eLimitType = (MapPreferences.LimitType)m_popLimit.items.IndexOf(m_popLimit.value);
		// nValue is reused here as a plain parse target for the limit count, and later for the
		// score.
		if ( !int.TryParse(m_inputLimit.value, out nValue) )
		{
			SetMessage("MapLimit s/turn Error");
			bRet = false;
		}
		BoardCommon.GetInstance().m_nTimeLimit = nValue;
		
		BoardCommon.GetInstance().m_eMissionType = MapPreferences.MissionType.None;
		// The first checked mission toggle wins and its index becomes the MissionType; with none
		// checked the type stays None.
		for( int i=0; i<m_Missions.Count; i++ )
		{
			if ( m_Missions[i].value )
			{
				BoardCommon.GetInstance().m_eMissionType = (MapPreferences.MissionType)i;
				break;
			}
		}
		// The color list is always cleared and refilled only for a Color mission, one entry per
		// color input, with 0 for any that fails to parse.
		BoardCommon.GetInstance().m_arrColorsForMission.Clear();
		switch( BoardCommon.GetInstance().m_eMissionType )
		{
		case MapPreferences.MissionType.Color:
			for( int i=0; i<m_MissionColors.Count; i++ )
			{
				int nMissionColor = 0;
				if ( !int.TryParse(m_MissionColors[i].value, out nMissionColor) )
				{
					SetMessage("MapMissionColors Error");
					bRet = false;
				}
				BoardCommon.GetInstance().m_arrColorsForMission.Add( nMissionColor );
			}
			break;
		}
		if ( !int.TryParse(m_MissionScore.value, out nValue) )
		{
			SetMessage("m_MissionScore Error");
			bRet = false;
		}
		BoardCommon.GetInstance().m_nMissionScore = nValue;

		if ( bRet )
			SetMessage(string.Empty);
		return bRet;
	}
	// String filename;
	string m_strFilename = string.Empty;
	/// <summary>
	/// Saves only when every input parsed and a filename is set, using the name CheckMapVariables
	/// just stored.
	/// </summary>
	void OnClickedSave()
	{
		if ( !CheckMapVariables() )
		{
			return;
		}
		MapDataManager.GetInstance().SaveMap( m_strFilename );
	}
	void OnClickedOpenFolder()
	{
		MapDataManager.ShowExplorerMapFolder();
	}




	/// <summary>
	/// Shows play-test mission progress. Web shows the first entry of listNextMissions, so that
	/// list must not be empty; Color lists every entry, e.g. 3 and 5 give Color [3][5]; other types
	/// show anything only when nMissionScore is not 0. A cleared mission shows textCleared instead.
	/// </summary>
	public void MissionItemChangedMessageOnPlay(bool bClear, List<int> listNextMissions, int nMissionScore)
	{
		const string textCleared = "Mission clear";
		StringBuilder sb = new StringBuilder();
		switch( BoardCommon.GetInstance().m_eMissionType )
		{
		case MapPreferences.MissionType.Web:
			if ( bClear )
			{
				SetMessage(textCleared);
			}
			else {
				SetMessage("Web " + listNextMissions[0]);
			}
			break;
		case MapPreferences.MissionType.Color:
			if ( bClear )
			{
				SetMessage(textCleared);
			}
			else {
				sb.Append("Color ");
				for( int i=0; i<listNextMissions.Count; i++ )
				{
					sb.Append("[");
					sb.Append(listNextMissions[i].ToString());
					sb.Append("]");
				}
				SetMessage(sb.ToString());
			}
			break;
		default:
			if ( nMissionScore != 0 )
			{
				if ( bClear )
				{
					SetMessage(textCleared);
				}
				else {
					SetMessage("Score " + nMissionScore);
				}
			}
			break;
		}
	}







	
	// TAB MapTile
	// TAB MapTile
	List<UIToggle> m_TileTypeToggles;
	TileType m_SelectedTileType = TileType.None;
	/// <summary>
	/// Collects the tile-type toggles under the second tab panel's TileType child; each toggle
	/// carries a BoardTile whose m_NormalTileType is the type it selects.
	/// </summary>
	void Awake1MapTile()
	{
		m_TileTypeToggles = new List<UIToggle>();
		Transform tr11 = m_TabPanels[1].transform.Find("TileType");
		for (int i = 0; i < tr11.childCount; i++) {
			Transform child = tr11.GetChild(i);
			if (child.GetComponent<UIToggle>() == null)
				continue;
			m_TileTypeToggles.Add(child.GetComponent<UIToggle>());
			EventDelegate.Add(m_TileTypeToggles[m_TileTypeToggles.Count-1].onChange, new EventDelegate.Callback(OnSelTileTypeChanged));
		}
	}
	void OnSelTileTypeChanged()
	{
		// Finds which toggle fired through UIToggle.current and takes its tile type.
		for (int i = 0; i < m_TileTypeToggles.Count; i++) {
			if ( UIToggle.current == m_TileTypeToggles[i] )
			{
				m_SelectedTileType = m_TileTypeToggles[i].GetComponent<BoardTile>().m_NormalTileType;
				break;
			}
		}
	}
	/// <summary>
	/// Replaces the clicked tile with a new one of the selected type at the same position and board
	/// index, records the type in mapBlockList, then resets the cell on that spot to the tile's
	/// cell type with no bomb.
	/// </summary>
	void GameTileClicked_Core(TileCellBase a_item)
	{
		// Nothing happens while the selected tile type is below zero.
		if ( m_SelectedTileType < 0 )
		{
			return;
		}
		int nIndex = a_item.GetBoardIndex();
		int nRow = a_item.GetBoardRow();
		int nColumn = a_item.GetBoardColumn();
		Vector3 v3Pos = a_item.transform.localPosition;
		// The old tile is read before SetTile replaces it, so its GameObject can still be
		// destroyed afterwards.
		BoardTile item = BoardCommon.GetInstance().GetTile(nIndex);
		
		BoardTile newItem = BoardCommon.GetInstance().GetNewTile( (int)m_SelectedTileType );
		newItem.transform.localPosition = v3Pos;
		newItem.SetBoardIndex( nIndex, nRow, nColumn );
		
		BoardCommon.GetInstance().SetTile( nIndex, newItem);
		
		MapDataManager.GetInstance().mapBlockList[nIndex] = (int)m_SelectedTileType;
		Destroy( item.gameObject );

		CellType eCellType = GetCellType_DefendOnTile(newItem.m_NormalTileType);
		ChangeCellDefendOnTile( eCellType, CellBombType.NONE, v3Pos, nIndex, nRow, nColumn);
	}






	/// <summary>
	/// Called for a clicked board button; UIButton.current is that button, and bTile picks whether
	/// its BoardTile or BoardCell is read. The MapTile tab replaces tiles, the StartCell tab edits
	/// cells, and any other tab ignores the click.
	/// </summary>
	public void TileCellClicked(bool bTile)
	{
		TileCellBase item = null;
		if ( bTile )
		{
			item = UIButton.current.GetComponent<BoardTile>();
		}
		else
		{
			item = UIButton.current.GetComponent<BoardCell>();
		}
		switch( m_TabSelected )
		{
		case TabEnums.MapTile:
			GameTileClicked_Core(item);
			break;
		case TabEnums.StartCell:
			GameCellClicked_Core(item);
			break;
		}

	}













	// TAB StartCell
	// TAB StartCell
	List<UIToggle> m_CellTypeToggles;

	/// <summary>
	/// Collects cell-type toggles two levels down under the third tab panel, skipping the child
	/// named _x; each toggle's BoardCellType gives both the cell type and the bomb type it selects.
	/// </summary>
	void Awake2StartCell()
	{
		m_CellTypeToggles = new List<UIToggle>();
		Transform tr21 = m_TabPanels[2].transform;
		
		for( int i=0; i<tr21.childCount; i++)
		{
			Transform child = tr21.GetChild(i);
			if ( child.name == "_x" )			continue;
			for (int j = 0; j < child.childCount; j++) {
				Transform grandChild = child.GetChild(j);
				if (grandChild.GetComponent<UIToggle>() == null)
					continue;
				m_CellTypeToggles.Add(grandChild.GetComponent<UIToggle>());
				EventDelegate.Add(m_CellTypeToggles[m_CellTypeToggles.Count-1].onChange, new EventDelegate.Callback(OnSelCellTypeChanged));
			}
		}
	}
	CellType m_eSelCell = CellType.None;
	CellBombType m_eSelCellBomb = CellBombType.NONE;
	void OnSelCellTypeChanged()
	{
		for (int i = 0; i < m_CellTypeToggles.Count; i++) {
			if ( UIToggle.current == m_CellTypeToggles[i] )
			{
				m_eSelCell = m_CellTypeToggles[i].GetComponent<BoardCellType>().m_cellType;
				m_eSelCellBomb = m_CellTypeToggles[i].GetComponent<BoardCellType>().m_bombType;
				break;
			}
		}
	}
	void GameCellClicked_Core(TileCellBase a_item)
	{
		// A toggle that sets neither a cell type nor a bomb type makes the click do nothing.
		if ( m_eSelCell == CellType.None && m_eSelCellBomb == CellBombType.NONE )
		{
			return;
		}
		int nIndex = a_item.GetBoardIndex();
		int nRow = a_item.GetBoardRow();
		int nColumn = a_item.GetBoardColumn();
		Vector3 v3Pos = a_item.transform.localPosition;
		
		ChangeCellDefendOnTile( m_eSelCell, m_eSelCellBomb, v3Pos, 
		                       nIndex, nRow, nColumn);
	}

	/// <summary>
	/// A new cell object replaces the old one only when the type differs and a cell type is
	/// given. Otherwise only the bomb type is changed, in place.
	/// </summary>
	void ChangeCellDefendOnTile(CellType a_eCellType, CellBombType a_eBombType, Vector3 a_v3Pos, int a_nIndex, int a_nRow, int a_nColumn)
	{
		BoardCell item = BoardCommon.GetInstance().GetCell(a_nIndex);
		// The replacing branch writes both the cell and bomb type into MapDataManager; in the
		// bomb-only branch this method writes no list itself.
		if ( item.m_cellType != a_eCellType && a_eCellType != CellType.None )
		{
			BoardCell newItem = BoardCommon.GetInstance().GetNewCell(a_eCellType);
			newItem.SetPosition( a_v3Pos );
			newItem.SetBoardIndex( a_nIndex, a_nRow, a_nColumn );
			BoardCommon.GetInstance().SetCell( newItem);
			MapDataManager.GetInstance().mapBoardList[a_nIndex] = (int)a_eCellType;
			MapDataManager.GetInstance().mapBombList[a_nIndex] = (int)a_eBombType;
			Destroy( item.gameObject );
		}
		else
		if ( item.m_bombType != a_eBombType )
		{
			BoardController.GetInstance().CellChangeToBomb(a_nIndex, item, a_eBombType);
		}
	}
	

	/// <summary>
	/// Web1 to Web5, No and Normal tiles all give a Random cell; every other tile type gives
	/// CellType.No.
	/// </summary>
	public CellType GetCellType_DefendOnTile(TileType a_eTile)
	{
		switch(a_eTile)
		{
		case TileType.Web1:		case TileType.Web2:		case TileType.Web3:		case TileType.Web4:		case TileType.Web5:
			return CellType.Random;
		case TileType.No:		case TileType.Normal:
			return CellType.Random;
		}
		return CellType.No;
	}



}
