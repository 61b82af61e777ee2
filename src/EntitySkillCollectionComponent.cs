/*
 * Keeps an entity's skills in a dictionary keyed by skill name and keeps client copies in step
 * with the server through Photon RPCs. In ServerPostOwnershipInit the server network-instantiates
 * each configured prefab, registers and initialises it, and tells clients, who register and
 * initialise the same object. Casting, cancelling and creating skills are refused on clients. A
 * floating skill and the synced bCastingLocked flag decide whether a running skill may be
 * cancelled, and animator state changes either cancel it or release the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;

public class EntitySkillCollectionComponent : BaseEntityComponent
{
	public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		base.OnPhotonSerializeView(stream, info);
		if (stream.IsWriting)
		{
			// Only bCastingLocked is added to the stream, so reads must stay in the same order as
			// writes.
			stream.SendNext(this.bCastingLocked);
		}
		if (stream.IsReading)
		{
			this.bCastingLocked = (bool)stream.ReceiveNext();
		}
	}

	public BaseSkill GetFloatingSkill()
	{
		return this.oFloatingSkill;
	}

	public void SetFloatingSkill(BaseSkill skill)
	{
		this.oFloatingSkill = skill;
		// The RPC goes out only when the entity has an owner; otherwise the change stays local.
		if (this.oEntity.GetOwner() != null)
		{
			this.RpcSetFloatingSkill((skill != null) ? skill.gameObject : null);
		}
	}

	private void RpcSetFloatingSkill(GameObject skill)
	{
		this.RPC("PUNRpcSetFloatingSkill", new object[]
		{
			skill
		});
	}

	[PunRPC]
	protected void PUNRpcSetFloatingSkill(GameObject skill)
	{
		BaseSkill oFloatingSkill = null;
		if (skill != null)
		{
			oFloatingSkill = skill.GetComponent<BaseSkill>();
		}
		this.oFloatingSkill = oFloatingSkill;
		// On the local player's own entity, the player points at this collection while a skill
		// floats and is cleared when none does.
		if (this.oEntity.GetOwner() == WarpartyPlayer.Local)
		{
			WarpartyPlayer.Local.oCurrentSkillCollectionToHandle = (oFloatingSkill != null) ? this : null;
		}
	}

	public override void ServerPostOwnershipInit()
	{
		base.ServerPostOwnershipInit();
		EntitySkillCollectionComponent.SkillUsageDescription[] array = this.aSkillset;
		for (int i = 0; i < array.Length; i++)
		{
			EntitySkillCollectionComponent.SkillUsageDescription skillUsageDescription = array[i];
			// Entries without a prefab, and names already registered, are skipped, so running this
			// again adds no duplicates.
			if (skillUsageDescription.oSkill != null && !this.aSkills.Keys.Contains(skillUsageDescription.oSkill.sSkillName))
			{
				this.CreateAndAddSkill(skillUsageDescription);
			}
		}
		this.oEntity.EventOnDespawn.AddListener(new UnityAction(this.OnEntityDespawn));
		if (this.oEntity.AnimatorHandler != null)
		{
			this.oEntity.AnimatorHandler.EventChangedAnimatorState.AddListener(new UnityAction<EntityAnimatorEventHandler.EAnimatorState, EntityAnimatorEventHandler.EAnimatorState, EntityAnimatorEventHandler>(this.ChangedAnimStateListener));
		}
	}

	public void ChangedAnimStateListener(EntityAnimatorEventHandler.EAnimatorState prevState, EntityAnimatorEventHandler.EAnimatorState currentState, EntityAnimatorEventHandler oComp)
	{
		// Leaving the action state with a floating skill cancels it through CancelSkill, which
		// still honours the lock. Returning to neutral releases the lock.
		if (prevState == EntityAnimatorEventHandler.EAnimatorState.EAS_Action && this.GetFloatingSkill() != null)
		{
			this.CancelSkill();
		}
		if (currentState == EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral && this.bCastingLocked)
		{
			this.bCastingLocked = false;
		}
	}

	protected void AddSkill(GameObject spawnedSkill)
	{
		BaseSkill component = spawnedSkill.GetComponent<BaseSkill>();
		// A duplicate name is refused with a log, and the first skill under that name stays.
		// Otherwise the order is: register, tell clients, Init, then raise EventSkillAdded on the
		// server.
		if (!this.aSkills.Keys.Contains(component.sSkillName))
		{
			this.aSkills[component.sSkillName] = component;
			this.RpcAddSkill(spawnedSkill);
			component.Init(this.oEntity);
			EventSkillAdded eventSkillAdded = this.EventSkillAdded;
			if (WarpartyNetworkBehaviour.isServer && eventSkillAdded != null)
			{
				eventSkillAdded.Invoke(component, this);
			}
			return;
		}
		Debug.Log("WARNING!!! skill already contains key " + component.sSkillName + " " + this.oEntity.FullNetworkedName);
	}

	protected void AddSkill(BaseSkill skill)
	{
		if (skill != null)
		{
			this.AddSkill(skill.gameObject);
		}
	}

	public bool CreateAndAddSkill(EntitySkillCollectionComponent.SkillUsageDescription prefabSkill)
	{
		if (!WarpartyNetworkBehaviour.isServer)
		{
			Debug.LogWarning("Attempted to call CreateAndAddSkill on a non-master client");
			return false;
		}
		if (prefabSkill.oSkill != null)
		{
			// Returns true only when network instantiation gave back an object; clients and
			// entries without a prefab get false.
			GameObject gameObject = WarpartyPUNUtility.PUNInstantiate(prefabSkill.oSkill.gameObject, 0, null);
			this.AddSkill(gameObject);
			if (gameObject != null)
			{
				return true;
			}
		}
		return false;
	}

	private void RpcAddSkill(GameObject spawnedskill)
	{
		this.RPC("PUNRpcAddSkill", new object[]
		{
			spawnedskill
		});
	}

	[PunRPC]
	protected void PUNRpcAddSkill(GameObject spawnedskill)
	{
		// The server already registered the skill in AddSkill, so it ignores its own RPC.
		if (WarpartyNetworkBehaviour.isServer)
		{
			return;
		}
		BaseSkill component = spawnedskill.GetComponent<BaseSkill>();
		// Clients run Init before the duplicate check and raise EventSkillAdded even when the name
		// was already present.
		component.Init(this.oEntity);
		if (!this.aSkills.Keys.Contains(component.sSkillName))
		{
			this.aSkills[component.sSkillName] = component;
		}
		EventSkillAdded eventSkillAdded = this.EventSkillAdded;
		if (eventSkillAdded != null)
		{
			eventSkillAdded.Invoke(component, this);
		}
	}

	/// <summary>
	/// On the server, the old object under the same name is destroyed and clients are told; clients
	/// arrive here through PUNRpcReplaceSKill. Both sides overwrite the entry, but only the server
	/// calls Init.
	/// </summary>
	public void ReplaceSkill(BaseSkill spawnedSkill)
	{
		if (spawnedSkill == null)
		{
			return;
		}
		if (WarpartyNetworkBehaviour.isServer)
		{
			if (this.aSkills.Keys.Contains(spawnedSkill.sSkillName))
			{
				UnityEngine.Object.Destroy(this.aSkills[spawnedSkill.sSkillName].gameObject);
			}
			this.RpcReplaceSKill(spawnedSkill.gameObject);
		}
		this.aSkills[spawnedSkill.sSkillName] = spawnedSkill;
		if (WarpartyNetworkBehaviour.isServer)
		{
			spawnedSkill.Init(this.oEntity);
		}
	}

	private void RpcReplaceSKill(GameObject spawnedSkill)
	{
		this.RPC("PUNRpcReplaceSKill", new object[]
		{
			spawnedSkill
		});
	}

	[PunRPC]
	protected void PUNRpcReplaceSKill(GameObject spawnedSkill)
	{
		if (WarpartyNetworkBehaviour.isServer)
		{
			return;
		}
		this.ReplaceSkill(spawnedSkill.GetComponent<BaseSkill>());
	}

	public void CastSkill(string sSkillName, Vector3 targetPosition)
	{
		if (!WarpartyNetworkBehaviour.isServer)
		{
			Debug.LogWarning("Attempted to call CastSkill on a non-master client");
			return;
		}
		// The name must be registered, or the Dictionary indexer throws KeyNotFoundException. A
		// floating skill is cancelled directly here, bypassing the lock check in CancelSkill.
		BaseSkill baseSkill = this.aSkills[sSkillName];
		if (this.oFloatingSkill != null)
		{
			this.oFloatingSkill.CancelSkill();
		}
		// The as-cast passes null when the entity is not an Entity_Unit.
		baseSkill.ActivateSkill(this.oEntity as Entity_Unit, targetPosition, base.transform.forward);
	}

	public void CastSkill(string sSkillName, BaseEntity target)
	{
		if (!WarpartyNetworkBehaviour.isServer)
		{
			Debug.LogWarning("Attempted to call CastSkill on a non-master client");
			return;
		}
		// A null target returns before any floating skill is cancelled, and the skill aims at the
		// target's position at call time.
		if (target == null)
		{
			return;
		}
		if (this.oFloatingSkill != null)
		{
			this.oFloatingSkill.CancelSkill();
		}
		BaseSkill baseSkill = this.aSkills[sSkillName];
		baseSkill.ActivateSkill(this.oEntity, target.transform.position, base.transform.forward);
	}

	public void OnEntityDespawn()
	{
		if (this.bDestroySkilsOnEntityDespawn)
		{
			foreach (BaseSkill baseSkill in this.aSkills.Values)
			{
				UnityEngine.Object.Destroy(baseSkill.gameObject);
			}
		}
	}

	public override void RefreshClient(WarpartyPlayer targetConnection)
	{
		base.RefreshClient(targetConnection);
		Dictionary<string, BaseSkill>.ValueCollection values = this.aSkills.Values;
		foreach (BaseSkill baseSkill in values)
		{
			this.TargetRefreshSkill(targetConnection.connectionToClient, baseSkill.gameObject);
		}
	}

	private void TargetRefreshSkill(WarpartyPlayer targetPlayer, GameObject skillObj)
	{
		this.TargetRPC("PUNTargetRefreshSkill", targetPlayer, new object[]
		{
			skillObj
		});
	}

	[PunRPC]
	protected void PUNTargetRefreshSkill(GameObject skillObj)
	{
		if (WarpartyNetworkBehaviour.isServer || skillObj == null)
		{
			return;
		}
		BaseSkill component = skillObj.GetComponent<BaseSkill>();
		if (component != null)
		{
			this.aSkills[component.sSkillName] = component;
		}
	}

	public void CancelSkill()
	{
		if (!WarpartyNetworkBehaviour.isServer)
		{
			Debug.LogWarning("Attempted to call CancelSkill on a non-master client");
			return;
		}
		// The floating skill is cancelled only when casting is unlocked or the skill reports
		// IsInputIgnored.
		if (this.oFloatingSkill != null && (!this.bCastingLocked || this.oFloatingSkill.IsInputIgnored()))
		{
			this.oFloatingSkill.CancelSkill();
		}
	}

	[Header("Skill collection settings")]
	public bool bDestroySkilsOnEntityDespawn = true;

	public EntitySkillCollectionComponent.SkillUsageDescription[] aSkillset;

	/// <summary>
	/// Live skills keyed by sSkillName on server and clients alike, so two skills sharing a name
	/// cannot coexist.
	/// </summary>
	[HideInInspector]
	public Dictionary<string, BaseSkill> aSkills = new Dictionary<string, BaseSkill>();

	[HideInInspector]
	public EventSkillAdded EventSkillAdded = new EventSkillAdded();

	[HideInInspector]
	public BaseSkill oFloatingSkill;

	/// <summary>
	/// Synced through OnPhotonSerializeView; blocks CancelSkill until the animator reaches neutral.
	/// </summary>
	[HideInInspector]
	public bool bCastingLocked;

	[Serializable]
	public struct SkillUsageDescription
	{
		public BaseSkill oSkill;

		public float fMininumTimeBetweenUsages;

		public float fMinimumRange;

		public float fMaximumRange;
	}
}
