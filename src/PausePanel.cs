/*
 * Pause menu panel: Awake wires three buttons, and each handler acts only while PanelManager
 * reports Pause as current. Close and Play both resume through OnShowPausePanel(false), which also
 * notifies BoardController. End leaves the game through OnGotoLobby.
 */
using UnityEngine;

public class PausePanel : PanelBase
{
    private ClickEventButton closeButton;
    private ClickEventButton endButton;
    private ClickEventButton playButton;

    public PausePanel() { }

    private void Awake()
    {
        SetPanelType(PanelType.Pause);
        closeButton = GameObject.Find("PauseBtnClose").GetComponent<ClickEventButton>();
        closeButton.onClick += new ClickEventButton.MyEventHandler(OnClickedClose);
        endButton = GameObject.Find("PauseBtnEnd").GetComponent<ClickEventButton>();
        endButton.onClick += new ClickEventButton.MyEventHandler(OnClickedEnd);
        playButton = GameObject.Find("PauseBtnPlay").GetComponent<ClickEventButton>();
        playButton.onClick += new ClickEventButton.MyEventHandler(OnClickedPlay);
    }

    void OnClickedClose(object sender = null, ClickEventArgs e = null)
    {
        if (!ValidPanel())
            return;
        PanelManager.GetInstance().OnShowPausePanel(false);
    }

    void OnClickedPlay(object sender = null, ClickEventArgs e = null)
    {
        if (!ValidPanel())
            return;
        // Calls OnClickedClose directly; its ValidPanel check passes again because panelType is
        // still Pause.
        OnClickedClose();
    }

    void OnClickedEnd(object sender = null, ClickEventArgs e = null)
    {
        if (!ValidPanel())
            return;
        // OnGotoLobby hides every panel, this one included, and shows the lobby.
        PanelManager.GetInstance().OnGotoLobby();
    }
}
