// Stand-in for NGUI's UIButtonColor and UIButton: press state driven by UICamera's OnPress,
// per-state sprites, and the onClick list raised by OnClick.
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public enum State { Normal, Hover, Pressed, Disabled }

	State mState = State.Normal;

	public State state
	{
		get { return mState; }
	}

	public virtual bool isEnabled { get { return enabled; } }

	public virtual void SetState(State state, bool instant) { mState = state; }

	// Pressed while the pointer is held on this object.
	protected virtual void OnPress(bool isPressed)
	{
		if (isEnabled) SetState(isPressed ? State.Pressed : State.Normal, false);
	}

	protected virtual void OnDisable() { SetState(State.Normal, true); }
}

public class UIButton : UIButtonColor
{
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	string mNormalSprite, mHoverSprite, mPressedSprite, mDisabledSprite;

	public string normalSprite { get { return mNormalSprite; } set { mNormalSprite = value; ShowSprite(); } }
	public string hoverSprite { get { return mHoverSprite; } set { mHoverSprite = value; ShowSprite(); } }
	public string pressedSprite { get { return mPressedSprite; } set { mPressedSprite = value; ShowSprite(); } }
	public string disabledSprite { get { return mDisabledSprite; } set { mDisabledSprite = value; ShowSprite(); } }

	// Enabled only with an enabled collider on the object.
	public override bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider col = GetComponent<Collider>();
			return col != null && col.enabled;
		}
	}

	public override void SetState(State state, bool instant)
	{
		base.SetState(state, instant);
		ShowSprite();
	}

	// Once a normal sprite is given, the UISprite on this object shows the sprite of the current
	// state; a state without one shows the normal sprite.
	void ShowSprite()
	{
		UISprite sprite = GetComponent<UISprite>();
		if (sprite == null || mNormalSprite == null) return;
		string name = state == State.Hover ? mHoverSprite : state == State.Pressed ? mPressedSprite : state == State.Disabled ? mDisabledSprite : null;
		sprite.spriteName = string.IsNullOrEmpty(name) ? mNormalSprite : name;
	}

	protected virtual void OnClick()
	{
		if (!isEnabled) return;
		UIButton prev = current;
		current = this;
		EventDelegate.Execute(onClick);
		current = prev;
	}
}
