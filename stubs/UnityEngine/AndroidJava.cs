// Stand-in for Unity's Android bridge (AndroidJavaClass/AndroidJavaObject): UnityPlayer.currentActivity
// is the stand-in AndroidActivity, and each Call reaches it.
namespace UnityEngine
{
	/// <summary>
	/// Only UnityPlayer.currentActivity resolves here, to AndroidActivity.Current; calls on any
	/// other object just log an error instead of reaching Java as in Unity.
	/// </summary>
	public class AndroidJavaObject
	{
		readonly AndroidActivity activity;
		protected readonly string className;
		public AndroidJavaObject(string className, params object[] args) { this.className = className; }
		AndroidJavaObject(AndroidActivity activity) { this.activity = activity; className = activity.GetType().Name; }
		public void Call(string methodName, params object[] args)
		{
			if (activity != null) activity.Call(methodName, args);
			else Debug.LogError("AndroidJavaObject " + className + " has no method " + methodName);
		}
		public T GetStatic<T>(string fieldName)
		{
			if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity" && AndroidActivity.Current != null)
				return (T)(object)new AndroidJavaObject(AndroidActivity.Current);
			Debug.LogError("AndroidJavaObject " + className + " has no static field " + fieldName);
			return default;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
