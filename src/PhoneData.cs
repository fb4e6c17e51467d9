/*
 * Connects Unity to the current Android activity, which is fetched in Awake only on Android; every
 * method that calls currentActivity depends on that. Awake asks the activity for device data and
 * starts billing setup. Device fields stay null until RetrivePhoneData receives a comma-separated
 * string with exactly six fields, which also sets the flag that IsInited reports. Price replies
 * are parsed and written into ConstantObj.priceList, after which PanelManager is notified. Consume
 * replies are matched against ConstantObj.productIDList, and the matching index is passed to
 * GameController.
 */
using UnityEngine;

public class PhoneData : MonoBehaviour {

    static PhoneData pd = null;

    /// <summary>
    /// Returns the cached component. If there is none, it looks for one in the scene, and if that
    /// also fails it creates a GameObject named DataObject holding a new one.
    /// </summary>
    static public PhoneData GetInstance()
    {
        if (pd == null) {
            pd = FindObjectOfType(typeof(PhoneData)) as PhoneData;

            if (pd == null)
                pd = new GameObject ("DataObject").AddComponent<PhoneData> ();
        }
        return pd;
    }

    /// <summary>
    /// Set only in Awake and only on Android; on other platforms it stays null.
    /// </summary>
    AndroidJavaObject currentActivity;

    bool bInited = false;

    string m_locale ;
    string m_phoneModel ;
    string m_version ;
    string m_deviceID ;
    string m_simCountry ;
    string m_accounts;

	public bool IsInited () {
		return (bInited);
	}

	void Awake () {

        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");

            if (currentActivity != null)
            {
                // Device fields are filled later by RetrivePhoneData, not by this call.
                currentActivity.Call("GetPhoneData");

                InAppInit(false);
            }
        }
    }

	public void SetAlarm(long time) {
		currentActivity.Call("SetAlarm", time);
	}

	public void ReleaseAlarm() {
		currentActivity.Call ("releaseAlarm");
	}


    public string GetLocale()
    {
        return m_locale;
    }

    public string GetPhoneModel()
    {
        return m_phoneModel;
    }

    public string GetVersion()
    {
        return m_version;
    }

    public string GetDeviceID()
    {
        return m_deviceID;
    }

    public string GetSimCountry()
    {
        return m_simCountry;
    }

    public string GetAccounts()
    {
        return m_accounts;
    }

    /// <summary>
    /// Fields are read in order as locale, model, version, device ID, SIM country and accounts. The
    /// input "a,b,c,d,e,f" fills all six. Any other field count, for example a value that itself
    /// contains a comma, leaves every field and bInited unchanged.
    /// </summary>
    void RetrivePhoneData(string str)
    {
        char[] delimiterChars = { ',' };
        string[] param = str.Split(delimiterChars);
        if (param.Length == 6)
        {
            m_locale = param[0];
            m_phoneModel = param[1];
            m_version = param[2];
            m_deviceID = param[3];
            m_simCountry = param[4];
            m_accounts = param[5];

            bInited = true;
        }
    }

    void PushMsg_Receive( string json )
    {
    }

    void PushMsg_onMessage( string message )
    {
    }

    public void InAppInit(bool bVer3 = false)
    {
		string basStr;
		// The key is picked by ConstantObj.GetInstance().m_bVer3, not by the bVer3 argument, which is only
		// passed on to the native call.
		if ( !ConstantObj.GetInstance().m_bVer3 )
			basStr = "YOUR_BILLING_PUBLIC_KEY";
		else
			basStr = "YOUR_BILLING_PUBLIC_KEY_VER3";
		currentActivity.Call("InAppInit_U", basStr, bVer3);
    }

    /// <summary>
    /// The message content is ignored, and only the price of productIDList[0] is requested.
    /// </summary>
    void InAppInitResult_J( string message )
    {
        InAppGetItemPrice(ConstantObj.productIDList[0]);
    }

    /// <summary>
    /// The enum value is used as an index, so the order of BillItems must match the order of
    /// productIDList.
    /// </summary>
    public void InAppBuyItem(ConstantObj.BillItems item)
    {
        InAppBuyItem(ConstantObj.productIDList[(int)item]);
    }

    public void InAppGetItemPrice(string productId)
    {
        currentActivity.Call("InAppGetPrice", productId);
    }

    /// <summary>
    /// Expects "productId/price"; for example "item1/0.99" stores 0.99 at the index of item1. A
    /// reply with any other number of slashes is dropped, and unknown ids change nothing.
    /// </summary>
    void InAppGetPriceResult(string priceInfo)
    {
        char[] delimiterChars = { '/' };
        string[] param = priceInfo.Split(delimiterChars);

        if (param.Length != 2)
            return;

        string productId = param[0];
        string price = param[1];
        
        int index = System.Array.IndexOf(ConstantObj.productIDList, productId);
        if (index >= 0)
        {
            ConstantObj.priceList[index] = price;
            PanelManager.GetInstance().ItemPriceRetrived();
        }
    }

    public void InAppBuyItem(string productId)
    {
        currentActivity.Call("InAppBuyItem_U", productId);
    }

    void InAppBuyItemResult_J( string message )
    {
        // Convert.ToInt32 throws if the message is not an integer. The -1005 case and every other
        // code both do nothing further.
        int response = System.Convert.ToInt32(message);
        switch( response )
        {
        case -1005:	// User Cancel
            break;
        }
    }

    void InAppConsumeResult_J(string result)
    {
        char[] delimiterChars = { ',' };
        string[] param = result.Split(delimiterChars);

        // The reply needs more than four comma fields, and the first must be "0". The third field,
        // index 2, holds the product id.
        if (param.Length > 4 && param[0] == "0")
        {
            // Only the first 29 entries of productIDList are searched, and the first match wins.
            for (int i = 0 ; i < 29 ; ++i)
            {
                if ( param[2] == ConstantObj.productIDList[i] )
                {
                    GameController.GetInstance().ItemConsumed(i);
                    break;
                }
            }
        }
    }
}
