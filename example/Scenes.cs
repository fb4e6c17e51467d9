// The host's scenes: the objects the scripts look up, named and set up as the Unity editor
// would have them. 1 world unit = 1 screen pixel, (0,0) at the screen centre. Clickable widgets take the
// next slot of a grid over the upper screen; lists and the board use the lower 480 pixels.
using System;
using System.Linq;
using UnityEngine;

public static partial class Host
{
	public static bool Ver3;
	const int UI = 5, TilesLayer = 8, CellsLayer = 9;
	static int slot;

	// An active object under parent (local origin), with the given components.
	static GameObject Obj(GameObject parent, string name, params Type[] comps)
	{
		var g = new GameObject(name) { layer = parent ? parent.layer : UI };
		if (parent) g.transform.SetParent(parent.transform, false);
		foreach (var t in comps) g.AddComponent(t);
		return g;
	}
	static T Add<T>(GameObject parent, string name) where T : Component => Obj(parent, name, typeof(T)).GetComponent<T>();
	static UILabel Label(GameObject parent, string name) => Add<UILabel>(parent, name);
	static UISprite Sprite(GameObject parent, string name) => Add<UISprite>(parent, name);
	static void Labels(GameObject parent, params string[] names) { foreach (var n in names) Label(parent, n); }
	static void Sprites(GameObject parent, params string[] names) { foreach (var n in names) Sprite(parent, n); }

	// A clickable widget at the next free grid slot, with a collider of its size.
	static GameObject Button(GameObject parent, string name, params Type[] comps)
	{
		var g = Obj(parent, name, comps.Length > 0 ? comps : new[] { typeof(UIButton) });
		int col = slot % 4, row = slot++ / 4;
		g.transform.position = new Vector3(-270 + 180 * col, 624 - 32 * row, 0);
		Collide(g, 170, 28);
		return g;
	}
	static GameObject Click(GameObject parent, string name) => Button(parent, name, typeof(ClickEventButton));
	static void Buttons(GameObject parent, params string[] names) { foreach (var n in names) Button(parent, n); }
	static void Clicks(GameObject parent, params string[] names) { foreach (var n in names) Click(parent, n); }
	static void Collide(GameObject g, float w, float h) => g.AddComponent<BoxCollider>().size = new Vector3(w, h, 0);
	// A one-clip animation that sends OnAnimationEnd after its length.
	static GameObject Animated(GameObject parent, string name, AnimationEventType type, float length, Type widget)
	{
		var g = Obj(parent, name, widget, typeof(AnimationEvent), typeof(Animator));
		g.GetComponent<AnimationEvent>().m_Type = type;
		g.GetComponent<Animator>().length = length;
		return g;
	}
	static GameObject Prefab(string name, params Type[] comps)
	{
		var g = Engine.Prefab(new GameObject(name) { layer = UI });
		foreach (var t in comps) g.AddComponent(t);
		return g;
	}
	// A scroll view (UIPanel clipped to a w x h view below its container's origin) and its scroll bar,
	// linked both ways as NGUI's scroll view links them: the bar follows the clip offset, and setting
	// the bar moves the list.
	static void ScrollList(GameObject container, string view, string bar, float w, float h, float itemHeight)
	{
		var panel = Add<UIPanel>(container, view);
		panel.baseClipRegion = new Vector4(0, -h / 2 + itemHeight / 2, w, h);
		var scrollBar = Add<UIScrollBar>(container, bar);
		float Range() => Mathf.Max(1, panel.transform.childCount * itemHeight - h);
		panel.onClipMove = p => scrollBar.value = -p.clipOffset.y / Range();
		EventDelegate.Add(scrollBar.onChange, () =>
		{
			float y = -scrollBar.value * Range();
			panel.transform.localPosition += new Vector3(0, panel.clipOffset.y - y, 0);
			panel.clipOffset = new Vector2(panel.clipOffset.x, y);
		});
		panel.gameObject.AddComponent<ShownToBar>().bar = scrollBar;
	}
	// As NGUI's scroll view, a list once shown tells its bar where it is (on the next frame, when the
	// panel that showed it is current), so the rows in view are made even if nothing scrolls.
	class ShownToBar : MonoBehaviour
	{
		public UIScrollBar bar;
		bool shown;
		void OnEnable() => shown = true;
		void Update()
		{
			if (shown) EventDelegate.Execute(bar.onChange);
			shown = false;
		}
	}

	// Scene 0: the loading screen.
	public static void LoadingScene()
	{
		Obj(null, "LoadScene", typeof(LoadScene));
		var root = Obj(null, "UI Root");
		Add<UISlider>(root, "StartLoadProgress");
		Label(root, "StartLoadLabel");
	}

	// Scene 1: the game.
	public static void GameScene()
	{
		var camera = Basics(Ver3, false);
		Obj(null, "PanelManager", typeof(PanelManager));
		var root = Obj(null, "UI Root");

		var p = Obj(root, "StartPanel", typeof(StartScene));
		Buttons(p, "StartBtnStart", "StartBtnExit", "StartFBloginBtn");
		var logo = Obj(p, "StartLogo", typeof(UISprite), typeof(Tween360Rotation)).GetComponent<Tween360Rotation>();
		logo.style = UITweener.Style.Loop;
		logo.duration = 4;
		logo.to = new Vector3(0, 0, -360);

		p = Obj(root, "UpdatePanel", typeof(UpdatePanel));
		Clicks(p, "UpdateBtnYes", "UpdateBtnNo");

		p = Obj(root, "LobbyPanel", typeof(LobbyPanel));
		Buttons(p, "LobbyBtnExit", "LobbyBtnNotice", "LobbyBtnOption", "LobbyBtnStart", "LobbyBtnTop10", "LobbyBtnMyRanking",
			"LobbyBtnRoulette", "LobbyBtnstingplus");
		for (int i = 2; i <= 10; i++) Button(p, "LobbyBtnTest" + i);
		Sprites(Obj(p, "RankStones"), "Top1", "Top2", "Top3");
		var view = Add<UIPanel>(Obj(p, "RankContainer"), "RankScrollView").gameObject;
		for (int i = 0; i < 10; i++)
		{
			var row = Obj(view, "Rank" + i);
			row.transform.localPosition = new Vector3(0, -40 * i, 0);
			Labels(row, "LobbyRanking", "LobbyName", "LobbyScore", "Level_Number_Label");
			Sprites(row, "LobbyFlag", "LobbyRank123", "Lo_ID_Img");
			Add<UITexture>(row, "LobbyImgID");
		}
		var noNet = Obj(p, "NoNet");
		Sprite(noNet, "LobbyFlag");
		Labels(noNet, "LobbyName", "LobbyScore");
		Labels(p, "LobbyLevelLabel", "LobbyExpLabel", "LobbyLifeLabel", "LobbyTimeLabel");
		Add<UIProgressBar>(p, "LobbyExpProgress");

		p = Obj(root, "ResultPanel", typeof(ResultPanel));
		Labels(p, "ResultToTalScore", "ResultScore", "ResultLevelBonus", "ResultHighScore", "ResultLevel", "ResultExpLabel");
		Add<UIProgressBar>(p, "ResultExpProgress");
		Label(Sprite(p, "ResultNewHighScoreBG").gameObject, "ResultNewHighScoreLabel");
		Clicks(p, "ResultBtnRetry", "ResultBtnRobby");

		p = Obj(root, "NoticePanel", typeof(NoticePanel));
		Clicks(p, "NoticeBtnClose", "NoticeBtnHome", "NoticeBtnHowto", "NoticeBtnPolicy", "NoticeBtnTerms", "NoticeBtnCredit");

		p = Obj(root, "OptionPanel", typeof(OptionPanel));
		Clicks(p, "OptionBtnClose", "OptionBtnOk", "OptionBtnBgm", "OptionBtnBgmDisable", "OptionBtnSound", "OptionBtnSoundDisable");
		IdAndCountry(p, "Option");
		Label(p, "OptionLabelVer");

		p = Obj(root, "CreditPanel", typeof(CreditPanel));
		Button(p, "CreditBtnClose");

		p = Obj(root, "NickPanel", typeof(NickPanel));
		IdAndCountry(p, "Nick");
		Click(p, "NickBtnOk");

		p = Obj(root, "HowToPanel", typeof(HowToPanel));
		Buttons(p, "HowToBtnClose", "HowToBtnEnd", "HowToBtnNext");
		Sprites(Obj(p, "HowToBGs"), "HowToPage1", "HowToPage2", "HowToPage3");

		p = Obj(root, "PausePanel", typeof(PausePanel));
		Clicks(p, "PauseBtnClose", "PauseBtnEnd", "PauseBtnPlay");

		p = Obj(root, "QuitPanel", typeof(QuitPanel));
		Clicks(p, "QuitBtnYes", "QuitBtnNo");

		p = Obj(root, "CountryPanel", typeof(CountryPanel));
		Click(p, "CountryBtnCancel");
		var item = ListItem("CountryItem");
		Sprite(item, "Flag");
		Label(item, "Name");
		p.GetComponent<CountryPanel>().m_pfCountryItem = item;
		ListContainer(p, "Country");

		Inventory(root);
		Purchase(root);

		p = Obj(root, "RoulettePanel", typeof(RoulettePanel));
		Sprites(p, "RouletteBoard", "RouletteSting");
		Buttons(p, "RouletteBtnSpin", "RouletteBtnSpinDimmed", "RouletteBtnGet", "RouletteBtnClose");
		Sprites(Obj(p, "RouletteGet"), "RouletteItem1", "RouletteItem2", "RouletteItem3");
		Labels(p, "RouletteMessageNormal", "RouletteMessageNoConnection");
		Labels(Obj(p, "RouletteMessageTime"), "Hour", "Minute", "Second");

		if (Ver3) MapList(root);
		Game(root, false);

		Label(root, "RootLabelMessage");
		for (int i = 0; i < 7; i++) Sprite(root, "InventoryItemIcon" + i).spriteName = ((ConstantObj.ItemPackageIndexes)i).ToString();	// by reward column
		Obj(root, "Cursor", typeof(UICursor)).GetComponent<UICursor>().uiCamera = camera;
	}

	// What both scenes start with: the UI camera (first, so UICamera handles input before the game's
	// scripts read it) and ConstantObj.
	static Camera Basics(bool ver3, bool edit)
	{
		slot = 0;
		var camera = Obj(null, "UI Camera", typeof(Camera), typeof(UICamera)).GetComponent<Camera>();
		camera.orthographicSize = Screen.height / 2f;
		Settings(ver3, edit);
		return camera;
	}

	// NickPanel/OptionPanel: the name input and label, and the country button whose first sprite and
	// label below it are the flag and the country name.
	static void IdAndCountry(GameObject p, string prefix)
	{
		Button(p, prefix + "InputID", typeof(UIInput));
		Label(p, prefix + "LabelID");
		var country = Click(p, prefix + "CountrySelected");
		Sprite(country, "Flag");
		Label(country, "Name");
	}

	// CountryContainer/MapListContainer in the lower screen: a 64-pixel row list, 4 rows in view.
	static void ListContainer(GameObject p, string prefix)
	{
		var c = Obj(p, prefix + "Container", typeof(UIWidget));
		c.transform.position = new Vector3(0, -280, 0);
		c.GetComponent<UIWidget>().height = 256;
		ScrollList(c, prefix + "ScrollView", prefix + "ScrollBar", 600, 256, 64);
	}

	// A list row: clickable at its root, whose widget (not a sprite nor a label, which the code would
	// take for the row's own) lifts it above the board for clicks.
	static GameObject ListItem(string name)
	{
		var item = Prefab(name, typeof(ClickEventButton), typeof(UIWidget));
		item.GetComponent<UIWidget>().depth = 50;
		Collide(item, 400, 56);
		return item;
	}

	static void MapList(GameObject root)
	{
		var p = Obj(root, "MapListPanel", typeof(MapListPanel));
		Click(p, "MapListBtnCancel");
		var item = ListItem("MapListItem");
		Label(item, "Name");
		p.GetComponent<MapListPanel>().m_pfMapListItem = item;
		ListContainer(p, "MapList");
	}

	static void Inventory(GameObject root)
	{
		var p = Obj(root, "InventoryPanel", typeof(InventoryPanel));
		Buttons(p, "InvenBtnBack", "InvenBtnStart");
		var online = Obj(p, "InventoryOnline");
		Label(p, "InventoryOffline");
		for (int i = 0; i < 6; i++)
		{
			Sprite(online, "InvenIcon" + i).spriteName = ((ConstantObj.InGameItems)i).ToString();
			// The toggle before the button: it flips first, then a counted item's click sets it checked.
			var toggle = Button(online, "InvenToggle" + i, typeof(UIToggle), typeof(UIButton));
			Button(toggle, "PurchaseButton");
			Label(toggle, "Label");
			Label(online, "InvenExplainItem" + (i + 1));
		}
		Sprite(online, "InvenExplainIcon");
		for (int i = 0; i < 3; i++) Label(Button(online, "InvenSelectedItem" + i, typeof(UIButton), typeof(UISprite)), "Count");
	}

	static void Purchase(GameObject root)
	{
		var p = Obj(root, "PurchasePanel", typeof(PurchasePanel));
		Button(p, "PurchaseButtonExit");
		Label(Button(p, "PurchaseOneButton"), "Price");
		Label(Button(p, "PurchasePackageButton"), "Price");
		Buttons(p, "PurchaseTest0", "PurchaseTest1");
		for (int i = 0; i < 4; i++)
		{
			var items = Obj(p, "PurchaseItems" + i);
			if (i < 2)
			{
				Obj(items, "Title", typeof(UILabel), typeof(UILocalize));
				Obj(items, "Content", typeof(UILabel), typeof(UILocalize));
			}
			foreach (var icon in i < 2 ? new[] { "Icon" } : Enumerable.Range(1, i).Select(k => "Icon" + k))
				Label(Sprite(items, icon).gameObject, "Count");
		}
	}

	// GamePanel with its board roots (edit: the map editor's, which needs no item icons nor countdown).
	static void Game(GameObject root, bool edit)
	{
		var p = Obj(root, "GamePanel", typeof(GamePanel));
		foreach (var (name, layer) in new[] { ("Tiles", TilesLayer), ("Cells", CellsLayer) })
		{
			var board = Obj(p, name);
			board.layer = layer;
			board.transform.position = new Vector3(0, -400, 0);
		}
		Obj(p, "GameFrontAniRoot").transform.position = new Vector3(0, -400, 0);
		Labels(p, "GameLabelScore", "GameLabelTime", "GameTurn", "GameLabelShuffle");
		Click(p, "GameBtnPause");
		for (int i = 0; i < 8; i++) Sprite(p, "GameComboBG" + i);
		Add<UIProgressBar>(p, "GameTimeProgress");
		Add<UIProgressBar>(p, "GameTimeBeeProgress");
		Animated(p, "Game321Go", AnimationEventType.DeActive, 3, typeof(UISprite));
		Animated(p, "GameOver", AnimationEventType.None, 2, typeof(UISprite));
		Animated(p, "GameAdd5Sec", AnimationEventType.DeActive, 1, typeof(UILabel));
		Sprites(p, "GamePlus5Off", "GamePlus5On");
		if (!edit) Sprites(p, "GameCombNormal", "GameCombTwinkle");
		for (int i = 0; i < 6 && !edit; i++) Sprite(p, "GameItemIcon" + i).spriteName = ((ConstantObj.InGameItems)i).ToString();
		for (int i = 0; i < 3; i++) Label(Button(p, "GameItem" + i, typeof(UIButton), typeof(UISprite)), "Count");
	}

	static CellBombType Bomb(CellType type) => type switch
	{
		CellType.ClockBomb => CellBombType.CLOCK_BOMB,
		CellType.DotBomb => CellBombType.DOT_BOMB,
		CellType.ClearBomb => CellBombType.CLEAR_BOMB,
		_ => CellBombType.NONE
	};

	// ConstantObj as the inspector fills it: prefabs, sounds, pick mask, spacings and mode flags.
	static void Settings(bool ver3, bool edit)
	{
		var c = Obj(null, "ConstantObj", typeof(ConstantObj)).GetComponent<ConstantObj>();
		c.m_bVer3 = ver3;
		c.m_bEditMode = edit;
		c.m_maskPick = 1 << TilesLayer;
		c.m_rowSpacing = 59.76f;
		c.m_colSpacing = 52.56f;
		c.m_TopSpacing = c.m_LeftSpacing = 0;
		for (int i = 0; i < c.m_pfTilePrefab.Length; i++)
		{
			var t = c.m_pfTilePrefab[i] = Prefab("Tile" + (TileType)i, typeof(UISprite), typeof(UIButton), typeof(BoardTile));
			t.tag = "BoardTile";
			t.GetComponent<UISprite>().depth = 10;
			t.GetComponent<BoardTile>().m_NormalTileType = (TileType)i;
			Collide(t, 52, 58);
		}
		for (int i = 0; i < c.m_pfCellPrefab.Length; i++)
		{
			var g = c.m_pfCellPrefab[i] = Prefab("Cell" + (CellType)i, typeof(UISprite), typeof(UIButton), typeof(BoardCell));
			g.GetComponent<UISprite>().depth = 20;
			var cell = g.GetComponent<BoardCell>();
			cell.m_cellType = (CellType)i;
			cell.m_bombType = Bomb((CellType)i);
			Collide(g, 48, 48);
		}
		c.m_pfDirPrefab = Prefab("CellDir", typeof(UISprite), typeof(BoardCellDir));
		c.m_pfCirclePrefab = Prefab("CellCircle", typeof(UISprite), typeof(BoardCellDir));
		c.m_pfCellScore = Prefab("CellScore");
		Animated(c.m_pfCellScore, "Score", AnimationEventType.DestroyParent, 0.5f, typeof(UILabel));
		c.m_pfBombScore = Prefab("BombScore");
		Animated(c.m_pfBombScore, "Score", AnimationEventType.DestroyParent, 0.5f, typeof(UILabel));
		c.m_pfComboAni = Prefab("ComboAni");
		Animated(c.m_pfComboAni, "Combo", AnimationEventType.DestroyParent, 1, typeof(UILabel));
		c.m_pfLastBombBonusAni = Prefab("LastBombBonusAni");
		Animated(c.m_pfLastBombBonusAni, "Bonus", AnimationEventType.DestroyParent, 1, typeof(UISprite));
		for (int i = 0; i < c.m_sounds.Length; i++)
		{
			var name = ((Sounds)i).ToString().Substring("Sounds_".Length);
			c.m_sounds[i] = Obj(c.gameObject, name, typeof(AudioSource), typeof(SoundContainer)).GetComponent<SoundContainer>();
			c.m_sounds[i].m_audioClips = new[] { new AudioClip(name) };
		}
	}
}
