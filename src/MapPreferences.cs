/*
 * String tables paired by position with enums: the text at an enum's integer value is what map
 * files store for that value, so each array must keep its enum's order.
 */
using UnityEngine;

public class MapPreferences
{
	//Same name as an enum is not allowed
	public static string[] mapPreferencesString = new string[] {
		"BgmMute", "EffectMute", "Lifes", "LifeUpTime","Country","Nickname", "Level","Exp","Rank7","Best7",
		"MoveMatch", "Cols", "Rows", "Colors",
		"LimitType", "LimitValue", "MissionType", "MissionItems", "MissionScore", "Tiles", "Cells", "Bombs",
	};

	/// <summary>
	/// MapPreferences_MAX counts the keys and has no string of its own.
	/// </summary>
	public enum MapPreferencesEnum
	{
		BgmMute = 0,
		EffectMute,
		Lifes,
		LifeUpTime,
		Country,
		Nickname,
		Level,
		Exp,
		Rank7,
		Best7,
		MoveMatch,
		Cols,
		Rows,
		Colors,
		LimitType, LimitValue, MissionType, MissionItems, MissionScore, Tiles, Cells, Bombs,
		MapPreferences_MAX
	};
	public enum MoveMatchType
	{
		MoveFreely, MatchOnly
	}
	public enum LimitType
	{
		Move, Time
	}
	//
	public static string[] LimitType2Stirng = new string[] { "Move", "Time" };
	public static string[] MoveMatchType2String = new string[] { "Free", "MatchOnly" };

	public enum MissionType
	{
		None = 0,
		Web,
		Color,
	}
	/// <summary>
	/// Parsing compares a line against each entry, so a new MissionType needs its text here as
	/// well.
	/// </summary>
	public static string[] MissionType2String = new string[] { "None", "Web", "Color" };
}
