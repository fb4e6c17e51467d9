/*
 * Base for UI panels, letting each act only while PanelManager reports its own PanelType as
 * current.
 */
using UnityEngine;

public class PanelBase : MonoBehaviour
{
    protected PanelType panelType = PanelType.None;

    public PanelBase() { }

    protected void SetPanelType(PanelType type)
    {
        panelType = type;
    }

    protected bool ValidPanel()
    {
        return panelType == PanelManager.GetInstance().panelType;
    }
}
