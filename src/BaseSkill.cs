using Photon.Pun;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Class representing a Skill, most of the implementation of a skill is done in classes derived from BaseSkillComponent.
/// This class holds a list of all components, holds information on what unit owns it, and holds default effects that are rarely overriden
/// (for instance a skill having a cooldown and a resource/energy cost)
/// </summary>
/// <seealso cref="BaseSkillComponent"/>
public class BaseSkill : WarpartyNetworkBehaviour {
	/// <summary>
	/// name of the skill that is displayed in-game
	/// </summary>
	[Header("General")]
	public string sSkillName = "default";

	/// <summary>
	/// An optional description that is not used directly, but with could be added to the playd
	/// </summary>
	public string sSkillDescription = "> Insert skill description here <";

	public string fixedKeybindingActionName = string.Empty;

	/// <summary>
	/// The icon that should be used in the UI
	/// </summary>
	[Header("UI")]
	public Sprite icon;

	public bool skipVisualAdEffect;

	public bool cooldownDisabled;

	[Header("Debug settings")]
	/// <summary>
	/// Whether to log extra debug information while using this skill
	/// </summary>
	public bool bVerboseSkillDebugging;

	/// <summary>
	/// The unit that cast the spell
	/// </summary>
	private BaseEntity m_oSkillUser;
	/// <summary>
	/// read-only access to the unit that cast the spell
	/// </summary>
	public BaseEntity oSkillUser { get { return m_oSkillUser; } }

	/// <summary>
	/// The target that was set while targeting was still active
	/// </summary>
	public BaseEntity oTargetEntity;

	/// <summary>
	/// Whether this cast is active
	/// </summary>
	private bool m_bIsActive;
	public bool bIsActive { get { return m_bIsActive; } }

	/// <summary>
	/// The vast majority of the actual implementation of the skill is in sub components, this holds all components of this skill
	/// </summary>
	protected List<BaseSkillComponent> m_aSkillComponents;
	public List<BaseSkillComponent> aSkillComponents { get { return m_aSkillComponents; } }

	/// <summary>
	/// skill cost component is technically handled like all other subcomponents, but holds some extra logic
	/// </summary>
	private SkillCostComponent m_oSkillCost;
	public SkillCostComponent oSkillCost { get { return m_oSkillCost; } }


	/// <summary>
	/// Whether this skill should ignore any user input (in case it is scripted)
	/// </summary>
	protected bool bIgnoreInput;

	/// <summary>
	/// Whether the server should ignore any activation attempts by a client.
	/// </summary>
	protected bool bActivateLocked;

	/// <summary>
	/// Event that is triggered at the end of ActivateSkill
	/// </summary>
	public EventSkillEvent EventOnActivateSkill = new EventSkillEvent();
	/// <summary>
	/// Event that is triggered at the end of CancelSkill
	/// </summary>
	public EventSkillEvent EventOnCancelSkill = new EventSkillEvent();
	/// <summary>
	/// Event that is triggered at the end of EndSkill
	/// </summary>
	public EventSkillEvent EventOnEndSkill = new EventSkillEvent();
	/// <summary>
	/// Event that is triggered at the end of TargetSkill
	/// </summary>
	public EventSkillEvent EventOnTargetSkill = new EventSkillEvent();

	public Vector3 vTargetLocation = Vector3.zero;
	public Vector3 vTargetDirection = Vector3.zero;

	/// <summary>
	/// Writes and reads must stay in the same order and count; only bActivateLocked follows the
	/// base data, so clients see the host's lock state.
	/// </summary>
	public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		base.OnPhotonSerializeView(stream, info);

		if (stream.IsWriting)
		{
			stream.SendNext(bActivateLocked);
			
		}

		if(stream.IsReading)
		{
			bActivateLocked = (bool)stream.ReceiveNext();
		}


	}

	#region InitialisationCode
	/// <summary>
	/// Makes an initial list of all components we have
	/// </summary>
	/// <seealso cref="m_aSkillComponents"/>
	protected override void Awake()
	{
		base.Awake();
		//Get all the skill components that are attached to this skill
		m_aSkillComponents = GetComponents<BaseSkillComponent>().ToList();
		// Null when the skill has no SkillCostComponent; the cost component also sits in
		// m_aSkillComponents, so its CanCast runs with the others.
		m_oSkillCost = GetComponent<SkillCostComponent>();
	}

	/// <summary>
	/// Calls InitOnServer on all components if this is the server, InitOnClient if this is a client
	/// </summary>
	/// <param name="oUser"></param>
	public void Init(BaseEntity oUser)
	{
		// The user must be set before components init, since their lazy getters read
		// oSkill.oSkillUser.
		m_oSkillUser = oUser;
		foreach (BaseSkillComponent Component in aSkillComponents)
		{
			// Both checks are separate, so on a host that is also a client each component gets
			// InitOnServer and then InitOnClient.
			if(isServer)
			{
				Component.InitOnServer();
			}
			if(isClient)
			{
				Component.InitOnClient();
			}
		}
	}
	#endregion

	#region skill functions
	/// <summary>
	/// sets the bActivateLocked variable to true, only has an effect on the server
	/// </summary>
	public void LockActivation()
	{
		if (!isServer)
		{
			Debug.LogWarning("Attempted to call LockActivation on a non-master client");
			return;
		}

		bActivateLocked = true;
	}

	/// <summary>
	/// sets the bActivateLocked variable to false, only has an effect on the server
	/// </summary>
	public void UnLockActivation()
	{
		if (!isServer)
		{
			Debug.LogWarning("Attempted to call UnLockActivation on a non-master client");
			return;
		}

		bActivateLocked = false;
	}

	/// <summary>
	/// Called by the server to begin a skill cast. By default, the client won't start to cast a skill by themselves.
	/// has no effect if the skill is "already" locked, such as when not enough time has passed since the last time we attempted to cast this skill
	/// Also handles some logic to ensure that only one floating skill can be active at once per unit
	/// </summary>
	public void ActivateSkill(BaseEntity target, Vector3 WorldSpaceMouseTargetPos, Vector3 targetDirection)
	{
		//Only the server handles this
		if(!isServer)
		{
			Debug.LogWarning("Attempted to call ActivateSkill on a non-master client");
			return;
		}

		// When locked, the call is silently dropped: no target is stored and no event fires.
		if(bActivateLocked == false)
		{
			oTargetEntity = target;
			vTargetLocation = WorldSpaceMouseTargetPos;
			vTargetDirection = targetDirection;


			m_bIsActive = true;

			// Clients only learn the active flag through this RPC; the target fields are set on
			// the host alone.
			RpcActivate(true);


			EventOnActivateSkill.Invoke();

			//Also tell the collection that we are currently the active skill, nothing else will activate until this skill ends or is inturrupted
			oSkillUser.GetComponent<EntitySkillCollectionComponent>().SetFloatingSkill(this);
		}
	}

	/// <summary>
	/// Sends through the shared RPC helper; the receiving side only copies the flag.
	/// </summary>
	public void RpcActivate(bool isActive)
	{
		RPC("PUNRpcActivate", isActive);
	}

	[PunRPC]
	public void PUNRpcActivate(bool isActive)
	{
		m_bIsActive = isActive;
	}

	/// <summary>
	/// Begins the targetting process for this skill, should only be called by the server
	/// </summary>
	/// <param name="target">the entity that is targetted currently, if any</param>
	public void TargetSkill(BaseEntity target , Vector3 WorldSpaceMouseTargetPos, Vector3 targetDirection)
	{
		if (!isServer)
		{
			Debug.LogWarning("Attempted to call TargetSkill on a non-master client");
			return;
		}
		oTargetEntity = target;
		vTargetLocation = WorldSpaceMouseTargetPos;
		vTargetDirection = targetDirection;
		// Only stores the target; m_bIsActive and the floating skill are left unchanged.
		EventOnTargetSkill.Invoke();
	}


	/// <summary>
	/// Cancels the skill, should only be called by the server
	/// </summary>
	public void CancelSkill()
	{
		if (!isServer)
		{
			Debug.LogWarning("Attempted to call CancelSkill on a non-master client");
			return;
		}

		//Call event listeners
		EventOnCancelSkill.Invoke();

		// Unlike EndSkill, this leaves m_bIsActive, the target fields and the activation lock as
		// they were.
		oSkillUser.GetComponent<EntitySkillCollectionComponent>().SetFloatingSkill(null);
	}

	/// <summary>
	/// similar to CancelSkill, but the RPC function will handle the event calls. 
	/// This is called by the server and executed on the server and the clients
	/// </summary>
	public void EndSkill()
	{
		if (!isServer)
		{
			Debug.LogWarning("Attempted to call EndSkill on a non-master client");
			return;
		}

		// Listeners run before the target is cleared, so they can still read oTargetEntity and
		// vTargetLocation.
		EventOnEndSkill.Invoke();
		m_bIsActive = false;
		RpcActivate(false);
		oTargetEntity = null;
		// vTargetDirection is not reset here.
		vTargetLocation = Vector3.zero;
		oSkillUser.GetComponent<EntitySkillCollectionComponent>().SetFloatingSkill(null);
		UnLockActivation();
	}
	#endregion

	/// <summary>
	/// Queries the skill as to whether it can currently be auccessfully cast, any sub-component that returns false will cause the overall query to return false
	/// </summary>
	/// <returns></returns>
	public bool CanCast()
	{
		// Init has not run yet, so no component can be asked.
		if (oSkillUser == null)
			return false;

		// Stops at the first component that refuses; later components are not queried.
		foreach(BaseSkillComponent Component in aSkillComponents)
		{
			if(!Component.CanCast())
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Queries the skill as to what cursor to use if not targeting. Stops as soon as one component returns an overwrite, so later components
	///	can't overwrite cursors previously overwritten.
	/// </summary>
	/// <param name="oSettings"></param>
	/// <returns></returns>
	public bool GetCursor(out CursorSettings oSettings)
	{
		foreach(BaseSkillComponent Component in aSkillComponents)
		{
			if (Component.GetCursor(out oSettings))
			{
				return true;
			}
		}

		oSettings = new CursorSettings();
		return false;
	}

	/// <summary>
	/// Sets whether to ignore any input calls on this skill. Used for scripted events.
	/// </summary>
	/// <param name="bIgnore"></param>
	public void SetIgnoreInput(bool bIgnore)
	{
		// Plain assignment; the comparison only skips writing an equal value.
		if (bIgnoreInput != bIgnore)
			bIgnoreInput = bIgnore;
	}

	/// <summary>
	/// Checks if skill is set to ignore input
	/// </summary>
	/// <returns></returns>
	public bool IsInputIgnored()
	{
		return bIgnoreInput;
	}

}
