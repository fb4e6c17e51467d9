/*
 * A board cell animates itself from a queue of per-frame move and scale steps and decides what
 * replaces it when it dies. Callers queue animations through TransitionBounding, TransitionSwap,
 * ScaleBomb, DyingCore or HintShow. Update applies the first step each frame, removes it after its
 * frame limit, and runs the one pending m_descCommand once the queue is empty. SetMatchInfo and
 * SetNextType set m_buildingBomb; CommandToDie then asks BoardCommon for a new cell, and
 * SetNextCell gives that cell this cell's target position and board index and turns it into a
 * bomb. Many branches depend on ConstantObj's m_bVer3 flag.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// A board cell is basic cell information. This cell is just not a colored tile(GridTile) but it contains properties suitable for board cell (like a match id). 
public class BoardCell : TileCellBase
{
	/// <summary>
	/// The action Update runs when the move queue empties. Only one is held at a time, so each new
	/// animation overwrites the command of the one before it.
	/// </summary>
	private enum OnMoveDone
	{
		None = 0,
		CallCellDropEnded,
		HintContinue,
		ReturnPosition,
		ReturnScale,
		Die
	}

	// *** type description *** //
	public CellType m_cellType;
	public CellBombType m_bombType;

	// *** dead flag *** //
	private bool m_dead = false;

	// *** crashed flag *** //
	private bool m_crashedFinal = false;

	// *** building bomb *** //
	private bool m_buildingBomb = false;
	/// <summary>
	/// Bomb type the replacement cell will become. It is written only through SetNextType, which
	/// also sets m_buildingBomb.
	/// </summary>
	private CellBombType m_nextType;
	/// <summary>
	/// Replacement cell created by CommandToDie; SetNextCell copies this cell's position and board
	/// index onto it.
	/// </summary>
	private BoardCell m_nextCell = null;

	// *** move to *** //
	private Vector3 m_moveTo = Vector3.zero;

	// *** match id *** //
	private List<int> m_matchVectors = new List<int>();
	
	// *** bomb dir objs *** //
	public List<int> m_bombDirIDs = new List<int>();
	/// <summary>
	/// Marker components kept parallel to m_bombDirIDs; ClearDirObjs empties both lists together.
	/// </summary>
	public List<BoardCellDir> m_bombDirs = new List<BoardCellDir>();

	// *** cell move info list *** //
	private List<CellMoveInfo> m_moveInfoList = new List<CellMoveInfo>();

	// *** frame counter *** //
	private int m_frameCounter = 0;

	// *** command on move done *** //
	private OnMoveDone m_descCommand = OnMoveDone.None;

	// *** hint flag *** //
	private bool m_isHint = false;

	// *** check whether this cell is dead *** //
	public bool IsDead()
	{
		return m_dead;
	}

	// *** is this cell moving *** //
	public bool IsMoving()
	{
		// This is also true while only scale steps are queued, such as a hint pulse.
		return m_moveInfoList.Count > 0;
	}

	// *** set dy of move to *** //
	public void SetMoveTo(Vector3 to)
	{
		m_moveTo = to;
	}

	// *** get dy of move to *** //
	public Vector3 GetMoveTo()
	{
		return m_moveTo;
	}

	// *** set position *** //
	public void SetPosition(Vector3 p)
	{
		// Setting the target as well stops Update's idle branch from snapping the cell back to an
		// older m_moveTo.
		m_moveTo = p;
		transform.localPosition = p;	
	}

	// *** get match id *** //
	public List<int> GetMatchVectors()
	{
		return m_matchVectors;		
	}

	// *** set match id *** //
	public void SetMatchInfo(int dir_mask)
	{
		// -1 means no direction, and repeats are ignored, so the list holds distinct directions.
		// In ver3 the second direction picks CIRCLE_BOMB, which sets m_buildingBomb. A third picks
		// CLEAR_BOMB, which clears it again.
		if (dir_mask != -1 && 
			!m_matchVectors.Contains(dir_mask))
		{
			m_matchVectors.Add(dir_mask);
			
			if(ConstantObj.GetInstance().m_bVer3)
			{
				if(m_matchVectors.Count > 2)
				{
					SetNextType(CellBombType.CLEAR_BOMB);
				}
				else if(m_matchVectors.Count == 2)
				{
					SetNextType(CellBombType.CIRCLE_BOMB);
				}
			}
		}
	}

	// *** is crashed *** //
	public bool IsCrashed()
	{
		return m_crashedFinal;
	}

	// *** crashed *** //
	public void Crash()
	{
		m_crashedFinal = true;	
	}

	// *** is building bomb *** //
	public bool NeedBuildBomb()
	{
		return m_buildingBomb;
	}

	// *** get next type *** //
	public CellBombType GetNextType()
	{
		return m_nextType;
	}

	// *** set next type *** //
	public void SetNextType(CellBombType ty)
	{
		m_nextType = ty;
		// Only line and circle bombs mark the cell for replacement; every other type, including
		// CLEAR_BOMB, clears the flag.
		switch(m_nextType)
		{
		case CellBombType.LINE_BOMB:	case CellBombType.CIRCLE_BOMB:
			m_buildingBomb = true;
			break;
		case CellBombType.NONE:			case CellBombType.CLOCK_BOMB:	case CellBombType.DOT_BOMB:	case CellBombType.CLEAR_BOMB:	default:
			m_buildingBomb = false;
			break;
		}
	}

	// *** clear dir objs *** //
	private void ClearDirObjs()
	{	
		for (int i = 0; i < m_bombDirs.Count; ++i)
		{
			BoardCellDir dir = m_bombDirs [i];
			// Destroy takes effect at the end of the frame, so the marker is detached and moved
			// far off on y to hide it at once.
			dir.transform.parent = null;
			
			Vector3 v = dir.transform.localPosition;
			v.y = 10000.0f;
			dir.transform.localPosition = v;

			Destroy(dir.gameObject);
			Destroy(dir);
		}

		m_bombDirIDs.Clear();
		m_bombDirs.Clear();
	}

	// *** add line bomb dir obj *** //
	private bool AddLineBombDir(BoardNeighborNames dir)
	{
		GameObject dirPrefab = ConstantObj.GetInstance().m_pfDirPrefab;
		GameObject dirObj = NGUITools.AddChild(this.gameObject, dirPrefab);

		Quaternion rot = Quaternion.identity;
		// Opposite neighbours share one rotation because the marker shows an axis. Any other
		// direction returns false before an ID is recorded.
		switch(dir)
		{
		case BoardNeighborNames.BNN_TOP_RIGHT:
		case BoardNeighborNames.BNN_BOTTOM_LEFT:
			rot = Quaternion.AngleAxis(-60.0f, new Vector3(0.0f, 0.0f, 1.0f));
			break;
		case BoardNeighborNames.BNN_BOTTOM_RIGHT:
		case BoardNeighborNames.BNN_TOP_LEFT:
			rot = Quaternion.AngleAxis(60.0f, new Vector3(0.0f, 0.0f, 1.0f));
			break;
		case BoardNeighborNames.BNN_TOP:
		case BoardNeighborNames.BNN_BOTTOM:
			rot = Quaternion.identity;
			break;
		default:
			return false;
		}
		dirObj.transform.parent = this.transform;
		dirObj.transform.rotation = rot;
		dirObj.transform.localPosition += ConstantObj.bombDirOffset;

		m_bombDirIDs.Add((int)dir);
		m_bombDirs.Add(dirObj.GetComponent<BoardCellDir>());
		
		return true;
	}

	// *** change to line bomb *** //
	public void ChangeToLineBomb(BoardNeighborNames dir)
	{
		ClearDirObjs ();

		if (AddLineBombDir (dir))
		{
			// The old markers are already cleared here even when the direction is rejected and the
			// type stays unchanged.
			m_bombType = CellBombType.LINE_BOMB;
		}
	}

	// *** change to line bomb *** //
	private void ChangeToLineBomb(List<int> dirs)
	{
		ClearDirObjs ();

		// In ver3 only the first direction is used, so dirs must hold at least one entry. The
		// entries are match direction masks cast to neighbour names.
		if (ConstantObj.GetInstance().m_bVer3)
		{
			AddLineBombDir((BoardNeighborNames)dirs[0]);

		}
		else
		{
			for(int i = 0; i < dirs.Count;++i)
			{	
				AddLineBombDir((BoardNeighborNames)dirs[i]);
			}
		}

		m_bombType = CellBombType.LINE_BOMB;
	}
	
	// *** change to line bomb *** //
	public void ChangeToLineBomb(CellBombType ty)
	{
		ClearDirObjs();

		// LINE_V uses the TOP axis, LINE_S uses TOP_RIGHT and LINE_B uses BOTTOM_RIGHT. Combined
		// types add one marker per axis, so LINE_VSB adds three. Other types return after clearing
		// the markers, leaving m_bombType as it was.
		switch(ty)
		{
		case CellBombType.LINE_V:
			AddLineBombDir(BoardNeighborNames.BNN_TOP);
			break;
		case CellBombType.LINE_S:
			AddLineBombDir(BoardNeighborNames.BNN_TOP_RIGHT);
			break;
		case CellBombType.LINE_B:
			AddLineBombDir(BoardNeighborNames.BNN_BOTTOM_RIGHT);
			break;
		case CellBombType.LINE_VS:
			AddLineBombDir(BoardNeighborNames.BNN_TOP);
			AddLineBombDir(BoardNeighborNames.BNN_TOP_RIGHT);
			break;
		case CellBombType.LINE_VB:
			AddLineBombDir(BoardNeighborNames.BNN_TOP);
			AddLineBombDir(BoardNeighborNames.BNN_BOTTOM_RIGHT);
			break;
		case CellBombType.LINE_SB:
			AddLineBombDir(BoardNeighborNames.BNN_TOP_RIGHT);
			AddLineBombDir(BoardNeighborNames.BNN_BOTTOM_RIGHT);
			break;
		case CellBombType.LINE_VSB:
			AddLineBombDir(BoardNeighborNames.BNN_TOP);
			AddLineBombDir(BoardNeighborNames.BNN_TOP_RIGHT);
			AddLineBombDir(BoardNeighborNames.BNN_BOTTOM_RIGHT);
			break;
		default:
			return;
		}

		m_bombType = CellBombType.LINE_BOMB;
	}

	// *** change to circle bomb *** //
	public void ChangeToCircleBomb()
	{
		ClearDirObjs ();

		GameObject dirPrefab = ConstantObj.GetInstance().m_pfCirclePrefab;
		BoardCellDir dirObj = NGUITools.AddChild(this.gameObject, dirPrefab).GetComponent<BoardCellDir>();
		dirObj.transform.parent = this.transform;
		dirObj.transform.localPosition += ConstantObj.circleBombDirOffset;

		// ID 3 marks the circle marker in m_bombDirIDs.
		m_bombDirIDs.Add(3);
		m_bombDirs.Add(dirObj);

		m_bombType = CellBombType.CIRCLE_BOMB;
	}

	// *** get next cell *** //
	public BoardCell GetNextCell()
	{
		return m_nextCell;
	}

	// *** set next cell *** //
	public void  SetNextCell(BoardCell cell)
	{
		m_nextCell = cell;

		// The replacement takes the target position rather than the current one, so it appears
		// where this cell would have settled. cell must be non-null.
		m_nextCell.SetPosition(m_moveTo);
		m_nextCell.SetBoardIndex(GetBoardIndex(), GetBoardRow(), GetBoardColumn());
		switch(m_nextType)
		{
		case CellBombType.CIRCLE_BOMB:
			m_nextCell.ChangeToCircleBomb();
			break;
		case CellBombType.LINE_BOMB:
			// In ver3 a line bomb is built only when the cell matched in exactly one direction.
			if(!ConstantObj.GetInstance().m_bVer3 || m_matchVectors.Count == 1)
			{
				m_nextCell.ChangeToLineBomb(m_matchVectors);
			}
			break;
		}
	}

	// *** command to die *** //
	public bool CommandToDie(int scoreToReport = 0)
	{
		// A repeat call returns true and does nothing, so a cell never reports its score twice.
		// The call that kills the cell returns false.
		if(m_dead)
		{
			return true;
		}

		m_dead = true;

		if(ConstantObj.GetInstance().m_bVer3)
		{
			// In ver3, clock, dot and clear bombs are never replaced. Any other bomb type is
			// replaced only if it was marked for building.
			switch(m_bombType)
			{
			// special bomb need not recharge
			case CellBombType.CLOCK_BOMB:			case CellBombType.DOT_BOMB:			case CellBombType.CLEAR_BOMB:
				break;

			// normal bomb need recharge!
			default:
				if(m_buildingBomb)
				{
					SetNextCell (BoardCommon.GetInstance ().GetNewCell (m_cellType));
					m_buildingBomb = false;
				}
				break;
			}
		}
		else
		{
			if(m_bombType != CellBombType.CLOCK_BOMB)
			{
				// Outside ver3, a non-clock cell matched in two or more directions is upgraded to
				// a line bomb here, so the next check replaces it.
				if(!m_buildingBomb && m_matchVectors.Count > 1)
				{	
					SetNextType(CellBombType.LINE_BOMB);
				}

				if(m_buildingBomb)					
				{
					SetNextCell (BoardCommon.GetInstance ().GetNewCell (m_cellType));
					m_buildingBomb = false;
				}
			}
		}

		ShowScoreLabel (scoreToReport, false);

		return false;
	}

	// *** show score label *** //
	public void ShowScoreLabel(int scoreToReport, bool providerIsBomb = true)
	{
		GameObject pParent = GamePanel.GetInstance ().GetPanelCells ();
		GameObject pfScoreLable;
		if(providerIsBomb)
		{
			pfScoreLable = ConstantObj.GetInstance ().m_pfBombScore;
		}
		else
		{
			pfScoreLable = ConstantObj.GetInstance().m_pfCellScore;
		}

		GameObject newScore = NGUITools.AddChild (pParent, pfScoreLable);
		newScore.GetComponentInChildren<UILabel>().text = scoreToReport.ToString();
		// A zero target is treated as unset, so a cell whose real target is the origin uses its
		// current position instead.
		if(m_moveTo != Vector3.zero)
		{
			newScore.transform.localPosition = m_moveTo + ConstantObj.showScoreLabel;
		}
		else
		{
			newScore.transform.localPosition = this.transform.localPosition + ConstantObj.showScoreLabel;
		}
	}

	// *** destroy core *** //
	public void DyingCore()
	{
		ClearDirObjs();

		// prepare for die scale
		Vector3 dir = Vector3.one * - 0.8f;
		int divideCount = 20;
		dir /= divideCount;

		m_moveInfoList.Add(new CellMoveInfo (CellMoveType.Scale, divideCount, dir));
		m_descCommand = OnMoveDone.Die;
	}

	// *** update cell move info list *** //
	private void Update()
	{
		if (m_moveInfoList.Count > 0)
		{
			CellMoveInfo info = m_moveInfoList[0];

			switch(info.m_type)
			{
			case CellMoveType.Move:
			case CellMoveType.Drop:
				transform.localPosition += info.m_dir;
				break;
			case CellMoveType.Scale:
				transform.localScale += info.m_dir;
				break;
			}

			
			// One frame counter is shared by all steps and reset whenever a step is removed. A
			// step with a frame limit of 0 or 1 therefore runs exactly once.
			if(++m_frameCounter >= info.m_frameLimit)
			{
				m_moveInfoList.RemoveAt(0);
				m_frameCounter = 0;

				if (m_moveInfoList.Count == 0)
				{
					// Scale is reset to one before the command runs, which removes float drift
					// left by the scale steps.
					transform.localScale = Vector3.one;

					switch(m_descCommand)
					{
					case OnMoveDone.HintContinue:
						HintOnComplete();
						break;

					case OnMoveDone.CallCellDropEnded:
						transform.localPosition = m_moveTo;
						BoardController.GetInstance().CellDropEnded(this);
						break;

					case OnMoveDone.ReturnPosition:
						transform.localPosition = m_moveTo;
						break;

					case OnMoveDone.ReturnScale:
						break;

					case OnMoveDone.Die:
						// In ver3 the controller takes over the dead cell; otherwise the cell
						// destroys its own GameObject.
						if(ConstantObj.GetInstance().m_bVer3)
						{
							BoardController.GetInstance().OnCellDead(this);
						}
						else
						{
							Destroy(this.gameObject);
						}
						break;
					}
				}
			}
		}
		else
		{
			// When idle, the cell stays pinned to its target, so any direct change to
			// transform.localPosition is undone on the next frame.
			if(transform.localPosition != m_moveTo)
			{
				transform.localPosition = m_moveTo;
			}
		}
	}
	
	// *** transition tile position *** //
	public void TransitionBounding(Vector3 moveTo, int dyRate)
	{
		m_moveTo = moveTo;
		// Clearing the queue makes a drop replace any running animation, including a hint pulse.
		m_moveInfoList.Clear();

		int divideCount = 0;
		if(ConstantObj.GetInstance().m_bVer3)
		{
			divideCount = 14;
			
			// Calculate dy
			Vector3 dir = moveTo - transform.localPosition;
			dir /= divideCount;
			
			m_moveInfoList.Add(new CellMoveInfo (CellMoveType.Drop, divideCount, dir));
		}
		else
		{
			// Each dropped row adds one stage moving a full row spacing downward, split over
			// DivideCounts[i] frames. With a spacing of 60 and a count of 4, the cell moves 15 per
			// frame for 4 frames. Past the end of the table the count is 0, so the whole row moves
			// in one frame.
			for(int i = 0 ; i < dyRate; ++i)
			{
				if(i >= ConstantObj.DivideCounts.Length)
				{
					divideCount = 0;
				}
				else
				{
					divideCount = ConstantObj.DivideCounts[i];
				}
				
				// Calculate dy
				Vector3 dir = new Vector3(0.0f, (-1 * ConstantObj.GetInstance().m_rowSpacing), 0.0f);
				if(divideCount > 1)
				{
					dir /= divideCount;
				}
				
				// We set only dir and count for update braking up by frame
				m_moveInfoList.Add(new CellMoveInfo (CellMoveType.Drop, divideCount,dir));
			}
		}
		
		//Oscillation
		Vector3 dir2 = Vector3.one * -0.16000003f;
		divideCount = 4;
		dir2 /= divideCount;
		
		m_moveInfoList.Add(new CellMoveInfo (CellMoveType.Scale, divideCount,dir2));
		m_moveInfoList.Add(new CellMoveInfo (CellMoveType.Scale, divideCount,-dir2));
		m_descCommand = OnMoveDone.CallCellDropEnded;
	}
	
	// *** transition tile position *** //
	public void TransitionSwap(Vector3 newPosition)
	{
		m_moveTo = newPosition;

		// Calculate dy
		int divideCount = 8;
		// The offset is measured from the current position, not from where any steps already
		// queued will leave the cell.
		Vector3 dir = newPosition - transform.localPosition;
		dir /= divideCount;
		
		m_moveInfoList.Add(new CellMoveInfo (CellMoveType.Move, divideCount, dir));
		
		m_descCommand = OnMoveDone.ReturnPosition;
	}

	// *** set scale *** //
	public void ScaleBomb(Vector3 scale, int divideCount)
	{
		Vector3 addScale = scale - transform.localScale;
		// With a count of 0 or 1, the whole scale change is applied in a single frame.
		if (divideCount > 1)
		{
			addScale /= divideCount;
		}

		m_moveInfoList.Add(new CellMoveInfo (CellMoveType.Scale, divideCount,addScale));
		m_descCommand = OnMoveDone.ReturnScale;
	}

	// *** set hint mode *** //
	public void SetHint(bool hint)
	{
		m_isHint = hint;

		// Turning the hint off clears the whole queue and the pending command, which also cancels
		// any drop or swap in progress.
		HintOnComplete();
	}

	// *** animate hint *** //
	private void HintOnComplete()
	{
		if(m_isHint)
		{
			HintShow();
		}
		else
		{
			m_moveInfoList.Clear();
			m_descCommand = OnMoveDone.None;

			gameObject.transform.localScale = Vector3.one;			
		}
	}

	// *** animate hint show *** //
	public void HintShow()
	{
		// The pulse jumps to 0.8 and grows to 1.15 over 30 frames, about 0.0117 per frame. When it
		// ends, Update resets the scale to 1 and HintContinue calls HintOnComplete, which restarts
		// the pulse for as long as m_isHint stays true.
		gameObject.transform.localScale = Vector3.one * 0.8f;
		
		Vector3 dir_scale = Vector3.one * 1.15f;
		dir_scale -= gameObject.transform.localScale;

		int divideCount = 30;
		dir_scale /= divideCount;
		
		m_moveInfoList.Add(new CellMoveInfo (CellMoveType.Scale, divideCount, dir_scale));
		m_descCommand = OnMoveDone.HintContinue;
	}
}
