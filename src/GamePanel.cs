/*
 * Drives the in-game HUD. Awake looks up score, time, turn, combo, progress bars, animations and
 * item slots by scene object name, and other code then pushes values in through the Set and Show
 * methods. GetInstance finds or creates a single instance on demand. Enabling the object resets
 * the HUD, and Update blends the two combo sprites from the stored combo count on every frame.
 * RepaintItems reads GameController's selected item indexes and starting counts to skin the three
 * item buttons, and clicks on those buttons trigger board actions only while the board is idle.
 */
using UnityEngine;

public class GamePanel : PanelBase
{
    /// <summary>
    /// Set lazily by GetInstance; Awake does not assign it.
    /// </summary>
    private static GamePanel instance;

    /// <summary>
    /// One background per combo step; SetCombo shows the first N of these eight objects.
    /// </summary>
    private GameObject[] comboBGs = new GameObject[8];
    /// <summary>
    /// Last value passed to SetCombo; Update reads it to weight the combo sprite blend.
    /// </summary>
    private int comboCount = 0;

    private GameObject panelCells;
    private GameObject panelTiles;

    private UILabel labelScore;
    private UILabel labelTime;
    private UILabel labelTurn;

    private ClickEventButton btnPause;

    /// <summary>
    /// Index 0 is the normal combo sprite and index 1 the twinkle sprite; Update cross-fades their
    /// alphas.
    /// </summary>
    private UISprite[] combSprites = new UISprite[2];
    private UIProgressBar timeProgress;
    private UIProgressBar timeBeeProgress;

    private AnimationEvent ani321Go;

    private GameObject gameOver;
    private AnimationEvent aniGameOver;
    private GameObject plus5Off;
    private GameObject plus5On;

    private GameObject labelShuffle;
    private GameObject add5Sec;

    /// <summary>
    /// Six icons found in the scene and kept hidden; RepaintItems uses only their sprite names, to
    /// skin the item buttons.
    /// </summary>
    private UISprite[] itemIcons = new UISprite[6];
    private GameObject[] items = new GameObject[3];
    private UIButton[] itemButtons = new UIButton[3];
    /// <summary>
    /// Captured from the first item slot in Awake and reused whenever a slot has no item.
    /// </summary>
    private string emptyItemSprite = null;
    private GameObject[] itemCountObjs = new GameObject[3];
    private UILabel[] itemCountLabels = new UILabel[3];

    public static GamePanel GetInstance()
    {
        if (GamePanel.instance == null)
        {
            // Prefers a GamePanel already in the scene, and creates a new GameObject only when
            // none is found.
            GamePanel.instance = GameObject.FindObjectOfType(typeof(GamePanel)) as GamePanel;
            if (GamePanel.instance == null)
                GamePanel.instance = new GameObject("GamePanel").AddComponent<GamePanel>();
        }

        return GamePanel.instance;
    }

    public GameObject GetPanelTiles() { return this.panelTiles; }
    public GameObject GetPanelCells() { return this.panelCells; }

    private GameObject aniRootObject = null;
    public GameObject AniRootObject
    {
        get { return aniRootObject; }
        private set { aniRootObject = value; }
    }

    private void Awake()
    {
        SetPanelType(PanelType.Game);

        this.panelTiles = GameObject.Find("Tiles");
        this.panelCells = GameObject.Find("Cells");
        this.AniRootObject = GameObject.Find("GameFrontAniRoot");

        this.labelScore = GameObject.Find("GameLabelScore").GetComponent<UILabel>();
        this.labelTime = GameObject.Find("GameLabelTime").GetComponent<UILabel>();
        // The turn label is optional; when it is absent, labelTurn stays null and SetLabelTurn
        // does nothing.
        GameObject gTurn = GameObject.Find("GameTurn");
        if (gTurn)
            this.labelTurn = gTurn.GetComponent<UILabel>();

        this.btnPause = GameObject.Find("GameBtnPause").GetComponent<ClickEventButton>();
        // Pause uses ClickEventButton's C# event rather than an EventDelegate list, which is why
        // its handler takes the object and args parameters.
        this.btnPause.onClick += this.OnClickedPause;

        for (int i = 0; i < 8; ++i)
        {
            this.comboBGs[i] = GameObject.Find("GameComboBG" + i);
        }

        this.timeProgress = GameObject.Find("GameTimeProgress").GetComponent<UIProgressBar>();
        this.timeBeeProgress = GameObject.Find("GameTimeBeeProgress").GetComponent<UIProgressBar>();

        this.ani321Go = GameObject.Find("Game321Go").GetComponent<AnimationEvent>();

        this.gameOver = GameObject.Find("GameOver");
        // Same GameOver object, but its AnimationEvent is kept so IsEndAniGameOver can poll for
        // the end of the game-over animation.
        this.aniGameOver = GameObject.Find("GameOver").GetComponent<AnimationEvent>();

        this.plus5Off = GameObject.Find("GamePlus5Off");
        this.plus5On = GameObject.Find("GamePlus5On");

        if (!ConstantObj.GetInstance().m_bVer3)
        {
            this.combSprites[0] = GameObject.Find("GameCombNormal").GetComponent<UISprite>();
            this.combSprites[1] = GameObject.Find("GameCombTwinkle").GetComponent<UISprite>();
        }

        this.labelShuffle = GameObject.Find("GameLabelShuffle");
        this.add5Sec = GameObject.Find("GameAdd5Sec");

        // Outside edit mode the combo sprites and the six item icons must exist; RestartGame and
        // Update read combSprites only under the same condition.
        if (!ConstantObj.GetInstance().m_bEditMode)
        {
            this.combSprites[0] = GameObject.Find("GameCombNormal").GetComponent<UISprite>();
            this.combSprites[1] = GameObject.Find("GameCombTwinkle").GetComponent<UISprite>();

            for (int i = 0; i < 6; ++i)
            {
                this.itemIcons[i] = GameObject.Find("GameItemIcon" + i).GetComponent<UISprite>();
                this.itemIcons[i].gameObject.SetActive(false);
            }
        }

        for (int i = 0; i < 3; ++i)
        {
            this.items[i] = GameObject.Find("GameItem" + i);
            this.itemButtons[i] = this.items[i].GetComponent<UIButton>();
            // Each slot's first child holds its count label, which starts hidden until
            // RepaintItems finds a Fixed-type item in that slot.
            this.itemCountObjs[i] = this.items[i].transform.GetChild(0).gameObject;
            this.itemCountLabels[i] = this.itemCountObjs[i].GetComponent<UILabel>();
            this.itemCountObjs[i].SetActive(false);
        }
        // Read after the loop from slot 0's initial sprite, before any repaint can change it.
        this.emptyItemSprite = this.items[0].GetComponent<UISprite>().spriteName;
    }

    private void OnEnable()
    {
        // Runs every time the panel is enabled, so each re-show starts from a reset HUD with the
        // ani321Go animation replayed.
        this.RestartGame();
    }

    private void RestartGame()
    {
        this.gameOver.SetActive(false);
        this.labelShuffle.SetActive(false);
        this.add5Sec.SetActive(false);
        // Clears the combo backgrounds, shows plus5Off and sets comboCount to 0.
        this.SetCombo(0);
        
        if (!ConstantObj.GetInstance().m_bEditMode)
        {
            // The ani321Go animation restarts only outside edit mode; IsEnd321Go reports when it
            // has finished.
            this.ani321Go.gameObject.SetActive(true);
            this.ani321Go.RestartAnimation();

            this.combSprites[0].alpha = 1.0f;
            this.combSprites[1].alpha = 0.0f;
        }
        else
            this.ani321Go.gameObject.SetActive(false);
    }

    /// <summary>
    /// Skins each of the three slots from GameController.m_SelIndexes. A value of -1 shows the
    /// empty sprite and drops the click handler. A Fixed-type item shows its icon plus its starting
    /// count and gets a click handler. Any other type shows only the icon and does not react to
    /// clicks. Example: m_SelIndexes {2, -1, 4}, with item 2 Fixed and m_StartingItems[2] = 3,
    /// gives slot 0 icon 2 with label 3, slot 1 empty, and slot 2 icon 4 with no count.
    /// </summary>
    public void RepaintItems()
    {
        for (int i = 0; i < 3; ++i)
        {
            int index = GameController.GetInstance().m_SelIndexes[i];
            if (index == -1)
            {
                this.itemButtons[i].normalSprite = this.itemButtons[i].hoverSprite = this.itemButtons[i].pressedSprite = this.itemButtons[i].disabledSprite = this.emptyItemSprite;
                this.itemCountObjs[i].SetActive(false);
                // Removing the handler keeps an empty slot from reacting to clicks.
                EventDelegate.Remove(this.itemButtons[i].onClick, OnClickedItem);
            }
            else
            {
                this.itemButtons[i].normalSprite = this.itemButtons[i].hoverSprite = this.itemButtons[i].pressedSprite = this.itemButtons[i].disabledSprite = this.itemIcons[index].spriteName;

                if (ConstantObj.ItemTypes[index] == ConstantObj.InGameItemTypes.Fixed)
                {
                    this.itemCountLabels[i].text = GameController.GetInstance().m_StartingItems[index].ToString();
                    this.itemCountObjs[i].SetActive(true);
                    EventDelegate.Add(this.itemButtons[i].onClick, OnClickedItem);
                }
                else
                {
                    this.itemCountObjs[i].SetActive(false);
                    EventDelegate.Remove(this.itemButtons[i].onClick, OnClickedItem);
                }
            }
        }
    }

    /// <summary>
    /// Cross-fades the combo sprites each frame. At comboCount 2, f = 2/8 = 0.25, so the normal
    /// sprite's alpha is 0.75 and the twinkle sprite's is 0.25. At 8 or more the twinkle sprite is
    /// fully opaque.
    /// </summary>
    void Update()
    {
        if (!ConstantObj.GetInstance().m_bEditMode)
        {
            if (this.comboCount < 8)
            {
                float f = (float)this.comboCount / 8;
                this.combSprites[0].alpha = 1.0f - f;
                this.combSprites[1].alpha = f;
            }
            else
            {
                this.combSprites[0].alpha = 0.0f;
                this.combSprites[1].alpha = 1.0f;
            }
        }
    }

    public void Show_GameOver()
    {
        this.gameOver.SetActive(true);
    }

    public void SetLabelScore(int param)
    {
        // The "n0" format groups thousands with no decimals under the current culture; for
        // example, 12345 shows as 12,345 in an en-US culture.
        labelScore.text = param.ToString("n0");
    }

    /// <summary>
    /// Shows the rounded seconds and fills both progress bars on a 60-second scale clamped to 0..1:
    /// 45 s gives 0.75, 75 s gives 1, and a negative time gives 0.
    /// </summary>
    public void SetLabelTime(float param)
    {
        labelTime.text = Mathf.RoundToInt(param).ToString();

        float perc = (param >= 60.0f) ? 1.0f : ((param <= 0.0f) ? 0.0f : param / 60.0f);
        this.timeBeeProgress.value = perc;
        this.timeProgress.value = perc;
    }

    public void SetLabelTurn(int param)
    {
        if (this.labelTurn)
            this.labelTurn.text = param.ToString();
    }

    /// <summary>
    /// Shows the first param combo backgrounds and switches the +5 indicator on at 8 or more; for
    /// example, param 3 lights backgrounds 0 to 2 and keeps plus5Off visible. The stored comboCount
    /// then drives Update's sprite blend.
    /// </summary>
    public void SetCombo(int param)
    {
        for (int i = 0; i < 8; ++i)
        {
            this.comboBGs[i].SetActive(i < param);
        }

        if (param >= 8)
        {
            this.plus5Off.SetActive(false);
            this.plus5On.SetActive(true);
        }
        else
        {
            this.plus5Off.SetActive(true);
            this.plus5On.SetActive(false);
        }

        if (this.comboCount != param)
            this.comboCount = param;
    }

    /// <summary>
    /// Both poll AnimationEvent so callers can wait for the countdown or game-over animation to
    /// finish.
    /// </summary>
    public bool IsEnd321Go()    { return this.ani321Go.GetAnimationEnd(); }
    public bool IsEndAniGameOver()  { return this.aniGameOver.GetAnimationEnd(); }

    /// <summary>
    /// Hides PanelBase.ValidPanel with new: edit mode always counts as valid, and otherwise the
    /// base check decides. Calls made through a PanelBase reference still run the base version.
    /// </summary>
    public new bool ValidPanel()
    {
        if (ConstantObj.GetInstance().m_bEditMode)
            return true;

        return base.ValidPanel();
    }

    /// <summary>
    /// Opens the pause panel only outside edit mode.
    /// </summary>
    void OnClickedPause(object go = null, ClickEventArgs clickEvent = null)
    {
        if (!this.ValidPanel()) return;

        if (!ConstantObj.GetInstance().m_bEditMode)
            PanelManager.GetInstance().OnShowPausePanel(true);
    }

    /// <summary>
    /// Finds the clicked slot by comparing UIButton.current with itemButtons, then casts that
    /// slot's selected item index to InGameItems. Shuffle and Line run a board shuffle or a random
    /// line bomb; any other value does nothing. Clicks are ignored while the board is not idle.
    /// </summary>
    void OnClickedItem()
    {
        if (!this.ValidPanel()) return;
        if (!BoardController.GetInstance().IsIdle()) return;

        int selI = -1;
        for (int i = 0; i < 3; ++i)
        {
            if (UIButton.current == this.itemButtons[i])
            {
                selI = i;
                break;
            }
        }

        if (selI != -1)
        {
            int item = GameController.GetInstance().m_SelIndexes[selI];
            switch ((ConstantObj.InGameItems)item)
            {
                case ConstantObj.InGameItems.Shuffle:
                    BoardController.GetInstance().ShuffleCells(false);
                    break;
                case ConstantObj.InGameItems.Line:
                    BoardController.GetInstance().RandomLineBomb();
                    break;
            }
        }
    }

    /// <summary>
    /// The label text is chosen from noMovable and is set even when show is false.
    /// </summary>
    public void ShowShuffleLabel(bool show, bool noMovable = true)
    {
        if (noMovable)
            this.labelShuffle.GetComponent<UILabel>().text = "No Movable.\n\rShuffling...";
        else
            this.labelShuffle.GetComponent<UILabel>().text = "Shuffling...";

        this.labelShuffle.SetActive(show);
    }

    public void ShowAdd5Sec(bool show)
    {
        this.add5Sec.SetActive(show);
        // The animation restarts on every call, whether show is true or false.
        this.add5Sec.gameObject.GetComponent<AnimationEvent>().RestartAnimation();
    }
}
