// Stands in for the game's web server: the /app_ld/src/*.php (and /app_ld_real/src/*.php) requests
// that HttpSocket makes. Each request carries the form field P (comma-separated, as GameController
// builds it); each reply is the key='value' text that HttpSocket.ParseText reads, in the order it reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace GameServer
{
	public class Server
	{
		class Player
		{
			public string Key, DeviceId, Nick, SimCountry, Country, SnsId;
			public int Level = 1, Exp;
			public Dictionary<string, int> Best = new Dictionary<string, int>();	// by board mode ("7", "9")
			public int[] Items = new int[20];	// item_01 .. item_20
			public long RewardTime;	// unix seconds of the last roulette reward, 0 for never
			public int BestOf(string mode) => Best.TryGetValue(mode, out int s) ? s : 0;
		}

		// Roulette columns (Life, Shuffle, Time, Combo, Hint, Line, Box) to item numbers
		// (item_01 Shuffle, 02 Line, 03 Combo, 04 Hint, 05 Time, 06 Box); Life is kept on the phone.
		static readonly int[] RewardColumnToItem = { 0, 1, 5, 3, 4, 2, 6 };

		readonly List<Player> players = new List<Player>();
		HttpListener listener;
		Thread thread;

		public string Version { get; set; }
		public int Port { get; private set; }
		// Server time in unix seconds; tests may replace it.
		public Func<long> Clock = () => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

		public Server(string version = "1.0.0")
		{
			Version = version;
		}

		// Port 0 takes a free port.
		public void Start(int port)
		{
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			thread = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
			thread.Start();
		}

		public void Stop()
		{
			listener.Stop();
			listener.Close();
			thread.Join();
		}

		void Serve()
		{
			while (true)
			{
				HttpListenerContext ctx;
				try { ctx = listener.GetContext(); }
				catch (Exception) { return; }	// stopped
				try
				{
					string reply = Answer(ctx.Request.Url.AbsolutePath, ReadP(ctx.Request));
					ctx.Response.StatusCode = reply == null ? 404 : 200;
					byte[] bytes = Encoding.UTF8.GetBytes(reply ?? "not found");
					ctx.Response.ContentType = "text/plain; charset=utf-8";
					ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("GameServer: " + e);
					ctx.Response.StatusCode = 500;
				}
				ctx.Response.Close();
			}
		}

		// P from a url-encoded form body (as WWWForm posts it) or the query.
		static string ReadP(HttpListenerRequest req)
		{
			string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
			return System.Web.HttpUtility.ParseQueryString(body)["P"] ?? req.QueryString["P"] ?? "";
		}

		// The reply for a path and P, or null for an unknown path.
		public string Answer(string path, string p)
		{
			Match m = Regex.Match(path, "^/app_ld(?:_real)?/src/([a-z0-9_]+)\\.php$");
			if (!m.Success)
				return null;
			string[] f = p.Split(',');
			lock (players)
			{
				switch (m.Groups[1].Value)
				{
				case "get_version": return Ok().Append(" num='").Append(Version).Append("'").ToString();
				case "login": return Login(f);
				case "save_data": return Find(f[0]) is Player sp ? SaveData(sp, f) : Fail();
				case "get_rank7_data": return Find(f[0]) is Player rp7 ? Ranks(rp7, "7", f) : Fail();
				case "get_rank9_data": return Find(f[0]) is Player rp9 ? Ranks(rp9, "9", f) : Fail();
				case "get_items": return Find(f[0]) is Player ip ? Items(Ok(), ip).ToString() : Fail();
				case "save_item": return Find(f[0]) is Player si ? SaveItem(si, f) : Fail();
				case "set_attention_reward": return Find(f[0]) is Player ar ? Reward(ar, f) : Fail();
				}
			}
			return null;
		}

		StringBuilder Ok() => new StringBuilder("Result='1' timestamp='").Append(Clock()).Append("'");
		string Fail() => "Result='0' timestamp='" + Clock() + "'";
		Player Find(string key) => players.FirstOrDefault(pl => pl.Key == key);

		// P: device id, nick, 0, app version, SIM country, locale, model, accounts, country, facebook flag, facebook id
		string Login(string[] f)
		{
			if (f.Length < 11 || f[0].Length == 0)
				return Fail();
			Player pl = players.FirstOrDefault(x => x.DeviceId == f[0]);
			if (pl == null)
			{
				pl = new Player { Key = (100001 + players.Count).ToString(), DeviceId = f[0] };
				players.Add(pl);
			}
			pl.Nick = f[1];
			pl.SimCountry = f[4];
			pl.Country = f[8];
			pl.SnsId = f[9] == "1" ? f[10] : "";
			return Ok().Append(" a='").Append(pl.Key).Append("' exp='").Append(pl.Exp).Append("' level='").Append(pl.Level)
				.Append("' top_score7='").Append(pl.BestOf("7")).Append("' attention_time='").Append(pl.RewardTime).Append("'").ToString();
		}

		// P: key, best score, (empty), board mode, level, exp
		string SaveData(Player pl, string[] f)
		{
			pl.Best[f[3]] = Math.Max(pl.BestOf(f[3]), int.Parse(f[1]));
			pl.Level = int.Parse(f[4]);
			pl.Exp = int.Parse(f[5]);
			return Ok().ToString();
		}

		// P: key, from, to. A range (to > from) lists those zero-based ranks, e.g. "0,9" the top ten;
		// "0,0" lists the ten around the player (five above, four below).
		string Ranks(Player pl, string mode, string[] f)
		{
			List<Player> order = players.OrderByDescending(x => x.BestOf(mode)).ThenBy(x => int.Parse(x.Key)).ToList();
			int rank = order.IndexOf(pl), from = int.Parse(f[1]), to = int.Parse(f[2]);
			if (to <= from)
			{
				from = Math.Max(0, rank - 5);
				to = rank + 4;
			}
			StringBuilder sb = Ok().Append(" rank='").Append(rank).Append("' tuser='").Append(order.Count).Append("' <RANKS>");
			for (int i = from; i <= to && i < order.Count; i++)
			{
				Player x = order[i];
				sb.Append("<RANK no='").Append(i).Append("' level='").Append(x.Level).Append("' snskey='").Append(x.SnsId)
					.Append("' ukey='").Append(x.Key).Append("' country='").Append(x.SimCountry).Append("' dcountry='").Append(x.Country)
					.Append("' name='").Append(x.Nick).Append("' score='").Append(x.BestOf(mode)).Append("'/>");
			}
			return sb.Append("</RANKS>").ToString();
		}

		StringBuilder Items(StringBuilder sb, Player pl)
		{
			for (int i = 0; i < 20; i++)
				sb.Append(" item_").Append((i + 1).ToString("D2")).Append("='").Append(pl.Items[i]).Append("'");
			return sb;
		}

		// P: key, item number (01..20), signed amount
		string SaveItem(Player pl, string[] f)
		{
			pl.Items[int.Parse(f[1]) - 1] += int.Parse(f[2]);
			return Items(Ok(), pl).ToString();
		}

		// P: key, roulette columns "02^05", counts "3^1" (both may be empty: lives only)
		string Reward(Player pl, string[] f)
		{
			string[] cols = f[1].Split('^', StringSplitOptions.RemoveEmptyEntries), counts = f[2].Split('^', StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < cols.Length; i++)
				pl.Items[RewardColumnToItem[int.Parse(cols[i])] - 1] += int.Parse(counts[i]);
			pl.RewardTime = Clock();
			return Items(Ok(), pl).Append(" item_last_utime='").Append(pl.RewardTime).Append("'").ToString();
		}
	}
}
