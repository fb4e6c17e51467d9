// Playing a stage, run as the example runs it (Host.Open, Host.Command) on a board made repeatable by a
// seeded Random, and the rules the play rests on, through BoardController's own methods on a painted board.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;
using Key = MapPreferences.MapPreferencesEnum;

public class PlayTests : TestHost
{
	// The server stand-in, where this device's player holds the given items (number "01".."06", count).
	void Online(params (string item, int count)[] items)
	{
		// The server has to be running before Player and Reply send anything to it, and the key
		// from the login reply names the player in each save_item call.
		StartServer();
		string key = Player(AndroidActivity.Current.DeviceId, "Tester");
		foreach (var (item, count) in items)
			Reply("save_item", key + "," + item + "," + count);
	}

	static BoardCommon Board => BoardCommon.GetInstance();
	static BoardController Ctl => BoardController.GetInstance();
	static BoardCell Cell(int i) => Board.GetCell(i);
	/// <summary>
	/// Reads a private controller field by reflection, and the cast throws if that field's type is
	/// not T.
	/// </summary>
	static T Get<T>(string field) => (T)Get(Ctl, field);
	/// <summary>
	/// AllowThousands lets a label such as "1,320" parse as 1320.
	/// </summary>
	static int Number(string path) => int.Parse(Text(path), NumberStyles.AllowThousands);
	/// <summary>
	/// Being idle is not enough on its own: the play step also has to be back at WAIT, ready for
	/// the next move.
	/// </summary>
	static bool Settled() => Ctl.IsIdle() && Get<BoardController.BoardPlayStep>("mBoardPlayStep") == BoardController.BoardPlayStep.WAIT;
	static void Until(Func<bool> done, float seconds = 20)
	{
		// Time is counted in simulated frames, not wall-clock time, and the closing Assert fails
		// the test when the condition never came true within the limit.
		for (float t = 0; t < seconds && !done(); t += Engine.FrameTime) Engine.Step();
		Assert.True(done());
	}

	static void Lobby() => OpenLobby("Tester", seed: 6);
	static void Play()
	{
		Lobby();
		Host.Command("click LobbyBtnStart");
		Host.Command("click InvenBtnStart");
	}

	// Index = column * 7 + row. No two neighbours alike (so no move): colour by row, odd columns one up; then
	// the given cells in one colour.
	static int Base(int i) => (i % 7 + i / 7 % 2) % 7;
	/// <summary>
	/// All 49 cells are rewritten, so each paint also undoes the one before it. For example, cell 8
	/// is column 1 row 1, and Base gives (1 + 1) % 7 = 2, which is Color3.
	/// </summary>
	static void Paint(int colour = 0, params int[] cells)
	{
		for (int i = 0; i < 49; i++) Cell(i).m_cellType = CellType.Color1 + (cells.Contains(i) ? colour : Base(i));
	}
	// Column 2 rows 1, 2 and 4 and the cell beside row 3 (24) alike: 24 dragged to 17 makes four in a line.
	static void PaintFour() => Paint(1, 15, 16, 18, 24);
	internal static void Drag(int from, int to)
	{
		Vector3 a = At(from), b = At(to);
		Host.Command($"drag {a.x} {a.y} {b.x} {b.y}");
	}
	static Vector3 At(int i)
	{
		var p = UICamera.mainCamera.WorldToScreenPoint(Board.GetTile(i).transform.position);
		// Rounding gives whole-pixel coordinates for the drag or click command text.
		return new Vector3(Mathf.Round(p.x), Mathf.Round(p.y));
	}
	static List<int> Walk(int from, int dir)
	{
		var cells = new List<int>();
		// The walk starts at the first neighbour, so the start cell is left out, and it stops when
		// GetNeighbourIndex returns -1 past the edge. Direction dir and direction dir + 3 point
		// opposite ways.
		for (int i = Board.GetNeighbourIndex(Board.GetTile(from), (BoardNeighborNames)dir); i != -1; i = Board.GetNeighbourIndex(Board.GetTile(i), (BoardNeighborNames)dir)) cells.Add(i);
		return cells;
	}

	[Fact]
	public void InventorySlotsTakeCountedItemsUpToTheirMaximumAndToggledItemsOnce()
	{
		Online(("01", 5), ("03", 1), ("04", 1));	// Shuffle 5, Combo 1, Hint 1, no Line
		Lobby();
		Host.Command("click LobbyBtnStart");
		// Toggle i shows the stock of item number i + 1, so the items saved as 01, 03 and 04
		// appear at toggles 0, 2 and 3.
		Assert.Equal(new[] { "5", "0", "1", "1", "0", "0" }, Enumerable.Range(0, 6).Select(i => Text("InvenToggle" + i + "/Label")));
		// The fourth click adds nothing, because slot 0 stops at 3 and the stock label falls from
		// 5 to 2.
		for (int i = 0; i < 4; i++) Host.Command("click InvenToggle0");	// counted: one a click, up to three
		Assert.Equal(("Shuffle", "3", "2", true), (GameObject.Find("InvenSelectedItem0").GetComponent<UISprite>().spriteName, Text("InvenSelectedItem0/Count"), Text("InvenToggle0/Label"), GameObject.Find("InvenToggle0").GetComponent<UIToggle>().value));
		Host.Command("click InvenToggle2");	// toggled: takes the next slot, and the slot's click gives it back
		Assert.Equal(("Combo", "0"), (GameObject.Find("InvenSelectedItem1").GetComponent<UISprite>().spriteName, Text("InvenToggle2/Label")));
		Host.Command("click InvenSelectedItem1");
		Assert.False(Shown("InvenSelectedItem1"));
		Assert.Equal((false, "1"), (GameObject.Find("InvenToggle2").GetComponent<UIToggle>().value, Text("InvenToggle2/Label")));
		Host.Command("click InvenToggle3");	// the slot given back takes another toggled item
		Assert.Equal(("Hint", "0"), (GameObject.Find("InvenSelectedItem1").GetComponent<UISprite>().spriteName, Text("InvenToggle3/Label")));
		Host.Command("click InvenToggle1");	// none in stock
		Assert.True(Shown("PurchasePanel"));
		Host.Command("click PurchaseButtonExit");
		Assert.Equal("3", Text("InvenSelectedItem0/Count"));
		for (int i = 0; i < 3; i++) Host.Command("click InvenSelectedItem0");	// Shuffle given back: slot 0 free
		// Combo takes the free slot 0, since Hint holds slot 1, and Shuffle then goes to slot 2.
		// Giving Combo back frees slot 0, yet the second Shuffle click still adds to slot 2, which
		// is why its count is 2.
		foreach (var click in new[] { "InvenToggle2", "InvenToggle0", "InvenSelectedItem0", "InvenToggle0" })
			Host.Command("click " + click);	// a counted item in slot 2 stays there while slot 0 is free
		Assert.Equal((false, "2"), (Shown("InvenSelectedItem0"), Text("InvenSelectedItem2/Count")));
		// With no lives left, Start opens the shop and no stage starts.
		GameController.GetInstance().SetPlayerData(Key.Lifes, 0);
		Host.Command("click InvenBtnStart");
		Assert.True(Shown("PurchasePanel"));
		Assert.False(Shown("GamePanel"));
	}

	[Fact]
	public void ShuffleAndLineWorkInPlayAndTheBoxAddsBombsToTheEnd()
	{
		Online(("01", 1), ("02", 1), ("06", 1));
		Lobby();
		Host.Command("click LobbyBtnStart");
		Host.Command("click InvenToggle0");
		Host.Command("click InvenBtnStart");
		Until(Settled);
		// GameItem0 holds the first item chosen: Shuffle in this stage and Line in the next.
		Host.Command("click GameItem0");
		Assert.Equal(("Shuffling...", "0"), (Text("GameLabelShuffle"), Text("GameItem0/Count")));
		Host.Command("key escape");	// ended during the shuffle, the next stage still plays
		Host.Command("click PauseBtnEnd");
		Host.Command("click LobbyBtnStart");
		Host.Command("click InvenToggle1");
		Host.Command("click InvenToggle5");
		Host.Command("click InvenBtnStart");
		Until(Settled);
		int score = Number("GameLabelScore");
		Host.Command("click GameItem0");	// Line
		Assert.Equal("0", Text("GameItem0/Count"));
		Until(Settled);
		Assert.True(Number("GameLabelScore") > score);
		var bonus = new HashSet<GameObject>();	// the Box's three bonus bombs, one animation each
		// The animations are gathered every frame because they may be gone by the time ResultPanel
		// shows. The set counts each clone once, however many frames it lives.
		Until(() => { bonus.UnionWith(Engine.Objects.Where(g => g.name == "LastBombBonusAni(Clone)")); return Shown("ResultPanel"); }, 80);
		Assert.Equal(3, bonus.Count);
		// No best score was saved in this test's fresh folder, so this stage's score becomes the
		// best.
		Assert.True(Shown("ResultNewHighScoreBG"));
		Host.Command("click ResultBtnRetry");
		Assert.True(Shown("InventoryPanel"));
	}

	[Fact]
	public void TheTimeItemAddsTenSecondsWhenTheClockStarts()
	{
		Online(("05", 1));
		Lobby();
		Host.Command("click LobbyBtnStart");
		Host.Command("click InvenToggle4");
		Host.Command("click InvenBtnStart");
		Until(Settled);
		// The label is read a little after the clock starts, so up to two of the ten added seconds
		// may already be spent.
		Assert.InRange(Number("GameLabelTime"), Board.m_nTimeLimit + 8, Board.m_nTimeLimit + 10);
		Ctl.AddSecs(5f);
		Host.Command("wait 0.6");
		Ctl.AddSecs(5f);	// a second "+5 sec" plays from its start
		Host.Command("wait 0.6");
		Assert.True(Shown("GameAdd5Sec"));
	}

	[Fact]
	public void AnOfflineStageShowsNoItemButtons()
	{
		Play();
		Until(Settled);
		// With the Count labels missing, the item buttons show no stock.
		Assert.All(Enumerable.Range(0, 3), i => Assert.False(Shown("GameItem" + i + "/Count")));

		Online(("01", 1));	// a Shuffle picked online, then the game goes offline
		Lobby();
		Host.Command("click LobbyBtnStart");
		Host.Command("click InvenToggle0");
		Host.Command("click InvenBtnBack");
		Connect(false);
		Host.Command("click LobbyBtnTop10");
		Host.Command("click LobbyBtnStart");
		Host.Command("click InvenBtnStart");
		// Each of the three slots holds -1, so no item is carried into the stage.
		Assert.Equal(new[] { -1, -1, -1 }, GameController.GetInstance().m_SelIndexes);
	}

	[Fact]
	public void AStageUsesALifeCountsDownDropsTheCellsInAndPlaysMoves()
	{
		Play();
		// The stage started from five lives and used one.
		Assert.Equal(4, PlayerData.GetInstance().hp);
		Assert.True(Shown("Game321Go"));
		Until(Settled);
		Assert.False(Shown("Game321Go"));
		// Every cell has dropped onto its tile.
		Assert.All(Enumerable.Range(0, 49), i => Assert.Equal(Board.GetTile(i).transform.localPosition, Cell(i).transform.localPosition));
		PaintFour();
		Drag(36, 37);	// no line: swapped back
		Until(Settled);
		// Cell 36 is column 5 row 1 and cell 37 is row 2, so Base gives (1 + 1) % 7 = 2 and (2 +
		// 1) % 7 = 3. Color3 and Color4 therefore show that the swap was undone.
		Assert.Equal((CellType.Color3, CellType.Color4), (Cell(36).m_cellType, Cell(37).m_cellType));
		Assert.Equal(Board.GetTile(36).transform.localPosition, Cell(36).transform.localPosition);
		int score = Number("GameLabelScore");
		Drag(24, 17);
		Assert.Contains(Engine.Objects, g => g.activeInHierarchy && g.name == "CellScore(Clone)");
		Assert.True(Shown("GameComboBG0"));
		Until(Settled);
		Assert.True(Number("GameLabelScore") > score);
		Assert.All(Enumerable.Range(0, 49), i => Assert.NotNull(Cell(i)));
		// The four in a line leave a line bomb behind on the board.
		Assert.Contains(Enumerable.Range(0, 49), i => Cell(i).m_bombType == CellBombType.LINE_BOMB);
		Engine.Run(2.5f);	// idle: a move is hinted
		Assert.Contains(Enumerable.Range(0, 49), i => Cell(i).transform.localScale != Vector3.one);
		var clock = Board.ChangeCell(Cell(44), CellType.ClockBomb);
		Engine.Step();	// the cell it replaced goes at the end of the frame
		int time = Number("GameLabelTime");
		Host.Command($"click {At(44).x} {At(44).y}");
		Assert.True(Shown("GameAdd5Sec"));
		Until(Settled);
		// A destroyed Unity object compares as false, so this shows the clock bomb is gone.
		Assert.False(clock);
		// The clock adds five seconds, less whatever ran while it went off, which gives the range
		// time + 3 to time + 5.
		Assert.InRange(Number("GameLabelTime"), time + 3, time + 5);
	}

	[Fact]
	public void TheEndSetsOffLeftBombsAndTheResultShowsScoreBonusBestAndExp()
	{
		// A best score this high keeps the result from being a new high score, and with one life
		// the stage uses the last one.
		GameController.GetInstance().SetPlayerData(Key.Best7, 999999);
		GameController.GetInstance().SetPlayerData(Key.Lifes, 1);
		Play();
		Until(Settled);
		Cell(24).ChangeToLineBomb(BoardNeighborNames.BNN_TOP);
		// The line bomb is left on the board unmatched, so it is still there when the game ends.
		Until(() => Shown("GameOver"), 70);
		int score = Number("GameLabelScore");
		Until(() => Shown("ResultPanel"));
		int result = Number("ResultScore"), bonus = (int)(result * ConstantObj.STAGE_BONUS[1]);
		// The result is higher than the score at GameOver because the bombs left on the board are
		// set off after it.
		Assert.True(result > score);
		Assert.Equal((bonus, result + bonus, "999,999"), (Number("ResultLevelBonus"), Number("ResultToTalScore"), Text("ResultHighScore")));
		Assert.False(Shown("ResultNewHighScoreBG"));
		// Experience is the result divided by 100, less the exit of level 1. For example, 25,000
		// points give 250, and whatever remains after the exit stays with level 2.
		int exp = result / 100 - ConstantObj.LEVEL_EXIT[1];	// past level 1
		Assert.Equal((exp, "2"), (PlayerData.GetInstance().exp, Text("ResultLevel")));
		// The percentage is that experience over the level 2 exit, written with two decimals, such
		// as "25.00%".
		Assert.Equal(((float)exp / ConstantObj.LEVEL_EXIT[2] * 100).ToString("f") + "%", Text("ResultExpLabel"));
		Host.Command("click ResultBtnRetry");	// no life left
		Assert.True(Shown("PurchasePanel"));
	}

	[Fact]
	public void PauseStopsTheClockAndEndGoesBackToTheLobby()
	{
		Play();
		Until(Settled);
		Host.Command("click GameBtnPause");
		string time = Text("GameLabelTime");
		Host.Command("wait 3");
		// While the game is paused, the clock label does not move.
		Assert.Equal((true, time), (Shown("PausePanel"), Text("GameLabelTime")));
		Host.Command("click PauseBtnPlay");
		Host.Command("wait 2");
		Assert.True(Number("GameLabelTime") < int.Parse(time));
		Host.Command("key escape");
		Assert.True(Shown("PausePanel"));
		Host.Command("click PauseBtnClose");
		Assert.False(Shown("PausePanel"));
		Host.Command("key escape");
		Host.Command("click PauseBtnEnd");
		Assert.Equal((true, false), (Shown("LobbyPanel"), Shown("GamePanel")));
		Host.Command("click LobbyBtnStart");	// ended while the cells drop in, the next stage still plays
		Host.Command("click InvenBtnStart");
		// Once the drop list has cells, the stage is caught while its cells are still dropping in.
		Until(() => Get<List<BoardCell>>("mListCellDrop").Count > 0);
		Host.Command("key escape");
		Host.Command("click PauseBtnEnd");
		Host.Command("click LobbyBtnStart");
		Host.Command("click InvenBtnStart");
		Until(Settled);
	}

	[Fact]
	public void LobbyLivesFollowTheStagesPlayedAndOneComesBackAfterTwelveMinutes()
	{
		Lobby();
		Assert.Equal(("5", "FULL"), (Text("LobbyLifeLabel"), Text("LobbyTimeLabel")));
		Host.Command("click LobbyBtnStart");
		Host.Command("click InvenBtnStart");
		Until(() => Shown("ResultPanel"), 80);
		Host.Command("click ResultBtnRobby");
		Assert.Equal("4", Text("LobbyLifeLabel"));
		// The timer shows 12:00 or just under it, depending on how much time has passed since the
		// life was used.
		Assert.Matches("^1[12]:[0-5][0-9]$", Text("LobbyTimeLabel"));
		var pd = PlayerData.GetInstance();
		// Moving the due time twelve minutes earlier makes it already passed, so the next update
		// refills the life.
		pd.timeWhenServe = DateTime.FromBinary(pd.timeWhenServe).AddMinutes(-12).ToBinary();
		Host.Command("wait 0.1");
		Assert.Equal(("5", "FULL"), (Text("LobbyLifeLabel"), Text("LobbyTimeLabel")));
	}

	[Fact]
	public void ThreeAlikeOnAnyHexAxisMatchFourMakeALineBombAndFiveACircleBomb()
	{
		Play();
		Until(Settled);
		for (int dir = 0; dir < 3; dir++)
			for (int length = 2; length <= 5; length++)
			{
				// Each start leaves room for five cells along its axis, because length 5 must
				// produce a circle bomb.
				int start = dir == 2 ? 11 : 7;
				var line = Walk(start, dir).Prepend(start).Take(length).ToArray();
				// The two ends are the cell just before the start and the cell just past the line.
				// The colour chosen differs from both of their base colours, so the match is
				// exactly length cells long.
				var ends = Walk(start, dir + 3).Take(1).Concat(Walk(start, dir).Skip(length - 1).Take(1));
				int colour = Enumerable.Range(0, 7).First(c => ends.All(e => Base(e) != c));
				Paint(colour, line);
				// Both lists are cleared because CheckCellMatch adds to them, and entries from the
				// previous line would remain.
				Get<List<int>>("mListMatched").Clear();
				Get<List<int>>("mListMatchChecked").Clear();
				Assert.Equal(length >= 3, (bool)Call(Ctl, "CheckCellMatch", line[0], dir));
				Assert.Equal(length >= 3 ? line.OrderBy(i => i).ToArray() : new int[0], Get<List<int>>("mListMatched").OrderBy(i => i));
				var bombs = line.Select(i => Cell(i).GetNextType()).Where(t => t != CellBombType.NONE).ToArray();
				Assert.Equal(length == 4 ? new[] { CellBombType.LINE_BOMB } : length == 5 ? new[] { CellBombType.CIRCLE_BOMB } : new CellBombType[0], bombs);
				// Next types are reset so that the following line's bombs count only its own.
				foreach (int i in line) Cell(i).SetNextType(CellBombType.NONE);
			}
	}

	[Fact]
	public void ALineBombClearsItsWholeLineAndACircleBombEveryCellTwoStepsAway()
	{
		Play();
		Until(Settled);
		var explode = Get<List<int>>("mListCellExplode");
		for (int dir = 0; dir < 3; dir++)
		{
			explode.Clear();
			Call(Ctl, "MakeLineCellList", 24, dir);
			// Walking the same axis both ways gives the whole line through 24, without 24 itself.
			Call(Ctl, "MakeLineCellList", 24, dir + 3);
			Assert.Equal(Walk(24, dir).Concat(Walk(24, dir + 3)).OrderBy(i => i), explode.OrderBy(i => i));
		}
		for (int centre = 0; centre < 49; centre++)
		{
			explode.Clear();
			Call(Ctl, "MakeCellListInCircleExplosion2", centre);
			var near = new[] { centre }.AsEnumerable();
			// Two rounds of adding every one-step neighbour give the centre and all cells up to
			// two steps away. Cells near the edge get fewer, because Walk returns nothing past the
			// edge.
			for (int step = 0; step < 2; step++) near = near.Concat(near.SelectMany(i => Enumerable.Range(0, 6).SelectMany(d => Walk(i, d).Take(1)))).Distinct().ToList();
			Assert.Equal(near.OrderBy(i => i), explode.OrderBy(i => i));
		}
	}

	[Fact]
	public void EachDyingCellScoresMoreWithTheComboAndMoreAgainFromATier()
	{
		Play();
		Until(Settled);
		// At combo 0 a cell scores 100 and at combo 2 it scores 300, which is 100 × (combo + 1).
		// At combo 10 that formula would give 1100, yet each cell scores 1320. Each case uses its
		// own column's three cells.
		foreach (var (combo, perCell, column) in new[] { (0, 100, 1), (2, 300, 3), (10, 1320, 5) })
		{
			SetField(Ctl, "mCombo", combo);
			int score = Number("GameLabelScore");
			Get<List<BoardCell>>("mListCellDie").AddRange(Enumerable.Range(column * 7, 3).Select(Cell));
			Call(Ctl, "ComputeScore");
			Assert.Equal(score + 3 * perCell, Number("GameLabelScore"));
		}
	}

	[Fact]
	public void CellsAboveAGapFallIntoItAndNewCellsFillTheTop()
	{
		Play();
		Until(Settled);
		var above = new[] { 25, 26, 27 }.Select(Cell).ToArray();
		foreach (int i in new[] { 23, 24 })
		{
			UnityEngine.Object.Destroy(Cell(i).gameObject);
			// Clearing the board entry as well as destroying the object leaves a gap that the drop
			// can see.
			Board.SetCell(i, null);
		}
		Call(Ctl, "DropLineProcess1");
		Until(() => Get<List<BoardCell>>("mListCellDrop").Count == 0);
		// The gap is two cells deep, so the cells from 25 to 27 land two places lower, on 23 to
		// 25.
		Assert.Equal(above, new[] { 23, 24, 25 }.Select(Cell));
		Assert.All(new[] { 26, 27 }, i => Assert.True(Cell(i) && !above.Contains(Cell(i))));
		Assert.All(Enumerable.Range(0, 49), i => Assert.Equal(Board.GetTile(i).transform.localPosition, Cell(i).transform.localPosition));
	}

	[Fact]
	public void TheHintFindsAMoveWithTheGapOnEitherSideAndABoardWithoutOneIsShuffled()
	{
		Play();
		Until(Settled);
		Paint(6, 0, 1, 3);	// column 0: two alike below a gap, a third above it
		Call(Ctl, "MakeHint");
		// Cells 0, 1 and 3 become Color7, and cell 2 keeps its base colour, so the only move lifts
		// 3 into the gap.
		Assert.Equal(new[] { 0, 1, 3 }, Get<List<BoardCell>>("mListFirstSelected").Select(c => c.GetBoardIndex()).OrderBy(i => i));
		Paint();
		Call(Ctl, "MakeHint");
		Host.Command("wait 0.5");
		Assert.Equal("No Movable.\n\rShuffling...", Text("GameLabelShuffle"));
		Until(Settled);
		// After the shuffle, at least one cell no longer has its base colour.
		Assert.Contains(Enumerable.Range(0, 49), i => Cell(i).m_cellType != CellType.Color1 + Base(i));
	}

	[Fact]
	public void ATurnLimitedStageEndsOnItsLastTurnNotWhenItsSecondsRunOut()
	{
		Lobby();
		// These are set before Start, so the stage is played with a limit of two moves.
		Board.m_eLimitType = MapPreferences.LimitType.Move;
		Board.m_nTimeLimit = 2;
		Host.Command("click LobbyBtnStart");
		Host.Command("click InvenBtnStart");
		Until(Settled);
		// Three seconds pass, more than the limit's 2, yet no GameOver appears, because the limit
		// counts turns.
		Host.Command("wait 3");
		PaintFour();
		Drag(24, 17);
		Until(Settled);
		Assert.Equal(("1", false), (Text("GameTurn"), Shown("GameOver")));
		PaintFour();
		Drag(24, 17);
		Until(() => Shown("GameOver"));
	}
}
