/// <summary>
/// Six neighbor directions numbered 0 to 5; BNN_MAX is their count and BNN_NONE is -1.
/// </summary>
public enum BoardNeighborNames : int {
	BNN_NONE = -1,
	BNN_TOP,
	BNN_TOP_RIGHT,
	BNN_BOTTOM_RIGHT,
	BNN_BOTTOM,
	BNN_BOTTOM_LEFT,
	BNN_TOP_LEFT,
	BNN_MAX
}
