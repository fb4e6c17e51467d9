/*
 * A direction marker plays queued move or scale steps, one change per frame, and destroys its own
 * GameObject once the last step finishes.
 */
using UnityEngine;
using System.Collections.Generic;

// cell direction marker. it moves or scales and then destroys itself.
public class BoardCellDir : MonoBehaviour
{
	// *** frame counter *** //
	private int m_frameCounter = 0;

	// *** move information *** //
	private List<CellMoveInfo> m_moveInfoList = new List<CellMoveInfo>();

	// *** move while dying *** //
	public void MoveAndDie(Vector3 position, int frames)
	{
		// Calculate Move
		Vector3 dir = position - transform.localPosition;
		
		// Prepare move & Die
		if (frames > 1)
		{
			// With 0 or 1 frames the whole offset is kept, because Update still runs the step
			// once.
			dir /= frames;
		}
		m_moveInfoList.Add(new CellMoveInfo (CellMoveType.Move, frames,dir));
	}
	
	// *** scale while dying *** //
	public void ScaleAndDie(Vector3 scale, int frames)
	{
		Vector3 addScale = scale - transform.localScale;
		
		if (frames > 1)
		{
			addScale /= frames;
		}		
		m_moveInfoList.Add(new CellMoveInfo (CellMoveType.Scale, frames,addScale));
	}

	/// <summary>
	/// A marker with nothing queued is never destroyed by this method.
	/// </summary>
	private void Update()
	{
		if (m_moveInfoList.Count > 0)
		{		
			CellMoveInfo info = m_moveInfoList[0];
			
			switch(info.m_type)
			{
			case CellMoveType.Drop:
			case CellMoveType.Move:
				transform.localPosition += info.m_dir;
				break;
			case CellMoveType.Scale:
				transform.localScale += info.m_dir;
				break;
			}
			
			if(++m_frameCounter >= info.m_frameLimit)
			{
				m_moveInfoList.RemoveAt(0);
				m_frameCounter = 0;
				
				if (m_moveInfoList.Count == 0)
				{					
					Destroy(this.gameObject);
					return;
				}
			}
		}
	}
}
