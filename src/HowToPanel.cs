/*
 * Pages through a How To sequence. Awake collects each child of HowToBGs as one page, OnEnable
 * returns to the first page, and Next advances one page at a time. On the last page the End button
 * replaces Next, and End, like Close, asks the panel manager to hide the panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class HowToPanel : PanelBase
{
    private UIButton btnClose;
    private UIButton btnNext;
    private UIButton btnEnd;

    private List<GameObject> bgs = new List<GameObject>();
    /// <summary>
    /// Page count, read once from HowToBGs.childCount in Awake.
    /// </summary>
    private int bgCount = 0;
    private int curIndex = 0;

    public HowToPanel()
    {
    }

    private void Awake()
    {
        SetPanelType(PanelType.HowTo);

        this.btnClose = GameObject.Find("HowToBtnClose").GetComponent<UIButton>();
        EventDelegate.Add(this.btnClose.onClick, this.OnClickedClose);

        this.btnEnd = GameObject.Find("HowToBtnEnd").GetComponent<UIButton>();
        EventDelegate.Add(this.btnEnd.onClick, this.OnClickedClose);

        this.btnNext = GameObject.Find("HowToBtnNext").GetComponent<UIButton>();
        EventDelegate.Add(this.btnNext.onClick, this.OnClickedNext);

        Transform bgRoot = GameObject.Find("HowToBGs").transform;
        this.bgCount = bgRoot.childCount;
        for (int i = 0; i < this.bgCount; ++i)
            this.bgs.Add(bgRoot.GetChild(i).gameObject);
    }

    private void OnEnable()
    {
        // Every re-show starts again from the first page.
        this.curIndex = 0;
        this.ShowBG();
    }

    private void OnClickedClose()
    {
        if (!this.ValidPanel()) return;
        PanelManager.GetInstance().OnShowHowToPanel(false);
    }

    private void OnClickedNext()
    {
        if (!this.ValidPanel()) return;
        // Stays on the last page; with 3 pages, curIndex stops at 2.
        if (this.curIndex + 1 < this.bgCount)
        {
            ++this.curIndex;
            this.ShowBG();
        }
    }

    /// <summary>
    /// Shows only the current page. When curIndex + 1 equals bgCount, for example page index 2 of
    /// 3, End replaces Next.
    /// </summary>
    private void ShowBG()
    {
        for (int i = 0; i < this.bgCount; ++i)
        {
            if (i == this.curIndex)
                this.bgs[i].SetActive(true);
            else
                this.bgs[i].SetActive(false);
        }

        if (this.curIndex + 1 == this.bgCount)
        {
            this.btnEnd.gameObject.SetActive(true);
            this.btnNext.gameObject.SetActive(false);
        }
        else
        {
            this.btnEnd.gameObject.SetActive(false);
            this.btnNext.gameObject.SetActive(true);
        }
    }
}
