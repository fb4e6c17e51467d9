/// <summary>
/// Lerps Euler angles instead of rotations, so 0 to 360 degrees spins a full turn.
/// </summary>
public class Tween360Rotation : TweenRotation
{
    protected override void OnUpdate(float factor, bool isFinished)
    {
        mTrans.localRotation = UnityEngine.Quaternion.Euler(UnityEngine.Vector3.Lerp(mFrom, mTo, factor));
    }
}
