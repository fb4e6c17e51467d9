/*
 * Loads and saves map text files in which each line is either a key followed by values or, after a
 * Tiles, Cells or Bombs key, a row of integers. Parsed settings go into the BoardCommon singleton
 * and the grids into this component's three lists, after which BoardController recomputes spacing.
 * Loading by index needs LoadMapList first, because indices refer to mapFileList, which is built
 * from the TextAssets under Resources/Maps. SaveMap writes the keys in the order the parser
 * expects, into that folder under Application.dataPath.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text;

using KeyValue = MapPreferences.MapPreferencesEnum;

public class MapDataManager : MonoBehaviour
{
	public static string mapExtender = ".txt";
	const string extender = "txt";
	public string loadMapFileName = string.Empty;

	/// <summary>
	/// This stays null until LoadMapList runs, and it holds asset names without extension.
	/// </summary>
	public static List<string> mapFileList = null;
	public static int mapFileCount = 0;

	const string RootFolderName = "Maps";
	const string RelativeMapFolderPath = "/Resources/" + RootFolderName +"/";

	// map tile info list
	public List<int> mapBlockList = new List<int>();
	public List<int> mapBoardList = new List<int>();
	public List<int> mapBombList = new List<int>();

	static MapDataManager s_Instance = null;

	/// <summary>
	/// This is the order in which a map file must list its keys. Parsing searches only from the
	/// last matched key onward, so a key earlier in this array than one already seen is not
	/// recognized and its line is treated as data.
	/// </summary>
	static MapPreferences.MapPreferencesEnum[] rowColFileds = new MapPreferences.MapPreferencesEnum[]
	{
		KeyValue.Cols, KeyValue.Rows,

		MapPreferences.MapPreferencesEnum.Colors,
		// 미션
		MapPreferences.MapPreferencesEnum.LimitType, MapPreferences.MapPreferencesEnum.LimitValue,
		MapPreferences.MapPreferencesEnum.MissionType, MapPreferences.MapPreferencesEnum.MissionItems, MapPreferences.MapPreferencesEnum.MissionScore,
		MapPreferences.MapPreferencesEnum.Tiles, MapPreferences.MapPreferencesEnum.Cells, MapPreferences.MapPreferencesEnum.Bombs
	};

	public static MapDataManager GetInstance()
	{
		if (s_Instance == null)
		{
			s_Instance = FindObjectOfType(typeof(MapDataManager)) as MapDataManager;
			if (s_Instance == null)
			{
				s_Instance = new GameObject("MapDataManager").AddComponent<MapDataManager>();
			}
		}
		return s_Instance;
	}

	// Map7 Full Path
	public static string getResMapPath()
	{
		return Application.dataPath + RelativeMapFolderPath;
	}

	public static void ShowExplorerMapFolder()
	{
		// Explorer expects backslashes, and /select, opens it with that path selected.
		string path = getResMapPath().Replace(@"/", @"\");
		System.Diagnostics.Process.Start("explorer.exe", "/select," + path);
	}

	static void CheckResMapDir()
	{
		string resMapPath = getResMapPath();
		if (!Directory.Exists(resMapPath))
			Directory.CreateDirectory(resMapPath);
	}

	// Map7 Full Path
	public static string GetPathFromMapListIndex(int fileIndex)
	{
		return getResMapPath() + mapFileList[fileIndex] + MapDataManager.mapExtender;
	}

	//
	public static void LoadMapList()
	{
		// The names are collected first, and the loaded assets are released afterwards.
		var objs = Resources.LoadAll(RootFolderName, typeof(TextAsset));

		if( mapFileList != null )
		{
			mapFileList.Clear( );
		}
		else
		{
			mapFileList = new List<string>( );
		}

		foreach (TextAsset asset in objs)
		{
			mapFileList.Add(asset.name); //asset.name 포멧
		}
		mapFileCount = mapFileList.Count;

		foreach( var each in objs )
		{
			Resources.UnloadAsset( each );
		}
	}

	/// <summary>
	/// LoadMapFile
	/// </summary>
	public void LoadMapFile(int fileIndex)
	{
		// Nothing changes, including loadMapFileName, if the index is not below mapFileCount or
		// the resource fails to load.
		if (fileIndex < mapFileCount)
		{
			TextAsset ta = Resources.Load(RootFolderName + "/" + mapFileList[fileIndex]) as TextAsset;
			if (ta != null)
			{
				loadMapFileName = mapFileList[fileIndex];
				// 파일이 없을 경우 터짐
				ProcessGameDataFromString(ta.text);
			}
		}
	}

	public void LoadMapFile(string fileName)
	{
		// An empty name clears loadMapFileName but leaves the loaded lists as they were.
		if (fileName != string.Empty)
		{
			StreamReader file = new StreamReader(fileName);
			string mapstr = file.ReadToEnd();
			file.Close();

			loadMapFileName = Path.GetFileNameWithoutExtension(fileName);
			ProcessGameDataFromString( mapstr );
		}
		else
			loadMapFileName = string.Empty;
	}

	//
	void ProcessGameDataFromString(string mapstr)
	{
		// Empty lines are dropped; the carriage returns left by CRLF endings are removed by the
		// column split below.
		string[] row = mapstr.Split(new string[] { "\n" }, System.StringSplitOptions.RemoveEmptyEntries);

		mapBlockList.Clear();
		mapBoardList.Clear();
		mapBombList.Clear();
		// The mission type is reset so that a map without a MissionType line ends up with None;
		// other BoardCommon settings change only when a line sets them.
		BoardCommon.GetInstance().m_eMissionType = MapPreferences.MissionType.None;

		int pos = 0;
		for( int i = 0; i < row.Length; i++ )
		{
			var thisRow = row[i];

			string[] col = thisRow.Split( new string[] { " ", "\r" }, System.StringSplitOptions.RemoveEmptyEntries );
			bool bValue = false;
			if( col.Length > 0 )
			{
				// The search starts at the current key, so that key may appear again but earlier
				// keys may not.
				for( var p = pos; bValue == false && p < rowColFileds.Length; p++ )
				{
					var fild = rowColFileds[p];
					if (col[0] == MapPreferences.mapPreferencesString[(int)fild])
					{
						bValue = true;
						// pos remembers the latest key so that the data lines after it know their
						// section.
						pos = p;

						switch (fild)
						{
							case KeyValue.Rows :
								BoardCommon.GetInstance().m_nSizeRow = int.Parse( col[1] );
								break;
							case KeyValue.Cols :
								BoardCommon.GetInstance().m_nSizeCol = int.Parse( col[1] );
								break;
							case KeyValue.Colors :
								BoardCommon.GetInstance().m_nCellCount = int.Parse( col[1] );
								break;
							case KeyValue.LimitType :
								// Any value other than the Move text selects Time.
								if (col[1] == MapPreferences.LimitType2Stirng[(int)MapPreferences.LimitType.Move])
									BoardCommon.GetInstance().m_eLimitType = MapPreferences.LimitType.Move;
								else
									BoardCommon.GetInstance().m_eLimitType = MapPreferences.LimitType.Time;
								break;
							case KeyValue.LimitValue :
								BoardCommon.GetInstance().m_nTimeLimit = int.Parse( col[1] );
								break;
							case KeyValue.MissionType:
								// An unknown mission name leaves the None that was set above.
								for (int j = 0; j < MapPreferences.MissionType2String.Length; j++)
								{
									if (col[1] == MapPreferences.MissionType2String[j])
									{
										BoardCommon.GetInstance().m_eMissionType = (MapPreferences.MissionType)j;
										break;
									}
								}
								break;
							case KeyValue.MissionItems :
								// The values after the key overwrite existing slots or are
								// appended, and then extra old slots are removed. Example: with 5
								// stored entries, the line MissionItems 2 4 has 3 columns, so it
								// overwrites slots 0 and 1 and RemoveRange(2, 3) leaves 2 entries.
								for( int j = 0; j < col.Length -1; j++ )
								{
									if (BoardCommon.GetInstance().m_arrColorsForMission.Count < j + 1)
										BoardCommon.GetInstance().m_arrColorsForMission.Add(int.Parse(col[j + 1]));
									else
										BoardCommon.GetInstance().m_arrColorsForMission[j] = int.Parse( col[j + 1] );
								}
								BoardCommon.GetInstance().m_arrColorsForMission.RemoveRange(col.Length - 1, BoardCommon.GetInstance().m_arrColorsForMission.Count - (col.Length - 1));
								break;
							case KeyValue.MissionScore :
								BoardCommon.GetInstance().m_nMissionScore = int.Parse( col[1] );
								break;
							// Section keys carry no value; their data comes from the lines that
							// follow.
							case KeyValue.Tiles :
								break;
							case KeyValue.Cells :
								break;
							case KeyValue.Bombs :
								break;
						}

						break;
					}
				}
			}

			// A line that is not a key is appended to the list of the current section and ignored
			// outside Tiles, Cells and Bombs. For example, a line before any key falls under Cols
			// at pos 0 and is skipped.
			if( bValue == false )
			{
				// 그냥
				switch( rowColFileds[pos] )
				{
					case KeyValue.Tiles:
						{
							for( int j = 0; j < col.Length; j++ )
							{
								mapBlockList.Add( int.Parse( col[j].Trim() ) );
							}
						}
						break;
					case KeyValue.Cells:
						{
							for (int j = 0; j < col.Length; j++)
							{
								mapBoardList.Add(int.Parse(col[j].Trim()));
							}
						}
						break;
					case KeyValue.Bombs:
						{
							for (int j = 0; j < col.Length; j++)
							{
								mapBombList.Add(int.Parse(col[j].Trim()));
							}
						}
						break;
				}
			}
		}
		// Spacing is recomputed from the row and column counts just loaded.
		BoardController.GetInstance().ChangeSpacing4RowCol();
	}

	// from test_mapeditor
	public void SaveMap( string fileName )
	{
		// The extension is added only when it appears nowhere in the name.
		if (fileName.Contains(mapExtender) == false)
			fileName = fileName + mapExtender;

		StringBuilder file = new StringBuilder();

		int width = BoardCommon.GetInstance().m_nSizeCol;
		int height = BoardCommon.GetInstance().m_nSizeRow;

		// Keys are written in rowColFileds order, which lets ProcessGameDataFromString read the
		// file back.
		file.Append( MapPreferences2String( KeyValue.Cols, width.ToString( ) ) );
		file.Append( MapPreferences2String( KeyValue.Rows, height.ToString( ) ) );
		file.Append( MapPreferences2String( KeyValue.Colors, BoardCommon.GetInstance().m_nCellCount.ToString() ) );
		file.Append( MapPreferences2String( KeyValue.LimitType, MapPreferences.LimitType2Stirng[(int)BoardCommon.GetInstance( ).m_eLimitType] ) );
		file.Append( MapPreferences2String( KeyValue.LimitValue, BoardCommon.GetInstance().m_nTimeLimit.ToString() ) );
		file.Append( MapPreferences2String( KeyValue.MissionType, MapPreferences.MissionType2String[(int)BoardCommon.GetInstance( ).m_eMissionType] ) );
		file.Append( MapPreferences2String( KeyValue.MissionItems, BoardCommon.GetInstance().m_arrColorsForMission ) );
		file.Append( MapPreferences2String( KeyValue.MissionScore, BoardCommon.GetInstance().m_nMissionScore.ToString() ) );

		//
		file.Append( MapPreferences2String( KeyValue.Tiles, string.Empty ) );
		// Each grid is written as height lines of width values, each value followed by a space,
		// reading the list from index 0 in row order.
		int index = 0;
		for( int y = 0; y < height; y++ )
		{
			for( int x = 0; x < width; x++ )
			{
				file.Append( mapBlockList[index] );	//Y축 내림차순, X축 올림차순 리스트 만들기.
				file.Append( " " );
				index++;
			}
			file.Append( "\r\n" );
		}

		file.Append( MapPreferences2String( KeyValue.Cells, string.Empty ) );
		index = 0;
		for( int y = 0; y < height; y++ )
		{
			for( int x = 0; x < width; x++ )
			{
				file.Append( mapBoardList[index] );	//Y축 내림차순, X축 올림차순 리스트 만들기.
				file.Append( " " );
				index++;
			}
			file.Append( "\r\n" );
		}

		file.Append( MapPreferences2String( KeyValue.Bombs, string.Empty ) );
		index = 0;
		for( int y = 0; y < height; y++ )
		{
			for( int x = 0; x < width; x++ )
			{
				file.Append( mapBombList[index] );	//Y축 내림차순, X축 올림차순 리스트 만들기.
				file.Append( " " );
				index++;
			}
			file.Append( "\r\n" );
		}

		// The name is joined to the Resources map folder, and an existing file of that name is
		// replaced.
		string mapPath = Path.Combine(getResMapPath(), fileName);
		// 기존 파일을 덮어 씀
		StreamWriter sr = new StreamWriter(mapPath);
		sr.Write(file.ToString());
		sr.Close();
	}

	// 하나
	static string MapPreferences2String( MapPreferences.MapPreferencesEnum key, string value )
	{
		StringBuilder text = new StringBuilder( );
		text.Append( MapPreferences.mapPreferencesString[(int)key] );
		text.Append( " " );
		text.Append( value );
		text.Append( "\r\n" );
		return text.ToString();
	}

	/// <summary>
	/// Writes the key and then each value after a space, e.g. MissionItems 2 4; an empty list
	/// leaves only the key.
	/// </summary>
	static string MapPreferences2String( MapPreferences.MapPreferencesEnum key, List<int> values )
	{
		StringBuilder text = new StringBuilder( );
		text.Append( MapPreferences.mapPreferencesString[(int)key] );
		for( int i = 0; i < values.Count; i++ )
		{
			text.Append( " " );
			text.Append( values[i] );
		}
		text.Append( "\r\n" );
		return text.ToString();
	}
}
