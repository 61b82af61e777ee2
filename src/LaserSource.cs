/*
 * Turns a laser aimed at one fixed LaserEndPoint on or off, passing the state to that endpoint so
 * its chain follows. A particle effect runs from this object to the target while the laser is on.
 */
using Polarith.AI.Move;
using UnityEngine;
using UnityEngine.Events;

public class LaserSource : WarpartyNetworkBehaviour
{

    public bool bBroadCastingLaser;
    public LaserEndPoint oLaserTarget;
    public ConnectingParticleEffect oParticlePrefab;

    protected ConnectingParticleEffect oLaserEffect;

    public void Activate()
    {
        // Repeat calls while the laser is already on do nothing, so the endpoint is activated only
        // once.
        if (bBroadCastingLaser) return;

        oLaserTarget.Activate();
        bBroadCastingLaser = true;
        if (oLaserEffect == null && oParticlePrefab != null)
        {
            oLaserEffect = Instantiate(oParticlePrefab);
            oLaserEffect.target = oLaserTarget.transform;
            oLaserEffect.origin = transform;
        }
    }

    public void DeActivate()
    {
        if (!bBroadCastingLaser) return;

        oLaserTarget.DeActivate();
        bBroadCastingLaser = false;
        if (oLaserEffect != null)
        {
            Destroy(oLaserEffect.gameObject);
        }
    }
}
