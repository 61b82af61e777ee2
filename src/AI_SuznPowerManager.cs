/*
 * Rolls one of the player's chosen powers each update and casts it only when it passes the
 * affordability gate and its own target check. All five power types here leave the shrine reserve
 * untouched: power must reach the scaled cost plus MinimumReserverForIneffectivePowers unless god
 * mode is on. Shatter, Tornado and Entanglement group the visible enemies, while Immortality and
 * Mending group the AI's own combat units. Both kinds of group come from the inherited,
 * headcount-based AveragedPosition. Shatter, Immortality and Mending also require more than 5
 * enemy units around the chosen point before UsageType is considered.
 */
using UnityEngine;

public class AI_SuznPowerManager : AI_PowerManager
{
    public override void Update()
    {
        base.Update();

        if (_powerHandler.ChosenPowers.Count <= 0)
            return;

        // Random.Range with int bounds excludes the upper bound, so every roll is a valid index
        // into ChosenPowers.
        int randomPower = Random.Range(0, _powerHandler.ChosenPowers.Count);
        Power power = _powerHandler.ChosenPowers[randomPower];

        switch (power.PowerType)
        {
            case PowerType.PT_Immortality:
                // For example, cost 60, PowerReductionValue 0.5 and reserve 40 need at least 70
                // power. The sum is truncated to int before the comparison.
                if ((_powerHandler.GetPowerAmount() < (int)(power.PowerUsageCost * _powerHandler.PowerReductionValue + _settings.ShrineSettings.MinimumReserverForIneffectivePowers) ||
                        power.CoolingDown || power.IsActivated) && !_player.bGodmode)
                {
                    break;
                }

                CheckForImmortalityPower(power);
                break;
            case PowerType.PT_Mending:
                if ((_powerHandler.GetPowerAmount() < (int)(power.PowerUsageCost * _powerHandler.PowerReductionValue + _settings.ShrineSettings.MinimumReserverForIneffectivePowers) ||
                        power.CoolingDown || power.IsActivated) && !_player.bGodmode)
                {
                    break;
                }

                CheckForMendingPower(power);
                break;
            case PowerType.PT_Shatter:
                if ((_powerHandler.GetPowerAmount() < (int)(power.PowerUsageCost * _powerHandler.PowerReductionValue + _settings.ShrineSettings.MinimumReserverForIneffectivePowers) ||
                        power.CoolingDown || power.IsActivated) && !_player.bGodmode)
                {
                    break;
                }

                CheckForShatterPower(power);
                break;
            case PowerType.PT_Tornado:
                if ((_powerHandler.GetPowerAmount() < (int)(power.PowerUsageCost * _powerHandler.PowerReductionValue + _settings.ShrineSettings.MinimumReserverForIneffectivePowers) ||
                        power.CoolingDown || power.IsActivated) && !_player.bGodmode)
                {
                    break;
                }

                CheckForTornadoPower(power);
                break;
            case PowerType.PT_Entanglement:
                if ((_powerHandler.GetPowerAmount() < (int)(power.PowerUsageCost * _powerHandler.PowerReductionValue + _settings.ShrineSettings.MinimumReserverForIneffectivePowers) ||
                        power.CoolingDown || power.IsActivated) && !_player.bGodmode)
                {
                    break;
                }

                CheckForEntanglePower(power);
                break;
        }
    }

    /// <summary>
    /// Centres on the densest visible-enemy group, then counts enemy units within PowerRange of
    /// that point's grid cell. The cell is x and z divided by 5 and truncated, so 23.4 gives 4.
    /// More than 5 enemies are needed to cast. Under PU_Applicable the group must also exceed 5 and
    /// the faction's combat manager must be attacking.
    /// </summary>
    private void CheckForShatterPower(Power power)
    {
        int amount = 0;
        Vector3 averagePos = AveragedPosition(_visibleEnemies, power.PowerRange, out amount);

        // Vector3.zero means no non-null enemy was visible, so nothing is cast.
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

    /// <summary>
    /// Works like the shatter check but centres on the AI's own combat units, so it casts where the
    /// army stands with more than 5 enemies nearby.
    /// </summary>
    private void CheckForImmortalityPower(Power power)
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

    /// <summary>
    /// Applies the same rule as the immortality check: an own-unit centre, more than 5 nearby
    /// enemies, and under PU_Applicable more than 5 own units plus an ongoing attack.
    /// </summary>
    private void CheckForMendingPower(Power power)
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

    /// <summary>
    /// Skips the nearby-enemy count. PU_Applicable needs a visible-enemy group of more than 15.
    /// </summary>
    private void CheckForTornadoPower(Power power)
    {
        int amount = 0;
        Vector3 averagePos = AveragedPosition(_visibleEnemies, power.PowerRange, out amount);

        if (averagePos == Vector3.zero)
            return;

        // PU_NONE and PU_SpendOnOverflow behave identically in this switch and both cast at once.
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
    /// Works like the tornado check with a lower PU_Applicable threshold of more than 8 enemies.
    /// </summary>
    private void CheckForEntanglePower(Power power)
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
                if (amount > 8)
                    UsePowerAtLocation(averagePos, power);
                break;
            case AI_PlayerManager.PowerUsageType.PU_SpendOnOverflow:
                UsePowerAtLocation(averagePos, power);
                break;
        }
    }
}
