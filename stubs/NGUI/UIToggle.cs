// Stand-in for NGUI's UIToggle: a checkbox/radio value whose changes raise onChange with
// UIToggle.current set. Start applies startsActive as a change, so each toggle raises onChange once.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	static List<UIToggle> list = new List<UIToggle>();

	public static UIToggle current;

	// Toggles sharing a non-zero group act as radio buttons.
	public int group = 0;
	public bool startsActive = false;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool mIsActive = true;
	bool mStarted = false;

	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set { Set(value); }
	}

	void OnEnable() { list.Add(this); }
	void OnDisable() { list.Remove(this); }

	void Start()
	{
		mIsActive = !startsActive;
		mStarted = true;
		Set(startsActive);
	}

	// Fires only with an enabled collider; a grouped toggle that is on stays on.
	void OnClick()
	{
		Collider col = GetComponent<Collider>();
		if (!enabled || col == null || !col.enabled) return;
		if (group != 0 && value) return;
		value = !value;
	}

	void Set(bool state)
	{
		if (!mStarted)
		{
			mIsActive = state;
			startsActive = state;
			return;
		}
		if (mIsActive == state) return;
		if (group != 0 && state)
		{
			foreach (UIToggle t in list.ToArray())
				if (t != this && t.group == group) t.Set(false);
		}
		mIsActive = state;
		UIToggle prev = current;
		current = this;
		EventDelegate.Execute(onChange);
		current = prev;
	}
}
