using Photon.Pun;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
/// <summary>
/// A skill component that deals damage to the target and then chains to the closest viable entities, one per damage desc.
/// </summary>
public class SkillChainDamageComponent : BaseSkillComponent {
	#region public data
	[Tooltip("Entity types that are affected by this aura")]
	public AffectedDesc eEntityTypesToAffect;

	public List<DamageDesc> aDamageDescs = new List<DamageDesc>();

	public float fJumpDistance = 2;
	public ConnectingParticleEffect oConnectingEffectPrefab;

	[Header("Visuals")]
	public string sVisualbone = "L_Wrist";
	public GameObject oStartEffect;
	public GameObject oHitEffect;
	public float fLightningLifetime = 0.5f;

	/// <summary>
	/// Event that is triggered at the end of DealDamage
	/// </summary>
	public EventSkillEvent EventOnDamageDealt = new EventSkillEvent();
	#endregion


	#region private data
	protected List<GameObject> oChainhitTargets = new List<GameObject>();

	EntityWeaponComponent m_oWeaponComp;
	public EntityWeaponComponent oWeaponComp
	{
		get
		{
			if(m_oWeaponComp == null)
			{
				m_oWeaponComp = oSkill.oSkillUser.GetComponent<EntityWeaponComponent>();
			}
			return m_oWeaponComp;
		}
	}

	#endregion

	public override void OnStartClient()
	{
		base.OnStartClient();
	}


	/// <summary>
	/// Deals damage to the target and chains to the closest viable entities, one per damage desc
	/// </summary>
	public void SkillEventListener_DealDamage()
	{
		oChainhitTargets.Clear();

		List<BaseEntity> HitTargets = new List<BaseEntity>();
		// Entities are filtered once up front; later chain hops choose only from this list.
		var PossibleAffected = LevelCollectionManager.Instance.aAllEntities.Where(e=>e!=null && eEntityTypesToAffect.IsAffected(oSkill.oSkillUser, e)).ToList();
		// oTargetEntity must be set; a null target throws on the next lines.
		var hitTarget = oSkill.oTargetEntity;
		{
			HitTargets.Add(hitTarget);
			oChainhitTargets.Add(hitTarget.gameObject);
			PossibleAffected.Remove(hitTarget);
		}
		// Starts at 1 because the first damage desc is used on the initial target, so N descs hit
		// at most N entities.
		for (int i = 1; i < aDamageDescs.Count; i++)
		{
			// Each hop measures from the previous target, not from the caster.
			hitTarget = FindClosestViableTarget(PossibleAffected, HitTargets, hitTarget);
			if(hitTarget == null)
			{
				// The chain stops when no candidate is within fJumpDistance of the last target.
				break;
			}
			PossibleAffected.Remove(hitTarget);
			HitTargets.Add(hitTarget);
			oChainhitTargets.Add(hitTarget.gameObject);
		}
		

		for (int i = 0; i < HitTargets.Count; i++)
		{
			// HitTargets never holds more entries than aDamageDescs, so index i is always valid.
			DealDamage(aDamageDescs[i], HitTargets[i]);
		}

		EventOnDamageDealt.Invoke();
	}

	public BaseEntity FindClosestViableTarget(List<BaseEntity> PossibleAffected, List<BaseEntity> hitTargets,BaseEntity origin)
	{
		BaseEntity hitTarget = null;
		float fDistance = float.MaxValue;
		// Strict less-than: an entity at exactly fJumpDistance is out of reach.
		foreach (BaseEntity e in PossibleAffected.Where(e => e != null && e.DistanceToEntity(origin) < fJumpDistance))
		{
			if (hitTarget == null || fDistance > e.DistanceToEntity(origin))
			{
				hitTarget = e;
				fDistance = e.DistanceToEntity(origin);
			}
		}
		return hitTarget;
	}

	/// <summary>
	/// our weapon component is used as the source for damage desc objects and attached to every entity
	/// </summary>
	public void DealDamage(DamageDesc desc, BaseEntity target)
	{
		// Damage direction is the caster's facing, not the direction of the hop.
		desc.HandleDamage(oWeaponComp,target,oSkill.oSkillUser.transform.forward);
	}

}
