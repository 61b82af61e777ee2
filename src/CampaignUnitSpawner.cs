/*
 * Spawns waves of units for the AI player whose controller ID is ownerControllerID, at the
 * spawner's position, and sends them along a randomly chosen waypoint path. Update initializes
 * lazily once that owner exists, picking up build-expansion settings from a watched AI or from the
 * owner; Spawn then collects unit types from the buildings in those settings. A timer runs while
 * the spawner is enabled, starting the first wave after StartWait and later waves after random
 * intervals. The SpawnUnits coroutine creates the units one at a time, strengthens them on hard
 * difficulties and locks their attack sequence until FreeAttackSecondsDelay releases it. A static
 * registry lets ResetSpawners force every spawner to initialize again.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public class CampaignUnitSpawner : CampaignActionTrigger
{
#pragma warning disable 648
    [System.Serializable]
    public struct Path
    {
        public List<Transform> wayPoints;       // Way points along this path
    }
#pragma warning restore 648


    /// <summary>
    /// GetOwner matches this value against the playerControllerId of all game players.
    /// </summary>
    public int ownerControllerID;

    /// <summary>
    /// Flipped by ExecuteAction. While it is false the spawn timer stops advancing and the first
    /// wave cannot start.
    /// </summary>
    public bool IsEnabled = true;

    /// <summary>
    /// Passed to rnd.Next(MinAmount, MaxAmount), whose upper bound is exclusive: Min 2 and Max 5
    /// give 2 to 4 units, and equal values give exactly MinAmount.
    /// </summary>
    public int MinAmount;
    public int MaxAmount;

    /// <summary>
    /// Seconds of enabled time that must pass before the first wave.
    /// </summary>
    public float StartWait;
    public float SpawnTimeMin;
    public float SpawnTimeMax;

    /// <summary>
    /// Multipliers for max health and damage, for HARD and VERY_HARD campaign difficulty.
    /// </summary>
    public const float HARD_MODE_INCREASE = 1.15f;
    public const float VERY_HARD_MODE_INCREASE = 1.2f;

    /// <summary>
    /// Drawn again at every wave by GetRandomSpawnInterval.
    /// </summary>
    private float _currentSpawnInterval;
    /// <summary>
    /// Seconds since the last wave. It advances only while the spawner is enabled and no loading
    /// window is visible.
    /// </summary>
    private float _spawnTimer;

    /// <summary>
    /// Each wave picks one of these paths at random. If the array is empty, the units get no
    /// waypoint orders.
    /// </summary>
    public Path[] TargetPaths;

    public bool IsAttackMove;

    /// <summary>
    /// When true, a new wave may only spawn once every unit from earlier waves is gone.
    /// </summary>
    public bool IsLimited;
    /// <summary>
    /// When true, the building scan is skipped and only the faction's default unit is used.
    /// </summary>
    public bool SingleUnitTypeOnly;

    public Entity_Unit defaultMikaUnit;
    public Entity_Unit defaultCharUnit;
    public Entity_Unit defaultSageUnit;

    private System.Random rnd = new System.Random();
    /// <summary>
    /// Reused by each wave. Being a set, it holds each unit type once, so every type has the same
    /// chance however many buildings offer it.
    /// </summary>
    private HashSet<Entity_Unit> _possibleUnits = new HashSet<Entity_Unit>();

    /// <summary>
    /// Static registry of spawners, shared by all instances and used by ResetSpawners.
    /// </summary>
    private static List<CampaignUnitSpawner> _allSpawners = new List<CampaignUnitSpawner>();


    /// <summary>
    /// Becomes true once the first wave has spawned.
    /// </summary>
    private bool _running;

    /// <summary>
    /// When 0 or greater, expansion settings are read from the AI with this controller ID instead
    /// of from the owner.
    /// </summary>
    public int watchControllerID = -1;

    /// <summary>
    /// Set to a 1.5 s wait in Initialize and placed between spawned units.
    /// </summary>
    private WaitForSeconds _waiter;
    private AI_Expansion_Build ownerExpansionBuild;

    /// <summary>
    /// Filled only when IsLimited is true. Destroyed units compare equal to null and are pruned in
    /// Update.
    /// </summary>
    private List<BaseEntity> _spawnedEntities = new List<BaseEntity>();
    private bool _canSpawnNewUnits = true;

    private bool _initialized;

    /// <summary>
    /// Building types already scanned in the current wave, so only the first building of each type
    /// is examined.
    /// </summary>
    private List<BuildingEntityType> _encounteredBuildingTypes = new List<BuildingEntityType>();


    public override void ExecuteAction()
    {
        IsEnabled = !IsEnabled;
    }

    private void OnDestroy()
    {
        if (_allSpawners.Contains(this))
        {
            _allSpawners.Remove(this);
        }
    }

    /// <summary>
    /// NextDouble returns a value in [0, 1). For example, with min 10, max 20 and a draw of 0.25,
    /// the interval is 10 + 0.25 * 10 = 12.5 s.
    /// </summary>
    private float GetRandomSpawnInterval()
    {
        float diff = SpawnTimeMax - SpawnTimeMin;
        float randomness = (float)rnd.NextDouble();

        return SpawnTimeMin + (randomness * diff);
    }

    private void Initialize()
    {
        WarpartyPlayer owner = GetOwner();
        AIPlayer ai = owner.GetComponent<AIPlayer>();
        // An owner without an AIPlayer component makes the spawner remove itself.
        if (!ai)
        {
            Destroy(this);

            return;
        }

        _waiter = new WaitForSeconds(1.5f);

        // The early return leaves _initialized false, so Update calls Initialize again on the next
        // frame.
        if (ai.PlayerManager == null)
        {
            return;
        }

        if (watchControllerID >= 0)
        {
            // If several AIs match, the last match's settings are used.
            foreach (AIPlayer player in WarpartyPlayer.AllAi)
            {
                if (player.playerControllerId == watchControllerID && player.PlayerManager.GetSettings() != null)
                {
                    ownerExpansionBuild = player.PlayerManager.GetSettings().BuildExpansionSettings;
                }
            }
        }

        if (ownerExpansionBuild == null && ai.PlayerManager.GetSettings() != null)
        {
            ownerExpansionBuild = ai.PlayerManager.GetSettings().BuildExpansionSettings;
        }

        // Without expansion settings the spawner stays uninitialized and is retried each frame,
        // though it is still registered below.
        if (ownerExpansionBuild != null)
        {
            _initialized = true;
        }

        if (!_allSpawners.Contains(this))
        {
            _allSpawners.Add(this);
        }
    }

    /// <summary>
    /// Returns every registered spawner to its pre-start state. The next Update runs Initialize
    /// again, and the first wave waits for StartWait again. Spawned-unit tracking and IsEnabled are
    /// left as they are.
    /// </summary>
    public static void ResetSpawners()
    {
        foreach (CampaignUnitSpawner spawner in _allSpawners)
        {
            spawner._spawnTimer = 0.0f;
            spawner._running = false;
            spawner._waiter = null;
            spawner._initialized = false;
        }
    }

    private void Update()
    {
        if (!_initialized)
        {
            // The owner may not have joined yet, so initialization is put off.
            if (!GetOwner())
            {
                return;
            }

            Initialize();

            if (!_initialized)
            {
                return;
            }
        }

        if (IsEnabled && !WindowManager.Instance.IsLoadingWindowVisible)
        {
            _spawnTimer += Time.deltaTime;
        }

        // Unity objects that have been destroyed compare equal to null, which is what lets dead
        // units be pruned here.
        if (IsLimited)
        {
            // Clean up null entities
            for (int i = _spawnedEntities.Count - 1; i >= 0; i--)
            {
                if (_spawnedEntities[i] == null)
                {
                    _spawnedEntities.RemoveAt(i);
                }
            }

            // Allow respawning once all entities are dead
            if (_spawnedEntities.Count <= 0)
            {
                _canSpawnNewUnits = true;
            }
            else
            {
                _canSpawnNewUnits = false;
            }
        }

        // Wait until first period has passed to allow walls, etc. to be setup
        if (!_running && _spawnTimer >= StartWait && _canSpawnNewUnits && IsEnabled)
        {
            _running = true;

            Spawn();
        }
        else if (_running && _spawnTimer >= _currentSpawnInterval && ownerExpansionBuild != null && _canSpawnNewUnits)
        {
            Spawn();
        }
    }


    //Spawn a set number of units from the buildings the player possesses
    [ContextMenu("Execute Spawn")]
    private void Spawn()
    {
        // Reset timer
        _spawnTimer = 0.0f;

        // Randomize interval
        _currentSpawnInterval = GetRandomSpawnInterval();

        // Randomize number of units that spawn
        int amountOfUnitsToSpawn = rnd.Next(MinAmount, MaxAmount);

        // The set is cleared and a copy is handed to the coroutine through ToList, so the next
        // wave's clear cannot change a coroutine that is still running.
        _possibleUnits.Clear();

        // We don't want to spawn anything other than default units
        if (!SingleUnitTypeOnly)
        {
            // Retrieve all possible buildings that can be constructed
            List<EntityBuildingComponent> playerOwnedBuildings = ownerExpansionBuild.GetAllBuildings();

            _encounteredBuildingTypes.Clear();

            foreach (EntityBuildingComponent building in playerOwnedBuildings)
            {
                if (_encounteredBuildingTypes.Contains(building.oEntity.BuildingEntityType))
                {
                    continue;
                }

                _encounteredBuildingTypes.Add(building.oEntity.BuildingEntityType);

                EntityConstructionAbilityCollectionComponent abilityCollection = building.oEntity.AbilityCollection;
                if (!abilityCollection)
                {
                    // No abilities, skip
                    continue;
                }

                foreach (BaseConstructionAbility ability in abilityCollection.aAbilityDescriptions)
                {
                    bool canAccess;
                    // Only the canAccess output is used; the return value is ignored.
                    ability.CanStartConstruction(GetOwner(), null, out canAccess);
                    // Only unit types that are not ET_Generic and that fall inside the
                    // spawnable-military-unit bitmask are added.
                    if (canAccess && ability.UnitEntityType != UnitEntityType.ET_Generic && Utility.CompareSourceToBitmask(ability.UnitEntityType, UnitEntityType.ET_AllSpawnableMilitaryUnits))
                    {
                        if (ability is ConstructionAbility_Unit unitAbility)
                        {
                            _possibleUnits.Add(unitAbility.oUnitToConstruct);
                        }
                    }
                }
            }
        }

        // Default to the faction's default unit if no other units are available
        if (_possibleUnits.Count == 0 && GetOwner())
        {
            switch (GetOwner().GetFactionType())
            {
                case FactionType.FT_Mika:
                    _possibleUnits.Add(defaultMikaUnit);
                    break;
                case FactionType.FT_Char:
                    _possibleUnits.Add(defaultCharUnit);
                    break;
                case FactionType.FT_Sage:
                    _possibleUnits.Add(defaultSageUnit);
                    break;
                default:
                    break;
            }
        }

        // Do actual unit spawning
        StartCoroutine(SpawnUnits(amountOfUnitsToSpawn, _possibleUnits.ToList()));
    }


    private IEnumerator SpawnUnits(int amount, List<Entity_Unit> possibilities)
    {
        Debug.Log($"Spawning {amount} units from campaign spawner");
        // With no candidate types, no units spawn and no unlock coroutine starts.
        if (possibilities.Count < 1)
        {
            yield break;
        }

        // Pick random path
        Path path = TargetPaths.Length > 0 ? TargetPaths[rnd.Next(TargetPaths.Length)] : new Path() { wayPoints = new List<Transform>() };
        WarpartyPlayer owner = GetOwner();
        if (!owner)
        {
            // Losing the owner sends the spawner back through Initialize on a later Update.
            _initialized = false;

            yield break;
        }

        List<EntityAiBehaviour> spawned = new List<EntityAiBehaviour>();
        for (int i = 0; i < amount; i++)
        {
            // Get random possibility unit from our pick
            if (possibilities.Count == 0)
            {
                break;
            }
            // Picks a type uniformly. A null prefab is skipped, but it still uses up one of the
            // amount.
            Entity_Unit toSpawn = possibilities[rnd.Next(possibilities.Count)];
            if (!toSpawn)
            {
                continue;
            }

            // Spawn a random unit type at our position
            Entity_Unit spawnedMilitaryUnit = Utility.CreateEntity<Entity_Unit>(transform.position, Quaternion.identity, toSpawn, owner, null, true);

            // Recorded before the AI check, so limited waves also track units that are destroyed
            // just below.
            if (IsLimited)
            {
                _spawnedEntities.Add(spawnedMilitaryUnit);
            }

            // Units without AI behaviour get no orders and no wait, so the next unit spawns at
            // once.
            if (!spawnedMilitaryUnit.HasAIBehaviour)
            {
                Destroy(spawnedMilitaryUnit);
            }
            else
            {
                EntityAiBehaviour behaviour = spawnedMilitaryUnit.AIBehaviour;

                if (GameState.campaignMode && GetOwner() && GetOwner().GetComponent<AIPlayer>())
                {
                    if (LobbySettingsHook.CampaignDifficulty == AI_PlayerManager.DifficultyLevel.HARD_AI || LobbySettingsHook.CampaignDifficulty == AI_PlayerManager.DifficultyLevel.VERY_HARD_AI)
                    {
                        // For example, a max health of 115 becomes (ushort)132.25 = 132 on HARD. A
                        // damage of 15 becomes 18 on VERY_HARD.
                        float increaseValue = LobbySettingsHook.CampaignDifficulty == AI_PlayerManager.DifficultyLevel.HARD_AI ? HARD_MODE_INCREASE : VERY_HARD_MODE_INCREASE;
                        if (spawnedMilitaryUnit.HasHealthComponent)
                        {
                            spawnedMilitaryUnit.HealthComponent.SetMaxHealth((ushort)(spawnedMilitaryUnit.HealthComponent.MaxHealth * increaseValue));
                            // Refills health to the raised maximum.
                            spawnedMilitaryUnit.HealthComponent.SetHealth(spawnedMilitaryUnit.HealthComponent.MaxHealth);
                        }

                        if (spawnedMilitaryUnit.WeaponComponent)
                        {
                            spawnedMilitaryUnit.WeaponComponent.SetDamage((ushort)(spawnedMilitaryUnit.WeaponComponent.fDamage * increaseValue));
                        }
                    }
                }

                // Waypoints are issued in list order, one command for each.
                foreach (Transform wayPoint in path.wayPoints)
                {
                    behaviour.HandleWayPointClickCommand(wayPoint.position, null, IsAttackMove, false, false, null);
                }

                // Stays locked until FreeAttackSecondsDelay clears it, 20 s after the wave
                // finishes.
                behaviour.LockAttackSequence = true;
                spawned.Add(behaviour);

                // The 1.5 s wait comes only after units that have AI behaviour.
                yield return _waiter;
            }
        }

        StartCoroutine(FreeAttackSecondsDelay(20, spawned));
    }

    /// <summary>
    /// Returns the first player whose controller ID matches. If that player is the local player,
    /// the spawner destroys itself, but Destroy is deferred to the end of the frame, so the player
    /// is still returned.
    /// </summary>
    private WarpartyPlayer GetOwner()
    {
        foreach (WarpartyPlayer player in WarpartyPlayer.AllGamePlayers)
        {
            if (player.playerControllerId == ownerControllerID)
            {
                if (player == WarpartyPlayer.Local)
                {
                    Destroy(this);
                }

                return player;
            }
        }

        return null;
    }

    private IEnumerator FreeAttackSecondsDelay(float delay, List<EntityAiBehaviour> units)
	{
        yield return new WaitForSeconds(delay);

        foreach (EntityAiBehaviour unit in units)
		{
            unit.LockAttackSequence = false;
		}
	}
}
