/*
 * Runs the local human player's per-frame loop and its immediate-mode GUI in a networked strategy
 * match. Update reads input and match state each frame. It detects loss by having no buildings,
 * handles team flares, selection hotkeys, deletion and camera tracking, and tracks supply-cap and
 * footstep-sound state. OnGUI draws the pause-time cheat panel, whose cursor light Update then
 * moves along the terrain, and draws the drag-selection rectangle that Update's click handling
 * starts and clears through vDragSelectStartPoint. The rest are end-of-match paths: server-only
 * methods decide victory or defeat and fan out Photon RPC wrappers, and the PUN RPC handlers then
 * show sounds, achievements and windows on each client.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UnityEngine.Events;
using UnityEngine.Analytics;
using Photon.Pun;

public partial class HumanPlayer : WarpartyPlayer
{
    #region Native unity functions
    protected override void Update()
    {
        base.Update();

        // Only the local player's object drives input and UI, and nothing runs before the level
        // state exists or while a restart is in progress.
        if (!isLocalPlayer || LevelGameState.Instance == null || WarpartyPUNGameSettingsManager.Instance.IsRestarting)
            return;

        #region Cheat Code
        if (Data.allowCheating)
        {
            // The cursor light is created by the cheat panel in OnGUI. Here it follows the terrain
            // point under the cursor, and it stays still when the ray hits no terrain.
            if (_lightIsActive && _lightCursorObject)
            {
                Ray ray = GameCamera.MainCamera.ScreenPointToRay(GetCursorPos());
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, Mathf.Infinity, Utility.RayCastOnlyTerrain))
                {
                    _lightCursorObject.transform.position = hit.point;
                }
            }
        }
        #endregion

        DrawSequenceLinesForSelected();

        //Hide UI on for Spectators but allow them to see the errors if they happen
        if (IsObserver)
        {
            // IsHidden latches, so the observer UI is hidden only on the first frame rather than
            // every frame.
            if (!IsHidden)
            {
                HideUIForObserver();
                playerUI.ToggleVisibility(true);
                IsHidden = true;
            }
        }
        else if (!_isRestarting)
        {
            if ((eCurrentVictoryState == VictoryState.VS_Playing))
            {
                // This one-way latch keeps the no-buildings check below from firing before the
                // player has ever owned a construction ability. Once any such component has
                // existed, owning zero buildings surrenders the player, unless a campaign
                // objective manager exists and says otherwise.
                if (_hadConstructionAbilities == false)
                {
                    if (LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityConstructionAbilityCollectionComponent>(this).Count > 0)
                        _hadConstructionAbilities = true;
                }
                if (_hadConstructionAbilities == true)
                {
                    if (LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityBuildingComponent>(this).Count == 0)
                    {
                        //V - Ignoring any and all player settings on the best way to lose game

                        // campaign mode should just send a message back to the map when this happens and we go from there, the campaign will then tell us to unload the map and reload it with the right setup
                        if (CampaignObjectiveManager.Instance == null || CampaignObjectiveManager.Instance.PlayerLoseWithoutBuildings)
                            CmdSurrender();
                    }
                }
            }
        }

        // Non-observers who are no longer playing lose input and skip the rest of the frame.
        // Observers carry on, so they can still move the camera and view the match.
        if (eCurrentVictoryState != VictoryState.VS_Playing && !IsObserver)
        {
            InputController.Instance.AllowInput = false;
            return;
        }

        if (InputController.Instance.GetButtonUp("Pause") || Input.GetKeyDown(KeyCode.Escape))
        {
            // Because of the return above, only an observer in a state other than playing or
            // spectating reaches this call.
            if (eCurrentVictoryState != VictoryState.VS_Playing && eCurrentVictoryState != VictoryState.VS_Spectating)
            {
                SetUsingPowerAbilityValues();
                ToggleOptionsMenu();
            }
        }

        if (!GameCamera.Instance || GameCamera.Instance.Disabled)
            return;

        // On a resolution change every entity UI rebuilds its materials once, and then the new
        // size is stored so this runs only again after the next change.
        if (_screenSize.x != Screen.width || _screenSize.y != Screen.height)
        {
            var allEntityUIs = LevelCollectionManager.Instance.GetAllComponents<EntityUIComponent>();
            foreach (var eachUI in allEntityUIs)
            {
                eachUI.RefreshMaterials();
            }
            _screenSize = new Vector2(Screen.width, Screen.height);
        }

        if (InputEnabled && !WindowManager.Instance.isPauseWindowVisible && eCurrentVictoryState == VictoryState.VS_Playing)
            UpdateCursor();

        if (InputEnabled)
            HandlePauseWindow();

        #region Attack Walk / Repair Walk
        // Flare flow: a pending flare is cancelled by the move/attack button, or placed by the
        // select button. The point comes from the minimap when the cursor is over UI, otherwise
        // from a terrain raycast.
        if (!IsObserver && FlareClicked)
        {
            if (InputController.Instance.GetButtonDown("MoveInteractAttack"))
            {
                //They triggered the Flare command but then previewed to another command, this is likely a mistake and will not be used until they re-do the Flare command
                FlareClicked = false;
            }
            else if (InputController.Instance.GetButtonDown("SelectBuildSkill"))
            {
                Vector3 FlareLocation = Vector3.zero;
                if (IsHoveringUI)
                {
                    FlareLocation = GameCamera.Instance.oMinimapHandler.GetWorldSpaceMinimapPosition();
                    GameCamera.Instance.oMinimapHandler.ShowFlareOnMiniMap(FlareLocation, true);
                }
                else
                {
                    RaycastHit hit;
                    Ray ray = GameCamera.MainCamera.ScreenPointToRay(GetCursorPos());
                    if (Physics.Raycast(ray, out hit, WarpartySettings.fRayCastDistance, Utility.RayCastOnlyTerrain))
                    {
                        FlareLocation = hit.point;
                    }
                }
                // Vector3.zero serves as "no location found": a minimap miss or a raycast miss
                // cancels the flare and ends the frame.
                if (FlareLocation == Vector3.zero)
                {
                    FlareClicked = false;
                    return;
                }
                // The client sends a command so the server can relay the flare. The server sends
                // the team RPC itself.
                if (isClient && isLocalPlayer)
                {
                    CmdShowFlareForTeam(FlareLocation, iTeamID);
                }
                if (isServer)
                {
                    RpcShowFlareForTeam(FlareLocation, iTeamID);
                }
                FlareClicked = false;
                return;
            }
        }
        else if (InputEnabled)
        {
            // World input is handled when the cursor is off the UI. Hovering the minimap still
            // counts as world input.
            if (!IsHoveringUI || GameCamera.Instance.oMinimapHandler.bMouseIsOnMap)
            {
                if (!WindowManager.Instance.isPauseWindowVisible && eCurrentVictoryState == VictoryState.VS_Playing)
                    HandleInput();
            }
        }
        #endregion

        if (InputEnabled)
        {
            if (!IsObserver)
            {
                // A zero vDragSelectStartPoint means no drag-selection is in progress, so these
                // hotkeys are ignored mid-drag.
                if ((vDragSelectStartPoint == Vector3.zero) && InputController.Instance.GetButtonDown("SelectAllUnits"))
                {
                    SetUsingPowerAbilityValues();
                    SelectAllEntitiesOnScreen();
                }

                if ((vDragSelectStartPoint == Vector3.zero) && InputController.Instance.GetButtonDown("SelectAllMilitaryUnits"))
                {
                    SetUsingPowerAbilityValues();
                    SelectAllMilitaryUnits();
                }

                HandleFindBuildingAction();
            }

            if ((vDragSelectStartPoint == Vector3.zero) && InputController.Instance.GetButtonDown("TrackCamera") && oSelected.Count > 0)
            {
                SetUsingPowerAbilityValues();
                GameCamera.Instance.ToggleFollowUnits();
            }

            // With hold-to-lock enabled, releasing the track key stops following units. Pressing
            // it toggles following through the branch above.
            if (SettingsSave.Instance.HoldToLockCamera)
            {
                if (GameCamera.Instance.bCameraIsFollowingUnits && InputController.Instance.GetButtonUp("TrackCamera"))
                    GameCamera.Instance.StartFollowingUnits(false);

            }

            HandleAllGroupingActions();
        }

        // Releasing the sequence key ends whichever chained order mode is active: it clears
        // construction placement or drops the pending attack, repair or patrol move flag.
        if (!IsObserver && InputController.Instance.GetButtonUp("SequenceCommand"))
        {
            SetUsingPowerAbilityValues();

            if (eCurrentInputState == EInputState.inputState_Constructing)
                oConstructionManager.ClearConstruction();
            if (eCurrentInputState == EInputState.inputState_AttackMove)
                _issuingAttackMoveCommand = false;
            if (eCurrentInputState == EInputState.inputState_Repair)
                _issuingRepairMoveCommand = false;
            if (eCurrentInputState == EInputState.inputState_PatrolMove)
                _issuingPatrolMoveCommand = false;
        }

        // Observers get the camera re-enabled every frame. A move/attack click on the minimap
        // jumps the camera there and ends the frame before HandleInput runs.
        if (IsObserver)
        {
            GameCamera.Instance.Disabled = false;

            if (InputController.Instance.GetButtonDown("MoveInteractAttack"))
            {
                if (GameCamera.Instance.oMinimapHandler.bMouseIsOnMap && GameCamera.Instance.oMinimapHandler.bMouseIsOnMap)
                {                    
                    GameCamera.Instance.SetPositionViaMinimap(GameCamera.Instance.oMinimapHandler.GetWorldSpaceMinimapPosition(), true, true);
                    return;
                }
            }

            HandleInput();
        }

        else if (InputController.Instance.GetButtonDown("KillUnit") && oSelected.Count > 0)
        {
            //Open Confirm Dialog Window
            if (SettingsSave.Instance.ShowDeleteMessage)
            {
                // Chat input is ignored while the confirm window is open. Cancel restores it, and
                // confirm restores it through DeleteSelected's delayed coroutine.
                _chatManager.IgnoreChate(true);
                new MessageWindow(
                    Language.Get("DELETE_WARNING_MESSAGE"),
                    Language.Get("YES_CONFIRM"),
                    Language.Get("CANCEL_CONFIRM"),
                    new UnityAction(delegate { DeleteSelected(); }),
                    delegate
                    {
                        WindowManager.Instance.CloseSecondaryWindow();
                        _chatManager.IgnoreChate(false);
                    },
                    0f,
                    true);
            }
            else
                DeleteSelected();
        }

        // The select button's release is skipped while a power or ability is in use. Otherwise it
        // finishes the click or drag and clears the drag start, which ends the rectangle drawn in
        // OnGUI.
        if (!IsUsingPowerOrAbility() && InputController.Instance.GetButtonUp("SelectBuildSkill"))
        {
            HandleLeftClickUp();

            if (fTimeLeftMouseIsDown > 0.0f)
                fTimeLeftMouseIsDown = 0.0f;
            vDragSelectStartPoint = Vector3.zero;
        }

        if (Data.allowCheating)
            HandleCheatCodes();

        //update when we cap or un-cap supply
        if (this.EndGameStatsManager.GetSupplyCapped() == false && oPopManager.CurrentPopulationCost >= oPopManager.currentPopulationCap && oPopManager.currentPopulationCap != oPopManager.MaxPopulationCap && oPopManager.currentPopulationCap > 0)
        {
            this.EndGameStatsManager.SetSupplyCapped(true);
        }
        else if (this.EndGameStatsManager.GetSupplyCapped() == true && oPopManager.CurrentPopulationCost < oPopManager.currentPopulationCap && oPopManager.currentPopulationCap > 0)
        {
            this.EndGameStatsManager.SetSupplyCapped(false);
        }

        //HACK: this is just a test to see how performance works looking for the entity that has priority for changing footsteps with the highest priority
        if (isLocalPlayer)
        {
            // Picks the selected entity with the numerically lowest footstep priority, starting
            // from int.MaxValue. For example, priorities 3 and 1 choose the entity with 1. It
            // stays null when nothing selected uses footsteps, and the result is written to the
            // shared static each frame.
            int highestFootstepPriority = int.MaxValue;
            EntityAnimatorEventHandler highestfootstepPriorityEntity = null;
            foreach (BaseEntity entity in oSelected)
            {
                if (entity.HasAnimatorHandler && entity.AnimatorHandler.useFootstep && highestFootstepPriority > entity.AnimatorHandler.footstepDescription.footstepPriority)
                {
                    highestFootstepPriority = entity.AnimatorHandler.footstepDescription.footstepPriority;
                    highestfootstepPriorityEntity = entity.AnimatorHandler;
                }
            }
            EntityAnimatorEventHandler.highestFootstepSoundPriority = highestfootstepPriorityEntity;
        }
    }
    #endregion

    #region Utility

    public void DeleteSelected()
    {
        SetUsingPowerAbilityValues();

        // Walks the selection backwards, so the remaining indices stay valid if oSelected shrinks
        // while commands are issued. Only units owned by the local player are sent for deletion,
        // unless god mode is on.
        for (int iUnit = oSelected.Count - 1; iUnit >= 0; iUnit--)
        {
            if (oSelected[iUnit].GetOwner() == Local || bGodmode)
                CmdDeleteSelectedUnits(oSelected[iUnit].gameObject);
        }

        // Restores chat input 0.5 seconds later, undoing the IgnoreChate(true) set when the delete
        // confirmation opened.
        this.StartCoroutine(WaitBeforeChat());
    }

    IEnumerator WaitBeforeChat()
    {
        yield return new WaitForSeconds(0.5f);
        _chatManager.IgnoreChate(false);
    }

    public void ToggleOptionsMenu()
    {
        // A set closedWithEscape flag is consumed once: the call clears it and returns without
        // opening the score window.
        if (ScoreWindow.Instance != null && ScoreWindow.Instance.closedWithEscape == true)
        {
            ScoreWindow.Instance.closedWithEscape = false;
            return;
        }

        if (!WindowManager.Instance.isSecondaryWindowVisible)
        {
            WindowManager.Instance.OpenSecondaryWindow(
                OpenScoreWindow(_endGameResult, ScoreWindow.ScoreWindowState.SCORE_STATE)
                );
        }
    }

    public void CleanUpWhenDisconnected()
    {
        // Disconnect cleanup is server-only. Other callers only log a warning.
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call CleanUpWhenDisconnected on a non-master client");
            return;
        }

        //Track the current players disconnecting
        if (!GameState.campaignMode)
            UnityAnalyticsDataManager.Instance.SendDisconnectData();

        CmdCleanUpOnLeaveGame(true);
    }

    #endregion
    #region OnGUI
    void OnGUI()
    {
        if (!isLocalPlayer)
            return;

        // The cheat panel is drawn only while paused with cheats allowed. Rows are 300x25 at x 50,
        // and each row moves buttonRect down by buttonHeight.
        if (WindowManager.Instance.isPauseWindowVisible && Data.allowCheating)
        {
            Rect buttonRect = new Rect(50, 50, 300, 25);
            float buttonHeight = 25;

            if (GUI.Button(buttonRect, Cheats.SilhouettesEnabled ? "Disable Silhouette" : "Enable Silhouette"))
            {
                Cheats.ToggleSilhouette(!Cheats.SilhouettesEnabled);
            }

            buttonRect.y += buttonHeight;

            // Toggling the cursor also toggles the cursor light. The short-circuit means the
            // highlight button isn't drawn on that frame.
            bool cursorWasToggled = false;
            if (GUI.Button(buttonRect, Cursor.visible ? "Hide Cursor" : "Show Cursor"))
            {
                cursorWasToggled = true;
                Cursor.visible = !Cursor.visible;
            }

            buttonRect.y += buttonHeight;

            if (cursorWasToggled || GUI.Button(buttonRect, _lightIsActive ? "Hide Cursor Highlight" : "Show Cursor Highlight"))
            {
                _lightIsActive = !_lightIsActive;

                // The light object is created lazily on first use with 1.5 times its default
                // intensity, and then only shown or hidden. Update moves it while it is active.
                if (!_lightCursorObject)
                {
                    _lightCursorObject = new GameObject();
                    _lightCursorObject.AddComponent<Light>();
                    _lightCursorObject.GetComponent<Light>().intensity *= 1.5f;
                }
                _lightCursorObject.SetActive(_lightIsActive);
            }

            buttonRect.y += buttonHeight;

            if (GUI.Button(buttonRect, Power.ShowPowerCircle ? "Hide Power Circle" : "Show Power Circle"))
            {
                Power.ShowPowerCircle = !Power.ShowPowerCircle;
            }

            buttonRect.y += buttonHeight;


            if (GUI.Button(buttonRect, Power.PowerUsageAtAnyRange ? "Power usage normal" : "Power usage anywhere"))
            {
                Power.PowerUsageAtAnyRange = !Power.PowerUsageAtAnyRange;
            }

            buttonRect.y += buttonHeight;

            if (GameCamera.Instance)
            {
                if (GUI.Button(buttonRect, GameCamera.Instance.DoFEnabled ? "DisableDoF" : "Enable DoF"))
                {
                    GameCamera.Instance.DoFEnabled = !GameCamera.Instance.DoFEnabled;
                }
            }

            buttonRect.y += buttonHeight;

            // Focal controls appear only while depth of field is on. The focal-distance slider (0
            // to 300) appears only in manual mode, and the aperture (0 to 3) and focal length (0
            // to 300) sliders always appear while it is on.
            if (GameCamera.Instance && GameCamera.Instance.DoFEnabled)
            {
                if (GUI.Button(buttonRect, GameCamera.Instance.manualDoFDistance ? "Auto focal distance" : "Manual focal distance"))
                {
                    GameCamera.Instance.manualDoFDistance = !GameCamera.Instance.manualDoFDistance;
                }

                buttonRect.y += buttonHeight;

                if (GameCamera.Instance.manualDoFDistance)
                {
                    GUI.Label(buttonRect, "Focal distance: " + GameCamera.Instance.dofFocalDistance);
                    buttonRect.y += buttonHeight;

                    GameCamera.Instance.dofFocalDistance = GUI.HorizontalSlider(buttonRect, GameCamera.Instance.dofFocalDistance, 0, 300);
                    buttonRect.y += buttonHeight;
                }

                GUI.Label(buttonRect, "Aperture: " + GameCamera.Instance.dofAperture);
                buttonRect.y += buttonHeight;
                GameCamera.Instance.dofAperture = GUI.HorizontalSlider(buttonRect, GameCamera.Instance.dofAperture, 0, 3);
                buttonRect.y += buttonHeight;

                GUI.Label(buttonRect, "Focal length: " + GameCamera.Instance.dofFocalLength);
                buttonRect.y += buttonHeight;
                GameCamera.Instance.dofFocalLength = GUI.HorizontalSlider(buttonRect, GameCamera.Instance.dofFocalLength, 0, 300);
                buttonRect.y += buttonHeight;

            }

            GUI.Label(buttonRect, "FlySpeed:");
            buttonRect.x += 80;

            // "INIT" marks an unloaded field: the first draw fills it from the camera's fly speed.
            if (_freecamSpeedValue.Equals("INIT"))
            {
                _freecamSpeedValue = GameCamera.Instance.GetFlySpeed().ToString();
            }
            _freecamSpeedValue = GUI.TextField(buttonRect, _freecamSpeedValue);

            float testingVariableToBeDeleted;
            // Each frame valid text is applied at once, e.g. "2.5" sets fly speed 2.5. Unparsable
            // text such as "abc" or an empty field is immediately replaced with the current speed.
            if (float.TryParse(_freecamSpeedValue, out testingVariableToBeDeleted))
            {
                GameCamera.Instance.SetFlySpeed(testingVariableToBeDeleted);
            }
            else
            {
                _freecamSpeedValue = GameCamera.Instance.GetFlySpeed().ToString();
            }

            buttonRect.x -= 80;
            buttonRect.y += buttonHeight;

            GUI.Label(buttonRect, "Gamespeed:");
            buttonRect.x += 80;

            // Same pattern as the fly-speed field: "INIT" loads CurrentTimeScale, parsable input
            // is applied and anything else reverts.
            if (_timeScaleValue.Equals("INIT"))
            {
                _timeScaleValue = CurrentTimeScale.ToString();
            }
            _timeScaleValue = GUI.TextField(buttonRect, _timeScaleValue);

            float setVariable;
            if (float.TryParse(_timeScaleValue, out setVariable))
            {
                CurrentTimeScale = setVariable;
            }
            else
            {
                _timeScaleValue = CurrentTimeScale.ToString();
            }

            buttonRect.x -= 80;
            buttonRect.y += buttonHeight;

            GUI.Label(buttonRect, "Tourist Mode enabled: " + Local.TouristMode);
            buttonRect.y += buttonHeight;

            GUI.Label(buttonRect, "God Mode enabled: " + Local.bGodmode);
            buttonRect.y += buttonHeight;

            // A second column anchored 300 pixels from the right edge lists the cheat hotkeys in
            // black. The previous GUI color is restored after the last label.
            buttonRect = new Rect(Screen.width - 300, 50, 300, 25);

            Color prevColor = GUI.color;
            GUI.color = Color.black;

            GUI.Label(buttonRect, "0: Toggle God Mode");
            buttonRect.y += buttonHeight;

            GUI.Label(buttonRect, "1: Move Selected targets to location");
            buttonRect.y += buttonHeight;

            GUI.Label(buttonRect, "3: Toggle Fog Of War");
            buttonRect.y += buttonHeight;

            GUI.Label(buttonRect, "4: Toggle the UI rendering");
            buttonRect.y += buttonHeight;

            GUI.Label(buttonRect, "5: Toggle Tourist Mode");
            buttonRect.y += buttonHeight;

            GUI.Label(buttonRect, "6: Capture Screenshot");
            buttonRect.y += buttonHeight;

            GUI.Label(buttonRect, "Left-Shift + 6: Capture 4K Screenshot");
            buttonRect.y += buttonHeight;

            GUI.Label(buttonRect, "7: Enable Free Camera");
            buttonRect.y += buttonHeight;

            GUI.Label(buttonRect, "8: Add 50 Food,Crystals & Power");
            buttonRect.y += buttonHeight;

            GUI.Label(buttonRect, "9: Damage the mouseover target");
            buttonRect.y += buttonHeight;

            GUI.Label(buttonRect, "*: Open Entity Editor Window");
            buttonRect.y += buttonHeight;

            GUI.Label(buttonRect, "+: Set Game Speed To 0 / 1");
            buttonRect.y += buttonHeight;

            GUI.Label(buttonRect, "Page Down: Decrease Game Speed");
            buttonRect.y += buttonHeight;

            GUI.Label(buttonRect, "Page Up: Increase Game Speed");
            buttonRect.y += buttonHeight;

            GUI.Label(buttonRect, "right-Ctrl + Delete: Clear logs in console window");
            buttonRect.y += buttonHeight;

            GUI.Label(buttonRect, "right-Ctrl + M: Toggle Slow Motion");
            buttonRect.y += buttonHeight;

            GUI.Label(buttonRect, "- : Toggle Damage Labels");
            GUI.color = prevColor;
        }

        // With HIDE_GUI_DEBUG set, GUI color becomes fully transparent, so the selection rectangle
        // below is drawn invisibly.
        GUI.color = Master.HIDE_GUI_DEBUG ? Color.clear : Color.white;

        // The selection rectangle is hidden during cutscene dialog, outside playing or spectating,
        // and while paused.
        if (!CampaignDialog.IsPlayingCutsceneDialog)
        {
            if (eCurrentVictoryState == VictoryState.VS_Playing || eCurrentVictoryState == VictoryState.VS_Spectating)
            {
                if (!WindowManager.Instance.isPauseWindowVisible)
                {
                    DrawSelectionArea();
                }
            }
        }
    }

    /// <summary>
    /// Draws the selection area for the player's input if it exists.
    /// </summary>
    private void DrawSelectionArea()
    {
        // A rectangle is drawn only while a drag is active and the cursor differs from the start
        // in both x and y, so zero-width or zero-height drags draw nothing.
        if (!(vDragSelectStartPoint == Vector3.zero))
        {
            if (vDragSelectStartPoint.x != GetCursorPos().x)
            {
                if (vDragSelectStartPoint.y != GetCursorPos().y)
                {
                    Vector2 topLeft, topRight, bottomLeft, bottomRight;
                    GetDrawingLocations(out topLeft, out topRight, out bottomLeft, out bottomRight);

                    // Line width and color come from local game settings.
                    float fLineWidth = Data.LocalGameSettings.fSelectLineWidth;
                    Color cLineColor = Data.LocalGameSettings.cSelectionLineColor;

                    DrawingLine.DrawLine(topLeft, topRight, cLineColor, fLineWidth);
                    DrawingLine.DrawLine(topRight, bottomRight, cLineColor, fLineWidth);
                    DrawingLine.DrawLine(bottomLeft, bottomRight, cLineColor, fLineWidth);
                    DrawingLine.DrawLine(topLeft, bottomLeft, cLineColor, fLineWidth);
                }
            }
        }
    }

    /// <summary>
    /// Gathers the vectors of the points and populates the out parameters accordingly.
    /// </summary>
    /// <param name="topLeft">Out Vector2 representing the top left location.</param>
    /// <param name="topRight">Out Vector2 representing the top right location.</param>
    /// <param name="bottomLeft">Out Vector2 representing the bottom left location.</param>
    /// <param name="bottomRight">Out Vector2 representing the bottom right location.</param>
    private void GetDrawingLocations(out Vector2 topLeft, out Vector2 topRight, out Vector2 bottomLeft, out Vector2 bottomRight)
    {
        // Y is flipped with Screen.height - y to turn bottom-origin screen positions into
        // top-origin GUI positions, while x is used as is. Example with height 1080, start (100,
        // 900) and cursor (400, 600): topLeft (100, 480), topRight (400, 480), bottomLeft (100,
        // 180), bottomRight (400, 180).
        topLeft.x = vDragSelectStartPoint.x;
        topLeft.y = Screen.height - GetCursorPos().y;

        topRight.x = GetCursorPos().x;
        topRight.y = Screen.height - GetCursorPos().y;

        bottomLeft.x = vDragSelectStartPoint.x;
        bottomLeft.y = Screen.height - vDragSelectStartPoint.y;

        bottomRight.x = GetCursorPos().x;
        bottomRight.y = Screen.height - vDragSelectStartPoint.y;
    }
    #endregion
    #region Override methods
    protected override void OnDestroy()
    {
        // Base cleanup runs first, then the static node-cluster and grid state is cleared so the
        // next level starts empty.
        base.OnDestroy();

        if (verboseLogging)
            Debug.Log("Player OnDestroy()");

        DummyUIComponent.GatherNodeClusters.Clear();
        GridSystem.CleanUpGridSystem();

        // The in-game menus are deactivated so they don't persist after the player object is gone.
        UIManager.Instance.ActivateMenu("DialogWindowCutscene", false);
        UIManager.Instance.ActivateMenu("DialogWindowStandard", false);
        UIManager.Instance.ActivateMenu("ObjectivesWindow", false);
        UIManager.Instance.ActivateMenu("PlayerUI", false);

        // Unregisters from the room manager only if registration happened.
        if (Registered)
            WarpartyPUNRoomManager.UnregisterGamePlayer(this);

        // Every AlertMessage in the scene is destroyed, not only those raised for this player.
        foreach (AlertMessage message in GameObject.FindObjectsOfType(typeof(AlertMessage)))
            Destroy(message.gameObject);

        if (playerUI != null)
        {
            playerUI.Close();
            playerUI = null;
        }

        if (_chatManager && isClient)
            _chatManager.CleanupChat();

        // The end-time cache is reset so the next match fetches it again.
        _endTime = string.Empty;
        _endTimeGot = false;

        SetUsingPowerAbilityValues();
    }
    #endregion

    //V - Calls PUNCmdSetNewTeam which is run on the server and RPCs the client with the new team.
    /// <summary>
    /// Call to send off the new team to the server and have the Player object RPC the Client with the new team.
    /// </summary>
    private void CmdSetNewTeam(byte newteam)
    {
        // Sends the team change to the server through the PUN command wrapper, which runs
        // PUNCmdSetNewTeam.
        Command("PUNCmdSetNewTeam", newteam);
    }

    /// <summary>
    /// Applies the new team to the player and to every entity the player owns.
    /// </summary>
    [PunRPC]
    protected void PUNCmdSetNewTeam(byte newteam)
    {
        // Each owned entity's team is its team setting offset by the player's team. For example, a
        // setting cast to 1 with team 3 gives 4. The byte cast truncates, so sums past 255 wrap
        // around.
        iTeamID = newteam;

        foreach (BaseEntity entity in LevelCollectionManager.Instance.GetPlayerEntities(this))
        {
            entity.iTeamID = (byte)((byte)entity.eTeamSetting + iTeamID);
        }
    }

    #region Get/Set Variables
    //V Establishes that the player is the winner.
    public void MarkThisPlayerWinner()
    {
        // Victory is decided on the server only. Other callers only log a warning.
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call MarkThisPlayerWinner on a non-master client");
            return;
        }

        Debug.Log("Marking this player as the winner");

        this.eCurrentVictoryState = VictoryState.VS_Won;

        foreach (WarpartyPlayer player in WarpartyPlayer.AllGamePlayers)
        {
            HumanPlayer humanPlayer = player.GetComponent<HumanPlayer>();

            // Players without a HumanPlayer component are skipped.
            if (humanPlayer == null)
                continue;

            // Teammates of the winner, including this player, are marked won. Every other human
            // player is marked lost, except those already disconnected.
            if (player.iTeamID == this.iTeamID)
            {
                humanPlayer.eCurrentVictoryState = VictoryState.VS_Won;
                humanPlayer.RpcShowPlayerWinMessage();
            }
            else 
            {
                if (humanPlayer.eCurrentVictoryState == VictoryState.VS_Disconnected)
                    continue; //don't mark them as defeated, leave as disconnected (necessary for survival)

                humanPlayer.eCurrentVictoryState = VictoryState.VS_Lost;
                humanPlayer.RpcShowPlayerLossMessage();
            }
        }

        // Spectators get the neutral finished message instead of a win or loss.
        foreach (HumanPlayer player in WarpartyPlayer.AllHumanSpectators)
        {
            player.RpcShowSpectatorMessage();
        }
    }

    //V - Gets called from somewhere that is not critical, no need to worry about calling DecreaseOwnedPlayersByOne.
    //        Just setting the player as defeated. Which disconnects them from the game and player but not the lobby.
    public override void HasBeenDefeated(bool loading = false)
    {
        //V - Moved code to retain clarity.
        SetDefeated(loading);
    }

    //V - Ensuring that SetDefeated is being called on the master client.
    //        Checking that there is no specific reason for them to be disconnecting
    //        Checking if they have 0 Buildings (Default)
    protected override void SetDefeated(bool loading = false)
    {
        // Server-only. The base class records defeat, and the loss RPC is skipped while loading.
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call SetDefeated on a non-master client");
            return;
        }

        base.SetDefeated();

        if (!loading)
        {
            RpcShowPlayerLossMessage();
        }
    }

    //V Establishes that the player is the victor.
    public override void SetVictorious()
    {
        // Server-only. The base records victory, then each client is told through the win RPC.
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call SetVictorious on a non-master client");
            return;
        }

        base.SetVictorious();
        RpcShowPlayerWinMessage();
    }

    #endregion
    #region Statistics and Endgame menu

    public void RpcShowPlayerLossMessage()
    {
        // Runs PUNRpcShowPlayerLossMessage on the clients through the PUN RPC wrapper.
        RPC("PUNRpcShowPlayerLossMessage");
    }

    [PunRPC]
    //V -Client RPC function to tell the player that they have been defeated.
    public void PUNRpcShowPlayerLossMessage()
    {
        //Retain that the player has lost.
        // Check for Achievements
		// For achievements, we don't care about the match result, just whether the game was under a certain length
        if (WarpartyPlayer.Local != null && this == WarpartyPlayer.Local 
            && !_achievementsUpdatedOnGameOver && WarpartyPUNGameSettingsManager.Instance != null 
            && WarpartyPUNGameSettingsManager.Instance.GetCurrentGameTime() >= MINIMUM_GAMETIME_TO_REGISTER_ACHIEVEMENTS)
        {
            _achievementsUpdatedOnGameOver = true; //only do this at the end of the match

            //Check survival achievement
            if (GameState.SurvivalMode)
            {
                //Input is Survival level loss--only want to process achievements at the end of the game (so this is the only place to check)
                if (SurvivalAIPlayer.SurvivalAI != null && SurvivalAIPlayer.SurvivalAI.WaveCounter >= 25)
                {
                    if (LobbySettingsHook.SurvivalDifficulty == SurvivalAIPlayer.SurvivalDifficultyLevels.SDL_Medium || LobbySettingsHook.SurvivalDifficulty == SurvivalAIPlayer.SurvivalDifficultyLevels.SDL_Hard)
                    {
                        if (AchievementManager.Instance != null)
                            AchievementManager.Instance.UnlockAchievement(AchievementManager.AchievementId.SURVIVE_X_WAVES);
                    }
                }
            }
        }

        //Retain the loss only if on the losing team.
        if (WarpartyPlayer.Local != null && this.iTeamID == WarpartyPlayer.Local.iTeamID)
        {
            EffectSoundManager.PlaySound(UnitEntityType.ET_None, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_Defeat, DinoType.DT_None, PowerType.PT_None, GetFactionType());

            //Only modify the states, trigger events, etc. that you want.
            if (isLocalPlayer)
            {
                //Avoid resetting time scale when shutting down maps and starting another match
                if (!IsObserver)
                {
                    //Un-Pause the game
                    Time.timeScale = CurrentTimeScale;

                    //De-Select anything selected
                    DeselectAll();

                    //Set the player interface to not visible
                    if (playerUI != null)
                        playerUI.ToggleVisibility(false);

                    // Elo scores are calculated with false, which marks the local player as not
                    // winning.
                    if (_scoreManager != null)
                        _scoreManager.CalculateEloScores(false);

                    // Campaign defeats show a quit/restart window and return early, so
                    // SetUsingPowerAbilityValues at the end is skipped on that path. Other modes
                    // open the normal defeat window.
                    if (GameState.campaignMode)
                    {
                        if (WindowManager.Instance != null)
                        {
                            //the campaign handles things from here, skip the normal player defeat / victory stuff and just show the window and allow 
                            // the user to either quit or restart this map
                            WindowManager.Instance.OpenWindow(new MessageWindow(Language.Get("YOU_HAVE_BEEN_DEFEATED"), Language.Get("QUIT"), Language.Get("RESTART"), () =>
                            {
                                // Go to the campaign map (we're assuming any pending game states are happening server-side)
                                this.GoToMainMenu();
                            }, () =>
                            {
                                // Start the current campaign level over (again, pending game states dealt with on the server)
                                RestartLevel();
                            }, 0, false));
                            return;
                        }
                    }
                    else
                    {
                        //Open win-lose dialog
                        OpenDefeatedWindow();
                    }
                }
            } 
        }

        SetUsingPowerAbilityValues();
    }

    public void RpcShowSpectatorMessage()
    {
        // Runs PUNRpcShowSpectatorMessage on the clients through the PUN RPC wrapper.
        RPC("PUNRpcShowSpectatorMessage");
    }

    [PunRPC]
    public void PUNRpcShowSpectatorMessage()
    {
        // bWindowOpened makes the finished score window open at most once, and only when no other
        // secondary window is showing. If one is showing, a later call can still open it.
        if (isLocalPlayer && !bWindowOpened)
        {
            if(!WindowManager.Instance.isSecondaryWindowVisible)
            {
                _endGameResult = "GAME_FINISHED";
                WindowManager.Instance.OpenSecondaryWindow(OpenScoreWindow("GAME_FINISHED", ScoreWindow.ScoreWindowState.SCORE_STATE));
                bWindowOpened = true;
            }
		}
    }

    #endregion

    //V - Server function to tell the player that they have won. No real issue here.
    /// <summary>
    /// Method to tell the player that they have won.
    /// </summary>
    public void RpcShowPlayerWinMessage()
    {
        // Runs the PUNRpcShowPlayerWinMessage handler on the clients through the PUN RPC wrapper.
        RPC("PUNRpcShowPlayerWinMessage");
    }
}
