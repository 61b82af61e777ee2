/*
 * Lets the local owner of a skill pick an entity as its target. The StartTargetting skill event
 * sends an RPC to the owner's client, which draws a range circle, and sets bTargetting, which
 * Photon serialization carries to other clients. Each frame on the owning local client, a click
 * picks the valid hovered entity nearest the cursor on screen. A target within range is sent to
 * the server right away. A target out of range is remembered and sent once the user comes within
 * range, and the cast is cancelled if the target stops being valid. ClearTargetting resets the
 * flags and removes the circle on the owner's client.
 */
using System.Linq;
using Photon.Pun;
using UnityEngine;

public class SkillTargetEntityComponent : BaseSkillComponent
{
    [Header("Targetting rules")]
    public float fMaxRange = 10.0f;
    /// <summary>
    /// Targets must be strictly farther than this, so the default 0 still excludes a target at
    /// distance 0.
    /// </summary>
    public float fMinRange = 0.0f;

    /// <summary>
    /// Matched against each target's UnitEntityType through Utility.CompareSourceToBitmask.
    /// </summary>
    [Tooltip("Entity types that are affected by this aura")][BitMask(typeof(UnitEntityType))]
    public UnitEntityType eEntityTypeToAffect;

    [Tooltip("Does this aura affect enemy units?")]
    public bool bAffectEnemyUnits = false;

    [Tooltip("Does this aura affect friendly units?")]
    public bool bAffectFriendlyUnits = true;

    [Header("Cursor settings")]
    public CursorSettings oInvalidCursor;
    public CursorSettings oValidCursor;

    public bool bUseRangeIndicator;
    public Texture2D oRangeIndicatorTexture;
    [Header("Range marker settings")]
    public Color oTargetMarkerColor = Color.white;
    protected GameObject oRangeIndicator;

    protected bool bTargetting = false;

    protected struct targetData
    {
        public Vector3 worldspacemouspos;
        public Vector3 targetDir;
    }
    /// <summary>
    /// Set when the clicked target was out of range; Update then rechecks distance and validity
    /// every frame.
    /// </summary>
    protected bool bWaitingForDistanceToCast;
    protected BaseEntity PrevTarget;

    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // The base data is written first and this flag after it, so reading must follow the same
        // order.
        base.OnPhotonSerializeView(stream, info);

        if (stream.IsWriting)
            stream.SendNext(bTargetting);
        if (stream.IsReading)
            bTargetting = (bool) stream.ReceiveNext();
    }

    public void SkillEventListener_StartTargetting()
    {
        // The RPC reaches only the owner's client; the flag reaches other clients through
        // OnPhotonSerializeView.
        TargetStartTargettingOnClient(oSkill.oSkillUser.GetOwner().connectionToClient);
        this.bTargetting = true;
    }

    void Update()
    {
        if (WarpartyNetworkBehaviour.isClient && oSkill.oSkillUser != null && oSkill.oSkillUser.GetOwner()  != null && oSkill.oSkillUser.GetOwner().isLocalPlayer && bTargetting)
        {
            if (InputController.Instance.GetButtonDown("SelectBuildSkill") && oSkill.oSkillUser.GetOwner().oMouseOverTargets.Count > 0)
            {
                // Drops invalid hovered entities, then takes the one whose projected center has
                // the smallest squared screen-space distance from the mouse.
                BaseEntity BestTarget = oSkill.oSkillUser.GetOwner().oMouseOverTargets.Where(e => IsValidTarget(e)).OrderBy(e => (GameCamera.MainCamera.WorldToScreenPoint(e.GetCenterPosition()) - Input.mousePosition).sqrMagnitude).FirstOrDefault();
                if (BestTarget != null)
                {
                    if (BestTarget.DistanceToEntity(oSkill.oSkillUser) < fMaxRange)
                    {
                        var player = oSkill.oSkillUser.GetOwner().GetComponent<HumanPlayer>();
                        if (player != null)
                            player.SendTargetEntityToServer(oSkill, BestTarget);
                    }
                    else
                    {
                        // Out of range: the target is kept, the range circle is removed and the
                        // cast waits for the user to come within range.
                        this.PrevTarget = BestTarget;
                        DestroyMarkers();
                        bWaitingForDistanceToCast = true;
                    }
                }
                else
                {
                    // Entities were hovered but none was a valid target, so the click cancels the
                    // cast.
                    var player = oSkill.oSkillUser.GetOwner().GetComponent<HumanPlayer>();
                    if (player != null)
                        player.CmdCancelSkillCast(gameObject);
                }
            }                   
            
            if (bWaitingForDistanceToCast)
            {
                // If the remembered target has died, moved inside fMinRange or no longer passes
                // the filters, the cast is cancelled instead of sent.
                if (!IsValidTarget(PrevTarget))
                {
                    var player = oSkill.oSkillUser.GetOwner().GetComponent<HumanPlayer>();
                    if (player != null)
                        player.CmdCancelSkillCast(gameObject);

                    bWaitingForDistanceToCast = false;
                }
                else if (oSkill.oSkillUser.DistanceToEntity(this.PrevTarget) < fMaxRange)
                {
                    var player = oSkill.oSkillUser.GetOwner().GetComponent<HumanPlayer>();
                    if (player != null)
                        player.SendTargetEntityToServer(oSkill, PrevTarget);

                    bWaitingForDistanceToCast = false;
                }
            }

            // The move/attack button cancels targeting at any point.
            if (InputController.Instance.GetButtonDown("MoveInteractAttack"))
            {
                var player = oSkill.oSkillUser.GetOwner().GetComponent<HumanPlayer>();
                if (player != null)
                    player.CmdCancelSkillCast(gameObject);
            }
                
        }            
          
    }

    bool IsValidTarget(BaseEntity entity)
    {
        return entity != null && entity.DistanceToEntity(oSkill.oSkillUser) > fMinRange && IsAffectedBy(entity);
    }

    /// <summary>
    /// With both affect flags false no entity qualifies. With both true any allegiance qualifies,
    /// but the type bitmask still applies.
    /// </summary>
    bool IsAffectedBy(BaseEntity entity)
    {
        if (entity == null)
            return false;

        return ((bAffectFriendlyUnits && oSkill.oSkillUser.IsAllied(entity)) ||
                (bAffectEnemyUnits && !oSkill.oSkillUser.IsAllied(entity))) && Utility.CompareSourceToBitmask(entity.UnitEntityType, eEntityTypeToAffect);
    }

    public void SkillEventListener_ClearTargetting()
    {
        this.bTargetting = false;
        // Clears any pending deferred cast before the owner's client removes its markers.
        bWaitingForDistanceToCast = false;

        TargetClearTargettingOnClient(oSkill.oSkillUser.GetOwner().connectionToClient);
    }

    protected void TargetStartTargettingOnClient(WarpartyPlayer targetPlayer)
    {
        TargetRPC("PUNTargetStartTargettingOnClient", targetPlayer);
    }
    [PunRPC]
    protected void PUNTargetStartTargettingOnClient()
    {
        // Creates the range circle only once; a repeated start does nothing while it exists.
        if (oRangeIndicator == null && bUseRangeIndicator)
        {
            // The layer argument has every bit set except the terrain bits, and the projector sits
            // 5 units above the user.
            Projector projector = Utility.AttachCircleRangeMarker(fMaxRange + oSkill.oSkillUser.Radius, oSkill.oSkillUser.gameObject, oRangeIndicatorTexture, oTargetMarkerColor, true, -1 ^ Utility.RayCastOnlyTerrain, new Vector3(0, 5f, 0), oSkill.name + "_RangeIndicator");
            if (projector != null)
                oRangeIndicator = projector.gameObject;
        }
    }

    protected void TargetClearTargettingOnClient(WarpartyPlayer targetPlayer)
    {
        TargetRPC("PUNTargetClearTargettingOnClient", targetPlayer);
    }
    [PunRPC]
    protected void PUNTargetClearTargettingOnClient()
    {
        bWaitingForDistanceToCast = false;
        DestroyMarkers();
    }

    protected void DestroyMarkers()
    {
        if (oRangeIndicator != null)
            Destroy(oRangeIndicator);
    }
     
    /// <summary>
    /// While targeting, always returns true: the valid cursor if some hovered entity is a valid
    /// target, otherwise the invalid one.
    /// </summary>
    public override bool GetCursor(out CursorSettings oSettings)
    {
        if (bTargetting)
        {            
            if (oSkill.oSkillUser.GetOwner().oMouseOverTargets.Count > 0)
            {
                BaseEntity BestTarget = oSkill.oSkillUser.GetOwner().oMouseOverTargets.Where(e => IsValidTarget(e)).OrderBy(e => (GameCamera.MainCamera.WorldToScreenPoint(e.GetCenterPosition()) - Input.mousePosition).sqrMagnitude).FirstOrDefault();
                if (BestTarget != null)
                {
                    oSettings = oValidCursor;
                    return true;
                }
            }
            oSettings = oInvalidCursor;
            return true;
        }            
        return base.GetCursor(out oSettings);
    }
}
