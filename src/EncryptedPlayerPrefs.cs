using UnityEngine;
using System;
using System.Text;

/// <summary>
/// PlayerPrefs with the values stored encrypted: XOR with a fixed key, then Base64. Keys are plain.
/// </summary>
public static class EncryptedPlayerPrefs {

	const string c_key = "HexPuzzleKey";

	public static string GetString(string key, string defaultValue) {
		if ( !PlayerPrefs.HasKey(key) )
			return defaultValue;
		return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(PlayerPrefs.GetString(key))));
	}

	public static void SetString(string key, string value) {
		PlayerPrefs.SetString(key, Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(value))));
	}

	static byte[] Xor(byte[] data) {
		for ( int i = 0 ; i < data.Length ; ++i )
			data[i] ^= (byte)c_key[i % c_key.Length];
		return data;
	}
}
