/*
 * Shows a scrollable country list that is filled lazily. Awake creates one empty wrapper per row,
 * and each scroll-bar change creates, shows or hides the item prefab only for wrappers near the
 * view. Clicking an item sends its country code to GameController and closes the panel through
 * PanelManager, and each OnEnable springs the list to the player's current country.
 */
using UnityEngine;
using System.Collections;
using KeyValue = MapPreferences.MapPreferencesEnum;

public class CountryPanel : PanelBase
{
	private ClickEventButton btnCancel;
	private GameObject countryContainer;
	private Transform countryScroll;
	private UIPanel uiPanel;

	public GameObject m_pfCountryItem;
	public int m_ItemHeight = 64;

	int selectedIndex = -1;
	void Awake()
	{
		this.SetPanelType( PanelType.Country );

		this.btnCancel = GameObject.Find("CountryBtnCancel").GetComponent<ClickEventButton>();
		this.btnCancel.onClick += OnClickedClose;

		this.countryContainer = GameObject.Find("CountryContainer");
		this.countryScroll = this.countryContainer.transform.Find("CountryScrollView");
		this.uiPanel = this.countryScroll.GetComponent<UIPanel>();

		var scrollBar = this.countryContainer.transform.Find("CountryScrollBar").GetComponent<UIScrollBar>();
		EventDelegate.Add(scrollBar.onChange, onScrollBar_onChange);

		MakeCountryList();
	}
	
	void onScrollBar_onChange()
	{
		if (ValidPanel() == false) return;
		
		// The window spans one view height above and below the clip center, twice the visible
		// area. Example: center -600 and view height 400 give -200 to -1000, so wrapper 10 at y
		// -640 is inside.
		var centerPos = this.uiPanel.baseClipRegion.y + this.uiPanel.clipOffset.y;
		var topPos = centerPos + this.uiPanel.GetViewSize().y;
		var bottomPos = centerPos - this.uiPanel.GetViewSize().y;

		for (var i=0;i<249;i++)
		{
			var eachNode = this.countryScroll.GetChild(i);
			if (eachNode.localPosition.y < topPos && eachNode.localPosition.y > bottomPos )
			{
				// A wrapper gets its prefab the first time it enters the window; after that it is
				// only shown or hidden.
				if (eachNode.childCount > 0)
					eachNode.GetChild(0).gameObject.SetActive(true);
				else
					MakeCountryItem(eachNode.gameObject, i);
			}
			else
			{
				if (eachNode.childCount > 0)
					eachNode.GetChild(0).gameObject.SetActive(false);
			}
		}
	}

	void OnEnable()
	{
		StartCoroutine(ScrollToMyCountry());
	}

	void OnClickedClose(object sender = null, ClickEventArgs e = null)
	{
		if (ValidPanel() == false) return;

		this.Close();
	}

	void Close()
	{
		PanelManager.GetInstance().OnShowCountryPanel(false);
	}

	void OnClickedCountry(object sender = null, ClickEventArgs e = null)
	{
		if (ValidPanel() == false) return;

		// The index is the one MakeCountryItem stored in the button's data.
		this.selectedIndex = (int)e.data;
		GameController.GetInstance().SetCountry(ConstantObj.COUNTRY_CODE[this.selectedIndex], true);
		Close();
	}

	// 동적생성
	void MakeCountryItem(GameObject parentNode, int index)
	{
		var countryItem = NGUITools.AddChild(parentNode, this.m_pfCountryItem);
		var countryBtn = countryItem.GetComponent<ClickEventButton>();
		countryBtn.data = index;
		countryBtn.onClick += OnClickedCountry;

		// Sprite
		countryItem.GetComponentInChildren<UISprite>().spriteName = ConstantObj.COUNTRY_CODE[index];
		// COUNTRY_CODE and COUNTRY_NAME are read with the same index, so they must stay parallel.
		countryItem.GetComponentInChildren<UILabel>().text = ConstantObj.COUNTRY_NAME[index];
	}

	// 동적생성
	void MakeCountryList()
	{
		// Wrappers are built only once; row i sits at y = -i * m_ItemHeight, so with 64 row 3 is
		// at -192.
		if (this.countryScroll.childCount == 0)
		{
			for (int i = 0; i < 249; i++)
			{
				var itemWrapper = NGUITools.AddChild(this.countryScroll.gameObject, false);
				itemWrapper.AddComponent<UIWidget>();
				itemWrapper.name = "ItemWrapper" + i.ToString();
				itemWrapper.transform.localPosition = new Vector3(0, -1 * i * this.m_ItemHeight, 0);
			}
		}
	}

	IEnumerator ScrollToMyCountry()
	{
		// Waiting until the end of the frame lets wrapper positions settle before they are
		// measured.
		yield return new WaitForEndOfFrame();
		this.selectedIndex = System.Array.IndexOf(ConstantObj.COUNTRY_CODE,  GameController.GetInstance().country);
		if (this.selectedIndex >= 0)
		{
			var selectedItem = this.countryScroll.GetChild(this.selectedIndex);
			// The scroll origin in the item's local space is the offset that brings the item to
			// the origin; zeroing x and z keeps the spring vertical.
			var scrollPos = selectedItem.InverseTransformPoint(this.countryScroll.position);
			scrollPos.x = 0;
			scrollPos.z = 0;
			SpringPanel.Begin(this.countryScroll.gameObject, scrollPos, 6.0f);
		}
		yield return null;
	}
}
