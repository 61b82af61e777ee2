/*
 * Restores a saved match from a binary save file. The file is read and deserialized, the level and
 * AI players are loaded, and then the world is rebuilt entity by entity. LoadDataFromSaveSlot and
 * LoadSaveDataFromBinFile both read through LoadFromFile and then start
 * LoadCurrentSaveDataIntoGame. That method sets the game mode, waits for the level to load, spawns
 * AI players and starts LoadLevelData, which spawns world objects first and then each player's
 * units, buildings, orders, research and control groups. Two static caches, prefabs by path and
 * construction abilities by name, are recreated at the start of every load, so the helpers that
 * read them depend on that reset. Links between saved entities are not stored as references; they
 * are resolved by matching positions within one unit, and names, against every entity spawned so
 * far.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Photon.Pun;
using UnityEngine;

public static class LoadGame
{
	/// <summary>
	/// Prefabs keyed by Resources path. A path is loaded from disk at most once per load, and a
	/// path that fails to load is not stored, so it is tried again on the next request.
	/// </summary>
	private static Dictionary<string, BaseEntity> _resourcePrefabs;
	/// <summary>
	/// Every construction ability under "Data/Construction Abilities", keyed by asset name. Unit
	/// sequence commands use it to turn a saved ability name back into an ability.
	/// </summary>
	private static Dictionary<string, BaseConstructionAbility> constructionDict;
	/// <summary>
	/// Handle of the running LoadLevelData, kept so that a new load can stop the previous one
	/// first.
	/// </summary>
	private static Coroutine _loadRoutine;
	/// <summary>
	/// Name without the ".wps" extension, set only by a successful LoadSaveDataFromBinFile; slot
	/// loads leave it unchanged.
	/// </summary>
	private static string _lastLoadedFile;

	/// <summary>
	/// Returns false when nothing has been recorded yet. Otherwise it passes the name to
	/// SaveWindow.LoadFile and returns true, without waiting to see whether that load succeeds.
	/// </summary>
	public static bool ReloadLastLoaded()
	{
		if (string.IsNullOrEmpty(_lastLoadedFile))
		{
			return false;
		}
		SaveWindow.LoadFile(_lastLoadedFile);
		return true;
	}

	/// <summary>
	/// The slot number becomes the file name, so slot 3 reads "3.wps" from the save location.
	/// LoadFromFile is yielded, so it has finished and the callback has run before the null check.
	/// Null covers both a missing file and a failed read, and either one sends the player back to
	/// the main menu with a message.
	/// </summary>
	public static IEnumerator LoadDataFromSaveSlot(uint slot, float delayTime = -1f)
	{
		string fileName = slot + ".wps";
		SaveGame.GameSaveData CurrentSaveGame = null;
		yield return LoadFromFile(fileName, delegate(SaveGame.GameSaveData saveData)
		{
			CurrentSaveGame = saveData;
		});
		if (CurrentSaveGame == null)
		{
			Debug.LogError("We failed to load a save from slot " + slot);
			MainMenuWindow.instance.Open();
			WindowManager.Instance.OpenSecondaryWindow(new MessageWindow("Failed to load save file", Language.Get("CONTINUE")));
		}
		else
		{
			// The game load is started on the level coroutine helper rather than yielded, so this
			// coroutine ends as soon as that load starts.
			LevelCoroutineHelper.BeginCoroutine(LoadCurrentSaveDataIntoGame(delayTime, CurrentSaveGame));
		}
	}

	/// <summary>
	/// Works like the slot path but takes a bare name and appends ".wps". Only a successful load
	/// here records _lastLoadedFile, so ReloadLastLoaded replays the last good file load.
	/// </summary>
	public static IEnumerator LoadSaveDataFromBinFile(string fileName, float delayTime = -1f)
	{
		SaveGame.GameSaveData CurrentSaveGame = null;
		yield return LoadFromFile(fileName + ".wps", delegate(SaveGame.GameSaveData saveData)
		{
			CurrentSaveGame = saveData;
		});
		if (CurrentSaveGame == null)
		{
			MainMenuWindow.instance.Open();
			WindowManager.Instance.OpenSecondaryWindow(new MessageWindow("Failed to load save file", Language.Get("CONTINUE")));
		}
		else
		{
			_lastLoadedFile = fileName;
			LevelCoroutineHelper.BeginCoroutine(LoadCurrentSaveDataIntoGame(delayTime, CurrentSaveGame));
		}
	}

	public static IEnumerator LoadFromFile<T>(string fileName, Action<T> OnLoadComplete)
	{
		// The file name is resolved against SaveGame.SaveLocation, so callers pass only a name
		// with its extension.
		string path = Path.Combine(SaveGame.SaveLocation, fileName);
		BinaryFormatter bf = new BinaryFormatter();
		// Only the game's own types, with primitives, strings and generic collections of these, are built.
		bf.Binder = new WarpartyPUNCustomTypes.RestrictedTypeBinder(typeof(SaveGame).Assembly);
		T loadedFile = default(T);
		// A missing file is not treated as an error here: the callback still runs and receives
		// default(T), which is null for GameSaveData, and the callers take that as a failure.
		if (File.Exists(path))
		{
			FileStream file = File.Open(path, FileMode.Open);
			try
			{
				// The cast to T sits inside the try, so a file holding some other type ends up in
				// the same failure path as a corrupt file.
				loadedFile = (T)bf.Deserialize(file);
			}
			catch (Exception ex)
			{
				// After logging, the coroutine ends without calling OnLoadComplete, so the
				// caller's captured variable stays null.
				Debug.LogError("Failed to deserialize save file: " + ex.Message + " -- " + ex.StackTrace);
				file.Close();
				yield break;
			}
			file.Close();
		}
		if (OnLoadComplete != null)
		{
			OnLoadComplete(loadedFile);
		}
		yield return null;
	}

	/// <summary>
	/// Both caches are reset here, before any waiting, so every load starts with empty lookups. The
	/// delay uses unscaled real time, so a changed time scale does not stretch it.
	/// </summary>
	public static IEnumerator LoadCurrentSaveDataIntoGame(float delayTime, SaveGame.GameSaveData gameToLoad)
	{
		_resourcePrefabs = new Dictionary<string, BaseEntity>();
		constructionDict = new Dictionary<string, BaseConstructionAbility>();
		yield return new WaitForSecondsRealtime(delayTime);
		LobbySettingsHook.GameModeId = gameToLoad.gameMode;
		// The level load is yielded, so AI players are spawned only after LoadLevelSave has
		// finished.
		yield return GameState.master.LoadLevelSave(gameToLoad.mapName, gameToLoad.playersData);
		// Only entries that are not players get an AI player, network-instantiated for the local
		// Photon player. The saved name is copied onto it because LoadLevelData later finds
		// players and AIs by name.
		foreach (SaveGame.PlayerData data in gameToLoad.playersData)
		{
			if (!data.IsPlayer)
			{
				WarpartyPlayer ai = WarpartyPUNUtility.PUNInstantiate(WarpartyPUNManager.s_AIplayerPrefab, 0, WarpartyLobbyPlayer.CreateInitDataPackage(PhotonNetwork.LocalPlayer, data.Name, 0, 0uL, 0, data.TeamId, 0, data.factionType, data.spawnLocationIndex));
				ai.cPlayerColor = data.Color;
				ai.name = data.Name;
			}
		}
		// Stops any earlier LoadLevelData, so two loads never spawn into the same level at once.
		if (_loadRoutine != null)
		{
			LevelCoroutineHelper.StopCoroutineNow(_loadRoutine);
		}
		_loadRoutine = LevelCoroutineHelper.BeginCoroutine(LoadLevelData(gameToLoad));
	}

	/// <summary>
	/// A null save ends the coroutine at once. World objects are spawned before players so that
	/// villager nodes, rally targets and command targets can be found among them later.
	/// </summary>
	private static IEnumerator LoadLevelData(SaveGame.GameSaveData loadedSave)
	{
		if (loadedSave != null)
		{
			LogLoading("[Loading] Starting to load leveldata");
			LogLoading("[Loading] Starting to wait for levelgamestate and mapmanagers");
			// Polls once per frame until the level state exists and its map manager reports that
			// it is initialized.
			while (LevelGameState.Instance == null || LevelGameState.Instance.MapManager == null || !LevelGameState.Instance.MapManager.Initialized)
			{
				yield return null;
			}
			LogLoading("[Loading] Restarting AI build locations");
			while (AIGeneralBuildLocations.Instance == null)
			{
				yield return null;
			}
			AIGeneralBuildLocations.Instance.Restart();
			// When AI players exist, Initialize is retried every frame until it returns true. With
			// no AI players the loop is skipped entirely.
			while (WarpartyPlayer.AllAi.Count > 0 && (!(AIGeneralBuildLocations.Instance != null) || !AIGeneralBuildLocations.Instance.Initialize()))
			{
				yield return null;
			}
			// Collects every entity created during this load, in spawn order, with null
			// placeholders for units whose prefab was not found. Every later lookup by position
			// and name searches this list.
			List<BaseEntity> spawnedEntities = new List<BaseEntity>();

			// Spawn resources
			LogLoading("[Loading] Spawn resource collection points");
			foreach (SaveGame.SaveResourceData resource in loadedSave.resourceData)
			{
				if (resource == null)
				{
					continue;
				}
				// Crystal nodes come from the CrystalNodes folder and every other type from
				// FoodNodes. A crystal entry named X therefore loads
				// "Prefabs/Entities/ResourceNodes/CrystalNodes/X".
				string prefabType = ((resource.Type == BuildingEntityType.ET_Crystal) ? "/CrystalNodes/" : "/FoodNodes/");
				string prefabPath = "Prefabs/Entities/ResourceNodes" + prefabType + resource.Name;
				BaseEntity resourcePrefab = GetResourcePrefab(prefabPath);
				if (resourcePrefab == null)
				{
					continue;
				}

				BaseEntity obj = Utility.CreateEntity(resource.Location, Quaternion.identity, resourcePrefab);
				spawnedEntities.Add(obj);
				if (obj.HasGatherComponent)
				{
					// Only nodes that have a gather component get their remaining amount restored.
					obj.GatherComponent.SetResourceAmount(resource.AmountLeft);
				}
			}

			LogLoading("[Loading] Spawn neutral dinosaurs");
			foreach (SaveGame.SaveDinoData dinosaur in loadedSave.dinoData)
			{
				if (dinosaur == null)
				{
					continue;
				}
				string prefabPath2 = "Prefabs/Entities/Enemy/Dinosaur/" + dinosaur.Name;
				BaseEntity resourcePrefab2 = GetResourcePrefab(prefabPath2);
				if (!(resourcePrefab2 == null))
				{
					BaseEntity obj2 = Utility.CreateEntity(dinosaur.Location, Quaternion.identity, resourcePrefab2);
					spawnedEntities.Add(obj2);
					if (obj2.HasHealthComponent)
					{
						obj2.HealthComponent.SetHealth(dinosaur.Health);
					}
				}
			}

			LogLoading("[Loading] Assign shrines to player");
			foreach (SaveGame.SaveCapturePointData capturePoint in loadedSave.capturePointData)
			{
				if (capturePoint == null)
				{
					continue;
				}
				// Every capture point uses the same shrine prefab; only location, owner and
				// capture state come from the save.
				string prefabPath3 = "Prefabs/Misc/CapturePoint/CapturePoint_Shrine";
				BaseEntity resourcePrefab3 = GetResourcePrefab(prefabPath3);
				if (resourcePrefab3 == null)
				{
					continue;
				}
				BaseEntity obj3 = Utility.CreateEntity(capturePoint.Location, Quaternion.identity, resourcePrefab3);
				spawnedEntities.Add(obj3);
				ShrineCaptureLogic shrineLogic = obj3.GetComponent<ShrineCaptureLogic>();
				if (shrineLogic)
				{
					// The owner is matched by player name. If no player matches, no owner is set;
					// if several match, the last one wins. Protectors are then set before capture
					// state and transition value are applied.
					foreach (WarpartyPlayer player4 in WarpartyPlayer.AllGamePlayers)
					{
						if (player4.playerName == capturePoint.OwnerName)
						{
							shrineLogic.SetOwner(player4);
						}
					}
					shrineLogic.SetShrineProtectors();
					shrineLogic.SetCaptureState(capturePoint.CaptureState);
					shrineLogic.SetTransitionValue(capturePoint.TransitionValue);
				}
			}

			// Filled before the player loop so that unit sequence commands can look up abilities
			// by name.
			LoadAllConstructionAbilities();

			LogLoading("[Loading] Spawn players");
			foreach (SaveGame.PlayerData player in loadedSave.playersData)
			{
				if (player == null)
				{
					continue;
				}
				// The save entry is matched to a game player by name, which relies on the AI
				// players spawned earlier carrying their saved names.
				WarpartyPlayer archetype = WarpartyPlayer.AllGamePlayers.Find((WarpartyPlayer x) => x.playerName == player.Name);
				archetype.AllowBuildOrderRegistering = false;
				archetype.cPlayerColor = player.Color;
				archetype.playerName = player.Name;
				archetype.KingOfTheHillPointValue = player.KotHScore;
				archetype.BuildOrder = player.buildOrder;
				archetype.ScoreManager.GraphData = player.graphEntries;
				// The spawn marker is found by exact position equality with the saved original
				// spawn location. If none matches, oSpawnpoint is left as it was; if several
				// match, the last one wins.
				List<SettlementSpawnMarker> spawnMarkers = UnityEngine.Object.FindObjectsOfType<SettlementSpawnMarker>().ToList();
				foreach (SettlementSpawnMarker spawnMarker in spawnMarkers)
				{
					if (spawnMarker.transform.position == player.OriginalSpawnLocation)
					{
						archetype.oSpawnpoint = spawnMarker;
					}
				}
				LogLoading("[Loading] Player talents");
				// Talents are cleared and replayed, skipping names that contain "TRAIN_". For a
				// phase above zero, the previous phase's research is also checked: phase 2 uses
				// PhaseResearches[1].
				archetype.PlayerTalentManager.completedTalents.Clear();
				foreach (SaveGame.TalentSave talent in player.talentList)
				{
					if (talent == null || talent.talentName.Contains("TRAIN_"))
					{
						continue;
					}
					archetype.PlayerTalentManager.CompletePhase(talent.phase, talent.talentName);
					if (talent.phase > 0)
					{
						archetype.PlayerTalentManager.CompleteResearchCheck(archetype.PlayerTalentManager.PhaseResearches[talent.phase - 1].sResearchID, archetype);
					}
				}
				LogLoading("[Loading] Set resources");
				archetype.oPlayerResources.SetFoodAmount(player.ResourceData.FoodAmount);
				archetype.oPlayerResources.SetCrystalAmount(player.ResourceData.CrystalAmount);
				archetype.PowerHandler.CmdSetPowerAmount(player.ResourceData.PowerAmount);
				LogLoading("[Loading] Spawn units");
				// Villagers whose gather node cannot be found yet are parked here and retried
				// after this player's buildings exist.
				Dictionary<EntityAIBehaviourVillager, SaveGame.SaveUnitData> villagerWaitingOnGatherNode = new Dictionary<EntityAIBehaviourVillager, SaveGame.SaveUnitData>();
				// The command loop below reads this list at the same index as player.UnitsData.
				List<BaseEntity> savedUnitEntities = new List<BaseEntity>();
				List<ConstructionAbility_Unit> unitsToConstruct = LoadFactionUnitConstructionAbilities(player.factionType);
				if (unitsToConstruct != null)
				{
					foreach (SaveGame.SaveUnitData unitData in player.UnitsData)
					{
						if (unitData == null)
						{
							continue;
						}
						SaveGame.SaveUnitData unitDataCopy = unitData;
						ConstructionAbility_Unit unitPrefab = null;
						// Takes the first ability of the saved unit type whose UI name code equals
						// the saved NameCode. A type match is also accepted at once when the saved
						// NameCode is empty. If nothing qualifies, the error path below runs.
						foreach (ConstructionAbility_Unit unitToConstruct in unitsToConstruct)
						{
							if (!(unitToConstruct != null) || unitToConstruct.UnitEntityType != unitDataCopy.Type)
							{
								continue;
							}
							if ((bool)unitToConstruct.oUnitToConstruct.UIComponent && unitToConstruct.oUnitToConstruct.UIComponent.nameLanguageCode == unitDataCopy.NameCode)
							{
								unitPrefab = unitToConstruct;
								break;
							}
							if (string.IsNullOrEmpty(unitDataCopy.NameCode))
							{
								unitPrefab = unitToConstruct;
								break;
							}
						}
						if (!unitPrefab)
						{
							Debug.LogError("Failed to find prefab for unit of type " + unitData.Type);
							// A null is added in place of the missing unit so the index lookup in
							// the command loop lines up.
							savedUnitEntities.Add(null);
							spawnedEntities.Add(null);
							continue;
						}
						Entity_Unit army = Utility.CreateEntity<Entity_Unit>(unitData.Location, Quaternion.identity, unitPrefab.oUnitToConstruct, archetype);
						LogLoading("[Loading] Give villager resources");
						EntityAIBehaviourVillager villagerBehaviour = army.GetComponent<EntityAIBehaviourVillager>();
						if ((bool)villagerBehaviour)
						{
							// CarryingResources holds food at index 0 and crystal at index 1, and
							// both are narrowed to byte.
							villagerBehaviour.oFoodStorageComponent.SetResourceAmount((byte)unitData.villagerInfo.CarryingResources[0]);
							villagerBehaviour.oCrystalStorageComponent.SetResourceAmount((byte)unitData.villagerInfo.CarryingResources[1]);
							LogLoading("[Loading] Find resource gather node villager was working on");
							if (!string.IsNullOrEmpty(unitData.villagerInfo.GatherNodeName))
							{
								// Every spawned entity less than one unit from the saved node
								// position that has a gather component becomes the fallback. One
								// whose name contains the saved node name is preferred and ends
								// the search. An offset of (0.6, 0, 0.6) has a squared length of
								// 0.72 and qualifies; (0.8, 0, 0.8) gives 1.28 and does not.
								EntityGatherComponent gatheringComponent2 = null;
								EntityGatherComponent gatheringComponent = null;
								foreach (BaseEntity spawnedEntity in spawnedEntities)
								{
									if (!(spawnedEntity == null))
									{
										Vector3 distance = spawnedEntity.transform.position - unitData.villagerInfo.GatherNodePosition;
										if (distance.sqrMagnitude < 1f)
										{
											EntityGatherComponent potentialGathering = spawnedEntity.GetComponent<EntityGatherComponent>();
											if ((bool)potentialGathering)
											{
												gatheringComponent = potentialGathering;
												if (spawnedEntity.name.Contains(unitData.villagerInfo.GatherNodeName))
												{
													gatheringComponent2 = potentialGathering;
													break;
												}
											}
										}
									}
								}
								if (gatheringComponent2 == null)
								{
									gatheringComponent2 = gatheringComponent;
								}
								if ((bool)gatheringComponent2)
								{
									villagerBehaviour.HandleGathererClick(unitData.villagerInfo.GatherNodePosition, gatheringComponent2.oEntity, true);
									villagerBehaviour.SetCurrentVillagerState(EntityAIBehaviourVillager.VillagerState.VS_Working);
								}
								else
								{
									// Nothing was found near the node, so this villager is retried
									// after the buildings are spawned.
									villagerWaitingOnGatherNode[villagerBehaviour] = unitData;
								}
							}
						}
						LogLoading("[Loading] Set health");
						army.HealthComponent.SetHealth(unitData.Health);
						savedUnitEntities.Add(army);
						spawnedEntities.Add(army);
					}
				}
				LogLoading("[Loading] Spawn buildings");
				List<ConstructionAbility_Building> buildingsToConstruct = LoadFactionBuildingConstructionAbilities(player.factionType);
				if (buildingsToConstruct != null)
				{
					foreach (SaveGame.SaveBuildingData buildingData in player.BuildingData)
					{
						// Among abilities of the saved building type, the one whose rebuildable
						// component produces a building named BuildingName is preferred. Otherwise
						// nameNotFoundPrefab holds the last type match seen.
						ConstructionAbility_Building buildingPrefab = null;
						ConstructionAbility_Building nameNotFoundPrefab = null;
						foreach (ConstructionAbility_Building buildingToConstruct in buildingsToConstruct)
						{
							if (buildingToConstruct.BuildingEntityType != buildingData.Type)
							{
								continue;
							}
							nameNotFoundPrefab = buildingToConstruct;
							EntityRebuildableComponent rebuiltComponent = buildingToConstruct.BuildingToConstruct.GetComponent<EntityRebuildableComponent>();
							if (rebuiltComponent != null && rebuiltComponent.oBuildingToConstruct.name == buildingData.BuildingName)
							{
								buildingPrefab = buildingToConstruct;
								break;
							}
						}
						if (!buildingPrefab)
						{
							buildingPrefab = nameNotFoundPrefab;
						}
						if (!buildingPrefab)
						{
							Debug.LogError("Failed to find prefab for building of type " + buildingData.Type);
							continue;
						}
						LogLoading("[Loading] Spawn construction yard or building");
						EntityRebuildableComponent rebuildableComponent = buildingPrefab.BuildingToConstruct.oEntity.GetComponent<EntityRebuildableComponent>();
						// A negative construction timer on a rebuildable prefab spawns the
						// finished building. Otherwise the prefab's own entity is spawned, and its
						// saved construction timer is restored below.
						BaseEntity buildingToSpawn = ((buildingData.ConstructionTimer < 0f && rebuildableComponent != null) ? rebuildableComponent.oBuildingToConstruct.oEntity : buildingPrefab.BuildingToConstruct.oEntity);
						BaseEntity createdBuilding = Utility.CreateEntity(buildingData.Location, Quaternion.identity, buildingToSpawn, archetype);
						spawnedEntities.Add(createdBuilding);
						LogLoading("[Loading] Set building parameters if it was still being built");
						if ((bool)createdBuilding.RebuildableComponent)
						{
							// Time and costs are recomputed from the current player's values; only
							// the timer comes from the save. CheckBuildingCompletion then runs
							// against that timer.
							createdBuilding.RebuildableComponent.fTimeTillConstruct = buildingPrefab.GetActualConstructionTime(archetype);
							createdBuilding.RebuildableComponent.fFoodCost = buildingPrefab.ActualFoodCost(archetype, createdBuilding);
							createdBuilding.RebuildableComponent.fCrystalCost = buildingPrefab.ActualCrystalCost(archetype, createdBuilding);
							createdBuilding.RebuildableComponent.fPowerCost = buildingPrefab.GetPowerCost();
							createdBuilding.RebuildableComponent.fConstructionTimer = buildingData.ConstructionTimer;
							createdBuilding.RebuildableComponent.CheckBuildingCompletion();
						}
						LogLoading("[Loading] Recreate building queue");
						if (createdBuilding.HasAbilityCollection)
						{
							foreach (SaveGame.BuildingConstructionQueueData queue in buildingData.ConstructionItems)
							{
								// Each saved queue entry is matched to the first ability whose
								// unit, building and research action types all equal the saved
								// ones. Its saved remaining time is passed through.
								BaseConstructionAbility constructionAbility = createdBuilding.AbilityCollection.aAbilityDescriptions.Find((BaseConstructionAbility x) => x.ActionTypeUnit == queue.UnitType && x.ActionTypeBuilding == queue.BuildingType && x.ActionTypeResearch == queue.ResearchType);
								createdBuilding.AbilityCollection.AddToConstructionQueue(constructionAbility, Vector3.zero, Quaternion.identity, true, 0, null, false, queue.RemainingTimeInConstruction);
							}
							// An x of negative infinity means no rally point was saved. With an
							// empty target name the flag goes to the position; otherwise the
							// target is found with the same position-and-name search, and no flag
							// is set when nothing lies within one unit.
							if (buildingData.RallyPoint != null && !float.IsNegativeInfinity(buildingData.RallyPoint.x))
							{
								if (string.IsNullOrEmpty(buildingData.RallyPointTargetName))
								{
									createdBuilding.AbilityCollection.SetFlagLocation(buildingData.RallyPoint);
								}
								else
								{
									BaseEntity flagPos2 = null;
									BaseEntity flagPos = null;
									foreach (BaseEntity spawnedEntity2 in spawnedEntities)
									{
										if (!(spawnedEntity2 == null))
										{
											Vector3 dis = spawnedEntity2.transform.position - buildingData.RallyPoint;
											if (dis.sqrMagnitude < 1f)
											{
												flagPos = spawnedEntity2;
												if (spawnedEntity2.name.Contains(buildingData.RallyPointTargetName))
												{
													flagPos2 = spawnedEntity2;
													break;
												}
											}
										}
									}
									if (flagPos2 == null)
									{
										flagPos2 = flagPos;
									}
									if ((bool)flagPos2)
									{
										createdBuilding.AbilityCollection.SetFlagTarget(flagPos2);
									}
								}
							}
						}
						LogLoading("[Loading] Set building health");
						createdBuilding.HealthComponent.SetHealth(buildingData.Health);
						LogLoading("[Loading] Focus camera on settlement");
						// Only entries with IsPlayer can focus the camera, and only while it has
						// not focused yet, so the first such settlement wins.
						if (createdBuilding.BuildingEntityType == BuildingEntityType.ET_Settlement && player.IsPlayer && !GameCamera.Instance.HasFocused)
						{
							GameCamera.Instance.InstantFocusOnTargetLocation(createdBuilding.transform.position, true, false);
						}
					}
				}
				if (!GameCamera.Instance.HasFocused)
				{
					// Fallback after each player: the first spawned entity with a nonzero building
					// type that the local player owns.
					BaseEntity firstOwnedBuilding = spawnedEntities.FirstOrDefault((BaseEntity x) => x != null && x.BuildingEntityType != 0 && x.OwnerIsLocalPlayer());
					if ((bool)firstOwnedBuilding)
					{
						GameCamera.Instance.InstantFocusOnTargetLocation(firstOwnedBuilding.transform.position, true, false);
					}
				}
				LogLoading("[Loading] Recheck villagers for farm");
				// Buildings now exist, so parked villagers get the same node search again. Those
				// still without a node are left idle.
				foreach (KeyValuePair<EntityAIBehaviourVillager, SaveGame.SaveUnitData> waitingVillager in villagerWaitingOnGatherNode)
				{
					LogLoading("[Loading] Find resource gather node villager was working on");
					if (!string.IsNullOrEmpty(waitingVillager.Value.villagerInfo.GatherNodeName))
					{
						EntityGatherComponent gatheringComponent4 = null;
						EntityGatherComponent gatheringComponent3 = null;
						foreach (BaseEntity spawnedEntity3 in spawnedEntities)
						{
							if (!(spawnedEntity3 == null))
							{
								Vector3 distance2 = spawnedEntity3.transform.position - waitingVillager.Value.villagerInfo.GatherNodePosition;
								if (distance2.sqrMagnitude < 1f)
								{
									EntityGatherComponent potentialGathering2 = spawnedEntity3.GetComponent<EntityGatherComponent>();
									if ((bool)potentialGathering2)
									{
										gatheringComponent3 = potentialGathering2;
										if (spawnedEntity3.name.Contains(waitingVillager.Value.villagerInfo.GatherNodeName))
										{
											gatheringComponent4 = potentialGathering2;
											break;
										}
									}
								}
							}
						}
						if (gatheringComponent4 == null)
						{
							gatheringComponent4 = gatheringComponent3;
						}
						if ((bool)gatheringComponent4)
						{
							waitingVillager.Key.HandleGathererClick(waitingVillager.Value.villagerInfo.GatherNodePosition, gatheringComponent4.oEntity, true);
							waitingVillager.Key.SetCurrentVillagerState(EntityAIBehaviourVillager.VillagerState.VS_Working);
						}
					}
				}
				LogLoading("[Loading] Set unit command sequences");
				// Pairs each saved unit with the entity at the same index. Entries are skipped
				// when the data or entity is missing, the entity has no AI behaviour, or there are
				// no saved commands.
				for (int i = 0; i < player.UnitsData.Count; i++)
				{
					SaveGame.SaveUnitData data = player.UnitsData[i];
					BaseEntity unit = savedUnitEntities[i];
					if (data == null || unit == null || !unit.HasAIBehaviour || data.SequenceCommands == null || data.SequenceCommands.Count <= 0)
					{
						continue;
					}
					List<EntityAiBehaviour.SequenceCommands> sequenceCommands = new List<EntityAiBehaviour.SequenceCommands>();
					foreach (SaveGame.SerializableSequenceCommand command in data.SequenceCommands)
					{
						LogLoading("[Loading] Find entity closest to target position we want");
						BaseEntity targetToSet = null;
						BaseEntity target = null;
						if (!string.IsNullOrEmpty(command.TargetName))
						{
							// This search compares with greater-than on the squared distance, so a
							// target exactly one unit away still counts, unlike the other
							// searches.
							float acceptedDistance = 1f;
							foreach (BaseEntity spawnedEntity4 in spawnedEntities)
							{
								if (!(spawnedEntity4 == null))
								{
									Vector3 dis2 = spawnedEntity4.transform.position - command.TargetPosition;
									if (!(dis2.sqrMagnitude > acceptedDistance * acceptedDistance))
									{
										target = spawnedEntity4;
										if (spawnedEntity4.name.Contains(command.TargetName))
										{
											targetToSet = spawnedEntity4;
											break;
										}
									}
								}
							}
							if (targetToSet == null)
							{
								targetToSet = target;
							}
						}
						LogLoading("[Loading] Find ability sequence was working on");
						// An empty name, or one not in constructionDict, yields no ability, and
						// therefore no queue item in the command.
						BaseConstructionAbility queueAbility = ((!string.IsNullOrEmpty(command.AbilityName) && constructionDict.ContainsKey(command.AbilityName)) ? constructionDict[command.AbilityName] : null);
						LogLoading("[Loading] Recreate queue item");
						// The queue item uses the ability's base fConstructionTime, not any saved
						// remaining time.
						EntityConstructionAbilityCollectionComponent.ConstructionQueueItem abilityCreated = ((queueAbility != null) ? new EntityConstructionAbilityCollectionComponent.ConstructionQueueItem(queueAbility, queueAbility.fConstructionTime, command.AbilityPosition, Quaternion.identity, 0, -1f) : null);
						LogLoading("[Loading] Add item to villager construction queue");
						EntityAIBehaviourVillager villager = unit.GetComponent<EntityAIBehaviourVillager>();
						// A villager with an ability also gets it added to its own construction
						// queue, with itself as the only builder.
						if (queueAbility != null && unit.HasAbilityCollection && (bool)villager)
						{
							unit.AbilityCollection.AddToConstructionQueue(queueAbility, command.AbilityPosition, Quaternion.identity, true, 0, new EntityAIBehaviourVillager[1] { villager });
						}
						LogLoading("[Loading] Convert to sequence command");
						sequenceCommands.Add(new EntityAiBehaviour.SequenceCommands
						{
							Target = targetToSet,
							Position = command.Position,
							IsAttackMove = command.IsAttackMove,
							IsPatrolMove = command.IsPatrolMove,
							IsRepairCommand = command.IsRepairCommand,
							QueueAbility = abilityCreated,
							PatrolPositions = command.PatrolPositions.Select((SaveGame.SerializableVector3 x) => new Vector3(x.x, x.y, x.z)).ToList()
						});
					}
					// Replaces the unit's whole sequence list with the rebuilt one.
					unit.AIBehaviour.AttackSequenceTargets = sequenceCommands;
				}
				LogLoading("[Loading] Load research");
				// Completed research is cleared and then replayed, and each entry is also passed
				// to the talent manager's research check.
				archetype.oResearchComponent.GetCompletedResearches().Clear();
				List<ResearchContainer> completedResearch = GetCompletedResearch(player);
				foreach (ResearchContainer research2 in completedResearch)
				{
					archetype.oResearchComponent.CompleteResearch(research2);
					archetype.PlayerTalentManager.CompleteResearchCheck(research2.sResearchID, archetype);
				}
				LogLoading("[Loading] Load controlGroups");
				HumanPlayer humanPlayer = archetype.GetComponent<HumanPlayer>();
				if ((bool)humanPlayer)
				{
					// Only players with a HumanPlayer component get control groups. Group index j
					// follows save order, and members are found by position within one unit and by
					// name.
					for (int j = 0; j < player.ControlGroups.Count; j++)
					{
						SaveGame.SerializedControlGroup group = player.ControlGroups[j];
						foreach (SaveGame.ControlGroupUnit unit2 in group.units)
						{
							BaseEntity entityToAdd = null;
							BaseEntity temp = null;
							foreach (BaseEntity spawnedEntity5 in spawnedEntities)
							{
								if (spawnedEntity5 != null && !((spawnedEntity5.transform.position - unit2.position).sqrMagnitude >= 1f))
								{
									temp = spawnedEntity5;
									if (spawnedEntity5.name.Contains(unit2.name))
									{
										entityToAdd = spawnedEntity5;
										break;
									}
								}
							}
							if (entityToAdd == null)
							{
								entityToAdd = temp;
							}
							if ((bool)entityToAdd)
							{
								humanPlayer.AddToControlGroup(j, entityToAdd);
							}
						}
					}
				}
				archetype.AllowBuildOrderRegistering = false;
			}

			// Start AIS
			foreach (AIPlayer ai2 in WarpartyPlayer.AllAi)
			{
				// Each AI is started first. Then its difficulty and economy list position are
				// taken from the save entry whose Name equals the AI's name.
				ai2.StartAi();
				foreach (SaveGame.PlayerData p in loadedSave.playersData)
				{
					if (p.Name == ai2.name)
					{
						ai2.SetDifficultyLevel(p.AiDifficultyLevel);
						ai2.PlayerManager.GetSettings().EconomySettings.PositionInList = p.AiEconomyPositionInList;
					}
				}
			}
			if (MainMenuGameState.Instance != null)
			{
				MainMenuGameState.Instance.FadeOutSceneMusic();
			}
			LevelGameState.Instance.PlaySceneMusic();
			WindowManager.Instance.CloseLoadingWindow();
			// The saved play time is added to the game settings manager's clock so elapsed time
			// carries over.
			WarpartyPUNGameSettingsManager.Instance.AddGameTime(loadedSave.gameTime);
			// Waits two seconds of scaled game time before the coroutine ends.
			yield return new WaitForSeconds(2f);
		}
	}

	private static void LogLoading(string message)
	{
	}

	/// <summary>
	/// Loads every ResearchContainer under the folder and keeps those whose ID appears in the saved
	/// list. The result follows asset load order, not save order.
	/// </summary>
	private static List<ResearchContainer> GetCompletedResearch(SaveGame.PlayerData data)
	{
		List<ResearchContainer> returnValue = new List<ResearchContainer>();
		ResearchContainer[] researches = Resources.LoadAll<ResearchContainer>("Data/Construction Abilities");
		if (researches == null)
		{
			return returnValue;
		}
		for (int i = 0; i < researches.Length; i++)
		{
			if (data.CompletedResearchIDs.Contains(researches[i].sResearchID))
			{
				returnValue.Add(researches[i]);
			}
		}
		return returnValue;
	}

	/// <summary>
	/// Maps a faction to its unit folder and chieftain folder, with FactionType_FactionSuzn using
	/// the Sage folders. Any other faction throws, which ends the calling coroutine. Unit and
	/// chieftain abilities are returned as one list.
	/// </summary>
	private static List<ConstructionAbility_Unit> LoadFactionUnitConstructionAbilities(ChooseFactionType factionType)
	{
		string unitPath = string.Empty;
		string chieftainPath = string.Empty;
		switch (factionType)
		{
		case ChooseFactionType.FactionType_FactionMika:
			unitPath = "FactionMika";
			chieftainPath = "Mika";
			break;
		case ChooseFactionType.FactionType_FactionChar:
			unitPath = "FactionChar";
			chieftainPath = "Char";
			break;
		case ChooseFactionType.FactionType_FactionSuzn:
			unitPath = "FactionSage";
			chieftainPath = "Sage";
			break;
		default:
			throw new ArgumentOutOfRangeException("factionType", factionType, null);
		}
		ConstructionAbility_Unit[] units = Resources.LoadAll<ConstructionAbility_Unit>("Data/Construction Abilities/Units/" + unitPath);
		if (units == null)
		{
			Debug.LogError("Failed to load unit prefabs for loading for faction " + factionType);
			return null;
		}
		ConstructionAbility_Unit[] chieftainUnits = Resources.LoadAll<ConstructionAbility_Unit>("Data/Construction Abilities/Chieftains/" + chieftainPath);
		List<ConstructionAbility_Unit> returnValue = units.ToList();
		returnValue.AddRange(chieftainUnits.ToList());
		return returnValue;
	}

	/// <summary>
	/// Maps a faction to its building ability folder the same way; any other faction throws.
	/// </summary>
	private static List<ConstructionAbility_Building> LoadFactionBuildingConstructionAbilities(ChooseFactionType faction)
	{
		string buildingPath = string.Empty;
		switch (faction)
		{
		case ChooseFactionType.FactionType_FactionMika:
			buildingPath = "FactionMikaBuildings";
			break;
		case ChooseFactionType.FactionType_FactionChar:
			buildingPath = "FactionCharBuildings";
			break;
		case ChooseFactionType.FactionType_FactionSuzn:
			buildingPath = "FactionSageBuildings";
			break;
		default:
			throw new ArgumentOutOfRangeException("faction", faction, null);
		}
		ConstructionAbility_Building[] buildings = Resources.LoadAll<ConstructionAbility_Building>("Data/Construction Abilities/Buildings/" + buildingPath);
		if (buildings == null)
		{
			Debug.LogError("Failed to load building prefabs for loading for faction " + faction);
			return null;
		}
		return buildings.ToList();
	}

	/// <summary>
	/// Returns the cached prefab when present. Otherwise it loads, caches and returns it, or logs
	/// an error and returns null.
	/// </summary>
	private static BaseEntity GetResourcePrefab(string path)
	{
		if (_resourcePrefabs.ContainsKey(path))
		{
			return _resourcePrefabs[path];
		}
		BaseEntity prefab = Resources.Load<BaseEntity>(path);
		if (!prefab)
		{
			Debug.LogError("Failed to load resource from path: " + path);
			return null;
		}
		_resourcePrefabs[path] = prefab;
		return prefab;
	}

	/// <summary>
	/// Abilities are keyed by asset name, so a later asset with the same name replaces an earlier
	/// one.
	/// </summary>
	private static void LoadAllConstructionAbilities()
	{
		BaseConstructionAbility[] abilities = Resources.LoadAll<BaseConstructionAbility>("Data/Construction Abilities");
		foreach (BaseConstructionAbility ability in abilities)
		{
			constructionDict[ability.name] = ability;
		}
	}
}
