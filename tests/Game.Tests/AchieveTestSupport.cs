using System;
using System.IO;
using UnityEngine;
using UnityStandIn;

/// <summary>
/// Support for the J9/J10 tests: a fresh data folder per test, and a "restart" with the game's
/// statics as a new process has them (GameTestSupport).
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
		GameTestSupport.ForgetGameStatics();
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
		try { Directory.Delete(dataPath, true); } catch (Exception) { }
	}

	/// <summary>Boots the game behind the version check (game scene, no splash) up to the main menu.</summary>
	public static void BootToMainMenu()
	{
		string gameScene = Data.LevelSettings.game.sceneName;
		// Forgotten after reading the scene name, so the game loads its data again after the engine reset.
		GameTestSupport.ForgetGameStatics();
		Engine.Boot(gameScene);
		if (!Engine.StepUntil(() => MainMenuWindow.instance != null && MainMenuWindow.instance.Visible && GameObject.Find("Canvas/MainMenu") != null && PlayerProfileData.Instance != null, 600))
			throw new Exception("the main menu did not open");
		// Start of the profile singletons (leaderboard find and first download) runs on the next frames.
		Engine.Step(5);
	}
}
