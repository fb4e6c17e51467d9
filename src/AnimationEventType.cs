/// <summary>
/// Five int-backed animation event actions, starting at None = 0.
/// </summary>
public enum AnimationEventType : int {
    None,
    DestroyParent,
    DestroyThis,
    DeActive,
    SendMessage
}
