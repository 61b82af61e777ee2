using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>
/// J9: winning a skirmish counts the win milestones (WarpartyPlayer.UpdatePlayerMilestoneTracker),
/// kept in Steam stats and in the local stats save, read back after a restart and counted on in
/// the next match; a milestone that reaches its target and the structures built over two matches
/// unlock achievements in the Steam stand-in.
/// </summary>
public class J9AchievementsStatsTests
{
	/// <summary>
	/// A versus-AI skirmish from the main menu, played past the minimum game time for milestones
	/// (the game clock moved on with the game's own AddGameTime); returns the local human player.
	/// </summary>
	static HumanPlayer StartSkirmish()
	{
		GameObject.Find("Canvas/MainMenu").transform.Find("Panel/AISkirmishButton").GetComponent<Button>().onClick.Invoke();
		Button start = null;
		Assert.True(Engine.StepUntil(() => (start = GameObject.Find("Canvas/LobbyWindow")?.GetComponentsInChildren<Button>(true).FirstOrDefault(b => b.name == "StartGameButton")) != null
			&& start.gameObject.activeInHierarchy && start.interactable, 300), "the skirmish lobby did not open");
		start.onClick.Invoke();
		Assert.True(Engine.StepUntil(() => WarpartyPlayer.AllGamePlayers.Count == 2 && !WindowManager.Instance.LoadingWindowActive
			&& WarpartyPlayer.AllGamePlayers.All(p => p.oSpawnpoint != null), 2500), "the skirmish did not start");
		WarpartyPUNGameSettingsManager.Instance.AddGameTime(61);
		Engine.Step(2);
		return WarpartyPlayer.Local;
	}

	/// <summary>The AI has nothing left and is marked defeated (as AIPlayer.AiUpdate does): the human wins.</summary>
	static void WinSkirmish(HumanPlayer human)
	{
		WarpartyPlayer.AllGamePlayers.First(p => p != human).MarkThisPlayerDefeated();
		Assert.True(Engine.StepUntil(() => human.eCurrentVictoryState == WarpartyPlayer.VictoryState.VS_Won, 60));
		Engine.Step(5);
	}

	static int FactionWins()
	{
		return Stats.milestoneTrackers[Stats.MilestoneTrackerID.MIKA_WINS] + Stats.milestoneTrackers[Stats.MilestoneTrackerID.CHAR_WINS]
			+ Stats.milestoneTrackers[Stats.MilestoneTrackerID.SAGE_WINS];
	}

	/// <summary>The twelve player building types, in the order AchievementTracker lists them.</summary>
	static BuildingEntityType[] PlayerBuildings()
	{
		return Utility.GetAllEnumValues<BuildingEntityType>().Where(b => b != BuildingEntityType.ET_None && b != BuildingEntityType.ET_AllBuildings
			&& (4095 & (int)b) == (int)b).ToArray();
	}

	/// <summary>Resources path of a faction's building prefab ("Prefabs/Entities/Sage/Sage Gather Hut"), a yard's with " Yard".</summary>
	static string BuildingPrefabPath(FactionType faction, BuildingEntityType b, string suffix = "")
	{
		string f = faction.ToString().Substring(3);
		return "Prefabs/Entities/" + f + "/" + f + " " + Regex.Replace(b.ToString().Substring(3), "(?<=[a-z])(?=[A-Z])", " ") + suffix;
	}

	/// <summary>Creates the prefab for the player in a row in front of its spawn, as the game spawns entities.</summary>
	static void CreateFor(HumanPlayer player, string prefabPath, int column, int row)
	{
		GameObject prefab = Resources.Load<GameObject>(prefabPath);
		Assert.True(prefab != null, prefabPath + " is not shipped");
		Utility.CreateEntity(player.oSpawnpoint.transform.position + new Vector3(-24 + 4 * column, 0, 12 + 4 * row), Quaternion.identity, prefab.GetComponent<BaseEntity>(), player);
	}

	static bool InBuildOrder(HumanPlayer player, FactionType faction, BuildingEntityType b)
	{
		return player.BuildOrder.Any(e => e.faction == faction && e.buildingType == b);
	}

	static bool SteamAchieved(AchievementManager.AchievementId id)
	{
		bool achieved;
		return SteamUserStats.GetAchievement(id.ToString(), out achieved) && achieved;
	}

	[Fact]
	public void MilestonesAreStoredReadBackAfterRestartAndUnlockAchievements()
	{
		string dataPath = AchieveTestSupport.NewDataPath("j9");
		try
		{
			AchieveTestSupport.BootToMainMenu();
			HumanPlayer player = StartSkirmish();

			// This match's structures: every Mika and Char one, spawned finished for the player (as a done yard spawns its building); each
			// registers through its client init (build order → AchievementTracker.BuiltBuilding).
			BuildingEntityType[] buildings = PlayerBuildings();
			Assert.Equal(12, buildings.Length);
			FactionType[] firstFactions = { FactionType.FT_Mika, FactionType.FT_Char };
			for (int row = 0; row < firstFactions.Length; ++row)
				for (int i = 0; i < buildings.Length; ++i)
					CreateFor(player, BuildingPrefabPath(firstFactions[row], buildings[i]), i, row);
			Assert.True(Engine.StepUntil(() => firstFactions.All(f => buildings.All(b => InBuildOrder(player, f, b))), 60), "not every Mika and Char structure is in the build order: missing "
				+ string.Join(", ", firstFactions.SelectMany(f => buildings.Where(b => !InBuildOrder(player, f, b)).Select(b => f + ":" + b))));
			Assert.False(SteamAchieved(AchievementManager.AchievementId.BUILD_ALL_STRUCTURES));

			// A skirmish win: the win milestones count up and are written to the local stats save.
			WinSkirmish(player);
			Assert.Equal(1, Stats.milestoneTrackers[Stats.MilestoneTrackerID.SKIRMISH_WINS]);
			Assert.Equal(1, FactionWins());
			Assert.Contains("SKIRMISH_WINS=1", File.ReadAllText(AdvancedPlayerPrefs.MainSavePath));

			// 25 wild T-Rex kills reach KILL_25_TREX's target: unlocked in Steam (and stats stored).
			Assert.False(SteamAchieved(AchievementManager.AchievementId.KILL_25_TREX));
			player.UpdatePlayerMilestoneTracker(Stats.MilestoneTrackerID.WILD_TREX_KILLS, 25);
			Assert.True(AchievementManager.Instance.achievements[AchievementManager.AchievementId.KILL_25_TREX].Achieved);
			Assert.True(SteamAchieved(AchievementManager.AchievementId.KILL_25_TREX));

			// Restart: stats and achievement flags come back from the stats save and Steam.
			Engine.Reset();
			AchieveTestSupport.BootToMainMenu();
			Assert.True(Engine.StepUntil(() => AchievementManager.Instance.achievements[AchievementManager.AchievementId.KILL_25_TREX].Achieved, 300), "achievements were not read back");
			Assert.Equal(1, Stats.milestoneTrackers[Stats.MilestoneTrackerID.SKIRMISH_WINS]);
			Assert.Equal(25, Stats.milestoneTrackers[Stats.MilestoneTrackerID.WILD_TREX_KILLS]);
			Assert.Equal(1, FactionWins());

			// The next match's win counts on from the stored value.
			player = StartSkirmish();
			// That match's Sage structures (Sage have no watch tower): a settlement, and a yard of every
			// other kind, which (Sage build without builders) becomes the building and so enters the
			// build order and the structure set; the set is complete only when the last yard is done.
			BuildingEntityType[] sageBuildings = buildings.Where(b => b != BuildingEntityType.ET_WatchTower).ToArray();
			for (int i = 0; i < sageBuildings.Length; ++i)
				CreateFor(player, BuildingPrefabPath(FactionType.FT_Sage, sageBuildings[i], sageBuildings[i] == BuildingEntityType.ET_Settlement ? "" : " Yard"), i, 0);
			Assert.True(Engine.StepUntil(() => InBuildOrder(player, FactionType.FT_Sage, BuildingEntityType.ET_Settlement), 30), "the Sage settlement is not in the build order");
			Assert.False(InBuildOrder(player, FactionType.FT_Sage, BuildingEntityType.ET_House), "a yard counted before it was finished");
			Assert.False(SteamAchieved(AchievementManager.AchievementId.BUILD_ALL_STRUCTURES));
			Assert.True(Engine.StepUntil(() => sageBuildings.All(b => InBuildOrder(player, FactionType.FT_Sage, b)), 300), "not every finished Sage structure is in the build order: missing "
				+ string.Join(", ", sageBuildings.Where(b => !InBuildOrder(player, FactionType.FT_Sage, b))));
			Assert.True(SteamAchieved(AchievementManager.AchievementId.BUILD_ALL_STRUCTURES));
			Assert.True(AchievementManager.Instance.achievements[AchievementManager.AchievementId.BUILD_ALL_STRUCTURES].Achieved);
			WinSkirmish(player);
			Assert.Equal(2, Stats.milestoneTrackers[Stats.MilestoneTrackerID.SKIRMISH_WINS]);
			Assert.Equal(2, FactionWins());
			int steamWins;
			Assert.True(SteamUserStats.GetStat("SkirmishWon", out steamWins));
			Assert.Equal(2, steamWins);

			// Still unlocked after the match's end.
			Assert.True(SteamAchieved(AchievementManager.AchievementId.BUILD_ALL_STRUCTURES));
		}
		finally
		{
			AchieveTestSupport.Cleanup(dataPath);
		}
	}
}
