/// <summary>
/// PurchasePanel's seven display slots: ITEM0 the single offer, ITEM1 the one-reward bundle, ITEM2
/// and ITEM3 the two-reward layout, ITEM4 to ITEM6 the three-reward layout.
/// </summary>
public enum ePANEL {
	ITEM0,
	ITEM1,
	ITEM2,
	ITEM3,
	ITEM4,
	ITEM5,
	ITEM6,
}
