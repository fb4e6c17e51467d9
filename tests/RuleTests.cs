// The rules the jobs rest on, one test each, through the game's own classes.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Key = MapPreferences.MapPreferencesEnum;

/// <summary>
/// Tests the rules the game's features rely on by calling GameController, BoardCommon and other
/// game classes directly, some through reflection onto private members. Covered are life refills,
/// experience and levels, version comparison, rank windows, map files, hex neighbours and a cell
/// marker's steps. Each test starts from the reset engine and empty PlayerPrefs folder that
/// TestHost gives it, and Restart stands in for closing and reopening the app where a value has to
/// survive. A life comes back every 720 seconds, up to five, counted from PlayerData.timeWhenServe,
/// which is stored as a DateTime binary.
/// </summary>
public class RuleTests : TestHost
{
	[Fact]
	public void LosingALifeStartsTheRefillTimerOnlyFromFullLives()
	{
		var gc = GameController.GetInstance();
		var pd = PlayerData.GetInstance();
		gc.DecreaseLives();
		long timer = pd.timeWhenServe;
		// The range 718 to 720 allows for the seconds the test itself takes.
		Assert.InRange(pd.refreshLeftSecs, 718, 720);
		gc.DecreaseLives();
		Assert.Equal(timer, pd.timeWhenServe);
		// The second lost life adds another 720 seconds to wait without moving the due time.
		Assert.InRange(pd.refreshLeftSecs, 718 + 720, 720 + 720);
		// Five lives less the two lost leave three.
		Assert.Equal("3", Saved(Key.Lifes));
	}

	[Theory]
	[InlineData(1, 100, 2)]		// one period passed: one life, the timer moves on 720 s
	[InlineData(2, 1500, 5)]	// three periods passed: full, the timer stops
	public void EachPassedRefillPeriodGrantsOneLifeUpToFive(int hp, int expiredSecondsAgo, int expectedHp)
	{
		var gc = GameController.GetInstance();
		var pd = PlayerData.GetInstance();
		pd.hp = hp;
		var due = DateTime.Now.AddSeconds(-expiredSecondsAgo);
		pd.timeWhenServe = due.ToBinary();
		// With hp 2 and the due time 1500 s ago, the due time has passed, and so have the refills
		// 720 s later (780 s ago) and 1440 s later (60 s ago). That gives three lives, a full
		// five, so the timer is cleared to 0.
		string left = gc.ComputeRemainedTime();
		Assert.Equal(expectedHp, pd.hp);
		Assert.Equal(expectedHp == 5 ? 0 : due.AddSeconds(720 * (expectedHp - hp)).ToBinary(), pd.timeWhenServe);
		Assert.Equal(expectedHp == 5, left == "FULL");
		Assert.Equal(expectedHp.ToString(), Saved(Key.Lifes));
	}

	[Fact]
	public void MissingRefillTimerBelowFullLivesIsStartedAtTwelveMinutes()
	{
		var gc = GameController.GetInstance();
		PlayerData.GetInstance().hp = 3;
		// Lives are below five and timeWhenServe was never set, so asking for the remaining time
		// starts a new timer.
		Assert.Matches("^1[12]:[0-5][0-9]$", gc.ComputeRemainedTime());
		Assert.InRange(DateTime.FromBinary(PlayerData.GetInstance().timeWhenServe) - DateTime.Now, TimeSpan.FromSeconds(718), TimeSpan.FromSeconds(720));
		Assert.Equal(PlayerData.GetInstance().timeWhenServe.ToString(), Saved(Key.LifeUpTime));
	}

	[Fact]
	public void LifePackageRefillsLivesAndStopsTheTimer()
	{
		var gc = GameController.GetInstance();
		var pd = PlayerData.GetInstance();
		gc.DecreaseLives();
		gc.DecreaseLives();
		gc.PurchaseOk((int)ConstantObj.BillItems.Life);
		// Losing two lives leaves 3, and the package brings that to 8.
		Assert.Equal(8, pd.hp);
		Assert.Equal(0, pd.timeWhenServe);
		Assert.Equal(0, pd.refreshLeftSecs);
		Assert.Equal("0", Saved(Key.LifeUpTime));
	}

	[Fact]
	public void ProgressLivesAndSettingsSurviveARestart()
	{
		var gc = GameController.GetInstance();
		gc.SetPlayerData(Key.Level, 7);
		gc.SetPlayerData(Key.Exp, 123);
		gc.SetNickName("홍길동", false);
		gc.InvertBgmMute();
		gc.DecreaseLives();
		long timer = PlayerData.GetInstance().timeWhenServe;
		Assert.NotEqual("홍길동", PlayerPrefs.GetString("Nickname"));	// not kept as plain text
		// Restart drops the singletons, so every value below is read back from what was saved.
		Restart();
		gc = GameController.GetInstance();
		var pd = PlayerData.GetInstance();
		Assert.Equal((7, 123, 4, timer), (pd.stage, pd.exp, pd.hp, pd.timeWhenServe));
		Assert.Equal("홍길동", gc.nick);
		Assert.True(gc.IsBgmMute());
	}

	[Theory]
	[InlineData(1, 650, 3, 150)]		// surplus carried over two levels (exits 200, 300)
	[InlineData(2, 300, 2, 300)]		// exactly the exit: no level up
	[InlineData(99, 100000, 100, 90000)]	// stops at level 100
	[InlineData(100, 5, 1, 0)]			// at 100 nothing changes (1/0 as loaded at start)
	public void SurplusExperienceCarriesOverToTheNextLevels(int level, int exp, int expectedLevel, int expectedExp)
	{
		var gc = GameController.GetInstance();
		// The result lands in pd.stage and pd.exp and is also saved.
		gc.CheckLevelExp(level, exp);
		var pd = PlayerData.GetInstance();
		Assert.Equal((expectedLevel, expectedExp), (pd.stage, pd.exp));
		Assert.Equal((expectedLevel.ToString(), expectedExp.ToString()), (Saved(Key.Level), Saved(Key.Exp)));
	}

	[Theory]
	[InlineData("1.0.0", "1.0.0", false)]
	[InlineData("1.0.10", "1.0.9", true)]	// parts compare as numbers, not text
	[InlineData("1.1.9", "1.2.0", false)]	// an older earlier part decides
	[InlineData("1.0", "1.0.0", true)]		// other part count
	[InlineData("1.0.x", "1.0.0", true)]	// not a number
	[InlineData("1.00.0", "1.0.0", false)]	// numerically equal
	public void ServerVersionNewerThanTheAppAsksForAnUpdate(string server, string current, bool update)
	{
		string version = ConstantObj.VERSION;
		try
		{
			ConstantObj.VERSION = current;
			SetField(HttpSocket.GetInstance(), "_versionString", server);
			Assert.Equal(update, Call(GameController.GetInstance(), "NeedToUpdate"));
		}
		finally { ConstantObj.VERSION = version; }
	}

	[Theory]
	[InlineData(0, 3, -1, 3, 0, 2)]		// above the top: the first five, cut to the list
	[InlineData(0, 15, 12, 16, 10, 14)]	// past the end: the last five
	[InlineData(7, 3, 6, 8, 7, 9)]		// short list: the list itself
	[InlineData(0, 20, 5, 9, 5, 9)]		// inside: unchanged
	public void RankWindowIsClampedToTheRanksList(int firstRank, int count, int min, int max, int expectedMin, int expectedMax)
	{
		var ranks = new ArrayList();
		for (int r = firstRank; r < firstRank + count; ++r) ranks.Add(new RankData(-1, r, "", "", 0, "", ""));
		// ComputeRanksLength takes min and max by reference, and Invoke writes the new values back
		// into args.
		var args = new object[] { ranks, min, max };
		Call(GameController.GetInstance(), "ComputeRanksLength", args);
		Assert.Equal((expectedMin, expectedMax), ((int)args[1], (int)args[2]));
	}

	[Fact]
	public void SavedMapLoadsBackThroughResources()
	{
		// Maps are saved under dataPath, which here is the test's own temporary folder.
		Application.dataPath = TempDir;
		Directory.CreateDirectory(MapDataManager.getResMapPath());
		var bc = BoardCommon.GetInstance();
		(bc.m_nSizeCol, bc.m_nSizeRow, bc.m_nCellCount, bc.m_nTimeLimit, bc.m_nMissionScore) = (4, 9, 5, 25, 1500);
		bc.m_eLimitType = MapPreferences.LimitType.Move;
		bc.m_eMissionType = MapPreferences.MissionType.Color;
		bc.m_arrColorsForMission.AddRange(new[] { 3, 0, 12 });
		var md = MapDataManager.GetInstance();
		// Four columns by nine rows gives 36 entries in each list.
		var tiles = Enumerable.Range(0, 36).Select(i => i % 4).ToList();
		var cells = Enumerable.Range(0, 36).Select(i => i % 13).ToList();
		var bombs = Enumerable.Range(0, 36).Select(i => i % 3).ToList();
		md.mapBlockList.AddRange(tiles);
		md.mapBoardList.AddRange(cells);
		md.mapBombList.AddRange(bombs);
		md.SaveMap("stage7");

		Restart();
		// LoadMapList has to run first, because that is what lists "stage7" in mapFileList.
		MapDataManager.LoadMapList();
		md = MapDataManager.GetInstance();
		md.LoadMapFile(MapDataManager.mapFileList.IndexOf("stage7"));
		bc = BoardCommon.GetInstance();
		Assert.Equal("stage7", md.loadMapFileName);
		Assert.Equal((4, 9, 5, 25, 1500), (bc.m_nSizeCol, bc.m_nSizeRow, bc.m_nCellCount, bc.m_nTimeLimit, bc.m_nMissionScore));
		Assert.Equal((MapPreferences.LimitType.Move, MapPreferences.MissionType.Color), (bc.m_eLimitType, bc.m_eMissionType));
		Assert.Equal(new[] { 3, 0, 12 }, bc.m_arrColorsForMission);
		Assert.Equal(tiles, md.mapBlockList);
		Assert.Equal(cells, md.mapBoardList);
		Assert.Equal(bombs, md.mapBombList);
		Assert.Equal(48.96f, ConstantObj.GetInstance().m_rowSpacing);	// 9 rows: the tighter spacing
	}

	[Fact]
	public void HexNeighboursAreTheCellsPlacedNextToEachOther()
	{
		var bc = BoardCommon.GetInstance();
		(bc.m_nSizeRow, bc.m_nSizeCol) = (5, 4);
		bc.SetboardPosStartPos();
		var cells = new TileCellBase[20];
		var pos = new Vector3[20];
		int index = 0;
		for (int col = 0; col < 4; ++col)		// as BoardController.CreateTileFromTiletypes numbers them
			for (int row = 0; row < 5; ++row, ++index)
			{
				cells[index] = new GameObject("t" + index).AddComponent<TileCellBase>();
				cells[index].SetBoardIndex(index, row, col);
				pos[index] = bc.GetPosition(row, col);
			}
		float rs = ConstantObj.GetInstance().m_rowSpacing, cs = ConstantObj.GetInstance().m_colSpacing;
		var steps = new[] { new Vector3(0, rs), new Vector3(cs, rs / 2), new Vector3(cs, -rs / 2),
			new Vector3(0, -rs), new Vector3(-cs, -rs / 2), new Vector3(-cs, rs / 2) };	// BoardNeighborNames order
		for (int i = 0; i < 20; ++i)
			for (int n = 0; n < 6; ++n)
			{
				// FindIndex returns -1 where no tile lies at that offset, matching what
				// GetNeighbourIndex returns at the edge.
				int expected = Array.FindIndex(pos, p => Vector3.Distance(p, pos[i] + steps[n]) < 0.01f);
				Assert.Equal(expected, bc.GetNeighbourIndex(cells[i], (BoardNeighborNames)n));
			}
	}

	[Fact]
	public void CellMarkerPlaysItsStepsInTurnThenDestroysItself()
	{
		var marker = new GameObject("dir").AddComponent<BoardCellDir>();
		marker.MoveAndDie(new Vector3(30, -12, 0), 2);
		marker.ScaleAndDie(new Vector3(2, 3, 1), 2);
		Engine.Step();
		Engine.Step();
		// After two frames the move is done, and the scale has not started yet.
		Assert.Equal((new Vector3(30, -12, 0), Vector3.one), (marker.transform.localPosition, marker.transform.localScale));
		Engine.Step();
		Engine.Step();
		Assert.Equal(new Vector3(2, 3, 1), marker.transform.localScale);
		// Two more frames finish the scale, and the marker has then destroyed itself, so it
		// compares as false.
		Assert.False(marker);
	}
}
