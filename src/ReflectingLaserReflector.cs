/*
 * Bounces laser beams: each incoming source position is mirrored across the plane facing
 * transform.forward, and the reflected ray is cast until it ends on a reflector, a blocking
 * switch, another collider or the maximum range. Each frame, the reflectors and switches hit are
 * compared with those of the last frame, so only changes call the Add and Remove methods, with
 * this transform passed as the source. Chains of reflectors build up this way one frame at a time,
 * and level actions fire on the server when the first source arrives or the last one leaves.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class ReflectingLaserReflector : WarpartyNetworkBehaviour, ITrigger
{
    [Header("Reflector Settings")]
    public LineRenderer oLaserPrefab;
    public LevelAction oLevelActionOnActivate;
    public LevelAction oLevelActionOnDeactivate;
    public float fLaserWidth = 0.1f;

    /// <summary>
    /// Positions of whatever is shining on this reflector; one beam and one line renderer exist for
    /// each entry.
    /// </summary>
    protected List<Transform> oLaserSources = new List<Transform>();
    protected List<ReflectingLaserReflector> oReflectorsHit = new List<ReflectingLaserReflector>();
    protected List<LineRenderer> oLaserRenderers = new List<LineRenderer>();
    protected List<ReflectingLaserSwitch> oSwitchesHitByThisLaser = new List<ReflectingLaserSwitch>();
    protected float fLaserMaxdistance = 200;

    protected override void Start()
    {
        gameObject.layer = Utility.iLaserLayer;
    }

    public void AddLaserReflection(Transform source)
    {
        if (!oLaserSources.Contains(source))
        {
            oLaserSources.Add(source);
        }
        // Fires whenever the list holds exactly one source after the call, and only on the server;
        // the source list itself is kept on every peer.
        if (oLevelActionOnActivate != null && oLaserSources.Count == 1 && WarpartyNetworkBehaviour.isServer)
        {
            oLevelActionOnActivate.DoAction(this);
        }          
    }

    public void RemoveLaserReflection(Transform source)
    {
        if (oLaserSources.Contains(source))
        {
            oLaserSources.Remove(source);
        }
        // Fires on the server once no sources remain.
        if (oLevelActionOnDeactivate != null && oLaserSources.Count <= 0 && WarpartyNetworkBehaviour.isServer)
        {
            oLevelActionOnDeactivate.DoAction(this);
        }
    }

    private void Update()
    {
        List<ReflectingLaserReflector> aNewReflectorsHit = new List<ReflectingLaserReflector>();
        List<ReflectingLaserSwitch> aNewSwitchesHit = new List<ReflectingLaserSwitch>();
        
        // Grows or shrinks the renderer pool to one per source. Extra renderers are removed from
        // the front, and renderers are matched to sources by their position in the list.
        while (oLaserRenderers.Count != oLaserSources.Count)
        {
            if (oLaserRenderers.Count < oLaserSources.Count)
            {
                oLaserRenderers.Add(Instantiate(oLaserPrefab));
            }
            else
            {
                Destroy(oLaserRenderers[0].gameObject);
                oLaserRenderers.RemoveAt(0);
            }    
        }
        
        Ray ray;
        RaycastHit hit;
        ReflectingLaserReflector otherReflector;
        ReflectingLaserSwitch otherLaserSwitchHit;
        int i = 0;

        foreach (Transform source in oLaserSources)
        {
            // Mirrors the incoming direction d = p - s across the plane whose normal n is forward:
            // d - 2(d·n)n. Example: with forward (0,0,1) and the source at (1,0,-1) relative to
            // this reflector, d = (-1,0,1) and d·n = 1, so the reflected direction is (-1,0,-1)
            // and the beam bounces back.
            ray = new Ray(transform.position, transform.position - source.position - 2 * Vector3.Dot(transform.position - source.position, transform.forward) * transform.forward);

            bool bLaserEnded = false;
            Vector3 laserEndpos = ray.origin + ray.direction * fLaserMaxdistance;
            while (!bLaserEnded)
            {
                if (Physics.SphereCast(ray, fLaserWidth, out hit, fLaserMaxdistance, Utility.RayCastOnlyLoS | Utility.RayCastOnlyLaser))
                {
                    otherReflector = hit.collider.gameObject.GetComponent<ReflectingLaserReflector>();
                    otherLaserSwitchHit = hit.collider.gameObject.GetComponent<ReflectingLaserSwitch>();
                    if (otherLaserSwitchHit != null)
                    {
                        aNewSwitchesHit.Add(otherLaserSwitchHit);
                        if (!otherLaserSwitchHit.bStopsLaser)
                        {
                            // A non-blocking switch is recorded, and the cast restarts from its
                            // hit point in the same direction.
                            ray.origin = hit.point;
                        }
                        else
                        {
                            bLaserEnded = true;
                        }
                    }
                    else if (otherReflector != null)
                    {
                        // Hitting another reflector ends this beam; that reflector draws the next
                        // segment in its own Update.
                        aNewReflectorsHit.Add(otherReflector);
                        bLaserEnded = true;
                    }
                    else
                    {
                        bLaserEnded = true;
                    }
                    laserEndpos = hit.point;
                }
                else
                {
                    bLaserEnded = true;
                }
            }
        
            oLaserRenderers[i].SetPosition(0, transform.position);
            // Only the first and last points are set, so any middle points from the prefab are
            // left as they are.
            oLaserRenderers[i].SetPosition(oLaserRenderers[i].positionCount - 1, laserEndpos);
            i++;
        }
        
        foreach (var newReflectorHit in aNewReflectorsHit)
        {
            // Reflectors hit in both frames are taken out of the old list, which leaves only those
            // no longer hit; reflectors hit for the first time are told about this one.
            if (oReflectorsHit.Contains(newReflectorHit))
            {
                oReflectorsHit.Remove(newReflectorHit);
            }
            else
            {
                newReflectorHit.AddLaserReflection(transform);
            }
        }

        foreach (var oldReflectorHit in oReflectorsHit)
        {
            if (!aNewReflectorsHit.Contains(oldReflectorHit))
            {
                oldReflectorHit.RemoveLaserReflection(transform);
            }
        }

        foreach (var newLaserSwitchHit in aNewSwitchesHit)
        {
            if (oSwitchesHitByThisLaser.Contains(newLaserSwitchHit))
            {
                oSwitchesHitByThisLaser.Remove(newLaserSwitchHit);
            }
            else
            {
                newLaserSwitchHit.AddLaser(transform);
            }
        }

        // Matching switches were already taken out above, so every switch left here has lost this
        // beam.
        foreach (var oldLaserSwitchHit in oSwitchesHitByThisLaser)
        {
            oldLaserSwitchHit.RemoveLaser(transform);
        }
        oReflectorsHit = aNewReflectorsHit;
        oSwitchesHitByThisLaser = aNewSwitchesHit;

    }
    public void OnDrawGizmos()
	{
        GizmosExtension.DrawQuad(Color.blue, transform.position, transform.up, transform.right, 2f, 2f);
	}
}
