/*
 * A vision power: the owner aims with the mouse at the terrain, and on confirmation the server
 * creates an owned vision entity above the point. On clients of the caster's team, a visual is
 * spawned and entities within PowerRange are marked visible. Update overrides the base loop to
 * drive aiming, placement and the active timer. Deactivation removes the vision entity on the
 * server and the visual on clients.
 */
using System.Collections.Generic;
using UnityEngine;

public class LiftFogPower : Power
{
    [SerializeField] public GameObject VisionObject;
    public GameObject VisionEffect;

    private BaseEntity _visionObject;
    private GameObject _visionEffect;
    private Vector3 previouslySetLocation;

    /// <summary>
    /// Runs only when there is an owner, a local player and a main camera.
    /// </summary>
    protected override void Update()
    {
        if (_owner == null || WarpartyPlayer.Local == null)
        {
            return;
        }
        if (!GameCamera.MainCamera)
        {
            return;
        }
        InitializeSound();
        // Aiming state: the power is activated but not yet placed.
        if (IsActivated == true && IsPlaced == false)
        {
            // Leaving the skill input state cancels aiming and resets the flags, the range circle
            // and HumanPlayer.IsUsingPower.
            if (WarpartyPlayer.Local.eCurrentInputState != WarpartyPlayer.EInputState.inputState_Skill)
            {
                IsActivated = false;
                IsPlaced = false;
                _owner.AimingSpell = false;
                EnableRangeCircle(false);
                HumanPlayer.IsUsingPower = false;
                return;
            }

            EnableRangeCircle(true);

            //Cancel targeting
            if (InputController.Instance.GetButtonDown("MoveInteractAttack") == true)
            {
                IsActivated = false;
                IsPlaced = false;
                _owner.AimingSpell = false;
                EnableRangeCircle(false);
                HumanPlayer.IsUsingPower = false;
                return;
            }

            Ray cameraRay = GameCamera.MainCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            // The ray is limited to 1000 units and the Terrain layer only, so clicks on anything
            // else do not place the power.
            if (Physics.Raycast(cameraRay, out hit, 1000f, 1 << LayerMask.NameToLayer("Terrain")))
            {
                //Show range circle position at the hit location
                if (_rangeCircle)
                {
                    _rangeCircle.transform.position = hit.point;
                }
                //Activate at the hit location
                if (InputController.Instance.GetButtonDown("SelectBuildSkill") == true)
                {
                    // The projector position sent is this object's position, not the hit point.
                    if (ShowCircleOnAllClients == true)
                    {
                        CmdEnableProjectorForRange(true, this.transform.position);
                    }

                    ActivateAtTargetLocation(hit.point);
                    HumanPlayer.IsUsingPower = false;
                    return;
                }
            }
            // A confirm click that does not hit terrain ends aiming without activating.
            if (InputController.Instance.GetButtonDown("SelectBuildSkill") == true)
            {
                IsActivated = false;
                IsPlaced = true;
                _owner.AimingSpell = false;
                EnableRangeCircle(false);
                HumanPlayer.IsUsingPower = false;
                return;
            }
        }
        else if (IsActivated == true && IsPlaced == true && HasSelfDeactivate == false)
        {
            // When ActiveTime is above 0, the timer drives deactivation. For example, with
            // ActiveTime 10, CmdDeactivate is first called on the frame where the timer passes 10.
            // When it is 0 or less, the power deactivates on the next frame.
            if (ActiveTime > 0)
            {
                UpdatePowerWhileActive();
                _activeTimer += Time.deltaTime;

                if (_activeTimer > ActiveTime)
                {
                    CmdDeactivate();
                }
            }
            else
            {
                CmdDeactivate();
            }
        }
        else if (IsActivated == true && IsPlaced == true && HasSelfDeactivate == true)
        {
            UpdatePowerWhileActive();
        }
    }

    protected override void ActivateOnServer(Vector3 position)
    {
        if (WarpartyNetworkBehaviour.isServer == false)
        {
            Debug.LogWarning("Attempted to call ActivateOnServer on a non-master client");
            return;
        }
        base.ActivateOnServer(position);
        if (VisionObject)
        {
            // The vision entity is created 2 units above the target point and owned by the caster.
            _visionObject = Utility.CreateEntity<BaseEntity>(position + new Vector3(0, 2, 0), VisionObject.transform.rotation, VisionObject.GetComponent<BaseEntity>(), _owner);
        }
    }

    protected override void ActivateOnClients(Vector3 position)
    {
        if (WarpartyNetworkBehaviour.isClient == false)
        {
            Debug.LogWarning("Attempted to call ActivateOnClients on a non-client");
            return;
        }
        base.ActivateOnClients(position);
        // Only clients on the caster's team get the visual and the revealed entities.
        if (_owner != null && _owner.iTeamID == WarpartyPlayer.Local.iTeamID)
        {
            _visionEffect = Instantiate(VisionEffect.gameObject, position, VisionEffect.transform.rotation);
            HandleVisionForAllUnitsWithinRadius(position, true);
        }

        // The sound plays only when the point is visible to the local player, which includes
        // players on other teams.
        if (Utility.IsPointVisibleForLocalPlayer(position))
        {
            EffectSoundManager.PlaySound(UnitEntityType.ET_None, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_Power, DinoType.DT_None, this.PowerType, WarpartyPlayer.Local.GetFactionType(), true, position);
        }
    }

    public void HandleVisionForAllUnitsWithinRadius(Vector3 pos, bool visible)
    {
        previouslySetLocation = pos;
        // Grid cells are taken as position divided by 5 and truncated. For example, (23, y, 47)
        // gives cell (4, 9).
        List<BaseEntity> entitiesWithinGridRange = GridSystem.FindAllWithinRange((int)(pos.x / 5), (int)(pos.z / 5), PowerRange);

        foreach (BaseEntity entity in entitiesWithinGridRange)
        {
            if (entity != null && entity.transform)
            {
                // Squared distances are compared to avoid a square root. The grid search is
                // coarse, and this test keeps only entities strictly inside the circle.
                if ((entity.transform.position - pos).sqrMagnitude < (PowerRange * PowerRange))
                    entity.SetVisible(visible);
            }
        }
    }

    protected override void DeactivateOnServer()
    {
        if (WarpartyNetworkBehaviour.isServer == false)
        {
            Debug.LogWarning("Attempted to call DeactivateOnServer on a non-master client");
            return;
        }
        base.DeactivateOnServer();
        // Guarded because the vision entity is created only when VisionObject is set.
        if (_visionObject)
        {
            _visionObject.CleanupEntity();
        }
    }

    protected override void DeactivateOnClient()
    {
        if (WarpartyNetworkBehaviour.isClient == false)
        {
            Debug.LogWarning("Attempted to call DeactivateOnClient on a non-client");
            return;
        }
        base.DeactivateOnClient();
        // _visionEffect exists only on clients of the caster's team.
        Destroy(_visionEffect);
    }
}
