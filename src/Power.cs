/*
 * Base for castable powers. A local player aims with Activate and the Update loop, picks a terrain
 * point, and ActivateAtTargetLocation sends the cast to the server. There, PUNCmdActivate checks
 * cooldown and cost, deducts power, runs ActivateOnServer and broadcasts PUNRpcActivate, which
 * runs ActivateOnClients on every client; subclasses override these hooks. Deactivation travels
 * the same route: CmdDeactivate reaches DeactivateOnServer, then DeactivateOnClient on each
 * client, which starts the cooldown. IsActivated without IsPlaced means aiming, and both set means
 * the cast is live.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;
using PUN_RPC = Photon.Pun.PunRPC;

[System.Serializable]
public class Power : WarpartyNetworkBehaviour
{
	/// <summary>
	/// Shared by every power: when set, targets without vision are accepted and the circle is not
	/// hidden for lack of vision.
	/// </summary>
	public static bool PowerUsageAtAnyRange;
	
	[SerializeField] public PowerType PowerType;
	
	/// <summary>
	/// When true, the circle is broadcast at cast time; when false, the caster's circle is hidden
	/// one second after the cast.
	/// </summary>
	[SerializeField] public bool ShowCircleOnAllClients = true;
	/// <summary>
	/// When false, Update ends the live cast after ActiveTime; when true, the subclass must call
	/// CmdDeactivate itself.
	/// </summary>
	[SerializeField] public bool HasSelfDeactivate = true;
	
	#region public variables
	
	[HideInInspector] public bool IsDisabled;
	
	public bool IsPlaced;
	[SerializeField] public int PowerLocationInGrid;
	public AudioClip[] PowerSounds;
	
	#endregion
	
	#region SO variables
	
	[HideInInspector] protected WarpartyPlayer _owner;
	[SerializeField] public Sprite PowerImage;
	[SerializeField] public string PowerName;
	[SerializeField] public string PowerDescription;
	[SerializeField] public string PowerAction;
	[SerializeField] public int PowerUsageCost;
	[SerializeField] public float PowerRange;
	[SerializeField] public Color CircleColor;
	[SerializeField] public Texture2D RangeIndicator;
	
	[SerializeField] public float ActiveTime;
	[SerializeField] public float Cooldown;
	[SerializeField] public bool ShouldDisplayTeamColor = false;
	[SerializeField] [Tooltip("This value will decide if the ability will diminish for each unit within range or do equal damage to all")] protected bool SpreadOverUnitsWithinRange = false;

	#endregion
	
	#region private variables
	
	protected AttackRangeCircle _rangeCircle;
	/// <summary>
	/// Last state passed to the projector, so EnableRangeCircle only toggles the projector when the
	/// requested state changes.
	/// </summary>
	protected bool _enableRangeCircle;
	/// <summary>
	/// Seconds the placed cast has been live; used only when HasSelfDeactivate is false, and reset
	/// on every deactivation.
	/// </summary>
	protected float _activeTimer;
	protected bool _isActivated;
	protected bool _initializedSound;

	public bool IsActivated
	{
		get => _isActivated;
		protected set
		{
			_isActivated = value;
		}
	}
	
	#endregion

	#region unchanged variables

	/// <summary>
	/// Negative infinity means never used, so CoolingDown is false and CurrentCooldown is negative
	/// until the first deactivation stamps Time.time.
	/// </summary>
	protected float _lastUsedTimestamp = Mathf.NegativeInfinity;
	public bool CoolingDown => _lastUsedTimestamp + Cooldown > Time.time;
	/// <summary>
	/// Seconds left, negative once ready; for example, Cooldown 10 stamped at time 100 gives 4 at
	/// time 106 and -1 at time 111.
	/// </summary>
	public float CurrentCooldown => (_lastUsedTimestamp + Cooldown)-Time.time;
	
	/// <summary>
	/// Global switch; when false, EnableRangeCircle turns the projector off.
	/// </summary>
	public static bool ShowPowerCircle = true;

	#endregion

    /// <summary>
    /// Runs from every Update until it succeeds once, since the level state and local player may
    /// not exist yet; sounds are registered under this power's type and the local faction.
    /// </summary>
    protected void InitializeSound()
    {
        if (!_initializedSound && PowerSounds != null && PowerSounds.Length > 0 && LevelGameState.Instance != null && WarpartyPlayer.Local != null)
        {
            EffectSoundManager.AddSoundData(PowerSounds, UnitEntityType.ET_None, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_Power, DinoType.DT_None, PowerType, WarpartyPlayer.Local.GetFactionType(), 3, 0.2f);
            _initializedSound = true;
        }
    }

    #region PowerDataScripts methods
    /// <summary>
    /// Sets the owner locally and broadcasts it; the receiving side also calls Initialize, which
    /// creates the range circle.
    /// </summary>
    public void SetOwner(WarpartyPlayer owner)
    {
        _owner = owner;

        if (ShouldDisplayTeamColor)
        {
            CircleColor = _owner.cPlayerColor;
        }
        
        RpcSetOwner(owner.gameObject);
    }

    protected void RpcSetOwner(GameObject owner)
    {
        RPC(nameof(PUNRpcSetOwner), owner);
    }

    [PUN_RPC]
    protected void PUNRpcSetOwner(GameObject owner)
    {
        // Each receiver resolves the player from the GameObject it was sent, so _owner is set on
        // every client.
        _owner = owner.GetComponent<WarpartyPlayer>();

        if (ShouldDisplayTeamColor)
        {
            CircleColor = _owner.cPlayerColor;
        }
        
        Initialize();
    }

    #region CircleDamageScript

    /// <summary>
    /// Creates a new scene object, named after the owner and the power, to carry the
    /// AttackRangeCircle; each call creates another one.
    /// </summary>
    public virtual void Initialize()
    {
        var go = new GameObject();
        go.name = _owner.playerName + "_" + PowerName + "_DisplayCircle";
        _rangeCircle = go.AddComponent<AttackRangeCircle>();
        _rangeCircle.Initialize(PowerRange, CircleColor, RangeIndicator);
    }

    /// <summary>
    /// Pushes a changed PowerRange or CircleColor into the existing circle, so Initialize must have
    /// run first.
    /// </summary>
    public virtual void UpdateRangeCircle()
    {
        _rangeCircle.cCircleRangeColor = CircleColor;
        _rangeCircle.Range = PowerRange;
        _rangeCircle.Initialize(PowerRange, CircleColor, RangeIndicator);
    }

    protected virtual void EnableRangeCircle(bool enable)
    {
        if (!ShowPowerCircle)
        {
            _rangeCircle.EnableProjectorForRange(false);
        }

        // The null check covers calls made before the owner RPC has created the circle.
        if (_rangeCircle && _enableRangeCircle != enable)
        {
            _enableRangeCircle = enable;
            _rangeCircle.EnableProjectorForRange(_enableRangeCircle);
        }
    }

    protected void RpcEnableProjector(bool enable)
    {
        RPC(nameof(PUNRpcEnableProjector), enable);
    }

    [PUN_RPC]
    protected void PUNRpcEnableProjector(bool enable)
    {
        EnableRangeCircle(enable);
    }

    /// <summary>
    /// The circle is broadcast from client to server to all: Command reaches
    /// PUNCmdEnableProjectorForRange, which re-sends it as an RPC to every client.
    /// </summary>
    protected void CmdEnableProjectorForRange(bool enable, Vector3 pos)
    {
        Command(nameof(PUNCmdEnableProjectorForRange), enable, pos);
    }

    [PUN_RPC]
    protected void PUNCmdEnableProjectorForRange(bool enable, Vector3 pos)
    {
        RpcEnableProjectorForRange(enable, pos);
    }

    protected void RpcEnableProjectorForRange(bool enable, Vector3 pos)
    {
        RPC(nameof(PUNRpcEnableProjectorForRange), enable, pos);
    }

    [PUN_RPC]
    protected void PUNRpcEnableProjectorForRange(bool enable, Vector3 pos)
    {
        // Each client shows the circle only if the point is visible to its local player within
        // PowerRange.
        if (_rangeCircle && pos.IsPointVisibleForLocalPlayer(PowerRange))
        {
            _rangeCircle.transform.position = pos;
            EnableRangeCircle(enable);
        }
    }

    #endregion
    
    #region CrestAbility

    /// <summary>
    /// Enters aiming mode by putting the owner in skill input state and recording this as the last
    /// used power; Update then drives the circle until the player places, cancels or changes input.
    /// </summary>
    public virtual void Activate()
    {
        EnableRangeCircle(true);
        _owner.AimingSpell = true;
        _owner.eCurrentInputState = WarpartyPlayer.EInputState.inputState_Skill;
        HumanPlayer.IsUsingPower = true;
        HumanPlayer.LastUsedPower = this;

        IsActivated = true;
        
        IsPlaced = false;
        IsActivated = true;

        if (_owner != null)
        {
            _owner.EndGameStatsManager.AddAction();
        }
    }

    protected virtual void Update()
    {
        InitializeSound();
        
        if (IsActivated)
        {
            if (!IsPlaced)
            {
                // Aiming is driven only on a client that has a local player and an assigned owner.
                if (!WarpartyPlayer.Local || !_owner)
                {
                    return;
                }
                
                // Any other action that changes the input state cancels aiming and hides the
                // circle.
                if (WarpartyPlayer.Local.eCurrentInputState != WarpartyPlayer.EInputState.inputState_Skill)
                {
                    HumanPlayer.IsUsingPower = false;
                    IsActivated = false;
                    IsPlaced = false;
                    _owner.AimingSpell = false;
                    EnableRangeCircle(false);
                    return;
                }

                EnableRangeCircle(true);
                
                if (InputController.Instance != null && InputController.Instance.GetButtonDown("MoveInteractAttack"))
                {
                    IsActivated = false;
                    IsPlaced = false;
                    _owner.AimingSpell = false;
                    EnableRangeCircle(false);
                    HumanPlayer.IsUsingPower = false;
                    return;
                }
                
                if (!GameCamera.MainCamera)
                {
                    return;
                }

                RaycastHit hit;
                var ray = GameCamera.MainCamera.ScreenPointToRay(Input.mousePosition);

                // Casts a ray from the mouse against the Terrain layer only, up to 1000 units, so
                // other colliders do not stop it.
                if (Physics.Raycast(ray, out hit, 1000, 1 << LayerMask.NameToLayer("Terrain")))
                {
                    var hasVision = hit.point.IsPointVisibleForPlayer(0, _owner);

                    if (_rangeCircle)
                    {
                        _rangeCircle.transform.position = hit.point;
                    }

                    // Without vision, and without PowerUsageAtAnyRange, the circle is hidden but
                    // aiming continues.
                    if (!PowerUsageAtAnyRange && !hasVision)
                    {
                        EnableRangeCircle(false);
                    }

                    // Clicks over UI are ignored, so pressing a UI element does not cast.
                    if (WarpartyPlayer.Local.IsHoveringUI)
                    {
                        return;
                    }
                    
                    if (InputController.Instance.GetButtonDown("SelectBuildSkill"))
                    {
                        if (!PowerUsageAtAnyRange && !hasVision)
                        {
                            // Rejects the click and stays in aiming mode.
                            AlertManager.Instance.ShowAlert(AlertManager.AlertType.CannotUsePowerHere, new Vector3(-10000f, -10000f, -10000f));
                            return;
                        }
                        
                        if (ShowCircleOnAllClients)
                        {
                            CmdEnableProjectorForRange(true, transform.position);
                        }
                        
                        HumanPlayer.IsUsingPower = false;
                        
                        // The cast sets IsPlaced, so the next Update takes the placed branch.
                        ActivateAtTargetLocation(hit.point);
                        return;
                    }
                }

                // A click where the ray hits no terrain ends aiming without casting.
                if (InputController.Instance.GetButtonDown("SelectBuildSkill"))
                {
                    IsActivated = false;
                    IsPlaced = true;
                    _owner.AimingSpell = false;
                    EnableRangeCircle(false);
                    HumanPlayer.IsUsingPower = false;
                }
            }
            else
            //on placed
            {
                // For timed powers, an ActiveTime of 5 ticks UpdatePowerWhileActive for just over
                // 5 seconds and then requests deactivation; an ActiveTime of 0 or less requests it
                // at once.
                if (!HasSelfDeactivate)
                {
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
                else
                {
                    // Self-deactivating powers only tick here and must end themselves.
                    UpdatePowerWhileActive();
                }
            }
        }
        else
        {
            // Godmode clears the cooldown on every frame while the power is idle.
            if (_owner && _owner.bGodmode)
            {
                _lastUsedTimestamp = Mathf.NegativeInfinity;
            }
        }
    }

    protected virtual void UpdatePowerWhileActive()
    {
    }

    /// <summary>
    /// Runs on the casting client: records stats for the local owner, plays the cast sound only
    /// where the point is seen or fog is off, leaves skill input, and sends the cast to the server
    /// through CmdActivate.
    /// </summary>
    public virtual void ActivateAtTargetLocation(Vector3 target)
    {
        if (_owner == WarpartyPlayer.Local)
        {
            _owner.AchievementTracker.UsedPower(PowerType);
            UnityAnalyticsDataManager.Instance.AddToPowersUsedList(PowerName);
        }
        
        // Local PowerDataScripts usage sound effect 
        var hasVision =
            target.IsPointVisibleForLocalPlayer(0) || !WarpartyPlayer.Local.oRenderingManager.oFogOfWarProjector.enabled;
        if (hasVision == true)
        {
            EffectSoundManager.PlaySound(UnitEntityType.ET_None, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_Power, DinoType.DT_None, PowerType, WarpartyPlayer.Local.GetFactionType(), false, target, false, false);
        }
        
        PowerUI.PowerUsedNotification.Invoke(3);
        
        _owner.eCurrentInputState = WarpartyPlayer.EInputState.inputState_None;
        
        if (ShowCircleOnAllClients)
        {
            CmdEnableProjectorForRange(true, target);
        }
        else
        {
            // Without a broadcast circle, the caster's own circle stays up for one second and is
            // then hidden.
            StartCoroutine(HideCircleWithDelay());
        }

        _owner.AimingSpell = false;
        IsPlaced = true;
        
        CmdActivate(target);
    }

    protected IEnumerator HideCircleWithDelay()
    {
        yield return new WaitForSeconds(1f);
        EnableRangeCircle(false);
    }
    

    protected void CmdActivate(Vector3 position)
    {
        Command(nameof(PUNCmdActivate), position);
    }

    [PUN_RPC]
    protected void PUNCmdActivate(Vector3 position)
    {
        // Cost is scaled by the owner's reduction and truncated; for example, 15 at 0.5 gives 7.
        var cost = (int)(PowerUsageCost * _owner.PowerHandler.PowerReductionValue);

        // A cast during cooldown or with too little power is dropped with only a warning; the
        // caster's local state is not reset here.
        if (CoolingDown || _owner.PowerHandler.GetPowerAmount() < cost)
        {
            Debug.LogWarning("Rejected power activation: power is cooling down or not enough power available");
            return;
        }

        // The flags are set on the server too, so its Update runs the placed branch.
        IsActivated = true;
        IsPlaced = true;
        
        _owner.PowerHandler.SetPowerAmount(_owner.PowerHandler.GetPowerAmount() - cost);
        ActivateOnServer(position);
        
        // Clients run their effects only after the server has accepted and charged the cast.
        RpcActivate(position);
    }

    /// <summary>
    /// Hook for server-side effects; overrides keep the isServer guard.
    /// </summary>
    protected virtual void ActivateOnServer(Vector3 position)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call ActivateOnServer on a non-master client");
            return;
        }
    }

    protected void RpcActivate(Vector3 position)
    {
        RPC(nameof(PUNRpcActivate), position);
    }

    [PUN_RPC]
    protected void PUNRpcActivate(Vector3 position)
    {
        ActivateOnClients(position);
    }

    /// <summary>
    /// Hook for each client's visual or local effects; empty by default.
    /// </summary>
    protected virtual void ActivateOnClients(Vector3 position)
    {
    }

    /// <summary>
    /// Clears the cooldown and all aiming and cast state locally; nothing is sent over the network.
    /// </summary>
    public virtual void RestartPower()
    {
        _lastUsedTimestamp = Mathf.NegativeInfinity;
        _activeTimer = 0;
        HumanPlayer.IsUsingPower = false;
        _owner.AimingSpell = false;
        IsActivated = false;
        IsPlaced = false;
        EnableRangeCircle(false);
    }

    /// <summary>
    /// Clears cast state on the server but does not stamp the cooldown; DeactivateOnClient does
    /// that.
    /// </summary>
    protected virtual void DeactivateOnServer()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call DeactivateOnServer on a non-master client");
            return;
        }
        
        IsActivated = false;

        _activeTimer = 0;
        IsPlaced = false;

        EnableRangeCircle(false);
    }

    
    protected void CmdDeactivate()
    {
        Command(nameof(PUNCmdDeactivate));
    }

    [PUN_RPC]
    protected void PUNCmdDeactivate()
    {
        DeactivateOnServer();
        RpcDeactivate();
    }

    protected void RpcDeactivate()
    {
        RPC(nameof(PUNRpcDeactivate));
    }

    [PUN_RPC]
    protected void PUNRpcDeactivate()
    {
        DeactivateOnClient();
    }

    protected virtual void DeactivateOnClient()
    {
        if (!isClient)
        {
            Debug.LogWarning("Attempted to call DeactivateOnClient on a non-client");
            return;
        }

        EnableRangeCircle(false);

        IsActivated = false;

        _activeTimer = 0;
        IsPlaced = false;

        // Cooldown starts when deactivation arrives, not at cast time, so the gap before reuse is
        // the live time plus Cooldown.
        _lastUsedTimestamp = Time.time;
    }

    #endregion

    #endregion

}
