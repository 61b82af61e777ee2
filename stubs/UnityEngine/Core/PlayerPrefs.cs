// Stand-in for UnityEngine (Unity engine): PlayerPrefs kept in a JSON file under persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public class PlayerPrefs
	{
		static readonly object s_Lock = new object();
		static Dictionary<string, object> s_Values;
		static string s_Path;

		internal const string FileName = "PlayerPrefs.json";

		internal static void ResetCache()
		{
			lock (s_Lock) { s_Values = null; s_Path = null; }
		}

		static Dictionary<string, object> Values
		{
			get
			{
				if (s_Values != null) return s_Values;
				s_Path = Path.Combine(Application.persistentDataPath, FileName);
				s_Values = Read(s_Path);
				return s_Values;
			}
		}

		static Dictionary<string, object> Read(string path)
		{
			var values = new Dictionary<string, object>();
			try
			{
				if (File.Exists(path))
				{
					using var doc = JsonDocument.Parse(File.ReadAllText(path));
					foreach (var p in doc.RootElement.EnumerateObject())
					{
						var v = p.Value;
						if (v.ValueKind != JsonValueKind.Object) continue;
						string t = v.TryGetProperty("type", out var te) ? te.GetString() : "string";
						if (!v.TryGetProperty("value", out var ve)) continue;
						switch (t)
						{
							case "int": values[p.Name] = ve.GetInt32(); break;
							case "float": values[p.Name] = (float)ve.GetDouble(); break;
							default: values[p.Name] = ve.GetString() ?? ""; break;
						}
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
			}
			return values;
		}

		/// <summary>
		/// Unity's PlayerPrefs also has float accessors, DeleteKey and DeleteAll, which are absent
		/// here, though floats in the file are still read.
		/// </summary>
		public static void SetInt(string key, int value) { lock (s_Lock) Values[key] = value; }
		public static void SetString(string key, string value) { lock (s_Lock) Values[key] = value ?? ""; }
		/// <summary>
		/// Unity also has a GetInt(key) overload defaulting to 0; only the two-argument form is
		/// here.
		/// </summary>
		public static int GetInt(string key, int defaultValue) { lock (s_Lock) return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
		public static string GetString(string key) => GetString(key, "");
		public static string GetString(string key, string defaultValue) { lock (s_Lock) return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
		public static bool HasKey(string key) { lock (s_Lock) return Values.ContainsKey(key); }

		public static void Save()
		{
			lock (s_Lock)
			{
				var values = Values;   // sets s_Path
				Write(s_Path, values);
			}
		}

		/// Sets ints and writes only those keys to the file at once (the player's own settings, e.g. the screen
		/// size, which a standalone player keeps whether or not the game saves its preferences).
		internal static void SetIntsAndKeep(params (string key, int value)[] pairs)
		{
			lock (s_Lock)
			{
				var values = Values;   // sets s_Path
				var onDisk = Read(s_Path);
				foreach (var (key, value) in pairs) values[key] = onDisk[key] = value;
				Write(s_Path, onDisk);
			}
		}

		static void Write(string path, Dictionary<string, object> values)
		{
			try
			{
				using var ms = new MemoryStream();
				using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = true }))
				{
					w.WriteStartObject();
					foreach (var kv in values)
					{
						w.WriteStartObject(kv.Key);
						switch (kv.Value)
						{
							case int i: w.WriteString("type", "int"); w.WriteNumber("value", i); break;
							case float f: w.WriteString("type", "float"); w.WriteNumber("value", f); break;
							default: w.WriteString("type", "string"); w.WriteString("value", (string)kv.Value); break;
						}
						w.WriteEndObject();
					}
					w.WriteEndObject();
				}
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllBytes(path, ms.ToArray());
			}
			catch (Exception e)
			{
				Debug.LogWarning("PlayerPrefs: could not write " + path + ": " + e.Message);
			}
		}

		internal static void SaveIfLoaded()
		{
			if (s_Values != null) Save();
		}
	}
}
