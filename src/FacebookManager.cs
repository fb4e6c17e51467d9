/*
 * Bridges the game to a native Android login and sharing layer. On Android, Awake grabs the
 * current Unity activity, and each public request is forwarded to it as a Java call whose name
 * ends in _U; on other platforms these requests do nothing. Replies arrive as strings in the
 * methods ending in _R. Login runs through LoginFacebook or LoginCheck, then FacebookSession_R,
 * which on success calls RequestMe; its reply, requestMe_R, fills in the player's name, id and
 * picture URL, marks the login and refreshes the start scene and lobby panels.
 */
using UnityEngine;

public class FacebookManager : MonoBehaviour
{    
    const string APP_ID = "YOUR_FACEBOOK_APP_ID";
    
    static FacebookManager _instance;    
    /// <summary>
    /// Holds the Android activity. It stays null off Android, which turns every bridge call below
    /// into a no-op.
    /// </summary>
    AndroidJavaObject jo;
    
    bool isInited = false;
    bool isLogin = false;
    string nameMe;
    string id_user;
    string url_pic;
    Texture2D pictureMe;
    bool isConnect = false;
    /// <summary>
    /// Stays true until the first valid profile reply, and nothing here sets it back, so DoLogin
    /// runs at most once per instance, even across logout and relogin.
    /// </summary>
    bool isFirst_login = true;
    
    /// <summary>
    /// Lazy singleton: reuses an instance already in the scene, or else creates a host GameObject.
    /// Unity's overloaded bool test treats a destroyed instance as missing, so a new one is found
    /// or made.
    /// </summary>
    public static FacebookManager GetInstance()
    {
        if (!_instance)
        {
            _instance = FindObjectOfType(typeof(FacebookManager)) as FacebookManager;
            
            if (!_instance)
            {
                var container = new GameObject("FacebookManager");
                _instance = container.AddComponent<FacebookManager>();
            }
        }
        
        return _instance;
    }
    
    /// <summary>
    /// Builds the profile picture address from an id alone, so it works for friends as well as the
    /// player.
    /// </summary>
    public static string GetPictureUrl(string inFriendId)
    {
        return string.Format("http://graph.facebook.com/{0}/picture", inFriendId);
    }
    
    public bool IsInited()
    {
        return isInited;
    }
    
    public bool IsLogin()
    {
        return isLogin;
    }
    
    public bool IsFirstLogin()
    {
        return isFirst_login;
    }
    
    public string NameMe
    {
        get { return nameMe; }
        private set { nameMe = value; }
    }
    
    public string MyFacebookId
    {
        get { return id_user; }
        private set { id_user = value; }
    }
    
    public string MyFacebookPictureUrl
    {
        get { return url_pic; }
        private set { url_pic = value; }
    }
    
    public Texture2D PictureMe
    {
        get { return pictureMe; }
        private set { pictureMe = value; }
    }
    
    public bool _isConnect
    {
        get { return isConnect; }
        private set { isConnect = value; }
    }
    
    void Awake()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            
            jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        }
        
        // Starts the name empty rather than null, so readers get a string before any login reply.
        NameMe = string.Empty;
        _isConnect = false;
    }
    
    public void InitFacebook()
    {
        if (jo != null)
        {
            jo.Call("InitFacebook_U", new object[] { APP_ID });
        }
    }
    
    void InitFacebook_R(string msg)
    {
        // The reply text is ignored; any reply at all marks initialisation as done.
        isInited = true;
    }
    
    /// <summary>
    /// Any non-empty reply counts as a live session, and an empty one as logged out; a null reply
    /// throws on Length. isLogin becomes true only later, in requestMe_R, so just after this the
    /// manager can be connected but not yet logged in.
    /// </summary>
    void FacebookSession_R(string inSucceeded)
    {
        _isConnect = inSucceeded.Length > 0;
        
        if (_isConnect)
        {
            RequestMe();
        }
        else
        {
            isLogin = false;
        }
        
        // Only panels that are currently active are told to refresh.
        if (PanelManager.GetInstance().startScene.gameObject.activeSelf)
        {
            PanelManager.GetInstance().startScene.UpdateLogin();
        }
        
        if (PanelManager.GetInstance().lobbyPanel.gameObject.activeSelf)
        {
            PanelManager.GetInstance().lobbyPanel.UpdateLogin();
        }
    }
    
    public void LoginCheck()
    {
        if (jo != null)
        {
            jo.Call("isLogined_U");
        }
    }
    
    public void LoginFacebook()
    {
        if (jo != null)
        {
            jo.Call("Login_U", new object[] { APP_ID });
        }
    }
    
    public void LogoutFacebook()
    {
        if (jo != null)
        {
            jo.Call("Logout_U");
        }
    }
    
    public void PostToMeWall(string inMessage)
    {
        if (jo != null)
        {
            jo.Call("PostToMeWall_U", new object[] { inMessage });
        }
    }
    
    public void RequestMe()
    {
        if (jo != null)
        {
            jo.Call("requestMe_U");
        }
    }
    
    /// <summary>
    /// Expects exactly "name,id". For "Alice,123" the name is Alice, the id is 123 and the picture
    /// URL is built from 123. Any other number of parts, such as an empty reply or a name that
    /// contains a comma, returns with no state changed.
    /// </summary>
    void requestMe_R(string inMe)
    {
        char[] separator = new char[] {
            ','
        };
        string[] strArray = inMe.Split(separator);
        if (strArray.Length != 2)
        {
            return;
        }
        // The name is stored both in PlayerData and in this manager.
        PlayerData.GetInstance().m_name = NameMe = strArray[0];
        
        MyFacebookId = strArray[1];
        MyFacebookPictureUrl = FacebookManager.GetPictureUrl(MyFacebookId);
        
        isLogin = true;
        // Unlike FacebookSession_R, this refreshes both panels whether or not they are active.
        PanelManager.GetInstance().startScene.UpdateLogin();
        PanelManager.GetInstance().lobbyPanel.UpdateLogin();
        if (isFirst_login)
        {
            GameController.GetInstance().DoLogin();
        }
        // Cleared after the first check, so later profile replies only refresh state and panels.
        isFirst_login = false;
    }
    
    public void RequestFriends()
    {
        if (jo != null)
        {
            jo.Call("FriendList_U");
        }
    }
    
    void FriendList_R(string inMe)
    {
    }
    
    public void InviteFriends(string inMessage, bool inSuggestedFriends)
    {
        // The suggested-friend list is sent as a single string, left empty when the flag is false.
        string suggestedFriends = string.Empty;
        
        if (inSuggestedFriends)
        {
            suggestedFriends = "100000000000000001";
            
            Debug.Log("bSuggestedFriends " + suggestedFriends);
        }
        
        if (jo != null)
        {
            jo.Call("inviteFriends_U", new object[] { inMessage, suggestedFriends });
        }
    }
    
    public void ResultInviteFriend_J(string msg)
    {
    }

    public void RequestBrag(string inMessage, string inLink, string inPicture, string inCaption)
    {
        if (jo != null)
        {
            jo.Call("requestBrag_U", new object[] { inMessage, inLink, inPicture, inCaption });
        }
    }
    
    public void PostImage(string imagePath)
    {
        if (jo != null)
        {
            jo.Call("postImage_U", new object[] { imagePath });
        }
    }
}
