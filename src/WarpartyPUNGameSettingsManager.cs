/*
 * Holds the match-wide settings and clock for a networked Warparty game and drives the steps from
 * scene load to the start of play. The Instance getter finds or network-instantiates one copy, and
 * Awake reads the starting resource type and villager count from its instantiation data, then
 * starts LoadingRoutine. That routine waits for the level to be ready, reports the local player's
 * loaded flag through an RPC and, on the server, runs DelayedCloseLoadingWindow, which spawns map
 * entities, AI and bases (through GenerateBase), hands out starting resources and closes every
 * human's loading window. The restart and next-mission coroutines clear entities and players,
 * reload a scene and reset the shared loading state so that the sequence can run again. The server
 * counts game seconds from GamestartTimeStamp and streams them to other clients.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Pun;
using Photon.Realtime;

/// <summary>
/// Warparty's networked primitive that contains all global game data
/// </summary>
public class WarpartyPUNGameSettingsManager : WarpartyNetworkBehaviour
{
    /// <summary>
    /// Seconds passed to WarpartyPUNManager.FlushPhoton after each base or team is placed in
    /// GenerateBase, so base creation is spread over time instead of done in one frame.
    /// </summary>
    public const float BASE_GENERATION_INTERVAL = 0.5f;

    /// <summary>
    /// Gates the server's game clock in Update: time only advances once LoadingRoutine has set
    /// this, and the restart and next-mission coroutines clear it again.
    /// </summary>
    public bool FinishedLoading;

    [Header("Debug")]
    public bool Verbose = false;

    //Storing the created instance localy
    private static WarpartyPUNGameSettingsManager _Instance;

    /// <summary>
    /// Time.time at which the match clock counts as zero; the elapsed game time is Time.time minus
    /// this value.
    /// </summary>
    private float GamestartTimeStamp;
    /// <summary>
    /// Whole seconds of game time, computed on the server in Update and received by other clients
    /// through OnPhotonSerializeView.
    /// </summary>
    private int currentGameTimeInSec;

    /// <summary>
    /// Set while a restart or a switch to the next mission is in progress, and cleared at the end
    /// of DelayedCloseLoadingWindow.
    /// </summary>
    public bool IsRestarting;

    /// <summary>
    /// Upper limit, in seconds, on how long the server waits for a second player to appear before
    /// deciding the game was entered alone.
    /// </summary>
    private float _timeToWaitForPlayersToJoin = 15f;

    /// <summary>
    /// Filled in Awake from the second instantiation data entry and given to each settlement marker
    /// in GenerateBase; campaign bases use a fixed 5 instead.
    /// </summary>
    [HideInInspector]
    public int StartingVillagerAmount = 2;

    /// <summary>
    /// Filled in Awake from the first instantiation data entry and applied to every player through
    /// SetStartingResources once bases exist.
    /// </summary>
    [HideInInspector]
    public LobbySettingsHook.ResourceIncreaseType StartingResourceType = LobbySettingsHook.ResourceIncreaseType.RIT_Medium;

    /// <summary>
    /// Groups the settlement markers that are still free after the first placement pass in
    /// GenerateBase by the team id the marker carries.
    /// </summary>
    private class SpawnMarkerTeams
    {
        public int TeamId;
        public List<SettlementSpawnMarker> SpawnMarkers = new List<SettlementSpawnMarker>();
    }

    /// <summary>
    /// Returns the last value computed on the server or received from it, so clients read the
    /// synced value and not their own clock.
    /// </summary>
    public int GetCurrentGameTime()
    {
        return currentGameTimeInSec;
    }

    /// <summary>
    /// Moves the start stamp back so the elapsed time grows by the rounded amount: a stamp of 10 at
    /// Time.time 70 gives 60 seconds, and AddGameTime(30.4f) moves the stamp to -20, giving 90.
    /// Only the server's Update turns this into a new synced value.
    /// </summary>
    public void AddGameTime(float seconds)
    {
        GamestartTimeStamp -= Mathf.RoundToInt(seconds);
    }

    /// <summary>
    /// Restarts the match clock from the current frame; called in Awake, again once the level
    /// counts as loaded, and when a restart or mission switch begins.
    /// </summary>
    private void SetGamestartTimestamp()
    {
        GamestartTimeStamp = Time.time;
        currentGameTimeInSec = 0;
    }

    /// <summary>
    /// The writer sends one int after the base data and the reader takes one int in the same place,
    /// so both sides must keep the same order of values.
    /// </summary>
    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);

        if (stream.IsWriting)
        {
            stream.SendNext(currentGameTimeInSec);
        }

        if (stream.IsReading)
        {
            currentGameTimeInSec = (int)stream.ReceiveNext();
        }
    }

    //Ghetto in-game singleton
    public static WarpartyPUNGameSettingsManager Instance
    {
        // Looks up an existing manager in the scene first; a new one is only created when none
        // exists, the room is not headless, this is the server and a Photon room is joined,
        // otherwise null is returned.
        get
        {
            //Trying to find the instance object if we don't have one
            if (_Instance == null)
            {
                // Caches a manager already in the scene, for example one kept across scene loads
                // by DontDestroyOnLoad in Awake.
                _Instance = FindObjectOfType<WarpartyPUNGameSettingsManager>();
            }

            //Trying to crate a new instance game object is again we don't have one
            if (_Instance == null)
            {
                //If we are not a headless server and are new. Create a new instance
                //(This shouldn't happen often, but can happen for specific cases like when you have existed the main menu)
                if (WarpartyPUNRoomManager.CurrentRoomType != WarpartyPUNRoomManager.PUNRoomType.RT_Headless && isServer)
                {
                    // The instantiation data order (resource type first, villager amount second)
                    // must match the indices Awake reads.
                    if (PhotonNetwork.InRoom)
                        _Instance = WarpartyPUNUtility.PUNInstantiate<WarpartyPUNGameSettingsManager>(WarpartyPUNManager.s_gameSettingsManagerPrefab, 0,
                            new object[]
                            {
                                LobbySettingsHook.CurrentResourceIncreaseType,
                                LobbySettingsHook.StartVillagerAmount,
                            });
                }
            }

            // Can still be null here, for example on a headless room or a client, so callers that
            // need a manager can use Init instead.
            return _Instance;
        }

        // Lets Init store the object it created, and lets other code replace or clear the cached
        // reference.
        set { _Instance = value; }
    }

    /// <summary>
    /// Returns and INSTANCE and makes sure it is instantiated
    /// </summary>
    public static WarpartyPUNGameSettingsManager Init()
    {
        // Reads Instance first, which may already create a manager; only when that still yields
        // null is one instantiated here, without the server and room-type checks the getter
        // applies.
        if (Instance == null)
        {
            Instance = WarpartyPUNUtility.PUNInstantiate<WarpartyPUNGameSettingsManager>(WarpartyPUNManager.s_gameSettingsManagerPrefab, 0,
                new object[]
                {
                    LobbySettingsHook.CurrentResourceIncreaseType,
                    LobbySettingsHook.StartVillagerAmount,
                });
        }

        return Instance;
    }

    /// <summary>
    /// Reads the lobby settings that were packed into the network instantiation data, so every
    /// client that receives this object gets the same starting values.
    /// </summary>
    protected override void Awake()
    {
        // Index 0 holds the resource increase type and index 1 the start villager amount, in the
        // order used by Instance and Init.
        StartingResourceType = (LobbySettingsHook.ResourceIncreaseType)photonView.InstantiationData[0];
        StartingVillagerAmount = (byte)photonView.InstantiationData[1];

        // Starts waiting for the level as soon as the object exists, which clears the loaded flag
        // and begins LoadingRoutine.
        StartLoadingRoutine();

        GridSystem.CleanUpGridSystem();

        //Making sure this Manager is never destroyed
        DontDestroyOnLoad(this.gameObject);

        // The clock is reset again once the level counts as loaded, so time spent loading is not
        // counted.
        SetGamestartTimestamp();
    }

    /// <summary>
    /// Only the server advances the clock; clients keep the value they receive through
    /// serialization.
    /// </summary>
    void Update()
    {
        if (isServer)
        {
            if (FinishedLoading)
            {
                // Rounds to whole seconds, so a stamp of 12.0 at Time.time 47.6 gives 36.
                currentGameTimeInSec = Mathf.RoundToInt(Time.time - GamestartTimeStamp);
            }
        }
    }

    /// <summary>
    /// Makes sure that the game waits until everything has been loaded in
    /// </summary>
    public void StartLoadingRoutine()
    {
        //Making sure we restart the flags
        WarpartyPUNConnectionFlags.SetConnectionFlags(WarpartyPUNConnectionFlags.ConnectionFlag.FINISHED_LOADING, false);

        //Marking the timestamp of when the flag was last set, to make sure late joiners know they need to run this correctly
        WarpartyPUNConnectionFlags.SetConnectionFlagTimestamp(WarpartyPUNConnectionFlags.ConnectionFlag.FINISHED_LOADING);

        // The flag is cleared and stamped before the coroutine starts, so the coroutine's later
        // report of the level being loaded comes after the reset.
        StartCoroutine(LoadingRoutine());
    }

    /// <summary>
    /// Waits in stages for LevelGameState to exist, its scene to be loaded and its MapManager to be
    /// set, checking once per frame, and then gives two more frames before marking the level as
    /// loaded.
    /// </summary>
    private IEnumerator LoadingRoutine()
    {
        DebugLog("--- Player : Starting post level loaded init ---");

        while (LevelGameState.Instance == null)
        {
            yield return null;
        }
        
        DebugLog("[post level loaded init] LevelGameState.Instance has been created");

        //Wait for WarpartyGameState to finish loading the scene
        while (!LevelGameState.Instance.SceneIsLoaded)
        {
            yield return null;
        }

        
        DebugLog("[post level loaded init] LevelGameState.Instance.SceneIsLoaded has been marked as true");

        //Wait until the LevelGameState is loaded
        while (!LevelGameState.Instance.MapManager)
        {
            yield return null;
        }

        DebugLog("[post level loaded init] LevelGameState.Instance.MapManager has been created");

        // Two extra frames pass after MapManager appears before the level is treated as loaded.
        yield return null;
        yield return null;

        
        DebugLog("[post level loaded init] Level was marked as loaded");

        // s_levelHasLoaded is only cleared by the restart and next-mission coroutines, so a second
        // run for the same level stops here without reporting or starting the server routine
        // again.
        if (!s_levelHasLoaded)
        {
            // Resets the clock so game time counts from the moment the level is ready, not from
            // Awake.
            SetGamestartTimestamp();

            s_levelHasLoaded = true;
            if (Verbose)
            {
                DebugLog("----------------------------------------------------- \n Level is considered fully loaded \n-----------------------------------------------------");
            }

            // The headless server controls no player of its own.
            if (WarpartyNetworkBehaviour.isClient && WarpartyPlayer.Local != null)
            {
                //Making sure we setup the player we control correctly
                WarpartyPlayer.Local.PrespawnInit();
            }

            // Setting this lets the server's Update start advancing the game clock.
            FinishedLoading = true;
            // Sends this client's Photon player to PUNCmdConfirmLevelFinishedLoading so its loaded
            // flag is set; the server waits for every connection to have this flag in
            // DelayedCloseLoadingWindow.
            Command("PUNCmdConfirmLevelFinishedLoading", PhotonNetwork.LocalPlayer);

            // Only the server spawns entities, AI and bases and closes the loading windows.
            if (WarpartyNetworkBehaviour.isServer)
            {
                StartCoroutine(DelayedCloseLoadingWindow());
            }
        }
    }

    /// <summary>
    /// Marks the given connection as having loaded the level, which is the condition
    /// CheckConnectionFlags waits on in DelayedCloseLoadingWindow.
    /// </summary>
    [PunRPC]
    private void PUNCmdConfirmLevelFinishedLoading(Photon.Realtime.Player connection)
    {
        WarpartyPUNConnectionFlags.SetFlagForConnection(connection, WarpartyPUNConnectionFlags.ConnectionFlag.FINISHED_LOADING, true);
    }

    /// <summary>
    /// Instantiates one campaign AI player from the level's spawn list, copies its name,
    /// visibility, talents, controller id and chieftain rule, and builds its base on the first
    /// listed marker whose TeamId equals the AI's team. The marker used is removed from the shared
    /// list, so the caller gives only the markers left over to the local player.
    /// </summary>
    private void SpawnAI(LevelType.AiToSpawnOnStart aiToSpawn, ref List<SettlementSpawnMarker> spawnMarkers)
    {
        WarpartyPlayer prefab = WarpartyPUNManager.s_AIplayerPrefab;
        byte groupId = 0;
        Photon.Realtime.Player connection = PhotonNetwork.LocalPlayer;
        string aiName = aiToSpawn.AiName;
        byte playerState = 0;
        ulong playerId = aiToSpawn.PlayerId;
        byte teamId = aiToSpawn.TeamId;
        // The connection passed is the local Photon player, since the server spawns the AI; the
        // other arguments come straight from the level's AI entry.
        WarpartyPlayer ai = WarpartyPUNUtility.PUNInstantiate<WarpartyPlayer>(prefab, groupId, WarpartyLobbyPlayer.CreateInitDataPackage(connection, aiName, playerState, playerId, aiToSpawn.ColorId, teamId, default(byte), aiToSpawn.Faction, -1, false, false));
        ai.name = aiToSpawn.AiName;
        ai.playerName = aiToSpawn.AiName;
        ai.IsVisibleForLocalPlayer = aiToSpawn.IsVisibleForLocalPlayer;
        ai.PlayerTalentManager.Talents = aiToSpawn.TalentCollectionOverride;
        ai.playerControllerId = aiToSpawn.PlayerId;
        ai.IsAllowedToProduceChieftain = aiToSpawn.allowChieftainProduction;
        // If no marker carries the AI's team id, the AI gets no base and no spawnpoint but is
        // still set up and can still be started.
        SettlementSpawnMarker spawnMarker = spawnMarkers.FirstOrDefault(x => x.TeamId == ai.iTeamID);

        // Campaign AI bases always start with 5 villagers, ignoring the lobby's
        // StartingVillagerAmount.
        if (spawnMarker)
        {
            spawnMarker.StartVillagerAmount = 5;
            spawnMarker.CreateBase(ai);
            ai.oSpawnpoint = spawnMarker;
            spawnMarkers.Remove(spawnMarker);
        }

        AIPlayer aiPlayer = ai.GetComponent<AIPlayer>();

        // Campaign AI take the campaign difficulty from the lobby settings; other modes leave the
        // AI's own difficulty.
        if (GameState.campaignMode && aiPlayer)
        {
            aiPlayer.SetDifficultyLevel(LobbySettingsHook.CampaignDifficulty);
        }

        if (aiPlayer && aiToSpawn.StartAI)
        {
                aiPlayer.StartAi();
        }
    }

    /// <summary>
    /// Server-only sequence that prepares the map, places bases and releases players into the game.
    /// The order of steps matters: resources spawn before campaign bases, non-resource entities
    /// after them, bases only once enough players are present, and starting resources only once
    /// bases exist.
    /// </summary>
    private IEnumerator DelayedCloseLoadingWindow()
    {
        DebugLog("Starting to wait until we can close the loading window");

        //Waiting so the player can be guaranteed atleast one sync from the server

        yield return new WaitForSecondsRealtime(1.5f);

        // Polls about once per physics step in real time until the map manager reports that it is
        // initialized.
        while (!LevelGameState.Instance.MapManager.Initialized)
        {
            yield return new WaitForSecondsRealtime(Time.fixedDeltaTime);
        }

        DebugLog("Mapmanager has been init");

        // The level type is looked up by the active scene's name and supplies the campaign's AI
        // spawn list.
        LevelType levelType = Data.LevelSettings.GetLevelType(SceneManager.GetActiveScene().name);
        List<SettlementSpawnMarker> spawnmarkers = FindObjectsOfType<SettlementSpawnMarker>().ToList();

        //prepare AI enemy base locations
        if (GameState.campaignMode && AIGeneralBuildLocations.Instance)
        {
            // Initialize is called a second time if the first call returns false; its result is
            // not checked after that.
            if (!AIGeneralBuildLocations.Instance.Initialize())
            {
                AIGeneralBuildLocations.Instance.Initialize();
            }
        }

        MapEntityCollector mapEntityCollector = FindObjectOfType<MapEntityCollector>();

        // When loading from a save the map entities are not respawned, so both spawn steps are
        // skipped.
        if (!GameState.loadFromSave)
        {
            mapEntityCollector.FindAllMapEntities();
            yield return mapEntityCollector.SpawnAllResources();
        }

        yield return new WaitForSecondsRealtime(Time.fixedDeltaTime);

        // In the campaign each AI takes its team's marker first, and every marker still left then
        // builds a base for the local player. Each call overwrites oSpawnpoint, so the local
        // player ends with the last marker in the list.
        if (GameState.campaignMode)
        {
            foreach (LevelType.AiToSpawnOnStart aiToSpawn in levelType.AiToSpawn)
            {
                SpawnAI(aiToSpawn, ref spawnmarkers);
            }

            foreach (SettlementSpawnMarker markers in spawnmarkers)
            {
                markers.StartVillagerAmount = 5;
                markers.CreateBase(WarpartyPlayer.Local);
                WarpartyPlayer.Local.oSpawnpoint = markers;
            }
        }

        if (!GameState.loadFromSave)
        {
            yield return mapEntityCollector.SpawnAllNonResources();
        }

        float startTime = Time.time;

        // Outside the campaign, waits up to _timeToWaitForPlayersToJoin seconds while at most one
        // game player exists and a lobby window is open; a second player or a closed lobby window
        // ends the wait early.
        while (startTime + _timeToWaitForPlayersToJoin > Time.time && !GameState.campaignMode)
        {
            if (WarpartyPlayer.AllGamePlayers.Count <= 1 && LobbyWindow.instance != null)
            {
                yield return new WaitForSecondsRealtime(Time.fixedDeltaTime);
            }
            else
            {
                break;
            }
        }

        DebugLog("All players have joined");

        // A non-campaign, non-survival game that still has one player or fewer after the wait is
        // left, the player is told they entered alone, and the rest of the setup is skipped.
        if (WarpartyPlayer.AllGamePlayers.Count <= 1 && !GameState.campaignMode && !GameState.SurvivalMode)
        {
            WarpartyPlayer.Local.LeaveGame();

            WindowManager.Instance.OpenSecondaryWindow(
            new MessageWindow(
                Language.Get("GAME_ENTERED_ALONE"),
                Language.Get("CONTINUE")));
            yield break;
        }

        // Restarts the AI build locations for a fresh level and retries Initialize once per frame
        // while any AI player exists; with no AI the loop is skipped.
        if (!GameState.loadFromSave && !GameState.playingLevelFromEditor && AIGeneralBuildLocations.Instance)
        {
            AIGeneralBuildLocations.Instance.Restart();

            while (WarpartyPlayer.AllAi.Count > 0 && !AIGeneralBuildLocations.Instance.Initialize())
            {
                yield return null;
            }
        }

        // Skirmish games place bases here, then the server marks itself loaded and waits until
        // every connection has reported FINISHED_LOADING.
        if (!GameState.campaignMode && !GameState.loadFromSave)
        {
            yield return GenerateBase();

            WarpartyPUNConnectionFlags.SetFlagForConnection(PhotonNetwork.LocalPlayer, WarpartyPUNConnectionFlags.ConnectionFlag.FINISHED_LOADING, true);

            while (!WarpartyPUNConnectionFlags.CheckConnectionFlags(WarpartyPUNConnectionFlags.ConnectionFlag.FINISHED_LOADING))
            {
                yield return null;
            }

            DebugLog("Completed Generating bases");
        }

        for (var i = 0; i < WarpartyPlayer.AllGamePlayers.Count; ++i)
        {
            WarpartyPlayer warpartyPlayer = WarpartyPlayer.AllGamePlayers[i];

            // Starting resources apply only to non-campaign games that are not loaded from a save;
            // players without a spawnpoint are only logged.
            if (!GameState.campaignMode && !GameState.loadFromSave)
            {
                warpartyPlayer.SetStartingResources(StartingResourceType);
                DebugLog("SetStartingResources");

                if (warpartyPlayer && !warpartyPlayer.oSpawnpoint)
                {
                    DebugLog(warpartyPlayer.FullNetworkedName + " does not have a spawnpoint assigned");
                }
            }
        }

        // Each human player gets its own call, passing itself as the target.
        foreach (HumanPlayer humanPlayer in WarpartyPlayer.AllHuman)
        {
            humanPlayer.TargetCloseLoadingWindow(humanPlayer);
        }

        DebugLog("Completed DelayedCloseLoadingWindow");

        // Full vision is done by a hidden aperture with range 1000 that follows this manager's
        // transform, which persists through DontDestroyOnLoad.
        if (LobbySettingsHook.FogOfWar == LobbySettingsHook.FogOfWarType.FOWT_Full_Vision)
        {
            GameObject fullFogOfWarMask = new GameObject("FullApertureMask");
            AperturePlane aperturePlane = fullFogOfWarMask.AddComponent<AperturePlane>();
            aperturePlane.gameObject.layer = PlayerRenderingManagerComponent.iDynamicFogLayer;
            aperturePlane.SetRange(1000, false);
            aperturePlane.SetFollowTarget(transform);
        }

        // Cleared last, so IsRestarting stays true through the whole setup after a restart; the
        // early return for a lone player leaves it unchanged.
        IsRestarting = false;
    }

    /// <summary>
    /// Places a base for each game player in up to two passes. Markers are sorted by name so a
    /// player's spawnLocationIndex means the same marker in every call. First, free marker indices
    /// are handed out and each player holding a valid index gets a base on that marker. Then the
    /// players still without an index are grouped by team and filled, largest team first, from the
    /// markers left over, which are grouped by their own team id.
    /// </summary>
    public IEnumerator GenerateBase()
    {
        DebugLog("Attempting to generate base");
        List<SettlementSpawnMarker> spawnmarkers = FindObjectsOfType<SettlementSpawnMarker>().ToList();
        // Sorting by name gives each index a fixed marker, since FindObjectsOfType returns objects
        // in no set order.
        spawnmarkers.Sort((x, y) => x.name.CompareTo(y.name));

        // A marker is free when no player in WarpartyPlayer.All, which is not limited to game
        // players, holds its index.
        List<int> availableSpawns = new List<int>();
        for (int i = 0; i < spawnmarkers.Count; i++)
        {
            bool taken = false;
            foreach (var player in WarpartyPlayer.All)
            {
                if (player.spawnLocationIndex == i)
                {
                    taken = true;
                    break;
                }
            }
            if (!taken) availableSpawns.Add(i);
        }
        if (availableSpawns.Count > 0)
        {
            // On a headless server every game player is reassigned, even one that already had an
            // index: the first gets a random free marker and each later one gets the free marker
            // farthest from the first player's marker.
            if (WarpartyPUNRoomManager.CurrentRoomType == WarpartyPUNRoomManager.PUNRoomType.RT_Headless)
            {
                var position = Vector3.zero;
                foreach (var player in WarpartyPlayer.AllGamePlayers)
                {
                    // The first player's marker position becomes the reference point; a marker
                    // lying exactly at the origin leaves it at zero, so the next player is also
                    // placed at random.
                    if (position == Vector3.zero)
                    {
                        int idx = Random.Range(0, availableSpawns.Count);
                        player.spawnLocationIndex = availableSpawns[idx];
                        // The reference point is the marker just assigned to this player.
                        position = spawnmarkers[player.spawnLocationIndex].transform.position;
                        availableSpawns.RemoveAt(idx);
                        if (availableSpawns.Count == 0)
                        {
                            break;
                        }
                    }
                    else
                    {
                        float biggestDistance = 0;
                        // Only free markers are candidates, and the pick is taken out of them, so
                        // no two players share a marker.
                        foreach (int i in availableSpawns)
                        {
                            // Squared distance is enough to compare; for example, distances 3 and
                            // 4 compare as 9 and 16.
                            float sqr = (position - spawnmarkers[i].transform.position).sqrMagnitude;
                            if (sqr > biggestDistance)
                            {
                                player.spawnLocationIndex = i;
                                biggestDistance = sqr;
                            }
                        }
                        availableSpawns.Remove(player.spawnLocationIndex);
                    }
                }
            }
            else
            {
                // Otherwise only players without an index (negative) draw a random free marker,
                // and players who already chose one keep it.
                foreach (var player in WarpartyPlayer.AllGamePlayers)
                {
                    if (player.spawnLocationIndex < 0)
                    {
                        int idx = Random.Range(0, availableSpawns.Count);
                        player.spawnLocationIndex = availableSpawns[idx];
                        availableSpawns.RemoveAt(idx);
                    }
                    if (availableSpawns.Count == 0)
                    {
                        break;
                    }
                }
            }
        }

        // First pass: builds a base for each player whose index points at a marker, at most one
        // base per marker, with a pause after each base so Photon can send the changes.
        List<int> occupiedSpawnIndices = new List<int>();
        foreach (WarpartyPlayer player in WarpartyPlayer.AllGamePlayers)
        {
            if (player == null || player.spawnLocationIndex < 0) continue;

            // An index beyond the marker list is reset to -1, which puts the player in the
            // team-based pass below instead.
            if (player.spawnLocationIndex >= spawnmarkers.Count)
            {
                player.spawnLocationIndex = -1;
                continue;
            }
            // A second player holding an index already used in this pass is passed over here, and
            // since its index is not negative it is not picked up by the team pass either.
            if (occupiedSpawnIndices.Contains(player.spawnLocationIndex)) continue;

            SettlementSpawnMarker marker = spawnmarkers[player.spawnLocationIndex];
            marker.StartVillagerAmount = StartingVillagerAmount;
            marker.CreateBase(player);
            player.oSpawnpoint = marker;
            HumanPlayer human = player.GetComponent<HumanPlayer>();
            if (human)
            {
                // Sends the marker position so the human player's camera can be focused on the new
                // base.
                human.RpcFocusCameraOnSpawnMarker((human.oSpawnpoint).transform.position);
            }

            AIPlayer aiPlayer = player.GetComponent<AIPlayer>();
            if (aiPlayer != null)
            {
                aiPlayer.StartAi();
            }
            occupiedSpawnIndices.Add(player.spawnLocationIndex);
            yield return WarpartyPUNManager.FlushPhoton(BASE_GENERATION_INTERVAL);
        }

        spawnmarkers.RemoveAll(x => occupiedSpawnIndices.Contains(spawnmarkers.IndexOf(x)));

        // Groups the remaining markers by TeamId in order of first appearance; for example,
        // markers with team ids 1, 2, 1 give two groups, team 1 with two markers and team 2 with
        // one.
        List<SpawnMarkerTeams> spawnMarkerTeams = new List<SpawnMarkerTeams>();
        foreach (var markers in spawnmarkers)
        {
            bool hasFound = false;
            for (int i = 0; i < spawnMarkerTeams.Count; i++)
            {
                if (spawnMarkerTeams[i].TeamId == markers.TeamId)
                {
                    hasFound = true;
                    spawnMarkerTeams[i].SpawnMarkers.Add(markers);
                    break;
                }
            }
            if (!hasFound)
            {
                SpawnMarkerTeams listAdd;
                spawnMarkerTeams.Add(listAdd = new SpawnMarkerTeams { TeamId = markers.TeamId });
                listAdd.SpawnMarkers.Add(markers);
            }
        }

        // sort to find the teams that need the most base locations first
        Dictionary<int, HashSet<WarpartyPlayer>> teamPlayers = new Dictionary<int, HashSet<WarpartyPlayer>>();
        // Only players still without an index need a marker from the team pass; a HashSet keeps
        // each player once per team.
        foreach (var player in WarpartyPlayer.AllGamePlayers)
        {
            if (player.spawnLocationIndex >= 0) continue;
            if (!teamPlayers.ContainsKey(player.iTeamID))
            {
                teamPlayers[player.iTeamID] = new HashSet<WarpartyPlayer>();
            }
            teamPlayers[player.iTeamID].Add(player);
        }

        DebugLog($"Compiled list of {teamPlayers.Count} Teams and {spawnmarkers.Count} spawnmarkers");

        // This is a temporary fix to the issue of base locations being too close for 2 player games.
        // once behaviours for selecting base locations are deduced to be more general, we can remove these flags
        bool isOnlyTwoPlayers = WarpartyPlayer.AllGamePlayers.Count == 2;
        // Position of the last base built in the team pass; it stays zero until the first one, so
        // the first player always takes the first marker of its group.
        Vector3 spawnLocationOfPreviousPlayer = Vector3.zero;

        // Each round serves the team with the most unplaced players; a later team only replaces
        // the current choice when strictly larger, so with teams of 3 and 1 players the team of 3
        // goes first.
        while (teamPlayers.Count > 0)
        {
            int currentBiggestTeam = -1;
            int currentTeamSize = -1;
            foreach (KeyValuePair<int, HashSet<WarpartyPlayer>> teams in teamPlayers)
            {
                if (teams.Value.Count > currentTeamSize)
                {
                    currentTeamSize = teams.Value.Count;
                    currentBiggestTeam = teams.Key;
                }
            }

            // A team id is a key, not a position, so only "no team found" ends the loop.
            if (currentBiggestTeam == -1) break;

            HashSet<WarpartyPlayer> players = teamPlayers[currentBiggestTeam];

            int biggestSpawnMarker = -1;
            int currentBiggestSize = -1;
            // Scans the marker groups from the end, dropping empty ones, and picks the group with
            // the most markers; on a tie the group nearer the end of the list is kept.
            for (int i = spawnMarkerTeams.Count - 1; i >= 0; i--)
            {
                if (spawnMarkerTeams[i].SpawnMarkers.Count <= 0)
                {
                    spawnMarkerTeams.RemoveAt(i);
                }
                else if (currentBiggestSize < spawnMarkerTeams[i].SpawnMarkers.Count)
                {
                    biggestSpawnMarker = i;
                    currentBiggestSize = spawnMarkerTeams[i].SpawnMarkers.Count;
                }

            }
            // Until a group runs out, every player of this team takes a marker from the chosen
            // group; after that, each player takes from the highest-indexed group that still
            // exists, whatever its team id.
            bool hasBeenFilledUp = false;
            while (players.Count > 0)
            {
                WarpartyPlayer player = players.First();

                for (int j = spawnMarkerTeams.Count - 1; j >= 0; j--)
                {
                    // Skips every group but the chosen one until a group has been used up.
                    if (biggestSpawnMarker != j && !hasBeenFilledUp) continue;

                    if (spawnMarkerTeams[j].SpawnMarkers.Count <= 0)
                    {
                        hasBeenFilledUp = true;
                        spawnMarkerTeams.RemoveAt(j);
                        break;
                    }
                    if (spawnMarkerTeams[j].SpawnMarkers.Count > 0)
                    {
                        DebugLog("Starting to spawn bases for the markers");

                        SettlementSpawnMarker spawnMarker = null;
                        // In a two-player game the second player takes the marker farthest from
                        // the base built just before, so the two bases are not placed near each
                        // other.
                        if (isOnlyTwoPlayers && spawnLocationOfPreviousPlayer != Vector3.zero)
                        {
                            float furthestDis = 0;

                            foreach (SettlementSpawnMarker spawn in spawnMarkerTeams[j].SpawnMarkers)
                            {
                                float newMax = Vector3.Distance(spawn.gameObject.transform.position, spawnLocationOfPreviousPlayer);
                                if (newMax > furthestDis)
                                {
                                    furthestDis = newMax;
                                    spawnMarker = spawn;
                                }
                            }
                        }
                        else
                        {
                            spawnMarker = spawnMarkerTeams[j].SpawnMarkers[0];
                        }

                        // Non-campaign bases use the lobby's villager count read in Awake.
                        spawnMarker.StartVillagerAmount = StartingVillagerAmount;

                        spawnLocationOfPreviousPlayer = spawnMarker.transform.position;
                        spawnMarker.CreateBase(player);
                        player.oSpawnpoint = spawnMarker;
                        HumanPlayer human = player.GetComponent<HumanPlayer>();
                        if (human)
                        {
                            human.RpcFocusCameraOnSpawnMarker((human.oSpawnpoint).transform.position);
                        }

                        AIPlayer aiPlayer = player.GetComponent<AIPlayer>();
                        if (aiPlayer != null)
                        {
                            aiPlayer.StartAi();
                        }
                        // The marker that was used is removed, so it cannot be picked again.
                        spawnMarkerTeams[j].SpawnMarkers.Remove(spawnMarker);

                        // Removing an emptied group shifts the indices of later groups, so the
                        // loop breaks and the next player scans again from the end.
                        if (spawnMarkerTeams[j].SpawnMarkers.Count <= 0)
                        {
                            hasBeenFilledUp = true;
                            spawnMarkerTeams.RemoveAt(j);
                            break;
                        }
                        break;
                    }
                }

                // The player is taken out of the set even when no group was left to give a marker,
                // and then gets no base here.
                players.Remove(player);
            }
            DebugLog("Completed generating base for team: " + currentBiggestTeam);
            teamPlayers.Remove(currentBiggestTeam);

            // Pauses after each team so Photon can send the new bases before the next team is
            // placed.
            yield return WarpartyPUNManager.FlushPhoton(BASE_GENERATION_INTERVAL);
        }
    }



    /// <summary>
    /// Starts the coroutine that clears the current match and reloads the same scene.
    /// </summary>
    public void RestartGame()
    {
        StartCoroutine(RestartLevelOverTime());
    }

    /// <summary>
    /// Starts the coroutine that clears the current match and loads the named campaign level.
    /// </summary>
    public void ReadyNextMission(string sceneName)
    {
        StartCoroutine(CleanUpForNextMission(sceneName));
    }

    /// <summary>
    /// Tears down the current match like RestartLevelOverTime, but removes every AI player, and
    /// loads the next campaign level through GameState.master instead of reloading the current
    /// scene. It cleans the grid once Photon's level loading progress reaches 1, and does not start
    /// the loading routine itself.
    /// </summary>
    private IEnumerator CleanUpForNextMission(string sceneName)
    {
        yield return new WaitForEndOfFrame();

        DebugLog("Player CleanUpForNextMission()");
        // Clearing s_levelHasLoaded lets LoadingRoutine run its full setup again for the next
        // level.
        s_levelHasLoaded = false;
        IsRestarting = true;
        FinishedLoading = false;
        SetGamestartTimestamp();

        EntityUIComponent.EntityTypeToShow = EntityUIType.ET_None;

        yield return new WaitForEndOfFrame();

        //Clean up all entities
        for (int i = LevelCollectionManager.Instance.aAllEntities.Count - 1; i >= 0; i--)
        {
            LevelCollectionManager.Instance.aAllEntities[i].CleanupEntity(null, true);
        }

        //Make sure the scorepanel is cleared
        ScorePanel.GetScorePanel().ClearPlayerList();

        foreach (WarpartyPlayer player in WarpartyPlayer.AllGamePlayers)
        {
            if (player == null) continue;

            // AI players are destroyed across the network; human players are reset with
            // RestartPlayer and kept.
            if (player.GetComponent<AIPlayer>() != null)
            {
                player.RemoteDestroy();
                continue;
            }

            player.RestartPlayer();
        }

        DummyUIComponent.GatherNodeClusters.Clear();
        GameState.master.LoadCampaignLevel(sceneName);

        // Waits one frame at a time until Photon reports the level load as complete.
        while (PhotonNetwork.LevelLoadingProgress < 1.0f)
        {
            yield return null;
        }

        GridSystem.CleanUpGridSystem();
    }

    /// <summary>
    /// Clears the current match over several frames and reloads the same scene, then runs
    /// StartLoadingRoutine so the whole setup from LoadingRoutine happens again. The waits for the
    /// end of frame split the reset of flags, the cleanup of entities and players, and the scene
    /// load into separate frames.
    /// </summary>
    private IEnumerator RestartLevelOverTime()
    {
        DebugLog("Player RestartLevel()");

        yield return new WaitForEndOfFrame();

        DebugLog("Starting setting internal values to prepare for loading level");
        // These are reset before the reload so the server clock stops, and LoadingRoutine treats
        // the reloaded level as not yet loaded.
        s_levelHasLoaded = false;
        IsRestarting = true;
        FinishedLoading = false;
        SetGamestartTimestamp();

        EntityUIComponent.EntityTypeToShow = EntityUIType.ET_None;

        yield return new WaitForEndOfFrame();

        DebugLog("Preparing to clean up entities");
        //Clean up all entities
        for (int i = LevelCollectionManager.Instance.aAllEntities.Count - 1; i >= 0; i--)
        {
            // Entries that no longer exist are skipped before cleanup.
            if (LevelCollectionManager.Instance.aAllEntities[i])
            {
                LevelCollectionManager.Instance.aAllEntities[i].CleanupEntity(null, true);
            }
        }

        //Make sure the scorepanel is cleared
        ScorePanel.GetScorePanel().ClearPlayerList();

        DebugLog("Restarting players");
        //Restart all player objects
        foreach (WarpartyPlayer player in WarpartyPlayer.AllGamePlayers)
        {
            if (player == null) continue;

            DebugLog("Restarting " + player.name);
            // Only campaign AI are destroyed; in other modes AI players are kept and reset along
            // with the humans.
            if (GameState.campaignMode && player.GetComponent<AIPlayer>() != null)
            {
                player.RemoteDestroy();
                continue;
            }

            player.RestartPlayer();
        }

        DebugLog("Cleaning up gathernode clusters");
        DummyUIComponent.GatherNodeClusters.Clear();

        DebugLog("Resetting spawners");
        // Campaign objectives and unit spawners are reset so the reloaded level starts from its
        // initial state.
        if (GameState.campaignMode)
        {
            if (CampaignObjectiveManager.Instance)
            {
                CampaignObjectiveManager.Instance.Restart();
            }

            CampaignUnitSpawner.ResetSpawners();
            CampaignUnitSpawnerTrigger.ResetAll();
        }

        DebugLog("Clearing levelcollections");
        LevelCollectionManager.ClearAll();

        if (WindowManager.Instance != null)
        {
            WindowManager.Instance.CloseActiveWindow();
            WindowManager.Instance.CloseSecondaryWindow();
            WindowManager.Instance.CloseMessageWindow();
        }

        yield return new WaitForEndOfFrame();

        DebugLog("Starting reloading the current scene");

        // The scene to load comes from the current level's type, so the same map is reloaded.
        WarpartyPUNManager.Instance.LoadPlayScene(LevelGameState.Instance.levelType.sceneName);

        while (PhotonNetwork.LevelLoadingProgress < 1.0f)
        {
            yield return new WaitForEndOfFrame();
        }

        DebugLog("Level loading has completed, cleaning up grid and starting loading routine");

        GridSystem.CleanUpGridSystem();

        // Clears the loaded flag and starts LoadingRoutine again; with s_levelHasLoaded cleared,
        // its full setup runs once more.
        StartLoadingRoutine();
    }

    /// <summary>
    /// Sends the PUNCmdRegenerateBase command, which runs GenerateBase again wherever the command
    /// is executed.
    /// </summary>
    public void CmdRegenerateBase()
    {
        Command("PUNCmdRegenerateBase");
    }

    /// <summary>
    /// Reruns GenerateBase as a coroutine; players that already hold a valid spawn index are placed
    /// on that marker again.
    /// </summary>
    [PunRPC]
    protected void PUNCmdRegenerateBase()
    {
        DebugLog("Attempting to regenerate player bases");
        StartCoroutine(GenerateBase());
    }

    /// <summary>
    /// Logging below only happens when Verbose is set, and each message is prefixed with the
    /// manager's tag.
    /// </summary>
    private void DebugLog(string message)
    {
        if (Verbose)
        {
            Debug.Log("[Game Settings Manager] " + message);
        }
    }

    private void DebugLogWarning(string message)
    {
        if (Verbose)
        {
            Debug.LogWarning("[Game Settings Manager] " + message);
        }
    }

    private void DebugLogError(string message)
    {
        if (Verbose)
        {
            Debug.LogError("[Game Settings Manager] " + message);
        }
    }
}
