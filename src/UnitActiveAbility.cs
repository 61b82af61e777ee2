/*
 * Runs one unit's active ability from click to effect. HandleAbilityClicked either fires the
 * ability at once or enters a targeting mode. Update counts down the cooldown and, while
 * targeting, reads the mouse to pick an enemy entity or a terrain point. The caster is the nearest
 * ready unit of the same type in the local selection. Using the ability starts the cooldown,
 * clears the shared HumanPlayer flags and sends a command. Its handler walks the unit within
 * AbilityRange, calls a ServerUseAbility hook and broadcasts the used or cancel RPCs, which clear
 * IsMovingTowardsUse and run the ClientUseAbility hooks that subclasses override.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class UnitActiveAbility : WarpartyNetworkBehaviour
{
    [Header("Sound Fx Settings")]
    public AudioClip[] AbilitySounds;
    /// <summary>
    /// Start builds the range circle only when this is true; HandleAbilityClicked tests
    /// IsTargetable first, so a targetable ability ignores this flag.
    /// </summary>
    public bool IsPlaceable = true;
    public bool IsFriendlyAbility;
    public string TooltipCode;
    public float Duration = 3.0f;
    public float Cooldown = 5.0f;
    /// <summary>
    /// Used both as the range circle's radius and as the distance at which the move coroutines stop
    /// and use the ability.
    /// </summary>
    public int AbilityRange = 5;
    public Color AbilityColor = Color.white;
    public bool IsGlobalAbility;
    public bool IsTargetable;

    [HideInInspector]
    public bool IsOnCooldown;

    [HideInInspector]
    public bool IsMovingTowardsUse;

    public Sprite AbilityIcon;
    public Texture2D RangeIndicator;
    protected AttackRangeCircle _rangeCircle;
    /// <summary>
    /// Mirrors the projector's state so EnableRangeCircle only touches the projector when the
    /// requested state differs.
    /// </summary>
    protected bool _enableIndicator;
    protected bool _isTargetting;
    protected BaseEntity _entity;
    /// <summary>
    /// Counts down from Cooldown in seconds.
    /// </summary>
    protected float CooldownTimer;

    [NotNull]
    public GameObject EffectToPlayOnActivate;
    protected GameObject _spawnedObject;

    public float GetCooldownTimer()
    {
        return CooldownTimer;
    }

    protected override void Start()
    {
        base.Start();

        // _entity must be assigned before InitializePlaceable, which reads its networked name.
        _entity = GetComponent<BaseEntity>();

        if (IsPlaceable) InitializePlaceable();

        if (AbilitySounds.Length > 0)
        {
            EffectSoundManager.AddSoundData(AbilitySounds, _entity.UnitEntityType, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_Ability, DinoType.DT_None, PowerType.PT_None, _entity.FactionType, 3, 0.2f);
        }
    }

    protected virtual void InitializePlaceable()
    {
        // The circle lives on its own unparented object, so HandlePlaceableAbility can move it to
        // the mouse hit point independently of the unit.
        GameObject display = new GameObject();
        display.name = _entity.FullNetworkedName + "_Ability_DisplayCircle";
        _rangeCircle = display.gameObject.AddComponent<AttackRangeCircle>();
        _rangeCircle.Initialize(AbilityRange, AbilityColor, RangeIndicator);

        // _enableIndicator is still false here, so the circle starts hidden until a placeable
        // ability is clicked.
        _rangeCircle.EnableProjectorForRange(_enableIndicator);
    }

    protected virtual void EnableRangeCircle(bool enable)
    {
        // Does nothing for abilities without a circle or when the state would not change.
        if (_rangeCircle && _enableIndicator != enable)
        {
            _enableIndicator = enable;
            _rangeCircle.EnableProjectorForRange(_enableIndicator);
        }
    }

    // Update is called once per frame
    protected void Update()
    {
        if (IsOnCooldown)
        {
            // In godmode the timer is zeroed, so the subtraction below makes it negative and the
            // cooldown ends in the same frame.
            if (_entity.GetOwner().bGodmode) CooldownTimer = 0.0f;
            // For example, Cooldown 5 at a frame time of 0.02 s ends after about 250 frames.
            CooldownTimer -= Time.deltaTime;

            if (CooldownTimer <= 0.0f)
            {
                IsOnCooldown = false;
            }

            EnableRangeCircle(false);
        }
        else
        {
            // When the shared flag is cleared elsewhere, this ability drops its own targeting
            // state too.
            if (!HumanPlayer.IsUsingAbility)
            {
                CancelAbility();
            }

            if (_isTargetting)
            {
                // The move/attack button aborts targeting before any selection click is handled.
                if (InputController.Instance.GetButtonDown("MoveInteractAttack"))
                {
                    CancelAbility();
                    return;
                }

                if (IsTargetable)
                    HandleTargetableAbility();

                else if (IsPlaceable)
                    HandlePlaceableAbility();
            }
            else
            {
                EnableRangeCircle(false);
            }
        }
    }

    public virtual void HandleTargetableAbility()
    {
        RaycastHit hit;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        // Only colliders on the Entity layer within 1000 units are considered.
        if (Physics.Raycast(ray, out hit, 1000, 1 << LayerMask.NameToLayer("Entity")))
        {
            BaseEntity entity = hit.collider.GetComponent<BaseEntity>();
            // A valid target is visible, not allied, and not a crystal or berry bush; the cursor
            // is shown only while hovering such a target.
            if (entity && !entity.IsAllied(_entity) && entity.bIsVisible && entity.BuildingEntityType != BuildingEntityType.ET_Crystal && entity.BuildingEntityType != BuildingEntityType.ET_BerryBush)
            {
                HumanPlayer.ShouldShowCursor = true;

                if (InputController.Instance.GetButtonDown("SelectBuildSkill"))
                {
                    // The caster starts as this unit and is replaced by any selected unit of the
                    // same type that is ready and strictly closer. For example, with this unit 8
                    // away and ready units 6 and 4 away, the unit at 4 casts; on equal distances
                    // the earlier one stays.
                    BaseEntity closestEntity = _entity;
                    float dist = closestEntity.DistanceToEntity(entity);

                    foreach (BaseEntity selectedEntity in WarpartyPlayer.Local.oSelected)
                    {
                        float newDist = selectedEntity.DistanceToEntity(entity);
                        // Unlike the placeable path, this loop does not null-check selectedEntity or its
                        // ActiveAbility.
                        if (selectedEntity.UnitEntityType == _entity.UnitEntityType && !selectedEntity.ActiveAbility.IsOnCooldown && !selectedEntity.ActiveAbility.IsMovingTowardsUse && newDist < dist)
                        {
                            dist = newDist;
                            closestEntity = selectedEntity;
                        }
                    }

                    // closestEntity starts as _entity, so the alert is shown only when _entity
                    // itself tests false.
                    if (closestEntity)
                    {
                        closestEntity.ActiveAbility.UseAbility(entity);
                    }
                    else
                    {
                        AlertManager.Instance.ShowAlert(AlertManager.AlertType.InvalidTarget);
                    }
                }
            }
            else
            {
                HumanPlayer.ShouldShowCursor = false;
            }
        }
        else
        {
            HumanPlayer.ShouldShowCursor = false;
        }
    }

    public virtual void HandlePlaceableAbility()
    {
        // Nothing to place from once the owning entity is gone.
        if (!_entity) return;

        RaycastHit hit;
        Ray ray = GameCamera.MainCamera.ScreenPointToRay(Input.mousePosition);
        // Each frame the circle follows the point where the mouse ray hits the Terrain layer.
        if (Physics.Raycast(ray, out hit, 1000, 1 << LayerMask.NameToLayer("Terrain")))
        {
            if (_rangeCircle)
            {
                _rangeCircle.transform.position = hit.point;
            }

            if (InputController.Instance.GetButtonDown("SelectBuildSkill"))
            {
                // Same nearest-ready-caster choice as the targetable path, measured to the hit
                // point.
                BaseEntity closestEntity = _entity;
                float dist = closestEntity.DistanceToPoint(hit.point);

                foreach (BaseEntity selectedEntity in WarpartyPlayer.Local.oSelected)
                {
                    float newDist = selectedEntity.DistanceToPoint(hit.point);
                    if (selectedEntity && selectedEntity.UnitEntityType == _entity.UnitEntityType && selectedEntity.ActiveAbility && !selectedEntity.ActiveAbility.IsOnCooldown && !selectedEntity.ActiveAbility.IsMovingTowardsUse && newDist < dist)
                    {
                        dist = newDist;
                        closestEntity = selectedEntity;
                    }
                }

                if (closestEntity && closestEntity.ActiveAbility)
                {
                    closestEntity.ActiveAbility.UseAbility(hit.point);
                }
            }
        }
    }

    public virtual void HandleAbilityClicked()
    {
        if (IsOnCooldown)
            return;

        // These static flags are shared by all abilities; LastUsedActiveAbility records which one
        // set them.
        HumanPlayer.IsUsingAbility = true;
        HumanPlayer.IsUsingFriendlyAbility = IsFriendlyAbility;
        HumanPlayer.ShouldShowCursor = true;
        HumanPlayer.LastUsedActiveAbility = this;

        // Neither placeable nor targetable means the ability fires immediately without a target.
        if (!IsPlaceable && !IsTargetable)
        {
            //Basic ability, no targeting required
            UseAbility();
        }
        else if (IsTargetable)
        {
            _isTargetting = true;
        }
        else if (IsPlaceable)
        {
            _isTargetting = true;
            // Only placeable abilities show the range circle while targeting.
            EnableRangeCircle(true);
        }
    }

    // Must be called when ability is used
    protected void StartCooldown()
    {
        IsOnCooldown = true;
        CooldownTimer = Cooldown;
    }

    #region UseAndConfirm

    public virtual void UseAbility()
    {
        // Order matters: the cooldown starts first, the command is sent, CancelAbility resets the
        // shared flags, and IsMovingTowardsUse is set last because CancelAbility does not touch
        // it. For this untargeted path, PUNCmdUsedAbility broadcasts the used RPC, whose handler
        // clears the flag again.
        StartCooldown();

        CmdUsedAbility();

        CancelAbility();
        IsMovingTowardsUse = true;
    }

    public virtual void UseAbility(Vector3 pos)
    {
        _isTargetting = false;
        StartCooldown();
        CmdUsedAbility(pos);
        CancelAbility();
        IsMovingTowardsUse = true;
    }

    public virtual void UseAbility(BaseEntity target)
    {
        _isTargetting = false;
        StartCooldown();
        CmdUsedAbility(target);
        CancelAbility();
        IsMovingTowardsUse = true;
    }

    #endregion

    public virtual void CancelAbility()
    {
        // Resets only targeting and the shared cursor and ability flags; the cooldown and
        // IsMovingTowardsUse are left as they are.
        HumanPlayer.ShouldShowCursor = true;
        HumanPlayer.IsUsingAbility = false;
        EnableRangeCircle(false);
        _isTargetting = false;
    }

    #region CmdUsedAbility

    // Local Target

    protected void CmdUsedAbility(BaseEntity target)
    {
        // Sends the target's GameObject because the handler below takes a GameObject parameter.
        Command("PUNCmdUsedAbilityWithTarget", target.gameObject);
    }

    [PunRPC]
    protected void PUNCmdUsedAbilityWithTarget(GameObject target)
    {
        // Targets that are missing or have no BaseEntity are ignored, so no coroutine starts.
        if (target && target.GetComponent<BaseEntity>())
            StartCoroutine(MoveTowardsTargetToUseAbility(target.GetComponent<BaseEntity>()));
    }

    protected virtual void ServerUseAbility(BaseEntity target)
    {
        // The base version only broadcasts the use; subclasses override it to apply the effect.
        if (target)
            RPCUsedAbility(target.gameObject);
    }

    protected virtual IEnumerator MoveTowardsTargetToUseAbility(BaseEntity target)
    {
        while (true)
        {
            // Units without A* movement leave the loop without sending RpcCancelAbility.
            if (!_entity.HasAIBehaviour || _entity.AIBehaviour.MoveBehaviourAstar == null)
                yield break;

            // This range test comes before the null checks below, so it runs with _entity
            // unchecked; a missing target falls through to them.
            if (target != null && _entity.DistanceToEntity(target) <= AbilityRange)
            {
                // In range: stop moving, use the ability, then broadcast the cancel RPC that
                // clears IsMovingTowardsUse.
                _entity.AIBehaviour.MoveBehaviourAstar.ClearMoveCommands();
                ServerUseAbility(target);
                RpcCancelAbility();
                yield break;
            }

            if (_entity == null || target == null || !_entity.HasAIBehaviour)
            {
                RpcCancelAbility();
                yield break;
            }

            // The move and the attack-sequence target are re-issued on every 0.5 s pass, so the
            // unit keeps chasing a target that moves.
            _entity.AIBehaviour.MoveBehaviourAstar.HandleMoveCommand(target.transform.position);

            _entity.AIBehaviour.AttackSequenceTargets.Clear();
            _entity.AIBehaviour.AttackSequenceTargets.Add(new EntityAiBehaviour.SequenceCommands()
            {
                Position = target.transform.position,
                Target = target
            });

            yield return new WaitForSeconds(0.5f);
            // If the AI's sequence was emptied or now points at another target during the wait,
            // for example because the player gave a new order, the ability is abandoned.
            if (_entity.AIBehaviour.AttackSequenceTargets.Count == 0 || _entity.AIBehaviour.AttackSequenceTargets[0].Target != target)
            {
                RpcCancelAbility();
                yield break;
            }
        }
    }

    protected void RpcCancelAbility()
    {
        // Broadcasts by name to the PUNRpcCancelAbility handler below.
        RPC("PUNRpcCancelAbility");
    }

    [PunRPC]
    protected void PUNRpcCancelAbility()
    {
        IsMovingTowardsUse = false;
    }

    // Position

    protected void CmdUsedAbility(Vector3 position)
    {
        Command("PUNCmdUsedAbilityWithPosition", position);
    }

    [PunRPC]
    protected void PUNCmdUsedAbilityWithPosition(Vector3 position)
    {
        StartCoroutine(MoveTowardsTargetToUseAbility(position));
    }

    protected virtual void ServerUseAbility(Vector3 position)
    {
        RPCUsedAbility(position);
    }

    protected virtual IEnumerator MoveTowardsTargetToUseAbility(Vector3 position)
    {
        while (true)
        {
            // Unlike the entity path, this loop does not check HasAIBehaviour before using the AI.
            if (_entity.DistanceToPoint(position) <= AbilityRange)
            {
                _entity.AIBehaviour.MoveBehaviourAstar.ClearMoveCommands();
                ServerUseAbility(position);
                RpcCancelAbility();
                yield break;
            }

            // Uses a click command with no target; the check after the wait compares the
            // sequence's stored Position with this point.
            _entity.AIBehaviour.HandleClickCommand(position, null);

            yield return new WaitForSeconds(0.5f);
            // Unity's Vector3 == compares within a small tolerance, so only a meaningfully
            // different destination cancels.
            if (_entity.AIBehaviour.AttackSequenceTargets.Count == 0 || _entity.AIBehaviour.AttackSequenceTargets[0].Position != position)
            {
                RpcCancelAbility();
                yield break;
            }
        }
    }

    protected void CmdUsedAbility()
    {
        Command("PUNCmdUsedAbility");
    }

    [PunRPC]
    protected void PUNCmdUsedAbility()
    {
        // The untargeted use needs no movement: the server hook runs, then every client is told
        // the ability was used.
        ServerUseAbility();
        RPCUsedAbility();
    }

    /// <summary>
    /// Default hook does nothing; subclasses override it.
    /// </summary>
    protected virtual void ServerUseAbility()
    {

    }

    #endregion

    #region ServerStopAbility

    /// <summary>
    /// Waits Duration seconds, then runs the server stop hook and broadcasts the client stop.
    /// </summary>
    protected virtual IEnumerator StopAbilityInTime()
    {
        yield return new WaitForSeconds(Duration);
        ServerStopAbility();
        RpcStopAbility();
    }

    protected virtual void ServerStopAbility()
    {
    }

    protected void RpcStopAbility()
    {
        RPC("PUNRpcStopAbility");
    }

    [PunRPC]
    protected void PUNRpcStopAbility()
    {
        ClientStopAbility();
    }

    protected virtual void ClientStopAbility()
    {
    }

    #endregion

    #region RpcUsedAbility

    // Normal

    protected void RPCUsedAbility()
    {
        RPC("PUNRpcUsedAbility");
    }

    [PunRPC]
    protected void PUNRpcUsedAbility()
    {
        // Clears the moving flag on every client before the client-side effect runs.
        IsMovingTowardsUse = false;
        ClientUseAbility();
    }

    protected virtual void ClientUseAbility()
    {
        // The sound plays only if the caster's position is visible to the local player, but the
        // milestone counts one cast for the local player either way.
        if (Utility.IsPointVisibleForLocalPlayer(transform.position))
        {
            EffectSoundManager.PlaySound(_entity.UnitEntityType, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_Ability, DinoType.DT_None, PowerType.PT_None, _entity.FactionType, true, transform.position);
        }

        Stats.UpdateMilestoneTracker(Stats.MilestoneTrackerID.ABILITIES_CAST, 1, WarpartyPlayer.Local);
    }

    // Local Target

    protected void RPCUsedAbility(GameObject obj)
    {
        RPC("PUNRpcUsedAbility", obj);
    }

    [PunRPC]
    protected void PUNRpcUsedAbility(GameObject obj)
    {
        IsMovingTowardsUse = false;
        // The base ClientUseAbility overloads ignore their target or position and behave alike;
        // subclasses use the argument.
        ClientUseAbility(obj.GetComponent<BaseEntity>());
    }

    protected virtual void ClientUseAbility(BaseEntity target)
    {
        if (Utility.IsPointVisibleForLocalPlayer(transform.position))
        {
            EffectSoundManager.PlaySound(_entity.UnitEntityType, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_Ability, DinoType.DT_None, PowerType.PT_None, _entity.FactionType, true, transform.position);
        }

        Stats.UpdateMilestoneTracker(Stats.MilestoneTrackerID.ABILITIES_CAST, 1, WarpartyPlayer.Local);
    }

    // Position

    protected void RPCUsedAbility(Vector3 position)
    {
        // Shares the RPC name with the other overloads; the handler is chosen by argument type.
        RPC("PUNRpcUsedAbility", position);
    }

    [PunRPC]
    protected void PUNRpcUsedAbility(Vector3 position)
    {
        IsMovingTowardsUse = false;
        ClientUseAbility(position);
    }

    protected virtual void ClientUseAbility(Vector3 position)
    {
        if (Utility.IsPointVisibleForLocalPlayer(transform.position))
        {
            EffectSoundManager.PlaySound(_entity.UnitEntityType, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_Ability, DinoType.DT_None, PowerType.PT_None, _entity.FactionType, true, transform.position);
        }

        Stats.UpdateMilestoneTracker(Stats.MilestoneTrackerID.ABILITIES_CAST, 1, WarpartyPlayer.Local);
    }

    #endregion
}
