using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>
/// J8: lobby chat, in-game All/Team/Post chat and system messages reach the right players (the
/// second player is a remote peer of the Photon stand-in).
/// </summary>
public class J8ChatTests
{
	static string[] Lines(string panelPath)
	{
		Transform panel = GameObject.Find(panelPath).transform;
		return Enumerable.Range(0, panel.childCount).Select(i => panel.GetChild(i).GetComponentInChildren<Text>().text).ToArray();
	}

	/// <summary>Audio sources that have played the chat message sound (its clip is set only when played).</summary>
	static int ChatSounds()
	{
		return Object.FindObjectsOfType<AudioSource>().Count(a => a.clip != null && a.clip.name == "ChatMessage");
	}

	/// <summary>In the match: Return (Ctrl+Return for the team) opens the chat input, the text is typed, Return sends it.</summary>
	static void Say(string text, bool team)
	{
		if (team) InputSim.Press(KeyCode.LeftControl);
		InputSim.Press(KeyCode.Return);
		Engine.Step();
		InputSim.Release(KeyCode.Return);
		Engine.Step();
		if (team) InputSim.Release(KeyCode.LeftControl);
		Engine.Step();
		InputSim.Type(text);
		Engine.Step();
		InputSim.Press(KeyCode.Return);
		Engine.Step();
		InputSim.Release(KeyCode.Return);
		Engine.Step(10); // the chat opens again only after a short delay
	}

	[Fact]
	public void LobbyAndInGameChatLinesReachTheRightPlayers()
	{
		OnlineTestSupport.Run(() =>
		{
			OnlineTestSupport.BootToMainMenu();
			OnlineTestSupport.HostLobbyThroughMenus(null);
			WarpartyLobbyPlayer remoteLobbyPlayer;
			Player remote = OnlineTestSupport.AddRemotePeer("Friend", 76561190000000002UL, out remoteLobbyPlayer);
			string me = WarpartyLobbyPlayer.Local.playerName;

			// Lobby chat: typed and sent by the host, shown here and sent to the other player.
			const string lobbyPanel = "Canvas/LobbyWindow/Chat/ChatPanel";
			GameObject.Find("Canvas/LobbyWindow/Chat/InputField").GetComponent<InputField>().text = "hello";
			GameObject.Find("Canvas/LobbyWindow/Chat/SendButton").GetComponent<Button>().onClick.Invoke();
			Engine.Step(2);
			Assert.Contains(me + ": hello", Lines(lobbyPanel));
			Assert.Contains(PhotonSim.Received(remote), m => m.Method == "PUNRpcSendMessageChat" && (string)m.Args[0] == "hello");
			Assert.Equal(0, ChatSounds()); // no sound for one's own line
			// The other player's line (its lobby player's RPC to all) shows here.
			PhotonSim.SendRpc(remote, remoteLobbyPlayer.photonView, "PUNRpcSendMessageChat", "hi", "Friend", 5, (byte)1, true);
			Engine.Step(2);
			Assert.Contains("Friend: hi", Lines(lobbyPanel));
			Assert.Equal(1, ChatSounds()); // another player's line sounds

			// Start: the countdown lines come from the host through the same chat.
			OnlineTestSupport.ReadyAndStart(remoteLobbyPlayer, 2);
			Assert.Contains(PhotonSim.Received(remote), m => m.Method == "PUNRpcSendMessageChat" && (string)m.Args[0] == "1");

			HumanPlayer local = (HumanPlayer)WarpartyPlayer.Local;
			HumanPlayer other = WarpartyPUNRoomManager.GameHumanPlayers.First(h => h.AssignedConnection == remote);
			Assert.NotEqual(local.iTeamID, other.iTeamID);
			Assert.True(Engine.StepUntil(() => local.PlayerChatManager.ChatWindow != null && local.PlayerChatManager.ChatWindow.ProperlyInitialized, 300), "the in-game chat did not start");
			const string gamePanel = "Canvas/IngameChatUI/ChatPanel";
			PhotonSim.ClearReceived(remote);

			// All, typed: everyone (the master fans it out on every human's chat manager).
			Say("push mid", false);
			Assert.Contains("[" + Language.Get("ALL").ToUpper() + "] " + local.playerName + ": push mid", Lines(gamePanel));
			Assert.Contains(PhotonSim.Received(remote), m => m.Method == "PUNRpcSendMessageToALL" && m.ViewID == other.photonView.ViewID);

			// Team, typed with Ctrl+Return: shown to the sender's team only; the other player (other team) is sent the line with the sender's team id, which its client filters out.
			Say("guard the shrine", true);
			Assert.Contains("[" + Language.Get("TEAM").ToUpper() + "] " + local.playerName + ": guard the shrine", Lines(gamePanel));
			Assert.Contains(PhotonSim.Received(remote), m => m.Method == "PUNRpcSendMessageToTeam" && (int)m.Args[1] == local.iTeamID);
			// An empty message sends nothing.
			int linesBefore = Lines(gamePanel).Length;
			PhotonSim.ClearReceived(remote);
			Say("", false);
			Assert.Equal(linesBefore, Lines(gamePanel).Length);
			Assert.DoesNotContain(PhotonSim.Received(remote), m => m.Method != null && m.Method.StartsWith("PUNRpcSendMessageTo"));
			PhotonSim.SendRpc(remote, other.photonView, "PUNCmdSendMessageToTeam", "their plan", other.gameObject);
			int soundsBefore = ChatSounds();
			PhotonSim.SendRpc(remote, other.photonView, "PUNCmdSendMessageToALL", "gg", other.gameObject);
			Engine.Step(3);
			Assert.True(ChatSounds() > soundsBefore, "no sound for another player's in-game line");
			Assert.DoesNotContain(Lines(gamePanel), l => l.Contains("their plan"));
			Assert.Contains("[" + Language.Get("ALL").ToUpper() + "] " + other.playerName + ": gg", Lines(gamePanel));

			// Post: only observers (the Post channel) see it.
			local.PlayerChatManager.CmdSendMessageToPost("post hi", local.gameObject);
			Engine.Step(2);
			Assert.DoesNotContain(Lines(gamePanel), l => l.Contains("post hi"));
			Assert.Contains(PhotonSim.Received(remote), m => m.Method == "PUNRpcSendMessageToPost");

			// System message (the headless server's timeout warning) to all.
			WarpartyPUNSystemChatManager.SendSystemMessageToAll(WarpartyPUNSystemChatManager.GameTimoutMessage.AUTO_END_MINUTES, 10);
			Engine.Step(2);
			Assert.Contains(Lines(gamePanel), l => l.StartsWith("[" + Language.Get("SYSTEM").ToUpper() + "] ") && l.Contains("10"));
			Assert.Contains(PhotonSim.Received(remote), m => m.Method == "PUNRpcSendMessageToALL" && m.Args.Length == 2 && m.Args[0] is WarpartyPUNSystemChatManager.GameTimoutMessage);
		});
	}
}
