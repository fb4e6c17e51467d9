/*
 * Shows the saved maps as a scrolling list of buttons, rebuilt each time the panel is enabled, and
 * loads the one clicked by its index in MapDataManager.mapFileList. In edit mode it hands the load
 * to MapEditorPanel.OnFileLoaded and hides itself; otherwise closing and loading go through
 * PanelManager. While scrolling only rows near the visible region stay active, and on enable the
 * view springs toward the selected row.
 */
using UnityEngine;
using System.Collections;







public class MapListPanel : PanelBase
{
	private static MapListPanel m_instance = null;

	ClickEventButton m_btnClose;
	GameObject m_MapListContainer;
	Transform m_MapListScroll;
	UIPanel m_uiPanelMapListScroll;
	public GameObject m_pfMapListItem;
	public int m_ItemHeight = 64;

	int m_nSelecteded = -1;
	/// <summary>
	/// Lowest row index the list scrolls to, set in Awake to half the rows that fit; e.g. a
	/// container 320 high with 64-high items fits 5 rows, giving 2.
	/// </summary>
	int m_nBeginTail = 1;		// by ItemHeight

	public static MapListPanel GetInstance()
	{
		if (m_instance == null) {
			m_instance = FindObjectOfType(typeof(MapListPanel)) as MapListPanel;
			if (  m_instance == null )
			{
				m_instance = new GameObject("MapListPanel").AddComponent<MapListPanel>();
			}
		}
		return m_instance;
	}
	
	public bool ValidPanel()
	{
		// Edit mode accepts every call; otherwise PanelBase decides.
		if ( ConstantObj.GetInstance().m_bEditMode )
			return true;
		return base.ValidPanel();
	}

	void Awake()
	{
		SetPanelType(PanelType.MapList);
		m_btnClose = GameObject.Find("MapListBtnCancel").GetComponent<ClickEventButton>();
		m_btnClose.onClick += OnClickedClose;
		m_MapListContainer = GameObject.Find("MapListContainer");
		m_MapListScroll = m_MapListContainer.transform.Find("MapListScrollView");
		m_uiPanelMapListScroll = m_MapListScroll.GetComponent<UIPanel>();
		UIScrollBar scrollBar = m_MapListContainer.transform.Find("MapListScrollBar").GetComponent<UIScrollBar>();
		EventDelegate.Add( scrollBar.onChange, new EventDelegate.Callback(onScrollBar_onChange) );

		int nVisibleRows = m_MapListContainer.GetComponent<UIWidget>().height / m_ItemHeight;
		m_nBeginTail = nVisibleRows / 2;
	}
	void OnEnable()
	{
		MakeMapList();

		m_nSelecteded = 0;
		StartCoroutine(ScrollToMyMapList());
	}
	void OnClickedClose(object obj = null, ClickEventArgs evt = null)
	{
		if (!ValidPanel()) return;
		if ( ConstantObj.GetInstance().m_bEditMode )
		{
			gameObject.SetActive(false);
			return;
		}
		PanelManager.GetInstance().OnShowMapListPanel(false);
	}
	
	void OnClickedMapList(object obj=null, ClickEventArgs evt=null)
	{
		if (!ValidPanel()) return;
		// evt.data holds the row index stored in MakeMapList, which is also the map's index for
		// LoadMapFile.
		m_nSelecteded = (int)evt.data;
		MapDataManager.GetInstance().LoadMapFile( m_nSelecteded );
		if ( ConstantObj.GetInstance().m_bEditMode )
		{
			MapEditorPanel.GetInstance().OnFileLoaded();
			gameObject.SetActive(false);
			return;
		}
		PanelManager.GetInstance().OnShowMapListPanel(false);
		PanelManager.GetInstance().OnShowInventoryPanel(true, false);
	}
	
	void onScrollBar_onChange()
	{
		if (!ValidPanel()) return;
		// pos is the centre of the clip region; rows within one view height above or below it stay
		// active and the rest are deactivated.
		float pos = m_uiPanelMapListScroll.clipOffset.y + m_uiPanelMapListScroll.baseClipRegion.y;
		float max = pos + m_uiPanelMapListScroll.GetViewSize().y;
		float min = pos - m_uiPanelMapListScroll.GetViewSize().y;
		for( int i=0; i<MapDataManager.mapFileList.Count; i++ )
		{
			Transform tr = m_MapListScroll.GetChild(i);
			tr.gameObject.SetActive(tr.localPosition.y < max && tr.localPosition.y > min);
		}
	}

	
	void MakeMapList()
	{
		ClearList();

		MapDataManager.LoadMapList();

		for( int i=0; i<MapDataManager.mapFileList.Count; i++ )
		{
			GameObject childObj = NGUITools.AddChild(m_MapListScroll.gameObject, m_pfMapListItem);
			ClickEventButton comp = childObj.GetComponent<ClickEventButton>();
			comp.data = i;
			comp.onClick += OnClickedMapList;

			UILabel labelMapListItem = childObj.GetComponentInChildren<UILabel>();
			labelMapListItem.text = MapDataManager.mapFileList[i];
			// Rows stack downwards m_ItemHeight apart, e.g. row 3 sits at y = -192 with the
			// default height of 64.
			childObj.transform.localPosition = new Vector3( 0, -1 * i * m_ItemHeight, 0 );
		}
	}
	void ClearList()
	{
		for( int i=0; i<m_MapListScroll.childCount; i++ )
		{
			// Destroy is deferred to the end of the frame, so old rows still count as children
			// while the new ones are added.
			Destroy( (m_MapListScroll.GetChild(i)).gameObject );
		}
	}
	
	IEnumerator ScrollToMyMapList()
	{
		// Waiting for the end of the frame lets the rows destroyed in ClearList leave the
		// hierarchy before childCount is read.
		yield return new WaitForEndOfFrame();
		if ( m_nSelecteded >= 0 && m_MapListScroll.childCount > m_nSelecteded )
		{
			// Never targets a row above m_nBeginTail, so the first rows stay near the top instead
			// of being centred; a shorter list targets its last row.
			Transform child = m_MapListScroll.GetChild(Mathf.Min(Mathf.Max(m_nSelecteded, m_nBeginTail), m_MapListScroll.childCount - 1));
			// The scroll view's position in the target row's local space becomes the SpringPanel
			// target, with strength 6; x and z are cleared so the view only moves vertically.
			Vector3 v3Pos = child.InverseTransformPoint(m_MapListScroll.position);
			v3Pos.x = 0;	v3Pos.z = 0;
			
			SpringPanel.Begin(m_MapListScroll.gameObject, v3Pos, 6);
		}
	}
}
