using System;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>
/// J10 (survival): a finished survival run's reached wave is uploaded to the Steam leaderboard
/// "SurvivalLeaderboard" (best kept, runs counted), the standings are downloaded again, the
/// player's percentile tier is worked out, and the survival leaderboard window shows it.
/// </summary>
public class J10SurvivalLeaderboardTests
{
	[Fact]
	public void SurvivalScoreIsUploadedAndTheTierShown()
	{
		string dataPath = AchieveTestSupport.NewDataPath("j10-surv");
		try
		{
			AchieveTestSupport.BootToMainMenu();
			SurvivalPlayerProfileData survival = SurvivalPlayerProfileData.Instance;
			Assert.NotNull(survival);

			// Nine other players (waves 40 .. 5, one detail: runs played).
			int[] waves = { 40, 35, 30, 27, 26, 20, 15, 10, 5 };
			for (int i = 0; i < waves.Length; i++)
				SteamSim.AddLeaderboardEntry("SurvivalLeaderboard", 76561190000002000UL + (ulong)i, "Survivor" + i, waves[i], 3);
			survival.RefreshSurvivalScoreBoard();
			Assert.True(Engine.StepUntil(() => !survival.SurvivalLeaderboardRefreshing, 300));
			Assert.True(survival.newSurvivalPlayer);
			Assert.Equal(9, survival.SurvivalFullLeaderboardList.Count);

			// The run ends at wave 25: uploaded, then the board is downloaded again.
			survival.SaveSurvivalScore(25);
			Assert.Equal(25, SteamSim.GetLeaderboardScore("SurvivalLeaderboard", SteamSim.LocalUserId));
			Assert.True(Engine.StepUntil(() => !survival.SurvivalLeaderboardRefreshing && survival.SurvivalFullLeaderboardList.Count == 10, 300));
			// 10 rows: bands of 1 (Gonsteel), 1 (Crystal I), 1 (Obsidian I), 1 (Iron I), 2 (Bronze I), 3, rest;
			// the player is 6th, so Bronze I.
			Assert.Equal(PlayerProfileData.rank.BronzeI, survival.SurvivalRank);
			Assert.Equal(PlayerProfileData.rank.Gonsteel, survival.SurvivalFullLeaderboardList[0].survivalRank);
			Assert.Equal(6, survival.SurvivalRanking);
			Assert.Equal(1, survival.PlayedSurvivalGames);

			// A worse run keeps the best wave but counts the run.
			survival.SaveSurvivalScore(12);
			Assert.Equal(25, SteamSim.GetLeaderboardScore("SurvivalLeaderboard", SteamSim.LocalUserId));
			Assert.True(Engine.StepUntil(() => !survival.SurvivalLeaderboardRefreshing && survival.SurvivalFullLeaderboardList.Count == 10, 300));
			Assert.Equal(2, survival.PlayedSurvivalGames);

			// The survival leaderboard window (main menu button) shows the tier and the standings.
			GameObject.Find("Canvas/MainMenu").transform.Find("Panel/SurvivalLeaderboardButton").GetComponent<Button>().onClick.Invoke();
			Engine.Step(2);
			Transform window = GameObject.Find("Canvas/SurvivalLeaderboardWindow").transform;
			Assert.Equal("BRONZE I", window.Find("InfoSection/RankDevisionText").GetComponent<Text>().text);
			Assert.Equal("25", window.Find("InfoSection/HighestWaveScore").GetComponent<Text>().text);
			Assert.Equal("2", window.Find("InfoSection/GamesPlayedScore").GetComponent<Text>().text);
			Assert.True(window.Find("Badges/BRONZEI").gameObject.activeSelf);
			Assert.False(window.Find("Badges/NoRankBadge").gameObject.activeSelf);
			LeaderboardListItem first = window.Find("List/LBListItemNumber1").GetComponent<LeaderboardListItem>();
			LeaderboardListItem sixth = window.Find("List/LBListItemNumber6").GetComponent<LeaderboardListItem>();
			Assert.Equal("Survivor0", first.PlayerName.text);
			Assert.Equal("40", first.ELOScore.text);
			Assert.Equal(SteamSim.LocalPersonaName, sixth.PlayerName.text);
			Assert.Equal("25", sixth.ELOScore.text);
			Assert.Equal("6", sixth.PlayerRank.text);
		}
		finally
		{
			AchieveTestSupport.Cleanup(dataPath);
		}
	}
}
