/*
 * Lazily created singleton that holds a name slot and pauses game time while the app is hidden;
 * its login members have empty bodies, so only the pause handling acts.
 */
using UnityEngine;

public class FacebookUnityManager : MonoBehaviour
{    
    static FacebookUnityManager _instance;    
    
    string nameMe;
    
    public static FacebookUnityManager GetInstance()
    {
        if (!_instance)
        {
            _instance = FindObjectOfType(typeof(FacebookUnityManager)) as FacebookUnityManager;

            if (!_instance)
            {
                var container = new GameObject("FacebookUnityManager");
                _instance = container.AddComponent<FacebookUnityManager>();
            }
        }

        return _instance;
    }
    
    public static string GetPictureUrl(string inFriendId)
    {
        return string.Format("http://graph.facebook.com/{0}/picture", inFriendId);
    }
    
    public string NameMe
    {
        get { return nameMe; }
        private set { nameMe = value; }
    }
    
    void Awake()
    {
        // Disabling the component stops Unity from calling its per-frame updates, but its methods
        // can still be called directly.
        enabled = false;
    }
    
    void SetInit()
    {
    }
    
    /// <summary>
    /// Setting Time.timeScale to 0 freezes time-scaled updates and physics while the game is
    /// hidden; 1 restores normal speed once it is shown.
    /// </summary>
    void OnHideUnity(bool isGameShown)
    {
        FacebookUnityUtil.Log("OnHideUnity");
        
        if (!isGameShown)
        {
            Time.timeScale = 0;
        }
        else 
        { 
            Time.timeScale = 1;
        }
    }
    
    #region Extras
    public void LoginFacebook()
    {
    }

    void OnLoggedIn()
    {
    }
    #endregion
}
