/*
 * Marks itself as the credit panel and wires its close button, so a click on a valid panel asks
 * the panel manager to hide the credit panel.
 */
using UnityEngine;

public class CreditPanel : PanelBase
{
    private UIButton btnClose;

    public CreditPanel()
    {

    }

    private void Awake()
    {
        SetPanelType(PanelType.Credit);

        this.btnClose = GameObject.Find("CreditBtnClose").GetComponent<UIButton>();
        EventDelegate.Add(this.btnClose.onClick, this.OnClickedClose);
    }

    private void OnClickedClose()
    {
        if (!this.ValidPanel()) return;
        PanelManager.GetInstance().OnShowCreditPanel(false);
    }
}
