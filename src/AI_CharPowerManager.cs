/*
 * Picks one of the player's chosen powers at random each update and decides whether the AI casts
 * it. Update refreshes the visible-enemy list through the base class, applies an affordability
 * gate, then hands the power to its matching check method. Each check builds a target point with
 * the inherited AveragedPosition from one of three sources: the AI's own combat units, its
 * buildings with ability collections, or the visible enemies. A zero vector counts as no target.
 * Except for Ancestors, the shrine settings' UsageType then decides the cast. PU_NONE and
 * PU_SpendOnOverflow cast at once. PU_Applicable waits for a large enough group and, for
 * friendly-unit powers, an ongoing attack.
 */
using System.Collections.Generic;
using UnityEngine;

public class AI_CharPowerManager : AI_PowerManager
{
    public override void Update()
    {
        base.Update();

        if (_powerHandler.ChosenPowers.Count <= 0)
            return;

        // Only one power is examined per update. A power whose type has no case below is skipped
        // until a later roll picks something else.
        int randomPower = Random.Range(0, _powerHandler.ChosenPowers.Count);
        Power power = _powerHandler.ChosenPowers[randomPower];

        switch (power.PowerType)
        {
            case PowerType.PT_Warcry:
                // Skips the power when the player's power is below its cost scaled by
                // PowerReductionValue plus the shrine reserve, or when it is cooling down or
                // already active. God mode overrides all three conditions. The sum is truncated to
                // int, so a cost of 100 with reduction 0.75 and reserve 20 needs at least 95
                // power.
                if ((_powerHandler.GetPowerAmount() < (int)(power.PowerUsageCost * _powerHandler.PowerReductionValue + _settings.ShrineSettings.MinimumReserverForIneffectivePowers) ||
                        power.CoolingDown || power.IsActivated) && !_player.bGodmode)
                {
                    break;
                }

                CheckForWarcryUsage(power);
                break;
            case PowerType.PT_Ancestors:
                if ((_powerHandler.GetPowerAmount() < (int)(power.PowerUsageCost * _powerHandler.PowerReductionValue + _settings.ShrineSettings.MinimumReserverForIneffectivePowers) ||
                        power.CoolingDown || power.IsActivated) && !_player.bGodmode)
                {
                    break;
                }

                CheckForAncestorsUsage(power);
                break;
            case PowerType.PT_DeathClaws:
                // Unlike the other cases, the reserve is not added here, so this power can spend
                // down to its bare scaled cost.
                if ((_powerHandler.GetPowerAmount() < (int)(power.PowerUsageCost * _powerHandler.PowerReductionValue) ||
                        power.CoolingDown || power.IsActivated) && !_player.bGodmode)
                {
                    break;
                }

                CheckForDeathClawsUsage(power);
                break;
            case PowerType.PT_Cannibalize:
                if ((_powerHandler.GetPowerAmount() < (int)(power.PowerUsageCost * _powerHandler.PowerReductionValue + _settings.ShrineSettings.MinimumReserverForIneffectivePowers) ||
                        power.CoolingDown || power.IsActivated) && !_player.bGodmode)
                {
                    break;
                }

                CheckForCannibalizeUsage(power);
                break;
            case PowerType.PT_Rally:
                if ((_powerHandler.GetPowerAmount() < (int)(power.PowerUsageCost * _powerHandler.PowerReductionValue + _settings.ShrineSettings.MinimumReserverForIneffectivePowers) ||
                        power.CoolingDown || power.IsActivated) && !_player.bGodmode)
                {
                    break;
                }

                CheckForRallyUsage(power);
                break;
        }
    }

    /// <summary>
    /// Casts at the centre of the AI's own combat units without consulting UsageType. It casts only
    /// once every dependency is present, the zombie cap allows it (checked in campaign mode only)
    /// and the power amount still covers the shrine reserve.
    /// </summary>
    private void CheckForAncestorsUsage(Power power)
    {
        if (_player == null || _powerHandler == null || _settings == null || power == null || _player.Necromancy == null)
            return;

        if (GameState.campaignMode && _player.Necromancy.Zombies >= _player.Necromancy.MaxAmount)
            return;

        if (_powerHandler.GetPowerAmount() < _settings.ShrineSettings.MinimumReserverForIneffectivePowers)
            return;

        int amount = 0;
        Vector3 averagePos = AveragedPosition(_settings.UnitExpansionSettings.GetAllCombatUnits(), power.PowerRange, out amount);

        // AveragedPosition returns Vector3.zero when the list holds no non-null entity, which is
        // read here as nothing to target.
        if (averagePos == Vector3.zero)
            return;

        UsePowerAtLocation(averagePos, power);
    }

    /// <summary>
    /// Targets the densest group of the AI's own combat units. Under PU_Applicable it needs more
    /// than 10 of them in the group, and the faction's combat manager must be attacking.
    /// </summary>
    private void CheckForWarcryUsage(Power power)
    {
        int amount = 0;
        Vector3 averagePos = AveragedPosition(_settings.UnitExpansionSettings.GetAllCombatUnits(), power.PowerRange, out amount);

        if (averagePos == Vector3.zero)
            return;

        switch (_settings.ShrineSettings.UsageType)
        {
            case AI_PlayerManager.PowerUsageType.PU_NONE:
                UsePowerAtLocation(averagePos, power);
                break;
            case AI_PlayerManager.PowerUsageType.PU_Applicable:
                if (amount > 10 && _settings.MilitarySettings.GetCombatManager(_player.GetFactionType()).IsAttacking)
                    UsePowerAtLocation(averagePos, power);
                break;
            case AI_PlayerManager.PowerUsageType.PU_SpendOnOverflow:
                UsePowerAtLocation(averagePos, power);
                break;
        }
    }

    /// <summary>
    /// Uses the same targeting and rule as the war cry check: the AI's own combat units, and under
    /// PU_Applicable more than 10 in the group while attacking.
    /// </summary>
    private void CheckForCannibalizeUsage(Power power)
    {
        int amount = 0;
        Vector3 averagePos = AveragedPosition(_settings.UnitExpansionSettings.GetAllCombatUnits(), power.PowerRange, out amount);

        if (averagePos == Vector3.zero)
            return;

        switch (_settings.ShrineSettings.UsageType)
        {
            case AI_PlayerManager.PowerUsageType.PU_NONE:
                UsePowerAtLocation(averagePos, power);
                break;
            case AI_PlayerManager.PowerUsageType.PU_Applicable:
                if (amount > 10 && _settings.MilitarySettings.GetCombatManager(_player.GetFactionType()).IsAttacking)
                    UsePowerAtLocation(averagePos, power);
                break;
            case AI_PlayerManager.PowerUsageType.PU_SpendOnOverflow:
                UsePowerAtLocation(averagePos, power);
                break;
        }
    }

    /// <summary>
    /// Targets a point among the AI's buildings whose entity has an ability collection, rather than
    /// among its units. The PU_Applicable threshold is lower, at more than 5 buildings, and is
    /// still gated on an ongoing attack.
    /// </summary>
    private void CheckForRallyUsage(Power power)
    {
        int amount = 0;
        List<BaseEntity> entities = new List<BaseEntity>();
        foreach (var building in _settings.BuildExpansionSettings.GetAllBuildings())
            if (building.oEntity.HasAbilityCollection)
                entities.Add(building.oEntity);
        Vector3 averagePos = AveragedPosition(entities, power.PowerRange, out amount);

        if (averagePos == Vector3.zero)
            return;

        switch (_settings.ShrineSettings.UsageType)
        {
            case AI_PlayerManager.PowerUsageType.PU_NONE:
                UsePowerAtLocation(averagePos, power);
                break;
            case AI_PlayerManager.PowerUsageType.PU_Applicable:
                if (amount > 5 && _settings.MilitarySettings.GetCombatManager(_player.GetFactionType()).IsAttacking)
                    UsePowerAtLocation(averagePos, power);
                break;
            case AI_PlayerManager.PowerUsageType.PU_SpendOnOverflow:
                UsePowerAtLocation(averagePos, power);
                break;
        }
    }

    /// <summary>
    /// Aims at the visible enemies refreshed by the base Update. Under PU_Applicable it needs a
    /// group of more than 10 but, unlike the friendly-unit powers, does not wait for an attack.
    /// </summary>
    private void CheckForDeathClawsUsage(Power power)
    {
        int amount = 0;
        Vector3 averagePos = AveragedPosition(_visibleEnemies, power.PowerRange, out amount);

        if (averagePos == Vector3.zero)
            return;

        switch (_settings.ShrineSettings.UsageType)
        {
            case AI_PlayerManager.PowerUsageType.PU_NONE:
                UsePowerAtLocation(averagePos, power);
                break;
            case AI_PlayerManager.PowerUsageType.PU_Applicable:
                if (amount > 10)
                    UsePowerAtLocation(averagePos, power);
                break;
            case AI_PlayerManager.PowerUsageType.PU_SpendOnOverflow:
                UsePowerAtLocation(averagePos, power);
                break;
        }
    }
}
