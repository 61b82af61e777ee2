using System;
using System.IO;
using System.Linq;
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
			AchievementTracker tracker = player.AchievementTracker;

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

			// This match's structures: every Mika and Char one.
			BuildingEntityType[] buildings = Utility.GetAllEnumValues<BuildingEntityType>();
			foreach (FactionType faction in new[] { FactionType.FT_Mika, FactionType.FT_Char })
				foreach (BuildingEntityType b in buildings)
					if (b != BuildingEntityType.ET_None && b != BuildingEntityType.ET_AllBuildings && (4095 & (int)b) == (int)b)
						tracker.BuiltBuilding(faction, b);
			Assert.False(SteamAchieved(AchievementManager.AchievementId.BUILD_ALL_STRUCTURES));

			// Restart: stats and achievement flags come back from the stats save and Steam.
			Engine.Reset();
			AchieveTestSupport.BootToMainMenu();
			Assert.True(Engine.StepUntil(() => AchievementManager.Instance.achievements[AchievementManager.AchievementId.KILL_25_TREX].Achieved, 300), "achievements were not read back");
			Assert.Equal(1, Stats.milestoneTrackers[Stats.MilestoneTrackerID.SKIRMISH_WINS]);
			Assert.Equal(25, Stats.milestoneTrackers[Stats.MilestoneTrackerID.WILD_TREX_KILLS]);
			Assert.Equal(1, FactionWins());

			// The next match's win counts on from the stored value.
			player = StartSkirmish();
			tracker = player.AchievementTracker;
			// A Sage house yard (Sage build without builders) becomes the house: it enters the build order and the structure set.
			Utility.CreateEntity(player.oSpawnpoint.transform.position + new Vector3(-10, 0, 8), Quaternion.identity, Resources.Load<GameObject>("Prefabs/Entities/Sage/Sage House Yard").GetComponent<BaseEntity>(), player);
			Assert.True(Engine.StepUntil(() => player.BuildOrder.Any(e => e.faction == FactionType.FT_Sage && e.buildingType == BuildingEntityType.ET_House), 300), "the finished house is not in the build order");
			WinSkirmish(player);
			Assert.Equal(2, Stats.milestoneTrackers[Stats.MilestoneTrackerID.SKIRMISH_WINS]);
			Assert.Equal(2, FactionWins());
			int steamWins;
			Assert.True(SteamUserStats.GetStat("SkirmishWon", out steamWins));
			Assert.Equal(2, steamWins);

			// That match's other Sage structures (Sage have no watch tower) complete the set.
			foreach (BuildingEntityType b in buildings)
				if (b != BuildingEntityType.ET_None && b != BuildingEntityType.ET_AllBuildings && b != BuildingEntityType.ET_WatchTower && b != BuildingEntityType.ET_House && (4095 & (int)b) == (int)b)
				{
					Assert.False(SteamAchieved(AchievementManager.AchievementId.BUILD_ALL_STRUCTURES));
					tracker.BuiltBuilding(FactionType.FT_Sage, b);
				}
			Assert.True(SteamAchieved(AchievementManager.AchievementId.BUILD_ALL_STRUCTURES));
			Assert.True(AchievementManager.Instance.achievements[AchievementManager.AchievementId.BUILD_ALL_STRUCTURES].Achieved);
		}
		finally
		{
			AchieveTestSupport.Cleanup(dataPath);
		}
	}
}
