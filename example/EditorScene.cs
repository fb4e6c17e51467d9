// The map-editor scene: MapEditorPanel with its tabs and brushes, the map list and
// GamePanel in edit mode. Tile and cell clicks reach the editor only under ver3, so ConstantObj has it.
using UnityEngine;

public static partial class Host
{
	/// <summary>
	/// Builds the editor scene in creation order: camera and ConstantObj first, then the panel's
	/// buttons, the six tab panels, each tab's widgets, and last the map list, the edit-mode
	/// GamePanel and the cursor.
	/// </summary>
	public static void EditorScene()
	{
		// Both flags are true, so the ConstantObj made here has m_bVer3 and m_bEditMode set.
		var camera = Basics(true, true);
		Obj(null, "BoardCommon", typeof(BoardCommon)).GetComponent<BoardCommon>().m_bRandomShowHide = false;
		var root = Obj(null, "UI Root");
		var p = Obj(root, "MapEditorPanel", typeof(MapEditorPanel));
		Buttons(p, "MapBtnClose", "TestBtnPlay", "TestBtnStop");
		Label(p, "MessageLabel");
		GameObject tabs = Obj(p, "_MapTabBtns"), panels = Obj(p, "_MapTabPanels");
		var tab = new GameObject[6];
		int i = 0;
		// Each name gives a toggle "Tab"+name in radio group 1 and a panel of the same name; tab[]
		// keeps this order, so tab[0] is OverView, tab[1] MapTile and tab[2] StartCell.
		foreach (var name in new[] { "OverView", "MapTile", "StartCell", "InPlay", "Ending", "XML" })
		{
			Toggle(tabs, "Tab" + name, 1);
			tab[i++] = Obj(panels, name);
		}
		int tabSlot = slot;	// the tabs show one at a time, so their widgets share slots

		var file = Button(tab[0], "MapFileName", typeof(UIInput));
		Buttons(file, "MapBtnLoad", "MapBtnSave", "MapBtnFolder");
		var size = Obj(tab[0], "MapSize");
		Button(size, "MapSizeType", typeof(UIPopupList));
		Button(size, "MapBtnRemake");
		Button(tab[0], "MapInputColors", typeof(UIInput));
		var limit = Obj(tab[0], "MapLimit");
		Button(limit, "MapLimitType", typeof(UIPopupList));
		Button(limit, "MapInputLimit", typeof(UIInput));
		var mission = Obj(tab[0], "MapMission");	// toggles in MissionType order
		Toggle(mission, "MissionNone", 3);
		Toggle(mission, "MissionWeb", 3);
		var colors = Toggle(mission, "ColorClear", 3);
		// Seven colour slots, Color1 to Color7, each an object under ColorClear holding its own
		// input.
		for (i = 1; i <= 7; i++) Button(Obj(colors, "Color" + i), "ColorInput" + i, typeof(UIInput));
		Button(Obj(tab[0], "MapMissionScore"), "Score0", typeof(UIInput)).GetComponent<UIInput>().value = "0";

		// Rewinding slot puts the first tile brush on the grid slot of the first OverView widget.
		slot = tabSlot;
		var tiles = Obj(tab[1], "TileType");
		// One brush per TileType from 0 through Wilt, all in radio group 2, each with a BoardTile
		// that carries its tile type.
		for (i = 0; i <= (int)TileType.Wilt; i++)
			Toggle(tiles, "Brush" + (TileType)i, 2, typeof(BoardTile)).GetComponent<BoardTile>().m_NormalTileType = (TileType)i;

		slot = tabSlot;
		var cells = Obj(tab[2], "Cells");
		// Bomb gives a bomb type only for the three bomb cell types and NONE for the rest.
		for (i = 0; i <= (int)CellType.RandC14; i++) CellBrush(cells, "Brush" + (CellType)i, (CellType)i, Bomb((CellType)i));
		var bombs = Obj(tab[2], "Bombs");
		// Relies on the CellBombType order: every value from LINE_V through LINE_VSB gets a brush;
		// CIRCLE_BOMB lies outside that run and is added on the next line.
		for (var b = CellBombType.LINE_V; b <= CellBombType.LINE_VSB; b++) CellBrush(bombs, "Brush" + b, CellType.None, b);
		CellBrush(bombs, "BrushCIRCLE_BOMB", CellType.None, CellBombType.CIRCLE_BOMB);

		MapList(root);
		Game(root, true);
		Obj(root, "Cursor", typeof(UICursor)).GetComponent<UICursor>().uiCamera = camera;
	}

	// A toggle of a radio group, clickable.
	static GameObject Toggle(GameObject parent, string name, int group, params System.Type[] more)
	{
		// Button adds the UIToggle instead of a UIButton, places it at the next slot and gives it
		// a collider; extra components come after the toggle.
		var g = Button(parent, name, typeof(UIToggle));
		g.GetComponent<UIToggle>().group = group;
		foreach (var t in more) g.AddComponent(t);
		return g;
	}

	static void CellBrush(GameObject parent, string name, CellType cell, CellBombType bomb)
	{
		// Cell and bomb brushes share radio group 4, so one of them is selected at a time.
		var brush = Toggle(parent, name, 4, typeof(BoardCellType)).GetComponent<BoardCellType>();
		brush.m_cellType = cell;
		brush.m_bombType = bomb;
	}
}
