/*
 * Runs server-side villager AI for a wisp unit. When a building is queued, the wisp walks to the
 * site, clears room there, spawns the building and then cleans itself up. It also gathers food
 * from a node on a timer. HandleBuilderState and HandleGathererGatherState turn the inherited
 * state enums into calls to the handlers below, and each handler returns with a warning when it
 * runs off the server. The construction handler works on the first building item in the
 * AbilityCollection construction queue. It removes queue index 0 when the site is blocked by
 * entities it cannot move or the build is no longer allowed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EntityAiBehaviourWisp : EntityAIBehaviourVillager
{
	/// <summary>
	/// Multiplier on the food tick interval while the gather node has any catalyst in range; 0.2
	/// makes each tick take a fifth of the time.
	/// </summary>
	public float GonCatalystRangeSpeedIncrease = 0.2f;

	/// <summary>
	/// Base factor of the food tick interval in HandleGathererFoodState; larger values make ticks
	/// slower.
	/// </summary>
	public float GonGardenGatherSpeed = 1f;

	/// <summary>
	/// Food granted to the owner each time the gather timer elapses.
	/// </summary>
	public int AmountOfFoodPerTick = 1;

	/// <summary>
	/// Power granted to the owner on the same tick.
	/// </summary>
	public int AmountOfPowerPerTick = 1;

	protected override void HandleBuilderState()
	{
		if (!WarpartyNetworkBehaviour.isServer)
		{
			Debug.LogWarning("Attempted to call HandleBuilderState on a non-master client");
			return;
		}
		// Cleared first, so a wisp in any builder state holds no gather node.
		ResourceGatherNode = null;
		switch (eCurrentBuilderState)
		{
		// None, Repair and Build all fall back to idle, so only Follow and AwaitNextBuildCommand
		// do real work for a wisp.
		case EntityAIBehaviourVillager.BuilderState.BS_None:
			SetVillagerState(EntityAIBehaviourVillager.VillagerState.VS_Idle);
			break;
		case EntityAIBehaviourVillager.BuilderState.BS_Follow:
			HandleBuilderFollowState();
			break;
		case EntityAIBehaviourVillager.BuilderState.BS_Repair:
			SetVillagerState(EntityAIBehaviourVillager.VillagerState.VS_Idle);
			break;
		case EntityAIBehaviourVillager.BuilderState.BS_Build:
			SetVillagerState(EntityAIBehaviourVillager.VillagerState.VS_Idle);
			break;
		case EntityAIBehaviourVillager.BuilderState.BS_AwaitNextBuildCommand:
			HandleBuilderConstructionState();
			break;
		}
	}

	/// <summary>
	/// Drops the head of the construction queue, passing true as the other cancel paths in this
	/// class do.
	/// </summary>
	public void CancelQueueItem()
	{
		oEntity.AbilityCollection.RemoveFromConstructionQueue(0, true);
	}

	/// <summary>
	/// While too far from the site it paths there. In range, it tries to place the building at most
	/// once per fAttemptToBuildInterval, and it goes idle once the queue is empty.
	/// </summary>
	protected override void HandleBuilderConstructionState()
	{
		if (!WarpartyNetworkBehaviour.isServer)
		{
			Debug.LogWarning("Attempted to call HandleBuilderConstructionState on a non-master client");
		}
		else if (oEntity.AbilityCollection.aConstructionqueue.Count > 0)
		{
			// FirstOrDefault yields null if the queue holds no building item; the Count check
			// above only rules out an empty queue.
			EntityConstructionAbilityCollectionComponent.ConstructionQueueItem constructionQueueItem = Enumerable.FirstOrDefault(oEntity.AbilityCollection.aConstructionqueue, (EntityConstructionAbilityCollectionComponent.ConstructionQueueItem a) => a.oConstrucionAbilityTarget as ConstructionAbility_Building != null);
			if (!constructionQueueItem.IsNullOrDestroyed())
			{
				ConstructionAbility_Building constructionAbility_Building = constructionQueueItem.oConstrucionAbilityTarget as ConstructionAbility_Building;
				if (Vector3.Distance(constructionQueueItem.vTargetLocation, base.transform.position) > Range)
				{
					// The move is issued again only when the current destination is more than
					// MinimumDistanceToUpdateMove from the site, so repeated ticks don't restart
					// pathing.
					if (Vector3.Distance(MoveBehaviourAstar.CurrentMovingToLocation, constructionQueueItem.vTargetLocation) > MinimumDistanceToUpdateMove)
					{
						HandleMoveCommand(constructionQueueItem.vTargetLocation, true);
					}
				}
				else
				{
					// Throttle example: with an interval of 1 and a last attempt at 10.0, nothing
					// happens until Time.time passes 11.0.
					if (!(fLastBuildAttemptTimestamp + fAttemptToBuildInterval < Time.time))
					{
						return;
					}
					List<BaseEntity> list = new List<BaseEntity>();
					// Collects entities overlapping the building's radius at the site; the wisp is
					// taken out of the list because it stands there itself.
					Utility.HasRoomBetweenEntities(constructionQueueItem.vTargetLocation, constructionAbility_Building.BuildingToConstruct.oEntity.CalculateRadius(), ref list);
					list.Remove(oEntity);
					// The timestamp is set before the outcome is known, so failed attempts also
					// wait a full interval.
					fLastBuildAttemptTimestamp = Time.time;
					if (list.Count == 0)
					{
						bool bFree = false;
						// Rechecks that the owner can still build this; if not, the entry is
						// dropped with the cancel flag.
						if (!constructionAbility_Building.CanStillConstruct(GetOwner(), oEntity, out bFree))
						{
							oEntity.AbilityCollection.RemoveFromConstructionQueue(0, true);
							return;
						}
						BaseEntity baseEntity = Utility.CreateEntity<BaseEntity>(constructionQueueItem.vTargetLocation, constructionQueueItem.vTargetRotation, constructionAbility_Building.BuildingToConstruct.oEntity, GetOwner(), null, true, true);
						// Stamps the spawned entity's rebuildable component with the
						// owner-adjusted construction time and food, crystal and power costs.
						if ((bool)baseEntity.RebuildableComponent)
						{
							baseEntity.RebuildableComponent.fTimeTillConstruct = constructionAbility_Building.GetActualConstructionTime(GetOwner());
							baseEntity.RebuildableComponent.fFoodCost = constructionAbility_Building.ActualFoodCost(GetOwner(), baseEntity);
							baseEntity.RebuildableComponent.fCrystalCost = constructionAbility_Building.ActualCrystalCost(GetOwner(), baseEntity);
							baseEntity.RebuildableComponent.fPowerCost = constructionAbility_Building.ActualPowerCost(GetOwner());
						}
						// The entry is consumed with false here, unlike the cancel paths. The wisp
						// then hands its stored crystal and food to the owner and cleans itself
						// up, passing the new building only when the wisp was in the owner's
						// selection.
						oEntity.AbilityCollection.RemoveFromConstructionQueue(0, false);
						GetOwner().oPlayerResources.ChangeCrystalAmount(oCrystalStorageComponent.iCurrentResource);
						GetOwner().oPlayerResources.ChangeFoodAmount(oFoodStorageComponent.iCurrentResource);
						oEntity.CleanupEntity(GetOwner().oSelected.Contains(oEntity) ? baseEntity : null, false);
					}
					else if (list.Any((BaseEntity e) => e.GetOwner() != GetOwner() && e.HasOwner || e.AIBehaviour == null))
					{
						oEntity.AbilityCollection.RemoveFromConstructionQueue(0, true);
					}
					else
					{
						// Otherwise every blocker is ordered straight away from the site.
						foreach (BaseEntity item in list)
						{
							Vector3 position = item.transform.position;
							Vector3 normalized = (position - constructionQueueItem.vTargetLocation).normalized;
							// Push distance example: wisp radius 1, building radius 3, Range 2 and
							// minimum spacing 1 give 1 + 3 + 4 + 3 = 11 units beyond the blocker's
							// own position.
							float num = Radius + constructionAbility_Building.BuildingToConstruct.oEntity.CalculateRadius() + Range * 2f + WarpartySettings.fMinimumDistanceBetweenBuildings * 3f;
							Vector3 target = normalized * num;
							target += position;
							if (Vector3.Distance(MoveBehaviourAstar.CurrentMovingToLocation, target) > MinimumDistanceToUpdateMove)
							{
								item.AIBehaviour.HandleMoveCommand(target, true);
							}
						}
					}
				}
			}
		}
		else
		{
			// Empty queue: nothing is left to build.
			SetVillagerState(EntityAIBehaviourVillager.VillagerState.VS_Idle);
		}
	}

	/// <summary>
	/// Matches by RandomAssignedId, removing the first matching attack-sequence target and the
	/// first matching queue entry, then raises the server queue-changed event with QCT_Removed.
	/// </summary>
	public override void ReplaceQueuedItemWithObject(EntityConstructionAbilityCollectionComponent.ConstructionQueueItem queueItem, BaseEntity buildingTarget)
	{
		for (int i = 0; i < AttackSequenceTargets.Count; i++)
		{
			if (AttackSequenceTargets[i].QueueAbility != null && AttackSequenceTargets[i].QueueAbility.RandomAssignedId == queueItem.RandomAssignedId)
			{
				AttackSequenceTargets.RemoveAt(i);
				break;
			}
		}
		for (int j = 0; j < oEntity.AbilityCollection.aConstructionqueue.Count; j++)
		{
			if (oEntity.AbilityCollection.aConstructionqueue[j].RandomAssignedId == queueItem.RandomAssignedId)
			{
				oEntity.AbilityCollection.RemoveFromConstructionQueue(j, false);
				oEntity.AbilityCollection.oEventOnConstructionQueueChangedServer.Invoke(queueItem, QueueChangeType.QCT_Removed, true);
				break;
			}
		}
	}

	protected override void HandleGathererGatherState()
	{
		if (!WarpartyNetworkBehaviour.isServer)
		{
			Debug.LogWarning("Attempted to call HandleGathererGatherState on a non-master client");
			return;
		}
		// Without a node the gatherer moves to the return state instead of gathering.
		if (ResourceGatherNode == null)
		{
			GoToGatherState(EntityAIBehaviourVillager.GatheringState.GS_Return);
			return;
		}
		// Points ActionTarget at the node's entity before dispatching on the gather type.
		ActionTarget = ResourceGatherNode.oEntity;
		switch (eCurrentGatherTypeState)
		{
		case EntityAIBehaviourVillager.GatherTypeState.GTS_Food:
			HandleGathererFoodState();
			break;
		case EntityAIBehaviourVillager.GatherTypeState.GTS_Berry:
			HandleGathererBerryState();
			break;
		case EntityAIBehaviourVillager.GatherTypeState.GTS_Crystal:
			HandleGathererCrystalState();
			break;
		}
	}

	protected override void HandleGathererFoodState()
	{
		if (!WarpartyNetworkBehaviour.isServer)
		{
			Debug.LogWarning("Attempted to call HandleGathererFoodState on a non-master client");
			return;
		}
		float time;
		float num;
		// A zero farm location means none is assigned, so the handler does nothing.
		if (vCurrentFarmGatherLocation != Vector3.zero)
		{
			Vector3 vector = vCurrentFarmGatherLocation - base.transform.position;
			// Squared distances avoid a square root; an interaction range of 2 compares against 4.
			if (vector.sqrMagnitude > ResourceGatherNode.fInteractionRange * ResourceGatherNode.fInteractionRange)
			{
				if ((MoveBehaviourAstar.CurrentMovingToLocation - vCurrentFarmGatherLocation).sqrMagnitude > MinimumDistanceToUpdateMove * MinimumDistanceToUpdateMove)
				{
					HandleMoveCommand(vCurrentFarmGatherLocation, true);
				}
			}
			else
			{
				// On arriving inside range while still moving, the path is cleared and the timer
				// starts on a later tick.
				if (IsMoving)
				{
					MoveBehaviourAstar.ClearMoveCommands(true);
					return;
				}
				if (eCurrentGatheringState == EntityAIBehaviourVillager.GatheringState.GS_Gather)
				{
					WarpartyPlayer owner = GetOwner();
					// The timer accrues even with no owner, but pays out only when there is one.
					_gatherTimer += Time.deltaTime;
					if (owner != null)
					{
						// Tick interval in seconds: with GonGardenGatherSpeed 1, efficiency 1 and
						// FoodGatherSpeed 5 it is 5 seconds, or 1 second with a catalyst in range.
						time = GonGardenGatherSpeed * ((ResourceGatherNode.CatalystsWithinRange.Count > 0) ? GonCatalystRangeSpeedIncrease : 1f) * ResourceGatherNode.fEfficiency * FoodGatherSpeed;
						if (time < _gatherTimer)
						{
							// Resetting to zero drops any time that overshot the interval.
							_gatherTimer = 0f;
							PlayerPowersHandler powerHandler = owner.PowerHandler;
							num = powerHandler.GetPowerAmount();
							// Power is added through a float sum cast back to int, which truncates
							// any fraction.
							powerHandler.SetPowerAmount((int)(num + (float)AmountOfPowerPerTick));
							int amount = AmountOfFoodPerTick;
							owner.oPlayerResources.ChangeFoodAmount(amount);
						}
					}
				}
			}
		}
	}
}
