// Stand-in for the game's Android activity (the Java side behind UnityPlayer.currentActivity): one method
// per Call the game makes, answering as the Java side does through UnitySendMessage. The device's data,
// the store's prices and the Facebook test user are settings; billing answers unpaid (user cancelled)
// unless a test sets Paid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class AndroidActivity
	{
		/// <summary>The activity the bridge reaches; replace it to change the answers.</summary>
		public static AndroidActivity Current = new AndroidActivity();

		const string Data = "DataObject", Facebook = "FacebookManager";

		// The device: no field may hold a comma (RetrivePhoneData splits on commas).
		public string Locale = "en_US", Model = "Stand-in Phone", OsVersion = "14", DeviceId = "0123456789abcdef",
			SimCountry = "us", Accounts = "player@example.com";

		// Alarms: seconds from the time it was set (the game passes PlayerData.refreshLeftSecs), and whether
		// one is pending.
		public long AlarmSeconds;
		public bool AlarmSet;

		// Billing: the store's price per product id "item00".."item28" (a product not listed gets no price answer):
		// single items, then one-, two- and three-reward bundles.
		public Dictionary<string, string> Prices = Enumerable.Range(0, 29).ToDictionary(i => "item" + i.ToString("D2"),
			i => "USD " + (i < 7 ? "1.00" : i < 13 ? "2.50" : i < 21 ? "4.00" : "5.50"));
		/// <summary>Only a test sets this: purchases then succeed and the product is consumed.</summary>
		public bool Paid;
		int orders;

		// Facebook: the one local test user, the ids of the user's friends, whether a session is open
		// (set it before InitFacebook_U for a session cached from an earlier run), and what was posted.
		public string UserName = "Test User", UserId = "100000000000000000";
		public List<string> FriendIds = new List<string>();
		public bool LoggedIn;
		public List<string> Posts = new List<string>();

		// Runs the public method of that name with the call's arguments.
		public virtual void Call(string method, object[] args)
		{
			var m = GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance);
			if (m == null) Debug.LogError("AndroidActivity has no method " + method);
			else m.Invoke(this, args);
		}

		// Delivered at the start of the next frame to the named active object, as the Java side's call is.
		protected static void UnitySendMessage(string objectName, string methodName, string message) =>
			Engine.Post(() => GameObject.Find(objectName)?.SendMessage(methodName, message));

		// PhoneData (answers go to "DataObject")
		public virtual void GetPhoneData() =>
			UnitySendMessage(Data, "RetrivePhoneData", string.Join(",", Locale, Model, OsVersion, DeviceId, SimCountry, Accounts));

		public virtual void SetAlarm(long time)
		{
			AlarmSeconds = time;
			AlarmSet = true;
			Debug.Log("Android: alarm set in " + time + " s");
		}

		public virtual void releaseAlarm()
		{
			AlarmSet = false;
			Debug.Log("Android: alarm released");
		}

		// The billing service is there; the reply carries the service's response code (0, OK).
		public virtual void InAppInit_U(string publicKey, bool ver3) => UnitySendMessage(Data, "InAppInitResult_J", "0");

		// "productId/price"
		public virtual void InAppGetPrice(string productId)
		{
			if (Prices.TryGetValue(productId, out string price))
				UnitySendMessage(Data, "InAppGetPriceResult", productId + "/" + price);
		}

		// Unpaid: the user cancelled (-1005). Paid: OK (0), then the purchase is consumed and reported as
		// "0,orderId,productId,purchaseTime,purchaseToken".
		public virtual void InAppBuyItem_U(string productId)
		{
			if (!Paid)
			{
				UnitySendMessage(Data, "InAppBuyItemResult_J", "-1005");
				return;
			}
			++orders;
			UnitySendMessage(Data, "InAppBuyItemResult_J", "0");
			UnitySendMessage(Data, "InAppConsumeResult_J", string.Join(",", "0", "order" + orders, productId,
				DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), "token" + orders));
		}

		// FacebookManager (answers go to "FacebookManager")
		public virtual void InitFacebook_U(string appId)
		{
			UnitySendMessage(Facebook, "InitFacebook_R", appId);
			if (LoggedIn) isLogined_U();
		}

		// The session state: "OPENED", or empty when there is no session.
		public virtual void isLogined_U() => UnitySendMessage(Facebook, "FacebookSession_R", LoggedIn ? "OPENED" : "");

		public virtual void Login_U(string appId)
		{
			LoggedIn = true;
			isLogined_U();
		}

		public virtual void Logout_U()
		{
			LoggedIn = false;
			isLogined_U();
		}

		public virtual void PostToMeWall_U(string message) => Post(message);

		// "name,id"
		public virtual void requestMe_U()
		{
			if (Session("requestMe")) UnitySendMessage(Facebook, "requestMe_R", UserName + "," + UserId);
		}

		// The friends' ids, comma-separated (the form inviteFriends_U takes suggested friends in).
		public virtual void FriendList_U()
		{
			if (Session("FriendList")) UnitySendMessage(Facebook, "FriendList_R", string.Join(",", FriendIds));
		}

		// The ids the request went to: the suggested friends, or else all friends.
		public virtual void inviteFriends_U(string message, string suggestedFriends)
		{
			if (!Session("inviteFriends")) return;
			string to = suggestedFriends != "" ? suggestedFriends : string.Join(",", FriendIds);
			Debug.Log("Facebook: invited " + to + ": " + message);
			UnitySendMessage(Facebook, "ResultInviteFriend_J", to);
		}

		public virtual void requestBrag_U(string message, string link, string picture, string caption) =>
			Post(string.Join(" | ", message, link, picture, caption));

		public virtual void postImage_U(string imagePath)
		{
			if (File.Exists(imagePath)) Post(imagePath);
			else Debug.LogError("Facebook: no image at " + imagePath);
		}

		// A post has no answer: the game has no receiver for one.
		void Post(string what)
		{
			if (!Session("post")) return;
			Posts.Add(what);
			Debug.Log("Facebook: posted " + what);
		}

		bool Session(string call)
		{
			if (!LoggedIn) Debug.Log("Facebook: " + call + " without a session");
			return LoggedIn;
		}
	}
}
