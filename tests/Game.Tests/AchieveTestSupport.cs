using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityStandIn;

/// <summary>
/// Support for the J9/J10 tests: a fresh data folder per test, and a "restart" of the game's own
/// static singletons (a new process would start with them empty; Engine.Reset only clears the
/// engine's state).
/// </summary>
internal static class AchieveTestSupport
{
	public static string NewDataPath(string prefix)
	{
		string dataPath = Path.Combine(Path.GetTempPath(), prefix + "-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
		return dataPath;
	}

	public static void Cleanup(string dataPath)
	{
		Engine.Reset();
		ForgetGameStatics();
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
		try { Directory.Delete(dataPath, true); } catch (Exception) { }
	}

	/// <summary>Puts the game's static singletons back to their start values, as a new process has them.</summary>
	static readonly Type[] s_singletonOwners =
	{
		typeof(Data), typeof(UIManager), typeof(WindowManager), typeof(SteamConnect), typeof(MainMenuWindow), typeof(LobbyWindow),
		typeof(LobbySettingsManager), typeof(WarpartyPUNManager), typeof(WarpartyPUNRoomManager), typeof(PlayerProfileData),
		typeof(SurvivalPlayerProfileData), typeof(GameState), typeof(LevelGameState), typeof(Master), typeof(AchievementManager),
		typeof(WarpartyPUNGameSettingsManager), typeof(ScoreWindow),
	};

	public static void ForgetGameStatics()
	{
		const BindingFlags all = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly;
		// The old SteamConnect's Steam callbacks would answer too.
		object steam = typeof(SteamConnect).GetField("instance", all).GetValue(null);
		if (steam != null)
			foreach (FieldInfo cb in typeof(SteamConnect).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
				if (cb.GetValue(steam) is IDisposable d) d.Dispose();
		foreach (Type t in s_singletonOwners)
			foreach (FieldInfo f in t.GetFields(all))
			{
				if (f.IsLiteral || f.IsInitOnly) continue;
				object v = f.GetValue(null);
				if (v is System.Collections.IList list && !(v is Array)) list.Clear();
				else if (v is UnityEngine.Object || s_singletonOwners.Contains(f.FieldType) || (v != null && v.GetType().Name.Contains("UIWindow"))) f.SetValue(null, null);
			}
		typeof(Data).GetField("inited", all)?.SetValue(null, false);
		foreach (Type t in s_singletonOwners)
		{
			PropertyInfo p = t.GetProperty("Instance", all);
			if (p != null && p.SetMethod != null && p.GetIndexParameters().Length == 0) p.SetValue(null, null);
		}
		GameState.campaignMode = false;
		GameState.SurvivalMode = false;
		GameState.queueRanked = false;
		GameState.loadFromSave = false;
		WarpartyPUNRoomManager.CurrentRoomType = default(WarpartyPUNRoomManager.PUNRoomType);
		WarpartyNetworkBehaviour.s_levelHasLoaded = false;
		// Language and settings as a new process starts them (another test may have switched the language).
		SetStatic(typeof(Language), "settings", null);
		SetStatic(typeof(Language), "_currentTexts", null);
		SetStatic(typeof(Language), "_defaultTexts", null);
		SetStatic(typeof(Language), "_currentLanguage", LanguageCode.EN);
		SetStatic(typeof(SettingsSave), "_instance", null);
		SetStatic(typeof(UIManager), "instance", null);
		SetStatic(typeof(WindowManager), "instance", null);
		SetStatic(typeof(SteamConnect), "instance", null);
		SetStatic(typeof(AchievementManager), "achievementManager", null);
		SetStatic(typeof(Stats), "NextStatFlushMinimum", 0f);
		SetStatic(typeof(Stats), "EnsureFlushWhileDirtyRoutine", null);
		SetStatic(typeof(Stats), "dirtyStats", false);
		foreach (Stats.MilestoneTrackerID id in Enum.GetValues(typeof(Stats.MilestoneTrackerID)))
			if (Stats.milestoneTrackers.ContainsKey(id))
				Stats.milestoneTrackers[id] = 0;
		SetStatic(typeof(AchievementTracker), "AllPowerNames", null);
		SetStatic(typeof(AchievementTracker), "AllBuildingNames", null);
		SetStatic(typeof(AchievementTracker), "AllTalentNames", null);
		SetStatic(typeof(PlayerProfileData), "Instance", null);
		SetStatic(typeof(SurvivalPlayerProfileData), "Instance", null);
		SetStatic(typeof(MainMenuWindow), "instance", null);
	}

	static void SetStatic(Type t, string name, object value)
	{
		const BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
		FieldInfo f = t.GetField(name, flags);
		if (f != null) { f.SetValue(null, value); return; }
		PropertyInfo p = t.GetProperty(name, flags);
		if (p != null && p.CanWrite) p.SetValue(null, value);
	}

	public static object GetField(object o, string name)
	{
		return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.FlattenHierarchy)?.GetValue(o)
			?? o.GetType().BaseType?.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(o);
	}

	/// <summary>Boots the game behind the version check (game scene, no splash) up to the main menu.</summary>
	public static void BootToMainMenu()
	{
		string gameScene = Data.LevelSettings.game.sceneName;
		// Forgotten after reading the scene name, so the game loads its data again after the engine reset.
		ForgetGameStatics();
		Engine.Boot(gameScene);
		if (!Engine.StepUntil(() => MainMenuWindow.instance != null && MainMenuWindow.instance.Visible && GameObject.Find("Canvas/MainMenu") != null && PlayerProfileData.Instance != null, 600))
			throw new Exception("the main menu did not open");
		// Start of the profile singletons (leaderboard find and first download) runs on the next frames.
		Engine.Step(5);
	}
}
