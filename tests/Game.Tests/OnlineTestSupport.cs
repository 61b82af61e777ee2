using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityStandIn;
using Xunit;

/// <summary>
/// Support for the online tests (J6, J7, J8, J30): a fresh data folder, the game's statics as a
/// new process has them (GameTestSupport), booting behind the version check (from the game scene,
/// as J1 does) and playing the remote side through the stand-ins' own calls (PhotonSim, SteamSim).
/// </summary>
internal static class OnlineTestSupport
{
	public const string GameScene = "GameScene";

	public static void Run(Action body)
	{
		string dataPath = Path.Combine(Path.GetTempPath(), "online-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
		GameTestSupport.ForgetGameStatics();
		try
		{
			body();
		}
		finally
		{
			SetCommandLine(null);
			Engine.Reset();
			GameTestSupport.ForgetGameStatics();
			Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
			try { Directory.Delete(dataPath, true); } catch (Exception) { }
		}
	}

	public static void BootToMainMenu()
	{
		Engine.Boot(GameScene);
		Assert.True(Engine.StepUntil(() => MainMenuWindow.instance != null && MainMenuWindow.instance.Visible && GameObject.Find("Canvas/MainMenu") != null, 600), "the main menu did not open");
	}

	/// <summary>What Environment.GetCommandLineArgs returns in this process (as the OS would pass it); null restores the real one.</summary>
	public static void SetCommandLine(string[] args)
	{
		FieldInfo f = typeof(Environment).GetField("s_commandLineArgs", BindingFlags.Static | BindingFlags.NonPublic);
		if (s_realArgs == null) s_realArgs = Environment.GetCommandLineArgs();
		f.SetValue(null, args ?? s_realArgs);
	}
	static string[] s_realArgs;

	/// <summary>A Steam lobby made by another player, with the data keys a host writes (SteamConnect.OnLobbyCreated).</summary>
	public static ulong CreateRemoteLobby(ulong ownerId, string ownerName, string punRoom, int mapId, string password, int playerSize = 2, int villagers = 4)
	{
		return SteamSim.CreateRemoteLobby(ownerId, ownerName, new System.Collections.Generic.Dictionary<string, string>
		{
			{ "PUNLobbyID", punRoom }, { "CloudRegion", "" }, { "LobbyName", ownerName },
			{ "VersionNumber", new BuildVersion(Application.version).versionNumberString }, { "Version", new BuildVersion(Application.version).versionString },
			{ "Platform", "WIN" }, { "MapIndex", mapId.ToString() }, { "ResourceIncreaseType", "1" }, { "GameMode", "0" },
			{ "VillagerAmount", villagers.ToString() }, { "PingAmount", "20" }, { "LobbyType", "0" }, { "PlayerSize", playerSize.ToString() },
			{ "PlayersInLobby", "1" }, { "GameNameWP", Application.productName }, { "Password", SteamConnect.HashLobbyPassword(punRoom, password) },
			{ "PASSWORDUSED", (password != "").ToString() },
		});
	}

	/// <summary>Main menu → Multiplayer → Find match → Create game → Create: an online lobby (public, Ice Lake). Returns its Steam lobby.</summary>
	public static Steamworks.CSteamID HostLobbyThroughMenus(string password)
	{
		GameObject menu = GameObject.Find("Canvas/MainMenu");
		menu.transform.Find("Panel/MultiplayerButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		menu.transform.Find("Panel/FindMatchButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		GameObject list = GameObject.Find("Canvas/LobbyListWindow");
		Assert.True(list != null && list.activeSelf);
		list.transform.Find("CreateGameBtn").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		GameObject create = GameObject.Find("Canvas/CreateLobbyWindow");
		Assert.True(create.activeSelf);
		create.transform.Find("MapName").GetComponent<UnityEngine.UI.InputField>().text = "Test Lobby";
		if (!string.IsNullOrEmpty(password))
		{
			create.transform.Find("PasswordToggleButton").GetComponent<UnityEngine.UI.Toggle>().isOn = true;
			create.transform.Find("PasswordInputField").GetComponent<UnityEngine.UI.InputField>().text = password;
		}
		create.transform.Find("CreateMatchBtn").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		Assert.True(Engine.StepUntil(() => WarpartyLobbyPlayer.Local != null && LobbySettingsManager.Instance != null, 300), "no lobby");
		Assert.True(Engine.StepUntil(() => WarpartyPUNManager.RoomManager.currentSteamLobbyID != 0, 30), "no Steam lobby");
		Engine.Step(5); // LobbySettingsManager sends its settings (Cmd* to the master, which writes the Steam lobby data)
		return new Steamworks.CSteamID(WarpartyPUNManager.RoomManager.currentSteamLobbyID);
	}

	/// <summary>
	/// A remote client joins the host's PUN room (the host makes its lobby player); it answers the
	/// host's connection checks as a client's LobbySettingsManager does, and reports the level loaded.
	/// </summary>
	public static Photon.Realtime.Player AddRemotePeer(string name, ulong steamId, out WarpartyLobbyPlayer lobbyPlayer)
	{
		Photon.Realtime.Player remote = PhotonSim.AddRemotePlayer(name, new ExitGames.Client.Photon.Hashtable { { "SteamID", steamId } });
		WarpartyLobbyPlayer found = null;
		Assert.True(Engine.StepUntil(() => (found = WarpartyLobbyPlayer.AllHuman.FirstOrDefault(p => p.AssignedConnection == remote)) != null, 60), "no lobby player for the remote peer");
		lobbyPlayer = found;
		PhotonSim.MessageReceived += (to, m) =>
		{
			if (to == remote && m.Kind == PhotonSim.MessageKind.Rpc && m.Method == "PUNRpcVerifyConnection")
				PhotonSim.SendRpc(remote, Photon.Pun.PhotonView.Find(m.ViewID), "PUNCmdReceiveConnectedNoticeFromClient", remote);
			// Its client loads the level and reports it (WarpartyPUNGameSettingsManager.LoadingRoutine).
			if (to == remote && m.Kind == PhotonSim.MessageKind.Instantiate && m.Method == "Network/Game Settings Manager")
				PhotonSim.SendRpc(remote, Photon.Pun.PhotonView.Find(m.ViewID), "PUNCmdConfirmLevelFinishedLoading", remote);
		};
		return remote;
	}

	/// <summary>The remote peer readies, the host presses Start: countdown, StartGame, the level loads with the game players.</summary>
	public static void ReadyAndStart(WarpartyLobbyPlayer remoteLobbyPlayer, int humans)
	{
		PhotonSim.SendRpc(remoteLobbyPlayer.AssignedConnection, remoteLobbyPlayer.photonView, "PUNCmdUpdateReadyButton", true);
		UnityEngine.UI.Button start = GameObject.Find("Canvas/LobbyWindow/StartGameButton").GetComponent<UnityEngine.UI.Button>();
		Assert.True(Engine.StepUntil(() => start.interactable, 60), "the start button stays off");
		start.onClick.Invoke();
		string level = Data.LevelSettings.GetLevelTypeBySaveId(LobbySettingsHook.MapID).sceneName;
		Assert.True(Engine.StepUntil(() => UnityEngine.SceneManagement.SceneManager.GetSceneByName(level).isLoaded && WarpartyPUNRoomManager.GameHumanPlayers.Count == humans, 900), "the level did not load with the players");
		// Every client has loaded: the server closes the loading windows and the match runs.
		Assert.True(Engine.StepUntil(() => !WindowManager.Instance.IsLoadingWindowVisible, 900), "the loading window stays open");
	}
}
