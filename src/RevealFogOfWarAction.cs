/*
 * Clears fog of war around a list of target objects, once per instance and only when run on the
 * server. With bGrantVisionAsWell it spawns a vision-giving entity at each target, owned by the
 * triggering unit's owner or by WarpartyPlayer.Local, and an RPC makes clients apply the same
 * vision range. Otherwise it asks clients to build cube cutouts on the static fog layer using a
 * copy of oMat; this goes either to every client or only to the triggering unit's owner.
 * CheckForErrors reports missing or null targets.
 */
using System.Collections.Generic;
using RewiredConsts;
using Photon.Pun;
using UnityEngine;

public class RevealFogOfWarAction : LevelAction
{
    [Tooltip("material used to create alternate shaped cutouts in the fog of war")]
    public Material oMat;

    [Tooltip("list of target location to reveal fog of war")]
    public List<GameObject> FogWarRevealTargets;

    [Tooltip("should the fog of war only clear for the owner of the triggering entity")]
    public bool bOnlyRevealForTriggeringOwner;

    [Header("Additional vision settings")]
    public bool bGrantVisionAsWell;

    /// <summary>
    /// Prefab spawned at each target when vision is granted; its vision range is set to half of
    /// radius.
    /// </summary>
    public BaseEntity oEntityUsedToGiveVision;

    [Header("Static fog reveal options")]
    [Tooltip("Size of the area to reveal")]
    public float radius = 10f;

    /// <summary>
    /// Latches on the first server run, so every later trigger does nothing for the life of this
    /// component.
    /// </summary>
    bool executed;

    public override void DoAction(ITrigger trigger, bool instantSequence)
    {
        base.DoAction(trigger, instantSequence);

        // Only the server decides what to reveal; clients receive the result through the RPCs
        // below.
        if(executed == false && WarpartyNetworkBehaviour.isServer)
        {
            executed = true;

            if(enableDebugLogs)
            {
                Debug.Log("RevealFogOfWarAction: ");
            }

            if(bGrantVisionAsWell)
            {
                if(bOnlyRevealForTriggeringOwner)
                {
                    IUnitTrigger _unitTrigger = (IUnitTrigger)trigger;
                    if(_unitTrigger != null)
                    {
                        if(_unitTrigger.TriggeringUnit != null)
                        {
                            foreach (var _target in FogWarRevealTargets)
                            {
                                // The entity belongs to the triggering unit's owner and takes that
                                // unit as its source, so only that player gains the vision.
                                BaseEntity _entity = Utility.CreateEntity<BaseEntity>(_target.transform.position, Quaternion.identity, oEntityUsedToGiveVision, _unitTrigger.TriggeringUnit.GetOwner(), _unitTrigger.TriggeringUnit, false, true);
                                _entity.ActualVisionRange = radius / 2;
                                RpcSetvisionForFogObject(_entity.gameObject);
                            }
                        }
                    }
                }
                else
                {
                    foreach (var _target in FogWarRevealTargets)
                    {
                        // With no source unit, ownership falls to WarpartyPlayer.Local.
                        BaseEntity _entity = Utility.CreateEntity<BaseEntity>(_target.transform.position, Quaternion.identity, oEntityUsedToGiveVision, WarpartyPlayer.Local, null, false, true);
                        _entity.ActualVisionRange = radius / 2;
                        RpcSetvisionForFogObject(_entity.gameObject);
                    }
                }
            }
            else
            {
                if(bOnlyRevealForTriggeringOwner)
                {
                    IUnitTrigger _unitTrigger = (IUnitTrigger)trigger;
                    if(!Utility.IsNullOrDestroyed(_unitTrigger))
                    {
                        if(_unitTrigger.TriggeringUnit.HasOwner)
                        {
                            // Sent only to the owner's client connection, so only that player sees
                            // the cutouts.
                            TargetCreateStaticFogObject(_unitTrigger.TriggeringUnit.GetOwner().connectionToClient);
                        }
                    }
                }
                else
                {
                    RpcCreateStaticFogObject();
                }
            }
        }
    }

    void TargetCreateStaticFogObject(WarpartyPlayer targetPlayer)
    {
        TargetRPC(nameof(PUNTargetCreateStaticFogObject), targetPlayer, new object[0]);
    }

    [PunRPC]
    protected void PUNTargetCreateStaticFogObject()
    {
        CreateStaticFogObjects();
    }

    void RpcCreateStaticFogObject()
    {
        RPC(nameof(PUNRpcCreateStaticFogObject), new object[0]);
    }

    [PunRPC]
    protected void PUNRpcCreateStaticFogObject()
    {
        CreateStaticFogObjects();
    }

    void CreateStaticFogObjects()
    {
        // Cutouts are visual only, so a process that is not a client refuses to build them.
        if(isClient == false)
        {
            Debug.LogWarning("Attempted to call CreateStaticFogObjects on a non-client");
            return;
        }

        Material _mat;
        if(oMat != null)
        {
            // Copying the material keeps the aperture colour change off the shared asset.
            _mat = new Material(oMat);
            _mat.SetColor("_ApertureColor", Color.white);
        }
        else
        {
            // Without a material there is nothing to cut with, so no cutouts are made.
            return;
        }

        foreach (var _target in FogWarRevealTargets)
        {
            GameObject _cutoutObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
            _cutoutObject.name = "RevealFOWobject";
            Vector3 _markerPos = _target.transform.position;
            // Every cutout is placed at the minimap icon height rather than at its target's
            // height, so all of them share one plane.
            _markerPos.y = WarpartyPlayer.Local.oRenderingManager.fActualMinimapIconHeight;
            _cutoutObject.transform.position = _markerPos;
            _cutoutObject.GetComponent<Renderer>().material = _mat;
            _cutoutObject.transform.rotation = Quaternion.LookRotation(Vector3.down);
            _cutoutObject.transform.localScale = new Vector3(radius, radius, radius) * 2;
            _cutoutObject.layer = PlayerRenderingManagerComponent.iStaticFogLayer;

            if(enableDebugLogs)
            {
                Debug.Log("Created FoW cutout at " + _target.name + " for " + name);
            }
        }
    }

    void RpcSetvisionForFogObject(GameObject target)
    {
        RPC(nameof(PUNRpcSetvisionForFogObject), target);
    }

    [PunRPC]
    protected void PUNRpcSetvisionForFogObject(GameObject target)
    {
        // Each client applies the vision range to its own copy of the spawned entity, using this
        // component's radius.
        target.GetComponent<BaseEntity>().ActualVisionRange = radius / 2;
    }

    public override List<TripwireError> CheckForErrors()
    {
        List<TripwireError> _ret = base.CheckForErrors();

        // A null list counts as an error, while an empty list is only a warning.
        if(FogWarRevealTargets == null)
        {
            _ret.Add(new TripwireError(){ errorMessage = "FogWarRevealTargets is null", severityLevel = ErrorSeverityLevel.ESL_Error, tripwireErrorTarget = this.gameObject});
        }
        else if(FogWarRevealTargets.Count < 1)
        {
            _ret.Add(new TripwireError(){ errorMessage = "no FogWarRevealTargets have been assigned", severityLevel = ErrorSeverityLevel.ESL_Warning, tripwireErrorTarget = this.gameObject});
        }
        else
        {
            foreach (var _target in FogWarRevealTargets)
            {
                if(_target == null)
                {
                    _ret.Add(new TripwireError(){ errorMessage = "RevealTarget " + FogWarRevealTargets.IndexOf(_target) + " is null", severityLevel = ErrorSeverityLevel.ESL_Error, tripwireErrorTarget = this.gameObject});
                }
            }
        }

        return _ret;
    }
}
