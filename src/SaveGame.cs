/*
 * Captures the running match into serializable snapshot classes and writes them to disk with
 * BinaryFormatter, either as a named file or as a numbered slot plus a shared slot index. A save
 * first clears the static lists, then builds one PlayerData per game player, then walks every
 * level entity and files it under its owner, the resources, the dinosaurs or the capture points.
 * The entity pass finds owners by player name in PlayersData, so players must be gathered before
 * entities. The write step wraps the shared static lists in a GameSaveData and serializes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Runtime.Serialization.Formatters.Binary;

/// <summary>
/// Keeps the data collected for the current save in static fields, so only one save can be gathered
/// at a time, and every save overwrites what the previous one collected.
/// </summary>
public static class SaveGame
{
    /// <summary>
    /// Stores a position as three plain floats. The two implicit conversions let Vector3 values be
    /// assigned straight to these fields in the initializers below, and let them be read back as
    /// Vector3.
    /// </summary>
    [Serializable]
    public class SerializableVector3
    {
        public float x;
        public float y;
        public float z;
        public SerializableVector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static implicit operator Vector3(SerializableVector3 v)
        {
            return new Vector3(v.x, v.y, v.z);
        }

        public static implicit operator SerializableVector3(Vector3 v)
        {
            return new SerializableVector3(v.x, v.y, v.z);
        }
    }

    [Serializable]
    public class SerializableSequenceCommand
    {
        public string TargetName;
        public SerializableVector3 TargetPosition;
        public SerializableVector3 Position;
        public bool IsAttackMove;
        public bool IsPatrolMove;
        public bool IsRepairCommand;
        public string AbilityName;
        public SerializableVector3 AbilityPosition;
        public List<SerializableVector3> PatrolPositions;

        /// <summary>
        /// A null Target gives a null TargetName and a zero TargetPosition. The ability name and
        /// position are recorded only when both QueueAbility and its construction target exist.
        /// PatrolPositions must be non-null, because Select is called on it without a check.
        /// </summary>
        public static implicit operator SerializableSequenceCommand(EntityAiBehaviour.SequenceCommands c) 
        {
            var sc = new SerializableSequenceCommand();
            sc.TargetName = c.Target ? c.Target.name : null;
            sc.TargetPosition = c.Target ? c.Target.transform.position : Vector3.zero;
            sc.Position = c.Position;
            sc.IsAttackMove = c.IsAttackMove;
            sc.IsPatrolMove = c.IsPatrolMove;
            sc.IsRepairCommand = c.IsRepairCommand;
            sc.AbilityName = c.QueueAbility != null && c.QueueAbility.oConstrucionAbilityTarget != null ? c.QueueAbility.oConstrucionAbilityTarget.name : null;
            sc.AbilityPosition = c.QueueAbility != null && c.QueueAbility.oConstrucionAbilityTarget != null ? c.QueueAbility.vTargetLocation : Vector3.zero;
            sc.PatrolPositions = c.PatrolPositions.Select(x => new SerializableVector3(x.x, x.y, x.z)).ToList();
            return sc;
        }
    }

    [Serializable]
    public class PlayerData
    {
        public string Name = "Robin";
        public bool IsPlayer;
        /// <summary>
        /// Holds the colour as four floats (r, g, b, a) so the saved form contains only primitive
        /// values. The Color property below converts to and from this array.
        /// </summary>
        public float[] floatColor = new float[4];
        public byte TeamId;
        public int spawnLocationIndex;
        public SerializableVector3 OriginalSpawnLocation;

        public List<string> CompletedResearchIDs;
        public List<SaveUnitData> UnitsData;
        public List<SaveBuildingData> BuildingData;
        public SavePlayerResourceData ResourceData;

        public ChooseFactionType factionType;
        public int talentTierCompleted;
        public List<TalentSave> talentList;
        public int KotHScore;

        public List<SerializedControlGroup> ControlGroups;
        public List<WarpartyPlayer.BuildOrderEntry> buildOrder;

        public List<ScorePanel.GraphEntry> graphEntries;

        public AI_PlayerManager.DifficultyLevel AiDifficultyLevel;
        public int AiEconomyPositionInList;

        public Color Color
        {
            get { return new Color(floatColor[0], floatColor[1], floatColor[2], floatColor[3]); }
            // Copies through the Color indexer, where 0 to 3 are r, g, b and a, into the array
            // that already exists.
            set { for (int i = 0; i < 4; i++) { floatColor[i] = value[i]; } }
        }
    }

    [Serializable]
    public class TalentSave
    {
        public int phase;
        public string talentName;
    }

    [Serializable]
    public class SerializedControlGroup
    {
        public List<ControlGroupUnit> units;
    }

    [Serializable]
    public class ControlGroupUnit
    {
        public string name;
        public SerializableVector3 position;
    }

    [Serializable]
    public class SaveUnitData
    {
        public UnitEntityType Type;
        public string NameCode;
        public List<SerializableSequenceCommand> SequenceCommands;
        public SerializableVector3 Location;
        public SerializableVector3 Destination;
        public VillagerInfo villagerInfo;
        public float Health;
    }
    
    [Serializable]
    public class VillagerInfo
    {
        public int[] CarryingResources;
        public string GatherNodeName;
        public SerializableVector3 GatherNodePosition;
    }

    [Serializable]
    public class BuildingConstructionQueueData
    {
        public ActionTypeUnit UnitType;
        public ActionTypeResearch ResearchType;
        public ActionTypeBuilding BuildingType;
        public float RemainingTimeInConstruction;
    }

    [Serializable]
    public class SaveBuildingData
    {
        public BuildingEntityType Type;
        public string BuildingName;
        public SerializableVector3 Location;
        public SerializableVector3 RallyPoint;
        public string RallyPointTargetName;
        public float Health;
        public List<BuildingConstructionQueueData> ConstructionItems;
        public float ConstructionTimer;
    }

    [Serializable]
    public class SaveResourceData
    {
        public string Name; // Can only be Crystal or BerryBush
        public BuildingEntityType Type;
        public SerializableVector3 Location;
        public int AmountLeft;
    }

    [Serializable]
    public class SaveDinoData
    {
        public string Name;
        public SerializableVector3 Location;
        public float Health;
    }

    [Serializable]
    public class SaveCapturePointData
    {
        public SerializableVector3 Location;
        public string OwnerName;
        public ShrineCaptureLogic.CaptureState CaptureState;
        public float TransitionValue;
    }

    [Serializable]
    public class SavePlayerResourceData
    {
        public int CrystalAmount;
        public int FoodAmount;
        public int PowerAmount;
    }

    [Serializable]
    public class GameSaveData
    {
        public int saveVersion;
        public List<PlayerData> playersData;
        public List<SaveResourceData> resourceData;
        public List<SaveDinoData> dinoData;
        public List<SaveCapturePointData> capturePointData;
        public string mapName;
        public LobbySettingsHook.GameMode gameMode;
        public float gameTime;
    }
    
    // for new Slot Saving Approach
    [Serializable]
    public class SaveSlotCollection
    {
        public Dictionary<uint, SaveSlotDescription> saveSlotDescriptions = new Dictionary<uint, SaveSlotDescription>();
    }
    
    [Serializable]
    public class SaveSlotDescription
    {
        public uint ID;
        public string MapId;
        public string SaveDate;
    }

    /// <summary>
    /// Written into every GameSaveData that this class creates.
    /// </summary>
    public static int SaveVersion = 0;

    public static string MapName;
    public static List<PlayerData> PlayersData = new List<PlayerData>();

        // Resources
    public static List<SaveResourceData> ResourceData = new List<SaveResourceData>();
    public static List<SaveDinoData> DinoData = new List<SaveDinoData>();
    public static List<SaveCapturePointData> CapturePointData = new List<SaveCapturePointData>();
    
    /// <summary>
    /// Ends with a separator, so the file names below are appended by plain string concatenation. A
    /// name of "a" becomes SaveFiles/a.wps under Unity's persistent data path.
    /// </summary>
    public static string SaveLocation => Path.Combine(Application.persistentDataPath, "SaveFiles/");

    /// <summary>
    /// The order matters. Clearing first stops entries from an earlier save from leaking in, and
    /// players are gathered before entities because entity ownership is resolved against
    /// PlayersData.
    /// </summary>
    public static void SaveCurrentGameToFile(string saveFileName)
    {
        ClearPreviouslySavedData();
        GetAllPlayers();
        FindAllObjectsInScene();
        CreateSaveFile(saveFileName);
    }
    
    /// <summary>
    /// Runs as a coroutine. The snapshot is taken synchronously on the first step, and the slot
    /// write then continues over the following frames.
    /// </summary>
    public static IEnumerator SaveCurrentGameToSlot(uint Slot)
    {
        ClearPreviouslySavedData();
        GetAllPlayers();
        FindAllObjectsInScene();
        yield return CreateSaveFileInSlot(Slot);
    }

    private static void ClearPreviouslySavedData()
    {
        PlayersData.Clear();
        CapturePointData.Clear();
        ResourceData.Clear();
        DinoData.Clear();
    }

    /// <summary>
    /// Builds one PlayerData per entry in WarpartyPlayer.AllGamePlayers, in the same order. The
    /// unit and building lists start empty and are filled later by FindAllObjectsInScene.
    /// </summary>
    public static void GetAllPlayers()
    {
        foreach (var player in WarpartyPlayer.AllGamePlayers)
        {
            var researches = player.oResearchComponent.GetCompletedResearches();
            var CompletedResearchIDs = new List<string>();
            foreach (var research in researches.Values)
            {
                CompletedResearchIDs.Add(research.sResearchID);
            }

            // Stays null for players without a HumanPlayer component, so only human players store
            // control groups.
            List<SerializedControlGroup> serializedControlGroups = null;
            var humanPlayer = player.GetComponent<HumanPlayer>();
            if (humanPlayer)
            {
                serializedControlGroups = new List<SerializedControlGroup>();
                var controlGroups = humanPlayer.GetControlGroups();
                foreach (var controlGroup in controlGroups)
                {
                    var serializedUnits = new List<ControlGroupUnit>();
                    foreach (var entity in controlGroup)
                    {
                        serializedUnits.Add(new ControlGroupUnit()
                        {
                            name = entity.name.Replace("(Clone)", string.Empty),
                            position = entity.transform.position
                        });
                    }
                    
                    serializedControlGroups.Add(new SerializedControlGroup(){units = serializedUnits});
                }
            }

            var aiPlayer = player.GetComponent<AIPlayer>();
            
            // These defaults apply to players without an AIPlayer component, which are also the
            // ones marked IsPlayer below.
            var aiDiff = AI_PlayerManager.DifficultyLevel.EASY_AI;
            var aiEconIndex = 0;
            if (aiPlayer)
            {
                aiDiff = aiPlayer.GetDifficultyLevel();
                aiEconIndex = aiPlayer.PlayerManager.GetSettings().EconomySettings.PositionInList;
            }

            // The saved tier is always 0 here, whatever talents the player has completed.
            var talentTierCompleted = 0;
            var talentList = player.PlayerTalentManager.completedTalents;
            
            PlayersData.Add(new PlayerData()
            {
                Name = player.playerName ?? " ",
                Color = player.cPlayerColor,
                IsPlayer = aiPlayer == null,
                OriginalSpawnLocation = player.oSpawnpoint.transform.position,
                TeamId = player.iTeamID,
                spawnLocationIndex = player.spawnLocationIndex,
                BuildingData = new List<SaveBuildingData>(),
                CompletedResearchIDs = CompletedResearchIDs,
                ResourceData = new SavePlayerResourceData()
                {
                    CrystalAmount = player.oPlayerResources.iCurrentCrystal,
                    FoodAmount = player.oPlayerResources.iCurrentFood,
                    PowerAmount = player.PowerHandler.GetPowerAmount()
                },
                UnitsData = new List<SaveUnitData>(),
                factionType = player.GetPlayerFactionType(),
                talentTierCompleted = talentTierCompleted,
                talentList = talentList,
                KotHScore = player.KingOfTheHillPointValue,
                ControlGroups = serializedControlGroups,
                buildOrder = player.BuildOrder,
                graphEntries = player.ScoreManager.GraphData,
                AiDifficultyLevel = aiDiff,
                AiEconomyPositionInList = aiEconIndex
            });
        }
    }

    /// <summary>
    /// Each entity goes through both switches independently. It is recorded once for a matching
    /// unit case and once for a matching building case. Any building type not listed explicitly
    /// falls to default and is saved as an owned building.
    /// </summary>
    public static void FindAllObjectsInScene()
    {
        MapName = SceneManager.GetActiveScene().name;
        foreach (var entity in LevelCollectionManager.Instance.aAllEntities)
        {
            // The owner is found by comparing playerName with the stored names, and the first
            // match wins. Unowned entities get -1, and the unit and building savers then use that
            // index into PlayersData.
            int playerIndex = 0;
            if (entity.GetOwner() != null)
            {
                for(playerIndex = 0; playerIndex < PlayersData.Count; playerIndex++)
                {
                    if(entity.GetOwner().playerName == PlayersData[playerIndex].Name)
                    {
                        break;
                    }
                }
            }
            else
            {
                playerIndex = -1;
            }

            switch (entity.UnitEntityType)
            {
                case UnitEntityType.ET_None:
                    break;
                case UnitEntityType.ET_Chieftain:
                case UnitEntityType.ET_SpecialUnit:
                case UnitEntityType.ET_Villager:
                case UnitEntityType.ET_Medic:
                case UnitEntityType.ET_Warrior:
                case UnitEntityType.ET_Archer:
                case UnitEntityType.ET_FireWarrior:
                case UnitEntityType.ET_PoisonArcher:
                case UnitEntityType.ET_SaberToothRider:
                case UnitEntityType.ET_TriceratopsRider:
                case UnitEntityType.ET_BerserkerMelee:
                case UnitEntityType.ET_BerserkerRange:
                case UnitEntityType.ET_Golem:
                case UnitEntityType.ET_Caravan:
                    SaveAllUnitData(entity, playerIndex);
                    break;
                // NPC enemies are kept in the global DinoData list rather than under any player.
                case UnitEntityType.ET_All_NpcEnemies:
                    SaveAllDinosaurData(entity);
                    break;
            }
            switch (entity.BuildingEntityType)
            {
                case BuildingEntityType.ET_None:
                case BuildingEntityType.ET_CapturePointVision:
                    break;
                case BuildingEntityType.ET_CapturePoint:
                    SaveAllCapturePointData(entity);
                    break;
                // Crystals and berry bushes go to the global resource list. These are the two
                // kinds that SaveResourceData.Name describes.
                case BuildingEntityType.ET_Crystal:
                case BuildingEntityType.ET_BerryBush:
                    SaveAllResourceData(entity);
                    break;
                default:
                    SaveAllBuildingData(entity, playerIndex);
                    break;
            }
        }
    }

    /// <summary>
    /// Removes instance suffixes and all spaces, then drops everything from "withnetid" onward.
    /// Example: "Hut(Clone) withnetid 12" becomes "Hutwithnetid12" after the replacements, then
    /// "Hut" after the cut at index 3.
    /// </summary>
    private static string TrimEntityName(string name)
    {
        name = name
            .Replace("(Clone)", string.Empty)
            .Replace("(BaseEntity)", string.Empty)
            .Replace("(Entity_Unit)", string.Empty)
            .Replace(" ", string.Empty);
        var withnetidIndex = name.IndexOf("withnetid");
        if (withnetidIndex >= 0)
        {
            name = name.Substring(0, withnetidIndex);
        }
        return name;
    }

    /// <summary>
    /// Expects an EntityGatherComponent on the entity. Only the remaining amount, the type, the
    /// position and the trimmed name are kept.
    /// </summary>
    public static void SaveAllResourceData(BaseEntity resource)
    {
        var data = new SaveResourceData()
        {
            Name = TrimEntityName(resource.name),
            Type = resource.BuildingEntityType,
            AmountLeft = resource.GetComponent<EntityGatherComponent>().iCurrentResource,
            Location = resource.transform.position,
        };
        ResourceData.Add(data);
    }

    public static void SaveAllDinosaurData(BaseEntity dino)
    {
        var dinoData = new SaveDinoData()
        {
            Health = dino.HealthComponent.GetHealth(),
            Location = dino.transform.position,
            Name = TrimEntityName(dino.gameObject.name)
        };
        DinoData.Add(dinoData);
    }

    public static void SaveAllCapturePointData(BaseEntity capturePoint)
    {
        var capturePointLogic = capturePoint.GetComponent<ShrineCaptureLogic>();
        var saveCaptureData = new SaveCapturePointData()
        {
            Location = capturePoint.transform.position,
            OwnerName = capturePointLogic.GetCurrentOwner() != null ? capturePointLogic.GetCurrentOwner().playerName : string.Empty,
            CaptureState = capturePointLogic.GetCaptureState(),
            TransitionValue = capturePointLogic.TransitionValue
        };

        CapturePointData.Add(saveCaptureData);
    }

    /// <summary>
    /// The parameter i is the owner index into PlayersData that FindAllObjectsInScene worked out.
    /// </summary>
    public static void SaveAllBuildingData(BaseEntity building, int i)
    {
        if (building == null)
            return;
        var buildingData = new SaveBuildingData
        {
            ConstructionItems = new List<BuildingConstructionQueueData>(),
            Health = building.HealthComponent.GetHealth(),
            Location = building.transform.position,
            Type = building.BuildingEntityType,
            BuildingName = TrimEntityName(building.name)
        };
        if (building.HasRebuildableComponent)
        {
            // -1 marks a building with no pending rebuild, either because it has no rebuildable
            // component or because the building has already been created. Any other value is the
            // remaining construction timer.
            buildingData.ConstructionTimer = !building.RebuildableComponent.HasCreatedBuilding ? building.RebuildableComponent.fConstructionTimer : -1;
        }
        else
        {
            buildingData.ConstructionTimer = -1;
        }

        if (building.HasAbilityCollection)
        {
            // Null queue entries and entries without a construction target are skipped. Each entry
            // that is kept stores its unit, building and research action types together with its
            // remaining time.
            foreach (var queueItem in building.AbilityCollection.aConstructionqueue)
            {
                if (queueItem == null || queueItem.oConstrucionAbilityTarget == null)
                    continue;
                buildingData.ConstructionItems.Add(new BuildingConstructionQueueData()
                {
                    UnitType = queueItem.oConstrucionAbilityTarget.ActionTypeUnit,
                    BuildingType = queueItem.oConstrucionAbilityTarget.ActionTypeBuilding,
                    ResearchType = queueItem.oConstrucionAbilityTarget.ActionTypeResearch,
                    RemainingTimeInConstruction = queueItem.fTimeRemaining,
                });
            }

            // Only the last rally point in the list is saved. When the building has no ability
            // collection at all, RallyPoint stays null, which is different from the
            // negative-infinity marker.
            if (building.AbilityCollection.RallyPointPositionList != null && building.AbilityCollection.RallyPointPositionList.Count > 0)
            {
                var rallyPoint = building.AbilityCollection.RallyPointPositionList[building.AbilityCollection.RallyPointPositionList.Count - 1];
                buildingData.RallyPoint = rallyPoint.Position;
                if (rallyPoint.Target)
                {
                    // A targeted rally point stores the target's current position and trimmed
                    // name, replacing the stored position.
                    buildingData.RallyPoint = rallyPoint.Target.transform.position;
                    buildingData.RallyPointTargetName = TrimEntityName(rallyPoint.Target.name);
                }
            }
            else
            {
                // -Infinity is used as not set (when loading this is the case then a default rally point will be created
                buildingData.RallyPoint = Vector3.negativeInfinity;
            }
        }
        PlayersData[i].BuildingData.Add(buildingData);
    }

    /// <summary>
    /// The parameter i is the owner index into PlayersData. Units without AI behaviour keep null
    /// sequence commands, and their destination is their current position.
    /// </summary>
    public static void SaveAllUnitData(BaseEntity Unit, int i)
    {
        List<SerializableSequenceCommand> saveSequenceCommands = null;
        if (Unit.HasAIBehaviour)
        {
            saveSequenceCommands = new List<SerializableSequenceCommand>();

            foreach (var c in Unit.AIBehaviour.AttackSequenceTargets)
            {
                // Each queued command becomes a SerializableSequenceCommand through the implicit
                // conversion defined above.
                saveSequenceCommands.Add(c);
            }
        }

        var data = new SaveUnitData()
        {
            Type = Unit.UnitEntityType,
            NameCode = null,
            SequenceCommands = saveSequenceCommands,
            Destination = Unit.HasAIBehaviour ? Unit.AIBehaviour.MoveBehaviourAstar.AiPath.destination : Unit.transform.position,
            villagerInfo = null,
            Health = Unit.HealthComponent.GetHealth(),
            Location = Unit.transform.position,

        };
        if (Unit.HasUiComponent)
        {
            data.NameCode = Unit.UIComponent.nameLanguageCode;
        }

        var ai = Unit.GetComponent<EntityAIBehaviourVillager>();
        if (ai)
        {
            VillagerInfo villagerInfo = new VillagerInfo(); 
            // The order is fixed: index 0 holds carried food and index 1 holds carried crystal.
            villagerInfo.CarryingResources = new int[]
            {
                ai.oFoodStorageComponent.GetCurrentResource(),
                ai.oCrystalStorageComponent.GetCurrentResource()
            };

            // Without a gather node, the name is null and the position is zero.
            villagerInfo.GatherNodeName = !ai.ResourceGatherNode ? null : TrimEntityName(ai.ResourceGatherNode.name);
            villagerInfo.GatherNodePosition = !ai.ResourceGatherNode ? Vector3.zero : ai.ResourceGatherNode.transform.position;
            data.villagerInfo = villagerInfo;
        }
        
        PlayersData[i].UnitsData.Add(data);
    }

    #region FIO

    /// <summary>
    /// The static lists are placed into GameSaveData as they are, and the game time comes from the
    /// settings manager at the moment of writing.
    /// </summary>
    public static void CreateSaveFile(string saveFileName)
    {
        var matchTime = WarpartyPUNGameSettingsManager.Instance.GetCurrentGameTime();
        var saveData = new GameSaveData()
        {
            saveVersion = SaveVersion,
            playersData = PlayersData,
            capturePointData = CapturePointData,
            resourceData = ResourceData,
            dinoData = DinoData,
            mapName = MapName,
            gameMode = LobbySettingsHook.GameModeId,
            gameTime = matchTime
        };

        if (!Directory.Exists(SaveLocation))
            Directory.CreateDirectory(SaveLocation);
        
        BinaryFormatter bf = new BinaryFormatter();
        // Leading separators are trimmed from the name so that it stays under SaveFiles. For
        // example "/match" is written as SaveFiles/match.wps, and File.Create overwrites any
        // existing file with that name.
        FileStream stream = File.Create(SaveLocation + saveFileName.TrimStart(new []{ Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }) + ".wps");
        bf.Serialize(stream, saveData);
        stream.Close();
    }
    const string SaveSlotCollectionFileName = "SaveSlotCollection";
    /// <summary>
    /// The slot number is also the file name, so slot 3 is written to 3.wps and replaces any
    /// earlier save in that slot. The slot index is updated in SaveSlotCollection.wps as well.
    /// </summary>
    public static IEnumerator CreateSaveFileInSlot(uint slot)
    {
        Debug.Log("Saving current game to slot " + slot);
        var matchTime = WarpartyPUNGameSettingsManager.Instance.GetCurrentGameTime();
        var saveData = new GameSaveData()
        {
            saveVersion = SaveVersion,
            playersData = PlayersData,
            capturePointData = CapturePointData,
            resourceData = ResourceData,
            dinoData = DinoData,
            mapName = MapName,
            gameMode = LobbySettingsHook.GameModeId,
            gameTime = matchTime
        };

        // Starts from an empty collection and keeps it when the loader returns null, so the first
        // slot save creates a new index.
        var collection = new SaveSlotCollection();

        // Waits for the loader coroutine to finish before the callback result is used. Without
        // this wait, the assignment below could be applied to the collection before the existing
        // entries are loaded.
        yield return LoadGame.LoadFromFile<SaveSlotCollection>(SaveSlotCollectionFileName + ".wps", (saveSlotCollection) =>
        {
            if (saveSlotCollection != null)
            {
                collection.saveSlotDescriptions = saveSlotCollection.saveSlotDescriptions;
            }
        });
        
        // Overwrites or adds only this slot's entry, and all other slots loaded above are kept.
        collection.saveSlotDescriptions[slot] = new SaveSlotDescription()
        {
            ID = slot, MapId = MapName
        };

        if (!Directory.Exists(SaveLocation))
            Directory.CreateDirectory(SaveLocation);

        // The game data is written before the index, so the index is only updated after the slot
        // file itself has been written.
        yield return CreateFile<GameSaveData>(SaveLocation + slot + ".wps", saveData);
        yield return CreateFile<SaveSlotCollection>(SaveLocation + SaveSlotCollectionFileName + ".wps", collection);
    }

    /// <summary>
    /// Serializes synchronously and closes the stream, then yields null so the calling coroutine
    /// goes on in the next frame.
    /// </summary>
    public static IEnumerator CreateFile<T>(string filename, T data)
    {
        BinaryFormatter bf = new BinaryFormatter();
        FileStream stream = File.Create(filename);
        bf.Serialize(stream, data);
        stream.Close();
        
        yield return null;
    }
    #endregion
}
