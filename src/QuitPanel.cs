/*
 * Confirmation dialog for leaving the game. Awake finds the two buttons by name and subscribes to
 * their click events; Yes hands off to GameController.OnDestroy and No hides the dialog through
 * PanelManager.
 */
using UnityEngine;

public class QuitPanel : PanelBase
{
    ClickEventButton m_ButtonYes = null;
    ClickEventButton m_ButtonNo = null;

    public QuitPanel() { }

    void Awake()
    {
        SetPanelType(PanelType.Quit);
        m_ButtonYes = GameObject.Find("QuitBtnYes").GetComponent<ClickEventButton>();
        m_ButtonYes.onClick += new ClickEventButton.MyEventHandler(OnClickedYes);
        m_ButtonNo = GameObject.Find("QuitBtnNo").GetComponent<ClickEventButton>();
        m_ButtonNo.onClick += new ClickEventButton.MyEventHandler(OnClickedNo);
    }

    /// <summary>
    /// The defaulted parameters let the handler be called directly as well as from the click event.
    /// </summary>
    void OnClickedYes(object sender = null, ClickEventArgs e = null)
    {
        if (!ValidPanel()) return;
        GameController.GetInstance().OnDestroy();
    }

    void OnClickedNo(object sender = null, ClickEventArgs e = null)
    {
        if (!ValidPanel()) return;
        PanelManager.GetInstance().OnShowQuitPanel(false);
    }
}
