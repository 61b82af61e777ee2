using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GroupMover : WarpartyNetworkBehaviour, ITrigger
{

	public BezierSpline oWalkSpline;

	public float fWalkSpeed;

	public bool lookForward;

	/// <summary>
	/// Walk distance when a friendly unit is within this distance of the runway, if zero this won't check
	/// </summary>
	public float fDistanceFromFriendlyUnitToStartWalking = 5f;

	/// <summary>
	/// Walk distance when an enemy is within this distance of the runway, if zero this won't check
	/// </summary>
	public float fDistanceFromEnemyToStopWalking = 5f;

	/// <summary>
	/// Time to jump forward immediately after activation, an extremely hacky way to make up for lost runway length
	/// </summary>
	public float fTimeJumpOnActivateWalk = 1.0F;

	public LevelAction oLevelActionOnArrival;

	public bool bCheckDistanceFromFollower;
	/// <summary>
	/// The dummies currently following us: the dictionary holds the relative transform for each
	/// </summary>
    protected Dictionary<EntityAiBehaviourDummy, Vector3> aFollowers = new Dictionary<EntityAiBehaviourDummy, Vector3>();

    protected int iCurrentCurve;
    private float fProgress;
	
	public bool bShouldWalk;

    protected float fWalkCheckTimestamp;
	public float fWalkCheckInterval = 0.2f;
    protected bool bPrevCanWalk;
	protected bool bPrevWalk;

    protected override void Start()
    {
        transform.position = oWalkSpline.GetPoint(0);
        transform.rotation = Quaternion.identity;
    }

    private void Update()
    {
        if (bShouldWalk && CanWalk())
        {
            // Fraction of the current curve covered this frame: walk speed divided by that curve's
            // length. Speed 2 on a 10-unit curve at 0.1 s per frame gives 0.02.
            float f = Time.deltaTime * fWalkSpeed / oWalkSpline.GetCurveLength(iCurrentCurve);

			// Only on the first walking frame after a stop, also add fTimeJumpOnActivateWalk
			// seconds of travel. Speed 2 and 1 s of jump on a 10-unit curve adds 0.2 at once.
			if (!bPrevWalk)
			{
				f += fTimeJumpOnActivateWalk * fWalkSpeed / oWalkSpline.GetCurveLength(iCurrentCurve);
				bPrevWalk = true;
			}
			if (fProgress + f >= 1)
            {
                iCurrentCurve++;
                if (iCurrentCurve >= oWalkSpline.CurveCount)
                {
                    // The last curve is finished: the arrival action runs once and walking stops,
                    // so the position is left as last set.
                    if (oLevelActionOnArrival != null) oLevelActionOnArrival.DoAction(this);
					bShouldWalk = false;
                }
                else
                {
                    // The overshoot is carried into the next curve as the same distance, so curves
                    // of different length keep a steady pace (the activation jump included).
                    fProgress = (fProgress + f - 1) * oWalkSpline.GetCurveLength(iCurrentCurve - 1) / oWalkSpline.GetCurveLength(iCurrentCurve);
                }
            }
            else
            {
                fProgress += f;
            }
            // Checked again because arrival above may have just cleared bShouldWalk; then the
            // curve index is past the end and must not be sampled.
            if (bShouldWalk)
            {
                Vector3 p = oWalkSpline.GetPoint(iCurrentCurve, fProgress);
                transform.position = p;
                if (lookForward)
                {
                    transform.LookAt(p + oWalkSpline.GetDirection(iCurrentCurve, fProgress));
                }
            }
        }
		else
		{
			// Resetting this makes the next start of walking apply the activation jump again.
			bPrevWalk = false;
		}
    }

    /// <summary>
    /// The result is cached for fWalkCheckInterval seconds so the unit queries are not run every
    /// frame. Between checks the last answer is returned.
    /// </summary>
    public bool CanWalk()
    {
        if (Time.time - fWalkCheckTimestamp > fWalkCheckInterval)
        {
            fWalkCheckTimestamp = Time.time;

            if (bCheckDistanceFromFollower)
            {
				bool bFriendlyNearby = false;
				// Living units on the aggressive team; a null HealthComponent counts as alive.
				List<Entity_Unit> aBadUnits = LevelCollectionManager.Instance.aAllEntityUnits.Where(e => (e.HealthComponent == null || e.HealthComponent.GetHealth() > 0) && e.eTeamSetting == BaseEntity.EentityTeams.TEAM_Agressive).ToList();
				var aGoodUnits = LevelCollectionManager.Instance.GetPlayerEntities(WarpartyPlayer.Local).Where(e => e.HealthComponent == null || e.HealthComponent.GetHealth() > 0);
				
				
				// With no followers the loop does nothing, so bFriendlyNearby stays false and the
				// group never walks in this mode.
				foreach (var follower in aFollowers)
				{
					// Any enemy close to any follower stops the walk at once.
					if (aBadUnits.Any(e => e.DistanceToEntity(follower.Key.oEntity) < fDistanceFromEnemyToStopWalking))
					{
						bPrevCanWalk = false;
						return bPrevCanWalk;
					}
					

					if (!bFriendlyNearby)
					{
						if (fDistanceFromFriendlyUnitToStartWalking <= 0 || aGoodUnits.Any(e => e.DistanceToEntity(follower.Key.oEntity) < fDistanceFromFriendlyUnitToStartWalking))
						{
							bFriendlyNearby = true;
						}
					}					
				}
				// Enemies close to the mover itself stop the walk too, even when the followers are
				// clear.
				if (aBadUnits.Any(e => e.DistanceToPoint(transform.position) < fDistanceFromEnemyToStopWalking))
				{
					bPrevCanWalk = false;
					return bPrevCanWalk;
				}
				
				bPrevCanWalk = bFriendlyNearby;
				return bPrevCanWalk;
            }
			else
			{
				// A distance of zero or less drops the range test, so any living local player
				// entity lets the group walk.
				var aGoodUnits = LevelCollectionManager.Instance.GetPlayerEntities(WarpartyPlayer.Local).Where(e => (e.HealthComponent == null || e.HealthComponent.GetHealth() > 0) && (fDistanceFromFriendlyUnitToStartWalking <= 0 ||e.DistanceToPoint(transform.position) < fDistanceFromFriendlyUnitToStartWalking));
				if (aGoodUnits.Any())
				{
					bPrevCanWalk = true;
					return bPrevCanWalk;
				}
				else
				{
					bPrevCanWalk = false;
					return bPrevCanWalk;
				}
			}
        }
        else
        {
            return bPrevCanWalk;
        }
    }
	
	/// <summary>
	/// Add a dummy to follow us
	/// </summary>
	/// <param name="followingDummy">The dummy that follows us</param>
	/// <returns>The transform location that the dummy wants to be at, relative to our transform</returns>
    public Vector3 AddFollower(EntityAiBehaviourDummy followingDummy)
    {
        if (followingDummy != null)
        {
            // The offset is taken at join time and a repeat call replaces the stored offset.
            aFollowers[followingDummy] = followingDummy.transform.position - transform.position;
            // The death listener drops the dead followers so walk checks never measure from them.
            followingDummy.oEntity.EventOnDeath.AddListener(CleanInvalidFollowers);
            return aFollowers[followingDummy];
        }
        else return Vector3.zero;
    }
	
	/// <summary>
	/// Notify when a dummy is no longer following us
	/// </summary>
	/// <param name="followingDummy">The dummy that no longer follows us</param>	
    public void RemoveFollower(EntityAiBehaviourDummy followingDummy)
    {
        if (aFollowers.Keys.Contains(followingDummy))
        {
            aFollowers.Remove(followingDummy);
        }
    }

    /// <summary>
    /// Removals go into a separate list because the dictionary cannot change while it is being
    /// enumerated.
    /// </summary>
    public void CleanInvalidFollowers(BaseEntity source, BaseEntity killer)
    {
        List<EntityAiBehaviourDummy> aToRemove = new List<EntityAiBehaviourDummy>();
        foreach (var follower in aFollowers)
        {
            if (follower.Key.oEntity.HealthComponent.GetHealth() <= 0)
            {
                aToRemove.Add(follower.Key);
            }
        }
        foreach (var follower in aToRemove)
        {
            aFollowers.Remove(follower);
        }
    }

    public void CleanFollowers()
    {
        aFollowers.Clear();
    }
	
	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.green;
		Gizmos.DrawWireSphere(transform.position, fDistanceFromFriendlyUnitToStartWalking);
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, fDistanceFromEnemyToStopWalking);
	}
}
