using System.Collections.Generic;
using System;

public class AchievementManager {
	public enum AchievementId {
		REACH_POPULATION_200, KILL_500_DINOS, WIN_WITH_RAPTORS, WIN_20_BATTLES, CAPTURE_100_SHRINES,
		TRAIN_30_LARGE_UNITS, BUILD_ALL_STRUCTURES, MINE_100000_CRYSTALS, PICK_ALL_TALENTS, WIN_10_TEAM_GAMES,
		USE_ALL_POWERS, STEAL_25_SHRINES, BUILD_A_DEFENSE, DESTROY_200_STRUCTURES, KILL_25_TREX,
		BEAT_VERY_HARD, SURVIVE_X_WAVES, WIN_WITH_ALL_FACTIONS, USE_200_ACTIVE_ABILITIES,
		MIKA_MISSION_1_ACHIEVEMENT, MIKA_MISSION_3_ACHIEVEMENT, CHAR_MISSION_1_ACHIEVEMENT,
		CHAR_MISSION_2_ACHIEVEMENT, SAGE_MISSION_3_ACHIEVEMENT, BEAT_THE_CAMPAIGN,
	};

	/// <summary>
	/// Ids listed here are never unlocked.
	/// </summary>
	public List<AchievementId> UnavailableAchievementIds = new List<AchievementId>();

	Dictionary<AchievementId, AchievementItem> achievementsInternal;
	private static AchievementManager achievementManager;

	/// <summary>
	/// The table is built on first read with every id unachieved and not awarded to all players.
	/// Dictionary.Add throws if an id is added twice.
	/// </summary>
	public Dictionary<AchievementId, AchievementItem> achievements {
		get {
			if(achievementsInternal == null)
			{
				achievementsInternal = new Dictionary<AchievementId, AchievementItem>();

				AddToInternalAchievements(AchievementId.REACH_POPULATION_200, false, false, 200);
				AddToInternalAchievements(AchievementId.KILL_500_DINOS, false, false, 500);
				AddToInternalAchievements(AchievementId.WIN_WITH_RAPTORS, false, false, 1);
				AddToInternalAchievements(AchievementId.WIN_20_BATTLES, false, false, 20);
				AddToInternalAchievements(AchievementId.CAPTURE_100_SHRINES, false, false, 100);
				AddToInternalAchievements(AchievementId.TRAIN_30_LARGE_UNITS, false, false, 30);
				AddToInternalAchievements(AchievementId.BUILD_ALL_STRUCTURES, false, false, 1);
				AddToInternalAchievements(AchievementId.MINE_100000_CRYSTALS, false, false, 100000);
				AddToInternalAchievements(AchievementId.PICK_ALL_TALENTS, false, false, 1);
				AddToInternalAchievements(AchievementId.WIN_10_TEAM_GAMES, false, false, 10);
				AddToInternalAchievements(AchievementId.USE_ALL_POWERS, false, false, 1);
				AddToInternalAchievements(AchievementId.STEAL_25_SHRINES, false, false, 25);
				AddToInternalAchievements(AchievementId.BUILD_A_DEFENSE, false, false, 1);
				AddToInternalAchievements(AchievementId.DESTROY_200_STRUCTURES, false, false, 200);
				AddToInternalAchievements(AchievementId.KILL_25_TREX, false, false, 25);
				AddToInternalAchievements(AchievementId.BEAT_THE_CAMPAIGN, false, false, 1);
				AddToInternalAchievements(AchievementId.BEAT_VERY_HARD, false, false, 1);
				AddToInternalAchievements(AchievementId.SURVIVE_X_WAVES, false, false, 20);
				AddToInternalAchievements(AchievementId.WIN_WITH_ALL_FACTIONS, false, false, 3);
				AddToInternalAchievements(AchievementId.USE_200_ACTIVE_ABILITIES, false, false, 200);

				AddToInternalAchievements(AchievementId.MIKA_MISSION_1_ACHIEVEMENT, false, false, 1);
				AddToInternalAchievements(AchievementId.MIKA_MISSION_3_ACHIEVEMENT, false, false, 1);
				AddToInternalAchievements(AchievementId.CHAR_MISSION_1_ACHIEVEMENT, false, false, 1);
				AddToInternalAchievements(AchievementId.CHAR_MISSION_2_ACHIEVEMENT, false, false, 1);
				AddToInternalAchievements(AchievementId.SAGE_MISSION_3_ACHIEVEMENT, false, false, 1);
			}
			return achievementsInternal;
		}
	}

	void AddToInternalAchievements(AchievementId id, bool achieved, bool awardToAllPlayers, int target = 0)
	{
		if(achievementsInternal == null)
		{
			achievementsInternal = new Dictionary<AchievementId, AchievementItem>();
		}

		achievementsInternal.Add(id, new AchievementItem(id, achieved, awardToAllPlayers, target));
	}

	public static AchievementManager Instance {
		get {
			if(achievementManager == null) {
				achievementManager = new AchievementManager();
			}
			return achievementManager;
		}
	}

	/// <summary>
	/// Observers, unavailable ids, games loaded from a save and builds with achievements off never
	/// unlock anything. Items already achieved are not sent again.
	/// </summary>
	public void UnlockAchievement(AchievementId id) {
		if(WarpartyPlayer.Local && WarpartyPlayer.Local.IsObserver)
		{
			return;
		}

		if(UnavailableAchievementIds.Contains(id))
		{
			return;
		}

		if(GameState.loadFromSave || !Data.BuildTypeData.ActiveBuildType.AchievementsEnabled)
			return;

		if(!achievements[id].Achieved)
		{
			UnlockAchievement(achievements[id]);
		}
	}

	public int GetAchievementTarget(AchievementId id) {
		// Unknown ids get int.MaxValue, so no progress count can reach their target.
		return !achievements.ContainsKey(id) ? int.MaxValue : achievements[id].Target;
	}

	public void SetAchievementProgress(AchievementId id, int currentProgress) {
	}

	public void ShowAllAchievements() {
		if (SteamConnect.Instance.steamIsActive) SteamConnect.Instance.ShowAchievementsWindow();
	}

	/// <summary>
	/// Resets the achievements.
	/// </summary>
	public void ResetAchievements() {
		// Local stats are reset first, then local flags, then the Steam data when Steam is active.
		Stats.ResetStats();

		foreach(KeyValuePair<AchievementId, AchievementItem> achievement in achievements)
		{
			ResetAchievement(achievement.Value, WarpartyPlayer.Local);
		}

		if (SteamConnect.Instance.steamIsActive) {
			SteamConnect.Instance.ResetStatsAndAchievements();
		}
	}

	private void ResetAchievement(AchievementItem achievement, WarpartyPlayer player) {
		achievement.Achieved = false;
	}

	/// <summary>
	/// With Steam active, this method leaves Achieved unchanged; only the offline path sets it
	/// here. A thrown exception is only logged.
	/// </summary>
	private void UnlockAchievement(AchievementItem achievement) {
		try {
			if (SteamConnect.Instance.steamIsActive)
			{
				SteamConnect.Instance.SendToSteam(achievement);
			}
			else
			{
				achievement.Achieved = true;
			}
		} catch (Exception e) {
			UnityEngine.Debug.Log("failed Send achievement To Steam: " + e);
		}
	}
}
