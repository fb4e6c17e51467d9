// Stand-in for NGUI's UITweener and TweenRotation: a factor running 0..1 over duration seconds,
// handed to OnUpdate each frame; TweenRotation keeps the from/to Euler rotations and the transform its subclass turns.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Style { Once, Loop }

	public Style style = Style.Once;
	public float duration = 1f;

	float mFactor = 0f;

	protected virtual void Update()
	{
		mFactor += duration > 0f ? Time.deltaTime / duration : 1f;
		bool finished = false;
		if (style == Style.Loop && mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
		else if (style == Style.Once && mFactor >= 1f)
		{
			mFactor = 1f;
			finished = true;
		}
		OnUpdate(mFactor, finished);
		if (finished) enabled = false;
	}

	protected abstract void OnUpdate(float factor, bool isFinished);
}

public abstract class TweenRotation : UITweener
{
	protected Transform mTrans;
	protected Vector3 mFrom;
	protected Vector3 mTo;

	public Vector3 to { get { return mTo; } set { mTo = value; } }

	protected override void Update()
	{
		if (mTrans == null) mTrans = transform;
		base.Update();
	}
}
