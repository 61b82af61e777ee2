/*
 * Laser target that fires a level action on the server when its first beam arrives and another
 * when its last beam leaves; bStopsLaser decides whether beams end here or pass through.
 */
using System.Collections.Generic;
using UnityEngine;


[RequireComponent(typeof(Collider))]
public class ReflectingLaserSwitch : WarpartyNetworkBehaviour, ITrigger
{
    [Header("Laser switch settings")]
    public bool bStopsLaser;
    public LevelAction oLevelActionOnActivate;
    public LevelAction oLevelActionOnDeactivate;

    protected List<Transform> aActivationSources = new List<Transform>();

    protected override void Start()
    {
        gameObject.layer = Utility.iLaserLayer;
    }

    public void AddLaser(Transform source)
    {
        // Added without a duplicate check. RemoveLaser takes out one entry per call, so a source
        // added twice needs two removals before the count reaches zero.
        aActivationSources.Add(source);
        
        if (oLevelActionOnActivate != null && aActivationSources.Count == 1 && WarpartyNetworkBehaviour.isServer)
        {
            oLevelActionOnActivate.DoAction(this);
        }
    }

    public void RemoveLaser(Transform source)
    {
        if (aActivationSources.Contains(source))
        {
            aActivationSources.Remove(source);
        }

        if (oLevelActionOnDeactivate != null && aActivationSources.Count <= 0 && WarpartyNetworkBehaviour.isServer)
        {
            oLevelActionOnDeactivate.DoAction(this);
        }
    }

}
