// Stand-in for NGUI's UICamera: sits on the UI camera and turns the left mouse button into
// OnPress(true/false) and OnClick messages to the collider under the pointer.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	static List<UICamera> list = new List<UICamera>();

	GameObject mPressed;

	// The camera of the first enabled UICamera.
	public static Camera mainCamera
	{
		get { return list.Count > 0 ? list[0].GetComponent<Camera>() : null; }
	}

	void OnEnable() { list.Add(this); }
	void OnDisable() { list.Remove(this); }

	// Only the first UICamera handles the mouse; the others are tried in turn for the hit.
	void Update()
	{
		if (list.Count == 0 || list[0] != this) return;

		if (Input.GetMouseButtonDown(0))
		{
			mPressed = Raycast(Input.mousePosition);
			Notify(mPressed, "OnPress", true);
		}
		if (Input.GetMouseButtonUp(0))
		{
			GameObject pressed = mPressed;
			mPressed = null;
			Notify(pressed, "OnPress", false);
			if (pressed != null && Raycast(Input.mousePosition) == pressed)
				Notify(pressed, "OnClick", null);
		}
	}

	// As NGUI does for UI, the hit whose UIWidget has the highest depth wins; among equals, the nearest.
	static GameObject Raycast(Vector3 pos)
	{
		foreach (UICamera uc in list)
		{
			Camera cam = uc.GetComponent<Camera>();
			if (cam == null) continue;
			GameObject best = null;
			int bestDepth = int.MinValue;
			foreach (RaycastHit hit in Physics.RaycastAll(cam.ScreenPointToRay(pos), float.MaxValue, -1))
			{
				UIWidget w = hit.collider.GetComponent<UIWidget>();
				int depth = w != null ? w.depth : 0;
				if (depth <= bestDepth) continue;
				best = hit.collider.gameObject;
				bestDepth = depth;
			}
			if (best != null) return best;
		}
		return null;
	}

	static void Notify(GameObject go, string funcName, object obj)
	{
		if (go != null && go.activeInHierarchy)
			go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}
}
