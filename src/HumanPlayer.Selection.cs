/*
 * Turns left-mouse input and selection hotkeys into selection changes, camera moves and queued
 * commands for the local player. HandleLeftClick records where a drag begins,
 * HandleLeftClickPressed rebuilds oMouseOverTargets from the box between that point and the
 * cursor, and HandleLeftClickUp commits those targets through SelectAllMouseOverTargets. The
 * hotkey methods reuse the same path by filling oMouseOverTargets themselves before committing it.
 * vDragSelectStartPoint equal to Vector3.zero means no drag is in progress, and several methods
 * check it to tell whether one is active. Double-press detection throughout compares both elapsed
 * time and elapsed frames against stored stamps.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using Rewired;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class HumanPlayer : WarpartyPlayer
{
    /// <summary>
    /// Resolves a left click according to eCurrentInputState: a minimap jump, a double-click type
    /// selection, a targeted command in a move, repair or construct mode, or the start of a drag
    /// selection.
    /// </summary>
    private void HandleLeftClick()
    {
        // While a power or ability is in use, the click belongs to it and none of the handling
        // below runs.
        if (IsUsingPowerOrAbility())
        {
            return;
        }

        //if we are hovering over the minimap scroll the camera to that position and do not handle the rest.
        if (GameCamera.Instance.oMinimapHandler.bMouseIsOnMap
               && this.eCurrentInputState != EInputState.inputState_AttackMove
               && this.eCurrentInputState != EInputState.inputState_PatrolMove)
        {
            // Attack and patrol move are excluded from this jump because their cases below instead
            // build a downward ray from the minimap point as the command target.
            GameCamera.Instance.SetPositionViaMinimap(GameCamera.Instance.oMinimapHandler.GetWorldSpaceMinimapPosition(), true, true);
            EndGameStatsManager.AddAction();
            return;
        }
#region Checking MouseOver
        // A second click counts as a double click if it lands within the time threshold or within
        // the frame threshold, so a slow frame rate cannot stretch it past the time limit alone.
        if (Time.time - fDoubleLeftClickTimestamp
            < WarpartySettings.fTimeBetweenClicksForDoubleClick
            || Time.frameCount - fDoubleLeftClickFramestamp
            < WarpartySettings.fFramesBetweenClicksForDoubleClick)
        {
            // The hovered entity must match the current selection's unit and building type and be
            // the entity recorded as oLastSelectedEntity by the previous click, so double-clicking
            // a different entity of the same type falls through to a normal click.
            if (oMouseOverTargets.Count > 0
                && oSelected.Count > 0
                && oMouseOverTargets[0].UnitEntityType == oSelected[0].UnitEntityType
                && oMouseOverTargets[0].BuildingEntityType == oSelected[0].BuildingEntityType
                && oMouseOverTargets[0] == oLastSelectedEntity)
            {
                SelectAllEntitiesOfType(oMouseOverTargets[0]);
                this.EndGameStatsManager.AddAction();
                return;
            }
        }
#endregion
        // Stamps are refreshed only after the double-click test, so each click is compared against
        // the one just before it.
        fDoubleLeftClickTimestamp = Time.time;
        fDoubleLeftClickFramestamp = Time.frameCount;

        // Skill and NotValidSkill states do nothing here, and every state not listed falls into
        // the default drag-start branch.
        switch (this.eCurrentInputState)
        {
            case EInputState.inputState_PatrolMove:
            {
                // The ray comes from the cursor unless the cursor is over the minimap, in which
                // case it is cast straight down from the matching world point.
                Ray ray = GameCamera.MainCamera.ScreenPointToRay(GetCursorPos());

                // if we are hovering over the minimap use that instead of the mouse position.
                if(GameCamera.Instance.oMinimapHandler.bMouseIsOnMap)
                {
                    ray = new Ray(GameCamera.Instance.oMinimapHandler.GetWorldSpaceMinimapPosition(), Vector3.down);
                }
                PrepareAndSendAttackMoveCommandToServer(ray);
                // Holding SequenceCommand leaves _issuingPatrolMoveCommand set, so the mode is not
                // cleared by this click; releasing it clears the flag after the command is sent.
                if (!InputController.Instance.GetButton("SequenceCommand"))
                {
                    _issuingPatrolMoveCommand = false;
                }
                EndGameStatsManager.AddAction();
                break;
            }
            case EInputState.inputState_Repair:
            {
                Ray ray = GameCamera.MainCamera.ScreenPointToRay(GetCursorPos());

                // if we are hovering over the minimap use that instead of the mouse position.
                if(GameCamera.Instance.oMinimapHandler.bMouseIsOnMap)
                {
                    ray = new Ray(GameCamera.Instance.oMinimapHandler.GetWorldSpaceMinimapPosition(), Vector3.down);
                }
                PrepareAndSendAttackMoveCommandToServer(ray);
                if (!InputController.Instance.GetButton("SequenceCommand"))
                {
                    _issuingRepairMoveCommand = false;
                }

                EndGameStatsManager.AddAction();

                // The sound is keyed only by the command type and this player's faction; unit and
                // building types are passed as none.
                EffectSoundManager.PlaySound(UnitEntityType.ET_None,
                                     BuildingEntityType.ET_None,
                                     SoundDataCollection.SoundType.ST_BuildRepairCommand,
                                     DinoType.DT_None,
                                     PowerType.PT_None,
                                     this.GetFactionType(),
                                     false,
                                     new Vector3(-1000,-1000,-1000),
                                     false,
                                     false);
                break;
            }
            case EInputState.inputState_AttackMove:
            {
                Ray ray = GameCamera.MainCamera.ScreenPointToRay(GetCursorPos());

                // if we are hovering over the minimap use that instead of the mouse position.
                if(GameCamera.Instance.oMinimapHandler.bMouseIsOnMap)
                {
                    ray = new Ray(GameCamera.Instance.oMinimapHandler.GetWorldSpaceMinimapPosition(), Vector3.down);
                }
                PrepareAndSendAttackMoveCommandToServer(ray);
                if (!InputController.Instance.GetButton("SequenceCommand"))
                {
                    _issuingAttackMoveCommand = false;
                }
                EndGameStatsManager.AddAction();

                // The attack sound is keyed by the selected entity type from playerUI, so it is
                // skipped when nothing is selected.
                if (oSelected.Count > 0)
                {
                    EffectSoundManager.PlaySound(playerUI.GetCurrentlySelectedEntityType(),
                                                 BuildingEntityType.ET_None,
                                                 SoundDataCollection.SoundType.ST_AttackCommand,
                                                 DinoType.DT_None,
                                                 PowerType.PT_None,
                                                 this.GetFactionType(),
                                                 false,
                                                 new Vector3(-1000, -1000, -1000),
                                                 false,
                                                 false);
                }
                break;
            }

            case EInputState.inputState_Constructing:
            {
                // Construction needs at least one selected villager; other selected units are
                // ignored and, with no villager, the click changes nothing and is not counted as
                // an action.
                if (oSelected.Count < 1)
                {
                    return;
                }

                List<GameObject> constructors = new List<GameObject>();

                foreach (BaseEntity entity in oSelected)
                {
                    if (entity.UnitEntityType == UnitEntityType.ET_Villager)
                    {
                        constructors.Add(entity.gameObject);
                    }
                }

                if (constructors.Count == 0)
                {
                    return;
                }

                // Only villager GameObjects are handed on as builders, as an array.
                this.oConstructionManager.AttemptToFinishBuilding(constructors.ToArray());
                EndGameStatsManager.AddAction();
            }

                break;

            case EInputState.inputState_Skill:

            case EInputState.inputState_NotValidSkill:
                break;
            default:

            // A skill still floating in the current skill collection takes this click, so no drag
            // starts and oLastSelectedEntity is left unchanged.
            if (oCurrentSkillCollectionToHandle != null && oCurrentSkillCollectionToHandle.GetFloatingSkill() != null)
                {
                    break;
                }

                if (!IsHoveringUI)
                {
                    // A press over the UI leaves vDragSelectStartPoint as it was, so
                    // HandleLeftClickPressed and HandleLeftClickUp do not treat it as a new drag
                    // start.
                    vDragSelectStartPoint = GetCursorPos();
                }

                if (oMouseOverTargets.Count > 0)
                {
                    // Remembered for the double-click test above; with nothing hovered the
                    // previous value is kept.
                    oLastSelectedEntity = oMouseOverTargets[0];
                }
                break;
        }
    }

    /// <summary>
    /// Rebuilds oMouseOverTargets from the rectangle spanned by vDragSelectStartPoint and the
    /// cursor, firing mouse enter and exit on entities whose hover state changes.
    /// </summary>
    private void HandleLeftClickPressed()
    {
        if (IsUsingPowerOrAbility())
        {
            return;
        }

        // A zero start point means no drag is in progress, so the method does nothing.
        if (vDragSelectStartPoint != Vector3.zero)
        {
            Vector3 mousepos = GetCursorPos();

            // First pass covers only this player's living, selectable entities; each is projected
            // to screen at the left edge of its ground point, at the top right of its radius and
            // height, and at its ground centre, and matches if a min or max x and a min or max y
            // fall between the cursor and the drag start, or if its centre alone does.
            List<BaseEntity> listwitinRange = (from e in LevelCollectionManager.Instance.GetPlayerEntities(this)
                                               where e != null && e.UIComponent != null && e.UIComponent.bSelectable
                                               where e.HealthComponent == null || e.HealthComponent.GetHealth() > 0f
                                               let min = GameCamera.MainCamera.WorldToScreenPoint(e.GetGroundPosition() - new Vector3(e.Radius, 0, 0))
                                               let max = GameCamera.MainCamera.WorldToScreenPoint(e.GetGroundPosition() + new Vector3(e.Radius, e.GetHeight(), 0))
                                               let center = GameCamera.MainCamera.WorldToScreenPoint(e.GetGroundPosition())
                                               where (Utility.CheckIfValueIsBetween(min.x, mousepos.x, vDragSelectStartPoint.x) ||
                                                      Utility.CheckIfValueIsBetween(max.x, mousepos.x, vDragSelectStartPoint.x)) &&
                                                     (Utility.CheckIfValueIsBetween(min.y, mousepos.y, vDragSelectStartPoint.y) 
                                                      || Utility.CheckIfValueIsBetween(max.y, mousepos.y, vDragSelectStartPoint.y)) 
                                                || 
                                                (Utility.CheckIfValueIsBetween(center.x, mousepos.x, vDragSelectStartPoint.x) && 
                                                Utility.CheckIfValueIsBetween(center.y, mousepos.y, vDragSelectStartPoint.y))
                                               
                                               select e)
                                               .ToList();

            // With none of this player's entities in the box, the box instead picks from every
            // visible, selectable, living entity in the level, but this pass has no centre-point
            // test.
            if (listwitinRange.Count == 0)
            {
                listwitinRange = (from e in LevelCollectionManager.Instance.aAllEntities
                                  where e != null && e.UIComponent != null && e.UIComponent.bSelectable && e.bIsVisible
                                  where e.HealthComponent == null || e.HealthComponent.GetHealth() > 0f
                                  let min = GameCamera.MainCamera.WorldToScreenPoint(e.GetGroundPosition() - new Vector3(e.Radius, 0, 0))
                                  let max = GameCamera.MainCamera.WorldToScreenPoint(e.GetGroundPosition() + new Vector3(e.Radius, e.GetHeight(), 0))
                                  where (Utility.CheckIfValueIsBetween(min.x, mousepos.x, vDragSelectStartPoint.x) || 
                                         Utility.CheckIfValueIsBetween(max.x, mousepos.x, vDragSelectStartPoint.x)) && 
                                         (Utility.CheckIfValueIsBetween(min.y, mousepos.y, vDragSelectStartPoint.y)
                                          || Utility.CheckIfValueIsBetween(max.y, mousepos.y, vDragSelectStartPoint.y))
                                  select e)
                                  .ToList();

                if (listwitinRange.Count == 0)
                {
                    Ray ray = GameCamera.MainCamera.ScreenPointToRay(GetCursorPos());
                    // When the box holds nothing at all it reduces to a single hover pick: a
                    // sphere cast along the cursor ray limited to entity layers.
                    RaycastHit[] hits = Physics.SphereCastAll(ray, WarpartySettings.mouseOverSize, WarpartySettings.fMouseOverDistance, Utility.RayCastOnlyEntities);
                    EntityUIComponent entityHit = null;
                    List<BaseEntity> newMouseOverTargets = new List<BaseEntity>();

                    //Just get all EntityUIComponents hit and add them to our new list of mouseovertargets.
                    foreach (RaycastHit hit in hits)
                    {
                        entityHit = hit.collider.GetComponent<EntityUIComponent>();

                        //Sometimes the ui component is on root rather than the health component
                        if (entityHit == null)
                        {
                            EntitySelectionProxy proxy = hit.collider.GetComponent<EntitySelectionProxy>();
                            if (proxy != null)
                            {
                                entityHit = proxy.ProxiedUIComponent;
                            }
                        }

                        if (entityHit != null)
                        {
                            // Dead entities are dropped, and each entity is listed once even if
                            // several of its colliders were hit.
                            if (entityHit.oEntity.HealthComponent == null || entityHit.oEntity.HealthComponent.GetHealth() > 0)
                            {
                                if (entityHit.oEntity.bIsVisible && !newMouseOverTargets.Contains(entityHit.oEntity))
                                {
                                    newMouseOverTargets.Add(entityHit.oEntity);
                                }
                            }
                        }
                    }

                    //Get closest entity to our ray cast
                    BaseEntity closestEntity = GetClosestMouseOverTargetToSelect(ref newMouseOverTargets);
                    // Only the entity that GetClosestMouseOverTargetToSelect returns is kept, so
                    // this fallback yields at most one target.
                    newMouseOverTargets.Clear();
                    if(closestEntity != null)
                        newMouseOverTargets.Add(closestEntity);

                    //Call MouseEnter on things we are now moused over
                    foreach (BaseEntity entity in newMouseOverTargets)
                    {
                        // The old list is treated as the set still left to exit: with old {A, B}
                        // and new {B, C}, C gets mouse enter, B is removed from old, and A alone
                        // gets mouse exit in the next loop.
                        if (!oMouseOverTargets.Contains(entity))
                        {
                            entity.UIComponent.HandleMouseEnter();
                        }

                        oMouseOverTargets.Remove(entity);
                    }

                    //Call MouseExit on things we are no longer moused over
                    foreach (BaseEntity entity in oMouseOverTargets)
                    {
                        if (entity != null)
                        {
                            entity.UIComponent.HandleMouseExit();
                        }
                    }

                    //Save new mouseover targets
                    oMouseOverTargets = newMouseOverTargets;

                    return;

                }
            }

            //filter double ones
            List<BaseEntity> list = new List<BaseEntity>();

            // Same enter and exit diff as the fallback above, applied to every entity found in the
            // box.
            foreach (BaseEntity entity in listwitinRange)
            {
                list.Add(entity);

                if (!oMouseOverTargets.Contains(entity))
                {
                    entity.UIComponent.HandleMouseEnter();
                }
                else
                {
                    oMouseOverTargets.Remove(entity);
                }
            }

            // Unlike the fallback loop, this one checks UIComponent for null rather than the
            // entity itself.
            foreach (BaseEntity entity in oMouseOverTargets)
            {
                if (entity.UIComponent != null)
                {
                    entity.UIComponent.HandleMouseExit();
                }
            }


            // The new list replaces the old one only after both loops, since the exit loop walks
            // what is left of the old list.
            oMouseOverTargets = list;
        }
    }

    /// <summary>
    /// Ends a drag by clearing the start point and committing whatever the last
    /// HandleLeftClickPressed left in oMouseOverTargets.
    /// </summary>
    private void HandleLeftClickUp()
    {
        if (IsUsingPowerOrAbility())
        {
            return;
        }

        // In Skill or NotValidSkill state the start point is kept and no selection is made.
        if (vDragSelectStartPoint != Vector3.zero
            && this.eCurrentInputState != EInputState.inputState_Skill
            && this.eCurrentInputState != EInputState.inputState_NotValidSkill)
        {
            vDragSelectStartPoint = Vector3.zero;

            SelectAllMouseOverTargets(false, true);
        }
    }

    /// <summary>
    /// Walks the current selection and reselects by type through SelectAllEntitiesOfType; the first
    /// call replaces the selection and later calls add to it.
    /// </summary>
    public void SelectAllOfSelectedType(bool onlyOnScreen = false)
    {
        if (oSelected.Count < 1)
        {
            return;
        }

        List<BaseEntity> singleTypes = new List<BaseEntity>();

        // lookup list of all the types in play (unittype, buildingtype)
        HashSet<KeyValuePair<UnitEntityType, BuildingEntityType>> types = new HashSet<KeyValuePair<UnitEntityType, BuildingEntityType>>();
        // An entity goes to singleTypes when its unit and building type pair is not yet in types;
        // otherwise the pair is added to types.
        foreach (BaseEntity entity in oSelected)
        {
            // create list of single types
            if (!types.Any(x => x.Key == entity.UnitEntityType && x.Value == entity.BuildingEntityType))
            {
                singleTypes.Add(entity);
            }
            else
            {
                types.Add(new KeyValuePair<UnitEntityType, BuildingEntityType>(entity.UnitEntityType, entity.BuildingEntityType));
            }
        }

        // additive starts false so the first type clears the old selection, then turns true so
        // later types are appended rather than wiping the first.
        bool additive = false;
        foreach(BaseEntity entity in singleTypes)
        {
            this.SelectAllEntitiesOfType(entity, false, additive);
            additive = true;
        }
    }

    /// <summary>
    /// Selects every visible, living entity sharing the given entity's unit, building and dino type
    /// under that entity's owner, or under this player when it has none.
    /// </summary>
    private void SelectAllEntitiesOfType(BaseEntity entity, bool onlyOnScreen = true, bool additive = false)
    {
        var SelectedUnitEntityType = entity.UnitEntityType;
        var SelectedBuildingentityType = entity.BuildingEntityType;
        var SelectedDinoType = entity.DinoType;

        // The owner is taken from the clicked entity, so double-clicking another player's unit
        // gathers that player's matching entities.
        var allInMap = from e in LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityHealthComponent>(entity.HasOwner ? entity.GetOwner() : this)
                       where e && e.oEntity && e.oEntity.bIsVisible && !(e.oEntity.AnimatorHandler && e.oEntity.AnimatorHandler.IsDead)
                       select e;


        List<BaseEntity> listwitinRange = new List<BaseEntity>();

        foreach (var e in allInMap)
            {
                // All three types must match; for example a unit with the same unit type but a
                // different dino type is skipped.
                if (SelectedUnitEntityType != e.oEntity.UnitEntityType
                    || SelectedBuildingentityType != e.oEntity.BuildingEntityType
                    || SelectedDinoType != e.oEntity.DinoType)
                {
                    continue;
                }
                if (onlyOnScreen)
                {
                    var point = GameCamera.MainCamera.WorldToScreenPoint(e.transform.position);
                    
                    // An entity counts as on screen when its projected position lies within 0 to
                    // Screen.width and 0 to Screen.height; for a 1920 by 1080 screen, x 2000 or y
                    // -5 drops it.
                    if (point.x > Screen.width || point.x < 0)
                    {
                        continue;
                    }
                    if (point.y > Screen.height || point.y < 0)
                    {
                        continue;
                    }
                }

                listwitinRange.Add(e.oEntity);
            }

        // Holding SequenceCommand or passing additive keeps the old selection and adds to it;
        // otherwise every old entity is deselected first.
        if (!InputController.Instance.GetButton("SequenceCommand") && !additive)
        {
            foreach (BaseEntity entities in oSelected)
            {
                if (entities && entities.UIComponent)
                {
                    entities.UIComponent.DeSelect();
                }
            }
            oSelected.Clear();
        }

        // Walking backwards lets RemoveAt run without skipping the element after each removal;
        // this drops entities already selected so they are not added twice.
        for (int index = listwitinRange.Count - 1; index >= 0; --index)
        {
            if (oSelected.Contains(listwitinRange[index]))
            {
                listwitinRange.RemoveAt(index);
            }
        }

        // The matches pass through oMouseOverTargets only for the select loop below, and it is
        // cleared again right after.
        oMouseOverTargets = listwitinRange;
        
        //Select new mouseOverTargets
        foreach (BaseEntity i_Entity in oMouseOverTargets)
        {
            i_Entity.UIComponent.Select();
            oSelected.Add(i_Entity);
        }

        oMouseOverTargets.Clear();
        // Both UI panels are flagged to rebuild from the new selection.
        SelectionInfoUI.ShouldRefreshSelection = true;
        ActionButtonPanelUI.ShouldRefreshSelection = true;

        ClearConstructionMarkerIfNoVillagerIsSelected();
    }

    /// <summary>
    /// Puts every entity of this player whose transform projects inside the screen bounds into
    /// oMouseOverTargets and commits it as the selection.
    /// </summary>
    private void SelectAllEntitiesOnScreen()
    {
        List<BaseEntity> listwitinRange = LevelCollectionManager.Instance.GetPlayerEntities(this);

        var listSelectable = listwitinRange.Where(e =>
        {
            // Entities with no unit type, such as buildings, are excluded.
            if (e == null || e.UnitEntityType == UnitEntityType.ET_None)
            {
                return false;
            }

            Vector3 point = GameCamera.MainCamera.WorldToScreenPoint(e.transform.position);

            if (point.x > Screen.width || point.x < 0)
            {
                return false;
            }
            if (point.y > Screen.height || point.y < 0)
            {
                return false;
            }

            return true;
        }).ToList();

        // The filtered list replaces oMouseOverTargets outright, without mouse enter or exit
        // calls.
        oMouseOverTargets = listSelectable.ToList();

        SelectAllMouseOverTargets(false, false);
    }

    /// <summary>
    /// Selects all military units
    /// If we have pressed the 'select all military units'-button within a small timeframe since last time, we will move the camera to their position too
    /// </summary>
    private void SelectAllMilitaryUnits()
    {
        if(PauseWindow.Instance != null && PauseWindow.Instance.IsActive)
            return;
        
        // check if this call is a double click(ish) and we should perform a snap.
        bool snap = Time.time - this._lastMilitarySelectionTime < this._maxTimeBetweenPressedToFocus
                    || Time.frameCount - this._lastMilitarySelectionFrame < this._maxFramesBetweenPressedToFocus;
                    
        // Any hovered or selected dummy UI target is cleared first so it does not stay marked next
        // to the new selection.
        this.DummyUIMouseoverTarget = null;

        if (SelectedDummyUITarget)
        {
            SelectedDummyUITarget.SetSelected(false);
            SelectedDummyUITarget = null;
        }

        this.oMouseOverTargets.Clear();

        // Only this player's entities with a UI type of military and a real unit type are
        // gathered.
        var allComponentsOwnedBy = LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityHealthComponent>(this);
        foreach (EntityHealthComponent component in allComponentsOwnedBy)
        {
            if (component.oEntity.EntityUIType == EntityUIType.ET_MilitaryEntities 
                && component.oEntity.UnitEntityType != UnitEntityType.ET_None)
            {
                this.oMouseOverTargets.Add(component.oEntity);
            }
        }

        SelectAllMouseOverTargets(false, false);

        // Snap
        if(snap && oSelected.Count > 0)
        {
            // The camera goes to the largest cluster rather than the average of all units, so one
            // far-away unit does not pull the view into empty ground.
            var groupsSeperated = SplitInGroups(oSelected.Select(x => x.gameObject).ToArray(), 5f);

            int biggestFoundCount = 0;
            List<GameObject> biggestFound = null;
            // The comparison is strictly greater, so on equal sizes the first group returned wins.
            foreach(var group in groupsSeperated)
            {
                if(group.Count > biggestFoundCount)
                {
                    biggestFoundCount = group.Count;
                    biggestFound = group;
                }
            }

            // If SplitInGroups returns no groups this logs and returns before the stamps below are
            // written, so the next press is measured against the older stamp.
            if(biggestFound == null)
            {
                Debug.LogError("Something went wrong when finding the biggest group in SelectAllMilitaryUnits");
                return;
            }

            Vector3 avgPos = Vector3.zero;
            foreach(var go in biggestFound)
            {
                avgPos += go.transform.position;
            }
            // For example a group at x 0, 3 and 6 averages to x 3.
            avgPos /= biggestFoundCount;

            GameCamera.Instance.InstantFocusOnTargetLocation(avgPos, false, false, false);
        }

        // These stamps feed the snap test on the next press, so pressing twice quickly selects and
        // then also moves the camera.
        this._lastMilitarySelectionTime = Time.time;
        this._lastMilitarySelectionFrame = Time.frameCount;
    }

    /// <summary>
    /// Selects all villagers that are currently idle one by one
    /// </summary>
    public void SelectNextIdleVillager()
    {
        // Ignored while a drag selection is in progress.
        if (vDragSelectStartPoint != Vector3.zero)
        {
            return;
        }

        if(PauseWindow.Instance != null && PauseWindow.Instance.IsActive)
            return;

        var idleVillagers = GetIdlingVillagers();

        if (idleVillagers.Count > 0)
        {
            // The index wraps once it passes the end: with 3 idle villagers an index of 3 returns
            // to 0, so repeated presses cycle through them, and a shrinking list cannot push the
            // index out of range.
            if (iNextVillagersIndex >= idleVillagers.Count)
            {
                iNextVillagersIndex = 0;
            }

            this.oMouseOverTargets.Clear();
            this.oMouseOverTargets.Add(idleVillagers[iNextVillagersIndex]);
            this.SelectAllMouseOverTargets(false, false);

            if (SettingsSave.Instance.SelectHotkeysSnapCamera)
            {
                GameCamera.Instance.InstantFocusOnTargetLocation(idleVillagers[iNextVillagersIndex].GetCenterPosition(), false, false, false);
            }

            // The index is advanced after use, so the next press picks the following villager.
            iNextVillagersIndex++;
            
            // Since we have selected an idle villager, we are obviously not currently issueing any move commands
            this._issuingPatrolMoveCommand = false;
            // All three move flags are cleared together so no pending patrol, repair or attack
            // move mode outlives the new selection.
            this._issuingRepairMoveCommand = false;
            this._issuingAttackMoveCommand = false;
        }
    }

    /// <summary>
    /// Selects all villagers that are currently idle
    /// </summary>
    public void SelectAllIdleVillagers()
    {
        // Skipped while the pause window is open, as are the other hotkey selections.
        if (PauseWindow.Instance != null && PauseWindow.Instance.IsActive) {
            return;
        }

        var idleVillagers = this.GetIdlingVillagers();
        if (idleVillagers.Count < 1) {
            return;
        }

        // Every idle villager is staged in oMouseOverTargets and committed together further down.
        this.oMouseOverTargets.Clear();
        foreach(var villager in idleVillagers)
        {
            this.oMouseOverTargets.Add(villager);
        }

        // check if this call is a double click(ish) and we should perform a snap.
        bool snap = Time.time - this._lastAllIdleSelectionTime < this._maxTimeBetweenPressedToFocus
                    || Time.frameCount - this._lastAllIdleSelectionFrame < this._maxFramesBetweenPressedToFocus;

        // Snap
        if(snap && idleVillagers.Count > 0)
        {
            // On a quick second press the camera jumps to the average position of the largest
            // group of idle villagers, found the same way as for military units.
            var groupsSeperated = SplitInGroups(idleVillagers.Select(x => x.gameObject).ToArray(), 5f);

            int biggestFoundCount = 0;
            List<GameObject> biggestFound = null;
            foreach(var group in groupsSeperated)
            {
                if(group.Count > biggestFoundCount)
                {
                    biggestFoundCount = group.Count;
                    biggestFound = group;
                }
            }

            if(biggestFound == null)
            {
                Debug.LogError("Something went wrong when finding the biggest group in SelectAllMilitaryUnits");
                return;
            }

            Vector3 avgPos = Vector3.zero;
            foreach(var go in biggestFound)
            {
                avgPos += go.transform.position;
            }
            avgPos /= (float)biggestFoundCount;

            GameCamera.Instance.InstantFocusOnTargetLocation(avgPos, true, false, false);
        }

        // Selection happens after the camera move; an empty group list returns before this, so
        // nothing is selected in that case.
        this.SelectAllMouseOverTargets(false, false);

        this._lastAllIdleSelectionTime = Time.time;
        this._lastAllIdleSelectionFrame = Time.frameCount;
    }

    /// <summary>
    /// Selects all villagers that are currently idle in one group, one by one groupwise
    /// </summary>
    private void SelectNextIdleVillagerGroup()
    {
        if (PauseWindow.Instance != null && PauseWindow.Instance.IsActive) {
            return;
        }

        // Camera snapping here depends only on the player setting, not on a double press.
        bool snap = SettingsSave.Instance.SelectHotkeysSnapCamera;

        var idleVillagers = this.GetIdlingVillagers();
        if (idleVillagers.Count < 1) {
            return;
        }

        // Groups are recomputed from the current idle villagers on every call and stored, each
        // GameObject mapped back to its BaseEntity.
        this._savedIdleVillagersGroups = SplitInGroups(idleVillagers.Select(x => x.gameObject).ToArray(), 7).Select(
            x => x.Select(y => (BaseEntity)y.GetComponent(typeof(BaseEntity))).ToList()).ToList();

        // The counter is incremented before the modulo, so each call moves one group on; with 3
        // groups a counter of 4 becomes 5 and picks group 2.
        var groupToSelect = this._savedIdleVillagersGroups[((++_idleVillagerGroupSelected) % this._savedIdleVillagersGroups.Count)];

        this.oMouseOverTargets.Clear();

        // Snap
        Vector3 avgPos = Vector3.zero;
        foreach(var entity in groupToSelect) 
        {
            avgPos += entity.transform.position;
            this.oMouseOverTargets.Add(entity);
        }
        // The average is taken over the chosen group; for two villagers at x 2 and 4 it is x 3.
        avgPos /= groupToSelect.Count;

        if(snap && groupToSelect.Count > 0)
        {
            GameCamera.Instance.InstantFocusOnTargetLocation(avgPos, true, false, false);
        }

        this.SelectAllMouseOverTargets(false, false);

        // Only the time stamp is written here; the frame stamp used by SelectAllIdleVillagers is
        // left as it was.
        this._lastAllIdleSelectionTime = Time.time;
    }
}
