/*
 * Central switcher for UI panels: a singleton that finds every panel object by scene name once,
 * then shows or hides them and records the current panel in panelType. Panels call its OnShow
 * methods on clicks and check panelType through PanelBase.ValidPanel, so every switch must set
 * panelType for those checks to keep working. lastPanel remembers the caller of the purchase,
 * country and quit panels so that closing them returns there. MoveBack maps the current panel to
 * its back action. Start begins login through GameController and then shows the start screen.
 */
using UnityEngine;

public class PanelManager : MonoBehaviour
{
    /// <summary>
    /// Resolved lazily by GetInstance; Awake does not set it.
    /// </summary>
    private static PanelManager instance;
    private bool inited = false;
    public LobbyPanel lobbyPanel = null;
    private PurchasePanel purchasePanel = null;
    public StartScene startScene = null;
    private GameObject gamePanel = null;
    private GameObject startPanel = null;
    private GameObject updatePanel = null;
    private GameObject lobbyPanelObject = null;
    private GameObject resultPanel = null;
    private GameObject noticePanel = null;
    private GameObject optionPanel = null;
    private GameObject creditPanel = null;
    private GameObject nickPanel = null;
    private GameObject howtoPanel = null;
    private GameObject pausePanel = null;
    private GameObject quitPanel = null;
    private GameObject countryPanel = null;
    private GameObject panelInventory = null;
    private GameObject panelPurchase = null;
    private GameObject roulettePanel = null;
    private UILabel msgContainer;
    public UISprite[] inventoryList = new UISprite[7];

    /// <summary>
    /// Caller saved when a purchase, country or quit panel opens; starts as Lobby.
    /// </summary>
    private PanelType lastPanel = PanelType.Lobby;

    public PanelManager() { }

    public static PanelManager GetInstance()
    {
        if (instance == null)
        {
            // Looks for an existing scene instance first. If none exists, it creates a new
            // GameObject with this component, whose Awake then runs InitPanels against the current
            // scene.
            instance = FindObjectOfType(typeof(PanelManager)) as PanelManager;
            if (instance == null)
            {
                instance = new GameObject("PanelManager").AddComponent<PanelManager>();
            }
        }
        return instance;
    }

    public bool IsInited()
    {
        return inited;
    }

    public void SetMessage(string msg)
    {
        if (msgContainer)
            msgContainer.text = msg;
    }

    /// <summary>
    /// Current panel. Every OnShow method sets it and PanelBase.ValidPanel compares against it;
    /// InitPanels first sets it to Lobby.
    /// </summary>
    public PanelType panelType { get; private set; }

    void Awake()
    {
        InitPanels();
    }

    public void InitPanels()
    {
        // Guard so the scene lookups run only once; later calls return at once.
        if (inited)
            return;
        gamePanel = GamePanel.GetInstance().gameObject;
        startPanel = GameObject.Find("StartPanel");
        startScene = startPanel.GetComponent<StartScene>();
        updatePanel = GameObject.Find("UpdatePanel");
        lobbyPanelObject = GameObject.Find("LobbyPanel");
        lobbyPanel = lobbyPanelObject.GetComponent<LobbyPanel>();
        resultPanel = GameObject.Find("ResultPanel");
        noticePanel = GameObject.Find("NoticePanel");
        optionPanel = GameObject.Find("OptionPanel");
        creditPanel = GameObject.Find("CreditPanel");
        nickPanel = GameObject.Find("NickPanel");
        howtoPanel = GameObject.Find("HowToPanel");
        pausePanel = GameObject.Find("PausePanel");
        quitPanel = GameObject.Find("QuitPanel");
        countryPanel = GameObject.Find("CountryPanel");
        panelInventory = GameObject.Find("InventoryPanel");
        panelPurchase = GameObject.Find("PurchasePanel");
        purchasePanel = panelPurchase.GetComponent<PurchasePanel>();
        roulettePanel = GameObject.Find("RoulettePanel");
        // The message label is optional; without it SetMessage does nothing.
        if(GameObject.Find("RootLabelMessage"))
            msgContainer = GameObject.Find("RootLabelMessage").GetComponent<UILabel>();
        // The count of seven matches the size of inventoryList. Icons InventoryItemIcon0 to
        // InventoryItemIcon6 all start hidden.
        for (int i = 0; i < 7; i++)
        {
            inventoryList[i] = GameObject.Find("InventoryItemIcon" + i).GetComponent<UISprite>();
            inventoryList[i].gameObject.SetActive(false);
        }
        if (ConstantObj.DEBUG_BUILD)
            Localization.language = "Chinese";
        panelType = PanelType.Lobby;
        inited = true;
    }

    /// <summary>
    /// Hides every panel before one is shown; the map list is hidden only when m_bVer3 is set.
    /// </summary>
    void SetAllDisactive()
    {
        resultPanel.SetActive(false);
        noticePanel.SetActive(false);
        optionPanel.SetActive(false);
        creditPanel.SetActive(false);
        nickPanel.SetActive(false);
        howtoPanel.SetActive(false);
        pausePanel.SetActive(false);
        quitPanel.SetActive(false);
        updatePanel.SetActive(false);
        startPanel.SetActive(false);
        lobbyPanelObject.SetActive(false);
        gamePanel.SetActive(false);
        countryPanel.SetActive(false);
        if (ConstantObj.GetInstance().m_bVer3)
            MapListPanel.GetInstance().gameObject.SetActive(false);
        panelInventory.SetActive(false);
        panelPurchase.SetActive(false);
        roulettePanel.SetActive(false);
    }

    public void OnLaunch()
    {
        SetAllDisactive();
        OnShowStartPanel(true);
    }

    void Start()
    {
        // Login starts before the first panel is shown.
        GameController.GetInstance().StartLogin();
        OnLaunch();
    }

    public void OnShowStartPanel(bool b)
    {
        startPanel.SetActive(b);
        if (b)
        {
            panelType = PanelType.Start;
            // With no stored nick, whether null or empty, the nick panel opens over the start
            // screen and panelType ends as Nick.
            if (string.IsNullOrEmpty(GameController.GetInstance().nick))
            {
                OnShowNickPanel(true);
            }
        }
        else
        {
            // Leaving the start screen goes to the lobby and rebuilds its ranks and level display.
            panelType = PanelType.Lobby;
            lobbyPanelObject.SetActive(true);
            lobbyPanelObject.GetComponent<LobbyPanel>().MakeRanks();
            lobbyPanelObject.GetComponent<LobbyPanel>().UpdateLevelExp();
        }
    }

    public void OnShowLobbyPanel(bool b)
    {
        lobbyPanelObject.SetActive(b);
        if (b)
        {
            panelType = PanelType.Lobby;
        }
        else
        {
            // Closing the lobby returns to the start screen and asks for a nick again if none is
            // stored.
            panelType = PanelType.Start;
            startPanel.SetActive(true);
            if (string.IsNullOrEmpty(GameController.GetInstance().nick))
            {
                OnShowNickPanel(true);
            }
        }
    }

    public void OnNewStage()
    {
        SetAllDisactive();
        panelType = PanelType.Game;
        gamePanel.SetActive(true);
    }

    public void OnGotoLobby()
    {
        BoardController.GetInstance().OnGotoLobby();
        SetAllDisactive();
        panelType = PanelType.Lobby;
        lobbyPanelObject.SetActive(true);
    }

    public void OnNeedUpdate()
    {
        SetAllDisactive();
        panelType = PanelType.Update;
        updatePanel.SetActive(true);
    }

    public void OnShowGameEnd(int sum, int point, int diffBonus, int levelBonus, bool isHighSore)
    {
        resultPanel.SetActive(true);
        resultPanel.GetComponent<ResultPanel>().SetScores(sum, point, diffBonus, levelBonus, isHighSore);
        // The result panel is shown on top without SetAllDisactive, so the game panel stays active
        // under it.
        panelType = PanelType.Result;
    }

    public void OnShowPausePanel(bool b)
    {
        // Opening pause is refused when BoardController disallows it. Closing always goes ahead
        // and returns to Game.
        if (b)
        {
            if (!BoardController.GetInstance().IsPauseEnable())
            {
                return;
            }
        }
        pausePanel.SetActive(b);
        if (b)
        {
            panelType = PanelType.Pause;
        }
        else
        {
            panelType = PanelType.Game;
        }
        BoardController.GetInstance().OnShowPausePanel(b);
    }

    public void OnShowNoticePanel(bool b)
    {
        noticePanel.SetActive(b);
        if (b)
        {
            panelType = PanelType.Notice;
        }
        else
        {
            panelType = PanelType.Lobby;
        }
    }

    public void OnShowRoulettePanel(bool b)
    {
        roulettePanel.SetActive(b);
        if (b)
        {
            panelType = PanelType.Roulette;
        }
        else
        {
            panelType = PanelType.Lobby;
        }
    }

    public void OnShowInventoryPanel(bool b, bool isPurchase = false)
    {
        panelInventory.SetActive(b);
        if (b)
        {
            panelType = PanelType.Inventory;
            panelInventory.GetComponent<InventoryPanel>().InitShow(isPurchase);
        }
        else
        {
            panelType = PanelType.Lobby;
        }
    }

    public void OnShowPurchasePanel(bool b, bool isAppearFull = false, int id = -1)
    {
        panelPurchase.SetActive(b);
        if (b)
        {
            // Saves the caller so that closing returns to it. Example: when opened from Inventory,
            // closing reopens the inventory with isPurchase true, which also sets panelType back
            // to Inventory.
            lastPanel = panelType;
            panelType = PanelType.Purchase;
            purchasePanel.Init(isAppearFull, id);
        }
        else if (lastPanel == PanelType.Inventory)
        {
            OnShowInventoryPanel(true, true);
        }
        else
        {
            panelType = lastPanel;
        }
    }

    public void OnShowOptionPanel(bool b)
    {
        optionPanel.SetActive(b);
        if (b)
        {
            optionPanel.GetComponent<OptionPanel>().UpdateBtns();
            panelType = PanelType.Option;
        }
        else
        {
            panelType = PanelType.Lobby;
        }
    }

    public void OnShowNickPanel(bool b)
    {
        nickPanel.SetActive(b);
        if (b)
        {
            nickPanel.GetComponent<NickPanel>().UpdateBtns();
            panelType = PanelType.Nick;
        }
        else
        {
            panelType = PanelType.Start;
        }
    }

    public void OnShowCountryPanel(bool b)
    {
        countryPanel.SetActive(b);
        if (b)
        {
            // Records the caller here. Only Nick and Option are handled on close; any other caller
            // logs an error and falls back to Lobby.
            lastPanel = panelType;
            panelType = PanelType.Country;
        }
        else
        {
            switch (lastPanel)
            {
                case PanelType.Nick:
                    // Reopening the caller runs its UpdateBtns, so the newly chosen country is
                    // drawn.
                    OnShowNickPanel(true);
                    break;
                case PanelType.Option:
                    OnShowOptionPanel(true);
                    break;
                default:
                    Debug.LogError("Country Parent is " + lastPanel.ToString());
                    panelType = PanelType.Lobby;
                    break;
            }
        }
    }

    public void OnShowMapListPanel(bool b)
    {
        MapListPanel.GetInstance().gameObject.SetActive(b);
        if (b)
        {
            panelType = PanelType.MapList;
        }
        else
        {
            panelType = PanelType.Lobby;
        }
    }

    public void OnShowQuitPanel(bool b)
    {
        quitPanel.SetActive(b);
        if (b)
        {
            // Quit is opened from Start by MoveBack; closing it restores whatever panel was
            // current before.
            lastPanel = panelType;
            panelType = PanelType.Quit;
        }
        else
        {
            panelType = lastPanel;
        }
    }

    public void OnShowCreditPanel(bool b)
    {
        creditPanel.SetActive(b);
        if (b)
        {
            //Close parent, notice panel.
            noticePanel.SetActive(false);
            panelType = PanelType.Credit;
        }
        else
        {
            // Credit returns to Lobby, not to the notice panel it replaced.
            panelType = PanelType.Lobby;
        }
    }

    public void OnShowHowToPanel(bool b)
    {
        howtoPanel.SetActive(b);
        if (b)
        {
            //Close parent, notice panel.
            noticePanel.SetActive(false);
            panelType = PanelType.HowTo;
        }
        else
        {
            panelType = PanelType.Lobby;
        }
    }

    public void ItemPriceRetrived()
    {
        // Prices that arrive while the purchase panel is not current are not filled in here.
        if (panelType == PanelType.Purchase)
        {
            purchasePanel.FillItemPrice();
        }
    }

    /// <summary>
    /// Back-button routing: each current panel type maps to its close action. Game opens pause,
    /// Start opens quit and Result goes to the lobby; unlisted types such as Quit, HowTo and
    /// Roulette do nothing.
    /// </summary>
    public void MoveBack()
    {
        switch (panelType)
        {
            case PanelType.Nick:
                OnShowNickPanel(false);
                break;
            case PanelType.Credit:
                OnShowCreditPanel(false);
                break;
            case PanelType.Notice:
                OnShowNoticePanel(false);
                break;
            case PanelType.Option:
                OnShowOptionPanel(false);
                break;
            case PanelType.Country:
                OnShowCountryPanel(false);
                break;
            case PanelType.MapList:
                OnShowMapListPanel(false);
                break;
            case PanelType.Inventory:
                OnShowInventoryPanel(false);
                break;
            case PanelType.Purchase:
                OnShowPurchasePanel(false);
                break;
            case PanelType.Result:
                OnGotoLobby();
                break;
            case PanelType.Pause:
                OnShowPausePanel(false);
                break;
            case PanelType.Game:
                OnShowPausePanel(true);
                break;
            case PanelType.Lobby:
                // Back from Lobby goes to the start screen rather than quitting.
                OnShowLobbyPanel(false);
                break;
            case PanelType.Start:
                OnShowQuitPanel(true);
                break;
            default:
                break;
        }
    }
}
