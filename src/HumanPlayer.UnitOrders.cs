/*
 * Turns local mouse input into unit selection and orders for a human player.
 * SelectAllMouseOverTargets handles left-click selection: it filters the hovered entities, merges
 * them with the current selection according to the held modifier keys, and rebuilds oSelected.
 * Smaller helpers remove or replace selected entities. PrepareAndSendRightClickToServer handles
 * right-click orders: it raycasts the click, picks a ground point and a priority target, shows a
 * click marker and local sequence previews, then sends the order through Command to a PunRPC
 * method. On the receiving side, PUNCmdSendMouseInputToSelected uses SplitInGroups to cluster
 * larger selections so units keep their relative spacing around the destination.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;

public partial class HumanPlayer : WarpartyPlayer
{
	#region UnitMovement/Spawning

	/// <summary>
	/// Rebuilds the selection from the entities currently under the cursor in oMouseOverTargets,
	/// and consumes that list on most paths. playSound only controls whether the selection voice
	/// line plays at the end.
	/// </summary>
	public void SelectAllMouseOverTargets(bool bSelectFirst, bool playSound)
	{
		// While rally-point placement mode is active, clicks belong to that mode and the selection
		// is left untouched.
		if (ActionButtonPanelUI.SettingRallyPoint)
		{
			return;
		}

		//See if mouseover targeting a dummy entity.
		if (DummyUIMouseoverTarget != null)
		{
			// A hovered dummy target replaces both the previous dummy and every real selection, so
			// a dummy is never selected alongside entities.
			if (SelectedDummyUITarget != null)
			{
				SelectedDummyUITarget.SetSelected(false);
				SelectedDummyUITarget = null;

			}
			DeselectAll();
			SelectedDummyUITarget = DummyUIMouseoverTarget;
			SelectedDummyUITarget.SetSelected(true);
			SelectionInfoUI.ShouldRefreshSelection = true;
			return;

		}
		else if (SelectedDummyUITarget != null)
		{
			SelectedDummyUITarget.SetSelected(false);
			SelectedDummyUITarget = null;
		}

		//remove local resources from selectable
		bool unitssAroundSelectableEntity = false;
		// If any hovered entity has a unit type other than ET_None, the entities whose unit type
		// is ET_None are dropped. A drag over units and a building therefore picks only the units.
		foreach (var entity in oMouseOverTargets)
		{
			if (entity.UnitEntityType != UnitEntityType.ET_None)
			{
				unitssAroundSelectableEntity = true;
				break;
			}
		}

		if (unitssAroundSelectableEntity)
		{
			for (int i = oMouseOverTargets.Count - 1; i >= 0; i--)
			{
				if (oMouseOverTargets[i].UnitEntityType == UnitEntityType.ET_None)
				{
					oMouseOverTargets.RemoveAt(i);
				}
			}
		}

		// The "control" modifier is read from the left Alt key. Shift and Alt held together form a
		// third, separate mode, which is checked before either key alone.
		bool bShiftHeld = Input.GetKey(KeyCode.LeftShift);
		bool bControlHeld = Input.GetKey(KeyCode.LeftAlt);
		bool bShiftCtrlHeld =
			Input.GetKey(KeyCode.LeftAlt) &&
			Input.GetKey(KeyCode.LeftShift);

		// Destroyed entries are purged before the count below decides between deselecting
		// everything, keeping the selection and merging.
		for (int i = oMouseOverTargets.Count - 1; i >= 0; i--)
		{
			if (oMouseOverTargets[i] == null)
			{
				oMouseOverTargets.RemoveAt(i);
			}
		}

		//If nothing is under the cursor and no modifier is held, we deselect everything
		if (oMouseOverTargets.Count == 0 && !bShiftHeld && !bControlHeld && !bShiftCtrlHeld)
		{
			DeselectAll();
			SelectionInfoUI.ShouldRefreshSelection = true;
			ActionButtonPanelUI.ShouldRefreshSelection = true;
			oMouseOverTargets.Clear();
			PlaceRallyPointForBuilding();
			return;
		}

		//Nothing under the cursor while a modifier is held keeps the current selection
		if (oMouseOverTargets.Count == 0)
		{
			return;
		}

		// If at least one hovered entity is allied, enemies are dropped from both the hovered and
		// the selected lists, so allies and enemies never end up selected together. An enemy-only
		// hover passes through unchanged.
		bool itemInListIsAllied = false;
		foreach (var ent in oMouseOverTargets)
		{
			if (ent.IsAllied(this))
			{
				itemInListIsAllied = true;
				break;
			}
		}

		if (itemInListIsAllied)
		{
			for (int i = oMouseOverTargets.Count - 1; i >= 0; i--)
			{
				if (!oMouseOverTargets[i].IsAllied(this))
				{
					oMouseOverTargets[i].UIComponent.DeSelect();
					oMouseOverTargets.RemoveAt(i);
				}
			}

			for (int i = oSelected.Count - 1; i >= 0; i--)
			{
				if (!oSelected[i].IsAllied(this))
				{
					oSelected[i].UIComponent.DeSelect();
					oSelected.RemoveAt(i);
				}
			}
		}

		if (oMouseOverTargets.Count > 0)
		{
			// Modifier merging applies only to allied hovers or to a spectator. An enemy-only
			// hover always replaces the selection.
			if (itemInListIsAllied || WarpartyPlayer.Local.viewType == ViewType.OBSERVER_SPECTATOR)
			{
				// Shift+Alt toggles. Hovered entities that are already selected are deselected.
				// The rest are kept only if they are own-team units, not villagers and not already
				// selected, and the remaining selection is then appended.
				if (bShiftCtrlHeld)
				{
					for (int i = oMouseOverTargets.Count - 1; i >= 0; i--)
					{
						if (oSelected.Contains(oMouseOverTargets[i]))
						{
							oMouseOverTargets[i].UIComponent.DeSelect();
							oSelected.Remove(oMouseOverTargets[i]);
							oMouseOverTargets.RemoveAt(i);
						}
					}

					for (int i = oMouseOverTargets.Count - 1; i >= 0; i--)
					{
						if (oMouseOverTargets[i].UnitEntityType == UnitEntityType.ET_None ||
							Utility.CompareSourceToBitmask(oMouseOverTargets[i].UnitEntityType, UnitEntityType.ET_Villager) ||
							oMouseOverTargets[i].GetOwner().iTeamID != iTeamID ||
							oSelected.Contains(oMouseOverTargets[i]))
						{
							oMouseOverTargets.RemoveAt(i);
						}
					}

					oMouseOverTargets.AddRange(oSelected);
				}
				//Select/Deselect allied military units. 
				else if (bControlHeld)
				{
					// Alt alone narrows the hover to own-team military entities. Because oSelected
					// is not appended here, these replace the current selection.
					for (int i = oMouseOverTargets.Count - 1; i >= 0; i--)
					{
						if (oMouseOverTargets[i].EntityUIType != EntityUIType.ET_MilitaryEntities ||
							oMouseOverTargets[i].GetOwner().iTeamID != iTeamID)
						{
							oMouseOverTargets.RemoveAt(i);
						}
					}
				}
				else if (bShiftHeld)
				{
					// Shift toggles as a group. If every hovered entity is already selected, all
					// of them are deselected; otherwise only the unselected ones are kept and
					// added. Example: hovering A and B while A is selected yields A and B plus the
					// old selection.
					int selectedCount = 0;
					for (int i = 0; i < oMouseOverTargets.Count; i++)
					{
						if (oSelected.Contains(oMouseOverTargets[i]))
						{
							selectedCount++;
						}
					}

					if (selectedCount == oMouseOverTargets.Count)
					{
						for (int i = oMouseOverTargets.Count - 1; i >= 0; i--)
						{
							if (oSelected.Contains(oMouseOverTargets[i]))
							{
								oMouseOverTargets[i].UIComponent.DeSelect();
								oSelected.Remove(oMouseOverTargets[i]);
								oMouseOverTargets.RemoveAt(i);
							}
						}
					}
					else
					{
						for (int i = oMouseOverTargets.Count - 1; i >= 0; i--)
						{
							if (oSelected.Contains(oMouseOverTargets[i]))
							{
								oMouseOverTargets.RemoveAt(i);
							}
						}
					}

					oMouseOverTargets.AddRange(oSelected);
				}
			}
		}

		// From here oMouseOverTargets holds the complete desired selection, so everything is
		// deselected and each entry is selected again.
		DeselectAll();

		foreach (var ent in oMouseOverTargets)
		{
			if (ent != null && ent.UIComponent != null)
			{
				ent.UIComponent.Select();
				oSelected.Add(ent);
			}
		}

		ClearConstructionMarkerIfNoVillagerIsSelected();

		// Filtering can leave nothing to select, and that case is treated like clicking empty
		// ground.
		if (oMouseOverTargets.Count == 0)
		{
			DeselectAll();
			SelectionInfoUI.ShouldRefreshSelection = true;
			ActionButtonPanelUI.ShouldRefreshSelection = true;
			oMouseOverTargets.Clear();
			PlaceRallyPointForBuilding();
			return;
		}

		// Reached only when at least one entity ended up selected.
		EndGameStatsManager.AddAction();

		//all selected entities are of the same type, we don't need to sort
		bool bAllSameType = true;
		// Compares the first entity's unit and building types with the rest of oSelected. Example:
		// three identical units skip sorting, rally-point placement and the second
		// construction-marker check.
		UnitEntityType lastType = oMouseOverTargets[0].UnitEntityType;
		BuildingEntityType lastBuildingType = oMouseOverTargets[0].BuildingEntityType;
		for (int i = 1; i < oSelected.Count; i++)
		{
			if (oSelected[i].UnitEntityType != lastType ||
				oSelected[i].BuildingEntityType != lastBuildingType)
			{
				bAllSameType = false;
				break;
			}
		}

		if (bAllSameType)
		{
			if (playSound)
			{
				PlaySoundOnSelection();
			}

			SelectionInfoUI.ShouldRefreshSelection = true;
			ActionButtonPanelUI.ShouldRefreshSelection = true;
			oMouseOverTargets.Clear();
			return;
		}

		// Sort our selected entity list by selection priority.
		oMouseOverTargets.Clear();

		// A mixed selection is ordered by UIComponent.priority, highest first, so the
		// highest-priority entity becomes oSelected[0], whose faction is later used for order
		// sounds.
		oSelected = oSelected.OrderByDescending(e => e.UIComponent.priority).ToList();

		SelectionInfoUI.ShouldRefreshSelection = true;
		ActionButtonPanelUI.ShouldRefreshSelection = true;
		PlaceRallyPointForBuilding();
		if (playSound)
		{
			PlaySoundOnSelection();
		}
		ClearConstructionMarkerIfNoVillagerIsSelected();
	}

	/// <summary>
	/// Returns the selectable entity whose center is closest to the cursor on screen, preferring
	/// enemies. Once an enemy is seen, allies are ignored, and the first enemy always replaces any
	/// earlier ally because the enemy distance starts at float.MaxValue. Example: an ally at
	/// squared distance 10 followed by an enemy at 50 returns the enemy. Returns null for an empty
	/// list or when nothing is selectable.
	/// </summary>
	public BaseEntity GetClosestMouseOverTargetToSelect(ref List<BaseEntity> entitiesToCheck)
	{
		if (entitiesToCheck.Count <= 0)
		{
			return null;
		}

		float distance = float.MaxValue;

		float distanceAlly = float.MaxValue;

		BaseEntity ent = null;

		bool enemyified = false;
		for (int i = 0; i < entitiesToCheck.Count; ++i)
		{
			BaseEntity currEnt = entitiesToCheck[i];

			if (currEnt.UIComponent == null || !currEnt.UIComponent.bSelectable)
			{
				continue;
			}

			// Squared screen distance is enough here because only the ordering of distances
			// matters.
			float dist = (GameCamera.MainCamera.WorldToScreenPoint(currEnt.GetCenterPosition()) -
						  GetCursorPos()).sqrMagnitude;

			if (!currEnt.IsAllied(this))
			{
				enemyified = true;
				if (dist < distance)
				{
					distance = dist;
					ent = currEnt;
				}
			}
			else
			{
				if (!enemyified)
				{
					if (dist < distanceAlly)
					{
						distanceAlly = dist;
						ent = currEnt;
					}
				}
			}
		}

		return ent;
	}

	/// <summary>
	/// Removes one entity from both the selection and the hover list and tells its UI about the
	/// deselect or mouse exit. The construction-marker check runs even when entity is null.
	/// </summary>
	public void RemoveEntityFromSelectedAndMouseOver(BaseEntity entity)
	{
		if (entity != null)
		{
			if (oSelected.Contains(entity))
			{
				entity.UIComponent.DeSelect();
				oSelected.Remove(entity);
				SelectionInfoUI.ShouldRefreshSelection = true;
				ActionButtonPanelUI.ShouldRefreshSelection = true;
			}

			if (oMouseOverTargets.Contains(entity))
			{
				entity.UIComponent.HandleMouseExit();
				oMouseOverTargets.Remove(entity);
			}
		}

		ClearConstructionMarkerIfNoVillagerIsSelected();
	}

	/// <summary>
	/// Replaces the whole selection with the given entities. Each old entry is deselected before
	/// the new ones are added and selected.
	/// </summary>
	public void ChangeMouseoverSelection(BaseEntity[] entities)
	{
		for (int i = oSelected.Count - 1; i >= 0; i--)
		{
			oSelected[i].UIComponent.DeSelect();
			oSelected.RemoveAt(i);
		}

		oSelected.AddRange(entities);

		ClearConstructionMarkerIfNoVillagerIsSelected();
		foreach (var s in oSelected)
		{
			s.UIComponent.Select();
		}
		SelectionInfoUI.ShouldRefreshSelection = true;
		ActionButtonPanelUI.ShouldRefreshSelection = true;
	}

	/// <summary>
	/// Command dispatches by method name, so this string must match the PunRPC method below.
	/// </summary>
	public void CmdDeleteSelectedUnits(GameObject objectToRemove)
	{
		Command("PUNCmdDeleteSelectedUnits", objectToRemove);
	}

	[PunRPC]
	public void PUNCmdDeleteSelectedUnits(GameObject objectToRemove)
	{
		// The object can already be gone by the time the call arrives.
		if (objectToRemove == null)
		{
			return;
		}

		//Cancel all villagers queued in the house
		var constructionAbility =
			objectToRemove.GetComponent<EntityConstructionAbilityCollectionComponent>();

		// Queued production is cancelled before the entity itself is removed.
		if (constructionAbility != null && constructionAbility.aConstructionqueue.Count > 0)
		{
			constructionAbility.ClearConstructionQueue();
		}

		// Entities that have health are removed by setting their health to zero. Entities without
		// health are cleaned up directly through CleanupEntity.
		if (objectToRemove.GetComponent<EntityHealthComponent>() != null)
		{
			objectToRemove.GetComponent<EntityHealthComponent>().SetHealth(0);
		}
		else
		{
			objectToRemove.GetComponent<BaseEntity>().CleanupEntity(null, true);
		}
	}

	public void CmdSendMouseInputToSelected(Vector3 worldspaceMousePosition,
		bool sequenceCommand,
		bool attackMove, bool patrolMove, bool repairMove, GameObject[] selectedEntities, GameObject priorityEntity)
	{
		Command("PUNCmdSendMouseInputToSelected", worldspaceMousePosition,
			sequenceCommand, attackMove, patrolMove, repairMove, selectedEntities, priorityEntity);
	}

	[PunRPC]
	public void PUNCmdSendMouseInputToSelected(Vector3 worldspaceMousePosition, bool sequenceCommand,
		bool attackMove, bool patrolMove, bool repairMove, GameObject[] selectedEntities, GameObject priorityEntity)
	{
		if (verboseLogging)
		{
			Debug.Log("Receiving mouse input on the server");
		}

		BaseEntity priorityBaseEntity = null;

		//double check because you can't just send a null gameobject if you're not on the server
		if (priorityEntity)
		{
			priorityBaseEntity = priorityEntity.GetComponent<BaseEntity>();
		}

		// Repair orders, orders aimed at a target entity and single-unit orders send every unit to
		// the exact click point. Only untargeted orders with two or more units use group spacing.
		if (repairMove || priorityBaseEntity != null || selectedEntities.Length < 2)
		{
			foreach (var ent in selectedEntities)
			{
				if (ent == null)
				{
					continue;
				}

				EntityAiBehaviour aibehaviour = ent.GetComponent<EntityAiBehaviour>();
				if (aibehaviour == null)
				{
					continue;
				}

				if (sequenceCommand)
				{
					aibehaviour.HandleWayPointClickCommand(worldspaceMousePosition, priorityBaseEntity, attackMove,
						patrolMove, repairMove);
				}
				else
				{
					aibehaviour.HandleClickCommand(worldspaceMousePosition, priorityBaseEntity, attackMove,
						patrolMove, repairMove);
				}
			}
		}
		else
		{
			// Units within 5 world units of a group's running center share a group, and squareSize
			// holds 5 squared, which is 25.
			float groupDistance = 5;
			var groups = SplitInGroups(selectedEntities, groupDistance);
			float offsetbackward = 0;
			float offsetforward = 0;
			Vector3 newFocusPos = worldspaceMousePosition;
			float squareSize = groupDistance * groupDistance;
			foreach (var group in groups)
			{
				Vector3 centerOfTheGroup = Vector3.zero;
				foreach (var unit in group)
				{
					centerOfTheGroup += unit.transform.position;
				}

				centerOfTheGroup /= group.Count;
				// With several groups, each group's focus point is shifted along world Z so the
				// groups do not stack. Groups whose center lies at lower z than the click step
				// back by 1, 2 and so on, and the others step forward by 1, 2 and so on. Example:
				// three groups below, above and below the click get offsets -1, +1 and -2.
				if (groups.Count > 1)
				{
					if (centerOfTheGroup.z < worldspaceMousePosition.z)
					{
						offsetbackward -= 1;
						newFocusPos = worldspaceMousePosition + Vector3.forward * offsetbackward;
					}
					else
					{
						offsetforward += 1;
						newFocusPos = worldspaceMousePosition + Vector3.forward * offsetforward;
					}
				}

				foreach (var ent in group)
				{
					Vector3 dif = ent.transform.position - centerOfTheGroup;
					// targetSquareSize is squareSize squared (25 * 25 = 625), so a unit keeps its
					// offset from the group center while that offset is shorter than 25 units;
					// otherwise it goes straight to the focus point. Example: a unit 3 units east
					// of its center is sent to focus + (3, 0, 0).
					float targetSquareSize = squareSize * squareSize;
					Vector3 target = dif.sqrMagnitude < targetSquareSize ? newFocusPos + dif : newFocusPos;
					EntityAiBehaviour aibehaviour = ent.GetComponent<EntityAiBehaviour>();
					if (aibehaviour != null)
					{
						if (sequenceCommand)
						{
							// The original click point is passed along with the per-unit target.
							aibehaviour.HandleWayPointClickCommand(target, priorityBaseEntity, attackMove,
								patrolMove, repairMove, worldspaceMousePosition);
						}
						else
						{
							aibehaviour.HandleClickCommand(target, priorityBaseEntity, attackMove, patrolMove,
								repairMove, worldspaceMousePosition);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Clusters entities in array order. Each group grows while the next entity lies within
	/// groupRange of the group's running centroid, and the first entity out of range starts a new
	/// group. A second pass merges any two groups that have a pair of members within range. Example
	/// with range 5 and x positions 0, 3, 20, 2: the first pass gives {0,3}, {20} and {2}, and the
	/// merge folds {0,3} into {2}.
	/// </summary>
	List<List<GameObject>> SplitInGroups(GameObject[] selectedEntities, float groupRange)
	{
		List<List<GameObject>> result = new List<List<GameObject>>();
		if (selectedEntities == null || selectedEntities.Length == 0)
		{
			return result;
		}

		float squareSize = groupRange * groupRange;

		int i = 0;
		while (i < selectedEntities.Length)
		{
			if (selectedEntities[i] == null)
			{
				i++;
				continue;
			}

			List<GameObject> entGroup = new List<GameObject>();
			Vector3 centerPos = selectedEntities[i].transform.position;
			Vector3 sumPosition = Vector3.zero;
			bool abortAndTryNewGroup = false;
			// i is shared with the outer loop. On break it still points at the out-of-range
			// entity, which seeds the next group, so the outer continue must not advance it.
			for (; i < selectedEntities.Length; i++)
			{
				if (!selectedEntities[i])
				{
					continue;
				}

				Vector3 dif = centerPos - selectedEntities[i].transform.position;
				if (dif.sqrMagnitude <= squareSize)
				{
					entGroup.Add(selectedEntities[i]);
					sumPosition += selectedEntities[i].transform.position;
					centerPos = sumPosition / entGroup.Count;
				}
				else
				{
					result.Add(entGroup);
					abortAndTryNewGroup = true;
					break;
				}
			}

			if (abortAndTryNewGroup)
			{
				continue;
			}

			// Reached only when the inner loop ran to the end of the array, so this increment just
			// ends the outer loop.
			i++;
			if (entGroup.Count > 0)
			{
				result.Add(entGroup);
			}
		}

		//after we split in group we loop to check if any groups are really close to each other, to unite them
		for (int j = 0; j < result.Count; j++)
		{
			bool joined = false;
			for (int k = j + 1; k < result.Count; k++)
			{
				var groupA = result[j];
				var groupB = result[k];
				if (groupA == null || groupB == null)
				{
					continue;
				}

				// Destroyed entries found during comparison are removed in place, and the index
				// steps back so no entry is skipped.
				for (int iA = 0; iA < groupA.Count; iA++)
				{
					var entA = groupA[iA];
					if (entA == null)
					{
						groupA.RemoveAt(iA);
						iA--;
						continue;
					}

					for (int iB = 0; iB < groupB.Count; iB++)
					{
						var entB = groupB[iB];

						if (entB == null)
						{
							groupB.RemoveAt(iB);
							iB--;
							continue;
						}


						var dif = entA.transform.position - entB.transform.position;
						if (dif.sqrMagnitude <= squareSize)
						{
							// Group A is appended into the later group B and then removed at j.
							// Decrementing j makes the group that slides into slot j get checked.
							groupB.AddRange(groupA);
							joined = true;
							break;
						}
					}

					if (joined)
					{
						break;
					}
				}

				if (joined)
				{
					break;
				}
			}

			if (joined && result.Count > j)
			{
				result.RemoveAt(j);
				j--;
			}
		}

		return result;
	}

	/// <summary>
	/// Runs a right-click order end to end: a local preview, a click marker and a network command
	/// for the owned selected units. A click on a building location marker short-circuits this into
	/// a finish-building command.
	/// </summary>
	void PrepareAndSendRightClickToServer(Ray clickRay)
	{
		if (!WarpartyNetworkBehaviour.s_levelHasLoaded)
		{
			return;
		}

		var sequenceHeld = InputController.Instance.GetButton("SequenceCommand");

		// Without the sequence key, clients clear each selected unit's waypoint sequence so the
		// new order replaces it. The server skips all local previews.
		if (!sequenceHeld && !WarpartyNetworkBehaviour.isServer)
		{
			foreach (var ent in oSelected)
			{
				if (ent.HasWarpartyBehaviour)
				{
					ent.WarpartyBehaviour.ClearSequence();
				}
			}
		}

		RaycastHit[] raycastHit = Physics.RaycastAll(clickRay, WarpartySettings.fRayCastDistance);
		if (raycastHit.Length > 0)
		{
			//Check to see if one of our selected units is an obj that has an ai behaviour that can handle the click
			bool selectedEntitiesHaveAiBehaviour = false;

			// _unitGameObjects is reused between clicks and holds only the selected entities owned
			// by this player that have an AI behaviour. Those are the units the order is sent for.
			_unitGameObjects.Clear();
			for (int i = 0; i < oSelected.Count; i++)
			{
				if (oSelected[i] != null && oSelected[i].GetOwner() == this && oSelected[i].AIBehaviour != null)
				{
					selectedEntitiesHaveAiBehaviour = true;
					_unitGameObjects.Add(oSelected[i].gameObject);
				}
			}

			if (!selectedEntitiesHaveAiBehaviour)
			{
				return;
			}

			if (_unitGameObjects.Count < 1)
			{
				return;
			}

			// The ground point comes from layer 26 hits, snapped to the navmesh. Outside
			// multi-terrain campaign missions, the first such hit in the array is used. In
			// multi-terrain missions, later hits keep overwriting the point until a collider named
			// Ziggurat is reached.
			Vector3 placementVector = Vector3.zero;

			for (int i = 0; i < raycastHit.Length; i++)
			{
				if (raycastHit[i].collider.gameObject.layer != 26)
					continue;

				Utility.IsPointOnNavmesh(raycastHit[i].point, 0.0f, out placementVector);

				//in campaign, we need to make sure the best ray hit was hit on first terrain
				//(because the second terrain overlaps and the ray could have hit something below)
				if (!GameState.campaignMode || LevelGameState.Instance.levelType.CampaignMissionTerrain !=
					LevelType.CampaignMissionTerrainState.CMTS_MultipleTerrains ||
					raycastHit[i].collider.name == "Ziggurat")
					break;
			}

			// Vector3.zero doubles as "not found", so the first hit's point becomes the fallback.
			// A real placement at the origin would also take this path.
			if (placementVector == Vector3.zero)
			{
				Utility.IsPointOnNavmesh(raycastHit[0].point, 0.0f, out placementVector);
			}

			bool seenEnemy = false;
			bool entityClicked = false;

			var priorityListCandidates = new List<BaseEntity>();

			for (int i = 0; i < raycastHit.Length; i++)
			{
				GameObject myObj = raycastHit[i].collider.gameObject;

				if (myObj)
				{
					// For non-Sage factions, clicking a building location marker sends the
					// villagers to finish that building and ends the order before any marker,
					// priority or move handling.
					if (GetFactionType() != FactionType.FT_Sage &&
					    LevelGameState.Instance.IsBuildLocation(myObj))
					{
						var buildingLocationMarker = myObj.GetComponent<BuildingLocationMarker>();
						if (buildingLocationMarker)
						{
							if (!WarpartyNetworkBehaviour.isServer)
							{
								foreach (var ent in oSelected)
								{
									if (ent.HasWarpartyBehaviour)
									{
										ent.WarpartyBehaviour.AddToSequence(buildingLocationMarker.transform.position,
											_issuingAttackMoveCommand,
											_issuingPatrolMoveCommand, true, placementVector);
									}
								}
							}

							CmdSendVillagerToFinishBuilding(_unitGameObjects.ToArray(),
								buildingLocationMarker.RandomQueueItemId,
								buildingLocationMarker.LinkedVillager.gameObject,
								InputController.Instance.GetButton("SmartQueue"));
							return;
						}
					}

					//prioritize entities
					var parentEnt = myObj.GetComponent<BaseEntity>();

					// seenEnemy is set for any visible entity, allied or not, and here it only
					// suppresses the plain move marker. Only the first clicked entity flashes.
					if (parentEnt && parentEnt.bIsVisible)
					{
						seenEnemy = true;
						if (!entityClicked)
						{
							StartCoroutine(parentEnt.HighlightFlash());
							entityClicked = true;
						}

						priorityListCandidates.Add(parentEnt);
					}
					else
					{
						// An entity that is not currently visible can still be targeted through
						// its dummy, but only if the local player has seen that dummy before.
						var dummyUIComponent = parentEnt && parentEnt.DummyComp ? parentEnt.DummyComp :
							myObj.GetComponent<DummyUIComponent>();

						if (dummyUIComponent) //dummy will have been visible already.
						{
							if (dummyUIComponent.HasBeenVisibleForLocalPlayer)
							{
								seenEnemy = true;
								entityClicked = true;
								if (dummyUIComponent.LinkedEntity)
								{
									priorityListCandidates.Add(dummyUIComponent.LinkedEntity);
								}
							}
						}
					}
				}
			}

			//Place Markers after the main loop to prevent nested instantiate bug.
			if (_issuingAttackMoveCommand)
			{
				// Each marker is created once and then moved with Reset on later clicks.
				if (!_attackMoveSpawnMarker)
				{
					_attackMoveSpawnMarker = Instantiate(WarpartySettings.AttackMoveClickIndicator,
						placementVector,
						WarpartySettings.AttackMoveClickIndicator
							.transform.rotation).GetComponent<MoveSpawnMarker>();
				}
				else
				{
					_attackMoveSpawnMarker.Reset(placementVector);
				}
			}
			else if (_issuingPatrolMoveCommand)
			{
				if (!_patrolMoveSpawnMarker)
				{
					_patrolMoveSpawnMarker = Instantiate(WarpartySettings.PatrolMoveClickIndicator,
						placementVector, WarpartySettings.PatrolMoveClickIndicator.transform.rotation)
						.GetComponent<MoveSpawnMarker>();
				}
				else
				{
					_patrolMoveSpawnMarker.Reset(placementVector);
				}
			}
			else if (!seenEnemy)
			{
				if (!_spawnMarker)
				{
					_spawnMarker = Instantiate(WarpartySettings.oMoveClickIndicator, placementVector,
						WarpartySettings.oMoveClickIndicator.transform.rotation).GetComponent<MoveSpawnMarker>();
				}
				else
				{
					_spawnMarker.Reset(placementVector);
				}
			}

			var priorityEntity = FindPriorityEntity(priorityListCandidates);
			var hasPriorityEntity = priorityEntity != null;

			// Clients add the order to each unit's local sequence, either as a target entity or as
			// the ground point.
			if (!WarpartyNetworkBehaviour.isServer)
			{
				foreach (var ent in oSelected)
				{
					if (!ent.HasWarpartyBehaviour){continue;}
					if (hasPriorityEntity)
					{
						ent.WarpartyBehaviour.AddToSequence(priorityEntity.GetComponent<BaseEntity>(),
							_issuingAttackMoveCommand, _issuingPatrolMoveCommand, _issuingRepairMoveCommand, placementVector);
					}
					else
					{
						ent.WarpartyBehaviour.AddToSequence(placementVector, _issuingAttackMoveCommand,
							_issuingPatrolMoveCommand, _issuingRepairMoveCommand, placementVector);
					}
				}
			}

			// The sequence flag tells the receiver to queue the order as a waypoint instead of
			// replacing the current one.
			CmdSendMouseInputToSelected(placementVector, sequenceHeld, _issuingAttackMoveCommand,
				_issuingPatrolMoveCommand, _issuingRepairMoveCommand, _unitGameObjects.ToArray(), priorityEntity);
		}
	}

	/// <summary>
	/// Chooses the order's target from the clicked candidates according to what is selected. The
	/// first candidate is the default and is never tested against the rules below. With a villager
	/// selected, the first later resource, farm, settlement or allied building wins. With a
	/// caravan, the first later settlement wins. Otherwise the enemy with the highest
	/// AttackPriorityValue wins. Example: enemies with values 2 then 5 give the second.
	/// </summary>
	private GameObject FindPriorityEntity(List<BaseEntity> entitylist)
	{
		BaseEntity candidate = null;

		bool hasVillager = false;
		bool hasTrader = false;
		// Stops at the first villager or caravan among the non-building selected entities, so at
		// most one of the two flags is set.
		foreach (var entity in oSelected)
		{
			if (entity.HasBuildingComponent)
			{
				continue;
			}

			if (entity.UnitEntityType == UnitEntityType.ET_Villager)
			{
				hasVillager = true;
				break;
			}

			if (entity.UnitEntityType == UnitEntityType.ET_Caravan)
			{
				hasTrader = true;
				break;
			}
		}

		foreach (var entity in entitylist)
		{
			if (candidate == null)
			{
				candidate = entity;
				continue;
			}

			if (hasVillager)
			{
				if (entity.BuildingEntityType == BuildingEntityType.ET_BerryBush ||
				    entity.BuildingEntityType == BuildingEntityType.ET_Crystal ||
				    entity.BuildingEntityType == BuildingEntityType.ET_Farm)
				{
					candidate = entity;
					break;
				}

				if (entity.BuildingEntityType == BuildingEntityType.ET_Settlement)
				{
					candidate = entity;
					break;
				}

				if (entity.HasBuildingComponent && entity.IsAllied(this))
				{
					candidate = entity;
					break;
				}
			}
			else if (hasTrader)
			{
				if (entity.BuildingEntityType == BuildingEntityType.ET_Settlement)
				{
					candidate = entity;
					break;
				}
			}
			else if (!entity.IsAllied(this))
			{
				if (candidate.AttackPriorityValue < entity.AttackPriorityValue)
				{
					candidate = entity;
				}
			}
		}

		// A sound plays even when no candidate was found.
		PlayInteractionSound(candidate, hasVillager, hasTrader);

		if (candidate != null)
		{
			StartCoroutine(candidate.HighlightFlash());
			return candidate.gameObject;
		}

		return null;
	}

	/// <summary>
	/// Picks the voice line from the target and the active command mode, using the current UI
	/// entity type and the faction of oSelected[0]. Villager checks run in order: food, crystal,
	/// build or repair, enemy. A farm with a rebuildable component counts as build or repair.
	/// Caravans always get the move line.
	/// </summary>
	private void PlayInteractionSound(BaseEntity priorityEntity, bool isVillager,
		bool isTrader)
	{
		if (oSelected.Count == 0)
			return;

		if (isVillager)
		{
			if (priorityEntity)
			{
				if ((priorityEntity.BuildingEntityType == BuildingEntityType.ET_Farm &&
				     !priorityEntity.HasRebuildableComponent) ||
				    priorityEntity.BuildingEntityType == BuildingEntityType.ET_BerryBush)
				{
					PlaySound(SoundDataCollection.SoundType.ST_GatherFoodCommand,
						playerUI.GetCurrentlySelectedEntityType(), oSelected[0].FactionType);
					return;
				}

				if (priorityEntity.BuildingEntityType == BuildingEntityType.ET_Crystal)
				{
					PlaySound(SoundDataCollection.SoundType.ST_GatherCrystalCommand,
						playerUI.GetCurrentlySelectedEntityType(), oSelected[0].FactionType);
					return;
				}

				if (priorityEntity.HasBuildingComponent || priorityEntity.HasRebuildableComponent ||
				    _issuingRepairMoveCommand)
				{
					PlaySound(SoundDataCollection.SoundType.ST_BuildRepairCommand,
						playerUI.GetCurrentlySelectedEntityType(), oSelected[0].FactionType);
					return;
				}

				if (!priorityEntity.IsAllied(this))
				{
					PlaySound(SoundDataCollection.SoundType.ST_AttackCommand,
						playerUI.GetCurrentlySelectedEntityType(), oSelected[0].FactionType);
					return;
				}
			}
			else if (_issuingAttackMoveCommand)
			{
				PlaySound(SoundDataCollection.SoundType.ST_AttackCommand,
					playerUI.GetCurrentlySelectedEntityType(), oSelected[0].FactionType);
				return;
			}
			else if (_patrolMoveSpawnMarker)
			{
				PlaySound(SoundDataCollection.SoundType.ST_AttackCommand,
					playerUI.GetCurrentlySelectedEntityType(), oSelected[0].FactionType);
				return;
			}

			PlaySound(SoundDataCollection.SoundType.ST_MoveCommand,
				playerUI.GetCurrentlySelectedEntityType(), oSelected[0].FactionType);
			return;
		}

		if (isTrader)
		{
			PlaySound(SoundDataCollection.SoundType.ST_MoveCommand,
				playerUI.GetCurrentlySelectedEntityType(), oSelected[0].FactionType);
			return;
		}

		if (priorityEntity && !priorityEntity.IsAllied(this))
		{
			PlaySound(SoundDataCollection.SoundType.ST_AttackCommand,
				playerUI.GetCurrentlySelectedEntityType(), oSelected[0].FactionType);
			return;
		}

		if (_issuingAttackMoveCommand)
		{
			PlaySound(SoundDataCollection.SoundType.ST_AttackCommand,
				playerUI.GetCurrentlySelectedEntityType(), oSelected[0].FactionType);
			return;
		}

		if (_patrolMoveSpawnMarker)
		{
			PlaySound(SoundDataCollection.SoundType.ST_AttackCommand,
				playerUI.GetCurrentlySelectedEntityType(), oSelected[0].FactionType);
			return;
		}

		PlaySound(SoundDataCollection.SoundType.ST_MoveCommand,
			playerUI.GetCurrentlySelectedEntityType(), oSelected[0].FactionType);
	}

	private void PlaySound(SoundDataCollection.SoundType soundType, FactionType
		factionType)
	{
		EffectSoundManager.PlaySound(
			UnitEntityType.ET_None,
			BuildingEntityType.ET_None,
			soundType,
			DinoType.DT_None,
			PowerType.PT_None,
			factionType,
			false,
			new Vector3(-1000, -1000, -1000),
			false,
			false,
			1f,
			1f,
			false);
	}

	/// <summary>
	/// Forwards to EffectSoundManager, varying only the unit type, sound type and faction; every
	/// other argument is fixed.
	/// </summary>
	private void PlaySound(SoundDataCollection.SoundType soundType, UnitEntityType unitType, FactionType
		factionType)
	{
		EffectSoundManager.PlaySound(
			unitType,
			BuildingEntityType.ET_None,
			soundType,
			DinoType.DT_None,
			PowerType.PT_None,
			factionType,
			false,
			new Vector3(-1000, -1000, -1000),
			false,
			false,
			1f,
			1f,
			false);
	}

	/// <summary>
	/// The smart-queue button state travels to the receiver as shiftActive.
	/// </summary>
	private void CmdSendVillagerToFinishBuilding(GameObject[] villagers, int RandomQueueId, GameObject villager,
		bool shiftActive)
	{
		Command("PUNCmdSendVillagerToFinishBuilding", villagers, RandomQueueId, villager, shiftActive);
	}

	#endregion
}
