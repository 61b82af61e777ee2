/*
 * Holds the settings of a player move order, but DoAction only does the base bookkeeping and logs
 * that the action is deprecated; Update and Skip defer to the base class.
 */
using UnityEngine.Networking;
using UnityEngine;

public class MovePlayerUnitToTargetAction : LevelAction, IUnitTrigger
{
    [Header("Move command for player settings")]
    public GameObject targetLocation;

    public Entity_Unit TriggeringUnit { get; protected set; }

    [HideInInspector]
    public bool bWaitingForTargetReached;
    [Tooltip("Action to trigger when the player has reached the point")]
    public LevelAction oActionToTriggerWhenReached;

    [Header("Tripwire Events")]
    public float fDistanceToPointReachedValidation = 1.0f;
    
    public override void DoAction(ITrigger trigger, bool instantSequence)
    {
        base.DoAction(trigger, instantSequence);
        Debug.Log("MovePlayerUnitToTargetAction has been deprecated", this);
    }

    protected override void Update()
    {
        base.Update();
    }

    public override void Skip()
    {
        base.Skip();
    }

    /// <summary>
    /// Casts a ray 3 units straight down from the target against terrain only and, if it hits a
    /// point on the navmesh, moves the target there. Otherwise the target stays where it is.
    /// </summary>
    void PlaceTargetMarkerOnTheGround()
    {
        Ray oDownRay = new Ray(targetLocation.transform.position, Vector3.down);        
        RaycastHit oRayCastHit;

        if(Physics.Raycast(oDownRay, out oRayCastHit, 3f, Utility.RayCastOnlyTerrain))
        {
            Vector3 vNavMeshPoint;
            if (Utility.IsPointOnNavmesh(oRayCastHit.point, out vNavMeshPoint))
            {
                targetLocation.transform.position = vNavMeshPoint;
            }
        }
    }
}
