using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// The game's own preferences store: strings, ints and floats kept in memory and written to one
/// file, the main save, in Application.persistentDataPath. Nothing reaches the disk until Flush.
/// Flush can keep the previous file as a backup, which LoadMainSave falls back to when the main
/// save cannot be read.
/// </summary>
public static class AdvancedPlayerPrefs
{
	#region Variables
	public const string MAIN_SAVE_FILE_NAME = "AdvancedPlayerPrefs.json";
	public const string BACKUP_EXTENSION = ".bak";

	private class Store
	{
		public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
		public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
	}

	private static Store _store;
	private static bool _dirty;
	#endregion

	#region Paths
	public static string MainSavePath
	{
		get { return Path.Combine(Application.persistentDataPath, MAIN_SAVE_FILE_NAME); }
	}

	public static string BackupPath
	{
		get { return MainSavePath + BACKUP_EXTENSION; }
	}
	#endregion

	#region Loading and saving
	/// <summary>
	/// Reads the main save, replacing what is in memory; an unreadable main save is replaced by
	/// its backup, and with neither the store starts empty. Returns whether a file was read.
	/// </summary>
	public static bool LoadMainSave()
	{
		Store loaded = ReadFile(MainSavePath);
		if (loaded == null && File.Exists(MainSavePath))
		{
			Debug.LogWarning("AdvancedPlayerPrefs: main save unreadable, trying the backup");
		}
		if (loaded == null)
		{
			loaded = ReadFile(BackupPath);
		}
		_store = loaded ?? new Store();
		_dirty = false;
		return loaded != null;
	}

	/// <summary>
	/// Writes the store to the main save when anything changed since the last write. With
	/// keepBackup the previous main save is kept as the backup first.
	/// </summary>
	public static void Flush(bool keepBackup = true)
	{
		EnsureLoaded();
		if (!_dirty && File.Exists(MainSavePath))
		{
			return;
		}
		try
		{
			Directory.CreateDirectory(Path.GetDirectoryName(MainSavePath));
			if (keepBackup && File.Exists(MainSavePath))
			{
				File.Copy(MainSavePath, BackupPath, true);
			}
			// Written to a temporary file first, so a failed write never leaves half a save.
			string temporaryPath = MainSavePath + ".tmp";
			File.WriteAllText(temporaryPath, JsonSerializer.Serialize(_store, new JsonSerializerOptions { WriteIndented = true }));
			File.Move(temporaryPath, MainSavePath, true);
			_dirty = false;
		}
		catch (Exception ex)
		{
			Debug.LogError("AdvancedPlayerPrefs: could not write " + MainSavePath + ": " + ex.Message);
		}
	}

	private static Store ReadFile(string path)
	{
		if (!File.Exists(path))
		{
			return null;
		}
		try
		{
			Store store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path));
			if (store != null)
			{
				store.strings = store.strings ?? new Dictionary<string, string>();
				store.ints = store.ints ?? new Dictionary<string, int>();
				store.floats = store.floats ?? new Dictionary<string, float>();
			}
			return store;
		}
		catch (Exception ex)
		{
			Debug.LogWarning("AdvancedPlayerPrefs: could not read " + path + ": " + ex.Message);
			return null;
		}
	}

	private static void EnsureLoaded()
	{
		if (_store == null)
		{
			LoadMainSave();
		}
	}
	#endregion

	#region Keys
	public static bool HasKey(string key)
	{
		EnsureLoaded();
		return key != null && (_store.strings.ContainsKey(key) || _store.ints.ContainsKey(key) || _store.floats.ContainsKey(key));
	}

	public static void DeleteKey(string key)
	{
		EnsureLoaded();
		if (key != null && (_store.strings.Remove(key) | _store.ints.Remove(key) | _store.floats.Remove(key)))
		{
			_dirty = true;
		}
	}

	public static void DeleteAll()
	{
		EnsureLoaded();
		_store = new Store();
		_dirty = true;
	}
	#endregion

	#region Values
	public static string GetString(string key)
	{
		return GetString(key, string.Empty);
	}

	public static string GetString(string key, string defaultValue)
	{
		EnsureLoaded();
		string value;
		return key != null && _store.strings.TryGetValue(key, out value) ? value : defaultValue;
	}

	public static void SetString(string key, string value)
	{
		EnsureLoaded();
		_store.strings[key] = value ?? string.Empty;
		_store.ints.Remove(key);
		_store.floats.Remove(key);
		_dirty = true;
	}

	public static int GetInt(string key)
	{
		return GetInt(key, 0);
	}

	public static int GetInt(string key, int defaultValue)
	{
		EnsureLoaded();
		int value;
		return key != null && _store.ints.TryGetValue(key, out value) ? value : defaultValue;
	}

	public static void SetInt(string key, int value)
	{
		EnsureLoaded();
		_store.ints[key] = value;
		_store.strings.Remove(key);
		_store.floats.Remove(key);
		_dirty = true;
	}

	public static float GetFloat(string key)
	{
		return GetFloat(key, 0f);
	}

	public static float GetFloat(string key, float defaultValue)
	{
		EnsureLoaded();
		float value;
		return key != null && _store.floats.TryGetValue(key, out value) ? value : defaultValue;
	}

	public static void SetFloat(string key, float value)
	{
		EnsureLoaded();
		_store.floats[key] = value;
		_store.strings.Remove(key);
		_store.ints.Remove(key);
		_dirty = true;
	}
	#endregion
}
