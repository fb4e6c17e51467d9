/*
 * Holds a hexagonal board as two flat lists, tiles underneath and cells on top, both addressed by
 * a board index, and builds, replaces, positions and shuffles their NGUI objects under GamePanel's
 * tile and cell panels. GetInstance finds or creates the single component. SetboardPosStartPos
 * must run after the row and column counts are set and before GetPosition, which CreateTile uses
 * to place each new tile. GetNewTile and GetNewCell create the prefab instances and shrink them on
 * boards of 9 or more rows or columns. Neighbour lookups treat adjacent rows as index ±1 and
 * adjacent columns as index ± m_nSizeRow, with odd columns drawn half a row lower. ShuffleCore is
 * a coroutine that first calls TransitionSwap with a fixed offset on each movable cell, then swaps
 * those cells in random pairs.
 */
using System.Collections.Generic;
using UnityEngine;
using Math = System.Math;
using System.Collections;

///////////////////////////////////////////////////////////////////////////////

public class BoardCommon : MonoBehaviour
{
    /// <summary>
    /// GetInstance caches the component here, so later calls return it without searching the scene
    /// again.
    /// </summary>
    static private BoardCommon       m_sInstance   = null;               ///< singleton instace
    public MapPreferences.MissionType m_eMissionType;
    public int                       m_nCurrentSlot;

    /// <summary>
    /// GetTile and SetTile use the list position as the board index, so the list must hold tiles in
    /// board-index order.
    /// </summary>
    private List<BoardTile>     m_kTiles = new List<BoardTile>();      ///< board tiles
    /// <summary>
    /// Indexed the same way as m_kTiles; ChangeCell and ShuffleCore overwrite entries in place, so
    /// each slot holds the cell currently over the tile with that index.
    /// </summary>
    private List<BoardCell>     m_kCells = new List<BoardCell>();      ///< blocker + Boosters + Obstacles
    /// <summary>
    /// Filled by SetboardPosStartPos and read by GetPosition; it stays zero until the first call.
    /// </summary>
    private Vector3             m_kBoardPosStart = Vector3.zero;       // 시작 위치 (0, 0)

    /// <summary>
    /// When true, GetNewCell picks random colour prefabs and attaches no click handler, and both
    /// click handlers return without notifying MapEditorPanel.
    /// </summary>
    public bool                 m_bRandomShowHide  = true;

    /// <summary>
    /// Also the index stride between neighbouring columns in GetNeighbourIndex and GetIndex; 9 or
    /// more here, or in m_nSizeCol, makes GetNewTile and GetNewCell shrink sprites and colliders.
    /// </summary>
    public int                  m_nSizeRow    = 7;                    ///< current Board Row Size
    public int                  m_nSizeCol    = 7;                    ///< current Board Col Size
	/// <summary>
	/// Number of colour prefabs GetNewCell picks from, counted upward from CellType.Color1.
	/// </summary>
	public int                  m_nCellCount  = 7;                    ///< current Board Blocker Size
    
    public MapPreferences.LimitType  m_eLimitType        = MapPreferences.LimitType.Time;
    public int                  m_nTimeLimit             = 60;
    public List<int>            m_kScoreStar             = new List<int>();
    public List<int>            m_arrColorsForMission    = new List<int>();
    public int                  m_nMissionScore;

    ///////////////////////////////////////////////////////////////////////////

    static public BoardCommon GetInstance()
    {
        if (m_sInstance == null)
        {
            // An existing component in the scene is reused; a new GameObject named "BoardCommon"
            // is made only when none is found.
            m_sInstance = GameObject.FindObjectOfType(typeof(BoardCommon)) as BoardCommon;
            if (m_sInstance == null)
            {
                m_sInstance = new GameObject("BoardCommon").AddComponent<BoardCommon>();
            }
        }
        return m_sInstance;
    }

    public void SetTile(int _nIndex, BoardTile _kTile)
    {
        // Overwrites an existing slot; the list indexer does not grow the list, so the index must
        // already exist.
        m_kTiles[_nIndex] = _kTile;
    }

    public int GetCellCount()
    {
        return m_kCells.Count;
    }

    public void SetCell(BoardCell _kCell)
    {
        // Stores the cell at the index the cell itself reports.
        m_kCells[_kCell.GetBoardIndex()] = _kCell;
    }

    public void SetCell(int _nIndex, BoardCell _kCell)
    {
        m_kCells[_nIndex] = _kCell;
    }

    public int GetBoardSize()
    {
        // A 7 x 7 board gives 49; ShuffleCore walks indices 0 through 48.
        return m_nSizeRow * m_nSizeCol;
    }

    public int GetIndex(int nRow, int col)
    {
        // The row is multiplied by m_nSizeRow; with 7 rows, row 2 col 3 gives 17.
        return nRow * m_nSizeRow + col;
    }

    public BoardCell GetCell(int _nIndex)
    {
        return m_kCells[_nIndex];
    }

    public BoardCell GetCell(int _nRow, int _nCol)
    {
        return m_kCells[GetIndex(_nRow, _nCol)];
    }

    public BoardCell GetCell(TileCellBase _kBoard)
    {
        return m_kCells[_kBoard.GetBoardIndex()];
    }

    public BoardTile GetTile(int _nIndex)
    {
        return m_kTiles[_nIndex];
    }

    public BoardTile GetTile(int _nRow, int _nCol)
    {
        return m_kTiles[GetIndex(_nRow, _nCol)];
    }

    public BoardTile GetTile(TileCellBase _kBoard)
    {
        return m_kTiles[_kBoard.GetBoardIndex()];
    }

    
    /// 주어진 타일/블록의 이웃한 방향의 index값을 반환
    public int GetNeighbourIndex(TileCellBase _kBoard, BoardNeighborNames _eNeighbor)
    {
        // Adjacent rows differ by 1 in index and adjacent columns by m_nSizeRow; -1 means the
        // neighbour would be off the board.
        int nIndex = _kBoard.GetBoardIndex();
        int nRow = _kBoard.GetBoardRow();
        int nCol = _kBoard.GetBoardColumn();

        // With 7 rows, a cell at index 17, row 3, even column 2 gives TOP 18, TOP_RIGHT 25,
        // BOTTOM_RIGHT 24, BOTTOM 16, BOTTOM_LEFT 10 and TOP_LEFT 11.
        switch (_eNeighbor)
        {
            case BoardNeighborNames.BNN_TOP:
                {
                    if (nRow + 1 == m_nSizeRow)
                        return -1;
                    return nIndex + 1;
                }

            case BoardNeighborNames.BNN_TOP_RIGHT:
                {
                    if (nCol + 1 == m_nSizeCol)
                        return -1;

                    // Even columns sit half a row higher than odd ones, because GetPosition lowers
                    // odd columns, so from an even column the upper-right neighbour is one row up
                    // in the next column and is missing on the top row.
                    if ((nCol % 2) == 0)
                    {
                        if (nRow + 1 == m_nSizeRow)
                            return -1;
                        return nIndex + 1 + m_nSizeRow;
                    }
                    // From an odd column, the same row in the next column is already the
                    // upper-right neighbour.
                    return nIndex + m_nSizeRow;
                }

            case BoardNeighborNames.BNN_BOTTOM_RIGHT:
                {
                    if (nCol + 1 == m_nSizeCol)
                        return -1;

                    if ((nCol % 2) == 0)
                    {
                        return nIndex + m_nSizeRow;
                    }
                    // From an odd column the lower-right neighbour is one row down, which does not
                    // exist on row 0.
                    if (0 == nRow)
                        return -1;

                    return (nIndex - 1 + m_nSizeRow);
                }

            case BoardNeighborNames.BNN_BOTTOM:
                {
                    if (0 == nRow)
                        return -1;
                    return nIndex - 1;
                }

            case BoardNeighborNames.BNN_BOTTOM_LEFT:
                {
                    if (0 == nCol)
                        return -1;

                    // From an even column the lower-left neighbour is the same row in the previous
                    // column.
                    if ((nCol % 2) == 0)
                        return nIndex - m_nSizeRow;

                    if (0 == nRow)
                        return -1;

                    return (nIndex - 1 - m_nSizeRow);
                }

            case BoardNeighborNames.BNN_TOP_LEFT:
                {
                    if (0 == nCol)
                        return -1;

                    // From an even column the upper-left neighbour is one row up in the previous
                    // column, so the top row has none.
                    if ((nCol % 2) == 0)     // 짝수
                    {
                        if (nRow + 1 == m_nSizeRow)
                            return -1;
                        return nIndex + 1 - m_nSizeRow;
                    }
                    return nIndex - m_nSizeRow;
                }

            default:
                break;
        }
        // Any value outside the six directions, including BNN_MAX, also gives -1.
        return -1;
    }

    /// 주어진 index가 인접 블럭인지 검사
    public bool IsNeighbour(TileCellBase _kBoard, int _nIndex)
    {
        // Tries every value from 0 to BNN_MAX - 1; since off-board directions yield -1, passing -1
        // as _nIndex returns true for any edge cell.
        for (int n = 0; n < (int)BoardNeighborNames.BNN_MAX; ++n)
        {
            if (GetNeighbourIndex(_kBoard, (BoardNeighborNames)n) == _nIndex)
            {
                return true;
            }

        }
        return false;
    }

    //================================== Master Move Functions ===================

    // 시작점을 왼쪽 상단으로 이동시킴
    public void SetboardPosStartPos()
    {
        // With the half-spacing step below, the start lands (n - 1) / 2 spacings from the origin
        // for odd and even counts alike: 7 rows give 3 row spacings, 8 rows give 4 minus a half,
        // 3.5.
        bool bOddRows = false;
        int row = m_nSizeRow;
        if (row % 2 != 0)
        {
            --row;
            bOddRows = true;
        }

        bool bOddCols = false;
        int col = m_nSizeCol;
        if (col % 2 != 0)
        {
            --col;
            bOddCols = true;
        }

        m_kBoardPosStart = Vector3.zero;
        // GetPosition subtracts start.y, so subtracting TopSpacing here raises every row by
        // TopSpacing; LeftSpacing likewise shifts every column right.
        m_kBoardPosStart.y = (row / 2) * ConstantObj.GetInstance().m_rowSpacing - ConstantObj.GetInstance().m_TopSpacing;
        m_kBoardPosStart.x = -(col / 2) * ConstantObj.GetInstance().m_colSpacing + ConstantObj.GetInstance().m_LeftSpacing;

        if (!bOddRows)
        {
            m_kBoardPosStart.y -= (ConstantObj.GetInstance().m_rowSpacing / 2.0f);
        }
        if (!bOddCols)
        {
            m_kBoardPosStart.x += (ConstantObj.GetInstance().m_colSpacing / 2.0f);
        }
    }

    // 위치값을 계산
    public Vector3 GetPosition(int _idxRow, int _idxCol)
    {
        // With 7 rows, row 0 gets y = TopSpacing - 3 * rowSpacing and row 6 gets TopSpacing + 3 *
        // rowSpacing, centring the rows on TopSpacing; x grows by colSpacing per column from the
        // start.
        Vector3 pos = new Vector3(m_kBoardPosStart.x + (ConstantObj.GetInstance().m_colSpacing * _idxCol), (ConstantObj.GetInstance().m_rowSpacing * _idxRow) - m_kBoardPosStart.y, m_kBoardPosStart.z);
        // Odd columns drop by half a row, the stagger GetNeighbourIndex relies on.
        if (_idxCol % 2 != 0)
        {
            pos.y -= (ConstantObj.GetInstance().m_rowSpacing / 2.0f);
        }
        return pos;
    }
    //========================= Master Move Functions End ========================
    public BoardCell GetCellFromMouse()
    {
        // Returns the first cell in index order whose UIButton is Pressed, or null if none is;
        // every cell needs a UIButton.
        for (int _idx = 0; _idx < m_kCells.Count; ++_idx)
        {
            UIButton _kButton = m_kCells[_idx].gameObject.GetComponent<UIButton>();
            if (_kButton.state != UIButtonColor.State.Pressed)
                continue;

            return m_kCells[_idx];
        }
        return null;
    }

    public void CreateTile(int _nPlayIndex, int _nRow, int _nCol, TileType _eType)
    {
        // For GetTile to find this tile, _nPlayIndex must equal its position in m_kTiles, so tiles
        // have to be created in index order.
        Vector3 _vec = GetPosition(_nRow, _nCol);
        BoardTile _kTile = GetNewTile((int)_eType);
        _kTile.transform.localPosition = _vec;
        _kTile.SetBoardIndex(_nPlayIndex, _nRow, _nCol);
        m_kTiles.Add(_kTile);
    }

    public void ChangeTile(BoardTile _kTile, TileType _eType)
    {
        // The replacement takes the old tile's position, board index and list slot before the old
        // object is destroyed.
        BoardTile _kNew = GetNewTile((int)_eType);
        _kNew.transform.localPosition = _kTile.transform.localPosition;
        _kNew.SetBoardIndex(_kTile);
        m_kTiles[_kTile.GetBoardIndex()] = _kNew;
        Destroy(_kTile.gameObject);
    }

    public BoardCell CreateCell(int _nPlayIndex, int _nRow, int _nCol, CellType _eType = CellType.Random)
    {
        // No position is set here, unlike CreateTile; the same index-order rule applies to
        // m_kCells.
        BoardCell _kCell = GetNewCell(_eType);
        _kCell.SetBoardIndex(_nPlayIndex, _nRow, _nCol);
        m_kCells.Add(_kCell);
        return _kCell;
    }

    public BoardCell ChangeCell(BoardCell _kCell, CellType _eType)
    {
        BoardCell _kNew = GetNewCell(_eType);
        _kNew.SetBoardIndex(_kCell);
        int _nIndex = _kCell.GetBoardIndex();
        SetCell(_nIndex, _kNew);
        
        // The new cell is placed over the tile with the same index, then the old cell object is
        // destroyed.
        _kNew.SetPosition(GetTile(_nIndex).transform.localPosition);
        Destroy(_kCell.gameObject);
        return _kNew;
    }

    /// When User control board tiles by mouse event
    void GameTileClicked()
    {
        // Editor clicks are forwarded only when random colours are off and m_bVer3 is set.
        if (m_bRandomShowHide || ConstantObj.GetInstance().m_bVer3 == false)
            return;

        // true marks a tile click; GameCellClicked passes false.
        MapEditorPanel.GetInstance().TileCellClicked(true);
    }

    void GameCellClicked()
    {
        if (m_bRandomShowHide || ConstantObj.GetInstance().m_bVer3 == false)
            return;

        MapEditorPanel.GetInstance().TileCellClicked(false);
    }

    public BoardTile GetNewTile(int _nNumber)
    {
        // _nNumber indexes m_pfTilePrefab; CreateTile and ChangeTile pass a TileType cast to int.
        GameObject _kObj = NGUITools.AddChild(GamePanel.GetInstance().GetPanelTiles(), ConstantObj.GetInstance().m_pfTilePrefab[_nNumber]);
        // Every tile gets the handler, and GameTileClicked decides whether to act; ClearBoard
        // removes it again.
        EventDelegate.Add(_kObj.GetComponent<UIButton>().onClick, GameTileClicked);
        // The collider is resized with the sprite so clicks hit the smaller 56 x 50 area; the
        // prefab must carry a BoxCollider.
        if (m_nSizeRow >= 9 || m_nSizeCol >= 9)
        {
            UISprite _kSprite = _kObj.GetComponent<UISprite>();
            if (_kSprite != null)
            {
                _kSprite.width = 56;
                _kSprite.height = 50;
            }
            BoxCollider _kCollider = _kObj.GetComponent<BoxCollider>();
            _kCollider.size = new Vector3(56, 50, 0);
        }
        return _kObj.GetComponent<BoardTile>();
    }

    /// Create Cell Prefab 
    public BoardCell GetNewCell(CellType _eType = CellType.Random)
    {
        GameObject kPrefab = null;
        GameObject kNewObj = null;
        BoardCell kCell = null;

        switch (_eType)
        {
            case CellType.Random:
                {
                    if (m_bRandomShowHide)
                    {
                        // Integer Random.Range excludes the upper bound, so with m_nCellCount 7
                        // the prefab is one of Color1 through Color1 + 6.
                        kPrefab = ConstantObj.GetInstance().m_pfCellPrefab[Random.Range(0, m_nCellCount) + (int)CellType.Color1];
                    }
                    else
                    {
                        // Without random colours, the prefab stored for CellType.Random itself is
                        // used.
                        kPrefab = ConstantObj.GetInstance().m_pfCellPrefab[(int)_eType];
                    }
                    kNewObj = NGUITools.AddChild(GamePanel.GetInstance().GetPanelCells(), kPrefab);
                    kCell = kNewObj.GetComponent<BoardCell>();
                }
                break;

            default:
                // Any other type indexes m_pfCellPrefab by its own enum value.
                kPrefab = ConstantObj.GetInstance().m_pfCellPrefab[(int)_eType];
                kNewObj = NGUITools.AddChild(GamePanel.GetInstance().GetPanelCells(), kPrefab);
                kCell = kNewObj.GetComponent<BoardCell>();
                break;
        }

        // Cells on large boards shrink to 42 x 42, collider included.
        if (m_nSizeRow >= 9 || m_nSizeCol >= 9)
        {
            UISprite kSprite = kNewObj.GetComponent<UISprite>();
            if (kSprite != null)
            {
                kSprite.width = 42;
                kSprite.height = 42;
            }
            BoxCollider kCollider = kNewObj.GetComponent<BoxCollider>();
            kCollider.size = new Vector3(42, 42, 0);
        }


        // Cells get a click handler only when random colours are off; ClearBoard removes only tile
        // handlers.
        if (m_bRandomShowHide == false)
        {
            EventDelegate.Add(kNewObj.GetComponent<UIButton>().onClick, GameCellClicked);
        }

        return kCell;
    }

    public void DestroyGameSub()
    {
        // Nothing is destroyed if either panel is missing; m_kTiles and m_kCells are left
        // untouched either way, and ClearBoard empties them.
        if (GamePanel.GetInstance().GetPanelCells() == null || GamePanel.GetInstance().GetPanelTiles() == null)
            return;

        // Walks children from last to first.
        for (int i = GamePanel.GetInstance().GetPanelCells().transform.childCount - 1; i >= 0; --i)
        {
            Destroy(GamePanel.GetInstance().GetPanelCells().transform.GetChild(i).gameObject);
        }

        for (int i = GamePanel.GetInstance().GetPanelTiles().transform.childCount - 1; i >= 0; --i)
        {
            // The cells panel can be a child of the tiles panel; it is skipped so the container
            // survives while its children are destroyed above.
            if (GamePanel.GetInstance().GetPanelCells() == GamePanel.GetInstance().GetPanelTiles().transform.GetChild(i).gameObject)
                continue;
            Destroy(GamePanel.GetInstance().GetPanelTiles().transform.GetChild(i).gameObject);
        }
    }

    public void ClearBoard()
    {
        // Unhooks GameTileClicked from each tile, then empties both lists without destroying any
        // GameObject.
        for (int i = 0; i < m_kTiles.Count; ++i)
        {
            EventDelegate.Remove(m_kTiles[i].GetComponent<UIButton>().onClick, GameTileClicked);
        }

        m_kTiles.Clear();
        m_kCells.Clear();
    }

    public void ShowHideCells(bool _Show)
    {
        // Toggles the whole cells panel at once, not single cells.
        GamePanel.GetInstance().GetPanelCells().SetActive(_Show);
    }

    /// Shuffle Core Function
    public IEnumerator ShuffleCore()
    {
        // Passed to TransitionSwap for each movable cell in the first pass.
        Vector3 _deltaOffset = new Vector3(0, 1.2f, 0);		
        List<BoardCell> _vecMoves = new List<BoardCell>();
        BoardCell _kCell;

        // Null slots, cells of type No or Random and cells whose tile is not draggable stay put;
        // each other cell is collected and started one frame after the previous one.
        for (int i = 0; i < GetBoardSize(); ++i)
        {
            _kCell = GetCell(i);
            if (_kCell == null)
                continue;

            bool bMovable = true;
            switch (_kCell.m_cellType)
            {
                case CellType.No:
                case CellType.Random:
                    bMovable = false;
                    break;
            }
            
            if(bMovable)
            {
                BoardTile _tile = GetTile(i);
                if (_tile.IsDraggable() == false)
                {
                    bMovable = false;
                }
            }
            if(bMovable)
            {
                _vecMoves.Add(_kCell);
                _kCell.TransitionSwap(_deltaOffset);
                yield return new WaitForEndOfFrame();
            }
        }

        // Needs at least one movable cell: with an empty list Count - 1 is -1 and the indexer
        // throws. Polling every 0.1 s, waits until the last started cell stops moving.
        BoardCell last = _vecMoves[_vecMoves.Count - 1];
        while (last.IsMoving() == true)
        {
            yield return new WaitForSeconds(0.1f);
        }

        yield return new WaitForSeconds(0.3f);
        // Runs after a further 0.3 s pause, once the first pass has settled.
        GamePanel.GetInstance().ShowShuffleLabel(false, true);
        // Each pass draws two random cells and removes both so none is picked twice. Both indices
        // are read before SetBoardIndex rewrites them: A at 5 and B at 12 leave A stored at 12
        // with tile 12's position and index, and B at 5.
        while (_vecMoves.Count > 1)
        {
            int _n1 = Random.Range(0, _vecMoves.Count);
            BoardCell _cell1 = _vecMoves[_n1];
            _vecMoves.RemoveAt(_n1);

            int _n2 = Random.Range(0, _vecMoves.Count);
            BoardCell _cell2 = _vecMoves[_n2];
            _vecMoves.RemoveAt(_n2);

            int _nCell1 = _cell2.GetBoardIndex();
            int _nCell2 = _cell1.GetBoardIndex();

            BoardTile _sTile1 = m_kTiles[_nCell1];
            BoardTile _sTile2 = m_kTiles[_nCell2];
            SetCell(_nCell1, _cell1);
            _cell1.TransitionSwap(_sTile1.transform.localPosition);
            _cell1.SetBoardIndex(_sTile1);
            SetCell(_nCell2, _cell2);
            _cell2.TransitionSwap(_sTile2.transform.localPosition);
            _cell2.SetBoardIndex(_sTile2);

            last = _cell2;
            yield return new WaitForEndOfFrame();
        }

        // With an odd count one cell is left over; it is sent to the position of its own tile.
        if (_vecMoves.Count > 0)
        {
            int _n1 = 0;
            BoardCell _cell1 = _vecMoves[_n1];
            _vecMoves.RemoveAt(_n1);
            _cell1.TransitionSwap(m_kTiles[_cell1.GetBoardIndex()].transform.localPosition);
            last = _cell1;
            yield return new WaitForEndOfFrame();
        }

        // Only the last cell moved is watched, once per physics step; the coroutine ends one frame
        // after it stops.
        while (last.IsMoving() || last.IsMoving() )
        {
            yield return new WaitForFixedUpdate();
        }
        yield return null;
    }
}
