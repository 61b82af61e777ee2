/*
 * On the server, each update gathers nearby enemy units that have AI and keeps a speed modifier on
 * exactly those in range: newcomers get it, units that left lose it, and all lose it when the
 * effect is destroyed. EntitiesWithinRangeList is a per-update scratch list that FindNearbyUnits
 * fills and HandleApplyAffect empties.
 */
using UnityEngine;

public class SlowEffect : BaseEffect
{
	public bool ParticleEffectEnabled;
	public float DecreaseSpeedAmount;

	protected System.Collections.Generic.List<BaseEntity> EntitiesWithinRangeList = new System.Collections.Generic.List<BaseEntity>();
	private EntityMoveBehaviourAstar.MoveSpeedModifierDescription movementMod;
	
	
	protected override void SharedUpdate()
	{
		base.SharedUpdate();
		if (WarpartyNetworkBehaviour.isServer)
		{
			FindNearbyUnits();
			HandleApplyAffect();
		}
	}

	protected void HandleApplyAffect()
	{
		// Rebuilt each update with the same identifier and values, and passed to both the add and
		// the remove calls.
		movementMod = new EntityMoveBehaviourAstar.MoveSpeedModifierDescription
		{
			modIdentifier = "BlizzardSlowEffect",
			modPriority = 5f,
			modValue = -DecreaseSpeedAmount,
			modType = global::EntityMoveBehaviourAstar.MoveSpeedModifierDescription.ModifierType.ADD
		};
		
		// Runs backwards so that RemoveAt keeps later indices valid. Units still in range are
		// struck from the scratch list, leaving only newcomers.
		for (int i = _AffectedEntitiesList.Count - 1; i >= 0; i--)
		{
			if (!EntitiesWithinRangeList.Contains(_AffectedEntitiesList[i].BaseEntity))
			{
				
				_AffectedEntitiesList[i].BaseEntity.AIBehaviour.MoveBehaviourAstar.RemoveMoveSpeedModifier(gameObject,
					movementMod);
				_AffectedEntitiesList.RemoveAt(i);
			}
			else
			{
				EntitiesWithinRangeList.Remove(_AffectedEntitiesList[i].BaseEntity);
			}
		}

		
		// Whatever remains is new, so each unit gets the modifier and is tracked, and the scratch
		// list ends empty.
		for (int i = EntitiesWithinRangeList.Count - 1; i >= 0; i--)
		{
			AffectedEntity eAffectedEntity = new AffectedEntity
			{
				BaseEntity = EntitiesWithinRangeList[i]
			};
			
			eAffectedEntity.BaseEntity.AIBehaviour.MoveBehaviourAstar.AddMoveSpeedModifier(gameObject,movementMod);
            
			_AffectedEntitiesList.Add(eAffectedEntity);
			EntitiesWithinRangeList.RemoveAt(i);
		}
	}

	private void OnDestroy()
	{
		for (int i = _AffectedEntitiesList.Count - 1; i >= 0; i--)
		{
			
			_AffectedEntitiesList[i].BaseEntity.AIBehaviour.MoveBehaviourAstar.RemoveMoveSpeedModifier(gameObject,
				movementMod);
			_AffectedEntitiesList.RemoveAt(i);
		}
	}
	
	protected void FindNearbyUnits()
	{
		int iGridX, iGridY;
		Vector3 v3Position = transform.position;
		// Grid cells are 5 units wide, e.g. x 12.7 becomes 12 and then cell 2.
		iGridX = (int)(v3Position.x) / 5;
		iGridY = (int)(transform.position.z) / 5;

		var v3BaseEntityPos = BaseEntityOfEffect.transform.position;
		
		var entitiesWithinRange = GridSystem.FindAllEnemyUnitsWithinRange(iGridX, iGridY, BaseEntityOfEffect, fRange);
		
		foreach (var unit in entitiesWithinRange)
		{
			// Re-checks the exact distance from the effect's entity; units without AI are skipped,
			// since the modifier goes through their AI behaviour.
			if (unit.HasAIBehaviour && Vector3.Distance(v3BaseEntityPos, unit.transform.position) < fRange)
			{
				EntitiesWithinRangeList.Add(unit);
			}
		}
	}
}
