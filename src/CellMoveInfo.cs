using UnityEngine;

/// <summary>
/// One step of a cell animation: m_dir is added to the position (Drop, Move) or scale (Scale) each
/// frame for m_frameLimit frames.
/// </summary>
public class CellMoveInfo {
	public CellMoveType m_type;
	public int m_frameLimit;
	public Vector3 m_dir;

	public CellMoveInfo(CellMoveType type, int frames, Vector3 dir) {
		m_type = type;
		m_frameLimit = frames;
		m_dir = dir;
	}
}
