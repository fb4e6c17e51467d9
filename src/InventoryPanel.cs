/*
 * Lets the player put up to three items into pre-game slots before starting a stage. Fixed-type
 * items are picked with button clicks and stack with a count; other types are picked by switching
 * their toggle on or off, one unit each. Every change recomputes the displayed stock from
 * HttpSocket's item counts minus what the slots hold. Start copies the slot indexes and amounts
 * into GameController and then starts a new stage.
 */
using UnityEngine;

public class InventoryPanel : PanelBase
{
    private UIButton btnBack;
    private UIButton btnStart;

    private UnityEngine.GameObject onlineRoot;
    private UnityEngine.GameObject offlineRoot;

    private UISprite[] itemIcons = new UISprite[6];
    private UIButton[] itemButtons = new UIButton[6];
    private UIToggle[] itemToggles = new UIToggle[6];
    private UIButton[] purchaseButtons = new UIButton[6];
    private UILabel[] itemCountLabels = new UILabel[6];
    private UnityEngine.GameObject[] explainItems = new UnityEngine.GameObject[6];
    private UISprite explainIcon;
    /// <summary>
    /// Displayed stock per item; only the first six entries are written here.
    /// </summary>
    public int[] itemCounts = new int[20];
    /// <summary>
    /// False while InitShow rebuilds state, so every handler ignores the toggle onChange events
    /// that the rebuild fires.
    /// </summary>
    private bool isReady = false;

    private UnityEngine.GameObject[] selectedItems = new UnityEngine.GameObject[3];
    private UIButton[] selectedButtons = new UIButton[3];
    private UnityEngine.GameObject[] selectedCountObjs = new UnityEngine.GameObject[3];
    private UILabel[] selectedCountLabels = new UILabel[3];
    /// <summary>
    /// For each slot, the chosen item index (0 to 5) or -1 when the slot is empty; itemAmounts
    /// holds how many of that item the slot holds.
    /// </summary>
    private int[] itemIndexes = new int[3] { -1, -1, -1 };
    private int[] itemAmounts = new int[3];

    public InventoryPanel()
    {
    }

    private void Awake()
    {
        SetPanelType(PanelType.Inventory);

        this.btnBack = GameObject.Find("InvenBtnBack").GetComponent<UIButton>();
        EventDelegate.Add(this.btnBack.onClick, this.OnClickedClose);

        this.btnStart = GameObject.Find("InvenBtnStart").GetComponent<UIButton>();
        EventDelegate.Add(this.btnStart.onClick, this.OnClickedStart);

        this.onlineRoot = GameObject.Find("InventoryOnline");
        this.offlineRoot = GameObject.Find("InventoryOffline");

        for (int i = 0; i < 6; ++i)
        {
            this.itemIcons[i] = GameObject.Find("InvenIcon" + i).GetComponent<UISprite>();
            this.itemIcons[i].gameObject.SetActive(false);

            GameObject toggleObj = GameObject.Find("InvenToggle" + i);
            this.itemButtons[i] = toggleObj.GetComponent<UIButton>();
            EventDelegate.Add(this.itemButtons[i].onClick, this.OnClickedItem);

            this.itemToggles[i] = toggleObj.GetComponent<UIToggle>();
            EventDelegate.Add(this.itemToggles[i].onChange, this.OnClickedItemToggles);

            // Each toggle object carries its own PurchaseButton and Label children.
            this.purchaseButtons[i] = toggleObj.transform.FindChild("PurchaseButton").GetComponent<UIButton>();
            EventDelegate.Add(this.purchaseButtons[i].onClick, this.OnClickedPurchase);

            this.itemCountLabels[i] = toggleObj.transform.FindChild("Label").GetComponent<UILabel>();

            // Explain objects are numbered from 1, so item i maps to InvenExplainItem plus (i +
            // 1).
            this.explainItems[i] = GameObject.Find("InvenExplainItem" + (i + 1));
            this.explainItems[i].SetActive(false);
        }

        this.explainIcon = GameObject.Find("InvenExplainIcon").GetComponent<UISprite>();

        for (int i = 0; i < 3; ++i)
        {
            this.selectedItems[i] = GameObject.Find("InvenSelectedItem" + i);
            this.selectedButtons[i] = this.selectedItems[i].GetComponent<UIButton>();
            EventDelegate.Add(this.selectedButtons[i].onClick, this.OnClickedSelected);

            this.selectedCountObjs[i] = this.selectedItems[i].transform.GetChild(0).gameObject;
            // The count label sits below the slot's first child.
            this.selectedCountLabels[i] = this.selectedCountObjs[i].GetComponentInChildren<UILabel>();
            this.selectedItems[i].SetActive(false);
        }
    }

    /// <summary>
    /// A normal show (bonus false) resets the slots and toggles; with bonus true the current
    /// selection is kept and only the stock is refreshed against it.
    /// </summary>
    public void InitShow(bool bonus = false)
    {
        this.isReady = false;

        this.UpdateItemCounts(!bonus);

        this.isReady = true;
    }

    /// <summary>
    /// When logged in with items, stock is copied from m_Items. When isInit is false, each slot's
    /// amount is then subtracted, so the labels show what remains: 5 owned with 2 in a slot shows
    /// 3. When logged in without items, every stock is 0. Offline, the offline root is shown and
    /// the slot indexes and amounts are cleared.
    /// </summary>
    private void UpdateItemCounts(bool isInit)
    {
        if (HttpSocket.GetInstance().isLogin)
        {
            this.onlineRoot.SetActive(true);
            this.offlineRoot.SetActive(false);

            if (HttpSocket.GetInstance().m_bHasItem)
            {
                for (var i = 0; i < 6; ++i)
                {
                    this.itemCounts[i] = HttpSocket.GetInstance().m_Items[i];
                }

                if (!isInit)
                {
                    for (var i = 0; i < 3; ++i)
                    {
                        if (this.itemIndexes[i] == -1)
                            continue;

                        this.itemCounts[this.itemIndexes[i]] -= this.itemAmounts[i];
                    }
                }
            }
            else
            {
                for (var i = 0; i < 6; ++i)
                {
                    this.itemCounts[i] = 0;
                }
            }

            for (var i = 0; i < 6; ++i)
            {
                this.itemCountLabels[i].text = this.itemCounts[i].ToString();
            }

            // Slots are cleared only on init; since this runs after the labels are written, the
            // labels already show the full stock.
            if (isInit)
            {
                for (var i = 0; i < 3; ++i)
                {
                    this.itemIndexes[i] = -1;
                    this.itemAmounts[i] = 0;
                    this.selectedItems[i].SetActive(false);
                }

                // Reset UIToggle.value to false
                for (var i = 0; i < 6; ++i)
                {
                    this.itemToggles[i].value = false;
                }
            }
        }
        else
        {
            this.onlineRoot.SetActive(false);
            this.offlineRoot.SetActive(true);

            // If offline mode, reset UIToggles and empty the slots
            for (var i = 0; i < 6; ++i)
            {
                this.itemToggles[i].value = false;
            }
            for (var i = 0; i < 3; ++i)
            {
                this.itemIndexes[i] = -1;
                this.itemAmounts[i] = 0;
            }
        }
    }

    // clicked events

    private void OnClickedClose()
    {
        if (!this.ValidPanel()) return;
        PanelManager.GetInstance().OnShowInventoryPanel(false, false);
    }

    /// <summary>
    /// With hp at 0, the purchase panel opens instead of a stage. Otherwise all six starting counts
    /// are zeroed first, so items in no slot start at 0. Each slot then writes its index to
    /// m_SelIndexes and its amount to m_StartingItems, which GamePanel.RepaintItems later reads.
    /// </summary>
    private void OnClickedStart()
    {
        if (!this.ValidPanel()) return;
        SoundManager.GetInstance().PlaySound(true, Sounds.Sounds_Cell_ui, false, 1.0f, 1.0f, true);

        // Insufficient stars then show the purchase panel
        if (PlayerData.GetInstance().hp == 0)
        {
            PanelManager.GetInstance().OnShowPurchasePanel(true, true, -1);
        }
        else
        {
            // Set inven info
            for (int i = 0; i < 6; ++i)
                GameController.GetInstance().m_StartingItems[i] = 0;
            for (int i = 0; i < 3; ++i)
            {
                GameController.GetInstance().m_SelIndexes[i] = this.itemIndexes[i];

                if (this.itemIndexes[i] == -1)
                    continue;
                else
                    GameController.GetInstance().m_StartingItems[this.itemIndexes[i]] = this.itemAmounts[i];
            }

            // m_bVer3 selects NewStage4Map instead of NewStage.
            if (!ConstantObj.GetInstance().m_bVer3)
                BoardController.GetInstance().NewStage();
            else
                BoardController.GetInstance().NewStage4Map();
        }
    }

    /// <summary>
    /// Handles clicks on Fixed-type items only; OnClickedItemToggles drives the other types. The
    /// chosen slot gains one unit, capped at ConstantObj.MaxItemCounts. Once its amount reaches the
    /// owned count in m_Items, the purchase panel opens instead: with 2 owned, the third click
    /// opens it. When all three slots hold other items, the toggle is switched off.
    /// </summary>
    private void OnClickedItem()
    {
        if (!this.ValidPanel()) return;
        if (!this.isReady) return;
        
        int selI = -1;
        // find index..
        for (int i = 0; i < 6; ++i)
        {
            if (UIButton.current == this.itemButtons[i])
            {
                selI = i;
                break;
            }                
        }

        if (selI != -1 && ConstantObj.ItemTypes[selI] == ConstantObj.InGameItemTypes.Fixed)
        {
            for (int i = 0; i < 6; ++i)
                this.explainItems[i].SetActive((i == selI));

            this.explainIcon.spriteName = this.itemIcons[selI].spriteName;

            int emptySlot = -1;
            // The slot already holding this item is chosen, else the first empty slot, so an item
            // never takes two slots.
            for (int i = 0; i < 3; ++i)
            {
                // Find the slot already holding this item or the first empty slot
                if (this.itemIndexes[i] == selI || (this.itemIndexes[i] == -1 && emptySlot == -1))
                {
                    // There is no break, so a later slot already holding the item overrides an
                    // earlier empty one: indexes {-1, 4, -1} with selI 4 end at slot 1.
                    emptySlot = i;
                }
            }

            if (emptySlot != -1)
            {
                // Add more 1 pieces
                if (this.itemAmounts[emptySlot] >= HttpSocket.GetInstance().m_Items[selI])
                {
                    this.PurchaseItem(selI);
                    return;
                }
                else
                {
                    this.selectedItems[emptySlot].SetActive(true);
                    this.selectedButtons[emptySlot].normalSprite = this.selectedButtons[emptySlot].hoverSprite = this.selectedButtons[emptySlot].pressedSprite = this.selectedButtons[emptySlot].disabledSprite = this.itemIcons[selI].spriteName;
                    this.selectedCountObjs[emptySlot].SetActive(true);
                    if (this.itemAmounts[emptySlot] < ConstantObj.MaxItemCounts[selI])
                        this.itemAmounts[emptySlot]++;
                    this.selectedCountLabels[emptySlot].text = this.itemAmounts[emptySlot].ToString();

                    this.itemIndexes[emptySlot] = selI;

                    // OnClickedItemToggles returns before touching any slot for a Fixed item, so
                    // setting the toggle here does not add a second pick.
                    this.itemToggles[selI].value = true;
                }
            }
            else
                this.itemToggles[selI].value = false;

            // Recomputes the stock labels so the picked unit no longer shows as available.
            this.UpdateItemCounts(false);
        }
    }

    /// <summary>
    /// Reacts to toggle changes for non-Fixed items, and for any changed toggle first shows that
    /// item's explain panel. Switching on puts the item into a slot with amount 1 and no count
    /// label; switching off frees the slot that holds it.
    /// </summary>
    private void OnClickedItemToggles()
    {
        if (!this.ValidPanel()) return;
        if (!this.isReady) return;

        int selI = -1;
        // find index..
        for (int i = 0; i < 6; ++i)
        {
            if (UIToggle.current == this.itemToggles[i])
            {
                selI = i;

                this.explainItems[i].SetActive(true);
                this.explainIcon.spriteName = this.itemIcons[selI].spriteName;
            }
            else
            {
                this.explainItems[i].SetActive(false);
            }
        }

        if (selI == -1 || ConstantObj.ItemTypes[selI] == ConstantObj.InGameItemTypes.Fixed)
            return;

        // checking toggle state
        if (UIToggle.current.value)
        {
            // Stops at the first match, so an earlier empty slot is taken even when a later slot
            // already holds the item.
            int emptySlot = -1;
            for (int i = 0; i < 3; ++i)
            {
                // Find an empty slot or the slot already holding this item
                if (this.itemIndexes[i] == -1 || this.itemIndexes[i] == selI)
                {
                    emptySlot = i;
                    break;
                }
            }

            if (emptySlot != -1)
            {
                // Even one pick needs stock; with 0 owned the toggle goes off and the purchase
                // prompt opens.
                if (this.itemAmounts[emptySlot] >= HttpSocket.GetInstance().m_Items[selI])
                {
                    UIToggle.current.value = false;
                    this.PurchaseItem(selI);
                    return;
                }

                this.selectedItems[emptySlot].SetActive(true);
                this.selectedButtons[emptySlot].normalSprite = this.selectedButtons[emptySlot].hoverSprite = this.selectedButtons[emptySlot].pressedSprite = this.selectedButtons[emptySlot].disabledSprite = this.itemIcons[selI].spriteName;
                this.selectedCountObjs[emptySlot].SetActive(false);
                this.itemIndexes[emptySlot] = selI;
                this.itemAmounts[emptySlot] = 1;

                UIToggle.current.value = true;
            }
            else
                UIToggle.current.value = false;
        }
        else
        {
            // Only a slot holding this item is cleared; nothing changes if no slot holds it.
            int emptySlot = -1;
            for (int i = 0; i < 3; ++i)
            {
                if (this.itemIndexes[i] == selI)
                {
                    emptySlot = i;
                    break;
                }
            }

            if (emptySlot != -1)
            {
                this.selectedItems[emptySlot].SetActive(false);
                this.itemIndexes[emptySlot] = -1;
                this.itemAmounts[emptySlot] = 0;
            }
        }

        this.UpdateItemCounts(false);
	}

    /// <summary>
    /// A click on a filled slot takes one unit off a Fixed item, so 2 becomes 1 and the label
    /// updates. At 0 the slot is freed and its toggle switched off. A non-Fixed item is removed at
    /// once.
    /// </summary>
    private void OnClickedSelected()
    {
        if (!this.ValidPanel()) return;
        if (!this.isReady) return;

        int selI = -1;
        // find index..
        for (int i = 0; i < 3; ++i)
        {
            if (UIButton.current == this.selectedButtons[i])
            {
                selI = i;
                break;
            }
        }

        int it = this.itemIndexes[selI];

        if (ConstantObj.ItemTypes[it] == ConstantObj.InGameItemTypes.Fixed)
        {
            if (this.itemAmounts[selI] > 0)
            {
                // remove an item
                if ((--(this.itemAmounts[selI])) == 0)
                {
                    this.selectedItems[selI].SetActive(false);
                    this.itemIndexes[selI] = -1;
                    // Reset UIToggle.value to false
                    this.itemToggles[it].value = false;
                }
                else
                {
                    this.selectedCountLabels[selI].text = this.itemAmounts[selI].ToString();
                }
            }

        }
        else
        {
            // remove an icon
            this.selectedItems[selI].SetActive(false);
            this.itemIndexes[selI] = -1;
            this.itemAmounts[selI] = 0;
            // Reset UIToggle.value to false
            this.itemToggles[it].value = false;
        }

        this.UpdateItemCounts(false);
    }

    /// <summary>
    /// Each toggle's own purchase button opens the purchase panel for that item index.
    /// </summary>
    private void OnClickedPurchase()
    {
        // 1. check
        if (!this.ValidPanel()) return;
        if (!this.isReady) return;

        // 2. find index and purchase item
        for (int i = 0; i < 6; ++i)
        {
            if (UIButton.current == this.purchaseButtons[i])
            {
                this.PurchaseItem(i);
                break;
            }
        }
    }

    /// <summary>
    /// Used by the purchase buttons and by both pick handlers when a slot's amount reaches the
    /// owned stock.
    /// </summary>
    private void PurchaseItem(int itemIndex)
    {
        PanelManager.GetInstance().OnShowPurchasePanel(true, false, itemIndex);
    }
}
