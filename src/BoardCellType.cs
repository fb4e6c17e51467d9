using UnityEngine;

// type of board cell.
public class BoardCellType : MonoBehaviour
{
	// *** cell type *** //
	public CellType m_cellType;

	// *** cell bomb type *** //
	public CellBombType m_bombType;
}
