/// <summary>
/// Five directions numbered 0 to 4; BombDirections_MAX is their count.
/// </summary>
public enum BombDirections : int {
	Vertical,
	Slash,
	BackSlash,
	Circle,
	Clock,
	BombDirections_MAX
}
