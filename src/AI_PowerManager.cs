/*
 * Base for the AI power managers. Initialize must run first to bind the player, its power handler
 * and the settings. Each Update then refreshes _visibleEnemies from the faction's combat manager
 * before subclasses pick a power.
 */
using System.Collections.Generic;
using UnityEngine;

public class AI_PowerManager
{
    protected WarpartyPlayer _player;
    protected PlayerPowersHandler _powerHandler;
    protected AI_PlayerManager.AISettings _settings;

    protected List<BaseEntity> _visibleEnemies = new List<BaseEntity>();

    public void Initialize(WarpartyPlayer p, AI_PlayerManager.AISettings settings)
    {
        _settings = settings;
        _player = p;
        _powerHandler = _player.PowerHandler;
    }

    public virtual void Update()
    {
        _visibleEnemies = _settings.MilitarySettings.GetCombatManager(_player.GetFactionType()).GetEntitiesInSight();
    }

    /// <summary>
    /// Groups greedily: the first non-null entity seeds the sum, and each later one joins if it
    /// lies within range of the running mean. For example, z = 10, 12, 50 with range 5 gives z = 11
    /// and a count of 2.
    /// </summary>
    public virtual Vector3 AveragedPosition(List<BaseEntity> selected, float range, out int highestPlayerCount)
    {
        Vector3 averagePosition = Vector3.zero;
        highestPlayerCount = 0;

        foreach (var main in selected)
        {
            if (main != null)
            {
                if (averagePosition == Vector3.zero || Vector3.Distance(averagePosition / highestPlayerCount, main.transform.position) < range)
                {
                    averagePosition += main.transform.position;
                    highestPlayerCount += 1;
                }
            }
        }

        if (highestPlayerCount > 0)
            averagePosition /= highestPlayerCount;

        return averagePosition;
    }

    protected void UsePowerAtLocation(Vector3 location, Power power)
    {
        power.ActivateAtTargetLocation(location);
    }
}
