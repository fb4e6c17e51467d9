/*
 * Classifies a tile by m_NormalTileType: No, Normal, NoFirst and Web1 to Web5 count as breakable,
 * and only No and Normal as draggable, so every draggable tile is also breakable.
 */
using UnityEngine;

public class BoardTile : TileCellBase
{
	public TileType  m_NormalTileType;
	public PortalType m_PortalType;

	public BoardTile()
	{

	}

	public bool IsBreakable()
	{
		switch (m_NormalTileType)
		{
			case TileType.No:
			case TileType.Normal:
			case TileType.NoFirst:
			case TileType.Web1:
			case TileType.Web2:
			case TileType.Web3:
			case TileType.Web4:
			case TileType.Web5:

				return true;

			default:
				break;
		}

		return false;
	}

	public bool IsDraggable()
	{
		switch (m_NormalTileType)
		{
			case TileType.No:
			case TileType.Normal:

				return true;

			default:
				break;
		}

		return false;
	}
}
