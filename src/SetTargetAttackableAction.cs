/*
 * Makes entities attackable or non-attackable, or toggles them, reaching them in two ways. One is
 * the unit currently held by each listed spawn point; the other is each directly listed health
 * component. Both lists get the same eType, so a toggle flips every target from its own current
 * state. Spawn points that hold no unit yet are passed over, so only units that exist when the
 * action runs are affected. CheckForErrors validates the two lists separately, reporting null
 * lists and null entries as errors and empty lists as warnings.
 */
using System.Collections.Generic;
using UnityEngine;

public class SetTargetAttackableAction : LevelAction
{
    /// <summary>
    /// SAT_Toggle reads the current flag before writing, so its result depends on each target's
    /// state at call time.
    /// </summary>
    public enum SetAttackableType
    {
        SAT_Attackable,
        SAT_NonAttackable,
        SAT_Toggle,
    }

    [Header("Set attackable settings")]
    public SetAttackableType eType;

    [Tooltip("List of spawn targets to relay commands")]
    public List<SpawnObjectTarget> aTargetSpawnpoints = new List<SpawnObjectTarget>();

    [Tooltip("List of entities to command directly")]
    public List<EntityHealthComponent> aTargetEntities = new List<EntityHealthComponent>();
    
    public override void DoAction(ITrigger trigger, bool instantSequence)
    {
        base.DoAction(trigger, instantSequence);

        foreach(var target in aTargetSpawnpoints)
        {
            // oSpawnedUnit stays null until the marker has spawned an Entity_Unit, so such markers
            // are skipped without any log.
            if(target != null && target.oSpawnedUnit != null)
            {
                switch (eType)
                {
                    case SetAttackableType.SAT_Attackable:
                        target.oSpawnedUnit.HealthComponent.SetAttackable(true);
                        break;

                    case SetAttackableType.SAT_NonAttackable:
                        target.oSpawnedUnit.HealthComponent.SetAttackable(false);
                        break;

                    case SetAttackableType.SAT_Toggle:
                        // Writes the opposite of the unit's current flag; for example, an
                        // attackable unit becomes non-attackable.
                        target.oSpawnedUnit.HealthComponent.SetAttackable(!target.oSpawnedUnit.HealthComponent.bAttackable);
                        break;
                }
            }
        }
        
        foreach(var target in aTargetEntities)
        {
            if(target != null)
            {
                switch (eType)
                {
                    case SetAttackableType.SAT_Attackable:
                        target.SetAttackable(true);
                        break;

                    case SetAttackableType.SAT_NonAttackable:
                        target.SetAttackable(false);
                        break;

                    case SetAttackableType.SAT_Toggle:
                        target.SetAttackable(!target.bAttackable);
                        break;
                }
            }
        }
    }

    public override List<TripwireError> CheckForErrors()
    {
        List<TripwireError> _ret = base.CheckForErrors();

        // Each list is checked on its own, so leaving either one empty adds a warning even when
        // the other is filled.
        if(aTargetSpawnpoints == null)
        {
            _ret.Add(new TripwireError(){ errorMessage = "aTargetSpawnpoints is null", severityLevel = ErrorSeverityLevel.ESL_Error, tripwireErrorTarget = this.gameObject});
        }
        else if(aTargetSpawnpoints.Count < 1)
        {
            _ret.Add(new TripwireError(){ errorMessage = "no TargetSpawnpoints have been assigned", severityLevel = ErrorSeverityLevel.ESL_Warning, tripwireErrorTarget = this.gameObject});
        }
        else
        {
            foreach (var spawnpoint in aTargetSpawnpoints)
            {
                if(spawnpoint == null)
                {
                    _ret.Add(new TripwireError(){ errorMessage = "spawnpoint " + aTargetSpawnpoints.IndexOf(spawnpoint) + " is null", severityLevel = ErrorSeverityLevel.ESL_Error, tripwireErrorTarget = this.gameObject});
                }
            }
        }

        if(aTargetEntities == null)
        {
            _ret.Add(new TripwireError(){ errorMessage = "aTargetEntities is null", severityLevel = ErrorSeverityLevel.ESL_Error, tripwireErrorTarget = this.gameObject});
        }
        else if(aTargetEntities.Count < 1)
        {
            _ret.Add(new TripwireError(){ errorMessage = "no TargetEntities have been assigned", severityLevel = ErrorSeverityLevel.ESL_Warning, tripwireErrorTarget = this.gameObject});
        }
        else
        {
            foreach (var _target in aTargetEntities)
            {
                if(_target == null)
                {
                    _ret.Add(new TripwireError(){ errorMessage = "targetEntity " + aTargetEntities.IndexOf(_target) + " is null", severityLevel = ErrorSeverityLevel.ESL_Error, tripwireErrorTarget = this.gameObject});
                }
            }
        }

        return _ret;
    }
}
