using System;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityStandIn;
using WarpartySteamWebAPI;
using Xunit;

/// <summary>
/// J10 (server side): on the headless server (master of a headless room with two remote ranked
/// players), the end of the match - the loser surrenders - sends the result to the Steam
/// leaderboard through the Steam web API: both players' Elo change (EloHelper), games counted.
/// </summary>
public class J10HeadlessEloTests
{
	const ulong AliceId = 76561190000003001UL;
	const ulong BobId = 76561190000003002UL;

	[Fact]
	public void HeadlessRankedMatchEndChangesBothPlayersEloThroughTheWebApi()
	{
		string dataPath = AchieveTestSupport.NewDataPath("j10-headless");
		try
		{
			AchieveTestSupport.BootToMainMenu();
			SteamSim.AddLeaderboardEntry("leaderboard", AliceId, "Alice", 1200, 4, 2);
			SteamSim.AddLeaderboardEntry("leaderboard", BobId, "Bob", 1250, 6, 3);

			// The headless server: master of a headless room that the two queued players joined.
			WarpartyPUNRoomManager.CurrentRoomType = WarpartyPUNRoomManager.PUNRoomType.RT_Headless;
			PhotonNetwork.ConnectUsingSettings();
			Assert.True(Engine.StepUntil(() => PhotonNetwork.IsConnectedAndReady, 100));
			PhotonNetwork.CreateRoom("headless-ranked", new RoomOptions { MaxPlayers = 3 });
			Assert.True(Engine.StepUntil(() => PhotonNetwork.InRoom, 100));
			Assert.True(PhotonNetwork.IsMasterClient);
			Player alice = PhotonSim.AddRemotePlayer("Alice");
			Player bob = PhotonSim.AddRemotePlayer("Bob");
			Engine.Step(2);

			// The match as the lobby hands it over: game settings and the two ranked game players.
			WarpartyPUNGameSettingsManager.Init();
			WarpartyPlayer a = WarpartyPUNUtility.PUNInstantiate(WarpartyPUNManager.s_humanPlayerPrefab, 0,
				WarpartyLobbyPlayer.CreateInitDataPackage(alice, "Alice", 0, AliceId, 0, 1, 1200, ChooseFactionType.FactionType_FactionMika, 0, false, true));
			WarpartyPlayer b = WarpartyPUNUtility.PUNInstantiate(WarpartyPUNManager.s_humanPlayerPrefab, 0,
				WarpartyLobbyPlayer.CreateInitDataPackage(bob, "Bob", 0, BobId, 1, 2, 1250, ChooseFactionType.FactionType_FactionChar, 1, false, true));
			Engine.Step(3);
			Assert.Equal(2, WarpartyPlayer.AllGamePlayers.Count);
			Assert.Null(WarpartyPlayer.Local);

			// Bob surrenders (his client's command reaches the server): Alice wins.
			PhotonSim.SendRpc(bob, b.photonView, "PUNCmdSurrender");
			Assert.True(Engine.StepUntil(() => WarpartyPunHeadless.sendingScores, 30), "the result was not sent");
			Assert.True(Engine.StepUntil(() => !WarpartyPunHeadless.sendingScores, 600), "sending the result did not finish");
			Assert.Equal(WarpartyPlayer.VictoryState.VS_Won, a.eCurrentVictoryState);
			Assert.Equal(WarpartyPlayer.VictoryState.VS_Lost, b.eCurrentVictoryState);

			int change = EloHelper.CalculateScoreChange(true, 1200, 1250);
			Assert.True(change > 16);
			Assert.Equal(1200 + change, SteamSim.GetLeaderboardScore("leaderboard", AliceId));
			Assert.Equal(1250 + EloHelper.CalculateScoreChange(false, 1250, 1200), SteamSim.GetLeaderboardScore("leaderboard", BobId));

			// Games played / won as the web API now reports them.
			SteamWebConnect.PlayerLeaderBoardStats aliceStats = default, bobStats = default;
			bool done = false;
			LevelCoroutineHelper.BeginCoroutine(ReadBoth(s => aliceStats = s, s => bobStats = s, () => done = true));
			Assert.True(Engine.StepUntil(() => done, 300));
			Assert.Equal(5, aliceStats.gamesPlayed);
			Assert.Equal(3, aliceStats.gamesWon);
			Assert.Equal(7, bobStats.gamesPlayed);
			Assert.Equal(3, bobStats.gamesWon);
		}
		finally
		{
			WarpartyPUNRoomManager.CurrentRoomType = default(WarpartyPUNRoomManager.PUNRoomType);
			AchieveTestSupport.Cleanup(dataPath);
		}
	}

	static System.Collections.IEnumerator ReadBoth(Action<SteamWebConnect.PlayerLeaderBoardStats> alice, Action<SteamWebConnect.PlayerLeaderBoardStats> bob, Action done)
	{
		yield return SteamWebConnect.GetScoresFromLeaderboard(AliceId, alice);
		yield return SteamWebConnect.GetScoresFromLeaderboard(BobId, bob);
		done();
	}
}
