/******************************
 *	웹서버 처리
 ******************************/
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Singleton component that builds request URLs, waits for each reply in a coroutine, reads quoted
/// fields out of the reply text and stores them in its fields. It reports each outcome to
/// GameController by SendMessage, as HttpPacketDone or HttpPacketFail with the PacketType.
/// </summary>
public class HttpSocket : MonoBehaviour
{
	/// <summary>
	/// Each value above NONE is an index into _ProtocolURL, so both must keep the same order; NONE
	/// would index out of range.
	/// </summary>
	public enum PacketType
	{
		NONE = -1,
		LOGIN,
		SAVE_DATA,
		GET_RANK7_TOP,
		GET_RANK9_TOP,
		GET_RANK7_DATA,
		GET_RANK9_DATA,
		SET_VERSION,
		GET_VERSION,
		GET_ITEMS,
		SAVE_ITEM,
		SAVE_REWORD,
	}

	// Public properties
	public bool m_bRankNeedUpdate7 = true;	// 랭킹 갱신이 필요한가?
	public bool m_bHasItem = false;
	/// <summary>
	/// ParseItems fills this with twenty counts, in item_01 to item_20 order.
	/// </summary>
	public int[] m_Items = new int[20];

	// Private container
	static HttpSocket s_Instance = null;
	//
	public static string _baseUrl = "http://203.0.113.10";	// the host points it at its server
	const string _URL_RESOURCES = "/app_ld"; 
	const string _URL_RESOURCES_REAL = "/app_ld_real"; 
	readonly string _resourcePath = ConstantObj.IsRealServer ? _URL_RESOURCES_REAL : _URL_RESOURCES;
	/// <summary>
	/// GET_RANK7_TOP and GET_RANK7_DATA share one script, as do the two rank 9 packet types.
	/// </summary>
	static string[] _ProtocolURL =
	{
		"/src/login.php",
		"/src/save_data.php",
		"/src/get_rank7_data.php",
		"/src/get_rank9_data.php",
		"/src/get_rank7_data.php",
		"/src/get_rank9_data.php",
		"/src/set_version.php",
		"/src/get_version.php",
		"/src/get_items.php",
		"/src/save_item.php",
		"/src/set_attention_reward.php",
	};

	//
	string _versionString = string.Empty;
	string _playerKey = string.Empty;
	int _exp = 0, _level = 1;
	int _best7 = 0, _rank7 = -1, _totUsers = 0;

	ArrayList _listRank7 = new ArrayList();

	// Properties
	public bool isLogin
	{
		get;
		private set;
	}

	public bool isSaveComplete
	{
		get;
		private set;
	}

	public long timestampServer
	{
		get;
		private set;
	}

	public long attentionTime
	{
		get;
		private set;
	}

	// Functions
	public static HttpSocket GetInstance( )
	{
		// Reuses a component already in the scene, otherwise creates a GameObject that holds a new
		// one.
		if( s_Instance == null )
		{
			s_Instance = FindObjectOfType( typeof( HttpSocket ) ) as HttpSocket;
			if( s_Instance == null )
			{
				s_Instance = new GameObject( "HttpSocket" ).AddComponent<HttpSocket>( );
			}
		}

		return s_Instance;
	}

	public string GetVersionString( )
	{
		return _versionString;
	}

	public string GetPlayerKey( )
	{
		return _playerKey;
	}

	public int GetExp( )
	{
		return _exp;
	}

	public int GetLevel( )
	{
		return _level;
	}

	public int GetBest7( )
	{
		return _best7;
	}

	public int GetRank7( )
	{
		return _rank7;
	}

	public int GetTotUser( )
	{
		return _totUsers;
	}

	public ArrayList GetRanks7( )
	{
		return _listRank7;
	}

	void Awake( )
	{
		isLogin = false;
		isSaveComplete = false;
		attentionTime = timestampServer = 0;
	}

	// HTTP GET
	public void GET( HttpSocket.PacketType protocol )
	{
		// The URL is _baseUrl, then the resource path chosen by ConstantObj.IsRealServer, then the
		// protocol's script path.
		StringBuilder requestUrl = new StringBuilder( );
		requestUrl.Append( _baseUrl );
		requestUrl.Append( _resourcePath );
		requestUrl.Append( HttpSocket._ProtocolURL[(int)protocol] );

		//
		StartCoroutine( WaitForPacket( protocol, requestUrl.ToString( ) ) );
	}

	// HTTP POST
	public void POST( HttpSocket.PacketType protocol, string KeyValue, string DataValue )
	{
		WWWForm form = new WWWForm( );
		// Each request sends a single form field.
		form.AddField( KeyValue, DataValue );

		StringBuilder requestUrl = new StringBuilder( );
		requestUrl.Append( _baseUrl );
		requestUrl.Append( _resourcePath );
		requestUrl.Append( HttpSocket._ProtocolURL[(int)protocol] );

		//
		StartCoroutine( WaitForPacket( protocol, requestUrl.ToString( ), form ) );
	}

	// 잘라서 Return
	string ParseText( WWW www, ref int pos, string findText, bool bTop = false )
	{
		// The search starts at the beginning when bTop is set, otherwise just after pos. The
		// result is the text between the next two single quotes, and pos is left on the closing
		// quote so the next call continues after it. Example: for Result='1' the quotes sit at 7
		// and 9, giving "1" with pos 9. An absent key returns empty and leaves pos unchanged, so
		// fields must be read in the order the reply lists them.
		int findStart = www.text.IndexOf( findText, bTop ? 0 : pos + 1 );
		if( findStart == -1 )
		{
			return string.Empty;
		}

		int start = www.text.IndexOf( @"'", findStart + 1 ) + 1;
		pos = www.text.IndexOf( @"'", start );

		return www.text.Substring( start, pos - start );
	}

	// 받기 기다리기
	IEnumerator WaitForPacket( HttpSocket.PacketType protocol, string _requestUrl, WWWForm form = null )
	{
		// A form makes the request a POST; without a form it is a GET.
		WWW www = form == null ? new WWW( _requestUrl ) : new WWW( _requestUrl, form );
		yield return www;

		// check for errors
		if( www.error != null )
		{
			// A transport error clears isLogin for every protocol except LOGIN, whereas a Result
			// other than 1 clears it only for LOGIN.
			if( protocol != PacketType.LOGIN )
				this.isLogin = false;

			GameController.GetInstance( ).SendMessage( "HttpPacketFail", protocol );
		}
		else
		{
			int pos = 0;
			string result = ParseText( www, ref pos, @"Result=", true );
			if( result != "1" )
			{
				if( protocol == PacketType.LOGIN )
					this.isLogin = false;
				
				GameController.GetInstance( ).SendMessage( "HttpPacketFail", protocol );

				// The timestamp is read after Result even on failure, continuing from pos.
				this.timestampServer = long.Parse( ParseText( www, ref pos, @"timestamp=" ) );
			}
			else
			{

				//
				this.timestampServer = long.Parse( ParseText( www, ref pos, @"timestamp=" ) );

				switch( protocol )
				{
				//
				case PacketType.GET_VERSION :
					this._versionString = ParseText( www, ref pos, @"num=" );
					break;
				case PacketType.LOGIN :
					this._playerKey = ParseText( www, ref pos, @"a=" );

					var text = ParseText( www, ref pos, @"exp=" );
					this._exp = int.Parse( text );
					text = ParseText( www, ref pos, @"level=" );
					this._level = int.Parse( text );
					text = ParseText( www, ref pos, @"top_score7=" );
					this._best7 = int.Parse( text );
					text = ParseText( www, ref pos, @"attention_time=" );
					long attention = 0;
					// A missing or non-numeric attention_time sets attentionTime to 0 instead of
					// throwing.
					if( long.TryParse( text, out attention ) )
						this.attentionTime = attention;
					else
						this.attentionTime = 0;
					
					//
					this.m_bRankNeedUpdate7 = true;

					this.isLogin = true;
					break;
				case PacketType.GET_RANK7_TOP:
				case PacketType.GET_RANK7_DATA:
					{
						this.isSaveComplete = true;
						// Rank7
						if( this.m_bRankNeedUpdate7 )
						{
							this.m_bRankNeedUpdate7 = false;
						}

						// The list is rebuilt from scratch on every rank reply.
						this._listRank7.Clear( );

						// 내 랭킹
						var value = ParseText( www, ref pos, @"rank=" );
						this._rank7 = int.Parse( value );

						// 유저수
						value = ParseText( www, ref pos, @"tuser=" );
						this._totUsers = int.Parse( value );

						// 리스트
						var end = www.text.IndexOf( @"</RANKS>" );
						pos = www.text.IndexOf( @"<RANKS>" ) + 5;
						// RANK entries are read field by field until pos passes the closing tag or
						// an entry number fails to parse.
						while( pos < end )
						{
							var rank = ParseText( www, ref pos, @"<RANK no=" );
							int rankNo = 0;
							if( int.TryParse( rank, out rankNo ) == false )
								break;

							var level = ParseText( www, ref pos, @"level=" );

							var snsKey = ParseText( www, ref pos, @"snskey=" );

							var uKey = ParseText( www, ref pos, @"ukey=" );

							var country = ParseText( www, ref pos, @"country=" );

							var dcountry = ParseText( www, ref pos, @"dcountry=" );

							var userName = ParseText( www, ref pos, @"name=" );
							// An entry without a name shows its ukey instead.
							if( string.IsNullOrEmpty( userName ) )
								userName = uKey;

							value = ParseText( www, ref pos, @"score=" );
							int score = 0;
							int.TryParse( value, out score );

							// A two-letter dcountry takes the place of country.
							RankData rankData = new RankData( 
								9, 
								rankNo, ( dcountry.Length == 2 ? dcountry : country ), 
								userName, 
								score,
								level,
								snsKey);
							this._listRank7.Add( rankData );
						}
					}
					break;
				case PacketType.GET_ITEMS:
				case PacketType.SAVE_ITEM:
					ParseItems( www, ref pos );
					break;
				case PacketType.SAVE_REWORD:
					ParseItems( www, ref pos );

					// After the item counts, item_last_utime replaces attentionTime.
					this.attentionTime = long.Parse( ParseText( www, ref pos, @"item_last_utime=" ) );
					break;
				}

				// Done is sent only after every field for the protocol has been stored.
				GameController.GetInstance( ).SendMessage( "HttpPacketDone", protocol );
			}
		}

		yield return null;
	}

	void ParseItems( WWW www, ref int pos )
	{
		for( var i = 0; i < 20; i++ )
		{
			StringBuilder text = new StringBuilder( );
			text.Append( "item_" );
			// D2 pads to two digits: i = 0 reads item_01 and i = 19 reads item_20.
			text.Append( ( i + 1 ).ToString( "D2" ) );
			text.Append( "=" );

			m_Items[i] = int.Parse( ParseText( www, ref pos, text.ToString( ) ) );
		}
		m_bHasItem = true;
	}

	// Request
	public void GetVersion( )
	{
		GET( PacketType.GET_VERSION );
	}
}
