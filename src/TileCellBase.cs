/*
 * Stores a board index, row and column for a board element; they can be set one at a time, set
 * together, or copied from another instance. No check ties the index to the row and column.
 */
using UnityEngine;

public class TileCellBase : MonoBehaviour
{
	int boardIndex;
	int boardColumn;
	int boardRow;

	public void SetBoardRow(int row)
	{
		boardRow = row;
	}

	public int GetBoardRow()
	{
		return boardRow;
	}

	public void SetBoardColumn(int column)
	{
		boardColumn = column;
	}

	public int GetBoardColumn()
	{
		return boardColumn;
	}

	public int GetBoardIndex()
	{
		return boardIndex;
	}

	public void SetBoardIndex(int index, int row, int column)
	{
		boardIndex = index;
		boardColumn = column;
		boardRow = row;
	}

	/// <summary>
	/// fromSrc must not be null.
	/// </summary>
	public void SetBoardIndex(TileCellBase fromSrc)
	{
		boardIndex = fromSrc.boardIndex;
		boardColumn = fromSrc.boardColumn;
		boardRow = fromSrc.boardRow;
	}
}
