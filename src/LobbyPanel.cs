/*
 * Runs the lobby screen. Awake finds every widget by its scene object name and hooks up the click
 * handlers. After that, Update refreshes the life/time labels and the two rank-tab buttons each
 * frame from GameController. MakeRanks fills up to ten ranking rows when HttpSocket reports both
 * login and a completed save; otherwise it shows a single offline row with the player's own data.
 * Each filled row starts a DownPic coroutine that can swap its placeholder sprite for a downloaded
 * picture. Most buttons open other panels through PanelManager, and optional test buttons drive
 * FacebookManager and FileManager.
 */
using UnityEngine;
using System.Collections;

public class LobbyPanel : PanelBase {
	// UI buttons
	private UIButton 	m_Button_Exit = null;
	private UIButton 	m_Button_Notice = null;
	private UIButton 	m_Button_Option = null;
	private UIButton 	m_Button_Start = null;
	private UIButton 	m_Button_Top10 = null;
	private UIButton 	m_Button_MyRanking = null;
	private UIButton 	m_Button_Roulette = null;
	private UIButton 	m_Button_StingPlus = null;
	
	// UI components
	private GameObject 	m_ObjectRankContainer;
	private GameObject 	m_ObjectScrollView;
	private GameObject	m_ObjectNoNet;
	
	/// <summary>
	/// Three sprites found under "RankStones" as Top1, Top2 and Top3; Awake hides them and nothing
	/// else in this class shows them again.
	/// </summary>
	private UISprite[]	m_UIsprite_RankStones = new UISprite[3];

	/// <summary>
	/// Row arrays are indexed by the row's position among the scroll view's children, not by rank;
	/// slots beyond the child count stay null.
	/// </summary>
	private GameObject[] m_ObjectRank = new GameObject[10];
	private UILabel[]	m_UILabel_Rank = new UILabel[10];
	private UISprite[]	m_UIsprite_Rank = new UISprite[10];
	private UISprite[]	m_UIsprite_Flag = new UISprite[10];
	private UILabel[]	m_UILabel_Name = new UILabel[10];
	private UILabel[]	m_UILabel_Score = new UILabel[10];

	private UILabel[]	m_UILabel_RankLevel = new UILabel[10];
	private UISprite[]	m_UISprite_ID = new UISprite[10];
	private UITexture[]	m_UIImg_ID = new UITexture[10];

	// for mine
	private UISprite	m_UISprite_PlayerFlag;
	private UILabel		m_UILabel_PlayerName;
	private UILabel		m_UILabel_PlayerScore;

	private UILabel		m_UILabel_Level;
	private UILabel		m_UILabel_Exp;
	private UIProgressBar m_UIProgress_Exp;
	private UILabel		m_UILabel_Life;
	private UILabel		m_UILabel_Time;


	// Button of Test
	private UIButton 	m_Button_Test2 = null;
	private UIButton 	m_Button_Test3 = null;
	private UIButton 	m_Button_Test4 = null;
	private UIButton 	m_Button_Test5 = null;
	private UIButton 	m_Button_Test6 = null;
	private UIButton 	m_Button_Test7 = null;
	private UIButton 	m_Button_Test8 = null;
	private UIButton 	m_Button_Test9 = null;
	private UIButton 	m_Button_Test10 = null;
	
	/// <summary>
	/// Set only as the last step of Awake, so OnEnable refreshes nothing until every required
	/// widget has been looked up.
	/// </summary>
	private bool		m_bInit = false;
	
	/// <summary>
	/// Holds the last tab the player clicked and is passed to SwitchTopRank; the tab visuals come
	/// from GameController.IsTopRank instead.
	/// </summary>
	private bool		m_bMyTop10 = false;
	
	
	/// <summary>
	/// GameObject.Find only returns active objects, so every required name below must exist and be
	/// active when Awake runs, or the following GetComponent call fails.
	/// </summary>
	void Awake() 
	{
		SetPanelType(PanelType.Lobby);

		m_Button_Exit = GameObject.Find("LobbyBtnExit").GetComponent<UIButton>();
		EventDelegate.Add(m_Button_Exit.onClick, OnClickedBtnExit);

		m_Button_Notice = GameObject.Find("LobbyBtnNotice").GetComponent<UIButton>();
		EventDelegate.Add(m_Button_Notice.onClick, OnClickedBtnNotice);

		m_Button_Option = GameObject.Find("LobbyBtnOption").GetComponent<UIButton>();
		EventDelegate.Add(m_Button_Option.onClick, OnClickedBtnOption);
		
		m_Button_Start = GameObject.Find("LobbyBtnStart").GetComponent<UIButton>();
		EventDelegate.Add(m_Button_Start.onClick, OnClickedBtnStart);
	
		m_Button_Top10 = GameObject.Find("LobbyBtnTop10").GetComponent<UIButton>();
		EventDelegate.Add(m_Button_Top10.onClick, OnClickedTop10);
	
		m_Button_MyRanking = GameObject.Find("LobbyBtnMyRanking").GetComponent<UIButton>();
		EventDelegate.Add(m_Button_MyRanking.onClick, OnClickedMyRanking);

		m_Button_Roulette = GameObject.Find("LobbyBtnRoulette").GetComponent<UIButton>();
		EventDelegate.Add(m_Button_Roulette.onClick, OnClickedRoulette);

		m_Button_StingPlus = GameObject.Find("LobbyBtnstingplus").GetComponent<UIButton>();
		EventDelegate.Add(m_Button_StingPlus.onClick, OnClickedStingPlus);

		Transform stones = GameObject.Find("RankStones").transform;
		for(int i = 0 ; i < m_UIsprite_RankStones.Length ; i++)
		{
			// Child names are built from i + 1, so slots 0..2 bind to Top1..Top3.
			m_UIsprite_RankStones[i] = stones.Find("Top" + (i + 1).ToString())
				.GetComponent<UISprite>();
			m_UIsprite_RankStones[i].gameObject.SetActive(false);
		}

		// for ranking : left
		m_ObjectRankContainer = GameObject.Find("RankContainer");
		m_ObjectScrollView = GameObject.Find("RankScrollView");
		// Binds at most ten rows and stops early if the scroll view has fewer children; each row's
		// widgets are looked up by fixed child names.
		for(int i = 0 ; i < 10 && i < m_ObjectScrollView.transform.childCount; i++)
		{
			Transform child = m_ObjectScrollView.transform.GetChild(i);
			m_ObjectRank[i] = child.gameObject;
			m_UILabel_Rank[i] = child.Find("LobbyRanking").GetComponent<UILabel>();
			m_UIsprite_Flag[i] = child.Find("LobbyFlag").GetComponent<UISprite>();
			m_UIsprite_Rank[i] = child.Find("LobbyRank123").GetComponent<UISprite>();
			m_UILabel_Name[i] = child.Find("LobbyName").GetComponent<UILabel>();
			m_UILabel_Score[i] = child.Find("LobbyScore").GetComponent<UILabel>();

			m_UILabel_RankLevel[i] = child.Find("Level_Number_Label").GetComponent<UILabel>(); // level
			m_UISprite_ID[i] = child.Find("Lo_ID_Img").GetComponent<UISprite>();
			m_UIImg_ID[i] = child.Find("LobbyImgID").GetComponent<UITexture>();
			// The picture texture starts hidden; only DownPic turns it on once a download
			// succeeds.
			m_UIImg_ID[i].gameObject.SetActive(false);
		}


		m_ObjectNoNet = GameObject.Find("NoNet");
		m_UISprite_PlayerFlag = m_ObjectNoNet.transform.Find("LobbyFlag").GetComponent<UISprite>();
		m_UILabel_PlayerName = m_ObjectNoNet.transform.Find("LobbyName").GetComponent<UILabel>();
		m_UILabel_PlayerScore = m_ObjectNoNet.transform.Find("LobbyScore").GetComponent<UILabel>();

		m_UILabel_Level = GameObject.Find("LobbyLevelLabel").GetComponent<UILabel>();
		m_UILabel_Exp = GameObject.Find("LobbyExpLabel").GetComponent<UILabel>();
		m_UIProgress_Exp = GameObject.Find("LobbyExpProgress").GetComponent<UIProgressBar>();
		m_UILabel_Life = GameObject.Find("LobbyLifeLabel").GetComponent<UILabel>();
		m_UILabel_Time = GameObject.Find("LobbyTimeLabel").GetComponent<UILabel>();

		
		
		// test button
		GameObject go = null;
		go = GameObject.Find("LobbyBtnTest2");
		if(go) {
			m_Button_Test2 = go.GetComponent<UIButton>();
			EventDelegate.Add(m_Button_Test2.onClick, OnClickedTest2);
		}
		
		go = GameObject.Find("LobbyBtnTest3");
		if(go) {
			m_Button_Test3 = go.GetComponent<UIButton>();
			EventDelegate.Add(m_Button_Test3.onClick, OnClickedTest3);
		}
		
		go = GameObject.Find("LobbyBtnTest4");
		if(go) {
			m_Button_Test4 = go.GetComponent<UIButton>();
			EventDelegate.Add(m_Button_Test4.onClick, OnClickedTest4);
		}

		go = GameObject.Find("LobbyBtnTest5");
		if(go) {
			m_Button_Test5 = go.GetComponent<UIButton>();
			EventDelegate.Add(m_Button_Test5.onClick, OnClickedTest5);
		}
		
		go = GameObject.Find("LobbyBtnTest6");
		if(go) {
			m_Button_Test6 = go.GetComponent<UIButton>();
			EventDelegate.Add(m_Button_Test6.onClick, OnClickedTest6);
		}
		
		go = GameObject.Find("LobbyBtnTest7");
		if(go) {
			m_Button_Test7 = go.GetComponent<UIButton>();
			EventDelegate.Add(m_Button_Test7.onClick, OnClickedTest7);
		}
		
		go = GameObject.Find("LobbyBtnTest8");
		if(go) {
			m_Button_Test8 = go.GetComponent<UIButton>();
			EventDelegate.Add(m_Button_Test8.onClick, OnClickedTest8);
		}
		
		go = GameObject.Find("LobbyBtnTest9");
		if(go) {
			m_Button_Test9 = go.GetComponent<UIButton>();
			EventDelegate.Add(m_Button_Test9.onClick, OnClickedTest9);
		}
		
		go = GameObject.Find("LobbyBtnTest10");
		if(go) {
			m_Button_Test10 = go.GetComponent<UIButton>();
			EventDelegate.Add(m_Button_Test10.onClick, OnClickedTest10);
		}

		m_bInit = true;
	}
	
	/// <summary>
	/// Needs both this panel's setup and GameController's own initialisation before reading player
	/// data.
	/// </summary>
	void OnEnable() {
		if(m_bInit && GameController.GetInstance().IsInited()) {
			UpdateLevelExp();
			UpdateLifeTime();
			UpdateLogin();
		}
	}
	
	/// <summary>
	/// Only the values that change over time are refreshed per frame; level/exp and the ranking
	/// list update only through explicit calls.
	/// </summary>
	void Update() {
		UpdateLifeTime();
		UpdateRankButton();
	}
	
	public void UpdateLevelExp() {
		m_UILabel_Level.text = PlayerData.GetInstance().stage.ToString();
		float percent = PlayerData.GetInstance().GetExpPercent();
		m_UIProgress_Exp.value = percent;
		// Example: a percent of 0.4567 sets the bar to 0.4567 and the label to "45.67%", since "f"
		// formats with two decimals.
		m_UILabel_Exp.text = (percent * 100).ToString("f") + "%";
	}
	
	public void UpdateLifeTime() {
		m_UILabel_Time.text = GameController.GetInstance().ComputeRemainedTime();
		m_UILabel_Life.text = PlayerData.GetInstance().hp.ToString();
	}

	/// <summary>
	/// Pressed marks the active tab. When IsTopRank is true, Top10 looks pressed and MyRanking
	/// looks normal; the reverse holds otherwise. Running each frame keeps the tabs in step with
	/// GameController.
	/// </summary>
	void UpdateRankButton() {
		if(GameController.GetInstance().IsTopRank()) {
			m_Button_MyRanking.gameObject.GetComponent<UIButton>().SetState(UIButtonColor.State.Normal, true);
			m_Button_Top10.gameObject.GetComponent<UIButton>().SetState(UIButtonColor.State.Pressed, true);
		} else {
			m_Button_MyRanking.gameObject.GetComponent<UIButton>().SetState(UIButtonColor.State.Pressed, true);
			m_Button_Top10.gameObject.GetComponent<UIButton>().SetState(UIButtonColor.State.Normal, true);
		}
	}
	
	public void MakeRanks() {
		// Both flags must be true for the online list; either one false falls through to the
		// offline single-row view.
		if(HttpSocket.GetInstance().isLogin && HttpSocket.GetInstance().isSaveComplete) {
			m_ObjectRankContainer.SetActive(true);
			m_ObjectNoNet.SetActive(false);
			
			RankData[] ascRankData = GameController.GetInstance().GetRanks();
			int playerPos = GameController.GetInstance().GetMyRank();
			
			int targetTable = -1;
			// Rows are filled in array order. The first null entry returns at once, which skips
			// the scrolling below and leaves later rows showing whatever they held before.
			for(int i=0 ; i<10 ; i++) {
				RankData rankData = ascRankData[i];
				if(rankData == null) {
					return;
				}
				
				// Ranks are zero-based. Ranks 0..2 with a positive score get the medal sprite
				// "1".."3", while rank 4 gets the label "5". A top-three rank with zero points
				// shows the plain number instead.
				if(rankData.rank < 3 && rankData.point > 0) {
					m_UIsprite_Rank[i].spriteName = (rankData.rank+1).ToString();
					m_UIsprite_Rank[i].gameObject.SetActive(true);
					m_UILabel_Rank[i].gameObject.SetActive(false);
				} else {
					m_UILabel_Rank[i].text = (rankData.rank+1).ToString();
					m_UIsprite_Rank[i].gameObject.SetActive(false);
					m_UILabel_Rank[i].gameObject.SetActive(true);
				}
				
				m_UIsprite_Flag[i].spriteName = rankData.country;
				m_UILabel_Name[i].text = rankData.nick;
				m_UILabel_Score[i].text = rankData.point.ToString("n0");
				m_UILabel_RankLevel[i].text = rankData.level;
				
				// GetMyRank is compared with the zero-based rank, so both must use the same
				// base. The matching row is remembered so the view can scroll to it.
				if(playerPos == rankData.rank) {
					targetTable = i;
					// Rows are reused between calls, so both branches set size and colour; this
					// stops an earlier highlight from staying on a row that now belongs to someone
					// else.
					m_UILabel_Score[i].fontSize = 24;
					m_UILabel_Score[i].color = new Color32(0, 80, 20, 255);
				} else {
					m_UILabel_Score[i].fontSize = 22;
					m_UILabel_Score[i].color = new Color32(120, 70, 0, 255);
				}
				
				// The placeholder is shown again before each new download, so a picture left over
				// from a previous list is hidden.
				m_UISprite_ID[i].gameObject.SetActive(true);
				m_UIImg_ID[i].gameObject.SetActive(false);
				
				// A coroutine cannot be started on an inactive object; in that case no download
				// happens and the placeholder remains.
				if(this.gameObject.activeSelf) {
					StartCoroutine(DownPic(i, rankData.time));
				}
			}
			
			// In top-ten mode the view springs to an offset taken from row index 2. Otherwise it
			// moves only when the player's row sits past index 2. Zeroing x and z keeps the
			// movement vertical, and 6 is the spring strength.
			if(GameController.GetInstance().IsTopRank()) {
				Transform trTop = m_ObjectRank[2].transform;
				Vector3 vTop = trTop.InverseTransformPoint(m_ObjectScrollView.transform.position);
				vTop.x = vTop.z = 0;

				SpringPanel.Begin(m_ObjectScrollView, vTop, 6);
			} else if(targetTable > 2) {
				Transform trPlayer = m_ObjectRank[targetTable].transform;
				Vector3 vPlayer = trPlayer.InverseTransformPoint(m_ObjectScrollView.transform.position);
				vPlayer.x = vPlayer.z = 0;

				SpringPanel.Begin(m_ObjectScrollView, vPlayer, 6);
			}
		} else {
			m_ObjectRankContainer.SetActive(false);
			m_ObjectNoNet.SetActive(true);
			
			// Offline view. A negative rankGap leaves the labels as they were. Missing country or
			// name fall back to "_none" and "You".
			RankData kRankData = GameController.GetInstance().GetMyRankData();
			if( kRankData.rankGap >= 0 ) {
				m_UISprite_PlayerFlag.spriteName = kRankData.country == null ? "_none" : kRankData.country;
				m_UILabel_PlayerName.text = kRankData.nick == null ? "You" : kRankData.nick;
				m_UILabel_PlayerScore.text = kRankData.point.ToString("n0");
			}	
			
		}
	}
	
	/// <summary>
	/// Loads one row's profile picture. An empty id or "0" skips the request. On a failed request
	/// only a log line is written and the placeholder sprite stays visible. A picture that arrives
	/// after the row has been given another player by a newer list is dropped.
	/// </summary>
	IEnumerator DownPic(int nIdx, string _SnsId) {
		if(!string.IsNullOrEmpty(_SnsId) && _SnsId != "0") {
			WWW wwwPic = new WWW(FacebookManager.GetPictureUrl(_SnsId));
			// Yielding the request suspends the coroutine until the download finishes or fails.
			yield return wwwPic;
			if(wwwPic.error != null) {
				Debug.Log("Picture error [idx]" + nIdx + "[_SnsId]" + _SnsId);
			} else if(GameController.GetInstance().m_ranks7[nIdx].time == _SnsId) {
				m_UISprite_ID[nIdx].gameObject.SetActive(false);
				m_UIImg_ID[nIdx].gameObject.SetActive(true);
				m_UIImg_ID[nIdx].mainTexture = wwwPic.texture;
			}
			wwwPic.Dispose();
		}
		yield return null;
	}
	
	
	void OnClickedBtnExit() {
		// Each handler returns at once when ValidPanel() is false.
		if( !ValidPanel() ) return;
	
		SoundManager.GetInstance().PlaySound(true, Sounds.Sounds_Cell_ui);
		PanelManager.GetInstance().OnShowLobbyPanel(false);
	}
	
	void OnClickedBtnNotice() {
		if( !ValidPanel() ) return;
		
		PanelManager.GetInstance().OnShowNoticePanel(true);
	}
	
	void OnClickedBtnOption() {
		if( !ValidPanel() ) return;
		
		PanelManager.GetInstance().OnShowOptionPanel(true);
	}
	
	void OnClickedBtnStart() {
		if( !ValidPanel() ) return;
		
		SoundManager.GetInstance().PlaySound(true, Sounds.Sounds_Cell_ui);
	
		// Exactly zero hp opens the purchase panel. Otherwise ConstantObj's m_bVer3 chooses
		// between the map list and the inventory panel.
		if(PlayerData.GetInstance().hp == 0) {
			PanelManager.GetInstance().OnShowPurchasePanel(true, true);
		} else {
			if(ConstantObj.GetInstance().m_bVer3) {
				PanelManager.GetInstance().OnShowMapListPanel(true);
			} else {
				PanelManager.GetInstance().OnShowInventoryPanel(true);
			}
		}
	}
	
	void OnClickedTop10() {
		if( !ValidPanel() ) return;
		
		m_bMyTop10 = true;
		// Only tells GameController which list to use; the displayed rows change only when
		// MakeRanks is called again.
		GameController.GetInstance().SwitchTopRank(m_bMyTop10);
	}

	void OnClickedMyRanking() {
		if( !ValidPanel() ) return;
		
		m_bMyTop10 = false;
		GameController.GetInstance().SwitchTopRank(m_bMyTop10);	
	}
	
	void OnClickedRoulette() {
		if( !ValidPanel() ) return;
		
		PanelManager.GetInstance().OnShowRoulettePanel(true);
	}
	
	void OnClickedStingPlus() {
		// Returns only when ValidPanel() is false and the current panel is also not Inventory, so
		// this button still works while the inventory panel is open. It also requires an
		// HttpSocket login.
		if( !ValidPanel() && PanelManager.GetInstance().panelType != PanelType.Inventory ) return;
		
		if(!HttpSocket.GetInstance().isLogin)
			return;
		
		PanelManager.GetInstance().OnShowPurchasePanel(true, true);
	}
	
	
	// OnClicked for test
	void OnClickedTest2() {
		FacebookManager.GetInstance().LoginFacebook();
	}
	public void UpdateLogin() {
		// Applies only when ConstantObj.m_bNormal is set. Test2 shows while logged out and Test3
		// while logged in, so at most one of the pair is visible.
		if(ConstantObj.m_bNormal) {
			if(m_Button_Test2)
				m_Button_Test2.gameObject.SetActive(!FacebookManager.GetInstance().IsLogin());
			if(m_Button_Test3)
				m_Button_Test3.gameObject.SetActive(FacebookManager.GetInstance().IsLogin());	
		}
	}
	void OnClickedTest3() { FacebookManager.GetInstance().LogoutFacebook(); }
	void OnClickedTest4() { FacebookManager.GetInstance().PostToMeWall("facebook post test"); }
	void OnClickedTest5() { 
		// The screenshot is requested first; the coroutine then waits for FileManager to clear its
		// flag before reading the file path.
		FileManager.GetInstance().ScreenShot();
		StartCoroutine(CaptureAndFeed());
	}
	IEnumerator CaptureAndFeed() { 
		// Polls every 0.1 seconds and keeps waiting for as long as IsScreenShot stays true.
		while(FileManager.GetInstance().IsScreenShot) {
			yield return new WaitForSeconds(0.1f);
		}
		string path = FileManager.GetInstance().FileUrl;
		FacebookManager.GetInstance().PostImage(path);
		yield return null;
	}
	void OnClickedTest6() { FacebookManager.GetInstance().RequestFriends(); }
	/// <summary>
	/// Test7 and Test8 differ only in the boolean passed as the second argument.
	/// </summary>
	void OnClickedTest7() { FacebookManager.GetInstance().InviteFriends("Facebook Android Invite Friend test", false); }
	void OnClickedTest8() { FacebookManager.GetInstance().InviteFriends("Facebook Android Invite Friend test", true); }
	/// <summary>
	/// Sends a request using the player's own id, fixed text and an image address.
	/// </summary>
	void OnClickedTest9() { FacebookManager.GetInstance().RequestBrag(FacebookManager.GetInstance().MyFacebookId, "Unity3D Facebook Android", "Request Brag!!", "http://img.podgate.com/content/photo/2012/0101/13401445693104781.jpg"); }
	void OnClickedTest10() {
	}

}
