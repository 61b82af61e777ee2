/*
 * Links laser endpoints into chains: activating an endpoint activates the target it currently
 * points at, which then activates its own target, and deactivation spreads the same way.
 * NextTarget and PreviousTarget change which list entry is the current target, and move the
 * activation over when this endpoint is on. A particle effect runs from this endpoint to its
 * current target while it is active, and a level action fires on each on or off change.
 */
using System.Collections.Generic;
using Polarith.AI.Move;
using UnityEngine;
using UnityEngine.Events;

public class LaserEndPoint : WarpartyNetworkBehaviour, ITrigger
{
    public LevelAction oLevelActionOnActivate;
    public LevelAction oLevelActionOnDeActivate;
    [HideInInspector]
	public bool bActivated;

    /// <summary>
    /// Only the entry at iCurrentTargetIndex is driven. The index is kept across deactivation, so
    /// the selection is remembered.
    /// </summary>
    public List<LaserEndPoint> oTargets = new List<LaserEndPoint>();
    protected int iCurrentTargetIndex;
    public ConnectingParticleEffect oParticlePrefab;

    protected ConnectingParticleEffect oLaserEffect;

	public void Activate()
	{
		// bActivated is set before the call is forwarded, so a loop of endpoints stops at the
		// first one that is already on instead of recursing without end.
		if(bActivated)
			return;

		bActivated = true;

		if(oTargets.Count > 0)
		{
            if (oTargets[iCurrentTargetIndex] == null)
            {
                Debug.LogError("Current target does not exist on activate, it might be null", this);
            }
            else
            {
                oTargets[iCurrentTargetIndex].Activate();
                // The effect is created only if none exists yet. With no prefab set, activation
                // still spreads but nothing is drawn.
                if (oLaserEffect == null && oParticlePrefab != null)
                {
                    oLaserEffect = Instantiate(oParticlePrefab);
                    oLaserEffect.target = oTargets[iCurrentTargetIndex].transform;
                    oLaserEffect.origin = transform;
                }
            }
        }

		if(oLevelActionOnActivate != null)
		{
			oLevelActionOnActivate.DoAction(this);
		}
	}
	
	public void DeActivate()
	{
		if(!bActivated)
			return;

		bActivated = false;
		
		if(oTargets.Count > 0)
		{
            if (oTargets[iCurrentTargetIndex] == null)
            {
                Debug.LogError("Current target does not exist on deactivate, it might be null", this);
            }
            else
            {
                oTargets[iCurrentTargetIndex].DeActivate();
            }
        }

		if(oLevelActionOnDeActivate != null)
		{
			oLevelActionOnDeActivate.DoAction(this);
		}
        if (oLaserEffect != null)
        {
            Destroy(oLaserEffect.gameObject);
        }

    }

    public void NextTarget()
    {
        // With zero or one target there is nothing to rotate to, so the call is ignored.
        if (oTargets.Count <= 1) return;

        if (oTargets[iCurrentTargetIndex] == null)
        {
            Debug.LogError("Current target does not exist on deactivate, it might be null", this);
        }
        else
        {
            // The old target is switched off even when this endpoint is inactive; the target's own
            // bActivated guard makes that call do nothing if it is already off.
            oTargets[iCurrentTargetIndex].DeActivate();
        }
        
        // Wraps forward: with three targets, index 2 becomes 3 and then resets to 0.
        iCurrentTargetIndex++;
        if (iCurrentTargetIndex >= oTargets.Count)
        {
            iCurrentTargetIndex = 0;
        }

        // An inactive endpoint only moves its selection; Activate turns the new target on later.
        if (!bActivated) return;

        if (oTargets[iCurrentTargetIndex] == null)
        {
            Debug.LogError("Current target does not exist on activate, it might be null", this);
        }
        else
        {
            oTargets[iCurrentTargetIndex].Activate();
            // An existing effect is pointed at the new target instead of being recreated.
            if (oLaserEffect != null)
            {
                oLaserEffect.target = oTargets[iCurrentTargetIndex].transform;
            }
            else if (oParticlePrefab != null)
            {
                oLaserEffect = Instantiate(oParticlePrefab);
                oLaserEffect.target = oTargets[iCurrentTargetIndex].transform;
                oLaserEffect.origin = transform;
            }
        }
    }
    
    public void PreviousTarget()
    {
        if (oTargets.Count <= 1) return;

        if (oTargets[iCurrentTargetIndex] == null)
        {
            Debug.LogError("Current target does not exist on deactivate, it might be null", this);
        }
        else
        {
            oTargets[iCurrentTargetIndex].DeActivate();
        }

        // Wraps backward: index 0 becomes -1 and then Count - 1.
        iCurrentTargetIndex--;
        if (iCurrentTargetIndex < 0)
        {
            iCurrentTargetIndex = oTargets.Count - 1;
        }

        if (!bActivated) return;

        if (oTargets[iCurrentTargetIndex] == null)
        {
            Debug.LogError("Current target does not exist on activate, it might be null", this);
        }
        else
        {
            oTargets[iCurrentTargetIndex].Activate();
            if (oLaserEffect != null)
            {
                oLaserEffect.target = oTargets[iCurrentTargetIndex].transform;
            }
            else if (oParticlePrefab != null)
            {
                oLaserEffect = Instantiate(oParticlePrefab);
                oLaserEffect.target = oTargets[iCurrentTargetIndex].transform;
                oLaserEffect.origin = transform;
            }
        }
    }

    
}
