/*
 * On the server, polls every fInterval seconds for entities that match oAffectedDesc. It fires
 * entry actions for each one coming within fRange, and exit actions for each tracked one that
 * leaves the range or stops matching. The tracked list stops entry actions from firing again until
 * the entity exits, and oSource holds the entity the actions concern.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EntityEffectTriggerOnEntityProximityComponent : EntityEffectTriggerComponent
{
	[Header("Actions linked to this trigger")]
	public List<EntityEffectActionComponent> aEffectActionsToTriggerOnEntityExit = new List<EntityEffectActionComponent>();
	[Tooltip("the range from the object for an aura to apply, a value of 0 means that this aura is global")]
	public float fRange = 5;
	[Tooltip("The interval to check for new valid targets to apply the boost to and to remove from non-valid targets")]
	public float fInterval = 0.2f;
	public AffectedDesc oAffectedDesc = new AffectedDesc();
	protected List<BaseEntity> aAffectedEntities = new List<BaseEntity>();

	public override void ServerSideInit()
	{
		base.ServerSideInit();

		StartCoroutine(TickRepeater());
	}

	private System.Collections.IEnumerator TickRepeater()
	{
		while (true)
		{
			if (WarpartyNetworkBehaviour.isServer)
			{
				// Ticking before the wait makes the first check run at once.
				Tick();

				var CoroutineDelay = new WaitForSeconds(fInterval);
				yield return CoroutineDelay;
			}
			else
			{
				break;
			}
		}
	}

	protected void Tick()
	{
		oSource = null;
		// Copied to a list so that the later leftover pass tests membership against this same
		// snapshot.
		var potentialAffectedTargets = LevelCollectionManager.Instance.aAllEntities.Where(d =>
			oAffectedDesc.IsAffected(oEntity, d)).ToList();

		foreach (BaseEntity entity in potentialAffectedTargets)
		{
			// Entry needs a distance below fRange and exit needs one above it, so an entity
			// exactly at fRange keeps its current state.
			if (!aAffectedEntities.Contains(entity) && entity.DistanceToEntity(oEntity) < fRange)
			{
				
				oSource = entity;
				foreach (EntityEffectActionComponent oAction in aEffectActionsToTrigger)
				{
					oAction.DoAction(this);
				}
				
				aAffectedEntities.Add(entity);
			}else if (aAffectedEntities.Contains(entity) && entity.DistanceToEntity(oEntity) > fRange)
			{
				
				oSource = entity;
				foreach (EntityEffectActionComponent oAction in aEffectActionsToTriggerOnEntityExit)
				{
					oAction.DoAction(this);
				}
				
				aAffectedEntities.Remove(entity);
			}
		}

		// Catches tracked entities that dropped out of the filter; looping over a copy lets them
		// be removed during the loop.
		foreach (BaseEntity entity in aAffectedEntities.Where(e => !potentialAffectedTargets.Contains(e)).ToList())
		{
			oSource = entity;
			foreach (EntityEffectActionComponent oAction in aEffectActionsToTriggerOnEntityExit)
			{
				oAction.DoAction(this);
			}

			aAffectedEntities.Remove(entity);
		}
	}
}
