// Stand-in for Unity's assets and storage: Resources/TextAsset (files under dataPath/Resources),
// PlayerPrefs (a file under persistentDataPath), textures (blank pixels, real PNG encoding), WWW/WWWForm (HTTP).
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// Resources loads any file under dataPath/Resources as a TextAsset. PlayerPrefs keeps escaped
	/// key-tab-value lines in a file that is read once and rewritten on each SetString. Texture2D
	/// holds zeroed RGBA bytes, which ReadPixels copies from RenderTexture.active and EncodeToPNG
	/// writes out as an 8-bit RGBA PNG. WWW starts its HTTP request as soon as it is constructed.
	/// </summary>
	public class TextAsset : Object
	{
		public TextAsset(byte[] bytes) { this.bytes = bytes; }
		public byte[] bytes { get; }
		public string text => Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
		public override string ToString() => text;
	}

	// Every file counts as a TextAsset; a path names it without its extension, relative to Resources.
	public static class Resources
	{
		static string Root => Path.Combine(Application.dataPath, "Resources");
		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path, Type type)
		{
			string full = Path.Combine(Root, path), dir = Path.GetDirectoryName(full), file = Path.GetFileName(full);
			// Any type a TextAsset cannot stand for, such as a texture or prefab, gives null in
			// this stub, whereas Unity loads those assets.
			if (!Directory.Exists(dir) || !type.IsAssignableFrom(typeof(TextAsset))) return null;
			var found = Files(dir, SearchOption.TopDirectoryOnly).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == file);
			return found == null ? null : Asset(found);
		}
		public static Object[] LoadAll(string path, Type type)
		{
			string dir = Path.Combine(Root, path);
			if (!Directory.Exists(dir) || !type.IsAssignableFrom(typeof(TextAsset))) return new Object[0];
			return Files(dir, SearchOption.AllDirectories).Select(Asset).ToArray();
		}
		// Nothing is cached, so there is nothing to free.
		public static void UnloadAsset(Object assetToUnload) { }
		static IEnumerable<string> Files(string dir, SearchOption o) =>
			Directory.GetFiles(dir, "*", o).Where(f => !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal);
		static Object Asset(string file) => new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
	}

	// Read on first use, written on every change: one "key<TAB>value" line a key, escaped.
	public static class PlayerPrefs
	{
		static Dictionary<string, string> prefs;
		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
		static Dictionary<string, string> Prefs => prefs ??= File.Exists(FilePath)
			? File.ReadAllLines(FilePath).Select(l => l.Split('\t')).Where(p => p.Length == 2)
				.ToDictionary(p => Uri.UnescapeDataString(p[0]), p => Uri.UnescapeDataString(p[1]))
			: new Dictionary<string, string>();
		public static void SetString(string key, string value) { Prefs[key] = value; Save(); }
		public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out var v) ? v : defaultValue;
		public static bool HasKey(string key) => Prefs.ContainsKey(key);
		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllLines(FilePath, Prefs.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
		}
		internal static void Forget() => prefs = null;
	}

	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	// Pixels are RGBA bytes, bottom row first, all zero until something copies into them.
	public class Texture : Object
	{
		internal readonly byte[] data;
		public int width { get; }
		public int height { get; }
		internal Texture(int width, int height) { this.width = width; this.height = height; data = new byte[width * height * 4]; }
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }
		public RenderTexture(int width, int height, int depth) : base(width, height) { }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) : base(width, height) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : base(width, height) { }
		// Copies a block of RenderTexture.active; without one it reads the screen, which shows nothing.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			var src = RenderTexture.active;
			int w = Math.Min((int)source.width, width - destX), sx = (int)source.x;
			for (int y = 0; y < (int)source.height && destY + y < height; y++)
			{
				int at = ((destY + y) * width + destX) * 4, sy = (int)source.y + y;
				if (src == null || sy >= src.height) Array.Clear(data, at, w * 4);
				else Array.Copy(src.data, (sy * src.width + sx) * 4, data, at, Math.Min(w, src.width - sx) * 4);
			}
		}
		public byte[] EncodeToPNG()
		{
			var raw = new MemoryStream();
			using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
				for (int y = height - 1; y >= 0; y--) { z.WriteByte(0); z.Write(data, y * width * 4, width * 4); }
			var header = new byte[13];
			BinaryPrimitives.WriteInt32BigEndian(header, width);
			BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
			header[8] = 8;
			header[9] = 6;
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
		static void Chunk(Stream s, string type, byte[] body)
		{
			var b = new byte[body.Length + 12];
			BinaryPrimitives.WriteInt32BigEndian(b, body.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, b, 4);
			body.CopyTo(b, 8);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < b.Length - 4; i++)
			{
				crc ^= b[i];
				for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (0 - (crc & 1)));
			}
			BinaryPrimitives.WriteUInt32BigEndian(b.AsSpan(b.Length - 4), ~crc);
			s.Write(b);
		}
	}

	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
	}

	// A real HTTP request (GET, or a form-urlencoded POST); a coroutine yielding it goes on once it is done.
	public class WWW : IDisposable
	{
		/// <summary>
		/// Requests fail after ten seconds here, while Unity's WWW sets no timeout of its own.
		/// </summary>
		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly Task request;
		public string url { get; }
		public byte[] bytes { get; private set; } = new byte[0];
		public string error { get; private set; }
		public WWW(string url) : this(url, (HttpContent)null) { }
		public WWW(string url, WWWForm form) : this(url, new FormUrlEncodedContent(form.fields)) { }
		WWW(string url, HttpContent post) { this.url = url; request = Fetch(post); }
		async Task Fetch(HttpContent post)
		{
			try
			{
				using var r = post == null ? await http.GetAsync(url) : await http.PostAsync(url, post);
				bytes = await r.Content.ReadAsByteArrayAsync();
				if (!r.IsSuccessStatusCode) error = (int)r.StatusCode + " " + r.ReasonPhrase;
			}
			catch (Exception e) { error = e.Message; }
		}
		internal bool Wait() { request.Wait(); return true; }
		public string text => Encoding.UTF8.GetString(bytes);
		// The image's size is read from a PNG header; other data gives Unity's 8x8 placeholder.
		public Texture2D texture => bytes.Length > 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G'
			? new Texture2D(BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(20)))
			: new Texture2D(8, 8);
		/// <summary>
		/// This is empty here, so the request runs on and keeps its data, whereas Unity's Dispose
		/// aborts the download.
		/// </summary>
		public void Dispose() { }
	}
}
