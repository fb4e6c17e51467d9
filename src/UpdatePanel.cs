/*
 * Prompts for an app update: Awake subscribes to the two buttons, Yes opens a store page and No
 * opens the quit dialog.
 */
using UnityEngine;

public class UpdatePanel : PanelBase
{
    ClickEventButton m_ButtonYes = null;
    ClickEventButton m_ButtonNo = null;

    public UpdatePanel() { }

    void Awake()
    {
        SetPanelType(PanelType.Update);
        m_ButtonYes = GameObject.Find("UpdateBtnYes").GetComponent<ClickEventButton>();
        m_ButtonYes.onClick += new ClickEventButton.MyEventHandler(OnClickedUpdate);
        m_ButtonNo = GameObject.Find("UpdateBtnNo").GetComponent<ClickEventButton>();
        m_ButtonNo.onClick += new ClickEventButton.MyEventHandler(OnClickedCancel);
    }

    void OnClickedUpdate(object sender = null, ClickEventArgs e = null)
    {
        if (!ValidPanel()) return;
        // The m_bVer3 flag on the ConstantObj instance picks which of two store pages to open; the
        // panel stays open afterwards.
        if (!ConstantObj.GetInstance().m_bVer3)
            Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.puzzlegame");
        else
            Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.puzzlegame3");
    }

    void OnClickedCancel(object sender = null, ClickEventArgs e = null)
    {
        if (!ValidPanel()) return;
        PanelManager.GetInstance().OnShowQuitPanel(true);
    }
}
