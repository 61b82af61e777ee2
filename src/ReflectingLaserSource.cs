/*
 * Casts a laser along transform.forward each frame while broadcasting, passing through
 * non-blocking switches and stopping at the first other collider or at the maximum range. It
 * tracks the single reflector it currently hits, adding itself to a newly hit reflector and
 * removing itself from the previous one. Switches hit are compared with those of the last frame,
 * so only changes reach AddLaser and RemoveLaser. Turning the beam off through SetLaser releases
 * every reflector and switch and destroys the drawn line.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class ReflectingLaserSource : WarpartyNetworkBehaviour
{

    [Header("LaserSource settings")]
    public LineRenderer oLaserPrefab;
    public bool bBroadCastingLaser;

    public float fLaserWidth = 0.1f;
    /// <summary>
    /// The reflector this beam ends on, or null; that reflector holds this transform in its source
    /// list.
    /// </summary>
    protected ReflectingLaserReflector oCurrentReflectorhit;
    protected LineRenderer oLaserRenderer;
    protected List<ReflectingLaserSwitch> oSwitchesHitByThisLaser = new List<ReflectingLaserSwitch>();
    protected float fLaserMaxdistance = 200;

    private void Update()
    {
        if (!bBroadCastingLaser) return;

        // The line renderer is created on the first frame the laser broadcasts.
        if (oLaserRenderer == null && oLaserPrefab != null)
        {
            oLaserRenderer = Instantiate(oLaserPrefab);
        }

        Ray ray = new Ray(transform.position, transform.forward);
        RaycastHit hit;

        List<ReflectingLaserSwitch> aNewSwitchesHit = new List<ReflectingLaserSwitch>();

        bool bLaserEnded = false;
        Vector3 laserEndpos = ray.origin + ray.direction * fLaserMaxdistance;
        while (!bLaserEnded)
        {
            if (Physics.SphereCast(ray, fLaserWidth, out hit, fLaserMaxdistance, Utility.RayCastOnlyLoS | Utility.RayCastOnlyLaser))
            {
                ReflectingLaserReflector otherReflector = hit.collider.gameObject.GetComponent<ReflectingLaserReflector>();
                ReflectingLaserSwitch otherLaserSwitchHit = hit.collider.gameObject.GetComponent<ReflectingLaserSwitch>();
                
                if (otherLaserSwitchHit != null)
                {
                    aNewSwitchesHit.Add(otherLaserSwitchHit);
                    if (!otherLaserSwitchHit.bStopsLaser)
                    {
                        // The cast continues from the switch's hit point in the same direction.
                        ray.origin = hit.point;
                    }
                    else
                    {
                        // A blocking switch hides any reflector behind it, so the previous
                        // reflector is released.
                        if (oCurrentReflectorhit != null)
                        {
                            oCurrentReflectorhit.RemoveLaserReflection(transform);
                            oCurrentReflectorhit = null;
                        }
                        bLaserEnded = true;
                    }
                }
                else
                {
                    if (oCurrentReflectorhit != null)
                    {
                        // Moving to a different reflector, or to a plain collider where
                        // otherReflector is null, releases the old reflector first.
                        if (otherReflector != oCurrentReflectorhit)
                        {
                            oCurrentReflectorhit.RemoveLaserReflection(transform);
                        }
                    }
                    if (otherReflector != null)
                    {
                        // Called every frame while the same reflector stays hit; the reflector's
                        // Contains check keeps a single entry for this source.
                        otherReflector.AddLaserReflection(transform);
                    }
                    oCurrentReflectorhit = otherReflector;
                    bLaserEnded = true;
                }
                laserEndpos = hit.point;
            }
            else
            {
                // Nothing in range: the beam ends at full length and any reflector it held is
                // released.
                if (oCurrentReflectorhit != null)
                {
                    oCurrentReflectorhit.RemoveLaserReflection(transform);
                    oCurrentReflectorhit = null;
                }
                bLaserEnded = true;
            }

        }
        // With no prefab set, oLaserRenderer stays null and nothing is drawn.
        if (oLaserRenderer != null)
        {
            oLaserRenderer.SetPosition(0, transform.position);
            oLaserRenderer.SetPosition(oLaserRenderer.positionCount - 1, laserEndpos);
        }

        foreach (var newLaserSwitchHit in aNewSwitchesHit)
        {
            // Same comparison as in the reflector: switches hit in both frames leave the old list,
            // new ones get AddLaser, and any switch still in the old list has lost the beam.
            if (oSwitchesHitByThisLaser.Contains(newLaserSwitchHit))
            {
                oSwitchesHitByThisLaser.Remove(newLaserSwitchHit);
            }
            else
            {
                newLaserSwitchHit.AddLaser(transform);
            }
        }
        foreach (var oldLaserSwitchHit in oSwitchesHitByThisLaser)
        {
            oldLaserSwitchHit.RemoveLaser(transform);
        }
        oSwitchesHitByThisLaser = aNewSwitchesHit;

    }

    public void SetLaser(bool bEnabled)
    {
        // Setting the state the laser already has does nothing.
        if (bEnabled != bBroadCastingLaser)
        {
            bBroadCastingLaser = bEnabled;
            if (!bBroadCastingLaser)
            {
                // Once off, Update returns early, so hits must be released here or reflectors and
                // switches would stay lit.
                if (oCurrentReflectorhit != null)
                {
                    oCurrentReflectorhit.RemoveLaserReflection(transform);
                    oCurrentReflectorhit = null;
                }
                if (oSwitchesHitByThisLaser.Count > 0)
                {
                    foreach (ReflectingLaserSwitch sw in oSwitchesHitByThisLaser)
                    {
                        sw.RemoveLaser(transform);
                    }
                    oSwitchesHitByThisLaser.Clear();
                }

                if(oLaserRenderer != null)
                {
                    Destroy(oLaserRenderer.gameObject);
                }
            }
        }
    }
    public void OnDrawGizmos()
    {
        GizmosExtension.DrawArrow(Color.green, transform.position, transform.position + transform.forward, transform.up, transform.right, 0.5f);
    }
}
