/*
 * Drives the combat decisions of a Sage-faction AI player each update. In order of priority it
 * defends when enemies are near its buildings, waits out a retreat, retreats, attacks buildings or
 * captures shrines, and otherwise falls back to the Sage chieftain's ability. Initialize snapshots
 * the level's unowned entities that have a DinoType into _npcUnits, which HandleSageAbility later
 * searches and prunes. The two ability loops share the inherited cursor _currentPositionInList
 * over _unitAbilityList, so a pass begun in one is continued by the other. The list is reloaded
 * only when a pass reaches its end. AveragedPosition here weights each grouped unit by its unit
 * cost rather than counting heads.
 */
using System.Collections.Generic;
using UnityEngine;

public class AI_CombatManagerSage : AI_CombatManager
{
    List<BaseEntity> _npcUnits = new List<BaseEntity>();

    public override void Initialize(AI_PlayerManager.AISettings settings, AIPlayer player)
    {
        base.Initialize(settings, player);

        // The list is filled only here. Entities that appear later are never added, and destroyed
        // ones are removed lazily by HandleSageAbility.
        foreach (var entity in LevelCollectionManager.Instance.aAllEntities)
        {
            if (!entity.HasOwner && entity.DinoType != DinoType.DT_None)
                _npcUnits.Add(entity);
        }
    }

    /// <summary>
    /// Above this many enemy warparty units, a single capture group's shrine parties use the
    /// configured shrine party size instead of 1.
    /// </summary>
    private const int MAX_AMOUNT_OF_ENEMY_UNITS = 15;
    int _enemyCount = 0;

    public override void Update()
    {
        // Counts every EntityAiBehaviourWarparty component not owned by this player, which feeds
        // the shrine party sizing in HandleAttack.
        _enemyCount = LevelCollectionManager.Instance.GetAllComponentsNotOwnedBy<EntityAiBehaviourWarparty>(_player)
            .Count;

        // Reset every update. Within this class only the building-attack branch of HandleAttack
        // sets it again. The power managers' PU_Applicable checks read IsAttacking from their
        // faction's combat manager.
        IsAttacking = false;
        FindAllVisibleEnemies();

        if (_playerOwnedEnemiesWithinRangeOfBuilding.Count > 0)
        {
            HandleDefensiveAction();
        }
        else if (_retreating)
        {
            HandleAbilitiesForUnits();

            // The retreat ends once _waitAfterRetreatTime seconds have passed since it began.
            // Until then, units only use their abilities.
            if (_waitAfterRetreatTimer + _waitAfterRetreatTime < Time.time)
            {
                _retreating = false;
            }
        }
        else
        {
            if (_settings.MilitarySettings.CanRetreat)
            {
                // A successful retreat ends the update, so no attack is issued in the same frame.
                if (HandleRetreat())
                {
                    _retreating = true;
                    _waitAfterRetreatTimer = Time.time;
                    return;
                }
            }

            _settings.ThinkSettings.IsStressThinking = false;
            // The chieftain ability is tried only on updates where no attack or shrine party was
            // sent.
            if (!HandleAttack())
            {
                CheckForSageAbilityUsage();
            }
        }
    }

    /// <summary>
    /// Returns true when a party was dispatched. With strictly more combat units than the
    /// configured minimum, it sends attack parties against enemy buildings. Otherwise it sends
    /// shrine capture parties to shrines this team does not fully hold.
    /// </summary>
    protected override bool HandleAttack()
    {
        var allUnits = _units.GetAllCombatUnits();

        if (_settings.MilitarySettings.MinimumAmountOfUnitsToAttack < allUnits.Count)
        {
            AttackParties = _settings.UnitExpansionSettings.AttackPartyGroups;

            List<BaseEntity> enemies = new List<BaseEntity>();
            foreach (var enemy in _player.PlayerManager.Enemies)
            {
                if (GameState.campaignMode)
                {
                    // In campaign mode, buildings allied to this player are skipped. Buildings
                    // allied to the local human player are also skipped, unless that player owns
                    // them.
                    if (enemy != null &&
                        !enemy.IsAllied(_player) &&
                        (!enemy.IsAllied(WarpartyPlayer.Local) || enemy.GetOwner() == WarpartyPlayer.Local) &&
                        Utility.CompareSourceToBitmask(enemy.BuildingEntityType, BuildingEntityType.ET_AllBuildings))
                    {
                        enemies.Add(enemy);
                    }
                }
                else
                {
                    if (enemy != null && Utility.CompareSourceToBitmask(enemy.BuildingEntityType, BuildingEntityType.ET_AllBuildings))
                        enemies.Add(enemy);
                }
            }

            IsAttacking = true;
            SendAttackParties(AttackParties, enemies, _settings.MilitarySettings.AttackPartySize);
            return true;
        }
        else
        {
            List<Vector3> locations = new List<Vector3>();
            foreach (var shrine in _settings.ShrineSettings.ShrineLocations)
            {
                // A shrine is a target if it has no owner, belongs to another team, or is owned by
                // this team but not in the captured state.
                if (shrine != null && (shrine.GetCurrentOwner() == null ||
                    shrine.GetCurrentOwner().iTeamID != _player.iTeamID ||
                    shrine.GetCaptureState() != ShrineCaptureLogic.CaptureState.CS_Captured))
                {
                    locations.Add(shrine.transform.position);
                }
            }

            // With at most one capture group, only one shrine is picked. Walking from the end,
            // each shrine gets a 50% chance. With two shrines, the last is picked half the time,
            // the first a quarter of the time, and the remaining quarter of updates pick none and
            // fall through to return false.
            if (_settings.UnitExpansionSettings.ShrineCapturePartyGroups.Count <= 1)
            {
                List<Vector3> shrineLocations = new List<Vector3>();
                for (int i = locations.Count - 1; i >= 0; --i)
                {
                    if (Random.Range(0, 2) == 1)
                    {
                        shrineLocations.Add(locations[i]);
                        break;
                    }
                }

                ShrineAttackParties = _settings.UnitExpansionSettings.ShrineCapturePartyGroups;

                if (shrineLocations.Count > 0)
                {
                    if (_enemyCount < MAX_AMOUNT_OF_ENEMY_UNITS)
                    {
                        SendAttackParties(ShrineAttackParties, shrineLocations, 1, true);
                    }
                    else
                    {
                        SendAttackParties(ShrineAttackParties, shrineLocations, _settings.MilitarySettings.ShrineAttackPartySize, true);
                    }

                    return true;
                }
            }
            else
            {
                // With several capture groups, every listed shrine is targeted with parties of
                // size 1.
                ShrineAttackParties = _settings.UnitExpansionSettings.ShrineCapturePartyGroups;

                if (locations.Count > 0)
                {
                    SendAttackParties(ShrineAttackParties, locations, 1, true);
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Walks the ability list from the shared cursor and lets only Sage chieftains act. Other units
    /// are passed over but still advance the cursor.
    /// </summary>
    public void CheckForSageAbilityUsage()
    {
        int processedUnits = 0;

        while (_currentPositionInList < _unitAbilityList.Count)
        {
            var unit = _unitAbilityList[_currentPositionInList];
            if (!unit.ActiveAbility.IsOnCooldown)
            {
                if (unit.UnitEntityType == UnitEntityType.ET_Chieftain &&
                    unit.FactionType == FactionType.FT_Sage)
                {
                    HandleSageAbility(unit);
                }
            }

            _currentPositionInList++;
            if (processedUnits > _amountOfAbilitiesToUsePerUpdate)
            {
                return;
            }
        }

        // The end of the list was reached, so the list is reloaded and the next call restarts at
        // its first entry.
        _unitAbilityList = _units.GetAllCombatUnitsWithAbilities();
        _currentPositionInList = 0;
    }

    /// <summary>
    /// Runs the same walk as CheckForSageAbilityUsage, but routes each Sage unit type that is off
    /// cooldown to its own handler. Chieftain goes to HandleSageAbility, TriceratopsRider to
    /// HandleAnkylosaurusAbility, Medic to HandleNereidAbility and SaberToothRider to
    /// HandlePantherAbility.
    /// </summary>
    public override void HandleAbilitiesForUnits()
    {
        int processedUnits = 0;

        while (_currentPositionInList < _unitAbilityList.Count)
        {
            var unit = _unitAbilityList[_currentPositionInList];
            if (!unit.ActiveAbility.IsOnCooldown)
            {
                if (unit.UnitEntityType == UnitEntityType.ET_Chieftain &&
                    unit.FactionType == FactionType.FT_Sage)
                {
                    HandleSageAbility(unit);
                }

                if (unit.UnitEntityType == UnitEntityType.ET_TriceratopsRider &&
                    unit.FactionType == FactionType.FT_Sage)
                {
                    HandleAnkylosaurusAbility(unit);
                }

                if (unit.UnitEntityType == UnitEntityType.ET_Medic &&
                    unit.FactionType == FactionType.FT_Sage)
                {
                    HandleNereidAbility(unit);
                }

                if (unit.UnitEntityType == UnitEntityType.ET_SaberToothRider &&
                    unit.FactionType == FactionType.FT_Sage)
                {
                    HandlePantherAbility(unit);
                }
            }

            _currentPositionInList++;
            if (processedUnits > _amountOfAbilitiesToUsePerUpdate)
            {
                return;
            }
        }

        _unitAbilityList = _units.GetAllCombatUnitsWithAbilities();
        _currentPositionInList = 0;
    }

    /// <summary>
    /// Tries each owned entity as the centre of a group and keeps the heaviest group. A group's
    /// weight is 1 for the centre plus the iUnitcost of every other owned unit closer than range.
    /// For example, if units costing 2 and 3 lie within range of A, A scores 6 and the result is
    /// the mean of those three positions. The out value is this weight, not a headcount. Non-unit
    /// neighbours are skipped, and with no owned entity the result is Vector3.zero.
    /// </summary>
    public Vector3 AveragedPosition(List<BaseEntity> selected, float range, out int highestPlayerCount)
    {
        Vector3 averagePosition = Vector3.zero;
        highestPlayerCount = 0;
        int highestPositionCount = 0;

        foreach (var main in selected)
        {
            if (!main)
                continue;

            if (!main.HasOwner)
                continue;

            int count = 1;
            int positionCount = 1;
            Vector3 position = main.transform.position;

            foreach (var other in selected)
            {
                if (main == other)
                    continue;

                if (!other)
                    continue;

                Entity_Unit otherUnit = other.GetUnitEntity();
                if (!otherUnit)
                    continue;

                if (!otherUnit.HasOwner)
                    continue;

                if (Vector3.Distance(main.transform.position, other.transform.position) < range)
                {
                    if(otherUnit)
                        count += otherUnit.iUnitcost;
                    else
                        count += 1;

                    position += other.transform.position;
                    positionCount++;
                }
            }

            // The comparison is strict, so on a tie the earliest centre in the list wins.
            if (highestPlayerCount < count)
            {
                highestPlayerCount = count;
                averagePosition = position;
                highestPositionCount = positionCount;
            }
        }

        // Divides by the number of positions summed, so the result is the cluster's centre.
        if (highestPlayerCount > 0)
            averagePosition /= highestPositionCount;

        return averagePosition;
    }

    /// <summary>
    /// Uses the ability when an enemy unit within 5 grid cells has this entity as its action
    /// target. Positions map to cells by dividing by 5 and truncating, so x = 23.4 gives cell 4.
    /// UseAbility is called once per matching enemy.
    /// </summary>
    public void HandleAnkylosaurusAbility(BaseEntity entity)
    {
        List<BaseEntity> baseEntities;

        baseEntities = GridSystem.FindAllEnemyUnitsWithinRange(
                       (int)(entity.transform.position.x / 5), (int)(entity.transform.position.z / 5),
                       entity, 5);

        foreach(var unit in baseEntities)
            if(unit.HasWarpartyBehaviour && unit.WarpartyBehaviour.ActionTarget == entity)
                entity.ActiveAbility.UseAbility();
    }

    /// <summary>
    /// Casts at the cost-weighted centre of the player-owned enemies in vision when that group
    /// weighs more than 5. HandlePantherAbility applies the same rule.
    /// </summary>
    public void HandleNereidAbility(BaseEntity entity)
    {
        int highest;
        Vector3 averagedPosition = AveragedPosition(_playerOwnedEnemiesWithinVision, entity.ActiveAbility.AbilityRange, out highest);

        if (highest > 5)
            entity.ActiveAbility.UseAbility(averagedPosition);
    }

    public void HandlePantherAbility(BaseEntity entity)
    {
        int highest;
        Vector3 averagedPosition = AveragedPosition(_playerOwnedEnemiesWithinVision, entity.ActiveAbility.AbilityRange, out highest);

        if (highest > 5)
            entity.ActiveAbility.UseAbility(averagedPosition);
    }

    /// <summary>
    /// Finds the NPC in _npcUnits nearest to the caster. It then uses the ability on the first NPC
    /// near that spot whose maximum health does not exceed the player's power, provided the power
    /// also stays above the shrine reserve.
    /// </summary>
    public void HandleSageAbility(BaseEntity entity)
    {
        if (_player == null || entity == null)
            return;

        // Get current location of nearest NPC!
        Vector3 entityPosition = Vector3.zero;
        float minimumDistance = float.MaxValue;

        // Iterates backwards so that RemoveAt on null entries does not skip the next element.
        for (int i = _npcUnits.Count - 1; i >= 0; i--)
        {
            if (_npcUnits[i] == null)
            {
                _npcUnits.RemoveAt(i);
                continue;
            }

            float dist = _npcUnits[i].DistanceToPoint(entity.transform.position);
            if (dist < minimumDistance)
            {
                entityPosition = _npcUnits[i].transform.position;
                minimumDistance = dist;
            }
        }

        // Vector3.zero doubles as "no NPC found", so an NPC standing exactly at the origin is also
        // ignored.
        if (entityPosition == Vector3.zero)
        {
            return;
        }

        int gridPosX = (int)(entityPosition.x / 5f);
        int gridPosZ = (int)(entityPosition.z / 5f);

        var allNPCs = GridSystem.FindAllNPCUnitsWithinRangeOfPosition(gridPosX, gridPosZ, _checkingRange);

        foreach (var npc in allNPCs)
        {
            if (npc)
            {
                if (!npc.HasHealthComponent)
                    continue;

                if (!_player.PowerHandler)
                    continue;

                if (_player.PowerHandler.PowerAmount >= npc.HealthComponent.GetMaxHealth() &&
                    _player.PowerHandler.PowerAmount > _settings.ShrineSettings.MinimumReserverForIneffectivePowers)
                {
                    entity.ActiveAbility.UseAbility(npc);
                    return;
                }
            }
        }
    }
}
