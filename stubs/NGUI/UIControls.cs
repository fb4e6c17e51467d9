// Stand-in for NGUI's value controls: UIProgressBar (with UISlider and UIScrollBar), UIInput and
// UIPopupList. The host sets their values in place of NGUI's keyboard and drag handling.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();

	float mValue = 0f;

	// 0..1; a change raises onChange.
	public float value
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == mValue) return;
			mValue = v;
			EventDelegate.Execute(onChange);
		}
	}
}

public class UISlider : UIProgressBar
{
}

public class UIScrollBar : UIProgressBar
{
}

public class UIInput : MonoBehaviour
{
	public string value = "";
	public List<EventDelegate> onSubmit = new List<EventDelegate>();

	// What NGUI does on Enter: raises onSubmit.
	public void Submit()
	{
		EventDelegate.Execute(onSubmit);
	}
}

public class UIPopupList : MonoBehaviour
{
	public List<string> items = new List<string>();
	public string value;

	public void AddItem(string text)
	{
		items.Add(text);
	}

	// With nothing chosen, the first item is selected.
	void Start()
	{
		if (string.IsNullOrEmpty(value) && items.Count > 0) value = items[0];
	}
}
