using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>
/// J10: the ranked leaderboard window shows the Steam leaderboard "leaderboard" (rows of other
/// players added through the Steam stand-in, plus the player's own) in rank order with Elo, pages
/// through it and filters to friends.
/// </summary>
public class J10LeaderboardTests
{
	[Fact]
	public void LeaderboardWindowShowsRankedEloStandingsWithPagingAndFriendsFilter()
	{
		string dataPath = AchieveTestSupport.NewDataPath("j10-lb");
		try
		{
			AchieveTestSupport.BootToMainMenu();

			// 24 other players (Elo 1500 down to 1270) and the player (1305): 25 rows, two pages.
			const ulong firstOther = 76561190000001000UL;
			for (int i = 0; i < 24; i++)
				SteamSim.AddLeaderboardEntry("leaderboard", firstOther + (ulong)i, "Rival" + i, 1500 - i * 10, 10 + i, 5);
			SteamSim.AddLeaderboardEntry("leaderboard", SteamSim.LocalUserId, SteamSim.LocalPersonaName, 1305, 12, 8);
			SteamSim.AddFriend(firstOther + 3, "Rival3");

			PlayerProfileData profile = PlayerProfileData.Instance;
			profile.RefreshScoreBoard();
			Assert.True(Engine.StepUntil(() => !profile.LeaderboardRefreshing && profile.FullLeaderboardList.Count == 25, 300), "the standings were not downloaded");
			Assert.Equal(1305, profile.ELOScore);
			Assert.Equal(21, profile.Ranking);

			GameObject.Find("Canvas/MainMenu").transform.Find("Panel/LeaderboardButton").GetComponent<Button>().onClick.Invoke();
			Engine.Step(2);
			Transform window = GameObject.Find("Canvas/LeaderboardWindow").transform;
			Assert.True(window.gameObject.activeInHierarchy);

			Func<int, LeaderboardListItem> item = n => window.Find("List/LBListItemNumber" + n).GetComponent<LeaderboardListItem>();
			// Page 1: places 1..20 in rank order with Elo.
			Assert.Equal("1", item(1).PlayerRank.text);
			Assert.Equal("Rival0", item(1).PlayerName.text);
			Assert.Equal("1500", item(1).ELOScore.text);
			Assert.Equal("5", item(1).WinGames.text);
			Assert.Equal("5", item(1).LoseGames.text);
			Assert.Equal("Rival19", item(20).PlayerName.text);
			Assert.Equal("1310", item(20).ELOScore.text);
			// Own profile panel.
			Assert.Equal("1305", window.Find("InfoSection/Scorepoints").GetComponent<Text>().text);
			Assert.Equal("21", window.Find("InfoSection/RankPoints").GetComponent<Text>().text);
			Assert.Equal(SteamSim.LocalPersonaName, window.Find("InfoSection/PlayerNameText").GetComponent<Text>().text);
			Assert.Equal("OBSIDIAN II", window.Find("InfoSection/RankDevisionText").GetComponent<Text>().text);

			// Page 2: places 21..25, the player at 21 between Rival19 (1310) and Rival20 (1300).
			Button right = window.Find("RightNumberArrow").GetComponent<Button>();
			Assert.True(right.interactable);
			right.onClick.Invoke();
			Assert.Equal("21", window.Find("Paging/StartViewValue").GetComponent<Text>().text);
			Assert.Equal("21", item(1).PlayerRank.text);
			Assert.Equal(SteamSim.LocalPersonaName, item(1).PlayerName.text);
			Assert.Equal("1305", item(1).ELOScore.text);
			Assert.Equal("Rival20", item(2).PlayerName.text);
			Assert.Equal("Rival23", item(5).PlayerName.text);
			Assert.False(item(6).gameObject.activeSelf);
			Assert.False(right.interactable);

			// Friends filter: the friend and the player, in rank order.
			window.Find("FilterDropDownButton").GetComponent<Dropdown>().value = 1;
			Engine.Step(1);
			Assert.Equal("Rival3", item(1).PlayerName.text);
			Assert.Equal("1470", item(1).ELOScore.text);
			Assert.Equal(SteamSim.LocalPersonaName, item(2).PlayerName.text);
			Assert.Equal("2", item(2).PlayerRank.text);
			Assert.False(item(3).gameObject.activeSelf);

			// Back to the main menu.
			window.Find("LeaderboardBackButton").GetComponent<Button>().onClick.Invoke();
			Engine.Step(1);
			Assert.False(window.gameObject.activeSelf);
		}
		finally
		{
			AchieveTestSupport.Cleanup(dataPath);
		}
	}
}
