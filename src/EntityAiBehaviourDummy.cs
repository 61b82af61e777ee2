using UnityEngine;

/// <summary>
/// A scripted unit AI without a will of its own: once assigned to a GroupMover it keeps the spot it
/// had relative to the mover when it joined, and walks along as the mover travels its spline.
/// </summary>
public class EntityAiBehaviourDummy : EntityAiBehaviour
{
    #region Variables

    /// <summary>
    /// The unit only re-paths when its spot moved further than this since the last order.
    /// </summary>
    public float fMinimumDistanceToUpdateMove = 0.5f;

    protected GroupMover oGroupMover;
    protected Vector3 vFollowOffset;
    protected Vector3 vLastMoveTarget;
    protected bool bHasMoveTarget = false;

    #endregion

    #region Group mover

    public GroupMover GetGroupMover()
    {
        return oGroupMover;
    }

    /// <summary>
    /// Starts following the mover, leaving the one followed before.
    /// </summary>
    public void AssignToGroupMover(GroupMover mover)
    {
        if (oGroupMover != null && oGroupMover != mover)
        {
            oGroupMover.RemoveFollower(this);
        }

        oGroupMover = mover;
        bHasMoveTarget = false;

        if (oGroupMover != null)
        {
            vFollowOffset = oGroupMover.AddFollower(this);
        }
    }

    /// <summary>
    /// Stops following the current mover.
    /// </summary>
    public void UnassignFromGroupMover()
    {
        if (oGroupMover != null)
        {
            oGroupMover.RemoveFollower(this);
        }
        oGroupMover = null;
        bHasMoveTarget = false;
    }

    #endregion

    #region AI update

    public override void AiUpdate()
    {
        base.AiUpdate();

        if (oGroupMover == null || (oEntity.HasAnimatorHandler && oEntity.AnimatorHandler.IsDead))
            return;

        Vector3 vTarget = oGroupMover.transform.position + vFollowOffset;
        if (!bHasMoveTarget || (vTarget - vLastMoveTarget).sqrMagnitude > fMinimumDistanceToUpdateMove * fMinimumDistanceToUpdateMove)
        {
            vLastMoveTarget = vTarget;
            bHasMoveTarget = true;
            HandleMoveCommand(vTarget, false);
        }
    }

    public override void OnEntityDied(BaseEntity source, BaseEntity killSource)
    {
        base.OnEntityDied(source, killSource);
        UnassignFromGroupMover();
    }

    #endregion
}
