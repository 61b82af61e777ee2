/*
 * Drives the entity's Animator from a small state machine: SetAnimatorState switches the tracked
 * EAnimatorState, toggles the Stop* bools of the old and new states, fires the matching trigger
 * and raises EventChangedAnimatorState. Every SharedUpdate re-fires the current state's trigger
 * through RefreshAnimationState, feeds movement speed, forces Neutral while moving and rolls
 * random idle variants. Animator callbacks are forwarded through EventOnAnimationActionNotify and
 * EventAnimationCastingNotify. On the server, damage can fire a cancel trigger depending on lock
 * flags, which SetCurrentAnimationLocks sets locally and sends over a Photon RPC. Footstep
 * handlers place footsteps only when the entity is visible and on screen.
 */
using UnityEngine;
using Photon.Pun;
using System.Collections.Generic;

[RequireComponent(typeof(Animator))]
public class EntityAnimatorEventHandler : BaseEntityComponent
{
    //Events
    [HideInInspector] public EventChangedAnimatorState EventChangedAnimatorState = new EventChangedAnimatorState();
    /// <summary>
    /// Raised with the notify type, the current state and this handler by the public animation
    /// callback methods.
    /// </summary>
    [HideInInspector] public EventAnimationActionNotify EventOnAnimationActionNotify = new EventAnimationActionNotify();
    /// <summary>
    /// Carries true from AnimationCastingTrigger and false at the start of every accepted state
    /// change.
    /// </summary>
    [HideInInspector] public EventAnimationCastingNotify EventAnimationCastingNotify = new EventAnimationCastingNotify();

    //Settings
    protected bool bCrowdControlCancelsCurrentAnim;
    /// <summary>
    /// The lock flags start false, so damage cancels nothing until SetCurrentAnimationLocks or its
    /// RPC sets them.
    /// </summary>
    protected bool bDamageCancelsCurrentAnim;
    protected bool bCommandCancelsCurrentAnim;
    protected bool bUnlockAfterNotify;

    /// <summary>
    /// Overwritten in Awake with a random value between 2 and 5 seconds, fixed for the lifetime of
    /// the component.
    /// </summary>
    private float _timeBetweenIdle = 3f;

    //Reference values
    protected string sFloatSpeed = "FloatSpeed";
    protected string sTriggerAttack = "TriggerAttack";
    protected string sTriggerUniqueAnimation = "TriggerUniqueAnimation";

    protected string sTriggerAction = "TriggerAction";
    protected string sTriggerInteract = "TriggerInteract";
    protected string sTriggerAnimationCancel = "TriggerAnimationCancel";

    protected string sTriggerDeath = "TriggerDeath";
    protected string sTriggerConvert = "TriggerConvert";
    protected string sTriggerCrowdControl = "TriggerCrowdControl";
    protected string sTriggerSleep = "TriggerSleep";
    protected string sTriggerRandomIdle = "TriggerRandomIdle";

    protected string sBoolActionLoop = "BoolActionLoop";
    protected string sIntActionAnimID = "IntActionAnimID";
    protected string sIntInteractionAnimID = "IntInteractionAnimID";
    protected string sIntAttackAnimID = "IntAttackAnimID";
    protected string sIntUniqueAnimID = "IntUniqueAnimID";
    protected string sIntAnimatorStateID = "IntAnimatorStateID";
    protected string sIntRandomIdleAnimID = "IntRandomIdleAnimID";

    protected Dictionary<string, GameObject> dicTempEffects = new Dictionary<string, GameObject>();

    [SerializeField] Animator m_oAnimator;
    public Animator oAnimator
    {
        get { return m_oAnimator; }
        set { m_oAnimator = value; }
    }

    public bool IsDead;

    public enum EAnimatorState
    {
        EAS_Neutral = 0,
        EAS_Attacking,
        EAS_Interacting,
        EAS_Action,
        EAS_Sleeping,
        EAS_CCed,
        EAS_Dead,
        EAS_Unique
    }

    public enum AnimatorEventNotifyType
    {
        AEN_Attack = 0,
        AEN_Action,
        AEN_Interaction
    }

    EAnimatorState m_eCurrentAnimatorState;
    public EAnimatorState eCurrentAnimatorState
    {
        get { return m_eCurrentAnimatorState; }
    }

    int iAnimationID;
    int previousAnimationId;

    /// <summary>
    /// SetAnimatorState and RefreshAnimationState share _delayStateSwapTimer, and each call that
    /// passes its check restamps it with Time.time.
    /// </summary>
    private const float _delayStateSwapTime = 0.3f;
    private float _delayStateSwapTimer;

    public string sRightFootName;
    public bool useFootstep;
    public FootstepPool.FootstepDescription footstepDescription;
    public Transform oLeftfootFront;
    public Transform oRightfootFront;
    public Transform oLeftfootBack;
    public Transform oRightfootBack;

    public void SetAnimatorState(EAnimatorState eNewState, int animId = 0, bool force = false)
    {
        if (IsDead)
            return;

        // Unless forced, the call goes on only while no more than 0.3 s have passed since the last
        // stamp: stamped at 10.0, a call at 10.2 gives 9.9 > 10.0, false, so it proceeds, while a
        // call at 10.5 gives 10.2 > 10.0 and returns.
        if (Time.time - _delayStateSwapTime > _delayStateSwapTimer && !force)
            return;

        _delayStateSwapTimer = Time.time;
        // Re-entering the same state with a different animId still counts as a change, and the two
        // switches below then set its Stop bool true and straight back to false.
        if (eNewState != m_eCurrentAnimatorState || animId != previousAnimationId)
        {
            // Any cast announced by AnimationCastingTrigger is reported as ended before the new
            // state is applied.
            EventAnimationCastingNotify.Invoke(false);

            //Reset current state specific stuff
            switch (m_eCurrentAnimatorState)
            {
                case EAnimatorState.EAS_Attacking:
                    oAnimator.SetBool("StopAttack", true);
                    break;
                case EAnimatorState.EAS_Interacting:
                    oAnimator.SetBool("StopInteract", true);
                    break;
                case EAnimatorState.EAS_Action:
                    oAnimator.SetBool("StopAction", true);
                    break;
                case EAnimatorState.EAS_CCed:
                    oAnimator.SetBool("StopCC", true);
                    break;
            }

            //Reset next state specific stuff
            switch (eNewState)
            {
                case EAnimatorState.EAS_Attacking:
                    oAnimator.SetBool("StopAttack", false);
                    break;
                case EAnimatorState.EAS_Interacting:
                    oAnimator.SetBool("StopInteract", false);
                    break;
                case EAnimatorState.EAS_Action:
                    oAnimator.SetBool("StopAction", false);
                    break;
                case EAnimatorState.EAS_CCed:
                    oAnimator.SetBool("StopCC", false);
                    break;
            }

            //Remember the sent animation id
            iAnimationID = animId;
            // iAnimationID is what RefreshAnimationState later pushes for interactions; only the
            // Interacting state writes an id to the Animator.
            previousAnimationId = animId;

            var eOldState = eCurrentAnimatorState;
            m_eCurrentAnimatorState = eNewState;

            //Do specific animation field setting
            switch (eNewState)
            {
                case EAnimatorState.EAS_Neutral:
                    break;
                case EAnimatorState.EAS_Attacking:
                    Animation_SetAnimTrigger(sTriggerAttack);
                    break;
                case EAnimatorState.EAS_Interacting:
                    Animation_SetAnimTrigger(sTriggerInteract);
                    oAnimator.SetInteger(sIntInteractionAnimID, animId);
                    break;
                case EAnimatorState.EAS_Action:
                    Animation_SetAnimTrigger(sTriggerAction);
                    break;
                case EAnimatorState.EAS_Sleeping:
                    Animation_SetAnimTrigger(sTriggerSleep);
                    break;
                case EAnimatorState.EAS_CCed:
                    Animation_SetAnimTrigger(sTriggerCrowdControl);
                    break;
                case EAnimatorState.EAS_Dead:
                    // After this, SetAnimatorState and RefreshAnimationState return at once, and
                    // no method here sets IsDead back to false.
                    IsDead = true;
                    Animation_SetAnimTrigger(sTriggerDeath);
                    break;
                case EAnimatorState.EAS_Unique:
                    Animation_SetAnimTrigger(sTriggerUniqueAnimation);
                    break;
            }
            //If there's anyone who's listening
            if (EventChangedAnimatorState != null)
                EventChangedAnimatorState.Invoke(eOldState, eNewState, this);
        }
    }

    void RefreshAnimationState()
    {
        if (IsDead)
            return;

        // Opposite to the check in SetAnimatorState: this runs only once at least 0.3 s have
        // passed since the stamp, so the current trigger is re-fired roughly every 0.3 s.
        if (Time.time - _delayStateSwapTime < _delayStateSwapTimer)
            return;

        // The stamp is taken before the switch, so Neutral also restamps even though it fires
        // nothing.
        _delayStateSwapTimer = Time.time;

        //Do specific animation field setting
        switch (m_eCurrentAnimatorState)
        {
            case EAnimatorState.EAS_Neutral:
                return;
            case EAnimatorState.EAS_Attacking:
                Animation_SetAnimTrigger(sTriggerAttack);
                break;
            case EAnimatorState.EAS_Interacting:
                Animation_SetAnimTrigger(sTriggerInteract);
                oAnimator.SetInteger(sIntInteractionAnimID, iAnimationID);
                break;
            case EAnimatorState.EAS_Action:
                Animation_SetAnimTrigger(sTriggerAction);
                break;
            case EAnimatorState.EAS_Sleeping:
                Animation_SetAnimTrigger(sTriggerSleep);
                break;
            case EAnimatorState.EAS_CCed:
                Animation_SetAnimTrigger(sTriggerCrowdControl);
                break;
            case EAnimatorState.EAS_Dead:
                Animation_SetAnimTrigger(sTriggerDeath);
                break;
            case EAnimatorState.EAS_Unique:
                Animation_SetAnimTrigger(sTriggerUniqueAnimation);
                break;
        }
    }

    EntityMoveBehaviourAstar m_oMoveBehaviour;
    public EntityMoveBehaviourAstar oMoveBehaviour
    {
        get { return m_oMoveBehaviour; }
        // Any assignment, null included, sets _hasMoveBehaviour, so Awake sets it true whether or
        // not the component exists.
        private set
        {
            _hasMoveBehaviour = true;
            m_oMoveBehaviour = value;
        }
    }
    private bool _hasMoveBehaviour;

    // Use this for initialization
    protected override void Awake()
    {
        base.Awake();

        _timeBetweenIdle = Random.Range(2f, 5f);
        oMoveBehaviour = GetComponent<EntityMoveBehaviourAstar>();
        // RequireComponent guarantees an Animator on this GameObject, so this lookup finds one.
        m_oAnimator = GetComponent<Animator>();
    }

    public override void ServerPostOwnershipInit()
    {
        base.ServerPostOwnershipInit();

        // OnDamage is subscribed only on the server path; without a health component the entity
        // never reacts to damage here.
        EntityHealthComponent healthComp = oEntity.HealthComponent;
        if (healthComp != null)
            healthComp.EventOnTakeDamage.AddListener(OnDamage);
    }
    
    public override void ClientPostOwnershipInit()
    {
        base.ClientPostOwnershipInit();
    }

    protected void AnimationActionNotify(string type)
    {
    }

    public void AnimationTrigger()
    {
        // Always reports AEN_Attack regardless of the current state.
        EventOnAnimationActionNotify.Invoke(AnimatorEventNotifyType.AEN_Attack, eCurrentAnimatorState, this);
    }

    public void AnimationCastingTrigger()
    {
        EventAnimationCastingNotify.Invoke(true);
    }

    public void AnimationInteractionTrigger()
    {
        EventOnAnimationActionNotify.Invoke(AnimatorEventNotifyType.AEN_Interaction, eCurrentAnimatorState, this);
    }

    public void OnAnimationEventTrigger(AnimatorEventNotifyType type)
    {
        // Skips notifications from a dead entity or one at zero or less health, so late animation
        // events after death reach no listeners.
        if (IsDead || (oEntity.HealthComponent != null && oEntity.HealthComponent.GetHealth() <= 0)) 
            return;

        Debug.Log("OnAnimationEventTrigger");
        EventOnAnimationActionNotify.Invoke(type, eCurrentAnimatorState, this);
        // After the first notify of a non-Neutral animation, the locks open so commands, damage
        // and CC can cancel it, and unlockAfterNotify is cleared so this runs once per lock setup.
        if (bUnlockAfterNotify && !IsAnimatorState(EAnimatorState.EAS_Neutral))
        {
            SetCurrentAnimationLocks(true, true, true, false);
        }
    }

    public void AnimationFootstepFrontLeft()
    {
        // Front feet use the sideways-offset ground position of the entity rather than bone
        // transforms, unlike the back feet below.
        PlayFootstep(0);
    }

    public void AnimationFootstepFrontRight()
    {
        PlayFootstep(1);
    }

    public void AnimationFootstepBackLeft()
    {
        PlayFootstep(oLeftfootBack);
    }

    public void AnimationFootstepBackRight()
    {
        PlayFootstep(oRightfootBack);
    }

    public void PlayFootstep(int step)
    {
        // Headless rooms draw nothing, so footsteps are skipped entirely.
        if (WarpartyPUNRoomManager.CurrentRoomType == WarpartyPUNRoomManager.PUNRoomType.RT_Headless)
            return;

        if (useFootstep && oEntity.bIsVisible)
        {
            Vector3 screenPos = GameCamera.MainCamera.WorldToScreenPoint(transform.position);
            // Footsteps are placed only when the entity's screen position lies inside the screen
            // rectangle; a point at x = -5 or x = Screen.width + 1 returns.
            if (screenPos.x > Screen.width || screenPos.x < 0)
                return;

            if (screenPos.y > Screen.height || screenPos.y < 0)
                return;

            switch (step)
            {
                case 0:
                    // Step 0 is offset centerOffset to the left along transform.right and step 1
                    // to the right; any other step value places nothing.
                    FootstepPool.AddFootstep(oEntity.GetGroundPosition() - transform.right * footstepDescription.centerOffset, transform.rotation, footstepDescription, false);
                    break;
                case 1:
                    FootstepPool.AddFootstep(oEntity.GetGroundPosition() + transform.right * footstepDescription.centerOffset, transform.rotation, footstepDescription, false);
                    break;
            }
        }
    }

    public void PlayFootstep(Transform bone)
    {
        if (WarpartyPUNRoomManager.CurrentRoomType == WarpartyPUNRoomManager.PUNRoomType.RT_Headless)
            return;

        if (useFootstep && bone != null && oEntity.bIsVisible)
        {
            Vector3 screenPos = GameCamera.MainCamera.WorldToScreenPoint(bone.transform.position);
            if (screenPos.x > Screen.width || screenPos.x < 0)
                return;

            if (screenPos.y > Screen.height || screenPos.y < 0)
                return;

            // Only the instance stored in the static highestFootstepSoundPriority passes true for
            // the last argument; the int overload always passes false.
            FootstepPool.AddFootstep(bone.position, transform.rotation, footstepDescription, highestFootstepSoundPriority == this);
        }
    }

    public void OnDamage(BaseEntity source, float iAmount, EDamageType damagetype)
    {
        // Damage matters only during a non-Neutral animation, and passive damage never cancels;
        // the tracked state itself is left unchanged.
        if (!IsAnimatorState(EAnimatorState.EAS_Neutral))
        {
            if(damagetype != EDamageType.DT_Passive && bDamageCancelsCurrentAnim)
            {
                Animation_SetAnimTrigger(sTriggerAnimationCancel);
            }
        }
    }

    void CreateFootstep(string bone)
    {
    }

    protected override void ServerSideUpdate()
    {
        base.ServerSideUpdate();
    }

    protected override void SharedUpdate()
    {
        base.SharedUpdate();
        // Runs before the movement check, so the current state's trigger is re-fired before a move
        // can force Neutral.
        RefreshAnimationState();

        if(_hasMoveBehaviour)
        {
            // Speed is a binary 0 or 1, not the actual velocity.
            oAnimator.SetFloat(sFloatSpeed, (oEntity.AIBehaviour.IsMoving) ? 1 : 0);
            if (oEntity.AIBehaviour.IsMoving)
                SetAnimatorState(EAnimatorState.EAS_Neutral);
        }

        if (IsAnimatorState(EAnimatorState.EAS_Neutral))
        {
            // The idle timer advances only in Neutral and keeps its value while other states play.
            _idleTimer += Time.deltaTime;
            if (_idleTimer > _timeBetweenIdle)
            {
                _idleTimer = 0f;
                // The int overload excludes its maximum, so values run from 0 to 100: 0–20 (21
                // values) pick variant 2, 21–40 (20 values) variant 1, and 41–100 (60 values)
                // variant 0.
                int anim = Random.Range(0, 101);

                if (anim <= 20)
                {
                    oAnimator.SetInteger("IntRandomIdleAnimID", 2);
                }
                else if (anim <= 40)
                {
                    oAnimator.SetInteger("IntRandomIdleAnimID", 1);
                }
                else
                {
                    oAnimator.SetInteger("IntRandomIdleAnimID", 0);
                }
            }
        }
    }

    void Animation_SetAnimTrigger(string sTriggerName)
    {
        // Clears the pending attack, action, interact, death and CC triggers so an earlier request
        // cannot fire after this one; sleep, unique and cancel triggers are not reset.
        ClearTriggers();
        oAnimator.SetTrigger(sTriggerName);
    }

    void Animation_SetAnimBool(string sFieldName, bool bValue)
    {
        // Writes only when the value differs from the Animator's current value.
        if (oAnimator.GetBool(sFieldName) != bValue)
        {
            oAnimator.SetBool(sFieldName, bValue);
        }
    }

    void Animation_ChangeLayerWeight(string layername, float weight)
    {
        int index = oAnimator.GetLayerIndex(layername);
        // GetLayerIndex returns -1 for an unknown layer name, which is ignored.
        if (index >= 0)
        {
            oAnimator.SetLayerWeight(index, weight);
        }
    }

    public bool IsAnimatorState(EAnimatorState eTestState)
    {
        return eTestState == eCurrentAnimatorState;
    }

    public bool IsPlayingAnimation()
    {
        // True when layer 0 is currently in the state named "Movement".
        return oAnimator.GetCurrentAnimatorStateInfo(0).IsName("Movement");
    }

    protected void SetCurrentAnimationLocks(bool commandCanCancel, bool damageCanCancel, bool CCCanCancel, bool unlockAfterNotify)
    {
        bCommandCancelsCurrentAnim = commandCanCancel;
        bCrowdControlCancelsCurrentAnim = CCCanCancel;
        bDamageCancelsCurrentAnim = damageCanCancel;
        bUnlockAfterNotify = unlockAfterNotify;
        // Applies the flags locally first, then sends the same four values through the RPC helper
        // so other clients apply them in PUNRpcSetCurrentAnimationLocks.
        RpcSetCurrentAnimationLocks(commandCanCancel, damageCanCancel, CCCanCancel, unlockAfterNotify);
    }

    protected void RpcSetCurrentAnimationLocks(bool commandCanCancel, bool damageCanCancel, bool CCCanCancel, bool unlockAfterNotify)
    {
        RPC("PUNRpcSetCurrentAnimationLocks", commandCanCancel, damageCanCancel, CCCanCancel, unlockAfterNotify);
    }

    [PunRPC]
    protected void PUNRpcSetCurrentAnimationLocks(bool commandCanCancel, bool damageCanCancel, bool CCCanCancel, bool unlockAfterNotify)
    {
        // Parameters arrive as command, damage, CC, unlock; the assignment order differs but each
        // flag maps to its own parameter.
        bCommandCancelsCurrentAnim = commandCanCancel;
        bCrowdControlCancelsCurrentAnim = CCCanCancel;
        bDamageCancelsCurrentAnim = damageCanCancel;
        bUnlockAfterNotify = unlockAfterNotify;
    }

    protected void ClearTriggers()
    {
        oAnimator.ResetTrigger(sTriggerAttack);
        oAnimator.ResetTrigger(sTriggerAction);
        oAnimator.ResetTrigger(sTriggerInteract);
        oAnimator.ResetTrigger(sTriggerDeath);
        oAnimator.ResetTrigger(sTriggerCrowdControl);
    }

    public void SetMovementSpeed(float speed)
    {
        oAnimator.SetFloat("MovementSpeedMultiplier", speed);
    }

    public void ActivateSpecial(bool Activate)
    {
        oAnimator.SetBool("SpecialActive", Activate);
    }

    public void SetAttackSpeed(float speed)
    {
        oAnimator.SetFloat("AttackSpeedMultiplier", speed);
    }

    /// <summary>
    /// Static, so one instance is shared by every handler in the scene.
    /// </summary>
    public static EntityAnimatorEventHandler highestFootstepSoundPriority;

    private float _idleTimer;
}
