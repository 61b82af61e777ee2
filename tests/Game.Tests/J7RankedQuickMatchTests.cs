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
/// Photon stand-in) in a room of three; and on the client side LobbySearchQueue finds such a room.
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
	public void RankedQueueFindsAHeadlessRoomAndWaitsForTheServer()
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
			// The server's side of the start (its LobbySettingsManager instantiated here, then its
			// PUNRpcInitLevelGameState/PUNRpcSyncLevel) can't be played: the Photon stand-in has no call for a
			// remote peer's PhotonNetwork.Instantiate. The server program's side is the test above.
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
