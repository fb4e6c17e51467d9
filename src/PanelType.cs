/// <summary>
/// Seventeen panel values numbered 0 to 16, with None at -1.
/// </summary>
public enum PanelType : int {
	None=-1,
	Game,
	Lobby,
	Update,
	Start,
	Pause,
	Result,
	Option,
	Notice,
	Credit,
	Nick,
	HowTo,
	Quit,
	Country,
	Inventory,
	Purchase,
	Roulette,
	MapList
}
