/*
 * Nickname entry panel: Awake finds its input, label and buttons by scene object name, wires their
 * handlers and fills the display. GameController may not be ready when the panel is enabled, so
 * OnEnable starts a coroutine that polls until it is and then refreshes again. Submitted input is
 * copied to the label and stored through GameController. The country button saves any typed nick
 * before PanelManager opens the country panel, which reopens this panel when it closes.
 */
using UnityEngine;
using System.Collections;

public class NickPanel : PanelBase
{
    private UIInput idInput;
    private UILabel idLabel;

    private ClickEventButton okButton;
    private ClickEventButton countryButton;

    /// <summary>
    /// Shown when no nick is stored; input equal to this text is treated as no entry.
    /// </summary>
    private readonly string IDPHOLDER = "Put Your ID";

    public NickPanel() { }

    private void Awake()
    {
        SetPanelType(PanelType.Nick);
        idInput = GameObject.Find("NickInputID").GetComponent<UIInput>();
        EventDelegate.Set(idInput.onSubmit, OnInputChange);
        idLabel = GameObject.Find("NickLabelID").GetComponent<UILabel>();
        okButton = GameObject.Find("NickBtnOk").GetComponent<ClickEventButton>();
        okButton.onClick += new ClickEventButton.MyEventHandler(OnClickedOk);
        countryButton = GameObject.Find("NickCountrySelected").GetComponent<ClickEventButton>();
        countryButton.onClick += new ClickEventButton.MyEventHandler(OnClickedCountryDrop);
        UpdateBtns();
    }

    private void OnEnable()
    {
        StartCoroutine(LoadWait());
    }

    private IEnumerator LoadWait()
    {
        //Wait till the game controller is initialized
        while (!GameController.GetInstance().IsInited())
        {
            // Checks ten times per second until IsInited returns true.
            yield return new WaitForSeconds(0.1f);
        }
        UpdateBtns();
    }

    public void UpdateBtns()
    {
        UpdateCountry();
        // A null nick shows the placeholder, while an empty string is shown as it is.
        idLabel.text = GameController.GetInstance().nick ?? IDPHOLDER;
    }

    void OnInputChange()
    {
        if (!ValidPanel())
            return;
        if (idInput.value != IDPHOLDER)
        {
            idLabel.text = idInput.value;
		    GameController.GetInstance().SetNickName(idLabel.text, true);
        }
    }

    private void OnClickedOk(object sender = null, ClickEventArgs args = null)
    {
        if (!ValidPanel())
            return;
        // PanelManager hides this panel and sets the current panel type back to Start.
        PanelManager.GetInstance().OnShowNickPanel(false);
    }

    private void OnClickedCountryDrop(object sender = null, ClickEventArgs e = null)
    {
        if (!ValidPanel())
            return;
        // Skips saving when the label still holds the placeholder or is empty.
        if (idLabel.text != IDPHOLDER && !string.IsNullOrEmpty(idLabel.text))
        {
            GameController.GetInstance().SetNickName(idLabel.text, true);
        }
        PanelManager.GetInstance().OnShowCountryPanel(true);
    }

    public void UpdateCountry()
    {
        // IndexOf gives -1 when the stored country is not in COUNTRY_CODE, which clears the flag
        // sprite and the name. The same index also reads COUNTRY_NAME, so the two arrays are used
        // as parallel.
        int selectedCountry = System.Array.IndexOf(ConstantObj.COUNTRY_CODE, GameController.GetInstance().country);
        countryButton.gameObject.GetComponentInChildren<UISprite>().spriteName = selectedCountry >= 0 ? ConstantObj.COUNTRY_CODE[selectedCountry] : null;
        countryButton.gameObject.GetComponentInChildren<UILabel>().text = selectedCountry >= 0 ? ConstantObj.COUNTRY_NAME[selectedCountry] : string.Empty;
    }
}
