/*
 * Turns a single-pointer press, drag and release on the board into cell swaps. Update does nothing
 * unless input is enabled and the game panel is valid. A press starts a drag, and each dragging
 * frame raycasts the pointer: the first hit picks a cell and enlarges it. Moving more than 0.03
 * from the press point, or releasing the pointer, passes the cell and the offset to
 * BoardController.SwitchCell. Clock bombs are sent to CellClicked instead of being dragged.
 */
using UnityEngine;

public class PlayerInput : MonoBehaviour
{
    static PlayerInput pi = null;
	static public PlayerInput GetInstance() {
		if ( pi == null ) {
			pi = FindObjectOfType(typeof(PlayerInput)) as PlayerInput;
			if ( pi == null )
				pi = new GameObject("PlayerInput").AddComponent<PlayerInput>();
		}
		return pi;
	}

    void Awake()
    {
		// Only one touch is tracked, so the single mouse-button path stays consistent.
		Input.multiTouchEnabled = false;
    }

	private bool m_bDrag;
	private BoardCell m_currCell;
	private bool m_bEnable = false;
    private Vector3 m_groundMousePos = Vector3.zero;
    private Vector3 m_clickedPos = Vector3.zero;

    /// <summary>
    /// Clears any drag in progress, so re-enabling input never resumes an old drag.
    /// </summary>
    public void EnableInput(bool bToEnable)
    {
		m_bEnable = bToEnable;
		m_bDrag = false;
		m_currCell = null;
    }

    void Update()
    {
		if ( !m_bEnable )
			return;

		if ( !GamePanel.GetInstance().ValidPanel() )
			return;

		if ( Input.GetMouseButtonDown(0) )
		{
			m_bDrag = true;
			BoardController.GetInstance().StartDrag();
		}
		
		// On a frame with both a press and a release, this ends the drag before DragObj can run.
		if ( Input.GetMouseButtonUp(0) )
			EndDragging();
		
		if ( m_bDrag == true )
			DragObj( Input.mousePosition );
    }

	/// <summary>
	/// Reached only if no threshold swap already cleared m_currCell. It restores the cell's scale
	/// and swaps using the current offset, which may be near zero.
	/// </summary>
	void EndDragging()
	{
		m_bDrag = false;
		
		if ( m_currCell != null )
		{
			m_currCell.transform.localScale = Vector3.one;

			BoardController.GetInstance().SwitchCell( m_currCell, m_groundMousePos-m_clickedPos );
		}
		
		m_currCell = null;
	}

	void DragObj(Vector3 pos)
    {
		RaycastHit rayHit;
		// Only layers in m_maskPick count; a miss leaves the drag state as it is.
		if ( Physics.Raycast(UICamera.mainCamera.ScreenPointToRay(pos), out rayHit, Mathf.Infinity, ConstantObj.GetInstance().m_maskPick) )
		{
			bool bGoDrag = true;
			// Outside ver3, the hit object must also carry the BoardTile tag.
			if ( !ConstantObj.GetInstance().m_bVer3 )
			{
				string tag = rayHit.transform.gameObject.tag;
				if ( tag != "BoardTile" )	//	tile tag for editor ver2 is BoardTile
					bGoDrag = false;
			}

			if ( bGoDrag )
			{
				Vector3 tmpPos = rayHit.point;
				// The z component is zeroed so the offset lies in the board plane.
				tmpPos.z = 0.0f;
				m_groundMousePos = tmpPos;
				
				if ( m_currCell == null )
				{
					m_clickedPos = tmpPos;
					// The cell comes from BoardCommon's own mouse lookup, not from rayHit.
					m_currCell = BoardCommon.GetInstance().GetCellFromMouse();
					if ( m_currCell == null )
					{
						m_bDrag = false;
						return;
					}

					BoardTile boardTile = BoardCommon.GetInstance().GetTile( m_currCell );
					if ( boardTile == null || !boardTile.IsDraggable() )
					{
						m_bDrag = false;
						m_currCell = null;
						return;
					}

					// If the cell is still moving after SetMoveTo, the drag is cancelled.
					m_currCell.SetMoveTo( boardTile.transform.localPosition );
					if ( m_currCell.IsMoving() )
					{
						m_bDrag = false;
						m_currCell = null;
						boardTile = null;
						return;
					}

					if ( m_currCell.m_bombType == CellBombType.CLOCK_BOMB )
					{
						m_bDrag = false;
						BoardController.GetInstance().CellClicked( m_currCell );
						m_currCell = null;
						boardTile = null;
						return;
					}

					m_currCell.transform.localScale = 1.2f*Vector3.one;
				}
				else
				{
					Vector3 mv = m_groundMousePos-m_clickedPos;
					// An offset of (0.02, 0.025, 0) has magnitude of about 0.032, so it triggers a
					// swap. Clearing m_currCell then makes the later release do nothing.
					if ( Vector3.Magnitude(mv) > 0.03f )
					{
						m_bDrag = false;
						BoardController.GetInstance().SwitchCell( m_currCell, mv );
						m_currCell = null;
					}
				}
			}
		}
    }
}
