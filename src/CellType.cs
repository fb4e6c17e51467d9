/// <summary>
/// None is -1 and No is 0; Color1 to Color14 take 6 to 19 and RandC1 to RandC14 take 20 to 33, so
/// each Colorn and RandCn are 14 apart.
/// </summary>
public enum CellType : int {
	None=-1,
	No=0,
	NoFirst,
	Random,
	
	ClockBomb,
	DotBomb,
	ClearBomb,
	
	Color1,
	Color2,
	Color3,
	Color4,
	Color5,
	Color6,
	Color7,
	Color8,
	Color9,
	Color10,
	Color11,
	Color12,
	Color13,
	Color14,
	
	RandC1,
	RandC2,
	RandC3,
	RandC4,
	RandC5,
	RandC6,
	RandC7,
	RandC8,
	RandC9,
	RandC10,
	RandC11,
	RandC12,
	RandC13,
	RandC14
};
