using UnityEngine;

/// <summary>
/// Logging for the Facebook side.
/// </summary>
public static class FacebookUnityUtil {
	public static void Log(string message) {
		Debug.Log("[Facebook] " + message);
	}
}
