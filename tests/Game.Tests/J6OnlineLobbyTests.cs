using System;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>
/// J6: an online lobby made through CreateLobbyWindow (Steam lobby with its data keys + PUN room), its
/// settings synced, a friend invited, a second player (a remote peer of the Photon stand-in) joining,
/// choosing team and spawn, readying, and the host's start loading the level; and the lobby list
/// showing and filtering lobbies and joining one behind its password.
/// </summary>
public class J6OnlineLobbyTests
{
	[Fact]
	public void HostCreatesLobbyRemotePeerJoinsReadiesAndTheMatchStarts()
	{
		OnlineTestSupport.Run(() =>
		{
			OnlineTestSupport.BootToMainMenu();
			CSteamID lobby = OnlineTestSupport.HostLobbyThroughMenus("secret");
			Room room = PhotonNetwork.CurrentRoom;
			Assert.True(PhotonNetwork.IsMasterClient);
			Assert.Equal(room.Name, SteamMatchmaking.GetLobbyData(lobby, "PUNLobbyID"));
			Assert.Equal(SteamConnect.HashLobbyPassword(room.Name, "secret"), SteamMatchmaking.GetLobbyData(lobby, "Password")); // a hash, not the password itself
			Assert.Equal("Test Lobby", SteamMatchmaking.GetLobbyData(lobby, "LobbyName")); // the typed name, as other players' lobby lists show it
			Assert.Equal("100", SteamMatchmaking.GetLobbyData(lobby, "MapIndex"));
			Assert.Equal("4", SteamMatchmaking.GetLobbyData(lobby, "VillagerAmount"));

			// A setting changed in the lobby window reaches the synced lobby settings and the Steam lobby data.
			GameObject.Find("Canvas/LobbyWindow/Settings/ResourceTypeDropdown").GetComponent<Dropdown>().value = 3;
			Engine.Step(3);
			Assert.Equal(3, LobbySettingsManager.Instance.ResourceType);
			Assert.Equal("3", SteamMatchmaking.GetLobbyData(lobby, "ResourceIncreaseType"));

			// Invite a Steam friend from the lobby's friend list.
			const ulong friendId = 76561190000000002UL;
			SteamSim.AddFriend(friendId, "Friend");
			GameObject.Find("Canvas/LobbyWindow/InvateFriendsButton").GetComponent<Button>().onClick.Invoke();
			Transform friends = GameObject.Find("Canvas/LobbyWindow/FriendList/Scroll View/Viewport/Content").transform;
			Assert.True(Engine.StepUntil(() => friends.childCount == 1, 60), "the friend list stays empty");
			Assert.True(Engine.StepUntil(() => friends.GetChild(0).Find("Content/ProfileName").GetComponent<Text>().text == "Friend", 5));
			friends.GetChild(0).Find("Content/DuelButton").GetComponent<Button>().onClick.Invoke();
			Assert.Contains(new System.Collections.Generic.KeyValuePair<ulong, ulong>(lobby.m_SteamID, friendId), SteamSim.LobbyInvitesSent);

			// A second player (a remote peer of the stand-in) joins the PUN room; the host makes its lobby player.
			WarpartyLobbyPlayer remoteLobbyPlayer;
			Player remote = OnlineTestSupport.AddRemotePeer("Friend", friendId, out remoteLobbyPlayer);
			Assert.Contains(PhotonSim.Received(remote), m => m.Kind == PhotonSim.MessageKind.Rpc && m.Method == "PUNRpcJoinSteamLobby");
			Assert.Equal("2", SteamMatchmaking.GetLobbyData(lobby, "PlayersInLobby"));
			// The lobby settings reach its client through the settings view's serialized state.
			Engine.Step(5);
			Assert.Contains(PhotonSim.Received(remote), m => m.Kind == PhotonSim.MessageKind.Serialize && m.ViewID == LobbySettingsManager.Instance.photonView.ViewID);

			// Team and spawn choices of the other player (its Cmds reach the master's copy of its lobby player).
			byte hostTeam = WarpartyLobbyPlayer.Local.teamNumber;
			byte otherTeam = (byte)(hostTeam == 0 ? 1 : 0);
			PhotonSim.SendRpc(remote, remoteLobbyPlayer.photonView, "PUNCmdUpdateTeam", otherTeam);
			PhotonSim.SendRpc(remote, remoteLobbyPlayer.photonView, "PUNCmdRequestPlayerSpawnLocation", 1, remoteLobbyPlayer.playerNumber, 1);
			Engine.Step(3);
			Assert.Equal(otherTeam, remoteLobbyPlayer.teamNumber);
			Assert.Equal(1, remoteLobbyPlayer.spawnLocationIndex);

			// Ready.
			PhotonSim.SendRpc(remote, remoteLobbyPlayer.photonView, "PUNCmdUpdateReadyButton", true);
			Engine.Step(3);
			Assert.True(remoteLobbyPlayer.playerIsReady);
			Button start = GameObject.Find("Canvas/LobbyWindow/StartGameButton").GetComponent<Button>();
			Assert.True(Engine.StepUntil(() => start.interactable, 60), "the start button stays off");
			start.onClick.Invoke();
			Assert.True(LobbySettingsManager.Instance.GameStarted);
			Assert.True(Engine.StepUntil(() => PhotonSim.Received(remote).Any(m => m.Method == "PUNRpcInitLevelGameState"), 300), "the countdown did not start the game");
			Assert.Contains(PhotonSim.Received(remote), m => m.Kind == PhotonSim.MessageKind.Rpc && m.Method == "PUNRpcDisableAllLobbyButtons");
			// The host loads the level (PhotonNetwork.LoadLevel, synced to the clients) and turns both lobby players into game players.
			string level = Data.LevelSettings.GetLevelTypeBySaveId(100).sceneName;
			bool loaded = Engine.StepUntil(() => UnityEngine.SceneManagement.SceneManager.GetSceneByName(level).isLoaded && WarpartyPUNRoomManager.GameHumanPlayers.Count == 2, 600);
			Assert.True(loaded, "the level did not load with two human players");
			// The other player's client loads it too: the scene is synced through the room ("curScn", PhotonNetwork.AutomaticallySyncScene).
			Assert.True(Engine.StepUntil(() => level.Equals(PhotonNetwork.CurrentRoom.CustomProperties["curScn"]), 30), "the level is not synced to the room");
			Assert.Contains(PhotonSim.Received(remote), m => m.Kind == PhotonSim.MessageKind.RoomProperties && level.Equals(((ExitGames.Client.Photon.Hashtable)m.Content)["curScn"]));
			HumanPlayer other = WarpartyPUNRoomManager.GameHumanPlayers.First(h => h.AssignedConnection == remote);
			Assert.Equal(otherTeam, other.iTeamID);
			// Bases: the other player's on the marker it picked, the host's on the other one.
			Assert.True(Engine.StepUntil(() => other.oSpawnpoint != null && WarpartyPlayer.Local.oSpawnpoint != null, 600), "no bases");
			Assert.Equal(1, other.spawnLocationIndex);
			Assert.NotEqual(other.oSpawnpoint, WarpartyPlayer.Local.oSpawnpoint);
			// The host's end-game stats reach the other player's client: its supply cap state.
			HumanPlayer host = (HumanPlayer)WarpartyPlayer.Local;
			host.EndGameStatsManager.SetSupplyCapped(true);
			Assert.True(Engine.StepUntil(() => PhotonSim.Received(remote).Any(m => m.Method == "PUNRpcSetSupplyCapped" && m.ViewID == host.photonView.ViewID), 5), "the supply cap state was not sent");
		});
	}

	[Fact]
	public void LobbyListShowsFiltersAndJoinsAPasswordLobby()
	{
		OnlineTestSupport.Run(() =>
		{
			OnlineTestSupport.BootToMainMenu();
			// Two lobbies made by other players (Steam lobby with the keys a host writes + its PUN room).
			Player host = PhotonSim.CreateRemotePlayer("Host");
			PhotonSim.CreateRemoteRoom("HostRoom", new RoomOptions { MaxPlayers = 6 }, host);
			// The host's lobby (CreateLobbyWindow → LobbySettingsManager.Init and its lobby player), kept in the room's cache.
			int hostSettings = PhotonSim.Instantiate(host, "Network/Lobby Settings Manager", Vector3.zero, Quaternion.identity);
			int hostLobbyPlayer = PhotonSim.Instantiate(host, "Network/Human Lobby Player", Vector3.zero, Quaternion.identity, new object[] { host });
			OnlineTestSupport.CreateRemoteLobby(76561190000000010UL, "Host", "HostRoom", 100, "pw");
			PhotonSim.CreateRemoteRoom("OtherRoom", new RoomOptions { MaxPlayers = 6 });
			OnlineTestSupport.CreateRemoteLobby(76561190000000011UL, "Other", "OtherRoom", 7, "");

			GameObject menu = GameObject.Find("Canvas/MainMenu");
			menu.transform.Find("Panel/MultiplayerButton").GetComponent<Button>().onClick.Invoke();
			menu.transform.Find("Panel/FindMatchButton").GetComponent<Button>().onClick.Invoke();
			Transform list = GameObject.Find("Canvas/LobbyListWindow").transform;
			Transform content = list.Find("LobbyScrollView/Viewport/Content");
			Assert.True(Engine.StepUntil(() => content.childCount == 2, 60), "the lobby list did not fill");
			// Filter by map: only the Ice Lake lobby stays.
			list.Find("MapPickDropdown").GetComponent<Dropdown>().value = 1;
			Assert.True(Engine.StepUntil(() => content.childCount == 1 && content.GetChild(0).name.StartsWith("Host_"), 60), "the map filter did not apply");
			Transform row = content.GetChild(0);
			Assert.Equal("Host", row.Find("GameName").GetComponent<Text>().text);
			Assert.Equal("1/2", row.Find("Players").GetComponent<Text>().text);
			Assert.Equal("Ice Lake", row.Find("Map").GetComponent<Text>().text);
			Assert.True(row.Find("LockItem").gameObject.activeSelf);

			// Select, join: the password window asks; a wrong password is refused, the right one joins.
			row.GetComponent<Button>().onClick.Invoke();
			Button join = list.Find("JoinBtn").GetComponent<Button>();
			Assert.True(join.interactable);
			join.onClick.Invoke();
			Transform pw = null;
			Assert.True(Engine.StepUntil(() => (pw = GameObject.Find("Canvas/PasswordScreen")?.transform) != null, 60), "no password window");
			pw.Find("PasswordInputField").GetComponent<InputField>().text = "wrong";
			pw.Find("ContinueButton").GetComponent<Button>().onClick.Invoke();
			Assert.True(pw.Find("TryAgainText").gameObject.activeSelf);
			Engine.Step(30);
			Assert.Null(PhotonNetwork.CurrentRoom);
			pw.Find("PasswordInputField").GetComponent<InputField>().text = "pw";
			pw.Find("ContinueButton").GetComponent<Button>().onClick.Invoke();
			Assert.False(pw.gameObject.activeSelf);
			Assert.True(Engine.StepUntil(() => PhotonNetwork.InRoom, 300), "did not join the PUN room");
			Assert.Equal("HostRoom", PhotonNetwork.CurrentRoom.Name);
			Assert.Equal(2, PhotonNetwork.CurrentRoom.PlayerCount);
			Assert.False(PhotonNetwork.IsMasterClient);
			Assert.True(GameObject.Find("Canvas/LobbyWindow").activeSelf);
			// The joining client gets the host's lobby objects from the room's cache; the host then makes its lobby player.
			Assert.True(Engine.StepUntil(() => LobbySettingsManager.Instance != null, 30), "no lobby settings from the host");
			Assert.Equal(hostSettings, LobbySettingsManager.Instance.photonView.ViewID);
			Assert.Equal(host, LobbySettingsManager.Instance.photonView.Owner);
			Assert.Contains(WarpartyLobbyPlayer.AllHuman, p => p.photonView.ViewID == hostLobbyPlayer && p.AssignedConnection == host);
			int myLobbyPlayer = PhotonSim.Instantiate(host, "Network/Human Lobby Player", Vector3.zero, Quaternion.identity, new object[] { PhotonNetwork.LocalPlayer });
			Assert.True(Engine.StepUntil(() => WarpartyLobbyPlayer.Local != null, 30), "no lobby player of this client");
			Assert.Equal(myLobbyPlayer, WarpartyLobbyPlayer.Local.photonView.ViewID);
			Assert.Equal(2, WarpartyLobbyPlayer.AllHuman.Count);
			Assert.Equal(2, GameObject.Find("Canvas/LobbyWindow/PlayersListScrollRect/Viewport/Content").transform.childCount);
			// Its lobby player tells the host (the master) this player's name.
			Engine.Step(2);
			Assert.Contains(PhotonSim.Received(host), m => m.Method == "PUNCmdChangeName" && m.ViewID == myLobbyPlayer);
		});
	}
}

