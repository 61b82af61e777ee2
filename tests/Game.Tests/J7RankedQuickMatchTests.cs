using System;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityStandIn;
using Xunit;

/// <summary>
/// J7: the ranked quick match. The headless server program (its own start: headless/, first scene
/// "Headless", the room name as its fourth argument; run here through its Program.Main) meets two ranked players (remote peers of the
/// Photon stand-in) in a room of three; and on the client side LobbySearchQueue finds such a room, and the
/// server (there a remote peer that instantiates through PhotonSim) builds the lobby and starts the match.
/// </summary>
public class J7RankedQuickMatchTests
{
	static Player s_a, s_b;
	static void TwoRankedPlayersWaitInARoom()
	{
		Engine.OnReset -= TwoRankedPlayersWaitInARoom;
		// The first player's queue created the headless room (LobbySearchQueue → CreateRoom(RT_Headless)); the second joined it.
		s_a = PhotonSim.CreateRemotePlayer("Ann", new ExitGames.Client.Photon.Hashtable { { "Version", Application.version }, { "SteamID", 76561190000000031UL } });
		s_b = PhotonSim.CreateRemotePlayer("Bob", new ExitGames.Client.Photon.Hashtable { { "Version", Application.version }, { "SteamID", 76561190000000032UL } });
		Room room = PhotonSim.CreateRemoteRoom("RankedRoom", new RoomOptions { MaxPlayers = 3, Plugins = new[] { "Headless" } }, s_a);
		PhotonSim.AddRemotePlayer(s_b, room);
		// Each client answers the server's connection check, and tells it when it has loaded the level.
		PhotonSim.MessageReceived += (to, m) =>
		{
			if (m.Kind == PhotonSim.MessageKind.Rpc && m.Method == "PUNRpcVerifyConnection")
				PhotonSim.SendRpc(to, PhotonView.Find(m.ViewID), "PUNCmdReceiveConnectedNoticeFromClient", to);
			if (m.Kind == PhotonSim.MessageKind.Instantiate && m.Method == "Network/Game Settings Manager")
				PhotonSim.SendRpc(to, PhotonView.Find(m.ViewID), "PUNCmdConfirmLevelFinishedLoading", to);
		};
	}

	[Fact]
	public void HeadlessProgramRunsOneMatchAndQuitsWhenThePlayersLeave()
	{
		OnlineTestSupport.Run(() =>
		{
			PhotonSim.Reset();
			Engine.OnReset += TwoRankedPlayersWaitInARoom;
			bool started = false;
			int frames = 0;
			// Once the match runs (loading windows closed) both players leave; the server then leaves and quits.
			Action leaveOnStart = null;
			leaveOnStart = () =>
			{
				Engine.OnReset -= leaveOnStart;
				PhotonSim.MessageReceived += (to, m) =>
				{
					if (!started && m.Method == "PUNTargetCloseLoadingWindow" && to == s_b)
					{
						started = true;
						PhotonSim.RemoveRemotePlayer(s_a);
						PhotonSim.RemoveRemotePlayer(s_b);
					}
				};
			};
			Engine.OnReset += leaveOnStart; // the program's start resets the stand-ins (their handlers too)
			Action watchdog = () => { if (++frames > 3000) Application.Quit(); };
			Engine.OnPostLateUpdate += watchdog;
			string[] args = { "eu", "5055", "ranked", "RankedRoom" };
			OnlineTestSupport.SetCommandLine(new[] { "headless" }.Concat(args).ToArray());
			int exitCode;
			try { exitCode = Program.Main(args); }
			finally { Engine.OnPostLateUpdate -= watchdog; }
			string[] toAnn = PhotonSim.Received(s_a).Where(m => m.Kind != PhotonSim.MessageKind.Serialize).Select(m => m.Kind == PhotonSim.MessageKind.Rpc ? m.Method : m.Kind + " " + m.Method).ToArray();
			// It took master, built a lobby player for each ranked player, counted down (1 s) and started the game.
			Assert.Contains("MasterClientSwitched ", toAnn);
			Assert.Equal(2, toAnn.Count(m => m == "Instantiate Network/Human Lobby Player"));
			Assert.Contains("PUNRpcInitLevelGameState", toAnn);
			Assert.Contains("PUNRpcSyncLevel", toAnn); // headless rooms don't sync the scene automatically
			// Both players' game players and bases; the loading windows closed: the match ran.
			Assert.Equal(2, toAnn.Count(m => m == "Instantiate Network/Human Player"));
			Assert.True(started, "the match did not start");
			Assert.True(frames < 3000, "the server did not quit after the players left");
			Assert.Equal(0, exitCode);
		});
	}

	[Fact]
	public void RankedQueueFindsAHeadlessRoomAndLoadsTheMatchTheServerStarts()
	{
		OnlineTestSupport.Run(() =>
		{
			OnlineTestSupport.BootToMainMenu();
			// No headless room yet: the queue's random join fails and it opens one (3 places, version listed in the lobby).
			MainMenuWindow.instance.Close();
			WindowManager.Instance.OpenWindow(new LobbySearchQueue(ChooseFactionType.FactionType_Random, true));
			GameObject queue = GameObject.Find("Canvas/LobbySearchQueue");
			Assert.True(queue.activeSelf);
			Assert.True(Engine.StepUntil(() => PhotonNetwork.InRoom, 300), "the queue made no room");
			Assert.Equal(3, PhotonNetwork.CurrentRoom.MaxPlayers);
			Assert.Equal(Application.version, PhotonNetwork.CurrentRoom.CustomProperties["Version"]);
			Assert.False(PhotonNetwork.AutomaticallySyncScene);
			Engine.Step(60);
			Assert.NotEqual("00:00", queue.transform.Find("ElapsedTimeNumber").GetComponent<TMPro.TextMeshProUGUI>().text);
			Assert.True(queue.transform.Find("SearchingText").gameObject.activeSelf);

			// A second ranked player joins; the server (a remote peer) comes in and takes master.
			Player other = PhotonSim.AddRemotePlayer("Ann");
			Engine.Step(2);
			Assert.True(queue.transform.Find("GameFoundText").gameObject.activeSelf);
			Assert.False(queue.transform.Find("CancelButton").gameObject.activeSelf);
			Assert.True(PlayerProfileData.Instance.rankedGame);
			Player server = PhotonSim.AddRemotePlayer("Server");
			Engine.Step(1);
			PhotonSim.MakeMaster(server); // the server's OnJoinedRoom: SetMasterClient(itself)
			Engine.Step(3);
			Assert.Equal(3, PhotonNetwork.CurrentRoom.PlayerCount);
			Assert.Equal(server, PhotonNetwork.MasterClient);
			Assert.True(PhotonNetwork.InRoom); // a master switch does not end a headless room
			Assert.True(queue.activeSelf);

			// The server builds the lobby (WarpartyPUNHeadlessLauncher.StartLobby): its LobbySettingsManager and
			// a lobby player for each ranked player, instantiated here through the server.
			Player me = PhotonNetwork.LocalPlayer;
			int settings = PhotonSim.Instantiate(server, "Network/Lobby Settings Manager", Vector3.zero, Quaternion.identity);
			int annLobby = PhotonSim.Instantiate(server, "Network/Human Lobby Player", Vector3.zero, Quaternion.identity, new object[] { other });
			int myLobby = PhotonSim.Instantiate(server, "Network/Human Lobby Player", Vector3.zero, Quaternion.identity, new object[] { me });
			Engine.Step(2);
			Assert.Equal(settings, LobbySettingsManager.Instance.photonView.ViewID);
			Assert.Equal(server, LobbySettingsManager.Instance.photonView.Owner);
			Assert.Equal(myLobby, WarpartyLobbyPlayer.Local.photonView.ViewID);
			Assert.Equal(me, WarpartyLobbyPlayer.Local.AssignedConnection);
			Assert.Equal(2, WarpartyLobbyPlayer.AllHuman.Count);
			// Its countdown (StartGameCountdown(1)): lobby buttons off, the connection check that this client answers.
			PhotonSim.SendRpc(server, annLobby, "PUNRpcDisableAllLobbyButtons");
			PhotonSim.SendRpc(server, myLobby, "PUNRpcDisableAllLobbyButtons");
			PhotonSim.SendRpc(server, settings, "PUNRpcVerifyConnection");
			Assert.True(Engine.StepUntil(() => PhotonSim.Received(server).Any(m => m.Method == "PUNCmdReceiveConnectedNoticeFromClient" && m.ViewID == settings), 10), "no answer to the connection check");
			// StartGame: the level game state, the level (headless rooms don't sync the scene), the game settings manager.
			string level = Data.LevelSettings.GetLevelTypeBySaveId(LobbySettingsManager.Instance.selectedMapID).sceneName;
			PhotonSim.SendRpc(server, settings, "PUNRpcInitLevelGameState", level, DifficultyTypeData.normal.SaveId);
			PhotonSim.SendRpc(server, settings, "PUNRpcSyncLevel", level);
			int gameSettings = PhotonSim.Instantiate(server, "Network/Game Settings Manager", Vector3.zero, Quaternion.identity,
				new object[] { LobbySettingsHook.ResourceIncreaseType.RIT_Medium, (byte)4 });
			// Each lobby player becomes a game player (TransferLobbyPlayerToGamePlayer), and the lobby player goes.
			int annPlayer = PhotonSim.Instantiate(server, "Network/Human Player", Vector3.zero, Quaternion.identity,
				WarpartyLobbyPlayer.CreateInitDataPackage(other, "Ann", 0, 76561190000000031UL, 1, 2, 0, ChooseFactionType.FactionType_FactionSuzn));
			PhotonSim.Destroy(server, annLobby);
			int myPlayer = PhotonSim.Instantiate(server, "Network/Human Player", Vector3.zero, Quaternion.identity,
				WarpartyLobbyPlayer.CreateInitDataPackage(me, "Me", 0, 76561190000000030UL, 2, 1, 0, ChooseFactionType.FactionType_FactionChar));
			PhotonSim.Destroy(server, myLobby);
			// The client's message queue waits while the level loads; then the game settings manager and the players arrive.
			Assert.True(Engine.StepUntil(() => UnityEngine.SceneManagement.SceneManager.GetSceneByName(level).isLoaded, 600), "the client did not load the level");
			Assert.True(WindowManager.Instance.IsLoadingWindowVisible);
			Assert.True(GameObject.Find("Canvas").transform.Find("RankedLoadingWindow").gameObject.activeSelf); // a ranked game's loading window
			Assert.True(Engine.StepUntil(() => PhotonSim.Received(server).Any(m => m.Method == "PUNCmdConfirmLevelFinishedLoading" && m.ViewID == gameSettings), 600), "the client did not report the level loaded");
			Assert.Contains(PhotonSim.Received(other), m => m.Kind == PhotonSim.MessageKind.Instantiate && m.ViewID == annPlayer); // the other player got it too
			Assert.Equal(myPlayer, WarpartyPlayer.Local.photonView.ViewID);
			Assert.Equal(me, WarpartyPlayer.Local.AssignedConnection);
			Assert.Equal(2, WarpartyPUNRoomManager.GameHumanPlayers.Count);
			Assert.Contains(WarpartyPUNRoomManager.GameHumanPlayers, p => p.photonView.ViewID == annPlayer && p.AssignedConnection == other);
			Assert.Empty(WarpartyLobbyPlayer.AllHuman);
			// Every client has loaded: the server closes this client's loading window and the match runs.
			PhotonSim.SendRpc(server, myPlayer, "PUNTargetCloseLoadingWindow");
			Assert.True(Engine.StepUntil(() => !WindowManager.Instance.IsLoadingWindowVisible, 60), "the loading window stays open");
		});
	}

	[Fact]
	public void RankedQueueJoinsAnOpenHeadlessRoom()
	{
		OnlineTestSupport.Run(() =>
		{
			OnlineTestSupport.BootToMainMenu();
			Player ann = PhotonSim.CreateRemotePlayer("Ann");
			PhotonSim.CreateRemoteRoom("Queue1", new RoomOptions
			{
				MaxPlayers = 3, Plugins = new[] { "Headless" }, CustomRoomPropertiesForLobby = new[] { "Version" },
				CustomRoomProperties = new ExitGames.Client.Photon.Hashtable { { "Version", Application.version } },
			}, ann);
			PhotonSim.CreateRemoteRoom("OldVersion", new RoomOptions
			{
				MaxPlayers = 3, Plugins = new[] { "Headless" }, CustomRoomPropertiesForLobby = new[] { "Version" },
				CustomRoomProperties = new ExitGames.Client.Photon.Hashtable { { "Version", "0.0.1" } },
			});
			MainMenuWindow.instance.Close();
			WindowManager.Instance.OpenWindow(new LobbySearchQueue(ChooseFactionType.FactionType_FactionChar, true));
			Assert.True(Engine.StepUntil(() => PhotonNetwork.InRoom, 300), "the queue joined no room");
			Assert.Equal("Queue1", PhotonNetwork.CurrentRoom.Name);
			Assert.Equal(ann, PhotonNetwork.MasterClient);
			Assert.Equal(ChooseFactionType.FactionType_FactionChar, LobbySearchQueue.selectedFaction);
		});
	}

}
