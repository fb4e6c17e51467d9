/*
 * Notice menu panel: Awake looks up six buttons by scene name and attaches a click handler to
 * each. Every handler first calls ValidPanel, so clicks count only while PanelManager reports the
 * Notice panel as current. Close returns to the lobby through PanelManager. Two buttons open the
 * how-to and credit panels, which hide this panel themselves, and the other three open external
 * pages with Application.OpenURL.
 */
using UnityEngine;

public class NoticePanel : PanelBase
{
    private ClickEventButton closeButton;
    private ClickEventButton homeButton;
    private ClickEventButton howtoButton;
    private ClickEventButton policyButton;
    private ClickEventButton termsButton;
    private ClickEventButton creditButton;

    public NoticePanel() { }

    private void Awake()
    {
        // Must run before any click, so that ValidPanel compares against PanelType.Notice rather
        // than PanelType.None.
        SetPanelType(PanelType.Notice);
        closeButton = GameObject.Find("NoticeBtnClose").GetComponent<ClickEventButton>();
        closeButton.onClick += new ClickEventButton.MyEventHandler(OnClickedClose);
        homeButton = GameObject.Find("NoticeBtnHome").GetComponent<ClickEventButton>();
        homeButton.onClick += new ClickEventButton.MyEventHandler(OnClickedHome);
        howtoButton = GameObject.Find("NoticeBtnHowto").GetComponent<ClickEventButton>();
        howtoButton.onClick += new ClickEventButton.MyEventHandler(OnClickedHowto);
        policyButton = GameObject.Find("NoticeBtnPolicy").GetComponent<ClickEventButton>();
        policyButton.onClick += new ClickEventButton.MyEventHandler(OnClickedPolicy);
        termsButton = GameObject.Find("NoticeBtnTerms").GetComponent<ClickEventButton>();
        termsButton.onClick += new ClickEventButton.MyEventHandler(OnClickedTerms);
        creditButton = GameObject.Find("NoticeBtnCredit").GetComponent<ClickEventButton>();
        creditButton.onClick += new ClickEventButton.MyEventHandler(OnClickedCredit);
    }

    void OnClickedClose(object sender = null, ClickEventArgs e = null)
    {
        if (!ValidPanel())
            return;
        // PanelManager hides the panel and sets the current type back to Lobby.
        PanelManager.GetInstance().OnShowNoticePanel(false);
    }

    void OnClickedHome(object sender = null, ClickEventArgs e = null)
    {
        if (!ValidPanel())
            return;
        Application.OpenURL("https://www.facebook.com/ExampleStudio");
    }

    void OnClickedHowto(object sender = null, ClickEventArgs e = null)
    {
        if (!ValidPanel())
            return;
        // OnShowHowToPanel deactivates this panel, so it does not come back when how-to closes;
        // that close goes to Lobby instead.
        PanelManager.GetInstance().OnShowHowToPanel(true);
    }

    void OnClickedPolicy(object sender = null, ClickEventArgs e = null)
    {
        if (!ValidPanel())
            return;
        Application.OpenURL("http://services.gamestudio.example/privacy/privacy.html");
    }

    void OnClickedTerms(object sender = null, ClickEventArgs e = null)
    {
        if (!ValidPanel())
            return;
        Application.OpenURL("http://services.gamestudio.example/terms/terms.html");
    }

    void OnClickedCredit(object sender = null, ClickEventArgs e = null)
    {
        if (!ValidPanel())
            return;
        PanelManager.GetInstance().OnShowCreditPanel(true);
    }
}
