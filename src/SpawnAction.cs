/*
 * Runs a timed sequence of spawns started on the server. Each EntitySpawn waits its own delay
 * after the previous one, asks its marker to spawn, and optionally fires a per-spawn action with
 * the marker as trigger. DoAction starts a run only from the idle state, so triggers during a run
 * are ignored, and it records the triggering unit so later actions can read it through this
 * object. At the end of a run the sequence either restarts from the first entry or fires the
 * completion action and goes idle.
 */
using System.Collections.Generic;
using RewiredConsts;
using UnityEngine;

public class SpawnAction : LevelAction, IUnitTrigger
{
    [System.Serializable]
    public class EntitySpawn
    {
        public SpawnObjectTarget spawnMarker;
        /// <summary>
        /// Seconds counted from the previous spawn, or from the start for the first entry, scaled
        /// by speedFactor.
        /// </summary>
        public float delay = 1f;
        public string spawnTag = string.Empty;
    }
    
    enum State
    {
        INITIAL,
        SPAWNING
    }
    
    
    [HideInInspector]
    public List<EntitySpawn> entitySpawns = new List<EntitySpawn>();

    [Header("Spawn settings")]
    public bool infiniteLoop;
    public LevelAction onEachEntitySpawnAction;
    public LevelAction onSpawningDoneAction;

    State state;
    float spawnTime;
    int currentSpawnIndex;
    float speedFactor = 1f;


    public Entity_Unit TriggeringUnit { get; protected set; }


    protected override void Update()
    {
        base.Update();

        if (state == State.SPAWNING)
        {
            spawnTime += Time.deltaTime * speedFactor;

            // Loops so one long frame can cover several entries. For example, with delays 1 and
            // 0.5 and 1.6 seconds accumulated, both entries spawn and 0.1 carries over.
            while (spawnTime  >= entitySpawns[currentSpawnIndex].delay)
            {
                // Spawning comes before the delay is subtracted; the subtraction keeps any
                // leftover time, so spacing does not drift across frames.
                SpawnEntity(entitySpawns[currentSpawnIndex]);

                //Calc time gap
                spawnTime -= entitySpawns[currentSpawnIndex].delay;

                currentSpawnIndex++;

                if (entitySpawns.Count <= currentSpawnIndex)
                {
                    if (infiniteLoop)
                    {
                        // Looping restarts at the first entry but ends this frame's loop, so the
                        // next run continues on the next Update with the leftover time.
                        currentSpawnIndex = 0;
                        break;
                    }
                    else
                    {
                        // Fires once when a non-looping run ends, just before going idle so that a
                        // new trigger can start it again.
                        if (onSpawningDoneAction != null)
                            onSpawningDoneAction.DoAction(this, instantSequence);

                        ChangeState(State.INITIAL);
                        break;
                    }
                }
            }
        }
    }

    public override void DoAction(ITrigger trigger, bool instantSequence)
    {
        base.DoAction(trigger, instantSequence);

        // Ignored on clients and while a run is in progress; the triggering unit is recorded only
        // when a run can start.
        if (WarpartyNetworkBehaviour.isServer && state == State.INITIAL)
        {
            // A null or empty list leaves the state idle, so nothing spawns and no completion
            // action fires.
            if (entitySpawns != null && entitySpawns.Count > 0)
            {
                ChangeState(State.SPAWNING);
            }


            if(trigger is IUnitTrigger)
            {
                IUnitTrigger _unitTrigger = (IUnitTrigger)trigger;
                if(Utility.IsNullOrDestroyed(_unitTrigger) == false)
                    TriggeringUnit = _unitTrigger.TriggeringUnit;
            }
        }
    }


    void SpawnEntity(EntitySpawn entitySpawn)
    {
        // An entry whose marker has nothing to spawn is skipped, and the per-spawn action does not
        // fire for it.
        if (entitySpawn.spawnMarker.oObjecttoSpawn == null)
        {
            return;
        }

        OutputDebugLog("SpawnEntity(): " + entitySpawn.spawnMarker.oObjecttoSpawn);
        entitySpawn.spawnMarker.DoSpawn(this);
        if (onEachEntitySpawnAction != null)
            onEachEntitySpawnAction.DoAction(entitySpawn.spawnMarker, instantSequence);
    }


    /// <summary>
    /// Entering SPAWNING resets the time and the index so that every run starts from the first
    /// entry; going idle leaves both unchanged.
    /// </summary>
    void ChangeState(State newState)
    {
        if (newState == State.SPAWNING)
        {
            spawnTime = 0f;
            currentSpawnIndex = 0;
        }

        state = newState;
    }

    public override List<TripwireError> CheckForErrors()
    {
        List<TripwireError> _ret = base.CheckForErrors();

        if(entitySpawns == null)
        {
            _ret.Add(new TripwireError(){ errorMessage = "entitySpawns is null", severityLevel = ErrorSeverityLevel.ESL_Error, tripwireErrorTarget = this.gameObject});
        }
        else if(entitySpawns.Count < 1)
        {
            _ret.Add(new TripwireError(){ errorMessage = "no entitySpawns have been assigned", severityLevel = ErrorSeverityLevel.ESL_Warning, tripwireErrorTarget = this.gameObject});
        }
        else
        {
            foreach (var _spawntarget in entitySpawns)
            {
                if(_spawntarget == null)
                {
                    _ret.Add(new TripwireError(){ errorMessage = "spawntarget " + entitySpawns.IndexOf(_spawntarget) + " is null", severityLevel = ErrorSeverityLevel.ESL_Error, tripwireErrorTarget = this.gameObject});
                }
                else
                {
                    if(_spawntarget.spawnMarker.oObjecttoSpawn != null)
                    {
                        BaseEntity _entity = _spawntarget.spawnMarker.oObjecttoSpawn.GetComponent<BaseEntity>();
                        
                        if(_entity != null)
                        {
                            // Player-team entities need an owner assignment, and every other team
                            // must use OAT_NoOwner.
                            if(_entity.eTeamSetting == BaseEntity.EentityTeams.TEAM_Player && _spawntarget.spawnMarker.eOwnerAssignMethod == SpawnObjectTarget.EOwnerAssignType.OAT_NoOwner)
                            {
                                _ret.Add(new TripwireError(){ errorMessage = "spawntarget " + entitySpawns.IndexOf(_spawntarget) + " owner assign method is set to No Owner but the entity needs one", severityLevel = ErrorSeverityLevel.ESL_Error, tripwireErrorTarget = _spawntarget.spawnMarker.gameObject});
                            }
                            else if(_entity.eTeamSetting != BaseEntity.EentityTeams.TEAM_Player && _spawntarget.spawnMarker.eOwnerAssignMethod != SpawnObjectTarget.EOwnerAssignType.OAT_NoOwner)
                            {
                                _ret.Add(new TripwireError(){ errorMessage = "spawntarget " + entitySpawns.IndexOf(_spawntarget) + " owner assign method is an owner but the entity should not have one", severityLevel = ErrorSeverityLevel.ESL_Error, tripwireErrorTarget = _spawntarget.spawnMarker.gameObject});
                            }
                        }
                    }
                    else
                    {
                        _ret.Add(new TripwireError(){ errorMessage = "spawntarget " + entitySpawns.IndexOf(_spawntarget) + " has no object to spawn", severityLevel = ErrorSeverityLevel.ESL_Message, tripwireErrorTarget = _spawntarget.spawnMarker.gameObject});
                    }
                }
            }
        }

        return _ret;
    }
}
