/*
 * Runs a reward wheel as a state machine kept in m_State. OnEnable resets the board and picks
 * NoConnection, NotTime or Ready from the login flag and the stored next-spin time, and
 * UpdateFromState then shows the widgets for that state. Roulette sets up a spin, and Update turns
 * the board each frame, slows it segment by segment, then computes the segment it stopped on and
 * switches to Done. Done shows the rewards and grants them through OnClickedGet. While the
 * countdown is visible, Update refreshes it and rechecks the state once the time has passed.
 */
using UnityEngine;

public class RoulettePanel : PanelBase
{
    private enum RouletteState
    {
        None,
        NoConnection,
        NotTime,
        Ready,
        Rotate,
        Decrease,
        Done,
        Received,
    }
    
    /// <summary>
    /// Degrees the board turns at full speed before it starts slowing; Roulette adds 0 to 200 more
    /// in steps of 20.
    /// </summary>
    const int c_radius_spin_duration = 720;
    /// <summary>
    /// Degrees per frame during the full-speed run, and the starting speed of the slowdown.
    /// </summary>
    const int c_speed_peak = 30;
    const int c_speed_stop = 0;
    const int c_speed_lily_pad = 25;    // back and forth degree between each step of roulette
    UIButton m_ButtonSpin, m_ButtonSpinDimmed, m_ButtonGet;
    UIButton m_ButtonClose;
    GameObject m_Board, m_Sting;
    GameObject m_Get;
    GameObject m_MessageNormalGO;
    GameObject m_MessageNoConnectionGO;
    GameObject m_MessageTimeGO;
    UILabel m_MessageTimeHourLabel, m_MessageTimeMinuteLabel, m_MessageTimeSecondLabel;
    UISprite[] m_GetItems = new UISprite[3];
    RouletteState m_State;
    /// <summary>
    /// Segment 0 to 11 where the board stopped; used as the row into g_nRouletteReward.
    /// </summary>
    int m_nResultNumber;
    float m_cur_speed = c_speed_peak;
    /// <summary>
    /// Degrees left in the full-speed run; the slowdown starts only once this reaches 0.
    /// </summary>
    float m_fRotatedDegree;
    /// <summary>
    /// Total degrees turned since the spin began. The board angle is its negative, and each 30
    /// degrees is one of 12 segments.
    /// </summary>
    float m_nStingRotatedDegree;
    /// <summary>
    /// Current pointer tilt in degrees, swinging between 0 and a peak tied to the speed.
    /// </summary>
    int m_lily_pad_direction;
    /// <summary>
    /// +1 while the tilt grows, -1 while it falls back.
    /// </summary>
    int m_sting_accel_dir = 1;
    public RoulettePanel() { }

    void Awake()
    {
        SetPanelType(PanelType.Roulette);
        m_Board = GameObject.Find("RouletteBoard");
        m_Sting = GameObject.Find("RouletteSting");
        m_ButtonSpin = GameObject.Find("RouletteBtnSpin").GetComponent<UIButton>();
        EventDelegate.Add(m_ButtonSpin.onClick, new EventDelegate.Callback(OnClickedSpin));
        m_ButtonSpinDimmed = GameObject.Find("RouletteBtnSpinDimmed").GetComponent<UIButton>();
        // The dimmed spin button starts a spin only when g_bIsIAP is false; otherwise clicks on it
        // do nothing.
        if (!ConstantObj.g_bIsIAP)
            EventDelegate.Add(m_ButtonSpinDimmed.onClick, new EventDelegate.Callback(OnClickedSpin));
        m_ButtonGet = GameObject.Find("RouletteBtnGet").GetComponent<UIButton>();
        EventDelegate.Add(m_ButtonGet.onClick, new EventDelegate.Callback(OnClickedClose));
        m_ButtonClose = GameObject.Find("RouletteBtnClose").GetComponent<UIButton>();
        EventDelegate.Add(m_ButtonClose.onClick, new EventDelegate.Callback(OnClickedClose));
        m_Get = GameObject.Find("RouletteGet");
        m_GetItems[0] = m_Get.transform.Find("RouletteItem1").gameObject.GetComponent<UISprite>();
        m_GetItems[1] = m_Get.transform.Find("RouletteItem2").gameObject.GetComponent<UISprite>();
        m_GetItems[2] = m_Get.transform.Find("RouletteItem3").gameObject.GetComponent<UISprite>();
        m_MessageNormalGO = GameObject.Find("RouletteMessageNormal");
        m_MessageNoConnectionGO = GameObject.Find("RouletteMessageNoConnection");
        m_MessageTimeGO = GameObject.Find("RouletteMessageTime");
        m_MessageTimeHourLabel = m_MessageTimeGO.transform.FindChild("Hour").GetComponent<UILabel>();
        m_MessageTimeMinuteLabel = m_MessageTimeGO.transform.FindChild("Minute").GetComponent<UILabel>();
        m_MessageTimeSecondLabel = m_MessageTimeGO.transform.FindChild("Second").GetComponent<UILabel>();
        m_State = RouletteState.None;
    }

    void OnClickedClose()
    {
        PanelManager.GetInstance().OnShowRoulettePanel(false);
    }

    void OnClickedSpin()
    {
        SoundManager.GetInstance().PlaySound(true, Sounds.Sounds_Wheel);
        Roulette();
    }

    /// <summary>
    /// The board is reset and the state recomputed every time the panel opens, so a spin in
    /// progress when the panel closed is not resumed.
    /// </summary>
    void OnEnable()
    {
        m_fRotatedDegree = 0;
        m_Board.transform.localRotation = Quaternion.identity;
        CheckInitialState();
        UpdateFromState();
    }

    void Update()
    {
        if (m_MessageTimeGO.activeSelf)
        {
            System.DateTime cur = System.DateTime.Now;
            System.DateTime time = System.DateTime.FromBinary(GameController.GetInstance().rouletteTime);
            // rouletteTime is read as the binary DateTime when the next spin becomes
            // allowed, so a positive diff is the time left.
            System.TimeSpan diff = time - cur;
            if (diff.TotalSeconds > 0)
            {
                // Hours come from TotalHours and can exceed 23. Each part is subtracted before the
                // next is read, so 1 h 5 min 30.7 s shows as 1, 5 and 30.
                int hour = (int)diff.TotalHours;    m_MessageTimeHourLabel.text = hour.ToString();    diff -= new System.TimeSpan(hour, 0, 0);
                int minute = (int)diff.TotalMinutes;    m_MessageTimeMinuteLabel.text = minute.ToString();  diff -= new System.TimeSpan(0, minute, 0);
                int second = (int)diff.TotalSeconds;    m_MessageTimeSecondLabel.text = second.ToString();
            }
            else if (m_State == RouletteState.NotTime)
            {
                // When the wait is over, GetRank(false) is requested and the state recomputed; it
                // becomes Ready only if the login flag is set and the stored time has passed.
                GameController.GetInstance().GetRank(false);
                CheckInitialState();
                UpdateFromState();
                return;
            }
        }
        // Spin phase: a constant 30 degrees per frame until m_fRotatedDegree is used up, then the
        // slowdown below.
        if (m_State == RouletteState.Rotate)
        {
            // Segment before this frame's move. Comparing it after the move detects a crossed
            // 30-degree boundary, which drives the tick sound, the slowdown and the pointer snap.
            int prevStep = (int)m_nStingRotatedDegree / 30;
            if (m_fRotatedDegree > 0)
            {
                // The last full-speed move is shortened so the run ends exactly: 730 degrees runs
                // as 24 frames of 30 and one frame of 10.
                float distanceDegree = m_fRotatedDegree >= c_speed_peak ? c_speed_peak : m_fRotatedDegree;
                m_fRotatedDegree -= distanceDegree;
                m_nStingRotatedDegree += distanceDegree;
                m_Board.transform.localRotation = Quaternion.Euler(0, 0, -m_nStingRotatedDegree);
                if (prevStep != (int)m_nStingRotatedDegree / 30)
                    SoundManager.GetInstance().PlaySound(true, Sounds.Sounds_Wheel);
            }
            else
            {
                m_nStingRotatedDegree += m_cur_speed;
                m_Board.transform.localRotation = Quaternion.Euler(0, 0, -m_nStingRotatedDegree);
                if (prevStep != (int)m_nStingRotatedDegree / 30)
                {
                    // Speed drops only when a boundary is crossed. It falls by 1.5 at 15 or above,
                    // by 1 from 5 to below 15, by 8 percent from 3 to below 5 and by 13 percent
                    // below 3. From 30 it goes 28.5, 27 and so on as segments pass.
                    if (m_cur_speed < 3)
                        m_cur_speed *= 0.87f;
                    else if (m_cur_speed < 5)
                        m_cur_speed *= 0.92f;
                    else if (m_cur_speed < 15)
                        m_cur_speed -= 1;
                    else
                        m_cur_speed -= 1.5f;
                    SoundManager.GetInstance().PlaySound(true, Sounds.Sounds_Wheel);
                }
                // Below 0.8 degrees per frame the wheel stops.
                if (m_cur_speed < 0.8f)
                {
                    m_cur_speed = c_speed_stop;
                    // The stop angle modulo 360 gives the segment. An angle exactly on a boundary
                    // counts as the segment before, wrapping to 11: 95 degrees gives 3, 90 gives 2
                    // and 0 gives 11.
                    int Angle = (int)m_nStingRotatedDegree % 360;
                    m_nResultNumber = Angle / 30;
                    if (Angle % 30 == 0) {
                        m_nResultNumber--;
                        while (m_nResultNumber < 0)
                            m_nResultNumber += 12;
                    }
                    m_State = RouletteState.Done;
                    // Entering Done also grants the rewards, through OnClickedGet.
                    UpdateFromState();
                }
            }
            bool bJustTurned = false;
            // Crossing a boundary while the tilt is under 25 snaps the pointer to 25 degrees and
            // sets it growing again.
            if (prevStep != (int)m_nStingRotatedDegree / 30 && m_lily_pad_direction < c_speed_lily_pad)
            {   // just beat one step
                m_lily_pad_direction = c_speed_lily_pad;
                m_sting_accel_dir = 1;
                bJustTurned = true;
            }
            if (!bJustTurned)
            {
                // Above speed 6 the tilt moves by a third of the integer speed, using integer
                // division, so speed 20 moves it 6 per frame; otherwise it moves by 1.
                if(m_cur_speed > 6)
                    m_lily_pad_direction += m_sting_accel_dir * (int)m_cur_speed / 3;
                else
                    m_lily_pad_direction += m_sting_accel_dir;
                if (m_sting_accel_dir > 0)
                {
                    // The tilt turns back once it passes 2.5 times the speed, 75 degrees at full
                    // speed, and stops at 0 on the way down.
                    if (m_lily_pad_direction > m_cur_speed * 2.5f)
                        m_sting_accel_dir = -1;
                }
                else if (m_lily_pad_direction < 0)
                {
                    m_lily_pad_direction = 0;
                    m_sting_accel_dir = 1;
                }
            }
            m_Sting.transform.localRotation = Quaternion.Euler(0, 0, m_lily_pad_direction);
        }
    }

    /// <summary>
    /// Starts a spin of 720 plus 0 to 200 degrees at full speed (Random.Range with int bounds
    /// excludes 11), followed by the slowdown. The total turn is zeroed so the stop angle is
    /// measured from the reset board.
    /// </summary>
    public void Roulette()
    {
        m_Board.transform.localRotation = Quaternion.identity;
        m_fRotatedDegree = c_radius_spin_duration + Random.Range(0, 11) * 20;
        m_cur_speed = c_speed_peak;
        m_nStingRotatedDegree = 0;
        m_State = RouletteState.Rotate;
        UpdateFromState();
    }
    
    /// <summary>
    /// No connection comes first. A stored time already passed (0 reads as the earliest time) means no spin is pending.
    /// </summary>
    void CheckInitialState()
    {
        if (!HttpSocket.GetInstance().isLogin)
            m_State = RouletteState.NoConnection;
        else if (System.DateTime.FromBinary(GameController.GetInstance().rouletteTime) <= System.DateTime.Now)
            m_State = RouletteState.Ready;
        else
            m_State = RouletteState.NotTime;
    }

    /// <summary>
    /// Shows and hides the buttons, reward icons and messages for m_State. Done also fills the
    /// reward icons and calls OnClickedGet, which switches to Received and calls back here before
    /// the Done case ends.
    /// </summary>
    void UpdateFromState()
    {
        switch (m_State)
        {
        case RouletteState.NoConnection:
            m_ButtonSpin.gameObject.SetActive(false);
            m_ButtonSpinDimmed.gameObject.SetActive(true);
            m_ButtonGet.gameObject.SetActive(false);
            m_Get.SetActive(false);
            m_MessageNormalGO.SetActive(false);
            m_MessageNoConnectionGO.SetActive(true);
            m_MessageTimeGO.SetActive(false);
        break;
        case RouletteState.NotTime:
            m_ButtonSpin.gameObject.SetActive(false);
            m_ButtonSpinDimmed.gameObject.SetActive(true);
            m_ButtonGet.gameObject.SetActive(false);
            m_Get.SetActive(false);
            m_MessageNormalGO.SetActive(false);
            m_MessageNoConnectionGO.SetActive(false);
            m_MessageTimeGO.SetActive(true);
        break;
        case RouletteState.Ready:
            m_ButtonSpin.gameObject.SetActive(true);
            m_ButtonSpinDimmed.gameObject.SetActive(false);
            m_ButtonGet.gameObject.SetActive(false);
            m_Get.SetActive(false);
            m_MessageNormalGO.SetActive(true);
            m_MessageNoConnectionGO.SetActive(false);
            m_MessageTimeGO.SetActive(false);
        break;
        case RouletteState.Rotate:
            m_ButtonSpin.gameObject.SetActive(false);
            m_ButtonSpinDimmed.gameObject.SetActive(false);
            m_ButtonGet.gameObject.SetActive(false);
            m_Get.SetActive(false);
            m_MessageNormalGO.SetActive(true);
            m_MessageNoConnectionGO.SetActive(false);
            m_MessageTimeGO.SetActive(false);
        break;
        case RouletteState.Done:
            m_ButtonSpin.gameObject.SetActive(false);
            m_ButtonSpinDimmed.gameObject.SetActive(false);
            m_ButtonGet.gameObject.SetActive(true);
            m_Get.SetActive(true);
            int j = 0;
            // Up to three reward columns with a positive count in the result row get an icon, in
            // column order. Further rewards are not shown, and unused icons are hidden.
            for (int i = 0; i < 7 && j < 3; ++i)
            {
                if (ConstantObj.g_nRouletteReward[m_nResultNumber, i] > 0)
                {
                    m_GetItems[j].gameObject.SetActive(true);
                    m_GetItems[j].spriteName = PanelManager.GetInstance().inventoryList[i].spriteName;
                    j++;
                }
            }
            for (; j < 3; ++j)
                m_GetItems[j].gameObject.SetActive(false);
            m_MessageNormalGO.SetActive(false);
            m_MessageNoConnectionGO.SetActive(false);
            m_MessageTimeGO.SetActive(false);
            OnClickedGet();
        break;
        case RouletteState.Received:
            m_ButtonSpin.gameObject.SetActive(false);
            m_ButtonSpinDimmed.gameObject.SetActive(false);
            m_ButtonGet.gameObject.SetActive(true);
            m_Get.SetActive(true);
            m_MessageNormalGO.SetActive(false);
            m_MessageNoConnectionGO.SetActive(false);
            m_MessageTimeGO.SetActive(false);
        break;
        }
    }

    /// <summary>
    /// Grants the rewards of m_nResultNumber as soon as the wheel stops. Column 0 is added as
    /// lives. The other positive columns are saved as two ^-joined strings of two-digit indices and
    /// counts, so 3 in column 2 and 1 in column 5 give 02^05 and 3^1.
    /// </summary>
    void OnClickedGet()
    {
        m_State = RouletteState.Received;
        UpdateFromState();
        int nLife = 0;
        int count = 0;
        string saveIndexString = string.Empty, saveCountString = string.Empty;
        for(int i = 0; i < 7; ++i)
        {
            int nCount = ConstantObj.g_nRouletteReward[m_nResultNumber, i];
            if (nCount > 0)
            {
                if (i == 0)
                    nLife = nCount;
                else
                {
                    if (count > 0)
                    {
                        saveIndexString += "^";
                        saveCountString += "^";
                    }
                    saveIndexString += i.ToString("D2");    saveCountString += nCount.ToString();
                    count++;
                }
            }
        }
        if (count > 0)
            GameController.GetInstance().SaveRewordCounts(saveIndexString, saveCountString);
        if (nLife > 0)
        {
            Debug.Log("[Life]" + nLife);
            GameController.GetInstance().AddLives(nLife);
            // A lives-only reward still calls SaveRewordCounts, with empty strings.
            if(count == 0)
                GameController.GetInstance().SaveRewordCounts(string.Empty, string.Empty);
        }
        // The spin is reported as done last, after all rewards have been passed on.
        GameController.GetInstance().ComputeRouletteDone();
    }
}
