/*
 * Raises onClick with the stored data wrapped in ClickEventArgs when OnClick runs, but only while
 * the button counts as enabled and something has subscribed.
 */
using UnityEngine;

public class ClickEventArgs : System.EventArgs
{
	public object data = null;

	public ClickEventArgs( object d)
	{
		data = d;
	}
}
public class ClickEventButton : MonoBehaviour {

	//Custom Event Listener
	public delegate  void MyEventHandler(object sender = null, ClickEventArgs e = null);
	public object data;

	public event MyEventHandler onClick;


	public virtual bool isColliderEnabled
	{ 
		get
		{
			if (!enabled) return false;
			Collider col = collider;
			return col != null && col.enabled;
		}
		// Toggles the collider when one exists and otherwise the component itself, so without a
		// collider the getter still returns false after setting true.
		set
		{
			Collider col = collider;
			
			if (col != null)
			{
				col.enabled = value;
			}
			else
			{
				enabled = value;
			}
		}
	}


	virtual protected void OnClick ()
	{

		if ( isColliderEnabled && onClick!= null)
		{
			ClickEventArgs e = new ClickEventArgs( data);
			this.onClick(this, e);
		}
	
	}
}
