/// <summary>
/// NONE is 0 and the five bomb kinds take 1 to 5, so LINE_V to LINE_VSB take 6 to 12.
/// </summary>
public enum CellBombType : int {
	NONE=0,
	LINE_BOMB,
	CIRCLE_BOMB,
	CLOCK_BOMB,
	DOT_BOMB,
	CLEAR_BOMB,
	
	LINE_V,
	LINE_S,
	LINE_B,
	
	LINE_VS,
	LINE_VB,
	LINE_SB,
	
	LINE_VSB
};
