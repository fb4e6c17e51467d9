/*
 * Options panel: Awake finds the buttons, the nick input and the labels by scene name, wires click
 * handlers and fills the display. Music mute and effect mute each use a pair of buttons, one
 * normal and one disabled, that share a handler. The handler flips the mute flag in GameController
 * and then shows whichever button of the pair matches the new state. PanelManager calls UpdateBtns
 * each time it opens this panel, so the country, the mute buttons, the version and the nick
 * reflect current GameController data.
 */
using UnityEngine;

public class OptionPanel : PanelBase
{
    private ClickEventButton closeButton;
    private ClickEventButton bgmButton;
    private ClickEventButton bgmDisableButton;
    private ClickEventButton effectButton;
    private ClickEventButton effectDisableButton;
    private ClickEventButton okButton;

    private UIInput idInput;
    private UILabel idLabel, verLabel;
    private ClickEventButton countryButton;

    private readonly string IDPHOLDER = "Put Your ID";

    public OptionPanel() { }

    private void Awake()
    {
        SetPanelType(PanelType.Option);
        closeButton = GameObject.Find("OptionBtnClose").GetComponent<ClickEventButton>();
        closeButton.onClick += new ClickEventButton.MyEventHandler(OnClickedClose);
        bgmButton = GameObject.Find("OptionBtnBgm").GetComponent<ClickEventButton>();
        bgmButton.onClick += new ClickEventButton.MyEventHandler(OnClickedBgm);
        bgmDisableButton = GameObject.Find("OptionBtnBgmDisable").GetComponent<ClickEventButton>();
        // Both buttons of the pair call OnClickedBgm, so either one toggles; only one of them is
        // visible at a time.
        bgmDisableButton.onClick += new ClickEventButton.MyEventHandler(OnClickedBgm);
        effectButton = GameObject.Find("OptionBtnSound").GetComponent<ClickEventButton>();
        effectButton.onClick += new ClickEventButton.MyEventHandler(OnClickedSound);
        effectDisableButton = GameObject.Find("OptionBtnSoundDisable").GetComponent<ClickEventButton>();
        effectDisableButton.onClick += new ClickEventButton.MyEventHandler(OnClickedSound);
        okButton = GameObject.Find("OptionBtnOk").GetComponent<ClickEventButton>();
        // OK has no action of its own; it closes the panel like the close button.
        okButton.onClick += new ClickEventButton.MyEventHandler(OnClickedClose);
        idInput = GameObject.Find("OptionInputID").GetComponent<UIInput>();
        EventDelegate.Set(idInput.onSubmit, OnChangeID);
        idLabel = GameObject.Find("OptionLabelID").GetComponent<UILabel>();
        verLabel = GameObject.Find("OptionLabelVer").GetComponent<UILabel>();
        countryButton = GameObject.Find("OptionCountrySelected").GetComponent<ClickEventButton>();
        countryButton.onClick += new ClickEventButton.MyEventHandler(OnClickedCountryDrop);
        UpdateBtns();
    }

    void OnClickedClose(object sender = null, ClickEventArgs e = null)
    {
        if (!ValidPanel())
            return;
        PanelManager.GetInstance().OnShowOptionPanel(false);
    }

    void OnClickedBgm(object sender = null, ClickEventArgs e = null)
    {
        if (!ValidPanel())
            return;
        // The toggle runs first and the refresh second, so the visible button matches the state
        // just set.
        GameController.GetInstance().InvertBgmMute();
        UpdateBtnBgm();
    }

    void OnClickedSound(object sender = null, ClickEventArgs e = null)
    {
        if (!ValidPanel())
            return;
        GameController.GetInstance().InvertEffectMute();
        UpdateBtnEffect();
    }

    private void OnClickedCountryDrop(object sender = null, ClickEventArgs e = null)
    {
        if (!ValidPanel())
            return;
        // PanelManager records Option as the previous panel, so closing the country panel reopens
        // this one through UpdateBtns, which redraws the chosen country.
        PanelManager.GetInstance().OnShowCountryPanel(true);
    }

    public void UpdateCountry()
    {
        // An unknown country gives index -1, which clears the sprite and shows an empty name.
        int selectedCountry = System.Array.IndexOf(ConstantObj.COUNTRY_CODE, GameController.GetInstance().country);
        countryButton.gameObject.GetComponentInChildren<UISprite>().spriteName = selectedCountry >= 0 ? ConstantObj.COUNTRY_CODE[selectedCountry] : null;
        countryButton.gameObject.GetComponentInChildren<UILabel>().text = selectedCountry >= 0 ? ConstantObj.COUNTRY_NAME[selectedCountry] : string.Empty;
    }

    private void UpdateBtnBgm()
    {
        // Exactly one button of the pair is active: the disabled-state button while muted, the
        // normal one otherwise.
        if (GameController.GetInstance().IsBgmMute())
        {
            bgmButton.gameObject.SetActive(false);
            bgmDisableButton.gameObject.SetActive(true);
        }
        else
        {
            bgmButton.gameObject.SetActive(true);
            bgmDisableButton.gameObject.SetActive(false);
        }
    }

    private void UpdateBtnEffect()
    {
        if (GameController.GetInstance().IsEffectMute())
        {
            effectButton.gameObject.SetActive(false);
            effectDisableButton.gameObject.SetActive(true);
        }
        else
        {
            effectButton.gameObject.SetActive(true);
            effectDisableButton.gameObject.SetActive(false);
        }
    }

    public void UpdateBtns()
    {
        UpdateCountry();
        UpdateBtnBgm();
        UpdateBtnEffect();
        verLabel.text = ConstantObj.VERSION;
		// Puts the stored nick into both the label and the input, or the placeholder when the nick
		// is null.
		idInput.value = idLabel.text = GameController.GetInstance().nick ?? IDPHOLDER;
    }

    /// <summary>
    /// Has no ValidPanel check. Submitted text other than the placeholder updates the label and
    /// stores the nick in GameController.
    /// </summary>
    void OnChangeID()
    {
        if (idInput.value != IDPHOLDER)
        {
            idLabel.text = idInput.value;
		    GameController.GetInstance().SetNickName(idLabel.text, true);
        }
    }
}
