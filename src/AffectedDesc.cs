/*
 * Decides whether an aura or damage effect may touch a given entity. The constructor starts both
 * effect lists empty. The entity overload of IsAffected first rejects missing, cleaned-up or dead
 * targets, then requires every must-have effect and rejects any can't-have effect by name, and
 * finally checks the alliance flags and both type bitmasks. The player overload checks only
 * health, alliance and the bitmasks, and it gives ET_None masks no shortcut.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct AffectedDesc
{
	[BitMask(typeof(UnitEntityType))]
	[Tooltip("Entity types that are affected by this aura")]
	public UnitEntityType UnitTypeToAffect;

	[BitMask(typeof(BuildingEntityType))]
	public BuildingEntityType BuildingTypeToAffect;

	[Tooltip("Does this aura affect friendly units?")]
	public bool bAffectFriendlyUnits;

	[Tooltip("Does this aura affect enemy units?")]
	public bool bAffectEnemyUnits;

	public List<EntityEffect> aMustHaveEffects;

	public List<EntityEffect> aCantHaveEffects;

	public AffectedDesc(UnitEntityType mask = UnitEntityType.ET_None, BuildingEntityType buildMask = BuildingEntityType.ET_None, bool AffectEnemyTargets = true, bool AffectFriendlyTargets = false)
	{
		this.UnitTypeToAffect = mask;
		this.BuildingTypeToAffect = buildMask;
		this.bAffectEnemyUnits = AffectEnemyTargets;
		this.bAffectFriendlyUnits = AffectFriendlyTargets;
		this.aMustHaveEffects = new List<EntityEffect>();
		this.aCantHaveEffects = new List<EntityEffect>();
	}

	public bool IsAffected(BaseEntity source, BaseEntity target)
	{
		if (!target || target.bMarkedForCleanup)
		{
			return false;
		}
		if (target.HealthComponent && target.HealthComponent.GetHealth() <= 0f)
		{
			return false;
		}
		// A null or empty list sets no requirement. Effects are matched by sName only, so any
		// effect on the target with that name satisfies the entry.
		if (this.aMustHaveEffects != null && this.aMustHaveEffects.Count > 0)
		{
			foreach (EntityEffect entityEffect in this.aMustHaveEffects)
			{
				if (target.GetEffectByName(entityEffect.sName) == null)
				{
					return false;
				}
			}
		}
		if (this.aCantHaveEffects != null && this.aCantHaveEffects.Count > 0)
		{
			foreach (EntityEffect cantHaveEffect in this.aCantHaveEffects)
			{
				if (target.GetEffectByName(cantHaveEffect.sName) != null)
				{
					return false;
				}
			}
		}
		// The friendly flag needs source.IsAllied(target) and the enemy flag needs the opposite,
		// so with both flags false nothing passes. Each type mask passes when it is ET_None or
		// when CompareSourceToBitmask matches, so an ET_None mask skips that check.
		return ((this.bAffectFriendlyUnits && source.IsAllied(target)) || (this.bAffectEnemyUnits && !source.IsAllied(target))) && (Utility.CompareSourceToBitmask(this.BuildingTypeToAffect, target.BuildingEntityType) || this.BuildingTypeToAffect == BuildingEntityType.ET_None) && (Utility.CompareSourceToBitmask(this.UnitTypeToAffect, target.UnitEntityType) || this.UnitTypeToAffect == UnitEntityType.ET_None);
	}

	public bool IsAffected(WarpartyPlayer source, BaseEntity target)
	{
		// Health counts only when the target has an EntityHealthComponent. Alliance is asked from
		// the target's side through target.IsAllied(source), and both type masks must pass
		// CompareSourceToBitmask with no ET_None shortcut.
		return (!target.GetComponent<EntityHealthComponent>() || !(target.GetComponent<EntityHealthComponent>().GetHealth() <= 0f)) && ((this.bAffectFriendlyUnits && target.IsAllied(source)) || (this.bAffectEnemyUnits && !target.IsAllied(source))) && (Utility.CompareSourceToBitmask(this.BuildingTypeToAffect, target.BuildingEntityType) && Utility.CompareSourceToBitmask(this.UnitTypeToAffect, target.UnitEntityType));
	}
}
