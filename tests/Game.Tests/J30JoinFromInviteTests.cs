using System;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityStandIn;
using Xunit;

/// <summary>
/// J30: joining a friend's Steam lobby (and through its data the PUN room) from the command line
/// (`connect_lobby &lt;id&gt;`, read by Master) or from an accepted Steam invite (SteamConnect → Master).
/// </summary>
public class J30JoinFromInviteTests
{
	const ulong HostId = 76561190000000020UL;

	/// <summary>A friend's lobby: its PUN room and Steam lobby (made right after the engine reset, before the game starts).</summary>
	static ulong s_lobby;
	static void MakeFriendsLobby()
	{
		Engine.OnReset -= MakeFriendsLobby;
		SteamSim.AddFriend(HostId, "Host");
		PhotonSim.CreateRemoteRoom("FriendRoom", new RoomOptions { MaxPlayers = 6 }, PhotonSim.CreateRemotePlayer("Host"));
		s_lobby = OnlineTestSupport.CreateRemoteLobby(HostId, "Host", "FriendRoom", 100, "");
	}

	[Fact]
	public void ConnectLobbyOnTheCommandLineJoinsThatLobby()
	{
		OnlineTestSupport.Run(() =>
		{
			// The game is started with `connect_lobby <id>` (Steam's way of starting it for a lobby), right after the friend made the lobby.
			Action startedForLobby = () => OnlineTestSupport.SetCommandLine(new[] { "game", "connect_lobby", s_lobby.ToString() });
			PhotonSim.Reset(); // the Photon stand-in hooks Engine.OnReset first, so the friend's room outlives the reset
			Engine.OnReset += MakeFriendsLobby;
			Engine.OnReset += startedForLobby;
			// Started as the splash hands over (behind the version check): the UI scene and the game scene come in together.
			try { Engine.Boot("UIScene"); }
			finally { Engine.OnReset -= startedForLobby; }
			UnityEngine.SceneManagement.SceneManager.LoadScene(OnlineTestSupport.GameScene, UnityEngine.SceneManagement.LoadSceneMode.Additive);
			ulong lobby = s_lobby;
			Assert.True(Engine.StepUntil(() => PhotonNetwork.InRoom, 600), "did not join the lobby's PUN room");
			Assert.Equal("FriendRoom", PhotonNetwork.CurrentRoom.Name);
			Assert.Equal(lobby, GameState.master.commandLineSteamLobbyID);
			Assert.Contains(SteamSim.LocalUserId, SteamSim.GetLobbyMembers(lobby));
			Assert.True(LobbyWindow.instance != null && LobbyWindow.instance.Visible);
		});
	}

	[Fact]
	public void AcceptingASteamInviteJoinsThatLobby()
	{
		OnlineTestSupport.Run(() =>
		{
			OnlineTestSupport.BootToMainMenu();
			MakeFriendsLobby();
			SteamSim.PostInvite(s_lobby, HostId);
			Assert.True(Engine.StepUntil(() => PhotonNetwork.InRoom, 600), "did not join the lobby's PUN room");
			Assert.Equal("FriendRoom", PhotonNetwork.CurrentRoom.Name);
			Assert.Contains(SteamSim.LocalUserId, SteamSim.GetLobbyMembers(s_lobby));
			Assert.False(MainMenuWindow.instance.Visible);
			Assert.True(LobbyWindow.instance != null && LobbyWindow.instance.Visible);
		});
	}
}
