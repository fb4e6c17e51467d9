/// <summary>
/// Values index ConstantObj.GetInstance().m_sounds. The background tracks must stay at 0 to
/// Sounds_BG_Ending, because SoundManager treats everything after that as an effect. Sounds_MAX is
/// the count.
/// </summary>
public enum Sounds : int{
	Sounds_None = -1,
	Sounds_BG_game = 0,
	Sounds_BG_lobby = 1,
	Sounds_BG_Ending = 2,
	Sounds_Cell_Combo01 = 3,
	Sounds_Cell_Combo02 = 4,
	Sounds_Cell_Combo03 = 5,
	Sounds_Cell_Combo04 = 6,
	Sounds_Cell_Combo05 = 7,
	Sounds_Cell_Combo06 = 8,
	Sounds_Cell_Combo07 = 9,
	Sounds_Cell_Combo08 = 10,
    Sounds_Cell_Combo09 = 11,
    Sounds_Cell_Combo10 = 12,
	Sounds_Cell_Bomb = 13,
	Sounds_Cell_Bounding = 14,
	Sounds_Cell_Drop = 15,
	Sounds_Cell_Ending = 16,
	Sounds_Cell_Line = 17,
	Sounds_Cell_matching = 18,
	Sounds_Cell_moving = 19,
	Sounds_Cell_touching = 20,
	Sounds_Cell_popup = 21,
	Sounds_Cell_scene = 22,
	Sounds_Cell_ui = 23,
	Sounds_Cell_Plus5 = 24,
	Sounds_Ending_Bonus_Bomb = 25,
	Sounds_Shuffle = 26,
	Sounds_Wheel = 27,
	Sounds_MAX = 28,
};
