/*
 * Sends scripted move orders to units and runs a follow-up action when a unit arrives. DoAction
 * resolves each command's unit, issues the move, and flags the command as waiting. Update polls
 * the waiting commands each frame; once a unit is within fDistanceToPointReachedValidation of its
 * location, it clears the flag and calls the follow-up with this object as the trigger. Skip
 * teleports the units instead, and CheckForErrors reports configuration problems as TripwireError
 * entries.
 */
using UnityEngine.Networking;
using UnityEngine;
using System.Collections.Generic;

public class MoveEntityToTargetAction : LevelAction, IUnitTrigger
{
    /// <summary>
    /// Describes one order: the unit to move (a spawn slot or a fixed unit), the destination, and
    /// the action to run on arrival.
    /// </summary>
    [System.Serializable]

    public class MoveCommand
    {
        public Entity_Unit oTargetUnit;
        public SpawnObjectTarget oTargetSpawnObject;
        public GameObject targetLocation;
        /// <summary>
        /// When true, the AI receives the Transform itself; otherwise it receives the position as
        /// read at DoAction time.
        /// </summary>
        public bool bMoveToTransformInsteadOfLocation;
        [HideInInspector]
        public bool bWaitingForTargetReached;
        public LevelAction oActionToTriggerWhenReached;
    }

    [Header("Move entity command settings")]
    public List<MoveCommand> aMoveCommands = new List<MoveCommand>();

    [Header("Tripwire Events")]
    public float fDistanceToPointReachedValidation = 1.0f;

    /// <summary>
    /// Update sets this just before calling the follow-up, so an action that reads the
    /// IUnitTrigger, such as RemoveEffectAction with TM_TriggeringUnit, gets the unit that arrived.
    /// </summary>
    public Entity_Unit TriggeringUnit { get; protected set; }

    public override void DoAction(ITrigger trigger, bool instantSequence)
    {
        base.DoAction(trigger, instantSequence);
        OutputDebugLog("MoveUnitToTargetAction");

        foreach (MoveCommand oMoveCommand in aMoveCommands)
        {
            Entity_Unit targetUnit = GetTargetUnit(oMoveCommand);

            // A command with no resolvable unit or no location is skipped and never marked as
            // waiting, so its follow-up cannot fire.
            if (targetUnit != null && oMoveCommand.targetLocation)
            {
                OutputDebugLog("MOVE entity " + targetUnit.name + " to " + oMoveCommand.targetLocation);

                if (oMoveCommand.bMoveToTransformInsteadOfLocation)
                {
                    targetUnit.AIBehaviour.HandleMoveCommand(oMoveCommand.targetLocation.transform);
                }
                else
                {
                    targetUnit.AIBehaviour.HandleMoveCommand(oMoveCommand.targetLocation.transform.position, true);
                }
                // The flag is cleared once the unit reaches its target and the follow-up action
                // fires.
                oMoveCommand.bWaitingForTargetReached = true;
            }
        }
    }

    Entity_Unit GetTargetUnit(MoveCommand command)
    {
        Entity_Unit targetUnit = null;
        // A unit already spawned by the spawn object takes precedence, and the fixed unit is used
        // only when there is none; null means neither is available.
        if(command.oTargetSpawnObject != null && command.oTargetSpawnObject.oSpawnedUnit != null)
        {
            targetUnit = command.oTargetSpawnObject.oSpawnedUnit;
        }
        else if(command.oTargetUnit != null)
        {
            targetUnit = command.oTargetUnit;
        }
        return targetUnit;
    }

    protected override void Update()
    {
        base.Update();

        foreach (MoveCommand oMoveCommand in aMoveCommands)
        {
            if (oMoveCommand.bWaitingForTargetReached && oMoveCommand.oActionToTriggerWhenReached != null)
            {
                // This resolves the unit the same way as GetTargetUnit, so arrival is checked
                // against whichever unit the spawn slot holds now.
                Entity_Unit targetUnit = null;
                if (oMoveCommand.oTargetSpawnObject != null && oMoveCommand.oTargetSpawnObject.oSpawnedUnit != null)
                {
                    targetUnit = oMoveCommand.oTargetSpawnObject.oSpawnedUnit;
                }
                else if (oMoveCommand.oTargetUnit != null)
                {
                    targetUnit = oMoveCommand.oTargetUnit;
                }

                // Commands without a follow-up action are never polled, so their waiting flag
                // stays set.
                if (targetUnit != null && targetUnit.DistanceToPoint(oMoveCommand.targetLocation.transform.position) < fDistanceToPointReachedValidation)
                {
                    TriggeringUnit = targetUnit;
                    oMoveCommand.bWaitingForTargetReached = false;

                    // This passes on this action's instant mode, so after a skip the follow-up
                    // also runs as an instant sequence.
                    oMoveCommand.oActionToTriggerWhenReached.DoAction(this, instantSequence);
                    // At most one command completes per frame: if two units arrive together, the
                    // second follow-up fires on the next frame.
                    break;
                }
            }
        }
    }

    public override void Skip()
    {
        base.Skip();

        foreach (MoveCommand oMoveCommand in aMoveCommands)
        {
            Entity_Unit targetUnit = GetTargetUnit(oMoveCommand);

            if (targetUnit != null && oMoveCommand.targetLocation)
            {
                // The waiting flags stay set, so after the teleport the next Update sees the units
                // at their targets and fires the follow-ups in instant mode.
                targetUnit.AIBehaviour.MoveBehaviourAstar.Teleport(oMoveCommand.targetLocation.transform.position);
            }
        }
    }

    public override List<TripwireError> CheckForErrors()
    {
        List<TripwireError> errors = base.CheckForErrors();

        if (aMoveCommands == null)
        {
            errors.Add(new TripwireError{errorMessage = "aMoveCommands is null", severityLevel = ErrorSeverityLevel.ESL_Error, tripwireErrorTarget = gameObject});
        }
        else
        {
            if (aMoveCommands.Count < 1)
            {
                errors.Add(new TripwireError{errorMessage = "no MoveCommands have been assigned", severityLevel = ErrorSeverityLevel.ESL_Warning, tripwireErrorTarget = gameObject});
            }
            else
            {
                foreach (MoveCommand command in aMoveCommands)
                {
                    if (command == null)
                    {
                        errors.Add(new TripwireError{errorMessage = "movecommand " + aMoveCommands.IndexOf(command) + " is null", severityLevel = ErrorSeverityLevel.ESL_Error, tripwireErrorTarget = gameObject});
                    }
                    else
                    {
                        if (command.oTargetSpawnObject == null && command.oTargetUnit == null)
                        {
                            errors.Add(new TripwireError{errorMessage = "movecommand " + aMoveCommands.IndexOf(command) + " no objects found to give command to", severityLevel = ErrorSeverityLevel.ESL_Error, tripwireErrorTarget = gameObject});
                        }

                        // Each location must exist and carry a NetworkIdentity; both failures are
                        // reported under one message.
                        if (command.targetLocation == null || command.targetLocation.GetComponent<NetworkIdentity>() == null)
                        {
                            errors.Add(new TripwireError{errorMessage = "movecommand " + aMoveCommands.IndexOf(command) + " target location is null or is missing a networkidentity", severityLevel = ErrorSeverityLevel.ESL_Error, tripwireErrorTarget = gameObject});
                        }
                    }
                }
            }
        }

        return errors;
    }
}
