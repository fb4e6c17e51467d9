/*
 * Shows the end-of-round results and lets the player return to the lobby. Awake caches the labels,
 * progress bar and buttons by name. Each time the panel is enabled the new-high-score badge is
 * hidden; the caller then passes the figures to SetScores, which fills every label and shows the
 * badge only when asked. Retry and Lobby both go to the lobby through PanelManager, and Retry then
 * opens either the purchase panel or the inventory panel.
 */
using UnityEngine;

public class ResultPanel : PanelBase
{
    ClickEventButton m_ButtonRetry = null;
    ClickEventButton m_ButtonRobby = null;

    UILabel m_ResultToTalScoreLabel;
    UILabel m_ResultScoreLabel;
    UILabel m_ResultLevelBonusLabel;
    UILabel m_ResultHighScoreLabel;
    UILabel m_ResultLevelLabel;
    UIProgressBar m_ResultExpProgress;
    UILabel m_ResultExpLabel;
    GameObject m_NewHighScoreLabel;
    UILabel m_NewHighScoreValoeLabel;
    
    public ResultPanel() { }

    void Awake()
    {
        SetPanelType(PanelType.Result);
        m_ResultToTalScoreLabel = GameObject.Find("ResultToTalScore").GetComponent<UILabel>();
        m_ResultScoreLabel = GameObject.Find("ResultScore").GetComponent<UILabel>();
        m_ResultLevelBonusLabel = GameObject.Find("ResultLevelBonus").GetComponent<UILabel>();
        m_ResultHighScoreLabel = GameObject.Find("ResultHighScore").GetComponent<UILabel>();
        m_ResultLevelLabel = GameObject.Find("ResultLevel").GetComponent<UILabel>();
        m_ResultExpProgress = GameObject.Find("ResultExpProgress").GetComponent<UIProgressBar>();
        m_ResultExpLabel = GameObject.Find("ResultExpLabel").GetComponent<UILabel>();
        m_NewHighScoreLabel = GameObject.Find("ResultNewHighScoreBG");
        m_NewHighScoreValoeLabel = GameObject.Find("ResultNewHighScoreLabel").GetComponent<UILabel>();
        m_ButtonRetry = GameObject.Find("ResultBtnRetry").GetComponent<ClickEventButton>();
        m_ButtonRetry.onClick += new ClickEventButton.MyEventHandler(OnClickedRetry);
        m_ButtonRobby = GameObject.Find("ResultBtnRobby").GetComponent<ClickEventButton>();
        m_ButtonRobby.onClick += new ClickEventButton.MyEventHandler(OnClickedRobby);
    }

    /// <summary>
    /// Resetting here is needed because SetScores only ever turns the badge on; without it an
    /// earlier badge would stay visible.
    /// </summary>
    void OnEnable()
    {
        m_NewHighScoreLabel.SetActive(false);
    }

    /// <summary>
    /// Scores use format n0, which adds group separators and no decimals, so 1234567 shows as
    /// 1,234,567 in an English culture. Level and experience come from PlayerData, not from the
    /// parameters.
    /// </summary>
    public void SetScores(int nScore, int nLevelBonus, int nTotalScore, int nHighScore, bool bIsNewHighScore)
    {
        m_ResultToTalScoreLabel.text = nTotalScore.ToString("n0");
        m_ResultScoreLabel.text = nScore.ToString("n0");
        m_ResultLevelBonusLabel.text = nLevelBonus.ToString("n0");
        m_ResultHighScoreLabel.text = nHighScore.ToString("n0");        
        m_ResultLevelLabel.text = PlayerData.GetInstance().stage.ToString();
        float fExpPercent = PlayerData.GetInstance().GetExpPercent();
        m_ResultExpProgress.value = fExpPercent;
        // Format f uses the culture's default of two decimals, so 0.4567 shows as 45.67%.
        m_ResultExpLabel.text = (fExpPercent * 100.0f).ToString("f") + "%";
        if (bIsNewHighScore)
        {
            m_NewHighScoreLabel.SetActive(true);
            m_NewHighScoreValoeLabel.text = nHighScore.ToString("n0");
        }
    }

    void OnClickedRetry(object sender = null, ClickEventArgs e = null)
    {
        if (!ValidPanel()) return;
        if (SoundManager.GetInstance())
            SoundManager.GetInstance().PlaySound(true, Sounds.Sounds_Cell_ui);
        PanelManager.GetInstance().OnGotoLobby();
        // With hp at zero the purchase panel is opened over the lobby; otherwise the inventory
        // panel is.
        if (PlayerData.GetInstance().hp == 0)
            PanelManager.GetInstance().OnShowPurchasePanel(true, true);
        else
            PanelManager.GetInstance().OnShowInventoryPanel(true, false);
    }

    public void OnClickedRobby(object sender = null, ClickEventArgs e = null)
    {
        if (!ValidPanel())
            return;
        if (SoundManager.GetInstance())
            SoundManager.GetInstance().PlaySound(true, Sounds.Sounds_Cell_ui);
        PanelManager.GetInstance().OnGotoLobby();
    }
}
