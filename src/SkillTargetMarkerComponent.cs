/*
 * Lets the local owner of a skill pick a ground position and facing as its target. The
 * CreateTargetMarker skill event sends an RPC to the owner's client, which builds up to three
 * markers: one that follows the mouse, one that shows direction and a range circle. Each frame on
 * that client, while the skill is active, the mouse marker snaps to the terrain under the cursor
 * and the direction marker turns toward it. A click either sends the target at once or defers it
 * until the user is within range. DestroyTargetMarker clears the deferred cast and the markers.
 */
using Photon.Pun;
using UnityEngine;

public class SkillTargetMarkerComponent : BaseSkillComponent
{
    [Header("Targetting rules")]
    public float fMaxRange = 10.0f;
    public float fMinRange;

    public bool bUseDirectionTargetMarker;
    public Texture2D oDirectionTargettingTexture;
    public float fDirectionTargetMarkerSize;
    public bool bCentralizeTexture;
    [Header("Target marker settings")]
    public Color oTargetMarkerColor = Color.white;
    public bool bUseMouseTargetMarker;
    public Texture2D oMouseTargettingTexture;
    public float fMouseTargetMarkerSize;
    /// <summary>
    /// Invoked by SkillEventListener_PlayerClicked, with no arguments.
    /// </summary>
    public EventSkillEvent EventOnTargetFound = new EventSkillEvent();

    [Header("Range marker settings")]
    public bool bUseRangeIndicator;
    public Texture2D oRangeIndicatorTexture;
    protected GameObject oMouseMarker;
    protected GameObject oDirectionMarker;
    protected GameObject oRangeIndicator;

    [Header("Cursor settings")]
    public CursorSettings oCursor;

    protected bool bTargetting = false;

    protected struct targetData
    {
        public Vector3 worldspacemouspos;
        public Vector3 targetDir;
    }
    protected bool bWaitingForDistanceToCast;
    /// <summary>
    /// Position and direction captured at the click, used when the deferred cast fires.
    /// </summary>
    protected targetData PrevData = new targetData();

    public void SkillEventListener_CreateTargetMarker()
    {
        TargetCreateTargetMarker(oSkill.oSkillUser.GetOwner().connectionToClient);
        this.bTargetting = true;
        if (oSkill.bVerboseSkillDebugging)
            Debug.Log("SkillEventListener_CreateTargetMarker called");
    }

    public void SkillEventListener_PlayerClicked()
    {
        EventOnTargetFound.Invoke();
        if (oSkill.bVerboseSkillDebugging)
            Debug.Log("SkillEventListener_PlayerClicked called");
    }

    public void SkillEventListener_DestroyTargetMarker()
    {
        this.bTargetting = false;

        TargetDestroyTargetMarker(oSkill.oSkillUser.GetOwner().connectionToClient);
        if (oSkill.bVerboseSkillDebugging)
            Debug.Log("SkillEventListener_DestroyTargetMarker called");
    }

    void Update()
    {
        // Gated on the skill being active rather than on bTargetting; bTargetting is only read by
        // GetCursor here.
        if (WarpartyNetworkBehaviour.isClient && oSkill.oSkillUser != null && oSkill.oSkillUser.GetOwner() != null && oSkill.oSkillUser.GetOwner().isLocalPlayer && oSkill.bIsActive)
        {
            // The markers exist only on the owner's client after the create RPC, so their presence
            // marks the point-and-click phase.
            if (oMouseMarker != null || oDirectionMarker != null)
            {
                Ray ray = GameCamera.MainCamera.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;
                // Raycasts up to 500 units against terrain only; on a miss the markers stay where
                // they were.
                if (Physics.Raycast(ray, out hit, 500.0f, Utility.RayCastOnlyTerrain))
                {
                    if (oMouseMarker != null)
                        oMouseMarker.transform.position = hit.point;

                    if (oDirectionMarker != null)
                    {
                        // Do not point upwards
                        Vector3 targetPos = hit.point;
                        // Flattening the target to the marker's own height makes LookAt turn only
                        // around the vertical axis.
                        targetPos.y = oDirectionMarker.transform.position.y;
                        oDirectionMarker.transform.LookAt(targetPos);
                    }
                }

                if (InputController.Instance.GetButtonDown("SelectBuildSkill"))
                {
                    // With no mouse marker, only a direction is chosen, so it is sent at once with
                    // a zero position.
                    if (oMouseMarker == null)
                    {
                        var player = oSkill.oSkillUser.GetOwner().GetComponent<HumanPlayer>();
                        if (player != null)
                            player.SendTargetPositionToServer(oSkill, oMouseMarker == null ? Vector3.zero : oMouseMarker.transform.position, oDirectionMarker == null ? Vector3.zero : oDirectionMarker.transform.forward);
                    }
                    else
                    {
                        // With a mouse marker the click always defers, even inside range. The
                        // distance check below runs in the same frame, though, so an in-range
                        // point is still sent at once.
                        this.PrevData.worldspacemouspos = oMouseMarker == null ? Vector3.zero : oMouseMarker.transform.position;
                        this.PrevData.targetDir = oDirectionMarker == null ? Vector3.zero : oDirectionMarker.transform.forward;
                        bWaitingForDistanceToCast = true;
                        DestroyMarkers();
                    }                    
                }
            }
                     
            // Example: with fMaxRange 10, a point 6 away is sent on the click frame, while a point
            // 14 away waits until the distance drops below 10.
            if (bWaitingForDistanceToCast && oSkill.oSkillUser.DistanceToPoint(this.PrevData.worldspacemouspos) < this.fMaxRange)
            {
                var player = oSkill.oSkillUser.GetOwner().GetComponent<HumanPlayer>();
                if (player != null)
                    player.SendTargetPositionToServer(oSkill, this.PrevData.worldspacemouspos, this.PrevData.targetDir);

                bWaitingForDistanceToCast = false;
            }

            if (InputController.Instance.GetButtonDown("MoveInteractAttack"))
            {
                var player = oSkill.oSkillUser.GetOwner().GetComponent<HumanPlayer>();
                if (player != null)
                    player.CmdCancelSkillCast(gameObject);
                // Cancelling also drops any deferred cast, so a later approach does not send the
                // old target.
                bWaitingForDistanceToCast = false;
            }
        }
    }

    protected void TargetCreateTargetMarker(WarpartyPlayer targetPlayer)
    {
        TargetRPC("PUNTargetCreateTargetMarker", targetPlayer);
    }
    [PunRPC]
    protected void PUNTargetCreateTargetMarker()
    {
        if (oMouseMarker == null && bUseMouseTargetMarker)
        {
            // The mouse marker gets its own new GameObject, while the direction marker and range
            // circle are attached to the skill user.
            oMouseMarker = new GameObject();
            Utility.AttachSelectionMarker(fMouseTargetMarkerSize, oMouseMarker, oMouseTargettingTexture, oTargetMarkerColor, true, -1 ^ Utility.RayCastOnlyTerrain);
        }

        if (oDirectionMarker == null && bUseDirectionTargetMarker)
        {
            oDirectionMarker = Utility.AttachDirectionMarker(fDirectionTargetMarkerSize, oSkill.oSkillUser.gameObject, oDirectionTargettingTexture, oTargetMarkerColor, true, -1 ^ Utility.RayCastOnlyTerrain, bCentralizeTexture);
        }

        if (oRangeIndicator == null && bUseRangeIndicator)
        {
            // The circle radius is fMaxRange plus the user's Radius, for example 10 + 1.5 = 11.5.
            Projector projector = Utility.AttachCircleRangeMarker(fMaxRange + oSkill.oSkillUser.Radius, oSkill.oSkillUser.gameObject, oRangeIndicatorTexture, oTargetMarkerColor, true, -1 ^ Utility.RayCastOnlyTerrain, new Vector3(0, 5f, 0), oSkill.name + "_RangeIndicator");
            if (projector != null)
                oRangeIndicator = projector.gameObject;
        }
    }

    protected void TargetDestroyTargetMarker(WarpartyPlayer targetPlayer)
    {
        TargetRPC("PUNTargetDestroyTargetMarker", targetPlayer);
    }
    [PunRPC]
    protected void PUNTargetDestroyTargetMarker()
    {
        bWaitingForDistanceToCast = false;
        DestroyMarkers();
    }

    /// <summary>
    /// Unity destroys the objects at the end of the frame, after which these fields compare equal
    /// to null. That ends the marker branch in Update and lets the next create RPC rebuild them.
    /// </summary>
    protected void DestroyMarkers()
    {
        if (oMouseMarker != null)
            Destroy(oMouseMarker);

        if (oDirectionMarker != null)
            Destroy(oDirectionMarker);

        if (oRangeIndicator != null)
            Destroy(oRangeIndicator);
    }
     
    /// <summary>
    /// The skill cursor shows only while targeting and at least one marker exists; otherwise the
    /// base cursor applies.
    /// </summary>
    public override bool GetCursor(out CursorSettings oSettings)
    {
        if (bTargetting)
        {
            if (oMouseMarker != null || oDirectionMarker != null)
            {
                oSettings = oCursor;
                return true;
            }                
        }            
        return base.GetCursor(out oSettings);
    }
}
