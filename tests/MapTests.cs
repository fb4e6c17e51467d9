// Map stages (ver3) and the map editor, run as the example runs them (Host.Open, Host.Command),
// offline: the server address is a closed local port.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MapTests : TestHost
{
	static BoardCommon Board => BoardCommon.GetInstance();
	static MapDataManager Data => MapDataManager.GetInstance();

	// The ver3 game scene of a player with a nickname, at the map list the lobby's Start opens.
	static void OpenMapList()
	{
		// Ver3 is set before OpenLobby, so the lobby and the map list it leads to are opened with
		// it on.
		Host.Ver3 = true;
		OpenLobby();
		Do("wait 1", "click LobbyBtnStart");
	}

	// Resources in a temp folder, with an empty map folder and these maps.
	void UseTempData(params (string name, string text)[] maps)
	{
		// dataPath is set before getResMapPath is first called here, so the map folder created and
		// filled below is the one this test then reads.
		Application.dataPath = TempDir;
		Directory.CreateDirectory(MapDataManager.getResMapPath());
		// Only Localization.txt is copied from the repository's Resources; apart from the maps
		// passed in, the map folder starts empty.
		File.Copy(Path.Combine(RepoRoot, "src", "Resources", "Localization.txt"), Path.Combine(TempDir, "Resources", "Localization.txt"));
		// The file path is built by appending name and ".txt" straight to getResMapPath, not with
		// Path.Combine, so that path already ends in a separator.
		foreach (var (name, text) in maps) File.WriteAllText(MapDataManager.getResMapPath() + name + ".txt", text);
	}

	[Fact]
	public void MapListLoadsThePickedMapAndPlaysItToTheResult()
	{
		OpenMapList();
		// Only active list items count, taken in Engine.Objects order; each row's text is the
		// first UILabel below it.
		var rows = Engine.Objects.Where(o => o.activeInHierarchy && o.name == "MapListItem(Clone)").Select(o => o.GetComponentInChildren<UILabel>().text);
		// An ordinal sort puts uppercase before lowercase, so "Zeta" is expected above "alpha";
		// the list must show every .txt file, without its extension, in that order.
		var files = Directory.GetFiles(MapDataManager.getResMapPath(), "*.txt").Select(Path.GetFileNameWithoutExtension).OrderBy(f => f, System.StringComparer.Ordinal);
		Assert.Equal(files, rows);

		Do("click MapListItem(Clone)#1");	// colors.txt
		Assert.Equal((5, 5, 5, 40), (Board.m_nSizeCol, Board.m_nSizeRow, Board.m_nCellCount, Board.m_nTimeLimit));
		Assert.Equal((MapPreferences.LimitType.Time, MapPreferences.MissionType.Color), (Board.m_eLimitType, Board.m_eMissionType));
		Assert.Equal(new[] { 6, 6, 0 }, Board.m_arrColorsForMission.Take(3));
		// The raw lists keep the values as read from the file, so they are cast back to the enums
		// to compare.
		Assert.Equal((TileType.SlideRight, TileType.NoFirst), ((TileType)Data.mapBlockList[3], (TileType)Data.mapBlockList[14]));
		Assert.Equal((CellType.Color1, CellType.No), ((CellType)Data.mapBoardList[12], (CellType)Data.mapBoardList[14]));
		Assert.Equal((CellBombType.LINE_V, CellBombType.CIRCLE_BOMB), ((CellBombType)Data.mapBombList[8], (CellBombType)Data.mapBombList[16]));
		Assert.True(Shown("InventoryPanel") && !Shown("MapListPanel"));

		Do("click InvenBtnStart", "wait 5");
		// Slot 14 started as an empty NoFirst slot, and it must also hold a cell once the opening
		// match has been refilled.
		Assert.All(Enumerable.Range(0, 25), i => Assert.True(Board.GetCell(i) != null));	// the opening match refilled
		// The loaded list still says NoFirst while the board tile below has changed, so play
		// alters the live tile and not the map data.
		Assert.Equal(TileType.NoFirst, (TileType)Data.mapBlockList[14]);
		Assert.Equal(TileType.Normal, Board.GetTile(14).m_NormalTileType);	// turned normal for play
		Assert.Equal(TileType.SlideRight, Board.GetTile(3).m_NormalTileType);
		// This polls in one-second steps and stops as soon as the result shows, allowing up to 100
		// steps against the 40-second limit read above.
		for (int i = 0; i < 100 && !Shown("ResultPanel"); i++) Engine.Run(1);
		Assert.True(Shown("ResultPanel"));
		Assert.Equal(Text("GameLabelScore"), Text("ResultScore"));

		// The three clicks go from the result back through the lobby to the second row of the same
		// list.
		Do("click ResultBtnRobby", "click LobbyBtnStart", "click MapListItem(Clone)#2");	// score.txt: no mission colours
		// Empty rather than zeroes: the second map replaces the 6 6 0 left by the first.
		Assert.Empty(Board.m_arrColorsForMission);
	}

	// A 5x5 map, limit 60 seconds, whose column 0 starts with three Color1 cells in a line (matched at once) on
	// the given tiles; the other cells are random colours of 5.
	static string Stage(string mission, string items, int score, string tiles) =>
		$"Cols 5\nRows 5\nColors 5\nLimitType Time\nLimitValue 60\nMissionType {mission}\nMissionItems {items}\nMissionScore {score}\n"
		+ $"Tiles\n{tiles}\n" + string.Concat(Enumerable.Repeat("1 1 1 1 1\n", 4))
		+ "Cells\n6 6 6 2 2\n" + string.Concat(Enumerable.Repeat("2 2 2 2 2\n", 4))
		+ "Bombs\n" + string.Concat(Enumerable.Repeat("0 0 0 0 0\n", 5));

	/// <summary>
	/// Each row writes one stage and plays 20 seconds of its 60-second limit, so a shown result
	/// means the mission ended it, not the clock; tile 0 lies under the opening match.
	/// </summary>
	[Theory]
	[InlineData("Web", "", 0, "7 7 7 1 1", true, "Web", null)]				// the only webs are under the match
	[InlineData("Web", "", 0, "8 7 7 1 1", false, "Web", TileType.Web1)]		// a web of two layers loses one
	[InlineData("Color", "3 0 0 0 0", 0, "1 1 1 1 1", true, "Color", null)]		// three Color1 collected
	[InlineData("Color", "3 0 0 0 0", 99999, "1 1 1 1 1", false, "None", TileType.Normal)]	// colours collected, score short: a score mission now
	[InlineData("None", "", 150, "1 1 1 1 1", true, "None", null)]			// the score reached
	public void MissionMetEndsTheMapStageBeforeItsLimit(string mission, string items, int score, string tiles, bool ends, string missionAfter, TileType? tile0)
	{
		// With a single map named "stage", the list has one row, so the click below needs no #N.
		UseTempData(("stage", Stage(mission, items, score, tiles)));
		OpenMapList();
		Do("click MapListItem(Clone)", "click InvenBtnStart", "wait 20");
		Assert.Equal(ends, Shown("ResultPanel"));
		Assert.Equal(missionAfter, Board.m_eMissionType.ToString());
		// Tile 0 is checked only where play goes on: the two-layer web drops to Web1, and the
		// colour row whose score is out of reach is left on Normal.
		if (!ends) Assert.Equal(tile0, Board.GetTile(0).m_NormalTileType);
	}

	[Fact]
	public void AClearBombInAChainClearsEveryCellOnAMapWithEmptySlots()
	{
		// The opening match sets off the circle bomb under it, which reaches the clear bomb; the NoFirst slot is empty by then.
		UseTempData(("stage", Stage("None", "", 0, "1 1 1 1 6").Replace("Cells\n6 6 6 2 2\n2", "Cells\n6 6 6 2 0\n5").Replace("Bombs\n0", "Bombs\n2")));
		OpenMapList();
		Do("click MapListItem(Clone)", "click InvenBtnStart", "wait 5");
		Assert.Empty(errors);	// the one-map list scrolls to its row too
		// 24 is the 25 slots less the empty one, at 100 points or more each; AllowThousands lets a
		// label such as "2,400" parse.
		Assert.True(int.Parse(Text("GameLabelScore"), System.Globalization.NumberStyles.AllowThousands) >= 24 * 100);
	}

	[Fact]
	public void TwoLineBombsSwappedStaySwappedAndThePlayerMovesAgain()
	{
		// A mission score of 99999 and an 8-second wait keep the stage well inside its end
		// conditions while the cells are set by hand.
		UseTempData(("stage", Stage("None", "", 99999, "1 1 1 1 1")));
		OpenMapList();
		Do("click MapListItem(Clone)", "click InvenBtnStart", "wait 8");
		// The colour is (column + row % 2) % 5, so each row is shifted by one against the row
		// above; for example, cell 11 (column 1, row 2) gets Color2 and cell 12 gets Color3.
		for (int i = 0; i < 25; i++) Board.GetCell(i).m_cellType = CellType.Color1 + (i % 5 + i / 5 % 2) % 5;	// no two neighbours alike
		BoardCell a = Board.GetCell(11), b = Board.GetCell(12);
		a.ChangeToLineBomb(BoardNeighborNames.BNN_TOP);
		b.ChangeToLineBomb(BoardNeighborNames.BNN_TOP_RIGHT);
		PlayTests.Drag(11, 12);
		Do("wait 1");
		// Swapping the two line bombs must leave them in each other's slots instead of swapping
		// them back, and input must be enabled again afterwards.
		Assert.Equal((b, a), (Board.GetCell(11), Board.GetCell(12)));
		Assert.True((bool)Get(PlayerInput.GetInstance(), "m_bEnable"));
	}

	[Fact]
	public void EditorPaintsSavesAndLoadsAMap()
	{
		// No maps are passed, so the file that Load lists later can only be the one this test
		// saves.
		UseTempData();
		Host.Open("editor");
		Engine.Run(0.5f);
		// The size is chosen first and takes effect only on Remake, which fills all 25 slots with
		// Normal tiles and Random cells.
		Do("type MapSizeType 5x5", "click MapBtnRemake");
		Assert.Equal(25, Board.GetBoardSize());
		Assert.True(Enumerable.Range(0, 25).All(i => Board.GetTile(i).m_NormalTileType == TileType.Normal && Board.GetCell(i).m_cellType == CellType.Random));

		// #5 names the fifth tile button, which is slot 4, since the numbering starts at 1; the
		// NoFirst brush also sets that cell to No.
		Do("click TabMapTile", "click BrushNoFirst", "click TileNormal(Clone)#5");
		Assert.Equal((TileType.NoFirst, CellType.No), (Board.GetTile(4).m_NormalTileType, Board.GetCell(4).m_cellType));
		// After the first click turns cell 0 into Color1, its button is found as
		// CellColor1(Clone), so the bomb brush lands on the same slot.
		Do("click TabStartCell", "click BrushColor1", "click CellRandom(Clone)#1", "click BrushLINE_V", "click CellColor1(Clone)");
		Assert.Equal((CellType.Color1, CellBombType.LINE_V), (Board.GetCell(0).m_cellType, (CellBombType)Data.mapBombList[0]));

		Do("click TabOverView", "type MapFileName mine", "type MapInputColors 5", "click ColorClear", "type MapLimitType Move", "type Score0 500");
		// ColorInput1 to ColorInput7 get i % 3, which gives 1 2 0 1 2 0 1, the mission list
		// checked after loading.
		Do(Enumerable.Range(1, 7).Select(i => "type ColorInput" + i + " " + i % 3).ToArray());
		// "ten" is not a number, so Save is refused with a message and no file is written.
		Do("type MapInputLimit ten", "click MapBtnSave");
		Assert.Equal("MapLimit s/turn Error", Text("MessageLabel"));
		Assert.False(File.Exists(MapDataManager.getResMapPath() + "mine.txt"));
		Do("type MapInputLimit 10", "click MapBtnSave");
		Assert.Equal("", Text("MessageLabel"));

		// The board is remade at 7x7 before loading, so every value checked next must come from
		// the saved file.
		Do("type MapSizeType 7x7", "click MapBtnRemake", "click MapBtnLoad", "click MapListItem(Clone)");
		Assert.Equal((5, 5, 5, MapPreferences.LimitType.Move, 10, 500), (Board.m_nSizeCol, Board.m_nSizeRow, Board.m_nCellCount, Board.m_eLimitType, Board.m_nTimeLimit, Board.m_nMissionScore));
		Assert.Equal((MapPreferences.MissionType.Color, "1 2 0 1 2 0 1"), (Board.m_eMissionType, string.Join(" ", Board.m_arrColorsForMission)));
		// The controls are restored as well as the board, ColorInput2 holding 2 % 3 = 2.
		Assert.Equal(("5x5", "10", "2"), (GameObject.Find("MapSizeType").GetComponent<UIPopupList>().value, GameObject.Find("MapInputLimit").GetComponent<UIInput>().value, GameObject.Find("ColorInput2").GetComponent<UIInput>().value));
		Assert.Equal((TileType.NoFirst, CellType.No), (Board.GetTile(4).m_NormalTileType, Board.GetCell(4).m_cellType));
		Assert.Equal((CellType.Color1, CellBombType.LINE_V), (Board.GetCell(0).m_cellType, (CellBombType)Data.mapBombList[0]));
	}

	[Fact]
	public void EditorTestPlaysTheMapAndStopRestoresIt()
	{
		Host.Open("editor");
		Engine.Run(0.5f);
		// A score target of 99999 keeps the test play from ending by score during the 5-second
		// wait.
		Do("type MapSizeType 5x5", "type MapFileName trial", "type Score0 99999", "click MapBtnRemake", "click TabMapTile", "click BrushWeb2", "click TileNormal(Clone)#1");
		Do("click TabOverView", "click MissionWeb", "click TestBtnPlay", "wait 5");
		Assert.Equal("Web 1", Text("MessageLabel"));
		// The editor's Random cells are given real colours for the test play.
		Assert.True(Enumerable.Range(0, 25).All(i => Board.GetCell(i).m_cellType >= CellType.Color1));	// random colours

		// Stop must bring back the edited board: the Web2 tile, Random cells and an enabled Play
		// button.
		Do("click TestBtnStop", "wait 5");
		Assert.Equal(TileType.Web2, Board.GetTile(0).m_NormalTileType);
		Assert.True(Enumerable.Range(0, 25).All(i => Board.GetCell(i).m_cellType == CellType.Random));
		Assert.True(GameObject.Find("TestBtnPlay").GetComponent<UIButton>().enabled);

		Do("click MapBtnClose");
		Assert.True(Engine.QuitRequested);
	}
}
