// Stand-in for the game's Android activity (the Java side behind UnityPlayer.currentActivity): one method
// per Call the game makes. It answers nothing yet; an answer goes back as UnitySendMessage does.
using System.Reflection;

namespace UnityEngine
{
	public class AndroidActivity
	{
		/// <summary>The activity the bridge reaches; replace it to change the answers.</summary>
		public static AndroidActivity Current = new AndroidActivity();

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
		public virtual void GetPhoneData() { }
		public virtual void SetAlarm(long time) { }
		public virtual void releaseAlarm() { }
		public virtual void InAppInit_U(string publicKey, bool ver3) { }
		public virtual void InAppGetPrice(string productId) { }
		public virtual void InAppBuyItem_U(string productId) { }

		// FacebookManager (answers go to "FacebookManager")
		public virtual void InitFacebook_U(string appId) { }
		public virtual void isLogined_U() { }
		public virtual void Login_U(string appId) { }
		public virtual void Logout_U() { }
		public virtual void PostToMeWall_U(string message) { }
		public virtual void requestMe_U() { }
		public virtual void FriendList_U() { }
		public virtual void inviteFriends_U(string message, string suggestedFriends) { }
		public virtual void requestBrag_U(string message, string link, string picture, string caption) { }
		public virtual void postImage_U(string imagePath) { }
	}
}
