/*
 * Holds user data values in three typed dictionaries keyed by name. Each setter first removes the
 * key from all three dictionaries, so after a set a typed lookup under any other type returns its
 * default. Merge replays a newer collection through those setters, so the newer values win,
 * including a change of type. TotalPrefs counts the entries across all three dictionaries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TorvaRa.Networking.UserData
{
	/// <summary>
	/// A set of user data values, one dictionary per value type.
	/// </summary>
	public class MKUserDataCollection
	{
		public Dictionary<string, int> integers = new Dictionary<string, int>();
		public Dictionary<string, float> floats = new Dictionary<string, float>();
		public Dictionary<string, string> strings = new Dictionary<string, string>();

		/// <summary>
		/// Left out of the JSON because it is derived from the three dictionaries and has no setter
		/// to restore it.
		/// </summary>
		[JsonIgnore]
		public int TotalPrefs
		{
			get
			{
				return integers.Count + floats.Count + strings.Count;
			}
		}

		public bool HasKey(string key)
		{
			return integers.ContainsKey(key) || floats.ContainsKey(key) || strings.ContainsKey(key);
		}

		public int GetInt(string key, int defaultValue)
		{
			int value;
			return integers.TryGetValue(key, out value) ? value : defaultValue;
		}

		public float GetFloat(string key, float defaultValue)
		{
			float value;
			return floats.TryGetValue(key, out value) ? value : defaultValue;
		}

		public string GetString(string key, string defaultValue)
		{
			string value;
			return strings.TryGetValue(key, out value) ? value : defaultValue;
		}

		/// <summary>
		/// A key lives in one dictionary only, so setting it under one type removes it from the others.
		/// </summary>
		public void SetInt(string key, int value)
		{
			Remove(key);
			integers[key] = value;
		}

		public void SetFloat(string key, float value)
		{
			Remove(key);
			floats[key] = value;
		}

		public void SetString(string key, string value)
		{
			Remove(key);
			strings[key] = value;
		}

		public void Remove(string key)
		{
			integers.Remove(key);
			floats.Remove(key);
			strings.Remove(key);
		}

		public void Merge(MKUserDataCollection newer)
		{
			// Order matters when the newer collection holds one key in several dictionaries:
			// strings are set last, so they win over floats, and floats win over integers.
			foreach (var pair in newer.integers) SetInt(pair.Key, pair.Value);
			foreach (var pair in newer.floats) SetFloat(pair.Key, pair.Value);
			foreach (var pair in newer.strings) SetString(pair.Key, pair.Value);
		}
	}
}
