/*
 * Wraps Steamworks for one game client: a lazily created singleton registers Steam callbacks in
 * its constructor when Steam is active, and those handlers report back through stored one-shot
 * actions and public events. Stats and achievements move between the game's Stats and
 * AchievementManager types and Steam, driven by a coroutine that first requests current stats and
 * then stores them whenever they are marked dirty. Lobby code creates, lists, joins and leaves
 * Steam lobbies, publishing and reading string key/value lobby data that points to the matching
 * Photon room. The current lobby id is shared state set by the creation and entry handlers and
 * cleared on leave or failed entry, while static members track a single authentication session
 * ticket.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Photon.Pun;
using Rewired;
using Steamworks;
using UnityEngine;
using UnityEngine.Events;

public class SteamConnect
{
	/// <summary>
	/// Backing field for Instance; created on first access and then reused for the rest of the run.
	/// </summary>
	private static SteamConnect instance;

	/// <summary>
	/// Steamworks.NET only keeps a callback registered while its Callback object stays referenced,
	/// so each handle is held in a field for the instance's lifetime.
	/// </summary>
	protected Callback<GameOverlayActivated_t> gameOverlayActivated;
	protected Callback<UserStatsReceived_t> UserStatsReceivedSteam;
	protected Callback<UserStatsStored_t> UserStatsStoredSteam;
	protected Callback<UserAchievementStored_t> UserAchievementStoredSteam;

	protected Callback<LobbyCreated_t> lobbyCreated;
	protected Callback<GameRichPresenceJoinRequested_t> gameRichPresenceJoinRequested;
	protected Callback<GameLobbyJoinRequested_t> gameLobbyJoinRequested;
	protected Callback<LobbyEnter_t> lobbyEnter;
	protected Callback<LobbyMatchList_t> lobbyMatchList;
	protected Callback<LobbyDataUpdate_t> lobbyDataUpdate;
	protected Callback<GetAuthSessionTicketResponse_t> GetAuthSessionTicketResponse;

	/// <summary>
	/// Avatar textures keyed by Steam id, filled only when GetMediumAvatar is called with
	/// cacheImage true, so a repeat request skips the Steam image copy.
	/// </summary>
	protected Dictionary<CSteamID, Texture2D> cachedProfileImages = new Dictionary<CSteamID, Texture2D>();

	/// <summary>
	/// Single-slot pending actions: each request overwrites the slot and the matching handler
	/// invokes it, so only the most recent caller is notified.
	/// </summary>
	private UnityAction<bool> OnLobbyCreatedCallback;
	private UnityAction<LobbyDescription> OnLobbyJoinedCallback;
	private UnityAction<List<LobbyDescription>> onLobbyMatchListCallback;
	private UnityAction<LobbyDescription> onRequestDataRefreshForLobbyCallback;

	public EventOnRuntimeSteamLobbyEntered onRuntimeSteamLobbyEntered = new EventOnRuntimeSteamLobbyEntered();
	public EventOnRuntimeSteamInviteAccepted onRuntimeSteamInviteAccepted = new EventOnRuntimeSteamInviteAccepted();

	private CGameID m_GameID;
	/// <summary>
	/// Id of the lobby this client created or entered; CSteamID.Nil means none, and every
	/// SetLobbyData overload writes to this id.
	/// </summary>
	private CSteamID lobbyID = CSteamID.Nil;
	private CSteamID m_LocalUserID;
	private string m_LocalUserSteamname;
	private Texture2D m_LocalUserAvatar;

	private bool statsRequested;
	private bool statsAreDirty;

	public const float STATS_STORE_INTERVAL = 5f;

	/// <summary>
	/// When Steam is inactive the constructor returns before registering any callback, so none of
	/// the handlers below ever run and the local user fields keep their defaults.
	/// </summary>
	public SteamConnect()
	{
		if (!steamIsActive)
			return;

		this.m_GameID = new CGameID(SteamUtils.GetAppID());
		this.m_LocalUserID = SteamUser.GetSteamID();
		this.m_LocalUserSteamname = SteamFriends.GetPersonaName();
		// The local avatar is read once here and cached; if Steam has not loaded the image yet
		// this stays null and is not fetched again.
		this.m_LocalUserAvatar = GetMediumAvatar(this.m_LocalUserID, true);

		this.UserStatsReceivedSteam = Callback<UserStatsReceived_t>.Create(OnUserStatsReceivedSteam);
		this.UserStatsStoredSteam = Callback<UserStatsStored_t>.Create(this.OnUserStatsStoredSteam);
		this.UserAchievementStoredSteam = Callback<UserAchievementStored_t>.Create(this.OnAchievementStoredSteam);
		this.gameRichPresenceJoinRequested = Callback<GameRichPresenceJoinRequested_t>.Create(this.OnGameRichPresenceJoinRequested);

		this.gameLobbyJoinRequested = Callback<GameLobbyJoinRequested_t>.Create(OnGameLobbyJoinRequested);
		this.lobbyEnter = Callback<LobbyEnter_t>.Create(OnLobbyEnter);
		this.gameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);

		this.lobbyCreated = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
		this.lobbyMatchList = Callback<LobbyMatchList_t>.Create(OnLobbyMatchList);
		this.lobbyDataUpdate = Callback<LobbyDataUpdate_t>.Create(OnLobbyDataUpdate);
		this.GetAuthSessionTicketResponse = Callback<GetAuthSessionTicketResponse_t>.Create(OnGetAuthSessionTicketResponse);

		statsRequested = false;
		// The ticket state is static, so building the instance also resets any earlier ticket
		// state to NO_TICKET.
		authSessionTicketState = AuthSessionTicketRequestState.NO_TICKET;

		Debug.Log("Steamconnect instance initialized");
	}

	public static SteamConnect Instance
	{
		// Lazy creation: the first read of Instance, including any read of SteamIsActive, runs the
		// constructor and its callback registration.
		get { return SteamConnect.instance ?? (SteamConnect.instance = new SteamConnect()); }
	}

	public static bool SteamIsActive
	{
		get { return Instance.steamIsActive; }
	}

	/// <summary>
	/// This is a silent way to check if steam is active without logging any errors.
	/// </summary>
	public bool steamIsActive
	{
		get
		{
			// True only when the build enables the Steam API, the runtime is a Windows or macOS
			// player or editor, and SteamManager finished initializing; other platforms always
			// report false.
			return Data.ActiveBuildType.SteamApiEnabled && ((UnityEngine.Application.platform == RuntimePlatform.OSXPlayer || UnityEngine.Application.platform == RuntimePlatform.OSXEditor
				|| UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer || UnityEngine.Application.platform == RuntimePlatform.WindowsEditor))
				&& SteamManager.Initialized;
		}
	}

	#region STATS
	/// <summary>
	/// Infinite coroutine meant for StartCoroutine: every STATS_STORE_INTERVAL (5) real-time
	/// seconds, unaffected by Time.timeScale, it runs one stats step.
	/// </summary>
	public IEnumerator UpdateStats()
	{
		while (true)
		{
			UpdateStatsCheckInternal();
			yield return new WaitForSecondsRealtime(STATS_STORE_INTERVAL);
		}
	}

	/// <summary>
	/// Two-phase step: until RequestCurrentStats succeeds each tick retries the request, and after
	/// it succeeds each tick only stores dirty stats. Achievements are read on every request
	/// attempt, before the asynchronous stats reply arrives.
	/// </summary>
	private void UpdateStatsCheckInternal()
	{
		if (!statsRequested)
		{
			statsRequested = SteamUserStats.RequestCurrentStats();

			if (steamIsActive)
				LoadAchievements();
		}
		else
		{
			StoreStats();
		}
	}

	public ulong GetPersonalSteamIDAsUlong()
	{
		return this.m_LocalUserID.m_SteamID;
	}

	public string GetPersonalName()
	{
		return this.m_LocalUserSteamname;
	}

	public Texture2D GetSmallPersonalAvatar()
	{
		// Returns the avatar captured in the constructor, which is the medium-size image despite
		// this method's name.
		return this.m_LocalUserAvatar;
	}

	public Texture2D GetMediumAvatar(ulong id, bool cacheImage)
	{
		if (!steamIsActive)
			return null;

		return this.GetMediumAvatar(new CSteamID(id), cacheImage);
	}

	/// <summary>
	/// Returns the cached texture if present; otherwise copies the RGBA pixels Steam holds for the
	/// id into a new texture. A null return means Steam had no image yet (a user information
	/// request is then issued so a later call can succeed) or the copy failed.
	/// </summary>
	public Texture2D GetMediumAvatar(CSteamID id, bool cacheImage)
	{
		if (!steamIsActive)
			return null;

		if (this.cachedProfileImages.ContainsKey(id))
			return this.cachedProfileImages[id];

		int imageHandle = SteamFriends.GetMediumFriendAvatar(id);

		uint imageWidth, imageHeight;
		if (!SteamUtils.GetImageSize(imageHandle, out imageWidth, out imageHeight))
		{
			SteamFriends.RequestUserInformation(id, false);
			return null;
		}

		// Four bytes per RGBA pixel: a 64 by 64 avatar needs 64 * 64 * 4 = 16384 bytes.
		int imageSize = (int)(imageWidth * imageHeight) * 4;
		byte[] image = new byte[imageSize];
		if (!SteamUtils.GetImageRGBA(imageHandle, image, imageSize))
			return null;

		Texture2D texture = new Texture2D((int)imageWidth, (int)imageHeight, TextureFormat.RGBA32, false, false);

		// The buffer must match the texture's RGBA32 size exactly, which the width times height
		// times four computation above guarantees.
		texture.LoadRawTextureData(image);
		texture.Apply();

		if (cacheImage)
			this.cachedProfileImages[id] = texture;

		return texture;
	}

	public void ShowAchievementsWindow()
	{
		if (steamIsActive)
		{
			Debug.Log("SteamFriends.ActivateGameOverlay(Achievements)");
			SteamFriends.ActivateGameOverlay("Achievements");
		}
	}

	public void DirtyStats()
	{
		this.statsAreDirty = true;
	}

	/// <summary>
	/// Pushes the first 15 milestone trackers to Steam by index, so Stats.SteamStatAPINames and
	/// Stats.MilestoneTrackerID must have at least 15 entries in the same order.
	/// </summary>
	public void SetStats()
	{
		for (int i = 0; i < 15; i++)
		{
			SetStat(Stats.SteamStatAPINames[i], Stats.milestoneTrackers[(Stats.MilestoneTrackerID)i]);
		}
	}

	public void SetStat(string pchName, int nData)
	{
		// Marks stats dirty even without Steam, so the next StoreStats call still runs and clears
		// the flag.
		this.DirtyStats();

		if (steamIsActive)
			SteamUserStats.SetStat(pchName, nData);
	}

	/// <summary>
	/// Called from the stats coroutine and from SendToSteam; skips the Steam upload unless
	/// something was changed since the last store, and clears the flag whether or not Steam is
	/// active.
	/// </summary>
	public void StoreStats()
	{
		if (!statsAreDirty)
			return;

		if (steamIsActive)
			SteamUserStats.StoreStats();

		statsAreDirty = false;
	}

	public void ResetStatsAndAchievements()
	{
		if (steamIsActive)
			SteamUserStats.ResetAllStats(true);
	}

	public void SendToSteam(AchievementItem achievement)
	{
		// The local achievement is flagged before the Steam check, so it counts as achieved in
		// game even when Steam is off.
		achievement.Achieved = true;

		if (steamIsActive)
			SteamUserStats.SetAchievement(achievement.ID.ToString());

		this.DirtyStats();
		// Stats are dirtied and stored at once rather than waiting for the next coroutine tick, so
		// the unlock is uploaded immediately.
		this.StoreStats();
	}

	public static void ShowAchievementProgress(AchievementManager.AchievementId id, int progress, int max)
	{
		if (!SteamIsActive)
			return;

		// Progress values are cast straight to uint, so callers pass non-negative progress and
		// max.
		SteamUserStats.IndicateAchievementProgress(id.ToString(), (uint)progress, (uint)max);
	}

	#endregion STATS

	#region Friend List

	public struct SteamFriend
	{
		public CSteamID friendID;
		public string steamName;
		public Texture2D smallAvatar;
	}

	public void InviteFriend(SteamFriend friendID)
	{
		if (steamIsActive)
		{
			SteamFriends.InviteUserToGame(friendID.friendID, this.CompileCommandLineArguments());
		}
	}

	/// <summary>
	/// Fills the caller's list in place, creating it when null and clearing it otherwise. Offline
	/// friends are skipped unless showOffline is true. Avatars are fetched without caching and may
	/// be null for friends whose image Steam has not loaded.
	/// </summary>
	public void RequestSteamFriends(ref List<SteamFriend> steamFriends, bool showOffline = false, EFriendFlags friendFlags = EFriendFlags.k_EFriendFlagAll)
	{
		if (steamFriends == null)
			steamFriends = new List<SteamFriend>();
		else
			steamFriends.Clear();

		int friendCount = SteamFriends.GetFriendCount(friendFlags);
		for (int i = 0; i < friendCount; i++)
		{
			CSteamID steamIDFriend = SteamFriends.GetFriendByIndex(i, friendFlags);

			EPersonaState friendPresence = SteamFriends.GetFriendPersonaState(steamIDFriend);
			string friendName = SteamFriends.GetFriendPersonaName(steamIDFriend);

			if (showOffline || friendPresence != EPersonaState.k_EPersonaStateOffline)
				steamFriends.Add(new SteamFriend { steamName = friendName, friendID = steamIDFriend, smallAvatar = this.GetMediumAvatar(steamIDFriend, false) });
		}
	}

	#endregion Friend List

	#region Lobbies

	/// <summary>
	/// The lobby key game name
	/// </summary>
	public const string GAMENAME_KEY = "GameNameWP";

	/// <summary>
	/// Lobby data keys shared by OnLobbyCreated (writer), LobbyDescription (reader) and LobbyFilter
	/// (search filters); a writer and reader using different strings for one setting would silently
	/// lose it.
	/// </summary>
	public const string PASSWORD_KEY = "Password";
	public const string USEPASSWORD_KEY = "PASSWORDUSED";
	public const string PUNLOBBYID_KEY = "PUNLobbyID";
	public const string RESOURCE_INCREASE_TYPE = "ResourceIncreaseType";
	public const string VILLAGER_AMOUNT = "VillagerAmount";
	public const string PING_AMOUNT = "PingAmount";
	public const string LOBBY_TYPE = "LobbyType";
	public const string PLAYER_SIZE = "PlayerSize";
	public const string CURRENT_PLAYERS_IN_LOBBY = "PlayersInLobby";
	public const string LOBBYNAME_KEY = "LobbyName";
	public const string VERSION_KEY = "Version";
	public const string VERSION_NUMBER_KEY = "VersionNumber";
	public const string PLATFORM_KEY = "Platform";
	public const string MAP_KEY = "MapIndex";
	public const string PERMISSION_KEY = "Permission";
	public const string CLOUD_REGION = "CloudRegion";
	public const string GAME_MODE = "GameMode";

	/// <summary>
	/// The lobby data holds this hash of the password under PASSWORD_KEY, never the password
	/// itself; a joining client hashes what it typed the same way and compares. Salted with the
	/// PUN room name, which the lobby data also holds and which the password guards.
	/// </summary>
	public static string HashLobbyPassword(string punRoomName, string password)
	{
		// PBKDF2 with SHA-256, 100000 iterations and the UTF-8 room name as salt, producing 32
		// bytes, which Base64 turns into a 44-character string.
		using (System.Security.Cryptography.Rfc2898DeriveBytes kdf = new System.Security.Cryptography.Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes(punRoomName), 100000, System.Security.Cryptography.HashAlgorithmName.SHA256))
			return Convert.ToBase64String(kdf.GetBytes(32));
	}

	/// <summary>
	/// Snapshot of one lobby's data taken when constructed; it does not update when the lobby
	/// changes, so RequestDataRefreshForLobby builds a new one.
	/// </summary>
	public class LobbyDescription
	{
		public CSteamID lobbyID = CSteamID.Nil;

		public string gameName = string.Empty;

		public string lobbyName = string.Empty;

		public CSteamID lobbyOwnerID = CSteamID.Nil;

		public string lobbyOwnerName = string.Empty;

		/// <summary>
		/// Holds the value stored under PASSWORD_KEY, which OnLobbyCreated writes as the output of
		/// HashLobbyPassword.
		/// </summary>
		public string password = string.Empty;

		public string PUNRoomName = string.Empty;

		public string cloudRegion = string.Empty;

		public string UnetRelayUri = string.Empty;

		public string appVersion = string.Empty;

		public string appVersionNumber = string.Empty;

		public string platform = string.Empty;

		public int mapIndex = -1;

		public int maxPlayers;

		public int currentPlayers;

		public int permissionIndex = -1;

		public bool isListed;

		public bool usePassword;

		public bool gameStarted;

		public int ResourceIncreaseType = -1;

		public int VillagerAmount = -1;

		public int Ping = -1;

		public int LobbyType = -1;

		public BuildVersion buildVersion;

		public int GameModeId;

		/// <summary>
		/// Reads every key once. Missing or unparsable numbers fall back to -1, except GameModeId
		/// which falls back to 0, and usePassword falls back to false; string fields keep whatever
		/// Steam returns, which is an empty string for an absent key.
		/// </summary>
		public LobbyDescription(CSteamID lobbyID)
		{
			this.lobbyID = lobbyID;

			gameName = SteamMatchmaking.GetLobbyData(lobbyID, SteamConnect.GAMENAME_KEY);

			lobbyOwnerID = SteamMatchmaking.GetLobbyOwner(lobbyID);
			lobbyName = SteamMatchmaking.GetLobbyData(lobbyID, SteamConnect.LOBBYNAME_KEY);
			lobbyOwnerName = lobbyName;

			appVersion = SteamMatchmaking.GetLobbyData(lobbyID, SteamConnect.VERSION_KEY);
			appVersionNumber = SteamMatchmaking.GetLobbyData(lobbyID, SteamConnect.VERSION_NUMBER_KEY);
			buildVersion = new BuildVersion(appVersion);

			platform = SteamMatchmaking.GetLobbyData(lobbyID, SteamConnect.PLATFORM_KEY);

			password = SteamMatchmaking.GetLobbyData(lobbyID, SteamConnect.PASSWORD_KEY);

			cloudRegion = SteamMatchmaking.GetLobbyData(lobbyID, SteamConnect.CLOUD_REGION);

			PUNRoomName = SteamMatchmaking.GetLobbyData(lobbyID, SteamConnect.PUNLOBBYID_KEY);

			// Accepts the "True"/"False" text that SetLobbyData(string, bool) writes via
			// bool.ToString.
			if (!Boolean.TryParse(SteamMatchmaking.GetLobbyData(lobbyID, SteamConnect.USEPASSWORD_KEY), out usePassword))
				usePassword = false;

			if (!Int32.TryParse(SteamMatchmaking.GetLobbyData(lobbyID, SteamConnect.MAP_KEY), out mapIndex))
				mapIndex = -1;

			if (!Int32.TryParse(SteamMatchmaking.GetLobbyData(lobbyID, SteamConnect.PLAYER_SIZE), out maxPlayers))
				maxPlayers = -1;

			if (!Int32.TryParse(SteamMatchmaking.GetLobbyData(lobbyID, SteamConnect.CURRENT_PLAYERS_IN_LOBBY), out currentPlayers))
				currentPlayers = -1;

			if (!Int32.TryParse(SteamMatchmaking.GetLobbyData(lobbyID, SteamConnect.RESOURCE_INCREASE_TYPE), out ResourceIncreaseType))
				ResourceIncreaseType = -1;

			if (!Int32.TryParse(SteamMatchmaking.GetLobbyData(lobbyID, SteamConnect.GAME_MODE), out GameModeId))
				GameModeId = 0;

			if (!Int32.TryParse(SteamMatchmaking.GetLobbyData(lobbyID, SteamConnect.VILLAGER_AMOUNT), out VillagerAmount))
				VillagerAmount = -1;

			if (!Int32.TryParse(SteamMatchmaking.GetLobbyData(lobbyID, SteamConnect.PING_AMOUNT), out Ping))
				Ping = -1;

			if (!Int32.TryParse(SteamMatchmaking.GetLobbyData(lobbyID, SteamConnect.LOBBY_TYPE), out LobbyType))
				LobbyType = -1;

			if (!Int32.TryParse(SteamMatchmaking.GetLobbyData(lobbyID, SteamConnect.PERMISSION_KEY), out permissionIndex))
				permissionIndex = -1;

		}
	}

	/// <summary>
	/// Search filters for RequestLobbyList; a numeric field left at -1 adds no filter for that key.
	/// </summary>
	public class LobbyFilter
	{
		public bool checkVersion = false;
		public bool checkPlatform = false;
		public int mapIndex = -1;
		public int ResourceIndex = -1;
		public int VillagerAmountIndex = -1;
		public int LobbyType = -1;
		public int MaxPlayerSize = -1;
		public ELobbyDistanceFilter lobbyDistanceFilter = ELobbyDistanceFilter.k_ELobbyDistanceFilterWorldwide;

		public LobbyFilter()
		{
		}

		/// <summary>
		/// Steam applies these filters only to the next RequestLobbyList call, so this must run
		/// right before it, as RequestLobbyList does.
		/// </summary>
		public void ApplyFiltersBeforeSearch()
		{
			if (this.checkVersion)
			{
				BuildVersion version = new BuildVersion(UnityEngine.Application.version);
				SteamMatchmaking.AddRequestLobbyListStringFilter(SteamConnect.VERSION_NUMBER_KEY, version.versionNumberString, ELobbyComparison.k_ELobbyComparisonEqual);
			}

			if (this.checkPlatform)
			{
				// Matches the "WIN" value that OnLobbyCreated always writes under PLATFORM_KEY.
				SteamMatchmaking.AddRequestLobbyListStringFilter(SteamConnect.PLATFORM_KEY, "WIN", ELobbyComparison.k_ELobbyComparisonEqual);
			}

			if (this.mapIndex > -1)
			{
				SteamMatchmaking.AddRequestLobbyListNumericalFilter(SteamConnect.MAP_KEY, this.mapIndex, ELobbyComparison.k_ELobbyComparisonEqual);
			}

			if (this.ResourceIndex > -1)
			{
				SteamMatchmaking.AddRequestLobbyListNumericalFilter(SteamConnect.RESOURCE_INCREASE_TYPE, this.ResourceIndex, ELobbyComparison.k_ELobbyComparisonEqual);
			}

			if (this.VillagerAmountIndex > -1)
			{
				// The filter compares against the index plus two: VillagerAmountIndex 0 matches
				// lobbies whose VILLAGER_AMOUNT value is 2.
				SteamMatchmaking.AddRequestLobbyListNumericalFilter(SteamConnect.VILLAGER_AMOUNT, this.VillagerAmountIndex + 2, ELobbyComparison.k_ELobbyComparisonEqual);
			}

			if (this.LobbyType > -1)
			{
				SteamMatchmaking.AddRequestLobbyListNumericalFilter(SteamConnect.LOBBY_TYPE, this.LobbyType, ELobbyComparison.k_ELobbyComparisonEqual);
			}

			if (this.MaxPlayerSize > -1)
			{
				SteamMatchmaking.AddRequestLobbyListNumericalFilter(SteamConnect.PLAYER_SIZE, this.MaxPlayerSize, ELobbyComparison.k_ELobbyComparisonEqual);
			}

			// The distance filter is added on every search, defaulting to worldwide.
			SteamMatchmaking.AddRequestLobbyListDistanceFilter(this.lobbyDistanceFilter);
		}
	}

	/// <summary>
	/// Requests a lobby of up to 6 members, public when listed and friends-only otherwise. The
	/// result arrives later in OnLobbyCreated, which calls action with true on success; if Steam is
	/// inactive nothing happens and action is never called.
	/// </summary>
	public void CreateSteamLobby(bool listed, UnityAction<bool> action = null)
	{
		if (!steamIsActive)
			return;
		
		this.OnLobbyCreatedCallback = action;

		if (steamIsActive)
			SteamMatchmaking.CreateLobby(listed ? ELobbyType.k_ELobbyTypePublic : ELobbyType.k_ELobbyTypeFriendsOnly, 6);
		else Debug.LogError("SteamConnect: Could not create steamlobby, Steam is not active");
	}

	/// <summary>
	/// On System.Steam.LobbyCreated_t
	/// </summary>
	/// <param name="pCallback">P callback.</param>
	private void OnLobbyCreated(LobbyCreated_t pCallback)
	{
		// Runs for the creating client. It stores the lobby id first because every SetLobbyData
		// call below writes to this.lobbyID.
		if (!steamIsActive)
			return;

		if (pCallback.m_eResult == EResult.k_EResultOK)
		{
			this.lobbyID = new CSteamID(pCallback.m_ulSteamIDLobby);

			WarpartyPUNManager.RoomManager.currentSteamLobbyID = pCallback.m_ulSteamIDLobby;

			// The Photon room name and region must already be set, since joiners read them from
			// here to reach the room and the password hash below is salted with the same name.
			SetLobbyData(SteamConnect.PUNLOBBYID_KEY, WarpartyPUNRoomManager.CurrentRoomName);
			SetLobbyData(SteamConnect.CLOUD_REGION, WarpartyPUNRoomManager.CurrentRoomRegion);

			#region Version & Platform

			SetLobbyData(SteamConnect.LOBBYNAME_KEY, LobbySettingsHook.LobbyName);
			BuildVersion version = new BuildVersion(UnityEngine.Application.version);
			SetLobbyData(SteamConnect.VERSION_NUMBER_KEY, version.versionNumberString);
			SetLobbyData(SteamConnect.VERSION_KEY, version.versionString);
			SetLobbyData(SteamConnect.PLATFORM_KEY, "WIN");

			#endregion Version & Platform

			SetLobbyData(SteamConnect.MAP_KEY, LobbySettingsHook.MapID);

			#region Password Lobby Data

			SetLobbyData(SteamConnect.RESOURCE_INCREASE_TYPE, (int)LobbySettingsHook.CurrentResourceIncreaseType);
			SetLobbyData(SteamConnect.GAME_MODE, (int)LobbySettingsHook.GameModeId);
			SetLobbyData(SteamConnect.VILLAGER_AMOUNT, (int)LobbySettingsHook.StartVillagerAmount);
			SetLobbyData(SteamConnect.PING_AMOUNT, PhotonNetwork.GetPing());
			SetLobbyData(SteamConnect.LOBBY_TYPE, (int)LobbySettingsHook.CurrentLobbyType);
			SetLobbyData(SteamConnect.PLAYER_SIZE, (int)LobbySettingsHook.MaxPlayerCount);
			SetLobbyData(SteamConnect.CURRENT_PLAYERS_IN_LOBBY, WarpartyLobbyPlayer.All.Count);
			SetLobbyData(SteamConnect.GAMENAME_KEY, UnityEngine.Application.productName);
			// Only the hash goes into the lobby data; a joiner hashes its typed password with the
			// stored PUNRoomName and compares.
			SetLobbyData(SteamConnect.PASSWORD_KEY, HashLobbyPassword(WarpartyPUNRoomManager.CurrentRoomName, LobbySettingsHook.Password));
			SetLobbyData(SteamConnect.USEPASSWORD_KEY, LobbySettingsHook.UsePassword);
			#endregion Password Lobby Parameters
		}
		else
		{
			Debug.LogError("SteamConnect: Lobby creation failed, Result: " + pCallback.m_eResult);
		}

		// The creation action is called on both success and failure with the result as a bool, but
		// it is not cleared, so a later creation without an action replaces it with null.
		if (this.OnLobbyCreatedCallback != null)
			this.OnLobbyCreatedCallback(pCallback.m_eResult == EResult.k_EResultOK);
	}

	/// <summary>
	/// Republishes the player count for lobby browsers; it has to be called again each time
	/// WarpartyLobbyPlayer.All changes, as OnLobbyCreated only writes it once.
	/// </summary>
	public void SetCurrentPlayersCount()
	{
		SetLobbyData(CURRENT_PLAYERS_IN_LOBBY, WarpartyLobbyPlayer.All.Count);
	}

	/// <summary>
	/// Each overload turns the value into text with ToString and writes it to the current lobby;
	/// false is returned when Steam is inactive or when Steam refuses the write.
	/// </summary>
	public bool SetLobbyData(string key, int value)
	{
		if (!steamIsActive)
			return false;
		return SteamMatchmaking.SetLobbyData(this.lobbyID, key, value.ToString());
	}

	public bool SetLobbyData(string key, bool value)
	{
		if (!steamIsActive)
			return false;
		return SteamMatchmaking.SetLobbyData(this.lobbyID, key, value.ToString());
	}

	public bool SetLobbyData(string key, string value)
	{
		if (!steamIsActive)
			return false;
		return SteamMatchmaking.SetLobbyData(this.lobbyID, key, value);
	}

	public bool SetLobbyData(string key, ulong value)
	{
		if (!steamIsActive)
			return false;
		return SteamMatchmaking.SetLobbyData(this.lobbyID, key, value.ToString());
	}

	/// <summary>
	/// Gets the lobby room from the currently entered steam lobby.
	/// This returns a the name of the room that the player is host of.
	/// This is queued from the lobby Data that is entered by the OnGameRichPresenceJoinRequested callback.
	/// </summary>
	/// <returns></returns>
	public string GetPUNroomFromSteamLobby()
	{
		// Empty when no lobby is entered; otherwise the Photon room name published under
		// PUNLOBBYID_KEY by the lobby's creator.
		if (lobbyID != CSteamID.Nil)
			return SteamMatchmaking.GetLobbyData(this.lobbyID, SteamConnect.PUNLOBBYID_KEY);
		else return String.Empty;
	}

	/// <summary>
	/// Also zeroes the Photon room manager's copy of the Steam lobby id, even when no lobby was
	/// held, keeping both ids in step.
	/// </summary>
	public void LeaveSteamLobby()
	{
		if (lobbyID != CSteamID.Nil)
			SteamMatchmaking.LeaveLobby(lobbyID);

		WarpartyPUNManager.RoomManager.currentSteamLobbyID = 0;

		this.lobbyID = CSteamID.Nil;
	}

	public bool HasLobby()
	{
		return lobbyID != CSteamID.Nil;
	}

	public void SetLobbyListed(bool listed)
	{
		if (HasLobby())
		{
			SteamMatchmaking.SetLobbyType(this.lobbyID, listed ? ELobbyType.k_ELobbyTypePublic : ELobbyType.k_ELobbyTypeFriendsOnly);
		}
	}

	/// <summary>
	/// Returns false without a lobby; otherwise it returns Steam's answer.
	/// </summary>
	public bool SetLobbyJoinable(bool joinable)
	{
		if (HasLobby())
		{
			return SteamMatchmaking.SetLobbyJoinable(this.lobbyID, joinable);
		}

		else return false;
	}

	public void InviteUserToLobby(SteamFriend userId)
	{
		if (lobbyID != CSteamID.Nil)
		{
			Debug.Log("SteamConnect: Inviting " + userId.steamName + " to lobby.");
			SteamMatchmaking.InviteUserToLobby(lobbyID, userId.friendID);
		}
		else
		{
			Debug.Log("SteamConnect: Attempting to invite " + userId.steamName + " to Nil steamLobby.");
		}
	}

	public void JoinLobby(ulong steamID, UnityAction<LobbyDescription> action = null)
	{
		// The inner call clears the pending join action, and the next line then sets it to action.
		this.JoinLobby(new CSteamID(steamID));
		this.OnLobbyJoinedCallback = action;
	}

	public void JoinLobby(LobbyDescription desc, UnityAction<LobbyDescription> action = null)
	{
		// With a null desc no join is requested, yet the action is still stored for the next lobby
		// entry.
		if (desc != null)
			this.JoinLobby(desc.lobbyID);

		this.OnLobbyJoinedCallback = action;
	}

	/// <summary>
	/// The pending join action is answered by OnLobbyEnter with the entered lobby's description, or
	/// with null if entry fails.
	/// </summary>
	public void JoinLobby(CSteamID steamID, UnityAction<LobbyDescription> action = null)
	{
		if (steamIsActive)
		{
			SteamMatchmaking.JoinLobby(steamID);
		}

		this.OnLobbyJoinedCallback = action;
	}

	/// <summary>
	/// Returns true only when Steam is active and a callback was given; the callback is stored for
	/// OnLobbyMatchList and replaces any earlier pending one.
	/// </summary>
	public bool RequestLobbyList(UnityAction<List<LobbyDescription>> callback, LobbyFilter filter)
	{
		if (SteamIsActive)
		{
			if (callback == null)
			{
				Debug.LogWarning("Attempted to call requestlobby without a callback");
			}
			else
			{
				if (filter != null)
					filter.ApplyFiltersBeforeSearch();

				SteamMatchmaking.RequestLobbyList();
				this.onLobbyMatchListCallback = callback;
				return true;
			}
		}

		return false;
	}

	private void OnLobbyMatchList(LobbyMatchList_t pCallback)
	{
		List<LobbyDescription> lobbies = new List<LobbyDescription>();
		for (int i = 0; i < pCallback.m_nLobbiesMatching; i++)
		{
			// Lobbies of other products are skipped by reading one key before building a full
			// LobbyDescription, which reads every key.
			if (SteamMatchmaking.GetLobbyData(SteamMatchmaking.GetLobbyByIndex(i), SteamConnect.GAMENAME_KEY) != UnityEngine.Application.productName)
				continue;

			LobbyDescription desc = new LobbyDescription(SteamMatchmaking.GetLobbyByIndex(i));

			//Skip empty lobbies
			if (desc.lobbyID != CSteamID.Nil && desc.gameName == UnityEngine.Application.productName)
				lobbies.Add(desc);
		}

		if (this.onLobbyMatchListCallback != null)
		{
			// The list callback fires once, possibly with an empty list, and is cleared so a later
			// match list result without a new request notifies no one.
			this.onLobbyMatchListCallback(lobbies);
			this.onLobbyMatchListCallback = null;
		}
	}

	public bool RequestDataRefreshForLobby(LobbyDescription desc, UnityAction<LobbyDescription> callback)
	{
		// Refuses Nil ids and the lobby this client is in; true means Steam accepted the request
		// and the callback waits in OnLobbyDataUpdate.
		if (SteamIsActive && desc.lobbyID != CSteamID.Nil && desc.lobbyID != this.lobbyID)
		{
			if (SteamMatchmaking.RequestLobbyData(desc.lobbyID))
			{
				this.onRequestDataRefreshForLobbyCallback = callback;
				return true;
			}
			else
				return false;
		}
		return false;
	}

	/// <summary>
	/// Delivers a fresh description on success or null on failure, then clears the pending action
	/// after the first update of any lobby, so each refresh request is answered at most once.
	/// </summary>
	private void OnLobbyDataUpdate(LobbyDataUpdate_t pCallback)
	{
		if (pCallback.m_bSuccess > 0)
		{
			if (this.onRequestDataRefreshForLobbyCallback != null)
			{
				LobbyDescription desc = new LobbyDescription(new CSteamID(pCallback.m_ulSteamIDLobby));

				this.onRequestDataRefreshForLobbyCallback(desc);
			}
		}
		else
		{
			if (this.onRequestDataRefreshForLobbyCallback != null)
				this.onRequestDataRefreshForLobbyCallback(null);
		}
		this.onRequestDataRefreshForLobbyCallback = null;
	}

	#endregion  Lobbies

	#region Authentication

	/// <summary>
	/// NO_TICKET until a request starts, WAITING_FOR_RESPONSE until the instance's handler runs,
	/// then HAS_TICKET until CancelTicket.
	/// </summary>
	public enum AuthSessionTicketRequestState
	{
		NO_TICKET,
		WAITING_FOR_RESPONSE,
		HAS_TICKET,
	}

	public static AuthSessionTicketRequestState authSessionTicketState { get; private set; }

	private static byte[] _ticket;
	private static string _sTicket;
	private static HAuthTicket hAuthTicket;

	public static void RequestAuthenticationTicket()
	{
		// Only the instance's handler ends the wait, so it must exist (SteamIsActive makes it); without
		// Steam no answer comes at all.
		if (!SteamIsActive)
		{
			authSessionTicketState = AuthSessionTicketRequestState.NO_TICKET;
			return;
		}
		authSessionTicketState = AuthSessionTicketRequestState.WAITING_FOR_RESPONSE;

		// Steam writes the ticket into a 1024-byte buffer and reports the used length, to which
		// the array is then shrunk.
		_ticket = new byte[1024];

		uint length;
		hAuthTicket = SteamUser.GetAuthSessionTicket(_ticket, _ticket.Length, out length);
		Array.Resize(ref _ticket, (int)length);

		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < length; i++)
		{
			// Two lowercase hex digits per byte, so bytes 0x0A and 0xFF become "0aff" and the
			// string is twice the ticket length.
			stringBuilder.AppendFormat("{0:x2}", _ticket[i]);
		}
		_sTicket = stringBuilder.ToString();
	}

	/// <summary>
	/// The response moves the state to HAS_TICKET whenever a ticket buffer exists; it passes
	/// briefly through NO_TICKET first.
	/// </summary>
	private void OnGetAuthSessionTicketResponse(GetAuthSessionTicketResponse_t pCallback)
	{

		authSessionTicketState = AuthSessionTicketRequestState.NO_TICKET;

		if (_ticket == null)
			return;

		authSessionTicketState = AuthSessionTicketRequestState.HAS_TICKET;
	}

	public static string GetTicketString()
	{
		// Returns an empty string while the state is anything but HAS_TICKET, so callers get no
		// ticket text before Steam's response.
		if (authSessionTicketState != AuthSessionTicketRequestState.HAS_TICKET)
		{
			return string.Empty;
		}
		else
		{
			return _sTicket;
		}
	}

	public static void CancelTicket()
	{
		// Only a ticket that reached HAS_TICKET is cancelled with Steam; the state returns to
		// NO_TICKET so GetTicketString returns empty afterwards.
		if (authSessionTicketState == AuthSessionTicketRequestState.HAS_TICKET)
		{
			authSessionTicketState = AuthSessionTicketRequestState.NO_TICKET;
			SteamUser.CancelAuthTicket(hAuthTicket);
		}
	}

	#endregion

	#region Events

	private string CompileCommandLineArguments()
	{
		Debug.Log("TODO: Check if command line based joins are still used on gameboot and properly compile the PUN room name if needed");

		return String.Empty;
	}

	private void ResetAchievementsAndStats()
	{
		SteamUserStats.ResetAllStats(true);
	}

	private void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
	{
	}

	private void OnUserStatsReceivedSteam(UserStatsReceived_t pCallback)
	{
		if (!steamIsActive)
			return;

		// Replies for other game ids are ignored. On success achievements are reloaded and the
		// first 15 Steam stats are copied into the milestone trackers.
		if ((ulong)this.m_GameID == pCallback.m_nGameID)
		{
			if (pCallback.m_eResult == EResult.k_EResultOK)
			{
				LoadAchievements();

				for (int i = 0; i < 15; i++)
				{
					this.GetStat(Stats.SteamStatAPINames[i], (Stats.MilestoneTrackerID)i);
				}
			}
			else
			{
				Debug.LogError("RequestStats - failed, " + pCallback.m_eResult);
			}
		}
	}

	/// <summary>
	/// If Steam cannot read the stat, data stays 0 and that value is still passed to
	/// Stats.SetMilestoneTracker.
	/// </summary>
	private void GetStat(string stat, Stats.MilestoneTrackerID id)
	{
		int data = 0;

		SteamUserStats.GetStat(stat, out data);

		Stats.SetMilestoneTracker(id, data, false);
	}

	/// <summary>
	/// Loads the achievements of the local user.
	/// </summary>
	private void LoadAchievements()
	{
		// Refreshes each registered achievement's achieved flag, name and description from Steam;
		// an achievement Steam doesn't know keeps its current values and logs a warning.
		foreach (AchievementItem achievement in AchievementManager.Instance.achievements.Values)
		{
			bool achieved = false;

            if (SteamUserStats.GetAchievement(achievement.ID.ToString(), out achieved))
			{
				achievement.Achieved = achieved;
				achievement.Name = SteamUserStats.GetAchievementDisplayAttribute(achievement.ID.ToString(), "name");
				achievement.Description = SteamUserStats.GetAchievementDisplayAttribute(achievement.ID.ToString(), "desc");
			}
			else
			{
				Debug.LogWarning("SteamUserStats.GetAchievement failed for Achievement " + achievement.ID + "\nIs it registered in the Steam Partner site?");
			}
		}
	}

	private void OnUserStatsStoredSteam(UserStatsStored_t pCallback)
	{
		if ((ulong)this.m_GameID == pCallback.m_nGameID)
		{
			if (pCallback.m_eResult == EResult.k_EResultOK)
			{
			}
			else if (pCallback.m_eResult == EResult.k_EResultInvalidParam)
			{
				Debug.Log("StoreStats - some failed to validate");
				// One or more stats we set broke a constraint. They've been reverted,
				// and we should re-iterate the values now to keep in sync.
				UserStatsReceived_t callback = new UserStatsReceived_t();
				// The synthetic reply carries this game's id and an OK result so it passes both
				// checks in OnUserStatsReceivedSteam.
				callback.m_eResult = EResult.k_EResultOK;
				callback.m_nGameID = (ulong)this.m_GameID;
				this.OnUserStatsReceivedSteam(callback);
			}
			else
			{
				Debug.Log("StoreStats - failed, " + pCallback.m_eResult);
			}
		}
	}

	private void OnAchievementStoredSteam(UserAchievementStored_t pCallback)
	{
		// we may get callbacks for other games' stats arriving, ignore them
		if ((ulong)this.m_GameID == pCallback.m_nGameID)
		{
			// A maximum progress of 0 marks an unlock rather than a progress update.
			if (pCallback.m_nMaxProgress == 0)
			{
				Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
			}
			else
			{
				Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
			}
		}
	}

	/// <summary>
	/// Happens when an user joins the game through the steamOverlay and you are ingame.
	/// </summary>
	/// <param name="pCallback"></param>
	private void OnGameRichPresenceJoinRequested(GameRichPresenceJoinRequested_t pCallback)
	{
		Debug.Log("Accepted an invite to play while the game is allready running. \n - ID: " + SteamFriends.GetFriendPersonaName(pCallback.m_steamIDFriend) + " \n - DataString: " + pCallback.m_rgchConnect);

		UInt64 networkLobbyID = 0;

		// Splits the connect string on spaces and looks for the first argument containing
		// "LobbyNetworkID", whose text after the first colon is parsed: "LobbyNetworkID:123"
		// yields 123.
		string[] args = pCallback.m_rgchConnect.Split(new char[] { ' ' });

		for (int i = 0; i < args.Length; i++)
		{
			Debug.Log("ARG: " + args[i]);
			if (args[i].Contains("LobbyNetworkID"))
			{
				string[] lobbyIdSplit = args[i].Split(new char[] { ':' });

				if (!UInt64.TryParse(lobbyIdSplit[1], out networkLobbyID))
				{
					Debug.LogError("Attempted to parse command line UNET lobby id but failed. Data: " + lobbyIdSplit[1]);
					// On a parse failure the handler returns without raising
					// onRuntimeSteamLobbyEntered.
					return;
				}
				break;
			}
		}

		// The event is raised with a null description here, so listeners of
		// onRuntimeSteamLobbyEntered must accept null.
		this.onRuntimeSteamLobbyEntered.Invoke(null);
	}

	private void OnGameLobbyJoinRequested(GameLobbyJoinRequested_t pCallback)
	{
		// Invites to the lobby already held, or to a Nil lobby, are ignored; otherwise listeners
		// get a fresh description of the invited lobby to decide whether to join.
		if (pCallback.m_steamIDLobby.m_SteamID != this.lobbyID.m_SteamID && pCallback.m_steamIDLobby != CSteamID.Nil)
			this.onRuntimeSteamInviteAccepted.Invoke(new LobbyDescription(pCallback.m_steamIDLobby));
	}

	private void OnLobbyEnter(LobbyEnter_t pCallback)
	{
		// Success with a new lobby id adopts it, answers the pending join action and raises
		// onRuntimeSteamLobbyEntered. Re-entering the id already held, as the creator does after
		// OnLobbyCreated stored it, answers only the join action.
		if (pCallback.m_EChatRoomEnterResponse == (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
		{
			if (this.lobbyID == CSteamID.Nil || this.lobbyID.m_SteamID != pCallback.m_ulSteamIDLobby)
			{

				this.lobbyID = new CSteamID(pCallback.m_ulSteamIDLobby);

				LobbyDescription desc = new LobbyDescription(new CSteamID(pCallback.m_ulSteamIDLobby));

				if (this.OnLobbyJoinedCallback != null)
					this.OnLobbyJoinedCallback(desc);

				this.onRuntimeSteamLobbyEntered.Invoke(desc);
			}
			else
			{
				if (this.OnLobbyJoinedCallback != null)
					this.OnLobbyJoinedCallback(new LobbyDescription(this.lobbyID));
			}
		}
		else
		{
			//Reset lobby id.
			this.lobbyID = CSteamID.Nil;

			if (this.OnLobbyJoinedCallback != null)
				this.OnLobbyJoinedCallback(null);
		}
		// Cleared on every path, so each join request gets at most one answer.
		this.OnLobbyJoinedCallback = null;
	}

	#endregion Events
}
