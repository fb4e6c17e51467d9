// The menu screens, run as the example runs them (Host.Open, Host.Command), offline: the server
// address is a closed local port. What the game prints (URLs, sounds) is captured from the console.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Key = MapPreferences.MapPreferencesEnum;

public class MenuTests : TestHost
{
	/// <summary>
	/// Everything the game writes to Console during the test collects here, and console keeps the
	/// writer to put back.
	/// </summary>
	readonly StringWriter output = new StringWriter();
	readonly TextWriter console = Console.Out;

	/// <summary>
	/// Redirecting in the constructor means lines printed while the scene opens are captured too.
	/// </summary>
	public MenuTests() => Console.SetOut(output);

	public override void Dispose()
	{
		// Console is restored before base.Dispose and the error check, so a failing assertion
		// still leaves Console.Out as it was.
		Console.SetOut(console);
		base.Dispose();
		Assert.Empty(errors);
	}

	// The game opened (after a first run that saved this nickname, unless null), settled as the example settles it.
	static void Open(string nick = "Alice")
	{
		// The nickname is stored under the string at the enum's index in mapPreferencesString;
		// with null nothing is stored, and tests that pass null expect the nickname panel.
		if (nick != null) EncryptedPlayerPrefs.SetString(MapPreferences.mapPreferencesString[(int)Key.Nickname], nick);
		Host.Open("game");
		Engine.Run(0.5f);
	}
	// What the console got since the last call.
	string Printed() { string s = output.ToString(); output.GetStringBuilder().Clear(); return s; }
	/// <summary>
	/// This is read fresh from PanelManager on each use, so it shows the panel type at that moment.
	/// </summary>
	static PanelType Current => PanelManager.GetInstance().panelType;
	// The flag and name a country button (or NoNet) shows.
	static (string, string) Flag(string name) =>
		(GameObject.Find(name).GetComponentInChildren<UISprite>().spriteName, GameObject.Find(name).GetComponentInChildren<UILabel>().text);
	// Clicks the country row showing that flag, as `click CountryItem(Clone)#N` names it.
	static void ClickCountry(string code)
	{
		// Only active rows count, so the wanted country must be scrolled into view first, which is
		// why tests set CountryScrollBar before calling this.
		var rows = Engine.Objects.Where(o => o.activeInHierarchy && o.name == "CountryItem(Clone)").ToList();
		int n = rows.FindIndex(o => o.GetComponentInChildren<UISprite>().spriteName == code);
		Assert.True(n >= 0, code + " not in view");
		// The index is raised by one because the #N numbering starts at 1.
		Host.Command("click CountryItem(Clone)#" + (n + 1));
	}

	[Fact]
	public void StartScreenGoesToTheLobbyOrAsksToQuit()
	{
		Open();
		Do("click StartBtnExit");
		// Quit opens over Start and leaves Start shown beneath it.
		Assert.True(Shown("QuitPanel") && Shown("StartPanel"));
		Do("click QuitBtnNo");
		Assert.False(Shown("QuitPanel"));
		Assert.Equal(PanelType.Start, Current);
		Do("key escape");
		Assert.True(Shown("QuitPanel"));
		Do("click QuitBtnNo", "click StartBtnStart");
		Assert.True(Shown("LobbyPanel") && !Shown("StartPanel"));
		Do("click LobbyBtnExit", "click StartBtnExit", "click QuitBtnYes");
		Assert.True(Engine.QuitRequested);
	}

	[Fact]
	public void NicknameAndCountryAreSavedAndShownOnBothPanels()
	{
		Open(null);
		Assert.True(Shown("NickPanel"));
		Do("type NickInputID Alice");
		// Typing alone saves the nickname, before OK is pressed.
		Assert.Equal(("Alice", "Alice"), (GameController.GetInstance().nick, Saved(Key.Nickname)));
		Do("click NickCountrySelected", "wait 2", "type CountryScrollBar 0");
		// All 249 countries are children of the scroll view, though only the rows in view are
		// active.
		Assert.Equal(249, GameObject.Find("CountryScrollView").transform.childCount);
		ClickCountry("af");
		Assert.False(Shown("CountryPanel"));
		// Picking a country closes the list and returns control to the panel it was opened from,
		// here Nick and later Option.
		Assert.Equal(PanelType.Nick, Current);
		Assert.Equal("af", Saved(Key.Country));
		Assert.Equal(("af", "Afghanistan"), Flag("NickCountrySelected"));
		Do("click NickBtnOk");
		Assert.False(Shown("NickPanel"));

		Do("click StartBtnStart", "click LobbyBtnOption");
		Assert.Equal(("af", "Afghanistan"), Flag("OptionCountrySelected"));
		Do("click OptionCountrySelected", "wait 2", "type CountryScrollBar 1");
		ClickCountry("zw");
		Assert.True(Shown("OptionPanel") && !Shown("CountryPanel"));
		Assert.Equal(PanelType.Option, Current);
		Assert.Equal(("zw", "Zimbabwe"), Flag("OptionCountrySelected"));
		Assert.Equal("zw", GameController.GetInstance().country);
	}

	[Fact]
	public void LobbyShowsProgressLivesAndThePlayerOfflineAndOpensItsScreens()
	{
		// The progress is stored and then Restart runs, so the lobby must read it back from
		// storage.
		GameController.GetInstance().SetPlayerData(Key.Level, 2);
		GameController.GetInstance().SetPlayerData(Key.Exp, 150);
		Restart();
		Open();
		Do("click StartBtnStart");
		Assert.Equal(("2", "50.00%", 0.5f), (Text("LobbyLevelLabel"), Text("LobbyExpLabel"), GameObject.Find("LobbyExpProgress").GetComponent<UIProgressBar>().value));
		Assert.Equal(("5", "FULL"), (Text("LobbyLifeLabel"), Text("LobbyTimeLabel")));
		Assert.True(Shown("NoNet") && !Shown("RankContainer"));
		Assert.Equal(("us", "Alice"), Flag("NoNet"));
		// A life is taken directly, and one second later the refill countdown reads 11:58 or
		// 11:59, both accepted for rounding at the second's edge.
		GameController.GetInstance().DecreaseLives();
		Do("wait 1");
		Assert.Equal("4", Text("LobbyLifeLabel"));
		Assert.Matches("^11:5[89]$", Text("LobbyTimeLabel"));

		foreach (var (button, panel, close) in new[] { ("Notice", "NoticePanel", "NoticeBtnClose"),
			("Option", "OptionPanel", "OptionBtnClose"), ("Roulette", "RoulettePanel", "RouletteBtnClose") })
		{
			Do("click LobbyBtn" + button);
			Assert.True(Shown(panel), panel);
			Do("click " + close);
			Assert.False(Shown(panel), panel);
		}
		// This call clears earlier output, so the check below sees only what the Start click
		// printed.
		Printed();
		Do("click LobbyBtnStart");
		Assert.True(Shown("InventoryPanel"));
		Assert.Contains("sound play: Cell_ui", Printed());
		Do("click InvenBtnBack", "click LobbyBtnExit");
		Assert.True(Shown("StartPanel") && !Shown("LobbyPanel"));
	}

	[Fact]
	public void NoticeOpensLinksHowToPagesAndCredits()
	{
		Open();
		Do("click StartBtnStart", "click LobbyBtnNotice", "click NoticeBtnHome", "click NoticeBtnPolicy", "click NoticeBtnTerms");
		// Each URL is the part of an "OpenURL: " line after its 9 characters, and the three must
		// come in the order the buttons were clicked.
		Assert.Equal(new[] { "https://www.facebook.com/ExampleStudio", "http://services.gamestudio.example/privacy/privacy.html",
			"http://services.gamestudio.example/terms/terms.html" },
			Printed().Split('\n').Where(l => l.StartsWith("OpenURL: ")).Select(l => l.Substring(9).Trim()));
		Do("click NoticeBtnHowto");
		Assert.False(Shown("NoticePanel"));
		foreach (var page in new[] { "HowToPage1", "HowToPage2" })
		{
			// Pages 1 and 2 show Next and hide End; page 3 swaps them.
			Assert.True(Shown(page) && Shown("HowToBtnNext") && !Shown("HowToBtnEnd"), page);
			Do("click HowToBtnNext");
		}
		Assert.True(Shown("HowToPage3") && !Shown("HowToPage2") && Shown("HowToBtnEnd") && !Shown("HowToBtnNext"));
		Do("click HowToBtnEnd");
		Assert.False(Shown("HowToPanel"));
		Do("click LobbyBtnNotice", "click NoticeBtnHowto");
		Assert.True(Shown("HowToPage1"));	// reopened at the first page
		Do("click HowToBtnClose");
		Assert.False(Shown("HowToPanel"));
		Do("click LobbyBtnNotice", "click NoticeBtnCredit");
		Assert.True(Shown("CreditPanel") && !Shown("NoticePanel"));
		Do("click CreditBtnClose");
		Assert.False(Shown("CreditPanel"));
		Assert.Equal(PanelType.Lobby, Current);
	}

	[Fact]
	public void OptionTogglesReachTheSoundsAndPersist()
	{
		Open();
		Do("click StartBtnStart", "click LobbyBtnOption");
		Assert.Equal(ConstantObj.VERSION, Text("OptionLabelVer"));
		// Output is cleared so the stop line below can only come from the toggles.
		Printed();
		Do("click OptionBtnBgm", "click OptionBtnSound");
		Assert.Contains("sound stop: BG_lobby", Printed());
		Assert.True(Shown("OptionBtnBgmDisable") && !Shown("OptionBtnBgm") && Shown("OptionBtnSoundDisable") && !Shown("OptionBtnSound"));
		// Mute flags are saved as "1" at once, before OK.
		Assert.Equal(("1", "1"), (Saved(Key.BgmMute), Saved(Key.EffectMute)));
		Do("type OptionInputID Bob", "click OptionBtnOk", "click LobbyBtnStart");
		Assert.Equal("Bob", Saved(Key.Nickname));
		// Starting from the lobby printed no sound at all with effects muted.
		Assert.DoesNotContain("sound play", Printed());	// the effect is muted

		Restart();
		Open(null);
		// Open(null) keeps the saved nickname Bob, so the game opens straight at Start with the
		// saved mutes applied.
		Assert.DoesNotContain("sound play: BG_lobby", Printed());	// a muted track is not started
		Do("click StartBtnStart", "click LobbyBtnOption", "click OptionBtnBgmDisable", "click OptionBtnSoundDisable", "click OptionBtnOk", "click LobbyBtnStart");
		// Exactly two sound lines must appear, in this order, once both are unmuted.
		Assert.Equal(new[] { "sound play: BG_lobby", "sound play: Cell_ui" }, Printed().Split('\n').Where(l => l.StartsWith("sound")).Select(l => l.Trim()));
		Assert.Equal(("0", "0"), (Saved(Key.BgmMute), Saved(Key.EffectMute)));
	}

	[Theory]
	[InlineData(false, "https://play.google.com/store/apps/details?id=com.example.puzzlegame")]
	[InlineData(true, "https://play.google.com/store/apps/details?id=com.example.puzzlegame3")]
	public void UpdatePanelOpensTheStorePageOrAsksToQuit(bool ver3, string url)
	{
		// The server reports a version newer than the game's, so the update panel opens after the
		// 2-second wait.
		StartServer("9.0.0");
		Host.Ver3 = ver3;
		Open();
		Do("wait 2", "click UpdateBtnYes");
		// The newline is part of the check because the ver3 URL extends the other one; without it,
		// the false row would also pass on the ver3 URL.
		Assert.Contains("OpenURL: " + url + Environment.NewLine, Printed());
		Do("click UpdateBtnNo");
		Assert.True(Shown("QuitPanel"));
		Do("click QuitBtnNo");
		// Declining the quit returns to Update, not Start, and Update stays the current panel.
		Assert.True(Shown("UpdatePanel") && !Shown("QuitPanel"));
		Assert.Equal(PanelType.Update, Current);
		Do("click UpdateBtnNo", "click QuitBtnYes");
		Assert.True(Engine.QuitRequested);
	}

	[Fact]
	public void BackKeyStepsBackOnEachPanel()
	{
		Open(null);
		Do("click NickCountrySelected", "key escape");
		Assert.True(Shown("NickPanel") && !Shown("CountryPanel"));
		Do("type NickInputID Alice", "key escape");
		Assert.False(Shown("NickPanel"));
		Do("click StartBtnStart", "click LobbyBtnOption", "click OptionCountrySelected", "key escape");
		Assert.False(Shown("CountryPanel"));
		// The first row opens nothing of its own: Option is still up from the step before, and its
		// empty string splits into one empty command. The Credit row splits into two clicks.
		foreach (var (open, panel) in new[] { ("", "OptionPanel"), ("click LobbyBtnNotice", "NoticePanel"),
			("click LobbyBtnNotice,click NoticeBtnCredit", "CreditPanel") })
		{
			Do(open.Split(','));
			Assert.True(Shown(panel), panel);
			Do("key escape");
			Assert.False(Shown(panel), panel);
			// Escape from each, Credit included though it was opened from Notice, goes back to the
			// Lobby.
			Assert.Equal(PanelType.Lobby, Current);
		}
		Do("key escape");
		Assert.True(Shown("StartPanel") && !Shown("LobbyPanel"));
		Do("key escape");
		Assert.True(Shown("QuitPanel"));
	}

	[Fact]
	public void WhatWasSavedIsThereAtTheNextStart()
	{
		Open(null);
		Do("type NickInputID Alice", "click NickCountrySelected", "wait 2");
		ClickCountry("uy");
		Do("click NickBtnOk", "click StartBtnStart", "click LobbyBtnOption", "click OptionBtnBgm", "click OptionBtnOk");
		var gc = GameController.GetInstance();
		// A life and progress are changed directly after the UI steps, so all of it must be saved
		// by the time Restart runs.
		gc.DecreaseLives();
		gc.CheckLevelExp(3, 500);

		Restart();
		Open(null);
		Assert.True(Shown("StartPanel") && !Shown("NickPanel"));
		Do("click StartBtnStart");
		Assert.Equal(("uy", "Alice"), Flag("NoNet"));
		Assert.Equal(("4", "4", "20.00%"), (Text("LobbyLifeLabel"), Text("LobbyLevelLabel"), Text("LobbyExpLabel")));
		Do("click LobbyBtnOption");
		Assert.True(Shown("OptionBtnBgmDisable") && Shown("OptionBtnSound"));
		Assert.Equal(("Alice", ("uy", "Uruguay")), (Text("OptionLabelID"), Flag("OptionCountrySelected")));
	}

	[Fact]
	public void CursorFollowsThePointerAndTheLogoSpins()
	{
		Open();
		Do("click 100 200");
		var cursor = UICamera.mainCamera.WorldToScreenPoint(GameObject.Find("Cursor").transform.position);
		// The cursor's world position is projected back to the screen and rounded, so it must land
		// on the clicked point.
		Assert.Equal((100f, 200f), (Mathf.Round(cursor.x), Mathf.Round(cursor.y)));
		var logo = GameObject.Find("StartLogo").transform;
		float before = logo.localEulerAngles.z;
		Engine.Run(1);
		// The difference plus 360, modulo 360, measures a turn of decreasing z in the range 0 to
		// 360; for example, 10 before and 280 after gives 90, and 88 to 92 allows for frame
		// timing.
		Assert.InRange((before - logo.localEulerAngles.z + 360) % 360, 88, 92);	// a turn in 4 s
	}

	// Rules the screens rest on.

	[Fact]
	public void PlaceholderOrEmptyNicknameIsNeverSaved()
	{
		Open(null);
		Do("type NickInputID Put Your ID", "type NickInputID");
		// Neither the placeholder text nor an empty entry is saved, so nothing is stored yet.
		Assert.Null(Saved(Key.Nickname));
		Do("type NickInputID Alice", "click NickBtnOk", "click StartBtnStart", "click LobbyBtnOption", "type OptionInputID Put Your ID", "type OptionInputID");
		Assert.Equal(("Alice", "Alice"), (Saved(Key.Nickname), GameController.GetInstance().nick));
	}

	[Fact]
	public void OnlyThePanelOnTopTakesClicks()
	{
		Open(null);
		// The nickname panel is on top, so these clicks on Start reach neither Lobby nor Quit.
		Do("click StartBtnStart", "click StartBtnExit");
		Assert.True(Shown("StartPanel") && !Shown("LobbyPanel") && !Shown("QuitPanel"));
		// Notice opens over the Lobby, so the Lobby's Exit and Option clicks after it change
		// nothing.
		Do("type NickInputID Alice", "click NickBtnOk", "click StartBtnStart", "click LobbyBtnNotice", "click LobbyBtnExit", "click LobbyBtnOption");
		Assert.True(Shown("LobbyPanel") && !Shown("OptionPanel"));
		Assert.Equal(PanelType.Notice, Current);
	}

	[Theory]
	[InlineData("us", "us", "United States")]	// the list springs to the SIM's country
	[InlineData("xx", "ad", "")]				// not a listed country: no flag, the list at its top
	public void CountryListOpensAtTheSavedCountry(string sim, string firstInView, string name)
	{
		// No country is chosen here, so the SIM country decides the flag and where the list opens.
		AndroidActivity.Current.SimCountry = sim;
		Open();
		Do("click StartBtnStart", "click LobbyBtnOption", "click OptionCountrySelected", "wait 2");
		Assert.Equal(name, Flag("OptionCountrySelected").Item2);
		var inView = Engine.Objects.Where(o => o.activeInHierarchy && o.name == "CountryItem(Clone)")
			.Select(o => o.GetComponentInChildren<UISprite>().spriteName).ToList();
		Assert.Contains(firstInView, inView);
	}
}
