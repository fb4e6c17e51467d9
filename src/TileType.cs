/// <summary>
/// None is -1 and No is 0; Normal through Wilt take 1 to 12.
/// </summary>
public enum TileType : int{
	None=-1,
	No=0,

	Normal,
	Empty,
	Block,
	SlideLeft,
	SlideRight,
	NoFirst,
	Web1,
	Web2,
	Web3,
	Web4,
	Web5,
	Wilt,
};
