/*
 * Chooses one of the player's chosen powers at random each update and casts it when it is
 * affordable and a suitable target exists. It follows the same gate and UsageType scheme as the
 * other power managers. Targets come from the inherited AveragedPosition, whose out count is a
 * plain headcount of the entities grouped around a running mean. Thunder and Meteor aim at the
 * visible enemies refreshed by the base Update. Harvest aims at the AI's villagers and Bulwark at
 * its combat units.
 */
using UnityEngine;

public class AI_MikaPowerManager : AI_PowerManager
{
    public override void Update()
    {
        base.Update();

        if (_powerHandler.ChosenPowers.Count <= 0)
            return;

        // Only one power is considered per update, and power types without a case are skipped.
        int randomPower = Random.Range(0, _powerHandler.ChosenPowers.Count);
        Power power = _powerHandler.ChosenPowers[randomPower];

        switch (power.PowerType)
        {
            case PowerType.PT_Bulwark:
                // Bulwark and Meteor need only their scaled cost, while Thunder and Harvest below
                // also leave the shrine reserve untouched. God mode bypasses the gate.
                if ((_powerHandler.GetPowerAmount() < (int)(power.PowerUsageCost * _powerHandler.PowerReductionValue) ||
                        power.CoolingDown || power.IsActivated) && !_player.bGodmode)
                {
                    break;
                }

                CheckForBulwarkUsage(power);
                break;
            case PowerType.PT_Meteor:
                if ((_powerHandler.GetPowerAmount() < (int)(power.PowerUsageCost * _powerHandler.PowerReductionValue) ||
                        power.CoolingDown || power.IsActivated) && !_player.bGodmode)
                {
                    break;
                }

                CheckForMeteorUsage(power);
                break;
            case PowerType.PT_Thunder:
                if ((_powerHandler.GetPowerAmount() < (int)(power.PowerUsageCost * _powerHandler.PowerReductionValue + _settings.ShrineSettings.MinimumReserverForIneffectivePowers) ||
                        power.CoolingDown || power.IsActivated) && !_player.bGodmode)
                {
                    break;
                }

                CheckForThunderUsage(power);
                break;
            case PowerType.PT_Harvest:
                if ((_powerHandler.GetPowerAmount() < (int)(power.PowerUsageCost * _powerHandler.PowerReductionValue + _settings.ShrineSettings.MinimumReserverForIneffectivePowers) ||
                        power.CoolingDown || power.IsActivated) && !_player.bGodmode)
                {
                    break;
                }

                CheckForHarvestUsage(power);
                break;
        }
    }

    /// <summary>
    /// Under PU_Applicable this fires only on a group of 1 or 2 enemies, the reverse of the other
    /// powers' minimum group sizes.
    /// </summary>
    private void CheckForThunderUsage(Power power)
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
                if (amount > 0 && amount < 3)
                    UsePowerAtLocation(averagePos, power);
                break;
            case AI_PlayerManager.PowerUsageType.PU_SpendOnOverflow:
                UsePowerAtLocation(averagePos, power);
                break;
        }
    }

    /// <summary>
    /// Groups the AI's villagers. PU_Applicable needs at least 10 of them, an inclusive bound
    /// unlike the other checks.
    /// </summary>
    private void CheckForHarvestUsage(Power power)
    {
        int amount = 0;
        Vector3 averagePos = AveragedPosition(_settings.UnitExpansionSettings.GetVillagers(), power.PowerRange, out amount);

        if (averagePos == Vector3.zero)
            return;

        switch (_settings.ShrineSettings.UsageType)
        {
            case AI_PlayerManager.PowerUsageType.PU_NONE:
                UsePowerAtLocation(averagePos, power);
                break;
            case AI_PlayerManager.PowerUsageType.PU_Applicable:
                if (amount >= 10)
                    UsePowerAtLocation(averagePos, power);
                break;
            case AI_PlayerManager.PowerUsageType.PU_SpendOnOverflow:
                UsePowerAtLocation(averagePos, power);
                break;
        }
    }

    /// <summary>
    /// Groups enemies using the MeteorRange of the first wave in the power's MeteorPower component
    /// instead of PowerRange. The power therefore has to carry that component with at least one
    /// wave. PU_Applicable needs more than 15 enemies.
    /// </summary>
    private void CheckForMeteorUsage(Power power)
    {
        int amount = 0;
        Vector3 averagePos = AveragedPosition(_visibleEnemies, power.GetComponent<MeteorPower>().WaveData[0].MeteorRange, out amount);

        if (averagePos == Vector3.zero)
            return;

        switch (_settings.ShrineSettings.UsageType)
        {
            case AI_PlayerManager.PowerUsageType.PU_NONE:
                UsePowerAtLocation(averagePos, power);
                break;
            case AI_PlayerManager.PowerUsageType.PU_Applicable:
                if (amount > 15)
                    UsePowerAtLocation(averagePos, power);
                break;
            case AI_PlayerManager.PowerUsageType.PU_SpendOnOverflow:
                UsePowerAtLocation(averagePos, power);
                break;
        }
    }

    /// <summary>
    /// Centres on the AI's own combat units, but casts only when more than 5 enemy units are found
    /// within PowerRange of that point's grid cell (position divided by 5 and truncated).
    /// PU_Applicable also needs more than 5 own units there and an ongoing attack.
    /// </summary>
    private void CheckForBulwarkUsage(Power power)
    {
        int amount = 0;
        Vector3 averagePos = AveragedPosition(_settings.UnitExpansionSettings.GetAllCombatUnits(), power.PowerRange, out amount);

        if (averagePos == Vector3.zero)
            return;

        if (GridSystem.FindAllEnemyUnitsWithinRangeOfPosition((int)(averagePos.x / 5f), (int)(averagePos.z / 5f), _player, power.PowerRange).Count > 5)
        {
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
    }
}
