// Stand-in for Unity's PlayerPrefs: a key/value store kept in a JSON file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static readonly object s_Lock = new object();
		static Dictionary<string, JToken> s_Values;
		static string s_LoadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, JToken> Values
		{
			get
			{
				string path = FilePath;
				if (s_Values == null || s_LoadedFrom != path)
				{
					s_Values = new Dictionary<string, JToken>();
					s_LoadedFrom = path;
					if (File.Exists(path))
					{
						try
						{
							JObject o = JObject.Parse(File.ReadAllText(path));
							foreach (KeyValuePair<string, JToken> kv in o) s_Values[kv.Key] = kv.Value;
						}
						catch (Exception e) { Debug.LogWarning("PlayerPrefs file unreadable: " + e.Message); }
					}
				}
				return s_Values;
			}
		}

		static void Set(string key, JToken value)
		{
			// Each set writes the whole file at once, unlike Unity, which writes PlayerPrefs to
			// disk only on Save or when the application quits.
			lock (s_Lock) { Values[key] = value; Save(); }
		}
		static JToken Get(string key)
		{
			lock (s_Lock) { JToken v; return Values.TryGetValue(key, out v) ? v : null; }
		}

		public static void SetInt(string key, int value) { Set(key, new JValue(value)); }
		public static void SetFloat(string key, float value) { Set(key, new JValue(value)); }
		public static void SetString(string key, string value) { Set(key, new JValue(value ?? "")); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue)
		{
			JToken v = Get(key);
			return v != null && v.Type == JTokenType.Integer ? v.Value<int>() : defaultValue;
		}
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue)
		{
			JToken v = Get(key);
			return v != null && (v.Type == JTokenType.Float || v.Type == JTokenType.Integer) ? v.Value<float>() : defaultValue;
		}
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue)
		{
			JToken v = Get(key);
			return v != null && v.Type == JTokenType.String ? v.Value<string>() : defaultValue;
		}
		public static void DeleteKey(string key) { lock (s_Lock) { if (Values.Remove(key)) Save(); } }
		public static void Save()
		{
			lock (s_Lock)
			{
				JObject o = new JObject();
				foreach (KeyValuePair<string, JToken> kv in Values) o[kv.Key] = kv.Value;
				File.WriteAllText(FilePath, o.ToString(Formatting.Indented));
			}
		}
	}
}
