/*
 * Builds a purchase offer screen that shows one single item and one randomly chosen package
 * containing that item, then passes the player's choice to GameController. Awake looks up every
 * widget by name once and wires the buttons. Init must then be called with the item to offer: it
 * sets m_JustOneItem and m_PackageItem, fills text and sprite slots from the ConstantObj tables
 * and fills the price labels. FillItems2Or3 fills the multi-reward layouts for larger packages.
 * Each button handler checks ValidPanel, sends the chosen row index to GameController and closes
 * the panel through PanelManager.
 */
using UnityEngine;
using System.Collections.Generic;

public class PurchasePanel : PanelBase
{
    UIButton m_ButtonExit;
    UIButton m_ButtonPurchaseOne;
    UILabel m_LabelPriceOne;
    UIButton m_ButtonPurchasePackage;
    UILabel m_LabelPricePackage;
    UIButton m_ButtonTest0;
    UIButton m_ButtonTest1;
    /// <summary>
    /// Row index into the ConstantObj item tables for the single item on offer; -1 until Init picks
    /// one.
    /// </summary>
    int m_JustOneItem = -1;
    /// <summary>
    /// Row index of the offered package in the same tables; Init only picks from rows 7 through 27.
    /// </summary>
    int m_PackageItem = -1;
    /// <summary>
    /// Layout containers PurchaseItems0 to PurchaseItems3, indexed through ePANEL.ITEM0 to ITEM3:
    /// the single item, a one-reward package, a two-reward package and a three-reward package.
    /// </summary>
    GameObject[] m_Items = new GameObject[4];
    /// <summary>
    /// Seven display slots. ITEM0 is the single item and ITEM1 the one-reward package. ITEM2 and
    /// ITEM3 are the two icons in container ITEM2, and ITEM4 to ITEM6 are the three icons in
    /// container ITEM3. Slots ITEM2 to ITEM6 only get an icon and a count label.
    /// </summary>
    PurchaseItemPanel[] m_ePanels = new PurchaseItemPanel[7];

    public PurchasePanel() { }

    void Awake()
    { 
        SetPanelType(PanelType.Purchase);
        m_ButtonExit = GameObject.Find("PurchaseButtonExit").GetComponent<UIButton>();
        EventDelegate.Add(m_ButtonExit.onClick, new EventDelegate.Callback(OnClickedExit));
        m_ButtonPurchaseOne = GameObject.Find("PurchaseOneButton").GetComponent<UIButton>();
        EventDelegate.Add(m_ButtonPurchaseOne.onClick, new EventDelegate.Callback(OnClickedPurchaseOne));
        m_LabelPriceOne = m_ButtonPurchaseOne.transform.GetChild(0).GetComponent<UILabel>();
        m_ButtonPurchasePackage = GameObject.Find("PurchasePackageButton").GetComponent<UIButton>();
        EventDelegate.Add(m_ButtonPurchasePackage.onClick, new EventDelegate.Callback(OnClickedPurchasePackage));
        m_LabelPricePackage = m_ButtonPurchasePackage.transform.GetChild(0).GetComponent<UILabel>();
        // The two extra buttons are optional in the scene. When g_bIsIAP is set they are hidden;
        // otherwise they call PurchaseOk directly instead of BuyItem.
        GameObject pTestGO = null;
        pTestGO = GameObject.Find("PurchaseTest0");
        if (pTestGO)
        {
            if (ConstantObj.g_bIsIAP)
                pTestGO.SetActive(false);
            else
            {
                m_ButtonTest0 = pTestGO.GetComponent<UIButton>();
                EventDelegate.Add(m_ButtonTest0.onClick, new EventDelegate.Callback(OnClickedPurchaseTest0));
            }
        }
        pTestGO = GameObject.Find("PurchaseTest1");
        if (pTestGO)
        {
            if (ConstantObj.g_bIsIAP)
                pTestGO.SetActive(false);
            else
            {
                m_ButtonTest1 = pTestGO.GetComponent<UIButton>();
                EventDelegate.Add(m_ButtonTest1.onClick, new EventDelegate.Callback(OnClickedPurchaseTest1));
            }
        }
        // Every container must exist in the scene, since the lookups below use them directly.
        for (int i = 0; i < m_Items.Length; ++i)
            m_Items[i] = GameObject.Find("PurchaseItems" + i);
        for (int i = 0; i < 7; ++i)
            m_ePanels[i] = new PurchaseItemPanel();
        m_ePanels[(int)ePANEL.ITEM0].titleLabel = m_Items[0].transform.Find("Title").GetComponent<UILocalize>();
        m_ePanels[(int)ePANEL.ITEM0].titleLabelContent = m_Items[0].transform.Find("Title").GetComponent<UILabel>();
        m_ePanels[(int)ePANEL.ITEM0].boostLabel = m_Items[(int)ePANEL.ITEM0].transform.FindChild("Content").GetComponent<UILocalize>();
        m_ePanels[(int)ePANEL.ITEM0].boostLabelContent = m_Items[(int)ePANEL.ITEM0].transform.FindChild("Content").GetComponent<UILabel>();
        m_ePanels[(int)ePANEL.ITEM0].boostSprite = m_Items[(int)ePANEL.ITEM0].transform.FindChild("Icon").GetComponent<UISprite>();
        // The count label is taken as the first child of the icon sprite, the same for every slot.
        m_ePanels[(int)ePANEL.ITEM0].billStateLabel = m_ePanels[(int)ePANEL.ITEM0].boostSprite.transform.GetChild(0).GetComponent<UILabel>();

        m_ePanels[(int)ePANEL.ITEM1].titleLabel = m_Items[(int)ePANEL.ITEM1].transform.FindChild("Title").GetComponent<UILocalize>();
        m_ePanels[(int)ePANEL.ITEM1].titleLabelContent = m_Items[(int)ePANEL.ITEM1].transform.FindChild("Title").GetComponent<UILabel>();
        m_ePanels[(int)ePANEL.ITEM1].boostLabel = m_Items[(int)ePANEL.ITEM1].transform.FindChild("Content").GetComponent<UILocalize>();
        m_ePanels[(int)ePANEL.ITEM1].boostLabelContent = m_Items[(int)ePANEL.ITEM1].transform.FindChild("Content").GetComponent<UILabel>();
        m_ePanels[(int)ePANEL.ITEM1].boostSprite = m_Items[(int)ePANEL.ITEM1].transform.FindChild("Icon").GetComponent<UISprite>();
        m_ePanels[(int)ePANEL.ITEM1].billStateLabel = m_ePanels[(int)ePANEL.ITEM1].boostSprite.transform.GetChild(0).GetComponent<UILabel>();

        // Container ITEM2 holds two icons (Icon1, Icon2) and container ITEM3 holds three (Icon1 to
        // Icon3), so slot index and container index no longer match from here on.
        m_ePanels[(int)ePANEL.ITEM2].boostSprite = m_Items[(int)ePANEL.ITEM2].transform.FindChild("Icon1").GetComponent<UISprite>();
        m_ePanels[(int)ePANEL.ITEM2].billStateLabel = m_ePanels[(int)ePANEL.ITEM2].boostSprite.transform.GetChild(0).GetComponent<UILabel>();
        m_ePanels[(int)ePANEL.ITEM3].boostSprite = m_Items[(int)ePANEL.ITEM2].transform.FindChild("Icon2").GetComponent<UISprite>();
        m_ePanels[(int)ePANEL.ITEM3].billStateLabel = m_ePanels[(int)ePANEL.ITEM3].boostSprite.transform.GetChild(0).GetComponent<UILabel>();

        m_ePanels[(int)ePANEL.ITEM4].boostSprite = m_Items[(int)ePANEL.ITEM3].transform.FindChild("Icon1").GetComponent<UISprite>();
        m_ePanels[(int)ePANEL.ITEM4].billStateLabel = m_ePanels[(int)ePANEL.ITEM4].boostSprite.transform.GetChild(0).GetComponent<UILabel>();
        m_ePanels[(int)ePANEL.ITEM5].boostSprite = m_Items[(int)ePANEL.ITEM3].transform.FindChild("Icon2").GetComponent<UISprite>();
        m_ePanels[(int)ePANEL.ITEM5].billStateLabel = m_ePanels[(int)ePANEL.ITEM5].boostSprite.transform.GetChild(0).GetComponent<UILabel>();
        m_ePanels[(int)ePANEL.ITEM6].boostSprite = m_Items[(int)ePANEL.ITEM3].transform.FindChild("Icon3").GetComponent<UISprite>();
        m_ePanels[(int)ePANEL.ITEM6].billStateLabel = m_ePanels[(int)ePANEL.ITEM6].boostSprite.transform.GetChild(0).GetComponent<UILabel>();
    }

    /// <summary>
    /// Collects up to vList.Length reward columns (0 to 6) with a positive count in the package
    /// row, then shows their sprites and counts in the matching slots.
    /// </summary>
    void FillItems2Or3(int[] vList)
    {
        // -1 marks a free slot; the checks below rely on it.
        for (int i = 0; i < vList.Length; ++i)
            vList[i] = -1;
        bool bReady = false;
        // Each positive column goes into the first free slot. A row with counts in columns 1, 3
        // and 4 and two slots gives [1, 3].
        for (int i = 0; i < 7 && !bReady; ++i)
        {
            if (ConstantObj.g_nItemRewords[m_PackageItem, i] > 0)
            {
                for (int j = 0; j < vList.Length; ++j)
                {
                    if (vList[j] == -1)
                    {
                        vList[j] = i;
                        // Filling the last slot ends the outer scan, so rewards beyond the slot
                        // count are ignored.
                        if (j == vList.Length - 1)
                            bReady = true;
                        break;
                    }
                }
            }
        }
        // If any slot is still -1, the package has fewer rewards than slots. The method then
        // returns without touching the display, leaving the previous icons and counts.
        for (int j = vList.Length - 1; j >= 0; --j)
        {
            if (vList[j] == -1)
                return;
        }
        // Two rewards start at slot ITEM2, three at slot ITEM4. vList[i] is the reward column,
        // used for both the inventory sprite and the count in the package row.
        int iRewardStart = vList.Length == 2 ? (int)ePANEL.ITEM2 : (int)ePANEL.ITEM4;
        for (int i = 0; i < vList.Length; ++i)
        {
            m_ePanels[i + iRewardStart].boostSprite.spriteName = PanelManager.GetInstance().inventoryList[vList[i]].spriteName;
            m_ePanels[i + iRewardStart].billStateLabel.text = ConstantObj.g_nItemRewords[m_PackageItem, vList[i]].ToString();
        }
    }

    /// <summary>
    /// Picks the single item and a package that contains it, requests both prices, fills the labels
    /// and shows the layout that matches the package size.
    /// </summary>
    public void Init(bool bPurchase, int nItem = -1)
    {
        m_JustOneItem = -1;
        m_PackageItem = -1;
        // A purchase request offers row 0; otherwise the in-game item type is mapped to its table
        // row.
        if (bPurchase)
            m_JustOneItem = 0;
        else switch((ConstantObj.InGameItems)nItem)
        {
        case ConstantObj.InGameItems.Shuffle: m_JustOneItem = (int)ePANEL.ITEM1;  break;
        case ConstantObj.InGameItems.Line: m_JustOneItem = (int)ePANEL.ITEM5; break;
        case ConstantObj.InGameItems.Combo: m_JustOneItem = (int)ePANEL.ITEM3; break;
        case ConstantObj.InGameItems.Hint: m_JustOneItem = (int)ePANEL.ITEM4; break;
        case ConstantObj.InGameItems.Time: m_JustOneItem = (int)ePANEL.ITEM2; break;
        case ConstantObj.InGameItems.Box: m_JustOneItem = (int)ePANEL.ITEM6; break;
        // An item type outside the six mapped values leaves both indices at -1 and returns before
        // any label, price or package is set.
        default:
        return;
        }
        GameController.GetInstance().RetriveItemPrice(m_JustOneItem);
        m_ePanels[(int)ePANEL.ITEM0].titleLabel.key = ConstantObj.g_sItemNames[m_JustOneItem];
        m_ePanels[(int)ePANEL.ITEM0].titleLabelContent.text = Localization.Get(m_ePanels[(int)ePANEL.ITEM0].titleLabel.key);
        m_ePanels[(int)ePANEL.ITEM0].boostLabel.key = ConstantObj.g_sHelpMessage[m_JustOneItem];
        m_ePanels[(int)ePANEL.ITEM0].boostLabelContent.text = Localization.Get(m_ePanels[(int)ePANEL.ITEM0].boostLabel.key);
        m_ePanels[(int)ePANEL.ITEM0].boostSprite.spriteName = PanelManager.GetInstance().inventoryList[m_JustOneItem].spriteName;
        // The single item's count is the diagonal entry, with row and column both m_JustOneItem.
        m_ePanels[(int)ePANEL.ITEM0].billStateLabel.text = ConstantObj.g_nItemRewords[m_JustOneItem, m_JustOneItem].ToString();
        List<int> vPackageItems = new List<int>();
        // Rows 7 to 27 are packages; any package with a positive count in this item's column is a
        // candidate.
        for (int i = 7; i < 28; ++i) {
            if (ConstantObj.g_nItemRewords[i, m_JustOneItem] > 0)
                vPackageItems.Add(i);
        }
        // Random.Range with int bounds excludes the upper bound, so the pick is from list
        // positions 1 to Count - 2. With five candidates it picks position 1, 2 or 3.
        m_PackageItem = vPackageItems[Random.Range(1, vPackageItems.Count - 1)];
        GameController.GetInstance().RetriveItemPrice(m_PackageItem);
        if (m_PackageItem < 7)
            return;
        // Package rows 7 to 12 get the one-reward layout, 13 to 20 the two-reward layout and 21 to
        // 27 the three-reward layout. The matching container is shown and the other two are
        // hidden.
        if (m_PackageItem < 13)
        {
            m_Items[(int)ePANEL.ITEM1].SetActive(true);
            m_Items[(int)ePANEL.ITEM2].SetActive(false);
            m_Items[(int)ePANEL.ITEM3].SetActive(false);
            m_ePanels[(int)ePANEL.ITEM1].titleLabel.key = ConstantObj.g_sItemNames[m_PackageItem];
            m_ePanels[(int)ePANEL.ITEM1].titleLabelContent.text = Localization.Get(m_ePanels[(int)ePANEL.ITEM1].titleLabel.key);
            m_ePanels[(int)ePANEL.ITEM1].boostLabel.key = ConstantObj.g_sHelpMessage[m_PackageItem];
            m_ePanels[(int)ePANEL.ITEM1].boostLabelContent.text = Localization.Get(m_ePanels[(int)ePANEL.ITEM1].boostLabel.key);
            // The icon uses the single item's sprite, and the count reads the package row at the
            // single item's column.
            m_ePanels[(int)ePANEL.ITEM1].boostSprite.spriteName = PanelManager.GetInstance().inventoryList[m_JustOneItem].spriteName;
            m_ePanels[(int)ePANEL.ITEM1].billStateLabel.text = ConstantObj.g_nItemRewords[m_PackageItem, m_JustOneItem].ToString();
        }
        else if (m_PackageItem < 21)
        {
            m_Items[(int)ePANEL.ITEM1].SetActive(false);
            m_Items[(int)ePANEL.ITEM2].SetActive(true);
            m_Items[(int)ePANEL.ITEM3].SetActive(false);
            int[] vReward2 = new int[2];
            FillItems2Or3(vReward2);
        }
        else
        {
            m_Items[(int)ePANEL.ITEM1].SetActive(false);
            m_Items[(int)ePANEL.ITEM2].SetActive(false);
            m_Items[(int)ePANEL.ITEM3].SetActive(true);
            int[] vReward3 = new int[3];
            FillItems2Or3(vReward3);
        }
        // Price labels read priceList by the two row indices, so both must be set first.
        // FillItemPrice is public and can be called again to refresh them.
        FillItemPrice();
    }

    public void FillItemPrice()
    {
        m_LabelPriceOne.text = ConstantObj.priceList[m_JustOneItem];
        m_LabelPricePackage.text = ConstantObj.priceList[m_PackageItem];
    }

    /// <summary>
    /// Reports the single item as bought through PurchaseOk rather than starting a purchase through
    /// BuyItem, then closes the panel.
    /// </summary>
    void OnClickedPurchaseTest0()
    {
        if (!ValidPanel()) return;
        GameController.GetInstance().PurchaseOk(m_JustOneItem);
        OnClickedExit();
    }

    void OnClickedPurchaseTest1()
    {
        if (!ValidPanel()) return;
        GameController.GetInstance().PurchaseOk(m_PackageItem);
        OnClickedExit();
    }

    /// <summary>
    /// Starts the purchase for the single item and closes the panel straight away; this handler
    /// does not wait for a result.
    /// </summary>
    void OnClickedPurchaseOne() {
        if (!ValidPanel()) return;
        GameController.GetInstance().BuyItem(m_JustOneItem);
        OnClickedExit();
    }

    void OnClickedPurchasePackage()
    {
        if (!ValidPanel()) return;
        GameController.GetInstance().BuyItem(m_PackageItem);
        OnClickedExit();
    }

    /// <summary>
    /// Every handler ends here, so ValidPanel is checked again before PanelManager hides the panel.
    /// </summary>
    void OnClickedExit()
    {
        if (!ValidPanel()) return;
        PanelManager.GetInstance().OnShowPurchasePanel(false);
    }
}
