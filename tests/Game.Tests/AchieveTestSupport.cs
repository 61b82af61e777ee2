using System;
using System.IO;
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
	public static void ForgetGameStatics()
	{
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
		ForgetGameStatics();
		Engine.Boot(Data.LevelSettings.game.sceneName);
		if (!Engine.StepUntil(() => MainMenuWindow.instance != null && GameObject.Find("Canvas/MainMenu") != null && PlayerProfileData.Instance != null, 600))
			throw new Exception("the main menu did not open");
		// Start of the profile singletons (leaderboard find and first download) runs on the next frames.
		Engine.Step(5);
	}
}
