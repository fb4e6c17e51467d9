namespace NativeDialogModes
{
	/// <summary>
	/// An enum to determine whether you would like a FAST_APP_SWITCH_SHARE_DIALOG or standard WEBVIEW_DIALOG
	/// </summary>
	[System.Serializable]
	public enum eModes 
	{
		/// <summary>
		/// The standard WEBVIEW_DIALOG
		/// </summary>
		WEBVIEW_DIALOG_MODE,

		/// <summary>
		/// The FAST_APP_SWITCH_SHARE_DIALOG
		/// </summary>
		FAST_APP_SWITCH_SHARE_DIALOG 
	};

}
