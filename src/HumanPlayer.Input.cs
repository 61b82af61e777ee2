/*
 * Turns the local human player's mouse and hotkey input into selection changes, cursor states,
 * rally orders and network commands, and also handles debug cheat keys. HandleInput is the
 * per-frame entry point. Unless its select-all-of-type shortcut returns early, it computes the
 * cursor state with GetCorrectCursor before CollectMouseOverTargets refreshes the hover list, so
 * the cursor reflects the previous collection's targets. The methods share oSelected (the current
 * selection), oMouseOverTargets (zero or one hovered entity after collection),
 * DummyUIMouseoverTarget, eCurrentInputState and the _issuing*MoveCommand mode flags. Right-click
 * cancels those modes before any order is sent. Server-side effects go through Cmd* wrappers such
 * as CmdDmgTarget, whose PunRPC receiver is PUNCmdDmgTarget.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Networking;

public partial class HumanPlayer : WarpartyPlayer
{
    /// <summary>
    /// Selects the next building in the list. If already a building is selected, it will select the next and deselect the current.
    /// </summary>
    /// <param name="entityType">The building type to cycle through.</param>
    /// <returns>False if the entity type is none, otherwise true.</returns>
    public bool SelectNextBuildingOfType(BuildingEntityType entityType)
    {
        bool wasBuilding = false;

        // The selection is copied before DeselectAll empties oSelected. It is reversed, so in the
        // loop below the earliest-selected matching building is processed last, and its successor
        // is the index that survives.
        List<BaseEntity> selectedListCopy = new List<BaseEntity>(oSelected);
        selectedListCopy.Reverse();

        if (oSelected.Count >= 0)
        {
            wasBuilding = true;
        }

        // Both the hover list and the selection are cleared before the type check. A call with
        // ET_None therefore still deselects everything before returning false.
        oMouseOverTargets.Clear();
        // DeselectAll returns early while a rally point is being set, in which case the old
        // selection stays in place alongside the newly selected building.
        DeselectAll();

        if (entityType == BuildingEntityType.ET_None)
        {
            return false;
        }

        // Candidates are this player's entities of the requested building type that are selectable
        // and not dead. An entity with no health component counts as alive. The order returned by
        // GetPlayerEntities defines the cycle order.
        BaseEntity[] buildings = LevelCollectionManager.Instance.GetPlayerEntities(this).Where(e =>
        {
            if (e == null || e.UIComponent == null || !e.UIComponent.bSelectable || e.BuildingEntityType != entityType)
                return false;

            if (e.HealthComponent != null && e.HealthComponent.GetHealth() <= 0)
                return false;

            return true;
        }).ToArray();

        if (buildings.Length != 0)
        {

            if (wasBuilding)
            {
                for (int i = 0; i < selectedListCopy.Count; i++)
                {
                    if (selectedListCopy[i] != null && selectedListCopy[i].BuildingEntityType == entityType)
                    {
                        // IndexOf yields -1 for an entity not in the candidate array, so the next
                        // target becomes 0. For example, with three buildings and index 2
                        // selected, nextTarget is 3, which wraps to 0 below.
                        int nextTarget = System.Array.IndexOf(buildings, selectedListCopy[i]) + 1;

                        if (buildings.Length <= nextTarget)
                        {
                            nextTarget = 0;
                        }

                        // Make sure we don't have the same building selected!
                        if (!selectedListCopy.Contains(buildings[nextTarget]))
                        {
                            _currentIndexInBuilding = nextTarget;
                        }

                    }
                }
            }

            // The stored index can outlive the candidate list, for instance after buildings are
            // destroyed. With a stored index of 4 and three buildings, the index resets to 0.
            if (buildings.Length <= _currentIndexInBuilding)
            {
                _currentIndexInBuilding = 0;
            }

            // Selection goes through the hover list, so the chosen building is placed there as the
            // single target before SelectAllMouseOverTargets runs.
            oMouseOverTargets.Clear();
            oMouseOverTargets.Add(buildings[_currentIndexInBuilding]);
            SelectAllMouseOverTargets(false, false);

            if (SettingsSave.Instance.SelectHotkeysSnapCamera)
                GameCamera.Instance.InstantFocusOnTargetLocation(buildings[_currentIndexInBuilding].GetCenterPosition(), true, false, false);

            // The index advances after use, so repeated presses with no matching building selected
            // walk through the list. Overflow is caught by the bounds check on the next call.
            _currentIndexInBuilding++;
            // Selecting a building cancels any pending patrol, attack-move or repair mode, so the
            // cursor falls back to its normal states.
            _issuingPatrolMoveCommand = false;
            _issuingAttackMoveCommand = false;
            _issuingRepairMoveCommand = false;

            ClearConstructionMarkerIfNoVillagerIsSelected();
        }

        // True is returned even when the player owns no building of that type. Only ET_None yields
        // false.
        return true;
    }

    public void DeselectAll()
    {
        // dont delselect if we're selecting a rally point
        if (ActionButtonPanelUI.SettingRallyPoint)
        {
            return;
        }

        // The loop runs backwards so RemoveAt on destroyed or UI-less entries does not shift
        // unvisited items into already-checked slots.
        for (int i = oSelected.Count - 1; i >= 0; i--)
        {
            if (oSelected[i] == null || oSelected[i].UIComponent == null)
            {
                oSelected.RemoveAt(i);
                continue;
            }
            oSelected[i].UIComponent.DeSelect();
        }

        // Clear runs after every remaining entity has had DeSelect called on its UI component, so
        // no entity keeps its selected visuals.
        oSelected.Clear();
        // These flags make the selection info and action button panels rebuild for the now empty
        // selection.
        SelectionInfoUI.ShouldRefreshSelection = true;
        ActionButtonPanelUI.ShouldRefreshSelection = true;
        ClearConstructionMarkerIfNoVillagerIsSelected();
    }

    bool CanAttack()
    {
        // True as soon as any selected entity has a unit type other than ET_None or ET_Caravan. An
        // empty selection gives false.
        foreach (BaseEntity entity in oSelected)
        {
            if (entity.UnitEntityType != UnitEntityType.ET_None && entity.UnitEntityType != UnitEntityType.ET_Caravan)
            {
                return true;
            }
        }

        return false;
    }

    void GetCorrectCursor()
    {
        // The checks run in priority order: power, ability, construction, ownership of the
        // selection, attack-move, rebuild location, repair, patrol, dummy hover, real hover, and
        // finally none. The first match wins.
        if (IsUsingPower)
        {
            if (!ShouldShowCursor)
            {
                eCurrentInputState = EInputState.inputState_NotValidSkill;
                return;
            }
            eCurrentInputState = EInputState.inputState_Skill;
            return;
        }

        if (IsUsingAbility)
        {
            if (!ShouldShowCursor)
            {
                eCurrentInputState = EInputState.inputState_NotValidSkill;
                return;
            }

            if (IsUsingFriendlyAbility)
            {
                eCurrentInputState = EInputState.inputState_ActiveAbilityFriendly;
            }
            else
            {
                eCurrentInputState = EInputState.inputState_ActiveAbilityEnemy;
            }

            return;
        }


        bool CanAttackThings = CanAttack();

        // During construction the method returns without writing eCurrentInputState, so whatever
        // state the construction code set is kept.
        if (IsConstructing)
        {
            return;
        }

        // Only the first selected entity is checked. If its owner is on this player's team, the
        // selection counts as controllable. Empty selections, observers and enemy selections get
        // no command cursor.
        bool IsACharacterAndNotAnObserver = oSelected.Count > 0 && oSelected[0].GetOwner() && oSelected[0].GetOwner().iTeamID == iTeamID;


        if (!IsACharacterAndNotAnObserver)
        {
            eCurrentInputState = EInputState.inputState_None;
            return;
        }

        if (CanAttackThings && _issuingAttackMoveCommand)
        {
            eCurrentInputState = EInputState.inputState_AttackMove;
            return;
        }

        Ray ray = GameCamera.MainCamera.ScreenPointToRay(GetCursorPos());
        // RaycastAll with no layer mask means a build location anywhere along the ray shows the
        // rebuild cursor ahead of the repair and patrol modes.
        RaycastHit[] hits = Physics.RaycastAll(ray, WarpartySettings.fRayCastDistance);

        foreach (RaycastHit hit in hits)
        {
            if (hit.collider.gameObject && LevelGameState.Instance.IsBuildLocation(hit.collider.gameObject))
            {
                eCurrentInputState = EInputState.inputState_Rebuild;
                return;
            }
        }

        if (_issuingRepairMoveCommand)
        {
            eCurrentInputState = EInputState.inputState_Repair;
            return;
        }

        if (_issuingPatrolMoveCommand)
        {
            eCurrentInputState = EInputState.inputState_PatrolMove;
            return;
        }

        // Dummy targets are handled before real hover targets.
        if (DummyUIMouseoverTarget != null)
        {
            // For an ownerless dummy, the gather cursor appears only if a villager is selected.
            // Otherwise the method returns with eCurrentInputState left as it was.
            if (DummyUIMouseoverTarget.Owner == null)
            {
                if (DummyUIMouseoverTarget.HasGatherComponent)
                {
                    foreach (BaseEntity entity in oSelected)
                    {
                        if (entity.UnitEntityType == UnitEntityType.ET_Villager)
                        {
                            eCurrentInputState = EInputState.inputState_Gather;
                            break;
                        }
                    }
                }

                return;
            }


            // Here the dummy owner is compared against Local's team rather than iTeamID. An
            // enemy-owned dummy without attack-capable units falls through to the real hover
            // checks.
            if (DummyUIMouseoverTarget.Owner.iTeamID != Local.iTeamID)
            {
                if (CanAttackThings)
                {
                    eCurrentInputState = EInputState.inputState_Attack;
                    return;
                }
            }
        }


        // CollectMouseOverTargets narrows the list to at most one entity, so this branch covers
        // exactly one hovered entity.
        if (oMouseOverTargets.Count == 1)
        {
            BaseEntity mouseOver = oMouseOverTargets[0];
            if (!mouseOver)
            {
                eCurrentInputState = EInputState.inputState_None;

                return;
            }

            // True when at least one selected own-team villager has a villager AI.
            bool anyVillagerSelected = false;
            int buildingcounter = 0;
            bool hasResources = false;

            // Only non-null, owned, own-team selected entities are tallied. This records whether a
            // villager with villager AI is present, whether any such villager carries crystal or
            // food, and how many buildings are selected.
            foreach (BaseEntity selected in oSelected)
            {
                if (!selected)
                    continue;

                if (!selected.HasOwner)
                    continue;

                if (selected.GetOwner().iTeamID != iTeamID)
                    continue;

                if (selected.UnitEntityType == UnitEntityType.ET_Villager)
                {
                    EntityAIBehaviourVillager villagerAI = selected.GetComponent<EntityAIBehaviourVillager>();
                    if (villagerAI)
                    {
                        anyVillagerSelected = true;
                        if (villagerAI.oCrystalStorageComponent.GetCurrentResource() > 0 || villagerAI.oFoodStorageComponent.GetCurrentResource() > 0)
                        {
                            hasResources = true;
                        }
                    }
                }

                if (selected.HasBuildingComponent)
                {
                    buildingcounter++;
                }
            }

            // The building count is compared with the full selection count, including null or
            // foreign entries. Two own buildings out of two selected entities take this branch,
            // while two of three do not.
            if (buildingcounter == oSelected.Count)
            {
                // A selection made up of buildings only gets the owned-unit hover cursor on
                // own-team entities with AI behaviour and nothing else, since buildings cannot
                // gather, repair or attack here.
                if (mouseOver && mouseOver.HasAIBehaviour && mouseOver.GetOwner() && mouseOver.GetOwner().iTeamID == iTeamID)
                {
                    eCurrentInputState = EInputState.inputState_HoverOwnedUnit;
                }
                else
                {
                    eCurrentInputState = EInputState.inputState_None;

                }
                return;
            }

            // The IsACharacterAndNotAnObserver test always passes at this point, because a false
            // value already returned earlier.
            if (anyVillagerSelected && mouseOver.GetOwner() && mouseOver.GetOwner().iTeamID == iTeamID && IsACharacterAndNotAnObserver != false)
            {
                EntityHealthComponent healthComp = mouseOver.HealthComponent;

                // Can force 'repair' state for villagers; which will send villagers away if we use mouse right-click
                if (mouseOver.BuildingComponent && healthComp.GetHealth() < healthComp.GetMaxHealth() && !mouseOver.RebuildableComponent && _issuingRepairMoveCommand)
                {
                    eCurrentInputState = EInputState.inputState_Repair;
                    return;
                }
                if (mouseOver.RebuildableComponent)
                {
                    eCurrentInputState = EInputState.inputState_Rebuild;
                    return;
                }
                if (mouseOver.HasGatherComponent)
                {
                    eCurrentInputState = EInputState.inputState_Gather;
                    return;
                }
                // The drop-off cursor requires at least one selected villager carrying resources
                // and a hovered Settlement or GatherHut.
                if (hasResources)
                {
                    if (mouseOver.BuildingEntityType == BuildingEntityType.ET_Settlement || mouseOver.BuildingEntityType == BuildingEntityType.ET_GatherHut)
                    {
                        eCurrentInputState = EInputState.inputState_DropOffResources;
                        return;
                    }
                }
            }
            else
            {
                // An ownerless resource under a selection containing villagers gets the gather
                // cursor before the attack checks are considered.
                if (anyVillagerSelected && mouseOver.HasGatherComponent && !mouseOver.GetOwner())
                {
                    if (IsACharacterAndNotAnObserver)
                    {
                        eCurrentInputState = EInputState.inputState_Gather;
                        return;
                    }
                }

                if (CanAttackThings)
                {
                    // Attackable targets are ownerless entities that are not resources, or
                    // entities owned by another team.
                    if ((!mouseOver.HasOwner && !mouseOver.HasGatherComponent) || (mouseOver.GetOwner() && mouseOver.GetOwner().iTeamID != iTeamID))
                    {
                        if (oSelected.Count > 0)
                        {
                            if (IsACharacterAndNotAnObserver)
                            {
                                // Because && binds tighter than ||, the Sage faction is denied the
                                // attack cursor on ET_All_NpcEnemies targets. The exceptions are
                                // when the campaign manager exists with WildDinosAttackSage set,
                                // or when the game mode is King of the Hill.
                                if (GetFactionType() != FactionType.FT_Sage || mouseOver.UnitEntityType != UnitEntityType.ET_All_NpcEnemies || (CampaignObjectiveManager.Instance != null && CampaignObjectiveManager.Instance.WildDinosAttackSage || LobbySettingsHook.GameModeId == LobbySettingsHook.GameMode.GM_King_Of_The_Hill))
                                {
                                    eCurrentInputState = EInputState.inputState_Attack;
                                    return;
                                }
                            }
                        }
                    }
                }
            }

            // Own-team non-building entities that matched nothing above get the owned-unit hover
            // cursor. Own buildings fall through to none.
            if (mouseOver.GetOwner() && mouseOver.GetOwner().iTeamID == iTeamID && !mouseOver.HasBuildingComponent)
            {
                eCurrentInputState = EInputState.inputState_HoverOwnedUnit;
                return;
            }
        }

        eCurrentInputState = EInputState.inputState_None;
        return;
    }

    void HandleInput()
    {
        // Holding SelectAllOfType while pressing SelectBuildSkill over a target selects every
        // entity of that type and returns. This skips the cursor update and every other input
        // handler for the frame.
        if (InputController.Instance.GetButton("SelectAllOfType", false) && InputController.Instance.GetButtonDown("SelectBuildSkill", false) && oMouseOverTargets.Count > 0)
        {
            SetUsingPowerAbilityValues(false);
            SelectAllEntitiesOfType(oMouseOverTargets[0]);
            EndGameStatsManager.AddAction();
            return;
        }

        // The cursor state is computed before the hover list is refreshed, so it uses the targets
        // collected on the previous frame.
        GetCorrectCursor();
        CollectMouseOverTargets();

        HandleAllCameraActions();

        if (InputController.Instance.GetButtonDown("SelectChieftainMika", false) || InputController.Instance.GetButtonDown("SelectChieftainChar", false))
        {
            //Can cause issues if user relies on this information after clicking on this button.
            SetUsingPowerAbilityValues(false);

            // _lastTimeChieftainButtonPress holds a deadline, not a press time. With a window of
            // 0.5, a press at 10.0 stores 10.5, and a second press at 10.3 focuses the camera,
            // provided the chieftain is still selected.
            if (_lastTimeChieftainButtonPress > Time.time && oSelected.Contains(_chieftain))
            {
                // if within the time, focus camera
                GameCamera.Instance.InstantFocusOnTargetLocation(_chieftain.transform.position, false, false, false);
            }
            _lastTimeChieftainButtonPress = Time.time + _maxTimeBetweenPressedToFocus;
            DeselectAll();
            oMouseOverTargets.Clear();

            // The chieftain is cached after the first lookup. If several entities have the
            // chieftain type, the last one in the entity list is used.
            if (_chieftain == null)
            {
                List<BaseEntity> oPlayerEntities = LevelCollectionManager.Instance.GetPlayerEntities(this);
                foreach (BaseEntity entity in oPlayerEntities)
                {
                    if (entity.UnitEntityType == UnitEntityType.ET_Chieftain)
                    {
                        _chieftain = entity;
                    }
                }
            }

            if (_chieftain != null)
            {
                // The chieftain is selected directly and added to both lists, which is why the UI
                // refresh flags must be set here by hand.
                _chieftain.UIComponent.Select();
                oMouseOverTargets.Add(_chieftain);
                oSelected.Add(_chieftain);
                SelectionInfoUI.ShouldRefreshSelection = true;
                ActionButtonPanelUI.ShouldRefreshSelection = true;
            }

        }

        // only execute new actions if not currently performing others
        if (vDragSelectStartPoint == Vector3.zero && InputController.Instance.GetButtonDown("SelectBuildSkill", false))
        {
            // The rally flag is hidden before the click is processed. PlaceRallyPointForBuilding
            // runs afterwards for non-observers.
            if (IsObserver || oRallyPoint)
            {
                oRallyPoint.SetActive(false);
            }

            HandleLeftClick();
            if (!IsObserver)
            {
                PlaceRallyPointForBuilding();
            }
        }
        if (InputController.Instance.GetButtonDown("AttackMove", false))
        {
            // The state is set to attack-move right away, rather than waiting for the next
            // GetCorrectCursor, so the HandleLeftClick call below sees it on this same frame.
            SetAttackMove();

            eCurrentInputState = EInputState.inputState_AttackMove;
            HandleLeftClick();
        }
        else if (!IsUsingPowerOrAbility() && InputController.Instance.GetButton("SelectBuildSkill", false))
        {
            HandleLeftClickPressed();
        }
        else if (!IsUsingPowerOrAbility() && vDragSelectStartPoint == Vector3.zero && InputController.Instance.GetButtonUp("SelectBuildSkill", false))
        {
            HandleLeftClickUp();
        }

        if (vDragSelectStartPoint == Vector3.zero && !IsObserver && InputController.Instance.GetButtonUp("MoveInteractAttack", false))
        {
            // HandleRightClickUp has an empty body, so this branch only resets the power and
            // ability values when something is selected.
            if (oSelected.Count > 0)
            {
                SetUsingPowerAbilityValues(false);
                HandleRightClickUp();
            }
        }

        if (vDragSelectStartPoint == Vector3.zero && !IsObserver)
        {
            // Either the right button or the global rally key issues rally orders to every
            // selected producer building and villager in the same frame.
            if (InputController.Instance.GetButtonDown("SetRallyPointGlobal", false) || InputController.Instance.GetButtonDown("MoveInteractAttack", false))
            {
                if (oSelected.Count > 0)
                {
                    SetUsingPowerAbilityValues(false);
                    bool bLinkedTarget = false;
                    RaycastHit hit;
                    // The target point comes from one of three rays. Over the minimap, the ray
                    // goes straight down from the minimap world position onto terrain. Over a
                    // hover or dummy target, the ray ignores fog of war and the order counts as
                    // linked to that target. Otherwise the ray hits terrain only.
                    if (GameCamera.Instance.oMinimapHandler.bMouseIsOnMap)
                    {
                        Ray ray = new Ray(GameCamera.Instance.oMinimapHandler.GetWorldSpaceMinimapPosition(), Vector3.down);
                        Physics.Raycast(ray, out hit, WarpartySettings.fRayCastDistance, Utility.RayCastOnlyTerrain);
                    }
                    else if (oMouseOverTargets.Count > 0 || DummyUIMouseoverTarget != null)
                    {
                        bLinkedTarget = true;
                        Physics.Raycast(GameCamera.MainCamera.ScreenPointToRay(GetCursorPos()), out hit, WarpartySettings.fRayCastDistance, Utility.RayCastIgnoreFogOfWar);
                    }
                    else
                    {
                        Physics.Raycast(GameCamera.MainCamera.ScreenPointToRay(GetCursorPos()), out hit, WarpartySettings.fRayCastDistance, Utility.RayCastOnlyTerrain);
                    }

                    foreach (BaseEntity entity in oSelected)
                    {
                        // The loop stops entirely at the first entity not owned by the local
                        // player, so later entries get no rally order.
                        if (entity.GetOwner() != Local)
                        {
                            break;
                        }
                        bool isVillager = entity.UnitEntityType == UnitEntityType.ET_Villager;
                        // Only entities whose ability collection produces units, and villagers,
                        // are handled. Villagers never receive CmdSetRally calls here, only the
                        // command sounds below.
                        if ((entity.HasAbilityCollection && entity.AbilityCollection.bProducesUnits) || isVillager)
                        {
                            oRallyPoint.SetActive(true);
                            if (!bLinkedTarget && !isVillager)
                            {
                                Vector3 validPosition;
                                // The hit point is snapped onto the navmesh before it is sent. The
                                // boolean result is ignored and validPosition is used as is.
                                Utility.IsPointOnNavmesh(hit.point, 0, out validPosition);
                                CmdSetRallyPoint(entity.gameObject, false, validPosition, InputController.Instance.GetButton("SequenceCommand", false));

                                EffectSoundManager.PlaySound(UnitEntityType.ET_None, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_PlaceRallyFlag, DinoType.DT_None, PowerType.PT_None, this.GetFactionType(), false, new Vector3(-1000, -1000, -1000), false, false, 1, 1, false);
                            }
                            else
                            {
                                BuildingEntityType targetBuildingType = BuildingEntityType.ET_None;
                                if (DummyUIMouseoverTarget)
                                {
                                    if (!isVillager)
                                    {
                                        if (DummyUIMouseoverTarget.LinkedEntity)
                                        {
                                            // A turret gets the first chance to handle the click.
                                            // When HandleClickOnEnemy returns true, no rally
                                            // target is set for that entity.
                                            if (entity.turretComponent == null || !entity.turretComponent.HandleClickOnEnemy())
                                            {
                                                CmdSetRallyTarget(entity.gameObject,
                                                    false, DummyUIMouseoverTarget.LinkedEntity.gameObject, InputController.Instance.GetButton("SequenceCommand", false));
                                            }
                                        }
                                        else
                                        {
                                            Vector3 validPosition;
                                            Utility.IsPointOnNavmesh(hit.point, 0, out validPosition);
                                            CmdSetRallyPoint(entity.gameObject, false, validPosition, InputController.Instance.GetButton("SequenceCommand", false));

                                        }
                                    }
                                    // The dummy flashes and supplies the building type for the
                                    // sound, whether or not an order was sent.
                                    StartCoroutine(DummyUIMouseoverTarget.HighlightFlash());
                                    targetBuildingType = DummyUIMouseoverTarget.DummyBuildingEntityType;
                                }
                                else
                                {
                                    if (!isVillager)
                                    {
                                        if (entity.turretComponent == null || !entity.turretComponent.HandleClickOnEnemy())
                                        {
                                            // Here the dummy is null and bLinkedTarget is true,
                                            // which means oMouseOverTargets held at least one
                                            // entry when the ray was chosen.
                                            CmdSetRallyTarget(entity.gameObject,
                                                false, oMouseOverTargets[0].gameObject, InputController.Instance.GetButton("SequenceCommand", false));
                                            StartCoroutine(oMouseOverTargets[0].HighlightFlash());
                                        }
                                    }
                                    if (oMouseOverTargets.Count > 0)
                                    {
                                        targetBuildingType = oMouseOverTargets[0].BuildingEntityType;
                                    }
                                }

                                // The sound depends on the target's building type. Crystal plays
                                // the crystal gather line, farms and berry bushes play the food
                                // gather line, and anything else plays the rally flag sound, but
                                // only for non-villagers.
                                switch (targetBuildingType)
                                {
                                    case BuildingEntityType.ET_Crystal:
                                        EffectSoundManager.PlaySound(UnitEntityType.ET_Chieftain, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_GatherCrystalCommand, DinoType.DT_None, PowerType.PT_None, this.GetFactionType(), false, new Vector3(-1000, -1000, -1000), false, false, 1, 1, true);

                                        break;

                                    case BuildingEntityType.ET_Farm:
                                        EffectSoundManager.PlaySound(UnitEntityType.ET_Chieftain, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_GatherFoodCommand, DinoType.DT_None, PowerType.PT_None, this.GetFactionType(), false, new Vector3(-1000, -1000, -1000), false, false, 1, 1, true);

                                        break;
                                    case BuildingEntityType.ET_BerryBush:
                                        EffectSoundManager.PlaySound(UnitEntityType.ET_Chieftain, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_GatherFoodCommand, DinoType.DT_None, PowerType.PT_None, this.GetFactionType(), false, new Vector3(-1000, -1000, -1000), false, false, 1, 1, true);

                                        break;
                                    default:
                                        if (!isVillager)
                                        {
                                            EffectSoundManager.PlaySound(UnitEntityType.ET_Chieftain, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_PlaceRallyFlag, DinoType.DT_None, PowerType.PT_None, this.GetFactionType(), false, new Vector3(-1000, -1000, -1000), false, false, 1, 1, false);

                                        }
                                        break;
                                }
                            }

                        }
                    }
                }
            }
        }


        // These hotkeys are ignored during a drag and for observers. SelectAllOfSelectedType is
        // the exception that observers may use.
        if (vDragSelectStartPoint == Vector3.zero && !IsObserver && InputController.Instance.GetButtonDown("SelectAllIdleVillager", false))
        {
            SetUsingPowerAbilityValues(false);
            SelectAllIdleVillagers();
        }
        if (vDragSelectStartPoint == Vector3.zero && !IsObserver && InputController.Instance.GetButtonDown("SelectNextIdleVillagerGroup", false))
        {
            SetUsingPowerAbilityValues(false);
            SelectNextIdleVillagerGroup();
        }

        // Select All of the Selected Type
        if (vDragSelectStartPoint == Vector3.zero && InputController.Instance.GetButtonDown("SelectAllOfSelectedType", false))
        {
            SetUsingPowerAbilityValues(false);
            if (SelectionInfoUI.Instance.CurrentlyShowingEntities.Count > 0)
            {
                SelectAllOfSelectedType(false);
                EndGameStatsManager.AddAction();
            }
        }

        if (vDragSelectStartPoint == Vector3.zero && !IsObserver && InputController.Instance.GetButtonDown("PingMinimap", false))
        {
            SetUsingPowerAbilityValues(false);
            playerUI.OnFlareClicked();
        }

        // A right-click press reaches this handler after the rally block above, so on the same
        // frame both the rally orders and the right-click command run.
        if (vDragSelectStartPoint == Vector3.zero && !IsObserver && InputController.Instance.GetButtonDown("MoveInteractAttack", false))
        {
            if (oSelected.Count > 0)
            {
                SetUsingPowerAbilityValues(false);
                HandleRightClickPressed();
            }
        }
    }

    void HandleCheatCodes()
    {
        {
            float newTimeScale;

            // PageUp and PageDown change the speed in steps of 0.1, clamped to 0 to 10. For
            // example, 1.0 becomes 1.1. CurrentTimeScale mirrors Time.timeScale so the pause
            // toggle below can read it.
            if (Input.GetKeyDown(KeyCode.PageUp))
            {// Time Scale Cheat
                newTimeScale = Mathf.Clamp(CurrentTimeScale + 0.1f, 0, 10); // 10x is the max speed
                CurrentTimeScale = newTimeScale;
                Time.timeScale = newTimeScale;
            }
            if (Input.GetKeyDown(KeyCode.PageDown))
            {// Time Scale Cheat
                newTimeScale = Mathf.Clamp(CurrentTimeScale - 0.1f, 0, 10); // 10x is the max speed 
                CurrentTimeScale = newTimeScale;

                Time.timeScale = newTimeScale;
            }
        }

        // Godmode
        if (Input.GetKeyDown(KeyCode.Keypad0))
        {
            CmdToggleGodmode();
        }

        // Teleport current selection to mouse cursor.
        if (Input.GetKeyDown(KeyCode.Keypad1))
        {
            RaycastHit hit;
            if (Physics.Raycast(GameCamera.MainCamera.ScreenPointToRay(GetCursorPos()), out hit, WarpartySettings.fRayCastDistance, Utility.RayCastIgnoreFogOfWar))
            {
                // The teleport point is lifted 0.2 above the surface hit and applied to the whole
                // selection.
                CmdTeleportMove(new Vector3(hit.point.x, hit.point.y + 0.2f, hit.point.z), SelectedAsArray());
            }
        }

        // Toggle fog of war.
        if (Input.GetKeyDown(KeyCode.Keypad3))
        {
            oRenderingManager.ToggleFogOfWar();

        }

        // Remove UI
        // Screenshot work around
        if (Input.GetKeyDown(KeyCode.Keypad4))
        {
            // The toggle drives the main canvas, the dynamic canvas, the FPS display, the PUN
            // manager's HideUI, entity UI materials and the cursor. The canvases are looked up by
            // name once and then cached.
            _isRenderingUI = !_isRenderingUI; // Reverse the bool.
            if (!_canvas)
            {
                _canvas = GameObject.Find("Canvas");
            }
            if (_canvas)
            {
                _canvas.SetActive(_isRenderingUI);
            }

            if (!_dynamicCanvas)
            {
                _dynamicCanvas = GameObject.Find("Canvas-Dynamic");
            }

            if (_dynamicCanvas)
            {
                _dynamicCanvas.SetActive(_isRenderingUI);
            }
            FPSInfo fpsInfo = FindObjectOfType<FPSInfo>();
            if (fpsInfo)
            {
                fpsInfo.EnableFps = _isRenderingUI;
            }

            WarpartyPUNManager.Instance.HideUI = _isRenderingUI;

            List<EntityUIComponent> components = LevelCollectionManager.Instance.GetAllComponents<EntityUIComponent>();
            foreach (EntityUIComponent component in components)
            {
                // ResetValue is 0 while the UI is hidden and 1 while it is shown, and
                // RefreshMaterials applies it at once.
                component.ResetValue = (_isRenderingUI == false) ? 0 : 1;
                component.RefreshMaterials();
            }

            Master.ToggleCursorVisibility(_isRenderingUI);
        }

        // Toggle tourist mode.
        if (Input.GetKeyDown(KeyCode.Keypad5))
        {
            Local.TouristMode = !Local.TouristMode;
        }

        if (Input.GetKeyDown(KeyCode.Keypad6))
        {
            // Screenshotting beta version
            Master.HIDE_GUI_DEBUG = true; // disable the debug menu for 4k-resolutions
            // The second argument of CaptureScreenshot is the supersize factor: 1 captures at
            // screen resolution and 4 at four times that.
            ScreenCapture.CaptureScreenshot("Screenshot.png", 1);
        }
        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Keypad6))
        {
            // 4k
            Master.HIDE_GUI_DEBUG = true; // disable the debug menu for 4k-resolutions
            ScreenCapture.CaptureScreenshot("Screenshot.png", 4);
        }
        if (Input.GetKeyDown(KeyCode.Keypad7))
        {
            // Any pending construction is cleared before switching cameras.
            oConstructionManager.ClearConstruction();
            GameCamera.Instance.SwitchCamera();
        }
        if (Input.GetKeyDown(KeyCode.Keypad8))
        {
            CmdCheatResources();
        }

        // health cheat
        // A target needs to be under the mouse cursor
        if (Input.GetKeyDown(KeyCode.Keypad9))
        {
            if (oMouseOverTargets.Count > 0)
            {
                // The damage cheat needs a hover target and runs through the network command, not
                // locally.
                CmdDmgTarget(oMouseOverTargets[0].gameObject);
            }
        }

        if (Input.GetKeyDown(KeyCode.KeypadPlus))
        {
            // Any nonzero speed pauses to 0, and a paused game resumes at 1 rather than at its
            // previous speed.
            float newTimeScale = CurrentTimeScale == 0 ? 1 : 0;
            CurrentTimeScale = newTimeScale;
            Time.timeScale = newTimeScale;
        }
        if (Input.GetKeyDown(KeyCode.KeypadMinus))
        {
            EntityHealthComponent.DamageLabelsEnabled = !EntityHealthComponent.DamageLabelsEnabled;
        }

        if (Input.GetKeyDown(KeyCode.Semicolon))
        {
            // Every player outside this player's team is defeated, and every teammate, this player
            // included, is set victorious.
            foreach (WarpartyPlayer player in WarpartyPlayer.All)
            {
                // Anyone but teammates loose!
                if (player.iTeamID != iTeamID)
                {
                    player.HasBeenDefeated();
                }
                else
                {
                    player.SetVictorious();
                }
            }
        }
    }

    private GameObject[] SelectedAsArray()
    {
        // The array has one GameObject per selected entity, in selection order, as the teleport
        // command takes GameObjects.
        GameObject[] gameObjectSelection = new GameObject[oSelected.Count];

        for (int i = 0; i < gameObjectSelection.Length; i++)
        {
            gameObjectSelection[i] = oSelected[i].gameObject;
        }

        return gameObjectSelection;
    }

    void CmdDmgTarget(GameObject target)
    {
        // The string must match the name of the PunRPC method below for the call to resolve.
        Command("PUNCmdDmgTarget", target);
    }

    [PunRPC]
    // Actual Cheat
    protected void PUNCmdDmgTarget(GameObject target)
    {
        // The target may be destroyed before the RPC arrives, in which case nothing happens.
        if (!target)
        {
            return;
        }

        EntityHealthComponent healthComp = target.GetComponent<EntityHealthComponent>();
        if (healthComp)
        {
            // The damage is a fifth of max health, truncated to an int. A max of 250 gives 50, and
            // a max of 12 gives 2.
            int dmgAmount = (int)(healthComp.GetMaxHealth() / 5f);
            healthComp.ChangeHealth(-dmgAmount, null, EDamageType.DT_Passive, true);
        }
    }

    public void CollectMouseOverTargets()
    {
        // if we are in aim mode, return and keep last oMouseOverTargets
        if (_aimingSpell)
            return;

        // Fix the problem with selection exceptions due to clicking multiple times, by disabling the 'collection' of
        // mouseOver targets if we are moving a camera-transition. Issue is during that time the users input is ignored,
        // which might result in a different 'end state' in the UX than we desire
        if (InputController.Instance.GetButtonDown("SelectBuildSkill", false)
            || InputController.Instance.GetButton("SelectBuildSkill", false)
            || InputController.Instance.GetButtonUp("SelectBuildSkill", false)
            || CameraTransitionAction.IsActive)
        {
            // Collection pauses on any frame the select button is down, held or released, and
            // during camera transitions. The targets from before the click therefore stay in place
            // for the click handlers.
            return;
        }

        Ray ray = GameCamera.MainCamera.ScreenPointToRay(GetCursorPos());
        // A sphere cast of radius mouseOverSize is used rather than a thin ray, so small entities
        // near the cursor still register. It is limited to the entity layer.
        RaycastHit[] hits = Physics.SphereCastAll(ray, WarpartySettings.mouseOverSize, WarpartySettings.fMouseOverDistance, Utility.RayCastOnlyEntities);
        EntityUIComponent tempUnitComp = null;

        List<BaseEntity> tempMouseOverTargets = new List<BaseEntity>();
        // The dummy target is reset on every collection, so it only persists while the cursor
        // stays over it.
        DummyUIMouseoverTarget = null;

        foreach (RaycastHit hit in hits)
        {
            DummyUIComponent dummy = hit.collider.GetComponent<DummyUIComponent>();
            if (dummy != null)
            {
                if (dummy.HasBeenVisibleForLocalPlayer)
                {
                    // A dummy qualifies only if it has been visible to the local player at some
                    // point, and is either out of view now or in view with no linked entity. The
                    // last qualifying dummy among the hits wins.
                    if (
                        (dummy.IsVisibleForLocalPlayer
                         && dummy.LinkedEntity == null)
                        || (!dummy.IsVisibleForLocalPlayer)
                    )
                    {
                        DummyUIMouseoverTarget = dummy;
                    }
                }

            }
            tempUnitComp = hit.collider.GetComponent<EntityUIComponent>();

            if (tempUnitComp == null)
            {
                // Colliders with a selection proxy stand in for their entity's UI component, so
                // hits on them count as the entity.
                EntitySelectionProxy proxy = hit.collider.GetComponent<EntitySelectionProxy>();
                if (proxy != null)
                {
                    tempUnitComp = proxy.ProxiedUIComponent;
                }
            }

            if (tempUnitComp != null)
            {
                // Entities with zero or less health are skipped. Entities without a health
                // component are kept.
                if (tempUnitComp.oEntity.HealthComponent != null && (tempUnitComp.oEntity.HealthComponent.GetHealth() <= 0))
                {
                    // Skip dead entities
                }
                else
                {
                    // Only entities flagged visible are collected, and each entity is added once
                    // even if several of its colliders are hit.
                    if (
                      tempUnitComp.oEntity.bIsVisible// has been updated this or last frame. If we're calling this function this frame it's already been updated unless the target tile is uninit'ed. In that case getfowvalue would cause an exception which is actually caught but can cause the game to lag for an unspecified amount.

                      && !tempMouseOverTargets.Contains(tempUnitComp.oEntity))
                    {
                        tempMouseOverTargets.Add(tempUnitComp.oEntity);
                    }
                }
            }
        }

        // The candidates are narrowed to a single entity, so the hover list ends up with zero or
        // one entries.
        BaseEntity closest = GetClosestMouseOverTargetToSelect(ref tempMouseOverTargets);
        tempMouseOverTargets.Clear();
        if (closest != null)
        {
            tempMouseOverTargets.Add(closest);
        }

        // A new list object is assigned rather than the old one being refilled.
        oMouseOverTargets = tempMouseOverTargets;
    }


    void HandleRightClickUp()
    {

    }

    void HandleRightClickPressed()
    {
        // A right-click first cancels whichever mode is active: construction, attack-move, repair,
        // patrol or spell aim. It then returns without sending a command.
        if (eCurrentInputState == EInputState.inputState_Constructing)
        {
            oConstructionManager.ClearConstruction();
            return;
        }

        if (eCurrentInputState == EInputState.inputState_AttackMove)
        {
            _issuingAttackMoveCommand = false;
            return;
        }

        if (eCurrentInputState == EInputState.inputState_Repair)
        {
            _issuingRepairMoveCommand = false;
            return;
        }

        if (eCurrentInputState == EInputState.inputState_PatrolMove)
        {
            _issuingPatrolMoveCommand = false;
            return;
        }

        if (eCurrentInputState == EInputState.inputState_Skill || eCurrentInputState == EInputState.inputState_NotValidSkill)
        {
            _aimingSpell = false;
            return;
        }

        Ray ray = GameCamera.MainCamera.ScreenPointToRay(GetCursorPos());

        // Over the minimap, the ray starts at the minimap's world position and points straight
        // down instead of coming from the cursor.
        if (GameCamera.Instance.oMinimapHandler.bMouseIsOnMap)
        {
            ray = new Ray(GameCamera.Instance.oMinimapHandler.GetWorldSpaceMinimapPosition(), Vector3.down);
        }

        // A right-click order is sent only when no mode was cancelled, and each sent order counts
        // as an action in the end-game stats.
        PrepareAndSendRightClickToServer(ray);
        EndGameStatsManager.AddAction();
    }
}
