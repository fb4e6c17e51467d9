// The online jobs, run as the example runs them (Host.Open, Host.Command) against the game
// server stand-in started in-process on a free port; the stand-in's own Answer makes other players.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Key = MapPreferences.MapPreferencesEnum;

public class OnlineTests : TestHost
{
	/// <summary>
	/// Each test gets its own server before anything is opened.
	/// </summary>
	public OnlineTests() => StartServer();

	public override void Dispose()
	{
		base.Dispose();
		// Errors are asserted only after base.Dispose has run.
		Assert.Empty(errors);
	}

	/// <summary>
	/// The local player's device id, used when a record for this player is set up on the server.
	/// </summary>
	static string Me => AndroidActivity.Current.DeviceId;

	static GameObject Find(string path) => GameObject.Find(path);
	static UILabel Label(string path) => Find(path).GetComponent<UILabel>();
	static string Row(int i, string child) =>
		Find("Rank" + i + "/" + child) is GameObject g ? g.GetComponent<UILabel>()?.text ?? g.GetComponent<UISprite>().spriteName : null;

	[Fact]
	public void LoginTakesTheServerProgressAheadAndSendsBackABetterLocalBest()
	{
		// Positionally, the player has score 2000, level 5 and exp 30; the server's level beats
		// the local 3, while the local best of 9000 beats 2000 and is sent back.
		string key = Player(Me, "Alice", 2000, 5, 30);
		GameController.GetInstance().SetPlayerData(Key.Level, 3);
		GameController.GetInstance().SetPlayerData(Key.Best7, 9000);
		OpenLobby();
		var pd = PlayerData.GetInstance();
		Assert.Equal(key, HttpSocket.GetInstance().GetPlayerKey());
		Assert.Equal((5, 30, 9000), (pd.stage, pd.exp, pd.bestScore7));
		Assert.Equal("9000", Field(Reply("get_rank7_data", key + ",0,9"), "score"));
		Assert.Equal("5", Text("LobbyLevelLabel"));
	}

	[Theory]
	[InlineData("1.0.1", true)]
	[InlineData("1.0.0", false)]
	[InlineData("0.9.9", false)]
	public void OnlyANewerServerVersionOpensTheUpdatePanel(string version, bool update)
	{
		server.Version = version;
		Host.Open("game");
		// Three seconds allow the version check to finish; only 1.0.1 is newer than the game's own
		// 1.0.0, and equal or older versions go to Start.
		Engine.Run(3);
		Assert.Equal(update, Shown("UpdatePanel"));
		Assert.Equal(!update, Shown("StartPanel"));
	}

	[Fact]
	public void LobbyRankingSwitchesBetweenMyRankingAndTop10()
	{
		// The scores run from 1200 down to 100 in steps of 100, so P3 has 900 and ranks 4th.
		for (int i = 0; i < 12; i++)
			Player("dev" + i, "P" + i, 1200 - 100 * i, 2);
		string nameless = Player("devX", "", 540, country: "");	// no name nor chosen country: key and SIM flag
		// Seven players (1200 to 600) score above 550, so Alice ranks 8th and the nameless 540
		// ranks 9th; the window holds ranks 3 to 12, which puts Alice on row 5.
		Player(Me, "Alice", 550, 3);
		OpenLobby();
		Assert.True(Shown("RankContainer") && !Shown("NoNet"));
		// My ranking: ranks 3..12 (Alice the 8th), the 3rd with its medal
		Assert.Equal("3", Row(0, "LobbyRank123"));
		Assert.Null(Row(0, "LobbyRanking"));
		Assert.Equal(new[] { "4", "P3", "900", "2", "us" }, new[] { "LobbyRanking", "LobbyName", "LobbyScore", "Level_Number_Label", "LobbyFlag" }.Select(c => Row(1, c)));
		Assert.Equal(("8", "Alice", "550", "3"), (Row(5, "LobbyRanking"), Row(5, "LobbyName"), Row(5, "LobbyScore"), Row(5, "Level_Number_Label")));
		Assert.Equal((nameless, "kr"), (Row(6, "LobbyName"), Row(6, "LobbyFlag")));
		// Only the player's own row, row 5, has the larger score font.
		Assert.Equal(new[] { 22, 22, 22, 22, 22, 24, 22, 22, 22, 22 }, Enumerable.Range(0, 10).Select(i => Label("Rank" + i + "/LobbyScore").fontSize));

		Host.Command("click LobbyBtnTop10");
		Assert.Equal(UIButtonColor.State.Pressed, Find("LobbyBtnTop10").GetComponent<UIButton>().state);
		Assert.Equal(new[] { "1", "2", "3" }, Enumerable.Range(0, 3).Select(i => Row(i, "LobbyRank123")));
		Assert.Equal(("4", "P3"), (Row(3, "LobbyRanking"), Row(3, "LobbyName")));
		// In the top ten, Alice at rank 8 is on row 7 and keeps the larger font.
		Assert.Equal(("Alice", 24), (Row(7, "LobbyName"), Label("Rank7/LobbyScore").fontSize));

		Host.Command("click LobbyBtnMyRanking");
		Assert.Equal(("3", "Alice"), (Row(0, "LobbyRank123"), Row(5, "LobbyName")));
	}

	[Fact]
	public void WithoutAServerLobbyInventoryAndRouletteShowTheOfflineViews()
	{
		Connect(false);
		OpenLobby();
		Assert.True(Shown("NoNet") && !Shown("RankContainer"));	// the player's own entry (MenuTests checks it)
		Host.Command("click LobbyBtnRoulette");
		Assert.True(Shown("RouletteMessageNoConnection") && Shown("RouletteBtnSpinDimmed") && !Shown("RouletteBtnSpin"));
		Host.Command("click RouletteBtnClose");
		Host.Command("click LobbyBtnStart");
		Assert.True(Shown("InventoryOffline") && !Shown("InventoryOnline"));
	}

	[Fact]
	public void AFailedRequestGoesOfflineAndTheNextRequestLogsInAgain()
	{
		OpenLobby();
		// The server is cut off after the login, so the next request fails and drops isLogin.
		Connect(false);
		Host.Command("click LobbyBtnTop10");
		Assert.False(HttpSocket.GetInstance().isLogin);
		Connect(true);
		// With the server back, this request logs in again before fetching.
		Host.Command("click LobbyBtnMyRanking");
		Assert.True(HttpSocket.GetInstance().isLogin);
		Assert.Equal("Alice", Field(Reply("get_rank7_data", HttpSocket.GetInstance().GetPlayerKey() + ",0,9"), "name"));
	}

	[Fact]
	public void ARefusedLoginLeavesTheGameOfflineWithoutTakingItsReply()
	{
		AndroidActivity.Current.DeviceId = "";	// the stand-in answers Result='0'
		OpenLobby();
		Assert.False(HttpSocket.GetInstance().isLogin);
		Assert.Equal("", HttpSocket.GetInstance().GetPlayerKey());
		Assert.True(Shown("NoNet"));
		Host.Command("click LobbyBtnRoulette");
		Assert.True(Shown("RouletteMessageNoConnection"));
	}

	[Fact]
	public void InventoryShowsTheServerCountsAndSavesABuyAndAUse()
	{
		string key = Player(Me, "Alice");
		// Items 01 and 03 are set on the server before login, and the list below expects them in
		// toggles 0 and 2.
		Reply("save_item", key + ",01,2");
		Reply("save_item", key + ",03,1");
		OpenLobby();
		Host.Command("click LobbyBtnStart");
		Assert.Equal(new[] { "2", "0", "1", "0", "0", "0" }, Enumerable.Range(0, 6).Select(i => Text("InvenToggle" + i + "/Label")));

		AndroidActivity.Current.Paid = true;
		Host.Command("click PurchaseButton#1");	// Shuffle: three for one purchase
		Host.Command("click PurchaseOneButton");
		Assert.Equal("5", ServerItem(key, 1));
		// One purchase adds three to the two held, both on the server and on the label.
		Assert.Equal("5", Text("InvenToggle0/Label"));

		Host.Command("click InvenToggle2");	// Combo, consumed when the stage starts
		Host.Command("click InvenBtnStart");
		Assert.True(Shown("GamePanel"));
		// The Combo item is used up on both sides once the stage starts.
		Assert.Equal("0", ServerItem(key, 3));
		Assert.Equal(0, HttpSocket.GetInstance().m_Items[(int)ConstantObj.Items.ComboItem]);
	}

	[Fact]
	public void AFinishedStageSendsScoreLevelAndExpAndTheRanksRefresh()
	{
		Player("devB", "Bob", 100);
		string key = Player(Me, "Alice");
		OpenLobby();
		Assert.Equal("Bob", Row(0, "LobbyName"));
		Host.Command("click LobbyBtnStart");
		Host.Command("click InvenBtnStart");
		Engine.Run(4);	// the countdown
		// The player's score so far (stages are played in PlayTests; any matches add to it)
		SetField(BoardController.GetInstance(), "mCurrentScore", 3000);
		Engine.Run(70);	// the time runs out
		Assert.True(Shown("ResultPanel"));
		var pd = PlayerData.GetInstance();
		// A fresh login for the same device returns the record the game sent, so its level and exp
		// must match PlayerData.
		string login = Reply("login", Me + ",Alice,0,1.0.0,us,en_US,m,a,us,0,");
		Assert.Equal(BoardController.GetInstance().BestScore.ToString(), Field(Reply("get_rank7_data", key + ",0,9"), "score"));
		Assert.True(BoardController.GetInstance().BestScore >= 3030);
		Assert.Equal((pd.stage.ToString(), pd.exp.ToString()), (Field(login, "level"), Field(login, "exp")));
		Assert.Equal(0, pd.myRank7);
		Host.Command("click ResultBtnRobby");
		Assert.Equal(("1", "Alice"), (Row(0, "LobbyRank123"), Row(0, "LobbyName")));
	}

	[Fact]
	public void RouletteLeftOpenBecomesReadyWhenItsCountdownRunsOut()
	{
		// The reward is recorded at a fixed clock; the clock then moves one day less a minute
		// ahead, leaving 60 seconds.
		server.Clock = () => 1700000000;
		Reply("set_attention_reward", Player(Me, "Alice") + ",,");
		server.Clock = () => 1700000000 + 86400 - 60;	// a minute left
		OpenLobby();
		Host.Command("click LobbyBtnRoulette");
		Assert.True(Shown("RouletteMessageTime") && !Shown("RouletteBtnSpin"));
		// Pushing the stored time one second into the past ends the countdown without waiting a
		// real minute.
		SetField(GameController.GetInstance(), "_rouletteTime", System.DateTime.Now.AddSeconds(-1).ToBinary());	// the minute has passed
		Host.Command("wait 1");
		Assert.True(Shown("RouletteBtnSpin") && Shown("RouletteMessageNormal") && !Shown("RouletteMessageTime"));
	}

	[Fact]
	public void RouletteRewardIsGrantedOnceAndStartsTheCountdownUntilTheNextDay()
	{
		long now = 1700000000;
		server.Clock = () => now;
		string key = Player(Me, "Alice");
		OpenLobby();
		Host.Command("click LobbyBtnRoulette");
		Assert.True(Shown("RouletteBtnSpin") && Shown("RouletteMessageNormal"));
		// InitState fixes Unity's random sequence, so the spin stops on the same sector each run.
		Random.InitState(1);	// at the time of writing a spin stopping on a sector with a time item, which the server files as item 05
		Host.Command("click RouletteBtnSpin");
		Engine.Run(30);
		Assert.True(Shown("RouletteGet") && Shown("RouletteBtnGet"));
		var panel = Find("RoulettePanel").GetComponent<RoulettePanel>();
		int sector = (int)Get(panel, "m_nResultNumber");
		// Each reward is read from the won sector's row of the table, so the checks follow
		// whatever sector the spin chose.
		int Reward(ConstantObj.ItemPackageIndexes column) => ConstantObj.g_nRouletteReward[sector, (int)column];
		var items = new[] { ConstantObj.ItemPackageIndexes.Shuffle, ConstantObj.ItemPackageIndexes.Line, ConstantObj.ItemPackageIndexes.Combo,
			ConstantObj.ItemPackageIndexes.Hint, ConstantObj.ItemPackageIndexes.Time, ConstantObj.ItemPackageIndexes.Box }.Select(c => Reward(c).ToString());	// items 01..06
		Host.Command("click RouletteBtnGet");
		// The first pass checks right after collecting; then the clock moves an hour and OpenLobby
		// opens the game again, so 22 hours can only come from the server.
		foreach (string hours in new[] { "23", "22" })	// then an hour later after a restart: the timer comes back from the server
		{
			Host.Command("click LobbyBtnRoulette");
			Assert.True(Shown("RouletteMessageTime") && !Shown("RouletteBtnSpin"));
			Assert.Equal(hours, Text("RouletteMessageTime/Hour"));
			// Lives are five plus the sector's life reward, and the server's items 01 to 06 must
			// equal the rewards on every pass.
			Assert.Equal(5 + Reward(ConstantObj.ItemPackageIndexes.Life), PlayerData.GetInstance().hp);
			Assert.Equal(items, Enumerable.Range(1, 6).Select(i => ServerItem(key, i)));
			now += 3600;
			OpenLobby();
		}
	}
}
