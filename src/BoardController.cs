/*
 * Runs one stage of a match-three board whose cells have six neighbour directions: it starts a
 * stage, turns swaps, bomb taps and item uses into matches, explodes and scores cells, refills the
 * board and ends the game. Swaps (SwitchCell), clock-bomb taps (BombClicked), item bombs and stage
 * start put mBoardPlayStep into a MATCH_ step. When UpdateIdle is called and finds the board idle
 * in such a step, it starts the FindMatch coroutine, which repeats match, die effect and drop
 * passes until none match and EndTurn returns to WAIT. The cells to check, match, explode, kill,
 * change and drop pass between methods in shared member lists, so each list must be filled and
 * consumed in this order. Time is read from realtimeSinceStartup, and each pause's length is added
 * to every time reference when the last pause caller releases; board storage itself is held in
 * BoardCommon.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BoardController : MonoBehaviour
{
	// Singleton instance
	private static BoardController _instance;

	// Types
	public enum BoardPlayStep
	{
		/// <summary>
		/// NONE is before a stage starts, WAIT waits for player input and GAME_START covers the
		/// board fill. The three MATCH_ values pick the branch FindMatch takes on its next run.
		/// PREPARE_END runs the end sequence, and END follows once ShowGameEnd has run.
		/// </summary>
		NONE = 0,
		WAIT,
		GAME_START,
		MATCH_NORMAL,
		MATCH_SWITCH,
		MATCH_BOMB_DROP,
		PREPARE_END,
		END,
	};
	/// <summary>
	/// TimeScale applies Normal, Stop and Slow as Unity time scales 1, 0 and 0.88.
	/// </summary>
	private enum TimeScaleType
    {
		Normal = 0,
		Stop,
		Slow,
    };
	/// <summary>
	/// Each source of a pause is held once in _acPause, so the game stays paused until every caller
	/// has released it.
	/// </summary>
	private enum PauseCaller
    {
        Default = 0,
		PausePanel,
        Shuffle,
    };

	// Variables
	private BoardPlayStep			mBoardPlayStep		= BoardPlayStep.NONE;
	/// <summary>
	/// Board indexes already taken into a match this turn; CheckCellMatch skips an index here when
	/// that cell already matched along the asked axis. StartTurn clears it.
	/// </summary>
	private List<int>				mListMatchChecked	= new List<int>();
	/// <summary>
	/// Indexes queued to die in the next wave; MatchCellDie consumes and clears it.
	/// </summary>
	private List<int>				mListMatched		= new List<int>();
	/// <summary>
	/// Indexes hit by line or circle blasts; Coroutine_MatchCellDie moves the still-live ones into
	/// mListMatched as the next wave.
	/// </summary>
	private List<int>				mListCellExplode	= new List<int>();
	/// <summary>
	/// Cells killed in the current chain of waves; ComputeScore scores them all at once and clears
	/// the list.
	/// </summary>
	private List<BoardCell>			mListCellDie		= new List<BoardCell>();
	/// <summary>
	/// Cells the player just swapped, or the cells a bomb combination chose; Coroutine_NormalMatch
	/// reads it for bomb combinations and MakeLineArrToBomb uses it to place a new bomb on the
	/// moved cell.
	/// </summary>
	private List<BoardCell>			mListCellMove		= new List<BoardCell>();
	/// <summary>
	/// Cells of the hint found by MakeHint; ShowHint lights them and ClearHint turns them off.
	/// </summary>
	private List<BoardCell>			mListFirstSelected	= new List<BoardCell>();
	/// <summary>
	/// Cells returned by GetNextCell of dying cells; PrepareDrop writes them back into board
	/// storage before refilling.
	/// </summary>
	private List<BoardCell>			mListCellChange		= new List<BoardCell>();
	/// <summary>
	/// Cells whose drop has not finished: CellDrop adds, CellDropEnded removes, and coroutines wait
	/// for it to empty.
	/// </summary>
	private List<BoardCell>			mListCellDrop		= new List<BoardCell>();
	/// <summary>
	/// For Web missions index 0 holds the web tiles still to break; for Color missions each entry
	/// holds the count left for the colour at that index.
	/// </summary>
	private List<int>				m_MissionArray		= new List<int>();

    // Properties
	private BoardCell	mbcNewBomb;
	/// <summary>
	/// Score of this stage before the end bonus.
	/// </summary>
	private int			mCurrentScore;
	/// <summary>
	/// Number of die waves since the last reset; it raises the per-cell score, picks the combo
	/// sound and is shown on the combo animation.
	/// </summary>
	private int			mCombo;
    /// <summary>
    /// Index into ConstantObj.CrystalBall of the next combo threshold that makes a clock bomb;
    /// SetComboZero resets it with the combo.
    /// </summary>
    private int         mFirstLightNum  = 0;
	/// <summary>
	/// Set when the mission targets are all met with the score at or above m_MissionScore; EndTurn
	/// then ends the game.
	/// </summary>
	private bool		bMissionClear		= false;
    public  int         m_MissionScore  = 0;
	/// <summary>
	/// Final score with the end bonus, set in ShowGameEnd.
	/// </summary>
	private int			_bestScore;

	// Boolean
	private bool bMatchAndDrop = false;
	/// <summary>
	/// Raised when a swap, a bomb tap or the stage start asks for matching, and cleared by
	/// UpdateIdle as it starts FindMatch. If raised again during a turn in MATCH_NORMAL or
	/// PREPARE_END, EndTurn keeps that step instead of returning to WAIT.
	/// </summary>
	private bool bMatchRequested = false;
	/// <summary>
	/// True while a coroutine changes the board; together with bComputingAndShuffling it makes
	/// IsIdle false, so UpdateIdle does not start a second FindMatch.
	/// </summary>
	private bool bBusy = false;
	private bool bComputingAndShuffling = false;
	/// <summary>
	/// Set by PrepareDrop when the combo reaches the next CrystalBall threshold; the next new cell
	/// made by FindCellDrop1 then becomes a clock bomb and the flag drops.
	/// </summary>
	private bool bMakeLimitBomb = false;
	/// <summary>
	/// Keeps ShowHint from applying the hint again until ClearHint resets it.
	/// </summary>
	private bool bHintHasShown = false;
	/// <summary>
	/// False until the first EndTurn of a stage; until then the countdown in ComputeTime does not
	/// run and the move counter is not charged.
	/// </summary>
	private bool bLabelTimeAvailable = false;
	/// <summary>
	/// Moves left; it starts from m_nTimeLimit, the same limit that the time countdown uses.
	/// </summary>
	private int m_nRemainLabelTurn = 0;
	private float m_fRemainTime = 0f;
	// For turn
	private float m_fPrevTime = 0f;
	/// <summary>
	/// Latest clock reading taken by ComputeTime, used as "now" by the combo and idle checks.
	/// </summary>
	private float m_fCurTime = 0f;
	// For combo
	private float m_fTimeForComboing = 0f;
	// For hint
	private float m_fTimeForIdling = 0f;
	// For pause
	private float m_fPauseStartTime;
	/// <summary>
	/// Start of the stage clock for the 30-second item rule in ComputeTime, moved forward by every
	/// pause.
	/// </summary>
	private float m_fPauseAgoTime = 0f;
	/// <summary>
	/// True from StartTurn until EndTurn, so a chain of FindMatch runs only resets hint, input and
	/// combo once at its start.
	/// </summary>
	private bool bComboing = false;

	// using methods
	public static BoardController GetInstance()
	{
		if (_instance == null)
		{
			_instance = FindObjectOfType(typeof(BoardController)) as BoardController;
			
			if (_instance == null)
			{
				_instance = new GameObject("BoardController").AddComponent<BoardController>();
			}
		}
		
		return _instance;
	}
	/// <summary>
	/// Idle means no board coroutine holds bBusy and no shuffle is running.
	/// </summary>
	public bool IsIdle()
	{
		return !bBusy && !bComputingAndShuffling;
	}
    public int BestScore
    {
        get
        {
            return _bestScore;
        }
        private set
        {
            _bestScore = value;
        }
    }
    public void SetBest(int nBest)
    {
        BestScore = nBest;
    }
	/// <summary>
	/// Resets the combo count and the crystal-ball threshold index together and updates the panel
	/// label.
	/// </summary>
	void SetComboZero()
	{
		mCombo = 0;
        mFirstLightNum = 0;
		GamePanel.GetInstance().SetCombo(mCombo);
	}
	void IncreaseCombo()
	{
		mCombo++;
		GamePanel.GetInstance().SetCombo(mCombo);
	}
	private List<PauseCaller> _acPause = new List<PauseCaller>();
	public bool IsPaused()
	{
		return _acPause.Count > 0;
	}
	/// <summary>
	/// Stop also hides the cell panel and Normal shows it again; Slow leaves the panel as it is.
	/// </summary>
	void TimeScale(TimeScaleType type)
    {
        switch (type)
        {
		case TimeScaleType.Normal:
			GamePanel.GetInstance().GetPanelCells().SetActive(true);
			Time.timeScale = 1f;
			break;
		case TimeScaleType.Stop:
			Time.timeScale = 0f;
			GamePanel.GetInstance().GetPanelCells().SetActive(false);
			break;
		case TimeScaleType.Slow:
			Time.timeScale = 0.88f;
			break;
        }
    }
    /// <summary>
    /// Pausing is refused before a stage starts and once the end sequence has begun.
    /// </summary>
    public bool IsPauseEnable()
    {
        switch (mBoardPlayStep)
        {
        case BoardController.BoardPlayStep.PREPARE_END:
        case BoardController.BoardPlayStep.END:
        case BoardController.BoardPlayStep.NONE:
            return false;
        default:
            break;
        }
        return true;
    }
    /// <summary>
    /// On show, the pause is registered before input is set, so EnableInput(!IsPaused()) turns
    /// input off. On hide, input comes back only in WAIT, so closing the panel during a cascade
    /// does not hand control to the player early.
    /// </summary>
    public void OnShowPausePanel(bool bShow)
    {
		if (bShow)
        {
			SetPause(true, PauseCaller.PausePanel);
			PlayerInput.GetInstance().EnableInput(!IsPaused());
			TimeScale(TimeScaleType.Stop);
		}
        else
        {
			TimeScale(TimeScaleType.Normal);
			SetPause(false, PauseCaller.PausePanel);
			if (mBoardPlayStep == BoardController.BoardPlayStep.WAIT)
			{
				PlayerInput.GetInstance().EnableInput(true);
			}
		}
    }
	/// <summary>
	/// The start time is recorded only when the first caller pauses, and the pause length is added
	/// only when the last caller releases, before it is removed from the list. Example: pause at
	/// 100.0 s, release at 104.0 s, so every time reference moves 4 s later.
	/// </summary>
	void SetPause(bool bPause, PauseCaller caller)
	{
		if (bPause)
		{
			if (_acPause.Count == 0)
				m_fPauseStartTime = Time.realtimeSinceStartup;
		}
		else if (_acPause.Count == 1 && _acPause.Contains(caller))
		{
			// The length of the pause is added to every time reference, so elapsed time, idle time
			// and combo time all skip the paused span. It runs once, when the last caller releases
			// the pause, so overlapping pauses count their span once.
			float fPauseNowTime = Time.realtimeSinceStartup - m_fPauseStartTime;
			m_fPrevTime += fPauseNowTime;
			m_fPauseAgoTime += fPauseNowTime;
			m_fTimeForIdling += fPauseNowTime;
			m_fTimeForComboing += fPauseNowTime;
			m_fCurTime += fPauseNowTime;
		}
		if (bPause)
        {
			// A repeated pause by the same caller is not added twice, so one release ends it.
			if (!_acPause.Contains(caller))
			{
				_acPause.Add(caller);
			}
		}
        else
        {
			// Releasing a caller that is not in the list changes nothing.
			if (_acPause.Contains(caller))
			{
				_acPause.Remove(caller);
			}
		}
	}
    /// <summary>
    /// Remaining time is m_nTimeLimit minus the seconds since m_fPrevTime. Example: limit 60,
    /// m_fPrevTime 100.0, now 130.0, so 30 seconds are left. Nothing happens while paused, and the
    /// countdown branch only runs in play before the end sequence.
    /// </summary>
    void ComputeTime()
    {
		if (IsPaused())
			return;

        if (GamePanel.GetInstance().ValidPanel() && mBoardPlayStep != BoardController.BoardPlayStep.PREPARE_END &&
			mBoardPlayStep != BoardController.BoardPlayStep.END && bLabelTimeAvailable)
        {
			m_fCurTime = Time.realtimeSinceStartup;
			float deltaTime = m_fCurTime - m_fPrevTime;
			m_fRemainTime = BoardCommon.GetInstance().m_nTimeLimit - deltaTime;
			// Past zero, a Time-limited stage ends; for other limit types the label is held at the
			// full limit while the clock keeps running.
			if (m_fRemainTime < 0f)
            {
				if (BoardCommon.GetInstance().m_eLimitType.Equals(MapPreferences.LimitType.Time))
				{
					m_fRemainTime = 0f;
					PrepareGameEnd();
				}
				else
				{
					m_fRemainTime = BoardCommon.GetInstance().m_nTimeLimit;
				}
			}
			else
			{
				// After more than 30 seconds since the stage clock began, the combo and hint items
				// are cleared, so their longer combo window and faster hint only apply early in
				// the stage.
				if (m_fCurTime - m_fPauseAgoTime > 30f)
				{
					if (GameController.GetInstance().m_StartingItems[(int)ConstantObj.Items.ComboItem] > 0)
					{
						GameController.GetInstance().m_StartingItems[(int)ConstantObj.Items.ComboItem] = 0;
						GamePanel.GetInstance().RepaintItems();
					}
					if (GameController.GetInstance().m_StartingItems[(int)ConstantObj.Items.HintItem] > 0)
					{
						GameController.GetInstance().m_StartingItems[(int)ConstantObj.Items.HintItem] = 0;
						GamePanel.GetInstance().RepaintItems();
					}
				}
			}
        }
		// The label gets the last computed value even when the countdown branch is skipped.
		GamePanel.GetInstance().SetLabelTime(m_fRemainTime);
    }
    /// <summary>
    /// Uses m_fCurTime as last set by ComputeTime and m_fTimeForComboing as set by EndTurn. Example
    /// without the combo item: turn ended at 10.0, now 11.6, gap 1.6 above 1.5, so the combo
    /// resets.
    /// </summary>
    void CheckComboing()
    {
		float fComboDt = m_fCurTime - m_fTimeForComboing;
		// With the combo item the combo survives a 2.5 second gap between matches; otherwise it
		// resets after 1.5 seconds.
		if (GameController.GetInstance().m_StartingItems[(int)ConstantObj.Items.ComboItem] > 0)
		{
			if (fComboDt > 2.5f)
			{
				SetComboZero();
			}
		}
		else
		{
			if (fComboDt > 1.5f)
			{
				SetComboZero();
			}
		}
    }
    /// <summary>
    /// Runs at the start of every FindMatch, but only acts on the first one of a chain, because
    /// bComboing stays set until EndTurn.
    /// </summary>
    void StartTurn()
    {
		if (bComboing)
        {
			return;
		}
		ClearHint();

		bComboing = true;

		// ComputeTime refreshes m_fCurTime, which CheckComboing then reads.
		ComputeTime();
        PlayerInput.GetInstance().EnableInput(false);

        // In Ver3 the combo always restarts with each new chain; otherwise it carries over when
        // the player moved within the combo window.
        if (ConstantObj.GetInstance().m_bVer3)
		{
			SetComboZero();
		}
		else
		{
			CheckComboing();
		}
		mListMatchChecked.Clear();
		mListCellDrop.Clear();
	}
	/// <summary>
	/// Ends a chain of FindMatch runs: returns to WAIT unless another match was requested, starts
	/// or charges the turn counter, and then either ends the game or looks for a hint.
	/// </summary>
	void EndTurn()
	{
		mListCellMove.Clear();
		
		bComboing = false;

		bool bRedropSpace = bMatchRequested && (mBoardPlayStep == BoardController.BoardPlayStep.MATCH_NORMAL ||
											  mBoardPlayStep == BoardController.BoardPlayStep.PREPARE_END);
		if (bRedropSpace == false)
		{
			mBoardPlayStep = BoardController.BoardPlayStep.WAIT;
			PlayerInput.GetInstance().EnableInput(true);
		}

		// The first turn end of a stage follows the initial fill, so it starts the countdown and
		// move counter instead of taking a move.
		if (!bLabelTimeAvailable)
		{
			bLabelTimeAvailable = true;
			m_fRemainTime = m_nRemainLabelTurn = BoardCommon.GetInstance().m_nTimeLimit;
			m_fPauseAgoTime = m_fPrevTime = m_fCurTime = Time.realtimeSinceStartup;
			// AddSecs moves m_fPrevTime 10 seconds later, so the label starts at the limit plus
			// 10.
			if (GameController.GetInstance().m_StartingItems[(int)ConstantObj.Items.Add10Second] > 0)
				AddSecs(10f);
		}
		else
		{
			// Each later chain that reaches EndTurn takes one move.
			m_nRemainLabelTurn--;
		}
		GamePanel.GetInstance().SetLabelTurn(m_nRemainLabelTurn);

		// Idle and combo timers restart from this turn end.
		m_fTimeForIdling = m_fTimeForComboing = m_fCurTime;
		
		// Running out of moves on a Move-limited stage or clearing the mission ends the game;
		// otherwise MakeHint runs, which shuffles when no hint exists.
		if (m_nRemainLabelTurn == 0 && BoardCommon.GetInstance().m_eLimitType.Equals(MapPreferences.LimitType.Move))
		{
			PrepareGameEnd();
		}
		else
		{
			if (bMissionClear)
			{
				PrepareGameEnd();
			}
			else
			{
				ComputeTime();
				MakeHint();
			}
		}

		GC.Collect();
	}
	/// <summary>
	/// The step check lets this run once per stage; the later ComputeTime only refreshes the label,
	/// since the countdown branch skips PREPARE_END. The end sequence itself runs in FindMatch,
	/// which UpdateIdle starts for the PREPARE_END step.
	/// </summary>
	public void PrepareGameEnd()
	{
		if (GamePanel.GetInstance().ValidPanel() && mBoardPlayStep != BoardPlayStep.PREPARE_END)
        {
			GamePanel.GetInstance().Show_GameOver();
			PlayerInput.GetInstance().EnableInput(false);
			mBoardPlayStep = BoardPlayStep.PREPARE_END;
			ComputeTime();
		}
	}
	/// <summary>
	/// Pauses with the Default caller so input turns off, then stops every coroutine started on
	/// this component and clears bBusy, since a stopped coroutine cannot clear it itself.
	/// </summary>
	public void ShowGameEnd()
	{
		SetPause(true, PauseCaller.Default);
		PlayerInput.GetInstance().EnableInput(!IsPaused());
		ComputeTime();
		mBoardPlayStep = BoardPlayStep.END;
		StopAllCoroutines();
		bBusy = false;
		SoundManager.GetInstance().PlaySound (true, Sounds.Sounds_Cell_Ending, false, 1f, 1f, true);
		SoundManager.GetInstance().PlaySound(false, Sounds.Sounds_BG_game, false, 1f, 1f, true);
		SoundManager.GetInstance().PlaySound(false, Sounds.Sounds_BG_lobby, false, 1f, 1f, true);
		SoundManager.GetInstance().PlaySound(true, Sounds.Sounds_BG_Ending, true, 1f, 1f, true);
		// In edit mode the play ends back in the map editor without scoring.
		if (ConstantObj.GetInstance().m_bEditMode)
		{
			TimeScale(TimeScaleType.Normal);
			MapEditorPanel.GetInstance().OnEndPlay();
		}
		else
        {
			ClearBoard();
			int curStage = PlayerData.GetInstance().stage;
			// The bonus is the score times the stage's STAGE_BONUS factor, truncated. Example:
			// score 12000 with a factor of 0.5 gives 6000, so BestScore is 18000.
			int nBonus = (int)(mCurrentScore * ConstantObj.STAGE_BONUS[curStage]);
			BestScore = mCurrentScore + nBonus;
			// Experience grows by one point per whole 100 points of score, without the bonus; 250
			// points give 2.
			int nNewAccExp = PlayerData.GetInstance().exp + mCurrentScore / 100;
			GameController.GetInstance().CheckLevelExp(curStage, nNewAccExp);
			GameController.GetInstance().SendPlayData();
			bool bBestUpdate = false;
			// The stored best is replaced only when beaten, and read again afterwards so the panel
			// gets the stored value.
			int bestScore = PlayerData.GetInstance().bestScore7;
			if (bestScore < BestScore)
			{
				GameController.GetInstance().SetPlayerData(MapPreferences.MapPreferencesEnum.Best7, BestScore);
				bestScore = PlayerData.GetInstance().bestScore7;
				bBestUpdate = true;
			}
			HttpSocket.GetInstance().m_bRankNeedUpdate7 = true;
			PanelManager.GetInstance().OnShowGameEnd(mCurrentScore, nBonus, BestScore, bestScore, bBestUpdate);
		}
	}
	/// <summary>
	/// Leaves play: time runs normally again, board coroutines stop, the board is destroyed and the
	/// lobby music starts.
	/// </summary>
	public void OnGotoLobby()
	{
        TimeScale(TimeScaleType.Normal);
		StopAllCoroutines();
        bBusy = false;
		ClearBoard();
		SoundManager.GetInstance().PlaySound(false, Sounds.Sounds_BG_game, false, 1f, 1f, true);
		SoundManager.GetInstance().PlaySound(false, Sounds.Sounds_BG_Ending, false, 1f, 1f, true);
		SoundManager.GetInstance().PlaySound(true, Sounds.Sounds_BG_lobby, true, 1f, 1f, true);
    }
    /// <summary>
    /// When idle in a MATCH_ step or PREPARE_END, starts FindMatch and returns; FindMatch sets
    /// bBusy before its first yield, so the next call does not start another. Otherwise it
    /// refreshes the clock and, in WAIT, handles the hint delay and the combo timeout.
    /// </summary>
    public void UpdateIdle()
    {
		if (!GamePanel.GetInstance().ValidPanel() || IsPaused())
        {
			return;
		}

		if (IsIdle())
        {
            switch (mBoardPlayStep)
            {
			case BoardController.BoardPlayStep.MATCH_NORMAL:
			case BoardController.BoardPlayStep.MATCH_SWITCH:
			case BoardController.BoardPlayStep.MATCH_BOMB_DROP:
			case BoardController.BoardPlayStep.PREPARE_END:
				bMatchRequested = false;
				StartCoroutine("FindMatch");
				return;
            }
        }
		ComputeTime();
        if (mBoardPlayStep == BoardController.BoardPlayStep.WAIT)
        {
			// Example without the hint item: idle timer set at 50.0, now 52.1, gap 2.1 above 2, so
			// the hint shows and the idle timer restarts.
			float fIdleDt = m_fCurTime - m_fTimeForIdling;
			bool bShowHint = false;
			// The hint item shows the hint after 0.5 idle seconds instead of 2.
			if (GameController.GetInstance().m_StartingItems[(int)ConstantObj.Items.HintItem] > 0)
			{
				if (fIdleDt > 0.5f)
				{
					bShowHint = true;
				}
			}
			else
			{
				if (fIdleDt > 2f)
				{
					bShowHint = true;
				}
			}
            if (bShowHint)
            {
				ShowHint();
				m_fTimeForIdling = m_fCurTime;
            }

			// The combo timeout is only checked while a combo is running.
			if (mCombo > 0)
            {
				CheckComboing();
            }
        }
    }
    /// <summary>
    /// Called when a cell's drop finishes; removing a cell that is not listed does nothing.
    /// </summary>
    public void CellDropEnded(BoardCell bc)
    {
		mListCellDrop.Remove(bc);
	}

    /// <summary>
    /// Leaves m_fPrevTime and m_fPauseAgoTime alone, so callers set them right after. Clearing
    /// _acPause drops any pause still held, such as the Default one from ShowGameEnd, without
    /// adding its length to the timers.
    /// </summary>
    void ResetVariables()
    {
		mBoardPlayStep = BoardPlayStep.NONE;
		mCurrentScore = 0;
		SetComboZero();
		bLabelTimeAvailable = false;
		m_fRemainTime = m_nRemainLabelTurn = BoardCommon.GetInstance().m_nTimeLimit;
		m_fCurTime = Time.realtimeSinceStartup;
		_acPause.Clear();
		mListCellDrop.Clear();
		bComputingAndShuffling = false;
        bMissionClear = false;
        m_MissionArray.Clear();
        m_MissionScore = 0;
    }
	/// <summary>
	/// Starts a stage on a random board: priced starting items in the first six slots are consumed,
	/// music switches to the game track, input stays off until the first turn ends, and one life is
	/// taken.
	/// </summary>
	public void NewStage()
    {
		StopAllCoroutines();
		bBusy = false;
        GameController.GetInstance().GetBoardAttributes();
		PanelManager.GetInstance().OnNewStage();
		for (int i = 0; i < 6; ++i)
		{
			if (GameController.GetInstance().m_StartingItems[i] > 0 && ConstantObj.ITEM_PRICE[i] != 0)
			{
				GameController.GetInstance().ConsumeItem(i, false);
			}
		}
		GamePanel.GetInstance().RepaintItems();
		TimeScale(TimeScaleType.Normal);
		SoundManager.GetInstance().PlaySound(false, Sounds.Sounds_BG_lobby, false, 1f, 1f, true);
		SoundManager.GetInstance().PlaySound(false, Sounds.Sounds_BG_Ending, false, 1f, 1f, true);
		SoundManager.GetInstance().PlaySound(true, Sounds.Sounds_BG_game, true, 1f, 1f, true);
		PlayerInput.GetInstance().EnableInput(false);
		StartCoroutine(NewStage_Coroutine());
        GameController.GetInstance().DecreaseLives();
	}
    /// <summary>
    /// Shows a fresh score and time, waits for the countdown animation, then resets again so
    /// countdown time is not counted. It fills the board and waits for every drop, then requests
    /// MATCH_NORMAL so the first FindMatch clears any matches and its EndTurn starts the clock.
    /// </summary>
    IEnumerator NewStage_Coroutine()
    {
        bBusy = true;
		ResetVariables();
		m_fPauseAgoTime = m_fPrevTime = Time.realtimeSinceStartup;
		GamePanel.GetInstance().SetLabelScore(mCurrentScore);
		GamePanel.GetInstance().SetLabelTime(m_fRemainTime);

		while (!GamePanel.GetInstance().IsEnd321Go())
        {
			yield return new WaitForEndOfFrame();
		}

		SetPause(false, PauseCaller.Default);
		ResetVariables();

		m_fPauseAgoTime = m_fPrevTime = Time.realtimeSinceStartup;

		GamePanel.GetInstance().SetLabelScore(mCurrentScore);
		GamePanel.GetInstance().SetLabelTime(m_fRemainTime);

		mBoardPlayStep = BoardPlayStep.GAME_START;

		ResetBoard();
		CreateBoard();

		// Waits in fixed-update steps until every created cell has reported the end of its drop.
		while (mListCellDrop.Count > 0)
        {
			yield return new WaitForFixedUpdate();
		}

		mBoardPlayStep = BoardPlayStep.MATCH_NORMAL;
		bMatchRequested = true;
        bBusy = false;
		yield return null;
    }
	/// <summary>
	/// Same start as NewStage, but the board comes from map data; m_bRandomShowHide makes
	/// CreateTileFromTiletypes build tiles only, and CreateBoardCells4PlayTest then makes the
	/// cells.
	/// </summary>
	public void NewStage4Map()
    {
		StopAllCoroutines();
		bBusy = false;
        GameController.GetInstance().GetBoardAttributes();
		PanelManager.GetInstance().OnNewStage();
		for (int i = 0; i < 6; ++i)
		{
			if (GameController.GetInstance().m_StartingItems[i] > 0 && ConstantObj.ITEM_PRICE[i] != 0)
			{
				GameController.GetInstance().ConsumeItem(i, false);
			}
		}
		GamePanel.GetInstance().RepaintItems();
		TimeScale(TimeScaleType.Normal);
		SoundManager.GetInstance().PlaySound(false, Sounds.Sounds_BG_lobby, false, 1f, 1f, true);
		SoundManager.GetInstance().PlaySound(false, Sounds.Sounds_BG_Ending, false, 1f, 1f, true);
		SoundManager.GetInstance().PlaySound(true, Sounds.Sounds_BG_game, true, 1f, 1f, true);
		PlayerInput.GetInstance().EnableInput(false);
		_acPause.Clear();
		SetPause(false, PauseCaller.Default);
		ResetVariables();

		m_fPauseAgoTime = m_fPrevTime = Time.realtimeSinceStartup;

		GamePanel.GetInstance().SetLabelScore(mCurrentScore);
		GamePanel.GetInstance().SetLabelTime(m_fRemainTime);

		mBoardPlayStep = BoardPlayStep.GAME_START;

		BoardCommon.GetInstance().m_bRandomShowHide = true;
		StartCoroutine(NewStage4Map_Coroutine());
        GameController.GetInstance().DecreaseLives();
	}
    /// <summary>
    /// Waits for the countdown like NewStage_Coroutine, then builds the map tiles and waits for the
    /// whole cell fill, including its drops.
    /// </summary>
    IEnumerator NewStage4Map_Coroutine()
    {
        bBusy = true;
		ResetVariables();
		m_fPauseAgoTime = m_fPrevTime = Time.realtimeSinceStartup;
		GamePanel.GetInstance().SetLabelScore(mCurrentScore);
		GamePanel.GetInstance().SetLabelTime(m_fRemainTime);

        while (!GamePanel.GetInstance().IsEnd321Go())
        {
            yield return new WaitForEndOfFrame();
        }

		SetPause(false, PauseCaller.Default);
		ResetVariables();

		m_fPauseAgoTime = m_fPrevTime = Time.realtimeSinceStartup;

		GamePanel.GetInstance().SetLabelScore(mCurrentScore);
		GamePanel.GetInstance().SetLabelTime(m_fRemainTime);

		mBoardPlayStep = BoardPlayStep.GAME_START;

		CreateTileFromTiletypes();
        yield return StartCoroutine(CreateBoardCells4PlayTest());

		yield return null;
    }

    /// <summary>
    /// Starts a map play test at once: no countdown, no item use and no life taken.
    /// </summary>
    public void StartStage4PlayTest()
    {
        StopAllCoroutines();
        bBusy = false;
        TimeScale(TimeScaleType.Normal);
        SoundManager.GetInstance().PlaySound(false, Sounds.Sounds_BG_lobby, false, 1f, 1f, true);
        SoundManager.GetInstance().PlaySound(false, Sounds.Sounds_BG_Ending, false, 1f, 1f, true);
        SoundManager.GetInstance().PlaySound(true, Sounds.Sounds_BG_game, true, 1f, 1f, true);
        PlayerInput.GetInstance().EnableInput(false);
        _acPause.Clear();
        SetPause(false, PauseCaller.Default);
        ResetVariables();

        m_fPauseAgoTime = m_fPrevTime = Time.realtimeSinceStartup;

        GamePanel.GetInstance().SetLabelScore(mCurrentScore);
        GamePanel.GetInstance().SetLabelTime(m_fRemainTime);

        mBoardPlayStep = BoardPlayStep.GAME_START;
        CreateTileFromTiletypes();
        StartCoroutine(CreateBoardCells4PlayTest());
    }

    /// <summary>
    /// Walks the tiles in index order: counts web tiles for a Web mission, turns random colour
    /// slots into concrete colours, applies map bombs and drops each cell from a full board height.
    /// It then loads the mission data and waits for all drops and any pause before requesting the
    /// first match.
    /// </summary>
    IEnumerator CreateBoardCells4PlayTest()
    {
        // slotColors maps each random slot to its colour index, or -1 before first use;
        // unusedColors is the pool of colour indexes not yet given to a slot.
        List<int> slotColors = new List<int>();
        List<int> unusedColors = new List<int>();

        for (int i = 0; i < BoardCommon.GetInstance().m_nCellCount; ++i)
        {
            slotColors.Add(-1);
            unusedColors.Add(i);
        }

        int nIndex = 0;
        for (int y = 0; y < BoardCommon.GetInstance().m_nSizeCol; ++y)
        {
            for (int x = 0; x < BoardCommon.GetInstance().m_nSizeRow; ++x)
            {
                BoardTile boardTile = BoardCommon.GetInstance().GetTile(nIndex);
                switch (boardTile.m_NormalTileType)
                {
                case TileType.Web1:
                case TileType.Web2:
                case TileType.Web3:
                case TileType.Web4:
                case TileType.Web5:
                    if (BoardCommon.GetInstance().m_eMissionType.Equals(MapPreferences.MissionType.Web))
                    {
                        if (m_MissionArray.Count == 0)
                        {
                            m_MissionArray.Add(1);
                        }
                        else
                        {
                            m_MissionArray[0]++;
                        }
                    }
                    break;
                default:
                    break;
                }
                CellType celltypeToCreate = (CellType)MapDataManager.GetInstance().mapBoardList[nIndex];

                // Types at or above RandC1 are random slots: RandC1 is slot 0, the next one slot
                // 1. A slot's first use draws a colour from the pool and removes it, so all cells
                // of one slot share a colour and different slots differ. Example: five colours,
                // slot 2 draws colour 3, and every later RandC3 cell becomes Color1 + 3.
                if (celltypeToCreate >= CellType.RandC1)
                {
                    int nSlot = celltypeToCreate - CellType.RandC1;
                    // A slot number at or above m_nCellCount is clamped to the last slot, so it
                    // shares that slot's colour.
                    if (nSlot >= BoardCommon.GetInstance().m_nCellCount)
                    {
                        Debug.LogError("Error : Random Color >= m_MaxColors");
                        nSlot = BoardCommon.GetInstance().m_nCellCount - 1;
                    }
                    if (slotColors[nSlot] == -1)
                    {
                        int nPick = UnityEngine.Random.Range(0, unusedColors.Count);
                        slotColors[nSlot] = unusedColors[nPick];
                        unusedColors.RemoveAt(nPick);
                    }
                    celltypeToCreate = CellType.Color1 + slotColors[nSlot];
                }

                BoardCell newBoardCell = BoardCommon.GetInstance().CreateCell(nIndex, x, y, celltypeToCreate);
				CellBombType cbt = (CellBombType)MapDataManager.GetInstance().mapBombList[nIndex];
				// Clock bombs in the map data are not applied here.
				if (cbt != CellBombType.NONE && cbt != CellBombType.CLOCK_BOMB)
					CellChangeToBomb(nIndex, newBoardCell, cbt);

                CellDrop(newBoardCell, boardTile.transform.localPosition, BoardCommon.GetInstance().m_nSizeRow, true);

                ++nIndex;
            }
        }

		// For Color missions the per-colour targets are appended after the cell loop; Web counts
		// were gathered in it.
		m_MissionScore = BoardCommon.GetInstance().m_nMissionScore;
		if (BoardCommon.GetInstance().m_eMissionType.Equals(MapPreferences.MissionType.Color))
			m_MissionArray.AddRange(BoardCommon.GetInstance().m_arrColorsForMission);
		if (ConstantObj.GetInstance().m_bEditMode)
        {
			switch (BoardCommon.GetInstance().m_eMissionType)
			{
			case MapPreferences.MissionType.Web:
				MapEditorPanel.GetInstance().MissionItemChangedMessageOnPlay(bMissionClear, m_MissionArray, m_MissionScore);
				break;
			case MapPreferences.MissionType.Color:
				MapEditorPanel.GetInstance().MissionItemChangedMessageOnPlay(bMissionClear, m_MissionArray, m_MissionScore);
				break;
			default:
				MapEditorPanel.GetInstance().MissionItemChangedMessageOnPlay(bMissionClear, m_MissionArray, m_MissionScore);
				break;
			}
		}

        // The first match is not requested until every cell has landed and no pause is held.
        while (mListCellDrop.Count > 0 || IsPaused())
        {
            yield return new WaitForFixedUpdate();
        }

		mBoardPlayStep = BoardPlayStep.MATCH_NORMAL;
        bMatchRequested = true;
        bBusy = false;
		yield return null;
    }
	public void ResetBoard()
	{
		BoardCommon.GetInstance().SetboardPosStartPos();
	}
	/// <summary>
	/// Boards with 9 or more in either dimension use narrower spacing; m_rowSpacing also sets how
	/// high new cells start in SetCellMoveFrom.
	/// </summary>
	public void ChangeSpacing4RowCol()
	{
		if (BoardCommon.GetInstance().m_nSizeRow >= 9 || BoardCommon.GetInstance().m_nSizeCol >= 9)
		{
			ConstantObj.GetInstance().m_colSpacing = 41.76f;
			ConstantObj.GetInstance().m_rowSpacing = 48.96f;
		}
		else
		{
			ConstantObj.GetInstance().m_colSpacing = 52.56f;
			ConstantObj.GetInstance().m_rowSpacing = 59.76f;
		}
	}
	/// <summary>
	/// Destroys the previous board and builds tiles from mapBlockList in index order. With
	/// m_bRandomShowHide off, cells from mapBoardList are placed straight on their tiles without
	/// dropping.
	/// </summary>
	public void CreateTileFromTiletypes()
	{
		BoardCommon.GetInstance().DestroyGameSub();
		BoardCommon.GetInstance().ClearBoard();
		ResetBoard();
		int nIndex = 0;
		for (int y = 0; y < BoardCommon.GetInstance().m_nSizeCol; ++y)
		{
			for (int x = 0; x < BoardCommon.GetInstance().m_nSizeRow; ++x)
			{
				BoardCommon.GetInstance().CreateTile(nIndex, x, y, (TileType)MapDataManager.GetInstance().mapBlockList[nIndex]);

				if (!BoardCommon.GetInstance().m_bRandomShowHide)
				{
					BoardCell cell = BoardCommon.GetInstance().CreateCell(nIndex, x, y, (CellType)MapDataManager.GetInstance().mapBoardList[nIndex]);
					cell.SetPosition(BoardCommon.GetInstance().GetTile(nIndex).transform.localPosition);
					CellBombType cbt = (CellBombType)MapDataManager.GetInstance().mapBombList[nIndex];
					if (cbt != CellBombType.NONE && cbt != CellBombType.CLOCK_BOMB)
						CellChangeToBomb(nIndex, cell, cbt);
				}
				++nIndex;
			}
		}
	}
	/// <summary>
	/// Bomb values from LINE_V upward are line bombs with built-in directions; CIRCLE_BOMB makes a
	/// circle bomb and any other value is ignored. The chosen value is written back to mapBombList.
	/// </summary>
	public void CellChangeToBomb(int nIndex, BoardCell cell, CellBombType cbt)
	{
		if (cbt >= CellBombType.LINE_V)
        {
			cell.ChangeToLineBomb(cbt);
			MapDataManager.GetInstance().mapBombList[nIndex] = (int)cbt;
			return;
		}
		if (cbt == CellBombType.CIRCLE_BOMB)
        {
			cell.ChangeToCircleBomb();
			MapDataManager.GetInstance().mapBombList[nIndex] = (int)cbt;
			return;
		}
	}
	/// <summary>
	/// Fills the whole board with plain tiles and random cells, each dropped from a full board
	/// height.
	/// </summary>
	private void CreateBoard()
	{
		ComputeTime();

		var index = 0;
		for (int y = 0; y < BoardCommon.GetInstance().m_nSizeCol; ++y)
		{
			for (int x = 0; x < BoardCommon.GetInstance().m_nSizeRow; ++x)
			{
				BoardCommon.GetInstance().CreateTile(index, x, y, TileType.No);
				var tile = BoardCommon.GetInstance().GetTile(index);
				var cell = BoardCommon.GetInstance().CreateCell(index, x, y, CellType.Random);
				CellDrop(cell, tile.transform.localPosition, BoardCommon.GetInstance().m_nSizeRow, true);
				++index;
			}
		}
	}
	/// <summary>
	/// Stops all animations, destroys the animation objects after 0.1 s, then destroys every tile
	/// and cell object before clearing BoardCommon storage.
	/// </summary>
	public void ClearBoard()
	{
		AnimationEvent[] ANIObjs = GamePanel.GetInstance().AniRootObject.GetComponentsInChildren<AnimationEvent>();
		for (int i = 0; i < ANIObjs.Length; ++i)
		{
			ANIObjs[i].StopAnimation();
			UnityEngine.Object.Destroy(ANIObjs[i].transform.parent.gameObject, 0.1f);
		}
		AnimationEvent[] ANITiles = GamePanel.GetInstance().GetPanelTiles().GetComponentsInChildren<AnimationEvent>();
		for (int i = 0; i < ANITiles.Length; ++i)
		{
			ANITiles[i].StopAnimation();
		}
		BoardTile[] boardTiles = GamePanel.GetInstance().GetPanelTiles().GetComponentsInChildren<BoardTile>();
		for (int i = 0; i < boardTiles.Length; ++i)
		{
			UnityEngine.Object.Destroy(boardTiles[i].gameObject);
		}
		for (int i = GamePanel.GetInstance().GetPanelCells().transform.childCount - 1; i >= 0; --i)
		{
			Destroy(GamePanel.GetInstance().GetPanelCells().transform.GetChild(i).gameObject);
		}
		BoardCommon.GetInstance().ClearBoard();
		GC.Collect();
	}
	/// <summary>
	/// One step of a turn, chosen by mBoardPlayStep: refill after a tapped bomb, run the end
	/// sequence, or do one match pass. bBusy is held until the step is done.
	/// </summary>
	IEnumerator FindMatch()
	{
		bBusy = true;
		StartTurn();
		mListMatched.Clear();
		mListCellExplode.Clear();
		mListCellChange.Clear();

		switch (mBoardPlayStep)
        {
		// The tapped clock bomb is already dead, so the board is refilled first and the next run
		// checks for matches; no EndTurn here, so the chain continues.
		case BoardPlayStep.MATCH_BOMB_DROP:
			yield return StartCoroutine(Coroutine_Drop());
			mBoardPlayStep = BoardPlayStep.MATCH_NORMAL;
			break;
		// Waits for the game-over animation, then plays the rest of the end at 0.88 speed.
		case BoardPlayStep.PREPARE_END:
			while (!GamePanel.GetInstance().IsEndAniGameOver())
			{
				yield return new WaitForEndOfFrame();
			}

			TimeScale(TimeScaleType.Slow);
			// With the box item, the end sequence places two line bombs and one circle bomb,
			// each after its own bonus animation, before the last cascades.
			if (GameController.GetInstance().m_StartingItems[(int)ConstantObj.Items.Box] > 0)
			{
				BoardCell[] bcs = new BoardCell[3];
				bcs[0] = MakeRandomBomb(BombDirections.BackSlash, false);
				bcs[1] = MakeRandomBomb(BombDirections.Slash, false);
				bcs[2] = MakeRandomBomb(BombDirections.Circle, false);
				GameObject[] aniObjs = new GameObject[3];
				for (int i = 0; i < 3; i++)
				{
					aniObjs[i] = NGUITools.AddChild(GamePanel.GetInstance().AniRootObject, ConstantObj.GetInstance().m_pfLastBombBonusAni);
					aniObjs[i].transform.localPosition = bcs[i].transform.localPosition;
					SoundManager.GetInstance().PlaySound(true, Sounds.Sounds_Ending_Bonus_Bomb, false, 1f, 1f, true);
					AnimationEvent event_ = aniObjs[i].GetComponentInChildren<AnimationEvent>();
					while (event_.GetAnimationEnd() == false)
					{
						yield return new WaitForEndOfFrame();
					}
					if (i < 2)
					{
						bcs[i].ChangeToLineBomb(i == 0 ? BoardNeighborNames.BNN_BOTTOM_RIGHT : BoardNeighborNames.BNN_TOP_RIGHT);
					}
					else
					{
						bcs[i].ChangeToCircleBomb();
					}
				}
				yield return new WaitForEndOfFrame();
				yield return new WaitForSeconds(0.1f);
			}

			// Runs cascades until nothing matches, then sets off one remaining bomb at a time: the
			// first live bomb cell found is matched, a dot bomb adds a random colour and a clear
			// bomb adds every cell. After its effect and refill the scan starts again, until no
			// bomb is left.
			bool bBombFound = false;
			do
			{
				do
				{
					yield return StartCoroutine(Coroutine_NormalMatch());
					if (bMatchAndDrop)
					{
						yield return StartCoroutine(Coroutine_Drop());
					}
				} while (bMatchAndDrop);

				bBombFound = false;
				for (int i = 0; i < BoardCommon.GetInstance().GetBoardSize(); ++i)
				{
					var cell = BoardCommon.GetInstance().GetCell(i);
					if (cell == null || cell.IsDead() || cell.m_bombType == CellBombType.NONE)
						continue;

					bBombFound = true;
					mListMatched.Add(i);
					switch (cell.m_bombType)
					{
					case CellBombType.DOT_BOMB:
						AddRandomColors_ToMatch();
						break;
					case CellBombType.CLEAR_BOMB:
						AddAll_ToMatch();
						break;
					}
					yield return StartCoroutine(Coroutine_MatchDieEffect());
					yield return StartCoroutine(Coroutine_Drop());
					break;
				}
			} while (bBombFound);

			// ShowGameEnd stops this coroutine along with the others.
			yield return new WaitForSeconds(1.5f);
			ShowGameEnd();
			break;
		default:
			// Before the first turn end of a stage, NoFirst tiles become Normal and their No cells
			// are removed.
			if (!bLabelTimeAvailable)
            {
				for (int i = 0; i < BoardCommon.GetInstance().GetBoardSize(); ++i)
                {
					NoFirstToNormal(i);
                }
			}
			// A pass that killed cells refills and stays in MATCH_NORMAL, so UpdateIdle runs
			// another pass as the combo continues; a pass with no kill ends the chain.
			yield return StartCoroutine(Coroutine_NormalMatch());
			if (bMatchAndDrop)
			{
				yield return StartCoroutine(Coroutine_Drop());
				mBoardPlayStep = BoardPlayStep.MATCH_NORMAL;
			}
			else
			{
				EndTurn();
			}
			break;
        }

		bBusy = false;
		GC.Collect();

		while (IsPaused())
		{
			yield return new WaitForFixedUpdate();
		}
		yield return null;
    }
	/// <summary>
	/// One match pass: a pending item bomb, then bomb combinations from the moved cells, then, if
	/// nothing died yet, a scan of the whole board. bMatchAndDrop tells FindMatch whether anything
	/// died.
	/// </summary>
	IEnumerator Coroutine_NormalMatch()
    {
		// The item bomb from RandomLineBomb is matched and goes off in its own die wave.
		if (mbcNewBomb)
        {
			int nNewBombIndex = mbcNewBomb.GetBoardIndex();
			mListMatched.Add(nNewBombIndex);
			mbcNewBomb = null;
			bMatchAndDrop = true;

			for (int i = 0; i < mListMatched.Count; ++i)
			{
				int matchIndex = mListMatched[i];
				if (matchIndex == nNewBombIndex)
					continue;

				for (int j = 0; j < 3; j++)
				{
					CheckCellMatch(matchIndex, j);
				}
			}

			yield return StartCoroutine(Coroutine_MatchDieEffect());
		}
		else
		{
			bMatchAndDrop = false;
		}

		BoardCell bcDotBomb = null;
		CellType dotColor = CellType.None;
		bool bClearAll = false;
		// With two moved cells the checks run in this order: a clear bomb in either slot clears
		// everything, otherwise a dot bomb in either slot takes the other cell's colour.
		if (mListCellMove.Count == 2)
		{
			if (mListCellMove[0].m_cellType == CellType.ClearBomb)
			{
				bClearAll = true;
				mListMatchChecked.Add(mListCellMove[0].GetBoardIndex());
				mListMatched.Add(mListCellMove[0].GetBoardIndex());
				mListCellMove.Clear();
			}
			else if (mListCellMove[1].m_cellType == CellType.ClearBomb)
			{
				bClearAll = true;
				mListMatchChecked.Add(mListCellMove[1].GetBoardIndex());
				mListMatched.Add(mListCellMove[1].GetBoardIndex());
				mListCellMove.Clear();
			}
			else if (mListCellMove[0].m_cellType == CellType.DotBomb)
			{
				bcDotBomb = mListCellMove[0];
				dotColor = mListCellMove[1].m_cellType;
				mListMatchChecked.Add(bcDotBomb.GetBoardIndex());
				mListMatched.Add(bcDotBomb.GetBoardIndex());
				mListCellMove.Clear();
			}
			else if (mListCellMove[1].m_cellType == CellType.DotBomb)
			{
				bcDotBomb = mListCellMove[1];
				dotColor = mListCellMove[0].m_cellType;
				mListMatchChecked.Add(bcDotBomb.GetBoardIndex());
				mListMatched.Add(bcDotBomb.GetBoardIndex());
				mListCellMove.Clear();
			}
		}
		else if (mListCellMove.Count == 1)
		{
			// A single moved cell comes from the dot bomb plus dot bomb swap, which turns one of
			// them into a clear bomb.
			if (mListCellMove[0].m_cellType == CellType.ClearBomb)
			{
				bClearAll = true;
				mListMatchChecked.Add(mListCellMove[0].GetBoardIndex());
				mListMatched.Add(mListCellMove[0].GetBoardIndex());
				mListCellMove.Clear();
			}
		}
		else if (mListCellMove.Count > 2)
		{
			// More than two moved cells come from the circle bomb plus circle bomb swap, and they
			// all die in one wave.
			bMatchAndDrop = true;
			for (int i = 0; i < mListCellMove.Count; ++i)
			{
				mListMatchChecked.Add(mListCellMove[i].GetBoardIndex());
				mListMatched.Add(mListCellMove[i].GetBoardIndex());
			}
			mListCellMove.Clear();
			yield return StartCoroutine(Coroutine_MatchDieEffect());
		}

		if (bClearAll)
		{
			bMatchAndDrop = true;
			AddAll_ToMatch();
			yield return StartCoroutine(Coroutine_MatchDieEffect());
		}
		else if (!bMatchAndDrop)
		{
			// Each live non-clock cell is tested on three axes, and cells of the dot bomb's colour
			// match as well. On a match, the other queued cells are tested too, which adds
			// crossing lines, and then the wave dies. The scan goes on over the changed board,
			// skipping cells already removed.
			for (int i = 0; i < BoardCommon.GetInstance().GetBoardSize(); ++i)
			{
				BoardCell cell = BoardCommon.GetInstance().GetCell(i);
				if (cell == null || cell.IsDead() || cell.m_bombType == CellBombType.CLOCK_BOMB)
					continue;

				bool bMatched = false;
				if (cell == bcDotBomb)
				{
					bMatched = true;
					bMatchAndDrop = true;
				}
				else
				{
					if (dotColor == cell.m_cellType)
					{
						bMatched = true;
						bMatchAndDrop = true;
						mListMatchChecked.Add(i);
						mListMatched.Add(i);
					}
					// Each j covers one axis, since CheckCellMatch walks both j and j + 3.
					for (int j = 0; j < 3; j++)
					{
						if (CheckCellMatch(i, j))
						{
							bMatched = true;
							bMatchAndDrop = true;
						}
					}
				}
				if (bMatched)
				{
					mListCellDie.Clear();
					for (int k = 0; k < mListMatched.Count; ++k)
					{
						int matchIndex = mListMatched[k];
						if (matchIndex == i)
							continue;

						for (int j = 0; j < 3; j++)
						{
							CheckCellMatch(matchIndex, j);
						}
					}
					yield return StartCoroutine(Coroutine_MatchDieEffect());
				}
			}
		}
		yield return null;
	}
	/// <summary>
	/// Kills the queued cells, shows the combo count, waits 0.3 s and then waits while paused.
	/// </summary>
	IEnumerator Coroutine_MatchDieEffect()
	{
		yield return StartCoroutine(Coroutine_MatchCellDie());

		GameObject aniObj = NGUITools.AddChild(GamePanel.GetInstance().AniRootObject, ConstantObj.GetInstance().m_pfComboAni);
		aniObj.transform.GetChild(0).GetComponent<UILabel>().text = mCombo.ToString();
		yield return new WaitForSeconds(0.3f);

		while (IsPaused())
		{
			yield return new WaitForFixedUpdate();
		}
		yield return null;
	}
	/// <summary>
	/// Picks one of m_nCellCount colours uniformly and queues every cell of that colour once.
	/// </summary>
	void AddRandomColors_ToMatch()
	{
		CellType celltype = UnityEngine.Random.Range(0, BoardCommon.GetInstance().m_nCellCount) + CellType.Color1;
		for (int i = 0; i < BoardCommon.GetInstance().GetBoardSize(); ++i)
		{
			BoardCell datCell = BoardCommon.GetInstance().GetCell(i);
			if (datCell == null)
				continue;
			if (datCell.m_cellType == celltype && !mListMatched.Contains(i))
			{
				mListMatched.Add(i);
			}
		}
	}
	/// <summary>
	/// Queues every live cell on the board once.
	/// </summary>
	void AddAll_ToMatch()
	{
		for (int i = 0; i < BoardCommon.GetInstance().GetBoardSize(); ++i)
		{
			BoardCell datCell = BoardCommon.GetInstance().GetCell(i);
			if (datCell != null && !datCell.IsDead() && !mListMatched.Contains(i))
            {
				mListMatched.Add(i);
			}
		}
	}
	/// <summary>
	/// Each wave crashes the queued cells, and any bombs among them fill mListCellExplode. Every
	/// 0.3 s the still-live exploded cells become the next wave, so bombs set each other off; a
	/// clear bomb queues every cell and ends reading that wave. The chain is then scored once and
	/// the combo goes up by one.
	/// </summary>
	IEnumerator Coroutine_MatchCellDie()
	{
		MatchCellDie();
		while (mListCellExplode.Count > 0)
		{
			yield return new WaitForSeconds(0.3f);
			while (IsPaused())
			{
				yield return new WaitForFixedUpdate();
			}
			for (int i = 0; i < mListCellExplode.Count; ++i)
			{
				var nIndex = mListCellExplode[i];
				var datCell = BoardCommon.GetInstance().GetCell(nIndex);
				if (datCell != null && !datCell.IsDead())
				{
					mListMatched.Add(nIndex);
					if (datCell.m_cellType == CellType.ClearBomb)
					{
						AddAll_ToMatch();
						break;
					}
					if (datCell.m_cellType == CellType.DotBomb)
					{
						AddRandomColors_ToMatch();
					}
				}
			}
			mListCellExplode.Clear();
			MatchCellDie();
		}
		ComputeScore();

		PlayComboSound();

		IncreaseCombo();

		yield return null;
	}
	/// <summary>
	/// Cells from mListCellChange go back into board storage before refilling. One crystal-ball
	/// threshold can be passed per drop: with thresholds 5 and 10, index 0 and combo 6, a clock
	/// bomb is made and the next one needs combo 10. None are made during the end sequence.
	/// </summary>
	void PrepareDrop()
	{
		for (int i = 0; i < mListCellChange.Count; ++i)
		{
			BoardCell datCellOld = mListCellChange[i];
			BoardCommon.GetInstance().SetCell(datCellOld);
		}
		mListCellChange.Clear();
		SoundManager.GetInstance().PlaySound (true, Sounds.Sounds_Cell_Drop, false, 1f, 1f, true);
		ComputeTime();

        bMakeLimitBomb = false;
        if (mBoardPlayStep != BoardPlayStep.PREPARE_END)
        {
            if (mFirstLightNum < ConstantObj.CrystalBall.Length && ConstantObj.CrystalBall[mFirstLightNum] <= mCombo)
            {
                bMakeLimitBomb = true;
                mFirstLightNum++;
            }
        }
	}
	/// <summary>
	/// Moves a cell into the target tile's slot in board storage, emptying its old slot first
	/// unless it is new, then starts its drop.
	/// </summary>
	void CellIndexAndDrop1(BoardCell bc, BoardTile bt, int rx, bool bMakeNew)
	{
		if (false == bMakeNew)
        {
			int oldIndex = bc.GetBoardIndex();
			BoardCommon.GetInstance().SetCell(oldIndex, null);
		}
		bc.SetBoardIndex(bt);
		BoardCommon.GetInstance().SetCell(bt.GetBoardIndex(), bc);

		CellDrop(bc, bt.transform.localPosition, rx, bMakeNew);
	}
	void CellIndexAndDrop2(BoardCell bc, BoardTile bt, int rx, bool bMakeNew)
	{
		if (false == bMakeNew)
        {
			int nOldIdx = bc.GetBoardIndex();
			bool bFillWithNoCell = true;
			int column = bc.GetBoardColumn();
			int row = bc.GetBoardRow();
			BoardTile boardTileOld = BoardCommon.GetInstance().GetTile(nOldIdx);
			if (bFillWithNoCell)
            {
				// A row above past m_nSizeRow, or an empty, normal or No tile above, top-left or
				// top-right, means the old place stays empty. Otherwise a No cell is dropped in to
				// hold it.
				if(row + 1 < BoardCommon.GetInstance().m_nSizeRow)
                {
					BoardTile boardTileAbove = BoardCommon.GetInstance().GetTile(column, row + 1);
					switch (boardTileAbove.m_NormalTileType)
                    {
					case TileType.No:
					case TileType.Normal:
					case TileType.Empty:
						bFillWithNoCell = false;
						break;
					default:
						break;
                    }
                }
				else
                {
					bFillWithNoCell = false;
				}
			}
			if (bFillWithNoCell)
            {
				int nLeftTopIndex = BoardCommon.GetInstance().GetNeighbourIndex(boardTileOld, BoardNeighborNames.BNN_TOP_LEFT);

				if (nLeftTopIndex != -1)
                {
					BoardTile ltTile = BoardCommon.GetInstance().GetTile(nLeftTopIndex);
					switch (ltTile.m_NormalTileType)
                    {
					case TileType.No:
					case TileType.Normal:
					case TileType.Empty:
						bFillWithNoCell = false;
						break;
					default:
						break;
                    }
                }
			}
			if (bFillWithNoCell)
            {
				int nRightTopIndex = BoardCommon.GetInstance().GetNeighbourIndex(boardTileOld, BoardNeighborNames.BNN_TOP_RIGHT);

				if (nRightTopIndex != -1)
                {
					BoardTile rtTile = BoardCommon.GetInstance().GetTile(nRightTopIndex);
					switch (rtTile.m_NormalTileType)
                    {
					case TileType.No:
					case TileType.Normal:
					case TileType.Empty:
						bFillWithNoCell = false;
						break;
					default:
						break;
                    }
                }
			}
			if (bFillWithNoCell)
            {
				BoardCell cellNew = BoardCommon.GetInstance().GetNewCell(CellType.No);
				CellIndexAndDrop1(cellNew, BoardCommon.GetInstance().GetTile(nOldIdx), 1, true);
			}
            else
			{
				BoardCommon.GetInstance().SetCell(nOldIdx, null);
			}
		}
		bc.SetBoardIndex(bt);
		BoardCommon.GetInstance().SetCell(bt.GetBoardIndex(), bc);

		CellDrop(bc, bt.transform.localPosition, rx, bMakeNew);
	}
	/// <summary>
	/// A slot is a gap to fill when its cell is missing, dead or already moving.
	/// </summary>
	bool CellMovable1(BoardCell bc)
    {
		if (bc == null || bc.IsDead() || bc.IsMoving())
		{
			return false;
		}
		return true;
	}
	/// <summary>
	/// Refill used outside Ver3. Positions are visited from low to high along the drop axis, so the
	/// slot a moving cell leaves becomes null and is filled when the pass reaches it.
	/// </summary>
	void DropLineProcess1()
	{
		for (int y = 0; y < BoardCommon.GetInstance().m_nSizeCol; ++y)
		{
			for (int x = 0; x < BoardCommon.GetInstance().m_nSizeRow; ++x)
			{
				int nIndex = BoardCommon.GetInstance().GetIndex(y, x);
				BoardCell boardCell = BoardCommon.GetInstance().GetCell(nIndex);
				if (CellMovable1(boardCell))
					continue;
				FindCellDrop1(y, x);
			}
		}
	}
	void FindCellDrop1(int y, int x)
	{
		BoardCell boardCell = null;
		int nRow = 0;
		// Cells are searched outward along rx from the gap; the first movable one falls in. With
		// none found, a new cell is made and starts m_nSizeRow rows above.
		for (int rx = x + 1; boardCell == null && rx < BoardCommon.GetInstance().m_nSizeRow; ++rx)
		{
			++nRow;
			boardCell = BoardCommon.GetInstance().GetCell(y, rx);
			if (!CellMovable1(boardCell))
            {
				boardCell = null;
				continue;
			}
		}
		// A new cell starts m_nSizeRow rows above, or becomes a clock bomb when PrepareDrop asked
		// for one.
		bool bMadeNew = (boardCell == null);
		if (bMadeNew)
		{
			if (bMakeLimitBomb)
			{
				bMakeLimitBomb = false;
				boardCell = BoardCommon.GetInstance().GetNewCell(CellType.ClockBomb);
			}
			else
			{
				boardCell = BoardCommon.GetInstance().GetNewCell(CellType.Random);
			}
			nRow = BoardCommon.GetInstance().m_nSizeRow;
		}
		// nRow is the drop distance: a gap at x = 2 with the first movable cell at x = 4 gives 2.
		BoardTile boardTile = BoardCommon.GetInstance().GetTile(y, x);
		CellIndexAndDrop1(boardCell, boardTile, nRow, bMadeNew);
	}
	/// <summary>
	/// Refill used in Ver3: each gap first looks straight up, passing over Empty tiles and stopping
	/// at any other blocking tile. With no blocker a new random cell falls in; when blocked, a cell
	/// may slide in diagonally from the top-left or top-right.
	/// </summary>
	void DropLineProcess2()
	{
		for (int x = 0; x < BoardCommon.GetInstance().m_nSizeRow; ++x)
		{
			for (int y = 0; y < BoardCommon.GetInstance().m_nSizeCol; ++y)
			{
				FindCellDrop2(y, x);
			}
		}
	}
	void FindCellDrop2(int y, int x)
	{
		int nIndex = BoardCommon.GetInstance().GetIndex(y, x);
		BoardCell datCell = BoardCommon.GetInstance().GetCell(nIndex);
		if (CellMovable1(datCell))
			return;
		
		BoardCell newBoardCell = null;
		BoardTile boardTile = BoardCommon.GetInstance().GetTile(nIndex);
		bool bLooping = true;
		for (int rx = x + 1; bLooping == true && rx < BoardCommon.GetInstance().m_nSizeRow; ++rx)
		{
			int rIndex = BoardCommon.GetInstance().GetIndex(y, rx);
			newBoardCell = BoardCommon.GetInstance().GetCell(rIndex);
			if (!CellMovable1(newBoardCell))
				continue;
			BoardTile rTile = BoardCommon.GetInstance().GetTile(rIndex);
			switch (rTile.m_NormalTileType)
			{
			// A movable cell on a No or Normal tile falls rx - x rows; a gap at x = 1 with the
			// cell at x = 3 falls 2.
			case TileType.No:
			case TileType.Normal:
				CellIndexAndDrop1(newBoardCell, boardTile, rx - x, false);
				return;
			// Empty tiles are passed over and the search goes on.
			case TileType.Empty:
				break;
			default:
				bLooping = false;
				break;
			}
		}
		// Reaching the edge without a blocker makes a new random cell from a full board height.
		if (bLooping == true)
		{
			newBoardCell = BoardCommon.GetInstance().GetNewCell(CellType.Random);
			CellIndexAndDrop1(newBoardCell, boardTile, BoardCommon.GetInstance().m_nSizeRow, true);
			return;
		}
		
		BoardTile curTile = BoardCommon.GetInstance().GetTile(y, x);
		int nLeftTopIndex = BoardCommon.GetInstance().GetNeighbourIndex(curTile, BoardNeighborNames.BNN_TOP_LEFT);
		int nRightTopIndex = BoardCommon.GetInstance().GetNeighbourIndex(curTile, BoardNeighborNames.BNN_TOP_RIGHT);

		BoardCell bcLeft = (nLeftTopIndex == -1) ? null : BoardCommon.GetInstance().GetCell(nLeftTopIndex);
		BoardCell bcRight = (nRightTopIndex == -1) ? null : BoardCommon.GetInstance().GetCell(nRightTopIndex);

		if (!CellMovable1(bcRight))
		{
			bcRight = null;
		}
		else
		{
			BoardTile rtTile = (nRightTopIndex == -1) ? null : BoardCommon.GetInstance().GetTile(nRightTopIndex);
			switch (rtTile.m_NormalTileType)
			{
			case TileType.No:
			case TileType.Normal:
				break;
			default:
				bcRight = null;
				break;
			}
			if (bcRight != null)
			{
				int nRightIndex = BoardCommon.GetInstance().GetNeighbourIndex(rtTile, BoardNeighborNames.BNN_BOTTOM);
				BoardTile rhTile = (nRightIndex == -1) ? null : BoardCommon.GetInstance().GetTile(nRightIndex);
				// A top-right cell is not taken when the tile below it is SlideRight; the left
				// side checks SlideLeft the same way.
				if (rhTile != null && rhTile.m_NormalTileType == TileType.SlideRight)
				{
					bcRight = null;
				}
			}
		}

		if (!CellMovable1(bcLeft))
		{
			bcLeft = null;
		}
		else
		{
			BoardTile ltTile = (nLeftTopIndex == -1) ? null : BoardCommon.GetInstance().GetTile(nLeftTopIndex);
			switch (ltTile.m_NormalTileType)
			{
			case TileType.No:
			case TileType.Normal:
				break;
			default:
				bcLeft = null;
				break;
			}
			if (bcLeft != null)
			{
				int nLeftIndex = BoardCommon.GetInstance().GetNeighbourIndex(ltTile, BoardNeighborNames.BNN_BOTTOM);
				BoardTile lhTile = (nLeftIndex == -1) ? null : BoardCommon.GetInstance().GetTile(nLeftIndex);
				if (lhTile != null && lhTile.m_NormalTileType == TileType.SlideLeft)
				{
					bcLeft = null;
				}
			}
		}

		// When both diagonal cells can slide, one side is chosen with equal chance.
		if (bcLeft != null && bcRight != null)
		{
			if (UnityEngine.Random.Range(0, 2) == 0)
				bcLeft = null;
			else
				bcRight = null;
		}
		newBoardCell = (bcLeft == null) ? bcRight : bcLeft;
		if (newBoardCell != null)
		{
			CellIndexAndDrop1(newBoardCell, boardTile, 1, false);
			return;
		}
	}
	/// <summary>
	/// Ver3 repeats passes until a pass drops nothing and every slot holds a cell, since a diagonal
	/// slide can open a new gap higher up. Each pass waits for all drops and any pause.
	/// </summary>
	IEnumerator Coroutine_Drop()
	{
		PrepareDrop();
		if (ConstantObj.GetInstance().m_bVer3)
		{
			bool bDropped;
			do
			{
				DropLineProcess2();
				bDropped = mListCellDrop.Count > 0;
				while (mListCellDrop.Count > 0 || IsPaused())
				{
					yield return new WaitForFixedUpdate();
				}
			} while (bDropped || BoardCommon.GetInstance().GetCellCount() != BoardCommon.GetInstance().GetBoardSize());
		}
		else
		{
			DropLineProcess1();
			while (mListCellDrop.Count > 0 || IsPaused())
			{
				yield return new WaitForFixedUpdate();
			}
		}
		yield return null;
	}
	/// <summary>
	/// Turns a NoFirst tile into Normal and removes its placeholder No cell; returns whether the
	/// tile was NoFirst.
	/// </summary>
	bool NoFirstToNormal(int nIndex)
	{
		var bt = BoardCommon.GetInstance().GetTile(nIndex);
		if (bt.m_NormalTileType.Equals(TileType.NoFirst))
		{
			BoardCommon.GetInstance().ChangeTile(bt, TileType.Normal);
			DestroyCellNo(BoardCommon.GetInstance().GetCell(nIndex));
			return true;
		}
		return false;
	}
	/// <summary>
	/// Removes only cells of type No, from board storage and the scene.
	/// </summary>
	bool DestroyCellNo(BoardCell bc)
    {
		if (bc != null)
        {
			if (bc.m_cellType.Equals(CellType.No))
            {
				BoardCommon.GetInstance().SetCell(bc.GetBoardIndex(), null);
				GameObject.Destroy(bc.gameObject);
				return true;
            }
        }
		return false;
    }
	/// <summary>
	/// Starts the cell nRX rows above the target; with a row spacing of 59.76 and 3 rows it starts
	/// 179.28 higher.
	/// </summary>
	void SetCellMoveFrom(BoardCell bc, Vector3 vTarget, int nRX)
	{
		Vector3 vStart = vTarget;
		vStart.y += ConstantObj.GetInstance().m_rowSpacing * nRX;
		bc.SetPosition(vStart);
	}
	/// <summary>
	/// New cells are first placed above; existing cells fall from where they are. Every dropping
	/// cell is listed until CellDropEnded removes it.
	/// </summary>
	void CellDrop(BoardCell bc, Vector3 v, int nRx, bool bMakeNew = false)
	{
		if (bMakeNew)
		{
			SetCellMoveFrom(bc, v, nRx);
		}
        mListCellDrop.Add(bc);
		bc.TransitionBounding(v, nRx);
	}
	void AddScore(int nScore)
	{
		mCurrentScore += nScore;
		GamePanel.GetInstance().SetLabelScore(mCurrentScore);
	}
	void AddScoreAndShow(BoardCell bc, int nScore)
	{
		mCurrentScore += nScore;
		GamePanel.GetInstance().SetLabelScore(mCurrentScore);
		bc.ShowScoreLabel(nScore, true);
	}
	/// <summary>
	/// Per-cell score: base 50 in Ver3 or 100, times (100 + 100 × combo), times the rate of the
	/// first combo tier above the combo (else the last rate), divided by 10000. Example: base 100,
	/// combo 2, a rate of 100: 100 × 300 × 100 / 10000 = 300 per cell, 1200 for four cells.
	/// </summary>
	void ComputeScore()
	{
		int cnt = mListCellDie.Count;
		if (cnt == 0)
        {
			return;
		}
		int addrateComboV = ConstantObj.ADDRATE_COMBO[ConstantObj.ADDRATE_COMBO.Length - 1];
		for (int i = 0; i < ConstantObj.ADDRATE_BY_COMBO_TIER.Length; ++i)
        {
			if (mCombo < ConstantObj.ADDRATE_BY_COMBO_TIER[i])
            {
				addrateComboV = ConstantObj.ADDRATE_COMBO[i];
				break;
            }
        }
		int newScore = (int)((long)((ConstantObj.GetInstance().m_bVer3 ? 50 : 100) * (100 + mCombo * 100)) * addrateComboV / 10000L);

		AddScore(newScore * cnt);

		for (int i = 0; i < mListCellDie.Count; i++)
		{
			BoardCell bc = mListCellDie[i];
			// DieCell runs here only when CommandToDie returns false. A cell's next cell is
			// collected once for PrepareDrop.
			if (!bc.CommandToDie(newScore))
			{
				DieCell(bc);
			}

			BoardCell nextBC = bc.GetNextCell();
			if (nextBC != null && !mListCellChange.Contains(nextBC))
			{
				mListCellChange.Add(nextBC);
			}
		}
		mListCellDie.Clear();
	}
	/// <summary>
	/// Updates mission progress, then removes the cell from board storage. For Color missions the
	/// colour index is the type minus Color1, and a colour counts only while its target is above
	/// zero. Example: targets {0, 2, 1} and a Color2 cell dies gives {0, 1, 1}.
	/// </summary>
	void DieCell(BoardCell bc)
    {
        if (!bMissionClear)
        {
			switch (BoardCommon.GetInstance().m_eMissionType)
			{
				case MapPreferences.MissionType.Color:
					int color = (int)bc.m_cellType - (int)CellType.Color1;
					if (color >= 0 && m_MissionArray.Count > color && m_MissionArray[color] > 0)
					{
						m_MissionArray[color]--;
						bool bColorClear = true;
						for (int i = 0; i < m_MissionArray.Count; i++)
						{
							if (m_MissionArray[i] > 0)
							{
								bColorClear = false;
								break;
							}
						}
						if (bColorClear)
						{
							// With all colours done but the score short, the mission type becomes
							// None, so later deaths go to the default branch and clear it once the
							// score reaches m_MissionScore.
							bMissionClear = mCurrentScore >= m_MissionScore;
							if (!bMissionClear)
							{
								BoardCommon.GetInstance().m_eMissionType = MapPreferences.MissionType.None;
							}
						}
						if (ConstantObj.GetInstance().m_bEditMode)
							MapEditorPanel.GetInstance().MissionItemChangedMessageOnPlay(bMissionClear, m_MissionArray, m_MissionScore);
					}
					break;
				// Web progress is counted in MatchCellDie when tiles break.
				case MapPreferences.MissionType.Web:
                    break;
                default:
                    // Score-only missions clear as soon as the score reaches a positive
                    // m_MissionScore.
                    if (m_MissionScore > 0)
                    {
						bMissionClear = mCurrentScore >= m_MissionScore;
						if (ConstantObj.GetInstance().m_bEditMode)
							MapEditorPanel.GetInstance().MissionItemChangedMessageOnPlay(bMissionClear, m_MissionArray, m_MissionScore);
                    }
                    break;
            }
        }

		BoardCommon.GetInstance().SetCell(bc.GetBoardIndex(), null);
		bc.DyingCore();
    }
    /// <summary>
    /// A cell marked to become a dot or clear bomb is turned into that cell in place; any other
    /// cell object is destroyed.
    /// </summary>
    public void OnCellDead(BoardCell bc)
    {
		CellBombType eNextType = bc.GetNextType();
		if (eNextType == CellBombType.DOT_BOMB)
		{
			BoardCommon.GetInstance().ChangeCell(bc, CellType.DotBomb);
		}
		else if (eNextType == CellBombType.CLEAR_BOMB)
		{
			BoardCommon.GetInstance().ChangeCell(bc, CellType.ClearBomb);
		}
		else
		{
			UnityEngine.Object.Destroy(bc.gameObject);
		}
    }
	void PlayComboSound()
	{
		if (SoundManager.GetInstance())
        {
			// Combo sounds are capped at the ninth sound, so combo 8 and above share it.
			int nIndex = (mCombo > 8) ? 8 : mCombo;
			SoundManager.GetInstance().PlaySound(true, Sounds.Sounds_Cell_Combo01 + nIndex, false, 1f, 1f, true);
		}
	}
	/// <summary>
	/// Crashes the cell and runs its bomb effect and bonus. Blasts add tiles to mListCellExplode
	/// for the next wave.
	/// </summary>
	void CrashCell(int nIndex, BoardCell bc)
    {
		bc.Crash();
		switch (bc.m_bombType)
		{
		case CellBombType.LINE_BOMB:
            if (SoundManager.GetInstance())
            {
                SoundManager.GetInstance().PlaySound(true, Sounds.Sounds_Cell_Line, false, 1f, 1f, true);
            }
            // Each line direction fires both ways, along the direction and its opposite.
            for (int i = 0; i < bc.m_bombDirIDs.Count; i++)
			{
				int nDir = bc.m_bombDirIDs[i];
				CellDirEffect(nIndex, bc, nDir, false);
				CellDirEffect(nIndex, bc, nDir, true);
			}
			if (ConstantObj.GetInstance().m_bVer3)
			{
				AddScoreAndShow(bc, 200);
			}
			else
			{
				// Outside Ver3 the bonus grows with the number of axes the bomb matched on: 1
				// gives 1000, 2 gives 2000, 3 or more give 5000.
				switch (bc.GetMatchVectors().Count)
				{
				case 0:
					break;
				case 1:
					AddScoreAndShow(bc, 1000);
					break;
				case 2:
					AddScoreAndShow(bc, 2000);
					break;
				default:
					AddScoreAndShow(bc, 5000);
					break;
				}
			}
			break;
		case CellBombType.CIRCLE_BOMB:
            if (SoundManager.GetInstance())
            {
                SoundManager.GetInstance().PlaySound(true, Sounds.Sounds_Cell_Bomb, false, 1f, 1f, true);
            }
            CellDirEffect(nIndex, bc, -1, false);
			if (ConstantObj.GetInstance().m_bVer3)
			{
				AddScoreAndShow(bc, 500);
			}
			else
			{
				AddScoreAndShow(bc, 10000);
			}
			break;
		case CellBombType.CLOCK_BOMB:
            if (SoundManager.GetInstance())
            {
                SoundManager.GetInstance().PlaySound(true, Sounds.Sounds_Cell_Plus5, false, 1f, 1f, true);
            }
            // During the end sequence a clock bomb blasts like a circle bomb; otherwise it adds 5
            // seconds. Either way it is worth 10000.
            if (mBoardPlayStep.Equals(BoardPlayStep.PREPARE_END))
			{
				CellDirEffect(nIndex, bc, -1, false);
			}
			else
			{
				bc.ScaleBomb(Vector3.one * 4f, 15);
				AddSecs(5f);
				ComputeTime();
			}
			AddScoreAndShow(bc, 10000);
			break;
		case CellBombType.DOT_BOMB:
			AddScoreAndShow(bc, 1000);
			break;
		case CellBombType.CLEAR_BOMB:
			AddScoreAndShow(bc, 5000);
			break;
		}
	}
    /// <summary>
    /// Adds time by moving the countdown start later; nothing is added during the end sequence.
    /// </summary>
    public void AddSecs(float fAdd)
    {
        if (!mBoardPlayStep.Equals(BoardPlayStep.PREPARE_END))
		{
			m_fPrevTime += fAdd;
    		GamePanel.GetInstance().ShowAdd5Sec(true);
        }
	}
	/// <summary>
	/// For each queued index the cell joins the die list once and is crashed unless already
	/// crashed. Web tiles under it weaken one level, and a Web1 tile becomes Normal and counts
	/// toward a Web mission.
	/// </summary>
	void MatchCellDie()
	{
		for (int i = 0; i < mListMatched.Count; i++)
		{
			int nIndex = mListMatched[i];
			BoardCell bc = BoardCommon.GetInstance().GetCell(nIndex);
			if (!mListCellDie.Contains(bc))
			{
				mListCellDie.Add(bc);
			}
			if (!bc.IsCrashed())
			{
				CrashCell(nIndex, bc);
			}
			BoardTile bt = BoardCommon.GetInstance().GetTile(nIndex);
			switch (bt.m_NormalTileType)
			{
			case TileType.Web1:
				BoardCommon.GetInstance().ChangeTile(bt, TileType.Normal);
                if (BoardCommon.GetInstance().m_eMissionType.Equals(MapPreferences.MissionType.Web))
                {
                    // Web1 breaks are counted only on Web missions; when the count reaches zero
                    // without the mission score, the mission type becomes None, as in DieCell.
                    m_MissionArray[0]--;
                    if (m_MissionArray[0] <= 0)
                    {
						bMissionClear = mCurrentScore >= m_MissionScore;
						if (!bMissionClear)
						{
							BoardCommon.GetInstance().m_eMissionType = MapPreferences.MissionType.None;
						}
                    }
					if (ConstantObj.GetInstance().m_bEditMode)
					{
						MapEditorPanel.GetInstance().MissionItemChangedMessageOnPlay(bMissionClear, m_MissionArray, m_MissionScore);
					}
				}
				break;
			case TileType.Web2:
            case TileType.Web3:
            case TileType.Web4:
            case TileType.Web5:
				// Web2 to Web5 step down one level by their enum value.
				BoardCommon.GetInstance().ChangeTile(bt, bt.m_NormalTileType - 1);
                break;
			}
		}
		mListMatched.Clear();
	}
	/// <summary>
	/// Line bombs send a beam from the tile to the last tile along the direction, and
	/// MakeLineCellList queues the breakable tiles passed. Circle bombs, and clock bombs during the
	/// end sequence, show a ring and queue a radius-1 area in Ver3 or radius-2 otherwise.
	/// </summary>
	void CellDirEffect(int nIndex, BoardCell bc, int nDir = -1, bool bReverse = false)
	{
		if (bc.m_bombType == CellBombType.LINE_BOMB)
        {
			GameObject dirGo = ConstantObj.GetInstance().m_pfDirPrefab;
			GameObject dirclone = NGUITools.AddChild(GamePanel.GetInstance().GetPanelCells(), dirGo);
			Quaternion rot = Quaternion.identity;
			// Diagonal beams turn 60 degrees either way about z; vertical beams keep no rotation.
			switch ((BoardNeighborNames)nDir)
			{
			case BoardNeighborNames.BNN_TOP_RIGHT:
			case BoardNeighborNames.BNN_BOTTOM_LEFT:
				rot = Quaternion.AngleAxis(-60f, new Vector3(0f, 0f, 1f));
				break;
			case BoardNeighborNames.BNN_BOTTOM_RIGHT:
			case BoardNeighborNames.BNN_TOP_LEFT:
				rot = Quaternion.AngleAxis(60f, new Vector3(0f, 0f, 1f));
				break;
			default:
				break;
			}
			dirclone.transform.rotation = rot;
			Vector3 vFrom = BoardCommon.GetInstance().GetTile(nIndex).transform.localPosition;
			dirclone.transform.localPosition = vFrom;
			// Adding 3 to a direction gives its opposite, for the reverse beam.
			var to = MakeLineCellList(nIndex, bReverse ? nDir + 3 : nDir);
			Vector3 vTo = BoardCommon.GetInstance().GetTile(to).transform.localPosition;
			BoardCellDir cellDir = dirclone.GetComponent<BoardCellDir>();
			cellDir.MoveAndDie(vTo, 15);
		}
		else if (bc.m_bombType == CellBombType.CIRCLE_BOMB || (bc.m_bombType == CellBombType.CLOCK_BOMB && mBoardPlayStep.Equals(BoardPlayStep.PREPARE_END)))
        {
			GameObject circleGo = ConstantObj.GetInstance().m_pfCirclePrefab;
			BoardCellDir circleDir = NGUITools.AddChild(GamePanel.GetInstance().GetPanelCells(), circleGo).GetComponent<BoardCellDir>();
			Vector3 vFrom = BoardCommon.GetInstance().GetTile(nIndex).transform.localPosition;
			vFrom.z -= 1f;
			circleDir.transform.localPosition = vFrom;
			circleDir.ScaleAndDie(Vector3.one * 4f, 15);
			if (!ConstantObj.GetInstance().m_bVer3)
				MakeCellListInCircleExplosion2(nIndex);
			else
				MakeCellListInCircleExplosion1(nIndex);
		}
	}
	/// <summary>
	/// Queues breakable tiles within one step: columns base - 1 to base + 1, each with its own row
	/// range. In an even column the centre takes rows r - 1 to r + 1 and the sides r to r + 1, 7
	/// tiles; odd columns shift the sides to r - 1 to r.
	/// </summary>
	void MakeCellListInCircleExplosion1(int nIndex)
	{
		BoardTile bt = BoardCommon.GetInstance().GetTile(nIndex);
		int baseRow = bt.GetBoardRow();
		int baseColumn = bt.GetBoardColumn();

		int[] nYs = new int[] { 0, -1, 0 };
		int[] nYe = new int[] { 1, 1, 1 };
		if (baseColumn % 2 != 0)
		{
			nYs[0] = nYs[2] = -1;
			nYe[0] = nYe[2] = 0;
		}
		int k = -1;
		for (int rx = baseColumn - 1; rx <= baseColumn + 1; rx++)
		{
			k++;
			if (rx < 0)
				continue;
			if (rx >= BoardCommon.GetInstance().m_nSizeCol)
				break;
			for (int ry = baseRow + nYs[k]; ry <= baseRow + nYe[k]; ry++)
			{
				if (ry < 0)
					continue;
				if (ry >= BoardCommon.GetInstance().m_nSizeRow)
					break;
				// Tiles off the board are skipped, and each index is queued once.
				int nInnerIndex = BoardCommon.GetInstance().GetIndex(rx, ry);
				BoardTile tile = BoardCommon.GetInstance().GetTile(nInnerIndex);
				if (tile.IsBreakable() && !mListCellExplode.Contains(nInnerIndex))
				{
					mListCellExplode.Add(nInnerIndex);
				}
			}
		}
	}
	/// <summary>
	/// Radius-2 version: five columns with row ranges -1..1, -1..2, -2..2, -1..2 and -1..1, 19
	/// tiles around an even column; odd columns use -2..1 for the two columns next to the centre.
	/// </summary>
	void MakeCellListInCircleExplosion2(int nIndex)
	{
		BoardTile bt = BoardCommon.GetInstance().GetTile(nIndex);
		int baseRow = bt.GetBoardRow();
		int baseColumn = bt.GetBoardColumn();

		int[] nYs = new int[] { -1, -1, -2, -1, -1 };
		int[] nYe = new int[] { 1, 2, 2, 2, 1 };
		if (baseColumn % 2 != 0)
		{
			nYs[1] = nYs[3] = -2;
			nYe[1] = nYe[3] = 1;
		}
		int k = -1;
		for (int rx = baseColumn - 2; rx <= baseColumn + 2; rx++)
		{
			k++;
			if (rx < 0)
				continue;
			if (rx >= BoardCommon.GetInstance().m_nSizeCol)
				break;
			for (int ry = baseRow + nYs[k]; ry <= baseRow + nYe[k]; ry++)
			{
				if (ry < 0)
					continue;
				if (ry >= BoardCommon.GetInstance().m_nSizeRow)
					break;
				int nInnerIndex = BoardCommon.GetInstance().GetIndex(rx, ry);
				BoardTile tile = BoardCommon.GetInstance().GetTile(nInnerIndex);
				if (tile.IsBreakable() && !mListCellExplode.Contains(nInnerIndex))
				{
					mListCellExplode.Add(nInnerIndex);
				}
			}
		}
	}
	/// <summary>
	/// Walks from the tile in nDir until no neighbour is left, queuing each breakable tile passed
	/// but not the start. Returns the last index reached, or the start index when there is no
	/// neighbour.
	/// </summary>
	int MakeLineCellList(int nIndex, int nDir)
    {
		var bt1 = BoardCommon.GetInstance().GetTile(nIndex);
		if (!bt1)
        {
			return bt1.GetBoardIndex();
        }
		var nIdx = BoardCommon.GetInstance().GetNeighbourIndex(bt1, (BoardNeighborNames)nDir);
		if (nIdx == -1)
		{
			return bt1.GetBoardIndex();
		}
		var bt2 = BoardCommon.GetInstance().GetTile(nIdx);
		if (bt2.IsBreakable())
		{
			mListCellExplode.Add(nIdx);
		}
		while (bt2)
		{
			var nIdxAdd = BoardCommon.GetInstance().GetNeighbourIndex(bt2, (BoardNeighborNames)nDir);
			if (nIdxAdd == -1)
			{
				break;
			}
			nIdx = nIdxAdd;
			bt2 = BoardCommon.GetInstance().GetTile(nIdx);
			if (bt2.IsBreakable())
			{
				mListCellExplode.Add(nIdx);
			}
		}
		return nIdx;
	}
	/// <summary>
	/// Counts same-colour cells through this cell along one axis, both ways. Three or more make a
	/// group: with one matching cell on each side the count is 3.
	/// </summary>
	bool CheckCellMatch(int nIndex, int nDir)
	{
		var bc = BoardCommon.GetInstance().GetCell(nIndex);
		// A cell already matched on this axis is not counted again, which keeps crossing lines
		// from repeating.
		if (mListMatchChecked.Contains(nIndex))
		{
			List<int> aiVectors = bc.GetMatchVectors();
			if (aiVectors.Contains(nDir))
			{
				return false;
			}
		}
		// Bomb-only and special cell types cannot start a match.
		if (bc.m_cellType < CellType.Color1)
		{
			return false;
		}
		var bt = BoardCommon.GetInstance().GetTile(nIndex);
		if (!bt || !bt.IsBreakable())
		{
			return false;
		}

		var aiMatched = new List<int>();
		aiMatched.Add(nIndex);
		CheckCellDir(bt, bc, nDir, aiMatched);
		CheckCellDir(bt, bc, nDir + 3, aiMatched);
		if (aiMatched.Count >= 3)
		{
			MakeGroupResult(bc, nDir, aiMatched);
			return true;
		}
		return false;
	}
	/// <summary>
	/// Extends the line while neighbours have the same cell type; it stops at the edge, at a
	/// missing tile or cell, or at a clock bomb.
	/// </summary>
	void CheckCellDir(BoardTile bt, BoardCell bc, int nDir, List<int> aiMatched)
	{
		if (!bt || !bc)
			return;
		var nIdx = BoardCommon.GetInstance().GetNeighbourIndex(bt, (BoardNeighborNames)nDir);
		if (nIdx == -1)
			return;
		var btNew = BoardCommon.GetInstance().GetTile(nIdx);
		var bcNew = BoardCommon.GetInstance().GetCell(nIdx);
		if (!btNew || !bcNew || bcNew.m_bombType == CellBombType.CLOCK_BOMB)
			return;

		while (bc.m_cellType == bcNew.m_cellType)
		{
			if (!aiMatched.Contains(nIdx))
			{
				aiMatched.Add(nIdx);
			} 
			nIdx = BoardCommon.GetInstance().GetNeighbourIndex(btNew, (BoardNeighborNames)nDir);
			if (nIdx == -1)
				break;
			btNew = BoardCommon.GetInstance().GetTile(nIdx);
			bcNew = BoardCommon.GetInstance().GetCell(nIdx);
			if (!btNew || !bcNew || bcNew.m_bombType == CellBombType.CLOCK_BOMB)
				break;
		}
	}
	/// <summary>
	/// The new bomb goes on the moved cell when it is part of this line; otherwise it goes on the
	/// middle entry, index Count / 2, so 5 entries give index 2.
	/// </summary>
	void MakeLineArrToBomb(List<int> aiMatched, CellBombType command)
    {
		bool bPreMovingFound = false;
		BoardCell bcPreMoving = null;
		for (int i = 0; i < mListCellMove.Count; ++i)
		{
			bcPreMoving = mListCellMove[i];
			if (aiMatched.Contains(bcPreMoving.GetBoardIndex()))
			{
				bPreMovingFound = true;
				break;
			}
		}
		if (!bPreMovingFound)
        {
			var nNewPos = aiMatched.Count / 2;
			bcPreMoving = BoardCommon.GetInstance().GetCell(aiMatched[nNewPos]);
		}
		bcPreMoving.SetNextType(command);
    }
	/// <summary>
	/// Five or more in a line make a dot bomb in Ver3 or a circle bomb otherwise; exactly four make
	/// a line bomb; three make none. Every member is then marked on this axis and queued to die.
	/// </summary>
	void MakeGroupResult(BoardCell bc, int nDir, List<int> aiMatched)
    {
		if (aiMatched.Count > 4)
        {
			if (ConstantObj.GetInstance().m_bVer3)
				MakeLineArrToBomb(aiMatched, CellBombType.DOT_BOMB);
			else
				MakeLineArrToBomb(aiMatched, CellBombType.CIRCLE_BOMB);
		}
		else if(aiMatched.Count > 3)
        {
			MakeLineArrToBomb(aiMatched, CellBombType.LINE_BOMB);
		}
		for (int i = 0; i < aiMatched.Count; ++i)
		{
			int nIndex = aiMatched[i];
			SetMatched(nIndex, nDir);
			if (!mListMatched.Contains(nIndex))
			{
				mListMatched.Add(nIndex);
			}
		}
	}
	void SetMatched(int nIndex, int nDir)
	{
		if (!mListMatchChecked.Contains(nIndex))
			mListMatchChecked.Add(nIndex);
		var bc = BoardCommon.GetInstance().GetCell(nIndex);
		bc.SetMatchInfo(nDir);
	}
	/// <summary>
	/// Maps the drag vector to a neighbour by its angle from straight up, signed by x: v = (1, 1)
	/// gives 45 degrees, so TOP_RIGHT. A vector no longer than 0.03 has no counterpart, so the cell
	/// is recalled.
	/// </summary>
	public void SwitchCell(BoardCell bc, Vector3 v)
	{
		if (bc == null || bc.IsMoving())
        {
			return;
		}

		int nIndex = bc.GetBoardIndex();
		var bt = BoardCommon.GetInstance().GetTile(nIndex);

		BoardCell bcCounter = null;
		if (Vector3.Magnitude(v) > 0.03f)
		{
			var vSource = new Vector3(0f, 1f, 0f);
			var vDest = v.normalized;
			double vdot1 = Vector3.Dot(vSource, vDest);
			float vang1 = (float)Math.Acos(vdot1);
			if (vDest.x < 0f)
				vang1 *= -1;
			float vang1d = vang1 * Mathf.Rad2Deg;
			var dir = BoardNeighborNames.BNN_NONE;
			if (-30f <= vang1d && vang1d <= 30f)
            {
				dir = BoardNeighborNames.BNN_TOP;
            }
            else if (30f < vang1d && vang1d <= 90f)
            {
				dir = BoardNeighborNames.BNN_TOP_RIGHT;
			}
            else if (-90f <= vang1d && vang1d < -30f)
            {
				dir = BoardNeighborNames.BNN_TOP_LEFT;
			}
            else if (90f < vang1d && vang1d <= 150f)
            {
				dir = BoardNeighborNames.BNN_BOTTOM_RIGHT;
			}
            else if (-150f <= vang1d && vang1d < -90f)
            {
				dir = BoardNeighborNames.BNN_BOTTOM_LEFT;
			}
            else
            {
				dir = BoardNeighborNames.BNN_BOTTOM;
			}
			var nIdxC = BoardCommon.GetInstance().GetNeighbourIndex(bt, dir);
			if (nIdxC == -1)
				bcCounter = null;
			else
				bcCounter = BoardCommon.GetInstance().GetCell(nIdxC);
		}
		else
        {
			bcCounter = null;
        }
		// A moving counterpart or one on a tile that cannot be dragged stops the swap before it
		// starts.
		if (bcCounter)
        {
			if (bcCounter.IsMoving())
				return;
			var bt2 = BoardCommon.GetInstance().GetTile(bcCounter);
			if (!bt2.IsDraggable())
				return;
		}
		StartCoroutine(SwitchCell(bc, bcCounter));
	}
	/// <summary>
	/// Snaps the cell back to its tile and gives input back.
	/// </summary>
	void RecallCellToTile(BoardCell bc, BoardTile bt)
	{
		bc.SetPosition(bt.transform.localPosition);
		if (SoundManager.GetInstance())
        {
			SoundManager.GetInstance().PlaySound(true, Sounds.Sounds_Cell_moving, false, 1f, 1f, true);
		}
		PlayerInput.GetInstance().EnableInput(true);
	}
	/// <summary>
	/// Counts up to two cells in a row in nDir with the given type, returning 0, 1 or 2.
	/// </summary>
	int SameColorCount(CellType cellType, BoardTile bt, int nDir)
	{
		int nCount = 0;
		var nIdx = BoardCommon.GetInstance().GetNeighbourIndex(bt, (BoardNeighborNames)nDir);
		if (nIdx != -1)
		{
			var bcNew = BoardCommon.GetInstance().GetCell(nIdx);
			if (bcNew && cellType == bcNew.m_cellType)
			{
				nCount++;
				var btNew = BoardCommon.GetInstance().GetTile(nIdx);
				nIdx = BoardCommon.GetInstance().GetNeighbourIndex(btNew, (BoardNeighborNames)nDir);
				if (nIdx != -1)
				{
					bcNew = BoardCommon.GetInstance().GetCell(nIdx);
					if (bcNew && cellType == bcNew.m_cellType)
					{
						return (++nCount);
					}
				}
			}
		}
		return nCount;
	}
	/// <summary>
	/// Tells whether swapping two cells makes a match. Types before DotBomb cannot swap into one,
	/// and any dot or clear bomb always can. Otherwise the types are exchanged, each colour cell is
	/// tested on three axes, and the types are restored before returning.
	/// </summary>
	bool HasMatch(BoardCell bc1, BoardCell bc2)
	{
		if (bc1.m_cellType < CellType.DotBomb || bc2.m_cellType < CellType.DotBomb)
		{
			return false;
		}
		else if (bc1.m_cellType == CellType.DotBomb || bc1.m_cellType == CellType.ClearBomb ||
			     bc2.m_cellType == CellType.DotBomb || bc2.m_cellType == CellType.ClearBomb)
		{
			return true;
		}

		List<BoardCell> twoCellsMatching = new List<BoardCell>();
		twoCellsMatching.Add(bc1);
		twoCellsMatching.Add(bc2);

		List<CellType> backupCellType = new List<CellType>();
		backupCellType.Add(bc1.m_cellType);
		backupCellType.Add(bc2.m_cellType);
		bc1.m_cellType = backupCellType[1];
		bc2.m_cellType = backupCellType[0];

		for (int i = 0; i < 2; i++)
		{
			BoardCell bc = twoCellsMatching[i];
			if (bc.m_cellType < CellType.Color1)
				continue;
			var bt = BoardCommon.GetInstance().GetTile(bc);
			for (int n = 0; n < 3; n++)
			{
				int count = 1;
				// Two same cells on one side already reach 3; otherwise the other side is added,
				// so one on each side also reaches 3.
				count += SameColorCount(bc.m_cellType, bt, n);
				if (count >= 3)
				{
					bc1.m_cellType = backupCellType[0];
					bc2.m_cellType = backupCellType[1];
					return true;
				}
				count += SameColorCount(bc.m_cellType, bt, n + 3);
				if (count >= 3)
				{
					bc1.m_cellType = backupCellType[0];
					bc2.m_cellType = backupCellType[1];
					return true;
				}
			}
		}
		bc1.m_cellType = backupCellType[0];
		bc2.m_cellType = backupCellType[1];
		return false;
	}

	/// <summary>
	/// Animates the swap and waits for it; the two cells change places in board storage only when
	/// the swap is kept. A swap with no match animates back and input returns in WAIT.
	/// </summary>
	IEnumerator SwitchCell(BoardCell bc, BoardCell bcCounter)
	{
		if (bc != null)
		{
			bBusy = true;
			PlayerInput.GetInstance().EnableInput(false);

			int nIndex = bc.GetBoardIndex();
			int nRow = bc.GetBoardRow();
			int nColumn = bc.GetBoardColumn();
			var bt = BoardCommon.GetInstance().GetTile(nIndex);
			if (bcCounter == null)
			{
				RecallCellToTile(bc, bt);
			}
			else
			{
				int nIndexCounter = bcCounter.GetBoardIndex();
				int nRowCounter = bcCounter.GetBoardRow();
				int nColumnCounter = bcCounter.GetBoardColumn();
				var btCounter = BoardCommon.GetInstance().GetTile(nIndexCounter);
				// A counterpart that is not a neighbour is refused.
				if (!BoardCommon.GetInstance().IsNeighbour(bt, nIndexCounter))
				{
					RecallCellToTile(bc, bt);
				}
				else
				{
					bc.TransitionSwap(btCounter.transform.localPosition);
					bcCounter.TransitionSwap(bt.transform.localPosition);

					ComputeTime();

					if (SoundManager.GetInstance())
                    {
						SoundManager.GetInstance().PlaySound(true, Sounds.Sounds_Cell_moving, false, 1f, 1f, true);
					}

					while (IsPaused() || bc.IsMoving() || bcCounter.IsMoving())
					{
						yield return new WaitForFixedUpdate();
					}

					// In Ver3, swapping two bombs sets off a combination even without a colour
					// match. Two line bombs, or two different bombs without a clear bomb, do
					// nothing: the swap stays done with no move counted, and the player moves again.
					if (ConstantObj.GetInstance().m_bVer3 && bc.m_bombType != CellBombType.NONE && bcCounter.m_bombType != CellBombType.NONE)
					{
						if (bc.m_bombType == CellBombType.CLEAR_BOMB || bcCounter.m_bombType == CellBombType.CLEAR_BOMB)
						{
							mListCellMove.Clear();
							mListCellMove.Add(bc);
							mListCellMove.Add(bcCounter);
							bc.SetBoardIndex(nIndexCounter, nRowCounter, nColumnCounter);
							BoardCommon.GetInstance().SetCell(btCounter.GetBoardIndex(), bc);
							bcCounter.SetBoardIndex(nIndex, nRow, nColumn);
							BoardCommon.GetInstance().SetCell(bt.GetBoardIndex(), bcCounter);
							mBoardPlayStep = BoardPlayStep.MATCH_SWITCH;
							bMatchRequested = true;
						}
						else if (bcCounter.m_bombType == bc.m_bombType)
						{
							switch (bcCounter.m_bombType)
							{
							case CellBombType.LINE_BOMB:
							case CellBombType.LINE_V:
							case CellBombType.LINE_S:
							case CellBombType.LINE_B:
							case CellBombType.LINE_VS:
							case CellBombType.LINE_VB:
							case CellBombType.LINE_SB:
							case CellBombType.LINE_VSB:
								break;
							// Two circle bombs: the counter bomb and every cell in the radius-2
							// area become moved cells, which Coroutine_NormalMatch kills in one
							// wave, with a 1200 bonus.
							case CellBombType.CIRCLE_BOMB:
								mListCellExplode.Clear();
								MakeCellListInCircleExplosion2(bcCounter.GetBoardIndex());
								mListCellMove.Clear();
								mListCellMove.Add(bcCounter);
								for (int i = 0; i < mListCellExplode.Count; ++i)
								{
									mListCellMove.Add(BoardCommon.GetInstance().GetCell(mListCellExplode[i]));
								}
								mListCellExplode.Clear();
								AddScoreAndShow(bcCounter, 1200);
								mBoardPlayStep = BoardPlayStep.MATCH_SWITCH;
								bMatchRequested = true;
								break;
							// Two dot bombs: the counter cell is put back on its own tile and
							// turned into a clear bomb, which clears the board as a single moved
							// cell, with a 3000 bonus.
							case CellBombType.DOT_BOMB:
								bcCounter.SetPosition(btCounter.transform.localPosition);
								BoardCell bcNew = BoardCommon.GetInstance().ChangeCell(bcCounter, CellType.ClearBomb);
								mListCellMove.Clear();
								mListCellMove.Add(bcNew);
								AddScoreAndShow(bcNew, 3000);
								mBoardPlayStep = BoardPlayStep.MATCH_SWITCH;
								bMatchRequested = true;
								break;
							}
						}
						// A bomb pair that set off nothing keeps the swap and returns to WAIT.
						if (!bMatchRequested)
						{
							bc.SetBoardIndex(nIndexCounter, nRowCounter, nColumnCounter);
							BoardCommon.GetInstance().SetCell(btCounter.GetBoardIndex(), bc);
							bcCounter.SetBoardIndex(nIndex, nRow, nColumn);
							BoardCommon.GetInstance().SetCell(bt.GetBoardIndex(), bcCounter);
							mBoardPlayStep = BoardPlayStep.WAIT;
							PlayerInput.GetInstance().EnableInput(true);
						}
					}
					else if (HasMatch(bc, bcCounter))
					{
						// The swapped cells go first into mListCellMove, so a bomb from this swap
						// is placed on one of them.
						mListCellMove.Clear();
						mListCellMove.Add(bc);
						mListCellMove.Add(bcCounter);
						bc.SetBoardIndex(nIndexCounter, nRowCounter, nColumnCounter);
						BoardCommon.GetInstance().SetCell(btCounter.GetBoardIndex(), bc);
						bcCounter.SetBoardIndex(nIndex, nRow, nColumn);
						BoardCommon.GetInstance().SetCell(bt.GetBoardIndex(), bcCounter);

						mBoardPlayStep = BoardPlayStep.MATCH_SWITCH;
						bMatchRequested = true;
					}
					else
					{
						// No match: both cells animate back and the board is unchanged.
						bc.TransitionSwap(bt.transform.localPosition);
						bcCounter.TransitionSwap(btCounter.transform.localPosition);

						if (SoundManager.GetInstance())
                        {
							SoundManager.GetInstance().PlaySound(true, Sounds.Sounds_Cell_moving, false, 1f, 1f, true);
						}

						ComputeTime();

						while (IsPaused() || bc.IsMoving() || bcCounter.IsMoving())
						{
							yield return new WaitForFixedUpdate();
						}
						mBoardPlayStep = BoardPlayStep.WAIT;
						PlayerInput.GetInstance().EnableInput(true);
					}
				}
			}
			bBusy = false;
		}
		while (IsPaused())
		{
			yield return new WaitForFixedUpdate();
		}
		yield return null;
	}

	/// <summary>
	/// Only clock bombs react to a tap. It waits until the board is idle, checking each second,
	/// then checks the cell again since it may have died meanwhile. The bomb crashes, dies 0.3 s
	/// later, and MATCH_BOMB_DROP makes the next FindMatch refill first.
	/// </summary>
	IEnumerator BombClicked(BoardCell bc)
	{
		if (bc.m_bombType == CellBombType.CLOCK_BOMB)
		{
			while (!IsIdle())
			{
				yield return new WaitForSeconds(1f);
			}
			if (bc != null && !bc.IsDead())
			{
				bBusy = true;
				PlayerInput.GetInstance().EnableInput(false);
				int nIndex = bc.GetBoardIndex();
				CrashCell(nIndex, bc);
				yield return new WaitForSeconds(0.3f);
				while (IsPaused())
				{
					yield return new WaitForFixedUpdate();
				}
				DieCell(bc);
				mBoardPlayStep = BoardPlayStep.MATCH_BOMB_DROP;
				bMatchRequested = true;

                PlayComboSound();
				IncreaseCombo();
				GameObject aniObj = NGUITools.AddChild(GamePanel.GetInstance().AniRootObject, ConstantObj.GetInstance().m_pfComboAni);
				aniObj.transform.GetChild(0).GetComponent<UILabel>().text = mCombo.ToString();
				bBusy = false;
			}
		}
		yield return null;
	}
	public void CellClicked(BoardCell bc)
	{
		StartCoroutine(BombClicked(bc));
	}
	/// <summary>
	/// Hides the hint without forgetting it, so it can show again, and restarts the idle timer.
	/// </summary>
	public void StartDrag()
	{
		ClearHint(false);
		m_fTimeForIdling = m_fCurTime;
	}

    void CheckHintDragCell(BoardTile curTile, BoardCell curCell, List<int> alHintCell, int nDir)
    {
		// Wraps the direction into 0 to BNN_MAX - 1, so nDir - 2 with nDir 0 becomes BNN_MAX - 2.
		while(nDir < 0)
        {
			nDir += (int)BoardNeighborNames.BNN_MAX;
        }
		if (nDir >= (int)BoardNeighborNames.BNN_MAX)
		{
			nDir %= (int)BoardNeighborNames.BNN_MAX;
		}
		// Adds the neighbour when it has the same type and its tile can be dragged.
		int nIndex = BoardCommon.GetInstance().GetNeighbourIndex(curTile, (BoardNeighborNames)nDir);
		if (nIndex != -1)
		{
			BoardCell bc = BoardCommon.GetInstance().GetCell(nIndex);
			if (bc && curCell.m_cellType == bc.m_cellType)
			{
				BoardTile bt = BoardCommon.GetInstance().GetTile(nIndex);
				if (bt.IsDraggable())
				{
					alHintCell.Add(nIndex);
				}
			}
		}
	}
    /// <summary>
    /// Looks for a pair with a third place: two same cells in a row with a draggable gap beyond, or
    /// two same cells with a draggable gap between them. It then needs a same-colour cell next to
    /// the gap that can be dragged in. The first such group becomes the hint; with none, the board
    /// is shuffled.
    /// </summary>
    void MakeHint()
    {
		ClearHint(true);

		for (int i = 0; i < BoardCommon.GetInstance().m_nSizeCol; ++i)
        {
			for (int j = BoardCommon.GetInstance().m_nSizeRow - 1; j >= 0; --j)
            {
				int nIndex = BoardCommon.GetInstance().GetIndex(i, j);
				BoardTile bt = BoardCommon.GetInstance().GetTile(nIndex);
				BoardCell bc = BoardCommon.GetInstance().GetCell(nIndex);
				if (!bt || !bt.IsBreakable() || !bc || bc.m_bombType == CellBombType.CLOCK_BOMB || bc.m_cellType < CellType.Color1)
                {
					continue;
                }
				// All six directions are checked, so a pair is tried with the gap on either side.
				for (int nDir = 0; nDir < (int)BoardNeighborNames.BNN_MAX; nDir++)
                {
					int nIdx = BoardCommon.GetInstance().GetNeighbourIndex(bt, (BoardNeighborNames)nDir);
					if (nIdx == -1)
                    {
						continue;
                    }
					BoardTile btCheck = BoardCommon.GetInstance().GetTile(nIdx);
					BoardCell bcCheck = BoardCommon.GetInstance().GetCell(nIdx);
					if (!btCheck || !btCheck.IsBreakable() || !bcCheck)
					{
						continue;
					}
					int nIdxTarget = BoardCommon.GetInstance().GetNeighbourIndex(btCheck, (BoardNeighborNames)nDir);
					if (nIdxTarget == -1)
                    {
						continue;
                    }
					BoardTile btTarget = BoardCommon.GetInstance().GetTile(nIdxTarget);
					BoardCell bcTarget = BoardCommon.GetInstance().GetCell(nIdxTarget);
					if (!btTarget || !btTarget.IsBreakable() || !bcTarget)
                    {
						continue;
                    }

					// Same cell, then a gap: neighbours of the gap are tried in every direction
					// except back toward the pair.
					if (bc.m_cellType == bcCheck.m_cellType)
                    {
						if (btTarget.IsDraggable())
						{
							var alHintCell = new List<int>();
							alHintCell.Add(nIndex);
							alHintCell.Add(nIdx);
							CheckHintDragCell(btTarget, bc, alHintCell, nDir + 2);
							CheckHintDragCell(btTarget, bc, alHintCell, nDir + 1);
							CheckHintDragCell(btTarget, bc, alHintCell, nDir);
							CheckHintDragCell(btTarget, bc, alHintCell, nDir - 1);
							CheckHintDragCell(btTarget, bc, alHintCell, nDir - 2);
							if (alHintCell.Count >= 3)
                            {
								for (int k = 0; k < alHintCell.Count; ++k)
                                {
									int nCAdd = alHintCell[k];
									mListFirstSelected.Add(BoardCommon.GetInstance().GetCell(nCAdd));
                                }
								return;
                            }
                        }
                    }
                    else if (bc.m_cellType == bcTarget.m_cellType)
                    { 
						// Cell, gap, same cell: neighbours of the gap are tried except along the
						// pair's axis.
						if (btCheck.IsDraggable())
						{
							var alHintCell = new List<int>();
							alHintCell.Add(nIndex);
							alHintCell.Add(nIdxTarget);
							CheckHintDragCell(btCheck, bc, alHintCell, nDir + 2);
							CheckHintDragCell(btCheck, bc, alHintCell, nDir + 1);
							CheckHintDragCell(btCheck, bc, alHintCell, nDir - 1);
							CheckHintDragCell(btCheck, bc, alHintCell, nDir - 2);
							if (alHintCell.Count >= 3)
                            {
								for (int k = 0; k < alHintCell.Count; ++k)
								{
									int nCAdd = alHintCell[k];
									mListFirstSelected.Add(BoardCommon.GetInstance().GetCell(nCAdd));
								}
                                return;
                            }
                        }
                    }
                }
            }
        }
		ShuffleCells(true);
	}
	/// <summary>
	/// Applies the hint once until ClearHint runs.
	/// </summary>
	void ShowHint()
    {
		if (bHintHasShown)
			return;
		bHintHasShown = true;
		for (int i = 0; i < mListFirstSelected.Count; ++i)
		{
			BoardCell bc = mListFirstSelected[i];
			if (bc)
			bc.SetHint(true);
		}
	}
    /// <summary>
    /// Turns off the hint glow; with bClearList false the cells are kept for ShowHint.
    /// </summary>
    void ClearHint(bool bClearList = true)
    {
		for (int i = 0; i < mListFirstSelected.Count; ++i)
        {
			BoardCell bc = mListFirstSelected[i];
			if (bc)
				bc.SetHint(false);
        }
		if (bClearList)
			mListFirstSelected.Clear();
		bHintHasShown = false;
	}
	/// <summary>
	/// A player shuffle (false) needs and consumes a shuffle item; the automatic one from MakeHint
	/// (true) shows the no-matches message.
	/// </summary>
	public void ShuffleCells(bool bShowNoMatches = true)
    {
		if(bShowNoMatches == false)
        {
			if (GameController.GetInstance().m_StartingItems[(int)ConstantObj.Items.ShuffleItem] <= 0)
            {
				return;
            }
			GameController.GetInstance().ConsumeItem((int)ConstantObj.Items.ShuffleItem, true);
        }
		StartCoroutine(ShuffleCells_Coroutine(bShowNoMatches));
	}
	IEnumerator ShuffleCells_Coroutine(bool bShowNoMatches = true)
	{
		bComputingAndShuffling = true;
		while (IsIdle())
		{
			yield return new WaitForSeconds(0.1f);
		}
		// The shuffle holds its own pause, so its time is taken out of every clock when it ends.
		SetPause(true, PauseCaller.Shuffle);
		PlayerInput.GetInstance().EnableInput(false);
		ClearHint();
		yield return new WaitForEndOfFrame();
		GamePanel.GetInstance().ShowShuffleLabel(true, bShowNoMatches);
		SoundManager.GetInstance().PlaySound(true, Sounds.Sounds_Shuffle, false, 1f, 1f, true);
		yield return new WaitForSeconds(0.3f);
		yield return StartCoroutine(BoardCommon.GetInstance().ShuffleCore());
		SetPause(false, PauseCaller.Shuffle);
		PlayerInput.GetInstance().EnableInput(true);
		// MATCH_NORMAL makes UpdateIdle run FindMatch on the shuffled board.
		mBoardPlayStep = BoardPlayStep.MATCH_NORMAL;
		bComputingAndShuffling = false;
		yield return null;
	}
	/// <summary>
	/// Picks a random cell without a bomb inside a region chosen by eDir and turns it into that
	/// bomb unless bMake is false. Returns the cell, or null when the region has none.
	/// </summary>
	public BoardCell MakeRandomBomb(BombDirections eDir, bool bMake = true)
	{
		BoardCell boardCell = null;
		switch (eDir)
		{
		case BombDirections.BackSlash:
			bool bFoundBCK = false;
			for (int i = 0; !bFoundBCK && i < BoardCommon.GetInstance().m_nSizeCol; ++i)
			{
				List<int> alMakeBombList = new List<int>();
				for (int j = BoardCommon.GetInstance().m_nSizeRow - 1; j >= 0; --j)
				{
					// Backslash scans columns from the first; a row counts when j + i / 2 lies in
					// 2 to m_nSizeRow - 1. In column 4 that is every row up to m_nSizeRow - 3. The
					// first column holding a bomb-free candidate wins.
					int nAdaptCode = j + i / 2;
					if (nAdaptCode < 2 || nAdaptCode >= BoardCommon.GetInstance().m_nSizeRow)
                    {
						continue;
                    }
					alMakeBombList.Add(BoardCommon.GetInstance().GetIndex(i, j));
				}
				while (alMakeBombList.Count > 0)
				{
					int nPick = UnityEngine.Random.Range(0, alMakeBombList.Count);
					boardCell = BoardCommon.GetInstance().GetCell(alMakeBombList[nPick]);
					if (boardCell.m_bombType == CellBombType.NONE)
					{
						bFoundBCK = true;
						break;
					}
					else
                    {
						alMakeBombList.RemoveAt(nPick);
					}
				}
			}
			if (bFoundBCK)
			{
				if (bMake)
					boardCell.ChangeToLineBomb(BoardNeighborNames.BNN_BOTTOM_RIGHT);
				return boardCell;
			}
			break;
		case BombDirections.Slash:
			bool bFoundSlash = false;
			for (int i = BoardCommon.GetInstance().m_nSizeCol - 1; !bFoundSlash && i >= 0; --i)
			{
				List<int> alMakeBombList = new List<int>();
				for (int j = BoardCommon.GetInstance().m_nSizeRow - 1; j >= 0; --j)
				{
					// Slash scans columns from the last; a row counts when j - (i + 1) / 2 lies in
					// -1 to 3, so column 3 takes rows 1 to 5.
					int nAdaptCode = j - (i + 1) / 2;
					if (nAdaptCode > 3 || nAdaptCode < -1)
                    {
						continue;
                    }
					alMakeBombList.Add(BoardCommon.GetInstance().GetIndex(i, j));
				}
				while (alMakeBombList.Count > 0)
				{
					int nPick = UnityEngine.Random.Range(0, alMakeBombList.Count);
					boardCell = BoardCommon.GetInstance().GetCell(alMakeBombList[nPick]);
					if (boardCell.m_bombType == CellBombType.NONE)
					{
						bFoundSlash = true;
						break;
					}
					else
					{
						alMakeBombList.RemoveAt(nPick);
					}
				}
			}
			if (bFoundSlash)
			{
				if (bMake)
					boardCell.ChangeToLineBomb(BoardNeighborNames.BNN_TOP_RIGHT);
				return boardCell;
			}
			break;
		// Vertical draws from every cell on the board.
		case BombDirections.Vertical:
			bool bFoundVertical = false;
			List<int> alMakeBombList2 = new List<int>();
			for (int j = 0; j < BoardCommon.GetInstance().GetBoardSize(); ++j)
			{
				alMakeBombList2.Add(j);
			}
			while (alMakeBombList2.Count > 0)
			{
				int nPick = UnityEngine.Random.Range(0, alMakeBombList2.Count);
				boardCell = BoardCommon.GetInstance().GetCell(alMakeBombList2[nPick]);
				if (boardCell.m_bombType == CellBombType.NONE)
				{
					bFoundVertical = true;
					break;
				}
				else
				{
					alMakeBombList2.RemoveAt(nPick);
				}
			}
			if (bFoundVertical)
			{
				if (bMake)
					boardCell.ChangeToLineBomb(BoardNeighborNames.BNN_TOP);
				return boardCell;
			}
			break;
		case BombDirections.Circle:
			bool bFoundCircle = false;
			List<int> alMakeBombList3 = new List<int>();
			// Circle first draws from cells at least two from every edge, then from the ring one
			// step in from the edges.
			for (int i = 2; !bFoundCircle && i < BoardCommon.GetInstance().m_nSizeCol - 2; ++i)
			{
				for (int j = 2; j < BoardCommon.GetInstance().m_nSizeRow - 2; ++j)
				{
					alMakeBombList3.Add(BoardCommon.GetInstance().GetIndex(i, j));
				}
			}
			while (alMakeBombList3.Count > 0)
			{
				int nPick = UnityEngine.Random.Range(0, alMakeBombList3.Count);
				boardCell = BoardCommon.GetInstance().GetCell(alMakeBombList3[nPick]);
				if (boardCell.m_bombType == CellBombType.NONE)
				{
					bFoundCircle = true;
					break;
				}
				else
				{
					alMakeBombList3.RemoveAt(nPick);
				}
			}
			if (!bFoundCircle)
			{
				for (int i = 1; !bFoundCircle && i < BoardCommon.GetInstance().m_nSizeCol - 1; ++i)
				{
					for (int j = 1; j < BoardCommon.GetInstance().m_nSizeRow - 1; ++j)
					{
						if (i > 1 && i < BoardCommon.GetInstance().m_nSizeCol - 2 && j > 1 && j < BoardCommon.GetInstance().m_nSizeRow - 2)
                        {
							continue;
                        }
						alMakeBombList3.Add(BoardCommon.GetInstance().GetIndex(i, j));
					}
				}
				while (alMakeBombList3.Count > 0)
				{
					int nPick = UnityEngine.Random.Range(0, alMakeBombList3.Count);
					boardCell = BoardCommon.GetInstance().GetCell(alMakeBombList3[nPick]);
					if (boardCell.m_bombType == CellBombType.NONE)
					{
						bFoundCircle = true;
						break;
					}
					else
					{
						alMakeBombList3.RemoveAt(nPick);
					}
				}
			}
			if (bFoundCircle)
			{
				if (bMake)
					boardCell.ChangeToCircleBomb();
				return boardCell;
			}
			break;
		}
		return null;
	}
	/// <summary>
	/// Consumes a line item and places a line bomb: values 0 and 1 pick backslash and slash, 2 and
	/// 3 pick vertical, so vertical comes up half the time. The bomb is set off by the next
	/// FindMatch through mbcNewBomb.
	/// </summary>
	public void RandomLineBomb()
	{
        if (GameController.GetInstance().m_StartingItems[(int)ConstantObj.Items.LineItem] <= 0)
        {
			return;
        }
		GameController.GetInstance().ConsumeItem((int)ConstantObj.Items.LineItem, true);

		BoardCell boardCell = null;
		int selParam = UnityEngine.Random.Range(0, 4);
		switch (selParam)
		{
		case 0:
			boardCell = MakeRandomBomb(BombDirections.BackSlash);
			break;
		case 1:
			boardCell = MakeRandomBomb(BombDirections.Slash);
			break;
		default:
			boardCell = MakeRandomBomb(BombDirections.Vertical);
			break;
		}
		if (boardCell)
        {
			mbcNewBomb = boardCell;
			mBoardPlayStep = BoardPlayStep.MATCH_NORMAL;
		}
	}
}
