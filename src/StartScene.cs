/*
 * Title screen. Awake wires the start and exit buttons, and the Facebook login button only when
 * FACEBOOK_USAGE is set; otherwise that button is hidden. Start hides this panel, Exit opens the
 * quit dialog and the login button hands off to FacebookManager.
 */
using UnityEngine;

public class StartScene : PanelBase
{
    UIButton m_ButtonStart = null;
    UIButton m_ButtonExit = null;
    UIButton m_ButtonFBLogin = null;

    public StartScene() { }

    void Awake()
    {
        SetPanelType(PanelType.Start);
        m_ButtonStart = GameObject.Find("StartBtnStart").GetComponent<UIButton>();
        EventDelegate.Add(m_ButtonStart.onClick, new EventDelegate.Callback(OnClickedStart));
        m_ButtonExit = GameObject.Find("StartBtnExit").GetComponent<UIButton>();
        EventDelegate.Add(m_ButtonExit.onClick, new EventDelegate.Callback(OnClickedExit));
        if (ConstantObj.FACEBOOK_USAGE)
        {
            m_ButtonFBLogin = GameObject.Find("StartFBloginBtn").GetComponent<UIButton>();
            EventDelegate.Add(m_ButtonFBLogin.onClick, new EventDelegate.Callback(OnClickedFacebookLogin));
        }
        else if (GameObject.Find("StartFBloginBtn"))
            GameObject.Find("StartFBloginBtn").SetActive(false);
    }

    void OnEnable()
    {
        UpdateLogin();
    }

    void OnClickedStart()
    {
        if (!ValidPanel()) return;
        PanelManager.GetInstance().OnShowStartPanel(false);
    }

    void OnClickedExit()
    {
        if (!ValidPanel()) return;
        PanelManager.GetInstance().OnShowQuitPanel(true);
    }

    void OnClickedFacebookLogin()
    {
        if (!ValidPanel()) return;
        FacebookManager.GetInstance().LoginFacebook();
    }

    /// <summary>
    /// Runs on every enable and shows the login button only while FacebookManager reports no login.
    /// The FACEBOOK_USAGE check matters because the button reference is set only in that case.
    /// </summary>
    public void UpdateLogin()
    {
        if (ConstantObj.FACEBOOK_USAGE)
            m_ButtonFBLogin.gameObject.SetActive(!FacebookManager.GetInstance().IsLogin());
    }
}
