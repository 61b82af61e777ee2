/*
 * Applies each listed entity effect, attributed to the caster, either to the skill's target entity
 * alone or to every level entity that passes this component's range, alliance and type filter. The
 * sign of fRange picks the mode, and EventOnApplyEntity fires afterwards even when nothing was
 * affected.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
/// <summary>
/// A skill component that applies entity effects to the targeted entity or to all affected entities within range.
/// </summary>
public class SkillApplyEntityEffectComponent : BaseSkillComponent {

	#region public data
	[BitMask(typeof(UnitEntityType))]
	[Tooltip("Entity types that are affected by this aura")]
	public UnitEntityType eEntityTypeToAffect;

	[Tooltip("Does this aura affect enemy units?")]
	public bool bAffectEnemyUnits;
	[Tooltip("Does this aura affect friendly units?")]
	public bool bAffectFriendlyUnits = true;

	[Tooltip("the range from the object for an aura to apply, a value of 0 means that this only targets the entity that was initially targetted, a negative value means that the effect is globally applied")]
	public float fRange = 5;

	[Tooltip("The effect to apply")]
	public List<EntityEffect> aEffectsToApply = new List<EntityEffect>();

	/// <summary>
	/// Event that is triggered at the end of ApplyEntityEffects
	/// </summary>
	public EventSkillEvent EventOnApplyEntity = new EventSkillEvent();

	#endregion


	/// <summary>
	/// Applies the effect to either a single target or all applyable targets
	/// </summary>
	public void SkillEventListener_ApplyEffect()
	{
		// Exact comparison, so only a range of exactly 0 means single-target; with no target
		// entity set nothing is applied.
		if (fRange == 0) {
			if (oSkill.oTargetEntity != null) {
				foreach (var oEffect in aEffectsToApply) {
					oSkill.oTargetEntity.ApplyEntityEffect(oEffect,oSkill.oSkillUser);
				}
			}
		} else {
			// The filter is lazy, so IsAffectedBy runs per entity while the loop below enumerates
			// it.
			var Effectedentities = LevelCollectionManager.Instance.aAllEntities.Where(d => IsAffectedBy(d));

			foreach (var entity in Effectedentities) {
				foreach (var oEffect in aEffectsToApply) {
					entity.ApplyEntityEffect(oEffect,oSkill.oSkillUser);
				}
			}
		}
		
		EventOnApplyEntity.Invoke();
	}

	bool IsAffectedBy(BaseEntity entity) {
		// A negative range skips distance entirely but still applies the alliance and type checks.
		// The centre is the target entity, else the target location, else the caster; a location
		// of exactly Vector3.zero counts as unset.
		if(fRange > 0)
		{
			if(oSkill.oTargetEntity != null)
			{
				if (entity.DistanceToEntity(oSkill.oTargetEntity) > fRange)
				{
					return false;
				}
			}else if (oSkill.vTargetLocation != Vector3.zero)
			{
				if (entity.DistanceToPoint(oSkill.vTargetLocation) > fRange)
				{
					return false;
				}
			}else
			{
				if (entity.DistanceToEntity(oSkill.oSkillUser) > fRange)
				{
					return false;
				}
			}
		}
		// With both alliance flags false, no entity is ever affected.
		if ((bAffectFriendlyUnits && oSkill.oSkillUser.IsAllied(entity)) || (bAffectEnemyUnits && !oSkill.oSkillUser.IsAllied(entity))) {
			return Utility.CompareSourceToBitmask(eEntityTypeToAffect, entity.UnitEntityType);
		}
		return false;
	}
}
