using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Military brain of an AI player (the Sage faction has its own subclass). On each combat turn it
/// looks at the enemies it can see, defends its buildings first, pulls back a beaten army, clears
/// the monsters guarding resource patches, and otherwise sends its attack parties at enemy
/// buildings or its shrine parties at the shrines, using unit abilities along the way.
/// </summary>
public class AI_CombatManager
{
    #region PROTECTED

    protected AIPlayer _player;
    protected AI_PlayerManager.AISettings _settings;
    protected AI_Expansion_CreateUnits _units;

    /// <summary>
    /// Enemy-owned attackers standing near one of this player's buildings.
    /// </summary>
    protected List<BaseEntity> _playerOwnedEnemiesWithinRangeOfBuilding = new List<BaseEntity>();

    /// <summary>
    /// Enemy-owned entities this player can see through the fog of war.
    /// </summary>
    protected List<BaseEntity> _playerOwnedEnemiesWithinVision = new List<BaseEntity>();

    protected bool _retreating = false;
    protected float _waitAfterRetreatTimer = 0f;
    /// <summary>
    /// Seconds a retreat lasts before the army may attack again.
    /// </summary>
    protected float _waitAfterRetreatTime = 15f;

    protected List<BaseEntity> _unitAbilityList = new List<BaseEntity>();
    protected int _currentPositionInList = 0;
    protected int _amountOfAbilitiesToUsePerUpdate = 3;

    /// <summary>
    /// Range around a building (when MaxDistanceFromBaseToDefend is not set), around a resource
    /// patch and around a target that counts as "near".
    /// </summary>
    protected float _checkingRange = 20f;

    /// <summary>
    /// Army population when the current attack was sent; a retreat is called when too much of it
    /// is lost (MilitarySettings.UsesPopulationSettings).
    /// </summary>
    protected int _armyPopulationAtAttackStart = 0;

    /// <summary>
    /// Time of the last change of the random attack location.
    /// </summary>
    protected float _lastRandomPositionTime = float.MinValue;
    protected Vector3 _currentRandomAttackPosition;

    /// <summary>
    /// Units that got an order on this combat turn. A unit can sit in a hunting, an attack and a
    /// shrine party at once; the first order it gets on a turn stands.
    /// </summary>
    protected HashSet<BaseEntity> _orderedThisTurn = new HashSet<BaseEntity>();

    #endregion

    #region PUBLIC

    public List<List<BaseEntity>> AttackParties = new List<List<BaseEntity>>();
    public List<List<BaseEntity>> ShrineAttackParties = new List<List<BaseEntity>>();
    public List<List<BaseEntity>> HuntingParties = new List<List<BaseEntity>>();

    /// <summary>
    /// True while an attack was sent on the latest combat turn; the power managers only cast
    /// offensive powers then.
    /// </summary>
    public bool IsAttacking { get; protected set; }

    #endregion

    #region INIT AND UPDATE

    public virtual void Initialize(AI_PlayerManager.AISettings settings, AIPlayer player)
    {
        _settings = settings;
        _player = player;
        _units = settings.UnitExpansionSettings;

        IsAttacking = false;
        _retreating = false;
        _waitAfterRetreatTimer = 0f;
        _armyPopulationAtAttackStart = 0;
        _lastRandomPositionTime = float.MinValue;

        _playerOwnedEnemiesWithinRangeOfBuilding.Clear();
        _playerOwnedEnemiesWithinVision.Clear();

        _unitAbilityList = _units.GetAllCombatUnitsWithAbilities();
        _currentPositionInList = 0;

        AttackParties = _units.AttackPartyGroups;
        ShrineAttackParties = _units.ShrineCapturePartyGroups;
        HuntingParties = _units.HunterPartyGroups;

        if (_settings.ShrineSettings.ShrineLocations == null)
        {
            _settings.ShrineSettings.ShrineLocations = new List<ShrineCaptureLogic>();
        }
        RefreshShrineLocations();

        _settings.MilitarySettings.EnemySettlements.Clear();
        _settings.MilitarySettings.AttackLocationsList.Clear();
        List<WarpartyPlayer> allPlayers = WarpartyPlayer.All ?? new List<WarpartyPlayer>();
        foreach (WarpartyPlayer other in allPlayers)
        {
            if (other == null || other == _player || other.iTeamID == _player.iTeamID || other.oSpawnpoint == null)
                continue;

            _settings.MilitarySettings.AttackLocationsList.Add(other.oSpawnpoint.transform.position);
        }
    }

    /// <summary>
    /// One combat turn.
    /// </summary>
    public virtual void Update()
    {
        IsAttacking = false;
        FindAllVisibleEnemies();

        if (_playerOwnedEnemiesWithinRangeOfBuilding.Count > 0)
        {
            HandleDefensiveAction();
            HandleAbilitiesForUnits();
            return;
        }

        if (_retreating)
        {
            HandleAbilitiesForUnits();
            if (_waitAfterRetreatTimer + _waitAfterRetreatTime < Time.time)
            {
                _retreating = false;
            }
            return;
        }

        if (_settings.MilitarySettings.CanRetreat && HandleRetreat())
        {
            _retreating = true;
            _waitAfterRetreatTimer = Time.time;
            return;
        }

        _settings.ThinkSettings.IsStressThinking = false;

        if (!_settings.MilitarySettings.CanOnlyDefendBase)
        {
            HandleHunting();

            if (!HandleAttack())
            {
                HandleShrineCapture();
            }
        }

        HandleAbilitiesForUnits();
    }

    /// <summary>
    /// The enemy-owned entities this player saw on the latest combat turn.
    /// </summary>
    public List<BaseEntity> GetEntitiesInSight()
    {
        return _playerOwnedEnemiesWithinVision;
    }

    #endregion

    #region SCOUTING

    /// <summary>
    /// Sorts the known enemies into the ones this player can see and the attackers near its
    /// buildings. Also brings the shrine targets and the list of resource patches free of monsters
    /// up to date, as together they are the picture of the map this turn works from, and starts a
    /// new turn of orders.
    /// </summary>
    protected void FindAllVisibleEnemies()
    {
        _playerOwnedEnemiesWithinVision.Clear();
        _playerOwnedEnemiesWithinRangeOfBuilding.Clear();
        _orderedThisTurn.Clear();

        RefreshShrineLocations();
        UpdateClearedResourcePatches();

        if (_player == null || _player.PlayerManager == null)
            return;

        List<EntityBuildingComponent> ownBuildings = LevelCollectionManager.Instance != null
            ? LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityBuildingComponent>(_player)
            : new List<EntityBuildingComponent>();

        float defendRange = _settings.MilitarySettings.MaxDistanceFromBaseToDefend > 0f
            ? _settings.MilitarySettings.MaxDistanceFromBaseToDefend
            : _checkingRange;

        List<BaseEntity> enemySettlements = _settings.MilitarySettings.EnemySettlements;
        enemySettlements.RemoveAll(settlement => !IsAlive(settlement));

        foreach (BaseEntity enemy in _player.PlayerManager.Enemies)
        {
            if (!IsAlive(enemy) || !enemy.HasOwner || enemy.IsAllied(_player))
                continue;

            if (!Utility.IsPointVisibleForPlayer(enemy.transform.position, enemy.Radius, _player))
                continue;

            _playerOwnedEnemiesWithinVision.Add(enemy);

            if (enemy.BuildingEntityType == BuildingEntityType.ET_Settlement && !enemySettlements.Contains(enemy))
            {
                enemySettlements.Add(enemy);
            }

            // Only things that fight are a threat to the base.
            bool isAttacker = enemy.UnitEntityType != UnitEntityType.ET_None || enemy.HasWeaponComponent;
            if (!isAttacker)
                continue;

            foreach (EntityBuildingComponent building in ownBuildings)
            {
                if (building != null && enemy.DistanceToEntity(building.oEntity) < defendRange)
                {
                    _playerOwnedEnemiesWithinRangeOfBuilding.Add(enemy);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// The shrines this AI goes for: the AmountOfShrinesToCapture shrines nearest its spawn point
    /// (none when it is 0, which campaign scripts use to switch shrine capture off).
    /// </summary>
    protected void RefreshShrineLocations()
    {
        List<ShrineCaptureLogic> shrineLocations = _settings.ShrineSettings.ShrineLocations;
        shrineLocations.Clear();

        int amount = _settings.ShrineSettings.AmountOfShrinesToCapture;
        if (amount <= 0 || LevelCollectionManager.Instance == null)
            return;

        List<ShrineCaptureLogic> shrines = new List<ShrineCaptureLogic>(LevelCollectionManager.Instance.GetAllComponents<ShrineCaptureLogic>());
        shrines.RemoveAll(shrine => shrine == null);

        Vector3 home = GetHomePosition();
        shrines.Sort((a, b) => Vector3.Distance(a.transform.position, home).CompareTo(Vector3.Distance(b.transform.position, home)));

        for (int i = 0; i < shrines.Count && i < amount; i++)
        {
            shrineLocations.Add(shrines[i]);
        }
    }

    #endregion

    #region DEFENCE AND RETREAT

    /// <summary>
    /// Sends every fighting unit at the nearest attacker near the base, and makes the AI think at
    /// its stress speed while it defends.
    /// </summary>
    protected void HandleDefensiveAction()
    {
        _settings.ThinkSettings.IsStressThinking = true;

        foreach (BaseEntity unit in GetLivingCombatUnits())
        {
            if (IsFighting(unit))
                continue;

            BaseEntity nearest = FindNearest(unit.transform.position, _playerOwnedEnemiesWithinRangeOfBuilding);
            if (nearest == null)
                continue;

            if (_settings.MilitarySettings.CanOnlyDefendBase && _settings.MilitarySettings.MaxDistanceFromBaseToDefend > 0f &&
                Vector3.Distance(nearest.transform.position, GetHomePosition()) > _settings.MilitarySettings.MaxDistanceFromBaseToDefend)
                continue;

            OrderAttack(unit, nearest);
        }
    }

    /// <summary>
    /// Decides whether the army should pull back: it lost more than the allowed share of the
    /// population it attacked with, or the enemies it sees are clearly stronger than it. When it
    /// pulls back, every fighting unit walks home. Returns true when a retreat was ordered.
    /// </summary>
    protected bool HandleRetreat()
    {
        List<BaseEntity> army = GetLivingCombatUnits();
        if (army.Count == 0)
            return false;

        int armyPopulation = GetPopulation(army);
        bool retreat = false;

        if (_settings.MilitarySettings.UsesPopulationSettings && _armyPopulationAtAttackStart > 0 &&
            armyPopulation + _settings.MilitarySettings.PopulationIncreaseValueToKeepAttacking < _armyPopulationAtAttackStart)
        {
            retreat = true;
        }

        if (!retreat)
        {
            float ownStrength = GetStrength(army);
            float enemyStrength = 0f;

            // Only enemies near the army matter for this fight.
            foreach (BaseEntity enemy in _playerOwnedEnemiesWithinVision)
            {
                // Buildings and towers are what an attack goes for, not a reason to run.
                if (enemy.UnitEntityType == UnitEntityType.ET_None)
                    continue;

                BaseEntity nearestOwn = FindNearest(enemy.transform.position, army);
                if (nearestOwn != null && nearestOwn.DistanceToEntity(enemy) < _checkingRange * 2f)
                {
                    enemyStrength += GetStrength(enemy);
                }
            }

            retreat = enemyStrength > 0f && ownStrength * 2f < enemyStrength;
        }

        if (!retreat)
            return false;

        Vector3 home = GetHomePosition();
        foreach (BaseEntity unit in army)
        {
            OrderMove(unit, home);
        }

        _armyPopulationAtAttackStart = 0;
        return true;
    }

    #endregion

    #region ATTACK

    /// <summary>
    /// When the army is larger than MinimumAmountOfUnitsToAttack, sends the attack parties at the
    /// enemy buildings (or, when none is known yet, at the enemy spawn points). Returns true when
    /// an attack was sent.
    /// </summary>
    protected virtual bool HandleAttack()
    {
        if (!_settings.MilitarySettings.CanAttack)
            return false;

        List<BaseEntity> army = GetLivingCombatUnits();
        if (_settings.MilitarySettings.MinimumAmountOfUnitsToAttack >= army.Count)
            return false;

        AttackParties = _units.AttackPartyGroups;

        List<BaseEntity> targets = new List<BaseEntity>();
        foreach (BaseEntity enemy in _player.PlayerManager.Enemies)
        {
            if (!IsAlive(enemy) || !enemy.HasOwner || enemy.IsAllied(_player))
                continue;

            // In a campaign the AI leaves alone what belongs to the local player's allies.
            if (GameState.campaignMode && enemy.IsAllied(WarpartyPlayer.Local) && enemy.GetOwner() != WarpartyPlayer.Local)
                continue;

            if (Utility.CompareSourceToBitmask(enemy.BuildingEntityType, BuildingEntityType.ET_AllBuildings))
            {
                targets.Add(enemy);
            }
        }

        IsAttacking = true;
        if (_armyPopulationAtAttackStart <= 0)
        {
            _armyPopulationAtAttackStart = GetPopulation(army);
        }

        if (targets.Count > 0)
        {
            SendAttackParties(AttackParties, targets, _settings.MilitarySettings.AttackPartySize);
            return true;
        }

        List<Vector3> locations = GetRandomAttackLocations();
        if (locations.Count > 0)
        {
            SendAttackParties(AttackParties, locations, _settings.MilitarySettings.AttackPartySize, false);
            return true;
        }

        IsAttacking = false;
        return false;
    }

    /// <summary>
    /// Sends the shrine parties to the shrines this team does not hold yet. Returns true when a
    /// party was sent.
    /// </summary>
    protected bool HandleShrineCapture()
    {
        List<Vector3> locations = new List<Vector3>();
        foreach (ShrineCaptureLogic shrine in _settings.ShrineSettings.ShrineLocations)
        {
            if (shrine == null)
                continue;

            WarpartyPlayer shrineOwner = shrine.GetCurrentOwner();
            if (shrineOwner == null || shrineOwner.iTeamID != _player.iTeamID ||
                shrine.GetCaptureState() != ShrineCaptureLogic.CaptureState.CS_Captured)
            {
                locations.Add(shrine.transform.position);
            }
        }

        if (locations.Count == 0)
            return false;

        ShrineAttackParties = _units.ShrineCapturePartyGroups;
        SendAttackParties(ShrineAttackParties, locations, Mathf.Max(1, _settings.MilitarySettings.ShrineAttackPartySize), true);
        return true;
    }

    /// <summary>
    /// Sends each party that has at least partySize living members (at most AmountOfAttackParties
    /// parties) at the target nearest to the party. Members already fighting keep fighting.
    /// </summary>
    protected void SendAttackParties(List<List<BaseEntity>> parties, List<BaseEntity> targets, int partySize)
    {
        if (parties == null || targets == null)
            return;

        List<BaseEntity> livingTargets = targets.FindAll(IsAlive);
        if (livingTargets.Count == 0)
            return;

        int sent = 0;
        int maxParties = _settings.MilitarySettings.AmountOfAttackParties > 0 ? _settings.MilitarySettings.AmountOfAttackParties : parties.Count;

        foreach (List<BaseEntity> party in parties)
        {
            if (sent >= maxParties)
                break;

            List<BaseEntity> members = GetLivingMembers(party);
            if (members.Count == 0 || members.Count < partySize)
                continue;

            BaseEntity target = FindNearest(GetAveragePosition(members), livingTargets);
            if (target == null)
                continue;

            foreach (BaseEntity member in members)
            {
                if (IsFighting(member) || _orderedThisTurn.Contains(member))
                    continue;

                if (IsAlreadyHeadingTo(member, target, target.transform.position))
                {
                    _orderedThisTurn.Add(member);
                    continue;
                }

                OrderAttack(member, target);
            }
            sent++;
        }
    }

    /// <summary>
    /// Sends each party that has at least partySize living members to one of the locations: party
    /// i goes to location i (wrapping around). Shrine parties stop on the shrine to capture it;
    /// attack parties attack-move there. Members already fighting keep fighting.
    /// </summary>
    protected void SendAttackParties(List<List<BaseEntity>> parties, List<Vector3> locations, int partySize, bool shrineParty)
    {
        if (parties == null || locations == null || locations.Count == 0)
            return;

        int sent = 0;
        int maxParties = shrineParty ? parties.Count
            : (_settings.MilitarySettings.AmountOfAttackParties > 0 ? _settings.MilitarySettings.AmountOfAttackParties : parties.Count);

        for (int i = 0; i < parties.Count && sent < maxParties; i++)
        {
            List<BaseEntity> members = GetLivingMembers(parties[i]);
            if (members.Count == 0 || members.Count < partySize)
                continue;

            Vector3 location = locations[sent % locations.Count];

            foreach (BaseEntity member in members)
            {
                if (IsFighting(member) || _orderedThisTurn.Contains(member))
                    continue;

                // Already on the way, or (for a shrine party) already standing on the shrine.
                if (IsAlreadyHeadingTo(member, null, location) ||
                    (shrineParty && member.DistanceToPoint(location) < _checkingRange * 0.5f))
                {
                    _orderedThisTurn.Add(member);
                    continue;
                }

                OrderAttackMove(member, location);
            }
            sent++;
        }
    }

    /// <summary>
    /// The enemy spawn points, or, when those are unknown, a point near one of them that changes
    /// every TimeToTakeNewRandomPosition seconds.
    /// </summary>
    protected List<Vector3> GetRandomAttackLocations()
    {
        List<Vector3> locations = new List<Vector3>();
        List<Vector3> known = _settings.MilitarySettings.AttackLocationsList;
        if (known.Count == 0)
            return locations;

        float interval = _settings.MilitarySettings.TimeToTakeNewRandomPosition;
        if (interval <= 0f)
        {
            locations.AddRange(known);
            return locations;
        }

        if (_lastRandomPositionTime + interval < Time.time)
        {
            _lastRandomPositionTime = Time.time;
            Vector3 basePoint = known[Random.Range(0, known.Count)];
            _currentRandomAttackPosition = Utility.GenerateRandomPointOnNavmesh(basePoint, 0f, _checkingRange, 20, 2f);
        }

        locations.Add(_currentRandomAttackPosition);
        return locations;
    }

    #endregion

    #region HUNTING

    /// <summary>
    /// Marks resource patches as cleared for the economy manager once no wild monster guards
    /// them; the economy only sends workers to cleared patches.
    /// </summary>
    protected void UpdateClearedResourcePatches()
    {
        if (LevelCollectionManager.Instance == null)
            return;

        // The grid answers nothing before the level has finished loading, which would make every
        // patch look free. (The manager is looked up rather than taken from Instance, which would
        // create one.)
        WarpartyPUNGameSettingsManager settingsManager = Object.FindObjectOfType<WarpartyPUNGameSettingsManager>();
        if (settingsManager == null || !settingsManager.FinishedLoading)
            return;

        AI_EconomyManager economy = _settings.EconomySettings.GetEconomyManager(_player.GetFactionType());
        if (economy == null)
            return;

        foreach (EntityCrystalGatherComponent crystal in LevelCollectionManager.Instance.GetAllComponents<EntityCrystalGatherComponent>())
        {
            if (crystal == null || economy.ClearedCrystalPatches.Contains(crystal))
                continue;

            if (GetGuards(crystal.transform.position).Count == 0)
            {
                economy.ClearedCrystalPatches.Add(crystal);
            }
        }

        foreach (EntityFoodGatherComponent food in LevelCollectionManager.Instance.GetAllComponents<EntityFoodGatherComponent>())
        {
            if (food == null || food.oEntity.BuildingEntityType != BuildingEntityType.ET_BerryBush || economy.ClearedBerryPatches.Contains(food))
                continue;

            if (GetGuards(food.transform.position).Count == 0)
            {
                economy.ClearedBerryPatches.Add(food);
            }
        }
    }

    /// <summary>
    /// Sends the hunting parties at the monsters guarding the resource patches nearest home (at
    /// most ResourcePatchesToClear patches, one party per patch).
    /// </summary>
    protected void HandleHunting()
    {
        if (!_settings.MilitarySettings.CanHunt || LevelCollectionManager.Instance == null)
            return;

        Vector3 home = GetHomePosition();
        List<BaseEntityComponent> guardedPatches = new List<BaseEntityComponent>();

        foreach (EntityCrystalGatherComponent crystal in LevelCollectionManager.Instance.GetAllComponents<EntityCrystalGatherComponent>())
        {
            if (crystal != null && GetGuards(crystal.transform.position).Count > 0)
                guardedPatches.Add(crystal);
        }
        foreach (EntityFoodGatherComponent food in LevelCollectionManager.Instance.GetAllComponents<EntityFoodGatherComponent>())
        {
            if (food != null && food.oEntity.BuildingEntityType == BuildingEntityType.ET_BerryBush && GetGuards(food.transform.position).Count > 0)
                guardedPatches.Add(food);
        }

        if (guardedPatches.Count == 0)
            return;

        guardedPatches.Sort((a, b) => Vector3.Distance(a.transform.position, home).CompareTo(Vector3.Distance(b.transform.position, home)));

        int patchesToClear = Mathf.Max(1, _settings.MilitarySettings.ResourcePatchesToClear);
        int maxParties = _settings.MilitarySettings.AmountOfHuntingParties > 0 ? _settings.MilitarySettings.AmountOfHuntingParties : _units.HunterPartyGroups.Count;
        HuntingParties = _units.HunterPartyGroups;

        int patchIndex = 0;
        int sent = 0;
        foreach (List<BaseEntity> party in HuntingParties)
        {
            if (sent >= maxParties || patchIndex >= patchesToClear || patchIndex >= guardedPatches.Count)
                break;

            List<BaseEntity> members = GetLivingMembers(party);
            if (members.Count == 0 || members.Count < _settings.MilitarySettings.HuntingPartySize)
                continue;

            List<BaseEntity> guards = GetGuards(guardedPatches[patchIndex].transform.position);
            foreach (BaseEntity member in members)
            {
                if (IsFighting(member))
                    continue;

                BaseEntity guard = FindNearest(member.transform.position, guards);
                if (guard == null)
                    continue;

                if (IsAlreadyHeadingTo(member, guard, guard.transform.position))
                {
                    // Keeps its hunt; no other party takes it this turn.
                    _orderedThisTurn.Add(member);
                }
                else
                {
                    OrderAttack(member, guard);
                }
            }

            patchIndex++;
            sent++;
        }
    }

    /// <summary>
    /// The living wild monsters within _checkingRange of a point.
    /// </summary>
    protected List<BaseEntity> GetGuards(Vector3 position)
    {
        // The grid returns a shared list, so it is copied before anything else searches.
        List<BaseEntity> found = new List<BaseEntity>(GridSystem.FindAllNPCUnitsWithinRangeOfPosition((int)(position.x / GlobalConstants.GRID_CELL_SIZE), (int)(position.z / GlobalConstants.GRID_CELL_SIZE), _checkingRange));

        List<BaseEntity> guards = new List<BaseEntity>();
        foreach (BaseEntity entity in found)
        {
            if (!IsAlive(entity) || entity.HasOwner || !entity.HasHealthComponent)
                continue;

            if (entity.UnitEntityType != UnitEntityType.ET_All_NpcEnemies && entity.DinoType == DinoType.DT_None)
                continue;

            if (entity.DistanceToPoint(position) <= _checkingRange)
                guards.Add(entity);
        }
        return guards;
    }

    #endregion

    #region ABILITIES

    /// <summary>
    /// Walks the units with abilities, a few per turn, and uses each ready ability on the enemies
    /// in sight: an instant ability when an enemy is within its range, a targeted one on the
    /// nearest enemy in range, a placed one on a group of at least three enemies.
    /// </summary>
    public virtual void HandleAbilitiesForUnits()
    {
        int usedAbilities = 0;

        while (_currentPositionInList < _unitAbilityList.Count)
        {
            BaseEntity unit = _unitAbilityList[_currentPositionInList];
            _currentPositionInList++;

            if (IsAlive(unit) && unit.HasActiveAbility && !unit.ActiveAbility.IsOnCooldown && TryUseAbility(unit))
            {
                usedAbilities++;
                if (usedAbilities >= _amountOfAbilitiesToUsePerUpdate)
                    return;
            }
        }

        _unitAbilityList = _units.GetAllCombatUnitsWithAbilities();
        _currentPositionInList = 0;
    }

    private bool TryUseAbility(BaseEntity unit)
    {
        UnitActiveAbility ability = unit.ActiveAbility;
        float range = ability.AbilityRange + unit.Radius;

        if (ability.IsFriendlyAbility)
        {
            // Friendly abilities help in a fight: used when the unit itself is fighting.
            if (IsFighting(unit))
            {
                if (ability.IsTargetable)
                    ability.UseAbility(unit);
                else if (ability.IsPlaceable)
                    ability.UseAbility(unit.transform.position);
                else
                    ability.UseAbility();
                return true;
            }
            return false;
        }

        List<BaseEntity> enemiesInRange = new List<BaseEntity>();
        foreach (BaseEntity enemy in _playerOwnedEnemiesWithinVision)
        {
            if (IsAlive(enemy) && unit.DistanceToEntity(enemy) <= range)
                enemiesInRange.Add(enemy);
        }

        if (enemiesInRange.Count == 0)
            return false;

        if (ability.IsTargetable)
        {
            ability.UseAbility(FindNearest(unit.transform.position, enemiesInRange));
            return true;
        }

        if (ability.IsPlaceable)
        {
            if (enemiesInRange.Count < 3)
                return false;

            ability.UseAbility(GetAveragePosition(enemiesInRange));
            return true;
        }

        ability.UseAbility();
        return true;
    }

    #endregion

    #region HELPERS

    protected static bool IsAlive(BaseEntity entity)
    {
        if (entity == null || entity.bMarkedForCleanup)
            return false;

        if (entity.HasAnimatorHandler && entity.AnimatorHandler.IsDead)
            return false;

        if (entity.HasHealthComponent && entity.HealthComponent.GetHealth() <= 0f)
            return false;

        return true;
    }

    protected List<BaseEntity> GetLivingCombatUnits()
    {
        return GetLivingMembers(_units.GetAllCombatUnits());
    }

    protected static List<BaseEntity> GetLivingMembers(List<BaseEntity> party)
    {
        List<BaseEntity> members = new List<BaseEntity>();
        if (party == null)
            return members;

        foreach (BaseEntity member in party)
        {
            if (IsAlive(member) && member.HasAIBehaviour)
                members.Add(member);
        }
        return members;
    }

    protected static int GetPopulation(List<BaseEntity> units)
    {
        int population = 0;
        foreach (BaseEntity unit in units)
        {
            Entity_Unit entityUnit = unit.GetUnitEntity();
            population += entityUnit != null ? entityUnit.iUnitcost : 1;
        }
        return population;
    }

    protected static float GetStrength(List<BaseEntity> units)
    {
        float strength = 0f;
        foreach (BaseEntity unit in units)
        {
            strength += GetStrength(unit);
        }
        return strength;
    }

    /// <summary>
    /// A rough fighting value: remaining health, counting double for armed entities.
    /// </summary>
    protected static float GetStrength(BaseEntity unit)
    {
        float health = unit.HasHealthComponent ? unit.HealthComponent.GetHealth() : 1f;
        return unit.HasWeaponComponent ? health * 2f : health;
    }

    protected Vector3 GetHomePosition()
    {
        if (_player != null && _player.oSpawnpoint != null)
            return _player.oSpawnpoint.transform.position;

        return _player != null ? _player.transform.position : Vector3.zero;
    }

    protected static Vector3 GetAveragePosition(List<BaseEntity> entities)
    {
        if (entities.Count == 0)
            return Vector3.zero;

        Vector3 sum = Vector3.zero;
        foreach (BaseEntity entity in entities)
        {
            sum += entity.transform.position;
        }
        return sum / entities.Count;
    }

    protected static BaseEntity FindNearest(Vector3 position, List<BaseEntity> candidates)
    {
        BaseEntity nearest = null;
        float nearestDistance = float.MaxValue;
        foreach (BaseEntity candidate in candidates)
        {
            if (!IsAlive(candidate))
                continue;

            float distance = candidate.DistanceToPoint(position);
            if (distance < nearestDistance)
            {
                nearestDistance = distance;
                nearest = candidate;
            }
        }
        return nearest;
    }

    /// <summary>
    /// True while the unit is busy with a target of its own.
    /// </summary>
    protected static bool IsFighting(BaseEntity unit)
    {
        return unit.HasWarpartyBehaviour && IsAlive(unit.WarpartyBehaviour.ActionTarget);
    }

    /// <summary>
    /// True when the unit's last queued order already leads to this target or location.
    /// </summary>
    protected static bool IsAlreadyHeadingTo(BaseEntity unit, BaseEntity target, Vector3 location)
    {
        if (!unit.HasAIBehaviour || unit.AIBehaviour.AttackSequenceTargets == null || unit.AIBehaviour.AttackSequenceTargets.Count == 0)
            return false;

        EntityAiBehaviour.SequenceCommands last = unit.AIBehaviour.AttackSequenceTargets[unit.AIBehaviour.AttackSequenceTargets.Count - 1];
        if (target != null)
            return last.Target == target;

        return last.Target == null && Vector3.Distance(last.Position, location) < 5f;
    }

    /// <summary>
    /// True when the unit may get an order now: it has an AI and got none yet this turn.
    /// </summary>
    protected bool CanOrder(BaseEntity unit)
    {
        return unit != null && unit.HasAIBehaviour && !_orderedThisTurn.Contains(unit);
    }

    protected void OrderAttack(BaseEntity unit, BaseEntity target)
    {
        if (!CanOrder(unit) || target == null)
            return;

        _orderedThisTurn.Add(unit);
        unit.AIBehaviour.HandleClickCommand(target.transform.position, target, true, false, false);
    }

    protected void OrderAttackMove(BaseEntity unit, Vector3 location)
    {
        if (!CanOrder(unit))
            return;

        _orderedThisTurn.Add(unit);
        unit.AIBehaviour.HandleClickCommand(location, null, true, false, false);
    }

    protected void OrderMove(BaseEntity unit, Vector3 location)
    {
        if (!CanOrder(unit))
            return;

        _orderedThisTurn.Add(unit);
        unit.AIBehaviour.HandleClickCommand(location, null, false, false, false);
    }

    #endregion
}
