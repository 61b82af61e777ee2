/*
 * Configures a hit and applies it: category damage ratios, splash range, cone, falloff, and
 * effects applied on non-lethal hits. HandleDamage collects targets, either the single given
 * target or every grid entity accepted by an AoE predicate. It passes them to DealDamage, which
 * computes armor-reduced, ratio-scaled damage per target and reports damage, lifesteal and kills
 * back to the weapon. The predicates read per-call state that HandleDamage writes into private
 * fields just before the grid search. Category ratios are cached lazily and must be cleared with
 * ClearCurrentDamageRatios after aDamageRatios changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class DamageDesc
{
	/// <summary>
	/// Drops the cache so that the next read of dicDamageRatios rebuilds it from aDamageRatios.
	/// </summary>
	public void ClearCurrentDamageRatios()
	{
		this.m_dicDamageRatios = null;
	}

	private Dictionary<EDamageableCategory, float> dicDamageRatios
	{
		get
		{
			// Built once from aDamageRatios. If a category appears twice, the ratio from the later
			// entry wins.
			if (this.m_dicDamageRatios == null)
			{
				this.m_dicDamageRatios = new Dictionary<EDamageableCategory, float>();
				foreach (DamageDesc.DamageRatio damageRatio in this.aDamageRatios)
				{
					this.m_dicDamageRatios[damageRatio.eCat] = damageRatio.fRatio;
				}
			}
			return this.m_dicDamageRatios;
		}
	}

	public List<BaseEntity> HandleDamage(EntityWeaponComponent source, BaseEntity target, Vector3 vDirection = default(Vector3))
	{
		List<BaseEntity> list = new List<BaseEntity>();
		// A positive fAoERange searches the grid around a center point. Otherwise only the given
		// target is validated.
		if (this.fAoERange > 0f)
		{
			this.sourcePosition = Vector3.zero;
			// Any AoECenterMode outside the two handled cases leaves the center at the origin.
			switch (this.AoECenterMode)
			{
			case DamageDesc.AoECenterType.CENTER_ON_TARGET:
				this.sourcePosition = target.FlatPosition;
				break;
			case DamageDesc.AoECenterType.CENTER_ON_SOURCE:
				this.sourcePosition = source.oEntity.FlatPosition;
				break;
			}
			this.entitySourceWeapon = source;
			this.entityAttackTarget = target;
			// A zero vector means no direction was given, so the weapon's forward vector is used
			// instead; CheckCone measures angles against this direction.
			this.attackDirection = ((vDirection != default(Vector3)) ? vDirection : this.entitySourceWeapon.transform.forward);
			// Grid cells are 5 world units wide, so x 23.7 maps to cell 4. The int cast and
			// integer division both truncate toward zero, so x -3 also maps to cell 0.
			int locx = (int)this.sourcePosition.x / 5;
			int locy = (int)this.sourcePosition.z / 5;
			list = GridSystem.FindAllWithinRange(locx, locy, this.fAoERange, new Predicate<BaseEntity>(this.AOEPredicateTargetEntity));
		}
		else if (this.IsValidTarget(target, source))
		{
			list.Add(target);
		}
		// When nothing qualifies, an empty list is returned and DealDamage is never called.
		if (list.Count <= 0)
		{
			return new List<BaseEntity>();
		}
		return this.DealDamage(target, list, source);
	}

	/// <summary>
	/// Ground-targeted variant. Without AoE no entity can be hit and an empty list comes back. With
	/// AoE, distance is measured from targetPoint and there is no main target, so falloff never
	/// applies.
	/// </summary>
	public List<BaseEntity> HandleDamage(EntityWeaponComponent source, Vector3 targetPoint, Vector3 vDirection = default(Vector3))
	{
		List<BaseEntity> list = new List<BaseEntity>();
		if (this.fAoERange > 0f)
		{
			this.sourcePosition = targetPoint;
			int locx = (int)this.sourcePosition.x / 5;
			int locy = (int)this.sourcePosition.z / 5;
			this.entitySourceWeapon = source;
			this.entityAttackTarget = null;
			this.attackDirection = ((vDirection != default(Vector3)) ? vDirection : this.entitySourceWeapon.transform.forward);
			list = GridSystem.FindAllWithinRange(locx, locy, this.fAoERange, new Predicate<BaseEntity>(this.AOEPredicateTargetPoint));
		}
		if (list.Count <= 0)
		{
			return new List<BaseEntity>();
		}
		return this.DealDamage(null, list, source);
	}

	/// <summary>
	/// Projects P onto AB with t = dot(P - A, B - A) / |B - A|^2 and clamps t to the segment.
	/// Example: A(0,0,0), B(10,0,0) and P(4,3,0) give t = 0.4 and the point (4,0,0). A t below 0
	/// returns A and a t above 1 returns B.
	/// </summary>
	public static Vector3 GetClosestPointOnLineSegment(Vector3 A, Vector3 B, Vector3 P)
	{
		Vector3 toPoint = P - A;
		Vector3 segment = B - A;
		float sqrMagnitude = segment.sqrMagnitude;
		float dot = Vector3.Dot(toPoint, segment);
		float t = dot / sqrMagnitude;
		if (t < 0f)
		{
			return A;
		}
		if (t > 1f)
		{
			return B;
		}
		return A + segment * t;
	}

	/// <summary>
	/// With bFlattenSystem, the y of all three points is zeroed, so the distance is measured in the
	/// horizontal plane.
	/// </summary>
	public static float GetDistanceToLineSegment(Vector3 A, Vector3 B, Vector3 P, bool bFlattenSystem = false)
	{
		if (bFlattenSystem)
		{
			A.y = 0f;
			B.y = 0f;
			P.y = 0f;
		}
		return Vector3.Distance(P, DamageDesc.GetClosestPointOnLineSegment(A, B, P));
	}

	/// <summary>
	/// Distance is taken from the main target or from the weapon, depending on AoECenterMode. The
	/// entity must then also pass IsValidTarget and the cone test.
	/// </summary>
	private bool AOEPredicateTargetEntity(BaseEntity currentTestingEntity)
	{
		switch (this.AoECenterMode)
		{
		case DamageDesc.AoECenterType.CENTER_ON_TARGET:
			if (!currentTestingEntity.IsWithinDistanceOfEntity(this.entityAttackTarget, this.fAoERange))
			{
				return false;
			}
			break;
		case DamageDesc.AoECenterType.CENTER_ON_SOURCE:
			if (!currentTestingEntity.IsWithinDistanceOfEntity(this.entitySourceWeapon, this.fAoERange))
			{
				return false;
			}
			break;
		}
		return this.IsValidTarget(currentTestingEntity, this.entitySourceWeapon) && this.CheckCone(ref currentTestingEntity);
	}

	private bool AOEPredicateTargetPoint(BaseEntity currentTestingEntity)
	{
		return currentTestingEntity.IsWithinDistanceOfPoint(this.sourcePosition, this.fAoERange) && this.IsValidTarget(currentTestingEntity, this.entitySourceWeapon) && this.CheckCone(ref currentTestingEntity);
	}

	private bool CheckCone(ref BaseEntity currentTestingEntity)
	{
		// A zero fConeAngle means a full circle.
		if (this.fConeAngle <= 0f)
		{
			return true;
		}
		// An entity is rejected only if it lies at or beyond half the cone angle from
		// attackDirection and is also at least its Radius away from the edge ray. That ray starts
		// at the weapon, is rotated by minus half the angle, and is fAoERange long.
		if (Vector3.Angle(currentTestingEntity.FlatPosition - this.sourcePosition, this.attackDirection) >= this.fConeAngle / 2f && DamageDesc.GetDistanceToLineSegment(this.entitySourceWeapon.transform.position, this.entitySourceWeapon.transform.position + Quaternion.Euler(0f, this.fConeAngle / -2f, 0f) * this.attackDirection * this.fAoERange, currentTestingEntity.FlatPosition, true) >= currentTestingEntity.Radius)
		{
			return false;
		}
		return true;
	}

	private List<BaseEntity> DealDamage(BaseEntity mainTarget, List<BaseEntity> possibleTargets, EntityWeaponComponent source)
	{
		int i = 0;
		List<BaseEntity> list = new List<BaseEntity>();
		while (i < possibleTargets.Count<BaseEntity>())
		{
			// Entities without a health component are skipped and left out of the returned list.
			EntityHealthComponent healthComponent = possibleTargets[i].HealthComponent;
			if (healthComponent == null)
			{
				i++;
			}
			else
			{
				// The ratio falls back from the exact category to Cat_All and then to 1. A ratio
				// of 0 produces zero damage, so the target is still listed but gets no health
				// change and no effects.
				float ratio = 1f;
				float categorisedDamageMultiplier = 1f;
				if (this.dicDamageRatios.ContainsKey(healthComponent.GetCategory()))
				{
					ratio = this.dicDamageRatios[healthComponent.GetCategory()];
				}
				else if (this.dicDamageRatios.ContainsKey(EDamageableCategory.Cat_All))
				{
					ratio = this.dicDamageRatios[EDamageableCategory.Cat_All];
				}
				categorisedDamageMultiplier = source.GetCategorisedDamageMultiplier(healthComponent.GetCategory());
				list.Add(possibleTargets[i]);
				float damage = 0f;
				damage = source.GetFlatDamage();
				// Armor above penetration removes one percent per point. Example: flat 50, armor
				// 30 and pen 10 remove 20%, leaving 40. Ratio 0.5 and multiplier 2 then give a
				// health change of -40. An effective armor of exactly 100 gives zero damage.
				float effectiveArmor = healthComponent.GetArmorValue() - source.GetArmorPen();
				float armorReduction = (effectiveArmor > 0f) ? (effectiveArmor / 100f) : 0f;
				damage -= damage * armorReduction;
				damage = -damage * ratio * categorisedDamageMultiplier;
				if (damage != 0f)
				{
					// Falloff scales only targets other than the main target. When there is no
					// main target, as in the point variant, every target takes the full amount.
					if (mainTarget == null)
					{
						healthComponent.ChangeHealth(damage, source.oEntity, this.eDamageType, true);
					}
					else if (mainTarget.HealthComponent == healthComponent)
					{
						healthComponent.ChangeHealth(damage, source.oEntity, this.eDamageType, true);
					}
					else
					{
						healthComponent.ChangeHealth(damage * this.AoEDamageFallOff, source.oEntity, this.eDamageType, true);
					}
					// OnDealDamage and HandleLifesteal receive the value before falloff. Damage is
					// negative here, so -damage passes a positive amount to lifesteal.
					source.OnDealDamage(healthComponent.oEntity, damage, this.eDamageType);
					source.HandleLifesteal(-damage);
					// A kill is reported and skips the effect list. A survivor receives each
					// effect whose AffectedDesc accepts it.
					if (healthComponent.GetHealth() <= 0f)
					{
						source.OnKill(healthComponent.oEntity);
					}
					else
					{
						foreach (DamageDesc.DamageEffectPair damageEffectPair in this.aDamageEffects)
						{
							DamageDesc.DamageEffectPair currentPair = damageEffectPair;
							if (currentPair.isAffectedDesc.IsAffected(source.oEntity, healthComponent.oEntity))
							{
								healthComponent.oEntity.ApplyEntityEffect(currentPair.effectToApply, source.oEntity);
							}
						}
					}
				}
				i++;
			}
		}
		return list;
	}

	public bool IsValidTarget(BaseEntity entity, EntityWeaponComponent source)
	{
		// Requires a weapon and a living target that has a health component. It also requires that
		// either side is unowned or that the team IDs differ. bHitFriendlyTargets and
		// bHitEnemyTargets are not consulted here.
		return !(source == null) && !(entity == null) && !(entity.HealthComponent == null) && entity.HealthComponent.GetHealth() > 0f && (!source.oEntity.HasOwner || !entity.HasOwner || source.GetOwner().iTeamID != entity.GetOwner().iTeamID);
	}

	/// <summary>
	/// The default single entry gives Cat_All a ratio of 1, so every category takes full damage
	/// unless another entry overrides it.
	/// </summary>
	[Tooltip("Multiplies the source damage to calculate the total amount of damage done, ratios of 0 means that the damageable-category is simply not affected")]
	[Header("Damage scaling and settings")]
	public DamageDesc.DamageRatio[] aDamageRatios = new DamageDesc.DamageRatio[]
	{
		new DamageDesc.DamageRatio
		{
			eCat = EDamageableCategory.Cat_All,
			fRatio = 1f
		}
	};

	[Tooltip("Is this damage capable of inflicting a critical hit, note that if the damage source cannot crit then no crit is possible")]
	[Header("Basic effect settings")]
	public bool bCanCrit = true;

	[Tooltip("Does this damage notify the Entity")]
	public EDamageType eDamageType = EDamageType.DT_Skill;

	[Tooltip("Does this damage also afflict friendly damageables?")]
	public bool bHitFriendlyTargets;

	[Tooltip("Does this damagecomponent create any objects when killing an oponent?")]
	public bool bSpawnsOnKillObjects = true;

	[Tooltip("Splash damage range, 0 is no splash damage")]
	[Header("Hit validation settings")]
	public float fAoERange;

	[Range(0f, 359f)]
	[Tooltip("Determines wether or not this skill is a cone instead of a perfect circle")]
	public float fConeAngle;

	/// <summary>
	/// Multiplier on the health change for AoE targets other than the main target.
	/// </summary>
	[Tooltip("Determines the falloff damage.")]
	public float AoEDamageFallOff = 1f;

	[Tooltip("Define from which point distance calculations for attacks are done")]
	public DamageDesc.AoECenterType AoECenterMode;

	[Tooltip("Does this damage also afflicy enemy targets")]
	public bool bHitEnemyTargets = true;

	[Header("Effects")]
	public List<DamageDesc.DamageEffectPair> aDamageEffects;

	private Dictionary<EDamageableCategory, float> m_dicDamageRatios;

	/// <summary>
	/// Per-call state written by HandleDamage and read by the AoE predicates and CheckCone.
	/// </summary>
	private EntityWeaponComponent entitySourceWeapon;

	private BaseEntity entityAttackTarget;

	private Vector3 attackDirection = default(Vector3);

	private Vector3 sourcePosition = default(Vector3);

	[Serializable]
	public struct DamageEffectPair
	{
		public EntityEffect effectToApply;

		public AffectedDesc isAffectedDesc;
	}

	[Serializable]
	public struct DamageRatio
	{
		public EDamageableCategory eCat;

		public float fRatio;
	}

	[Serializable]
	public enum AoECenterType
	{
		CENTER_ON_TARGET,

		CENTER_ON_SOURCE
	}
}
