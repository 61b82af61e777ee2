/*
 * Runs map-level setup and per-frame upkeep. On start it splits the scene's unit spawner markers
 * into generic and special groups. On the server, a coroutine waits for game settings to load,
 * then activates spawners up to a cap and pairs special markers with special spawner components.
 * On clients, Update drains two visibility queues in fixed-size chunks each frame, one for
 * entities and one for UI dummies, both filled by the Request methods. It also spawns networked AI
 * players with a faction, color and default name, and hands a leaving player's military units to a
 * teammate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;

public class MapManager : MonoBehaviour
{
    [HideInInspector] public UnitSpawnerSpawnMarker[] aSpawnerSpawnMarkers;
    [HideInInspector] public UnitSpawnerSpawnMarker[] aSpecialSpawnerSpawnMarkers;

    [Header("Entity spawner settings")]
    public int iMaxAmountOfSpawners = 16;
    public List<EntitySpawnerComponent> aSpecialUnitSpawnerList = new List<EntitySpawnerComponent>();
    public float fAverageTerrainPlayheightOffset = 20;

    [Header("Map Specific chieftain settings")]
    public List<EntitySkillCollectionComponent.SkillUsageDescription> aMapSpecificSkillset = new List<EntitySkillCollectionComponent.SkillUsageDescription>();

    public List<EntityEffect> aEffectToApplyToChieftainAtStartOfLevel = new List<EntityEffect>();

    [HideInInspector] public float fDayNightCycleTimer;

    [Header("Minimap settings")]
    [NotNull] public Texture2D oFogTexture;
    [NotNull] public Texture2D oMinimapTexture;  
    [HideInInspector] public Rect oMinimapOnScreenRect;
    public Terrain Terrain { get; private set; }

    [Serializable]
    public enum EDayNightSetting
    {
        EDN_Day = 0,
        EDN_Night = 1,
        EDN_Auto = 2
    }
    public bool Initialized = false;

    [SerializeField]
    protected List<BaseEntity> _currentVisibilityCheckQueue = new List<BaseEntity>();
    [SerializeField]
    private List<DummyUIComponent> _currentDummyVisibilityQueue = new List<DummyUIComponent>();
    private List<AIPlayer> pAIPlayerList = new List<AIPlayer>();
    protected float fDayNightTransitionTimer;
    protected Color cAmbientDaylightColor;
    protected float fAmbientDaylightIntensity;

    /// <summary>
    /// Per-frame chunk sizes: 45 for the entity queue, 30 for the dummy queue.
    /// </summary>
    const int MAX_ENTITY_CALCULATIONS_PER_FRAME = 45;
    const int MAX_DUMMY_CALCULATIONS_PER_FRAME = 30;
    private int _currentIndex = 0;
    private int _currentDummyIndex = 0;
    public GameObject aiplayer;
    /// <summary>
    /// Fraction of the day/night transition that has elapsed; unlike GetVisionMultiplier, this
    /// value isn't clamped.
    /// </summary>
    public float fDayNightTransitionValue => fDayNightTransitionTimer / Data.LocalGameSettings.fDayNightTransitionTime;
    public float fCurrentVisionMultiplier { get; protected set; }

    protected float GetVisionMultiplier()
    {
        // Mathf.Lerp clamps t to 0..1, so vision is 1 at full day and equals the night multiplier
        // once the transition is complete. Halfway through, with a multiplier of 0.5, it is 0.75.
        return Mathf.Lerp(1.0f, Data.LocalGameSettings.fNightVisionMultiplier, fDayNightTransitionTimer / Data.LocalGameSettings.fDayNightTransitionTime);
    }

    private void Awake()
    {
        // Requires a GameObject named Terrain with a Terrain component in the scene.
        Terrain = GameObject.Find("Terrain").GetComponent<Terrain>();
    }

    protected void Start()
    {
        // Both arrays are filled on every peer, but only the server goes on to spawn from them.
        var allunitspawner = FindObjectsOfType<UnitSpawnerSpawnMarker>();
        aSpawnerSpawnMarkers = allunitspawner.Where(e => e.eSpawnGroup == UnitSpawnerSpawnMarker.ESpawnerGroup.ESG_GenericEnemies).ToArray();
        aSpecialSpawnerSpawnMarkers = allunitspawner.Where(e => e.eSpawnGroup == UnitSpawnerSpawnMarker.ESpawnerGroup.ESG_SpecialSpawn).ToArray();

        if (WarpartyNetworkBehaviour.isServer)
        {
            OnStartServer();
        }
    }

    public void OnStartServer()
    {
        // Init runs as a coroutine because it must wait across frames for loading to finish.
        StartCoroutine(Init());
    }

    public void RequestVisibilityUpdateForDummies(DummyUIComponent entity)
    {
        if(entity)
            _currentDummyVisibilityQueue.Add(entity);
    }

    public void CalculateVisibilityChunkForDummies()
    {
        _currentDummyIndex = 0;
        // Walks at most 30 dummies per call. With 70 queued, the first frame checks 0 to 29 and
        // removes them, the second frame does the same, and the third checks the last 10 and
        // clears the queue.
        while (_currentDummyIndex < _currentDummyVisibilityQueue.Count)
        {
            if (_currentDummyIndex >= (MAX_DUMMY_CALCULATIONS_PER_FRAME))
            {
                _currentDummyIndex = 0;
                // Removes only the processed prefix; dummies added later stay queued for a
                // following frame.
                _currentDummyVisibilityQueue.RemoveRange(0, MAX_DUMMY_CALCULATIONS_PER_FRAME);
                return;
            }

            if (_currentDummyVisibilityQueue[_currentDummyIndex])
            {
                // Passes the dummy's IsVisible result to its ShouldDestroy; destroyed dummies test
                // false and are skipped.
                _currentDummyVisibilityQueue[_currentDummyIndex].ShouldDestroy(_currentDummyVisibilityQueue[_currentDummyIndex].IsVisible());
            }

            _currentDummyIndex++;
        }

        _currentDummyIndex = 0;
        _currentDummyVisibilityQueue.Clear();
    }

    public void RequestVisibilityUpdate(BaseEntity entity)
    {
        if(entity)
            _currentVisibilityCheckQueue.Add(entity);
    }

    public void CalculateVisibilityChunk()
    {
        _currentIndex = 0;
        // Same chunking as the dummy queue, at 45 per frame: 100 queued entities take three
        // frames, handling 45, 45 and then 10.
        while (_currentIndex < _currentVisibilityCheckQueue.Count)
        {
            if (_currentIndex >= (MAX_ENTITY_CALCULATIONS_PER_FRAME))
            {
                _currentIndex = 0;
                _currentVisibilityCheckQueue.RemoveRange(0, MAX_ENTITY_CALCULATIONS_PER_FRAME);
                return;
            }

            // Destroyed entries and entries marked for cleanup are skipped, but still count toward
            // the 45.
            if (_currentVisibilityCheckQueue[_currentIndex] && !_currentVisibilityCheckQueue[_currentIndex].bMarkedForCleanup)
            {
                _currentVisibilityCheckQueue[_currentIndex].SetVisible(_currentVisibilityCheckQueue[_currentIndex].CalculateVisibility());
            }

            _currentIndex++;
        }

        _currentIndex = 0;
        _currentVisibilityCheckQueue.Clear();
    }

    public void FillUnitSpawners()
    {
        // Counts generic markers that have an active spawner against the cap. With 16 allowed and
        // 10 active, up to 6 empty markers are refilled.
        int iMissingSpawners = iMaxAmountOfSpawners - aSpawnerSpawnMarkers.Where(s => s.oActiveSpawner != null).Count();

        if (iMissingSpawners > 0)
        {
            // Shuffled so the refilled markers are picked at random.
            Utility.RandomizeArray(aSpawnerSpawnMarkers);

            int i = 0;
            var emptySpawners = aSpawnerSpawnMarkers.Where(s => s.oActiveSpawner == null);

            while (iMissingSpawners > 0 && i < emptySpawners.Count())
            {
                // RespawnUnitSpawner can fail. Only successes lower the missing count, and the
                // loop also stops once the empty markers run out.
                if (emptySpawners.ElementAt(i).RespawnUnitSpawner())
                {
                    iMissingSpawners--;
                }
                i++;
            }
        }
    }

    public void FillSpecialUnitSpawners()
    {
        // Pairs by index after shuffling: with 3 markers and 5 special spawners, list entries 0 to
        // 2 go to three random markers, and the last two entries are unused.
        var nrofspawns = Mathf.Min(aSpecialSpawnerSpawnMarkers.Count(), aSpecialUnitSpawnerList.Count());
        if (nrofspawns <= 0)
            return;

        Utility.RandomizeArray(aSpecialSpawnerSpawnMarkers);

        for (int i = 0; i < nrofspawns; i++)
        {
            aSpecialSpawnerSpawnMarkers[i].RespawnUnitSpawner(aSpecialUnitSpawnerList.ElementAt(i));
        }
    }

    void Update()
    {
        // Visibility is computed only on clients.
        if (WarpartyNetworkBehaviour.isClient)
        {
            CalculateVisibilityChunk();
            CalculateVisibilityChunkForDummies();
        }
    }

    private IEnumerator Init()
    {
        // Waits one frame at a time until game settings have finished loading.
        while (!WarpartyPUNGameSettingsManager.Instance.FinishedLoading)
        {
            yield return null;
        }
        
        //wait 1 frame, since we want the spawners to do their awake and start first
        yield return null;
        var totalSpawnersSpawned = 0;

        Utility.RandomizeArray(aSpawnerSpawnMarkers);

        // Forced markers spawn first and count toward the cap, but the cap doesn't limit them.
        foreach (var item in aSpawnerSpawnMarkers.Where(s => s.bForceSpawnAtGameStart))
        {
            if (item.RespawnUnitSpawner())
            {
                totalSpawnersSpawned++;
            }
        }

        int i = 0;
        var spawnmarkers = aSpawnerSpawnMarkers.Where(s => s.bForceSpawnAtGameStart == false);

        // Fills from non-forced markers until the cap is reached. With 16 allowed and 4 forced
        // successes, markers are tried in shuffled order until 12 more succeed or the markers run
        // out.
        while (totalSpawnersSpawned < iMaxAmountOfSpawners && i < spawnmarkers.Count())
        {
            if (spawnmarkers.ElementAt(i).RespawnUnitSpawner())
            {
                totalSpawnersSpawned++;
            }
            i++;
        }

        FillSpecialUnitSpawners();
        // Set last, after the special spawners, so it marks that all start spawning has been
        // attempted.
        Initialized = true;
    }

    //used after loading a save
    public void SpawnAiAfterRestart(List<RestartAiData> aiDataForRestart)
    {
        // Only settlement markers without an owner are candidates; if there are none, nothing is
        // spawned.
        var SpawnpointOfAI = FindObjectsOfType<SettlementSpawnMarker>().ToList();
        SpawnpointOfAI = SpawnpointOfAI.Where(o => o.oOwner == null).ToList();
        if (SpawnpointOfAI.Count() == 0)
        {
            Debug.Log("Attempted to spawn unit for AI at spawnpoint but no spawnpoint exists");
            return;
        }
        if (aiDataForRestart.Count > 0)
        {            
            // The inner loop consumes every entry during the first marker's pass, so every
            // restarted AI gets that one marker and later markers find the list empty. The
            // caller's list is emptied as well.
            foreach (SettlementSpawnMarker overrideSpawnPoint in SpawnpointOfAI)
            {
                for (int i = aiDataForRestart.Count - 1; i >= 0; i--)
                {                    
                    // Entries run from last to first, and aiCount is the index plus one, so the
                    // last entry gets the highest number.
                    SpawnAI(aiDataForRestart[i].AiType, i + 1, aiDataForRestart[i].FactionType, aiDataForRestart[i].TeamNumber, aiDataForRestart[i].PlayerColorIndex, aiDataForRestart[i].AIName, overrideSpawnPoint);
                    aiDataForRestart.RemoveAt(i);
                }
            }
            return;
        }
    }

    /// <summary>
    /// Creates a networked AI player from the aiplayer prefab and adds it to pAIPlayerList; does
    /// nothing if no prefab is set.
    /// </summary>
    public void SpawnAI(AI_PlayerManager.DifficultyLevel dl, int aiCount, ChooseFactionType factionType, int teamId = -1, int color = -1, string name = "", SettlementSpawnMarker marker = null)
    {
        if (aiplayer)
        {
            AIPlayer spawnedAI = WarpartyPUNUtility.PUNInstantiate(aiplayer, 0).GetComponent<AIPlayer>();
            // Cast to byte, so the default teamId of -1 becomes 255.
            spawnedAI.iTeamID = (byte)teamId;
            if (factionType == ChooseFactionType.FactionType_Random)
            {
                // Integer Random.Range excludes its upper bound, so only cases 0 to 2 occur.
                switch (UnityEngine.Random.Range(0, 3))
                {
                    case 0: factionType = ChooseFactionType.FactionType_FactionMika; break;
                    case 1: factionType = ChooseFactionType.FactionType_FactionChar; break;
                    case 2: factionType = ChooseFactionType.FactionType_FactionSuzn; break;
                }
            }

            spawnedAI.SetPlayerFactionType(factionType);
            spawnedAI.SetDifficultyLevel(dl);
            // A color of -1 falls back to palette index 0.
            var colorToSelect = color != -1 ? color : 0;
            spawnedAI.cPlayerColor = LocalGameSettings.GetFriendFoeColor(spawnedAI, Data.LocalGameSettings.aPlayercolors[colorToSelect]);
            // For spectators, or when friend/foe colors are off, the AI moves to the next palette
            // color whenever another player already uses its color, and the scan starts over.
            if(WarpartyPlayer.Local.viewType == global::HumanPlayer.ViewType.OBSERVER_SPECTATOR || !SettingsSave.Instance.friendFoeColors)
            {
                for (int i = 0; i < WarpartyPlayer.AllGamePlayers.Count; ++i)
                {
                    if (WarpartyPlayer.AllGamePlayers[i] != this && spawnedAI.cPlayerColor == WarpartyPlayer.AllGamePlayers[i].cPlayerColor)
                    {
                        colorToSelect++;
                        spawnedAI.cPlayerColor = Data.LocalGameSettings.aPlayercolors[colorToSelect];
                        i = 0;
                    }
                }
            }
            var currname = name;
            // Only an empty name gets a default, built from difficulty and aiCount, such as Hard
            // AI 2.
            if (name == string.Empty)
            {
                switch (dl)
                {
                    case AI_PlayerManager.DifficultyLevel.VERY_EASY_AI: currname += "Very Easy AI " + aiCount; break;
                    case AI_PlayerManager.DifficultyLevel.EASY_AI: currname += "Easy AI " + aiCount; break;
                    case AI_PlayerManager.DifficultyLevel.MEDIUM_AI: currname += "Medium AI " + aiCount; break;
                    case AI_PlayerManager.DifficultyLevel.HARD_AI: currname += "Hard AI " + aiCount; break;
                    case AI_PlayerManager.DifficultyLevel.VERY_HARD_AI: currname += "Very Hard AI " + aiCount; break;
                }
            }            
            spawnedAI.name = currname;
            spawnedAI.playerName = currname;
            pAIPlayerList.Add(spawnedAI);
        }
    }

    public void TransferPlayerMilitaryUnitsToAlly(AI_PlayerManager.DifficultyLevel dl, WarpartyPlayer prevOwner, bool shouldChangeName = true)
    {
        // Server only; on clients the call logs a message and returns.
        if (!WarpartyNetworkBehaviour.isServer)
        {
            Debug.Log("ReplaceHumanPlayerWithAI SHOULD NEVER BE CALLED ON CLIENT! PLEASE CHECK YOUR CODE AND USE Humanplayer.CmdReplaceHumanPlayerWithAI()");
            return;
        }
        if (prevOwner)
        {
            var entities = LevelCollectionManager.Instance.GetPlayerEntities(prevOwner);
            WarpartyPlayer mate = null;
            // If several teammates exist, the last match in AllGamePlayers receives the units.
            foreach (var player in WarpartyPlayer.AllGamePlayers)
            {
                if (player.iTeamID == prevOwner.iTeamID && player != prevOwner)
                    mate = player;
            }
            if (mate && entities != null)
            {
                for (int i = entities.Count - 1; i >= 0; i--)
                {
                    // Units of any type other than none, villager or chieftain go to the teammate;
                    // all others are cleaned up.
                    if (entities[i].UnitEntityType != UnitEntityType.ET_None && entities[i].UnitEntityType != UnitEntityType.ET_Villager && entities[i].UnitEntityType != UnitEntityType.ET_Chieftain)
                        entities[i].SetOwnerAsTeamMate(mate);
                        
                    else
                    {
                        entities[i].CleanupEntity(null, true);
                    }
                }
            }
            // The previous owner is marked defeated even when no teammate was found; in that case
            // its entities are left as they are.
            prevOwner.MarkThisPlayerDefeated();
            
        }
    }
}
