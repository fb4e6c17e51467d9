// Stand-in for NGUI's UIPanel (clip region of a scroll view) and SpringPanel (eases a panel to a
// target local position, shifting the clip offset the opposite way so the content appears to scroll).
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	public delegate void OnClippingMoved(UIPanel panel);

	// Called whenever clipOffset is set.
	public OnClippingMoved onClipMove;

	// Centre (x, y) and size (z, w) of the clip region; a zero size means no clipping.
	public Vector4 baseClipRegion;

	Vector2 mClipOffset;

	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set { mClipOffset = value; if (onClipMove != null) onClipMove(this); }
	}

	public Vector2 GetViewSize()
	{
		if (baseClipRegion.z > 0f && baseClipRegion.w > 0f) return new Vector2(baseClipRegion.z, baseClipRegion.w);
		return new Vector2(Screen.width, Screen.height);
	}
}

public class SpringPanel : MonoBehaviour
{
	public Vector3 target;
	public float strength = 10f;

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}

	// Covers 1 - e^(-strength*dt) of the remaining distance each frame, snapping when close.
	void Update()
	{
		Transform t = transform;
		Vector3 before = t.localPosition;
		Vector3 after = before + (target - before) * (1f - Mathf.Exp(-strength * Time.deltaTime));
		if (Vector3.Magnitude(after - target) < 0.1f)
		{
			after = target;
			enabled = false;
		}
		t.localPosition = after;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel == null) return;
		Vector2 offset = panel.clipOffset;
		offset.x -= after.x - before.x;
		offset.y -= after.y - before.y;
		panel.clipOffset = offset;
	}
}
