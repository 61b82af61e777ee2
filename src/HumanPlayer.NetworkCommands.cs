using ExitGames.Client.Photon;
using Photon.Pun;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public partial class HumanPlayer : WarpartyPlayer
{
    #region Cheat commands

#if (UNITY_EDITOR || UNITY_STANDALONE_WIN)
    [PunRPC]
    protected void PUNCmdSendVillagerToFinishBuilding(GameObject[] villagers, int RandomQueueId, GameObject villager, bool shiftActive)
    {
        List< EntityAIBehaviourVillager> eligibleVillagers = new List<EntityAIBehaviourVillager>();
        foreach(GameObject i in villagers)
        {
            EntityAIBehaviourVillager villagerAI = i.GetComponent<EntityAIBehaviourVillager>();
            if (villagerAI)
            {
                bool alreadyQueued = false;
                foreach (EntityConstructionAbilityCollectionComponent.ConstructionQueueItem queueItem in villagerAI.oEntity.AbilityCollection.aConstructionqueue)
                {
                    if (queueItem.RandomAssignedId == RandomQueueId)
                    {
                        alreadyQueued = true;
                        break;
                    }
                }
                if (!alreadyQueued)//so we know the villager isn't already buildnig this later
                {
                    eligibleVillagers.Add(villagerAI);
                }
            }
        }
        EntityAIBehaviourVillager sourceVillagerAI = villager.GetComponent<EntityAIBehaviourVillager>();
        EntityConstructionAbilityCollectionComponent.ConstructionQueueItem sourceQueueItem = null;
        foreach (EntityConstructionAbilityCollectionComponent.ConstructionQueueItem queueItem in sourceVillagerAI.oEntity.AbilityCollection.aConstructionqueue)
        {
            if (RandomQueueId == queueItem.RandomAssignedId)
            {
                sourceQueueItem = queueItem;
                break;
            }
        }
        if(sourceQueueItem != null)
        {
            foreach (EntityAIBehaviourVillager eligibleVillager in eligibleVillagers)
            {
                eligibleVillager.oEntity.AbilityCollection.AddToConstructionQueue(sourceQueueItem.oConstrucionAbilityTarget, sourceQueueItem.vTargetLocation, sourceQueueItem.vTargetRotation, shiftActive, sourceQueueItem.RandomAssignedId, null, false, -1);
            }
        }
    }
#endif

    void PrepareAndSendAttackMoveCommandToServer(Ray clickRay)
    {
        PrepareAndSendRightClickToServer(clickRay);
    }
    
    public void RpcFocusCameraOnSpawnMarker(Vector3 targetPosition)
    {
        RPC("PUNRpcFocusCameraOnSpawnMarker", targetPosition);
    }
    
    [PunRPC]
    public void PUNRpcFocusCameraOnSpawnMarker(Vector3 targetPosition)
    {
        if (hasAuthority)
        {
            GameCamera.Instance.InstantFocusOnTargetLocation(targetPosition, true, false, true);
        }
    }

    

#if UNITY_EDITOR || UNITY_STANDALONE_WIN
    public void CmdSetWarpartyBehaviourState(EWarpartyBehaviourState newstate)
    {
        Command("PUNCmdSetWarpartyBehaviourState", newstate);
    }

    [PunRPC]
    public void PUNCmdSetWarpartyBehaviourState(EWarpartyBehaviourState newstate)
    {
        eWarpartyBehaviourState = newstate;
    }
#endif
    public void CmdSetRallyPoint(GameObject building, bool isReset, Vector3 pos, bool isShift)
    {
        Command("PUNCmdSetRallyPoint", building, isReset, pos, isShift);
    }

    /// <summary>
    /// Should run on all clients so we can update the UI correctly for authoritative GameObjects.
    /// Old Rpc Name: RpcSetRallyPoint
    /// </summary>
    /// <param name="building">The GameObject that is being targeted as a rally target.</param>
    /// <param name="isReset">Canceling the existing rally stack.</param>
    /// <param name="pos">The location the marker has been placed.</param>
    /// <param name="isShift">Whether this is appending to an existing sequence.</param>
    [PunRPC]
    protected void PUNCmdSetRallyPoint(GameObject building, bool isReset, Vector3 pos, bool isShift)
    {
        SetRallyPoint(building, isReset, pos, isShift);
    }

    public void CmdSetRallyTarget(GameObject building, bool isReset, GameObject target, bool isShift)
    {
        Command("PUNCmdSetRallyTarget", building, isReset, target, isShift);
    }

    /// <summary>
    /// Should run on all clients so we can update the UI correctly for authoritative GameObjects.
    /// Old Rpc Name: RpcSetRallyTarget
    /// </summary>
    /// <param name="building">The GameObject that is being targeted as a rally target.</param>
    /// <param name="isReset">Canceling the existing rally stack.</param>
    /// <param name="target">The building or unit setting the rally marker.</param>
    /// <param name="isShift">Whether this is appending to an existing sequence.</param>
    [PunRPC]
    protected void PUNCmdSetRallyTarget(GameObject building, bool isReset, GameObject target, bool isShift)
    {
        if (building == null || target == null)
        {
            return;
        }
        SetRallyTarget(building, isReset, target.GetComponent<BaseEntity>(), isShift);
    }
    public override void CastSkill(EntitySkillCollectionComponent oskillCol, string skillName, Vector3 WorldSpaceMousePosition)
    {
        CmdCastSkill(oskillCol.gameObject, skillName, WorldSpaceMousePosition);
    }

    void CmdCastSkill(GameObject oSkillCol, string skillName, Vector3 WorldSpaceMousePosition)
    {
        Command("PUNCmdCastSkill", oSkillCol, skillName, WorldSpaceMousePosition);
    }

    [PunRPC]
    protected void PUNCmdCastSkill(GameObject oSkillCol, string skillName, Vector3 WorldSpaceMousePosition)
    {
        if (oSkillCol == null)
        {
            return;
        }

        EntitySkillCollectionComponent SkillCol = oSkillCol.GetComponent<EntitySkillCollectionComponent>();
        if (SkillCol != null)
        {
            SkillCol.CancelSkill();
            SkillCol.CastSkill(skillName, WorldSpaceMousePosition);
        }
    }

    public void CmdCancelSkillCast(GameObject oSkillCol)
    {
        Command("PUNCmdCancelSkillCast", oSkillCol);
    }

    [PunRPC]
    public void PUNCmdCancelSkillCast(GameObject oSkillCol)
    {
        if (oSkillCol == null)
        {
            return;
        }

        EntitySkillCollectionComponent SkillCol = oSkillCol.GetComponent<EntitySkillCollectionComponent>();
        if (SkillCol != null)
        {
            SkillCol.CancelSkill();
        }
    }

    public void SendTargetPositionToServer(BaseSkill skill, Vector3 vTargetPosition, Vector3 vTargetDirection)
    {
        if (!isClient)
        {
            Debug.LogWarning("Attempted to call SendTargetPositionToServer on a non-client");
            return;
        }
        CmdSendTargetPositionToServer(skill.gameObject, vTargetPosition, vTargetDirection);
    }

    protected void CmdSendTargetPositionToServer(GameObject skill, Vector3 vTargetPosition, Vector3 vTargetDirection)
    {
        Command("PUNCmdSendTargetPositionToServer", skill, vTargetPosition, vTargetDirection);
    }

    [PunRPC]
    protected void PUNCmdSendTargetPositionToServer(GameObject skill, Vector3 vTargetPosition, Vector3 vTargetDirection)
    {
        BaseSkill oBaseSkill = skill.GetComponent<BaseSkill>();
        oBaseSkill.TargetSkill(null, vTargetPosition, vTargetDirection);
    }

    public void SendTargetEntityToServer(BaseSkill skill, BaseEntity target)
    {
        if (!isClient)
        {
            Debug.LogWarning("Attempted to call SendTargetEntityToServer on a non-client");
            return;
        }
        CmdSendTargetEntityToServer(skill.gameObject, target.gameObject);
    }

    protected void CmdSendTargetEntityToServer(GameObject skill, GameObject target)
    {
        Command("PUNCmdSendTargetEntityToServer", skill, target);
    }

    [PunRPC]
    protected void PUNCmdSendTargetEntityToServer(GameObject skill, GameObject target)
    {
        BaseSkill oBaseSkill = skill.GetComponent<BaseSkill>();
        oBaseSkill.TargetSkill(target.GetComponent<BaseEntity>(), Vector3.zero, Vector3.zero);
    }
    public void UpdateCursor()
    {
        if (!isClient)
        {
            Debug.LogWarning("Attempted to call UpdateCursor on a non-client");
            return;
        }
        if (!s_levelHasLoaded)
        {
            return;
        }
        
        if (FlareClicked)
        {
            Master.SetCursor(WarpartySettings.csAttackCursor);
            return;
        }
        if (GameCamera.Instance.bInsideBorderTriggerAreas)
        {
            if (currentScrollType == GameCamera.Instance.eScrollType)
            {
                return;
            }
            else
            {
                switch (GameCamera.Instance.eScrollType)
                {
                    case GameCamera.EScrollType.EST_Up:
                        Master.SetCursor(WarpartySettings.csCameraUpCursor);
                        break;
                    case GameCamera.EScrollType.EST_Down:
                        Master.SetCursor(WarpartySettings.csCameraDownCursor);
                        break;
                    case GameCamera.EScrollType.EST_Left:
                        Master.SetCursor(WarpartySettings.csCameraLeftCursor);
                        break;
                    case GameCamera.EScrollType.EST_Right:
                        Master.SetCursor(WarpartySettings.csCameraRightCursor);
                        break;
                    case GameCamera.EScrollType.EST_UpLeft:
                        Master.SetCursor(WarpartySettings.csCameraUpperLeftCursor);
                        break;
                    case GameCamera.EScrollType.EST_UpRight:
                        Master.SetCursor(WarpartySettings.csCameraUpperRightCursor);
                        break;
                    case GameCamera.EScrollType.EST_DownLeft:
                        Master.SetCursor(WarpartySettings.csCameraBottomLeftCursor);
                        break;
                    case GameCamera.EScrollType.EST_DownRight:
                        Master.SetCursor(WarpartySettings.csCameraBottomRightCursor);
                        break;
                }
                currentScrollType = GameCamera.Instance.eScrollType;
                return;
            }
        }
        else
        {
            currentScrollType = GameCamera.EScrollType.EST_None;
        }
        if (IsHoveringUI && 
            (eCurrentInputState != EInputState.inputState_AttackMove && eCurrentInputState != EInputState.inputState_PatrolMove))
        {
            Master.SetCursor(WarpartySettings.csNormalCursor);
            return;
        }
        CursorSettings setting;
        BaseSkill floatingSkill = (oCurrentSkillCollectionToHandle != null) ? oCurrentSkillCollectionToHandle.oFloatingSkill : null;
        if (floatingSkill != null && floatingSkill.GetCursor(out setting))
        {
            Master.SetCursor(setting);
            return;
        }

        switch (eCurrentInputState)
        {
            case EInputState.inputState_None:
                Master.SetCursor(WarpartySettings.csNormalCursor);
                break;
            case EInputState.inputState_AttackMove:
                Master.SetCursor(WarpartySettings.csAttackMoveCursor);
                break;
            case EInputState.inputState_PatrolMove:
                Master.SetCursor(WarpartySettings.csPatrolCursor);
                break;
            case EInputState.inputState_Constructing:
                Master.SetCursor(WarpartySettings.csBuildCursor);
                break;
            case EInputState.inputState_Repair:
                Master.SetCursor(WarpartySettings.csBuildCursor);
                break;
            case EInputState.inputState_Rebuild:
                Master.SetCursor(WarpartySettings.csBuildCursor);
                break;
            case EInputState.inputState_Skill:
                Master.SetCursor(WarpartySettings.csAttackMoveCursor);
                break;
            case EInputState.inputState_NotValidSkill:
                Master.SetCursor(WarpartySettings.csPatrolCursor);
                break;
            case EInputState.inputState_Attack:
                Master.SetCursor(WarpartySettings.csAttackCursor);
                break;
            case EInputState.inputState_Gather:
                Master.SetCursor(WarpartySettings.csGatherCursor);
                break;
            case EInputState.inputState_HoverOwnedUnit:
                Master.SetCursor(WarpartySettings.csHoverOwnedUnitCursor);
                break;
            case EInputState.inputState_DropOffResources:
                Master.SetCursor(WarpartySettings.csDropOffResourcesCursor);
                break;
            case EInputState.inputState_ActiveAbilityEnemy:
                Master.SetCursor(WarpartySettings.csActiveAbilityEnemy);
                break;
            case EInputState.inputState_ActiveAbilityFriendly:
                Master.SetCursor(WarpartySettings.csActiveAbilityFriendly);
                break;

            default:
                Master.SetCursor(WarpartySettings.csNormalCursor);
                break;
        }
    }

    public void CmdCheatResources()
    {
        Command("PUNCmdCheatResources");
    }

    [PunRPC]
    protected void PUNCmdCheatResources()
    {
        Debug.Log("Cheat Resources - Add 500 food and Crystal: " + playerName);
        oPlayerResources.ChangeFoodAmount(500);
        oPlayerResources.ChangeCrystalAmount(500);
        _powerHandler.CmdSetPowerAmount(_powerHandler.GetPowerAmount() + 500, false);
    }

    public void CmdToggleGodmode()
    {
        Command("PUNCmdToggleGodmode");
    }

    [PunRPC]
    protected void PUNCmdToggleGodmode()
    {
        bGodmode = !bGodmode;
        if (bGodmode)
            Debug.Log("GodMode Activated: " + playerName);
        else
            Debug.Log("GodMode Deactivated: " + playerName);
    }

    public void CmdTeleportMove(Vector3 mousepos, GameObject[] selected)
    {
        Command("PUNCmdTeleportMove", mousepos, selected);
    }

    [PunRPC]
    public void PUNCmdTeleportMove(Vector3 mousepos, GameObject[] selected)
    {
        Debug.Log("TeleportMove: " + playerName);

        BaseEntity be;
        List<GameObject> moves = new List<GameObject>();
        foreach (GameObject g in selected)
        {
            be = g.GetComponent<BaseEntity>();
            if (be.AIBehaviour && be.AIBehaviour.MoveBehaviourAstar != null)
            {
                be.AIBehaviour.MoveBehaviourAstar.Teleport(mousepos);
            }
            else
            {
                be.transform.position = mousepos;
                moves.Add(be.gameObject);
            }
        }
        RpcReceiveMoveForMoveCheat(moves.ToArray(), mousepos);
    }

    protected void RpcReceiveMoveForMoveCheat(GameObject[] receivingEntities, Vector3 hitpos)
    {
        RPC("PUNRpcReceiveMoveForMoveCheat", receivingEntities, hitpos);
    }

    [PunRPC]
    protected void PUNRpcReceiveMoveForMoveCheat(GameObject[] receivingEntities, Vector3 hitpos)
    {
        if (isServer)
        {
            return;
        }
        foreach (GameObject entity in receivingEntities)
        {
            entity.transform.position = hitpos;
        }
    }

    public void CmdTestCommand()
    {
        Command("PUNCmdTestCommand");
    }

    [PunRPC]
    public void PUNCmdTestCommand()
    {
        Debug.Log("CMD - TestMessage");

        RpcTestRPC();
    }

    public void RpcTestRPC()
    {
        RPC("PUNRpcTestRPC");
    }

    [PunRPC]
    public void PUNRpcTestRPC()
    {
        Debug.Log("RPC - TestMessage");
    }

    public void CmdSurrender()
    {
        Command("PUNCmdSurrender");
    }

    [PunRPC]
    public void PUNCmdSurrender()
    {
        MarkThisPlayerDefeated();
    }

    public void CmdTranserPlayerMilitaryUnitsToAlly()
    {
        Command("PUNCmdTranserPlayerMilitaryUnitsToAlly");
    }

    [PunRPC]
    public void PUNCmdTranserPlayerMilitaryUnitsToAlly()
    {
        if (LevelGameState.Instance != null && LevelGameState.Instance.MapManager != null && this != null)
        {
            LevelGameState.Instance.MapManager.TransferPlayerMilitaryUnitsToAlly(AI_PlayerManager.DifficultyLevel.MEDIUM_AI, this, true);
        }
    }

    public void CmdCleanUpOnLeaveGame(bool ShouldSpawnAI)
    {
        Command("PUNCmdCleanUpOnLeaveGame", ShouldSpawnAI);
    }

    [PunRPC]
    public void PUNCmdCleanUpOnLeaveGame(bool ShouldSpawnAI)
    {
        RpcPlayerHasDisconnectedMessage();
        SetDefeated(false);

        // Disconnect Window
        int NumOfActiveHumans = 0;
        foreach (HumanPlayer player in AllHumanPlayers)
        {
            if (player != null && player.eCurrentVictoryState == VictoryState.VS_Playing)
            {
                NumOfActiveHumans++;
            }
        }

        if (NumOfActiveHumans == 1)
        {
            WindowManager.Instance.OpenSecondaryWindow(
                new MessageWindow(Language.Get("QUIT_OR_PLAYER_VS_AI"), 
                Language.Get("CONTINUE"), Language.Get("QUIT"),
                () =>
                {
                    //For Continue
                    GiveAccessToTeamUnits();
                },
                () =>
                {
                    //For Quit
                    EndGameVsAI();
                })
                );
        }
        else if(!WarpartyPUNManager.IsCurrentlyOffline)
        {
            CmdTranserPlayerMilitaryUnitsToAlly();
        }
    }

    private void EndGameVsAI()
    {
        foreach (WarpartyPlayer player in AllGamePlayers)
        {
            if (player != null && player.eCurrentVictoryState == VictoryState.VS_Playing)
            {
                player.SetVictorious();
            }
        }
    }
    private void GiveAccessToTeamUnits()
    {
        CmdTranserPlayerMilitaryUnitsToAlly();
    }

    public void RpcPlayerHasDisconnectedMessage()
    {
        RPC("PUNRpcPlayerHasDisconnectedMessage");
    }

    [PunRPC]
    public void PUNRpcPlayerHasDisconnectedMessage()
    {
        AlertManager.Instance.ShowAlert(AlertManager.AlertType.PlayerDisconnected);
    }

    private void TargetCleanupPlayer(WarpartyPlayer targetPlayer)
    {
        TargetRPC("PUNTargetCleanupPlayer", targetPlayer);
    }

    [PunRPC]
    protected void PUNTargetCleanupPlayer()
    {
        LeaveGame();
    }

    protected void TargetReceiveLatencyTest(WarpartyPlayer targetPlayer, float fTimeStamp)
    {
        TargetRPC("PUNTargetReceiveLatencyTest", targetPlayer, fTimeStamp);
    }

    [PunRPC]
    protected void PUNTargetReceiveLatencyTest(float fTimeStamp)
    {
        fLastTestedMS = 1000f * ((Time.time - fTimeStamp) / 2f);
    }
    #endregion

    void OnClientSceneChanged(NetworkClient client)
    {
        if (verboseLogging)
        {
            Debug.Log("Player OnClientSceneChanged()");
        }

        if (!s_levelHasLoaded && isLocalPlayer)
        {
            // First time Level Loaded//
            StartCoroutine(PostLevelLoadedInit());
        }
    }

    public void LeaveGame()
    {
        ScorePanel.GetScorePanel().ClearPlayerList();
        if (_scoreWindow != null)
        {
            _scoreWindow.Close();
        }
        _chatManager.CleanupChat();

        WindowManager.Instance.OpenLoadingWindow(false, false);

        Destroy(gameObject);

        // Destroy AI//

        if (isServer)
        {
            for (int i = AllAi.Count - 1; i > -1; i--)
            {
                AIPlayer player = AllAi[i];
                if (player.Registered)
                {
                    WarpartyPUNRoomManager.UnregisterGamePlayer(player);
                }
                player.DelayedDestroy(0);
            }
        }
        
        WarpartyPUNRoomManager.LeaveRoom();
        Time.timeScale = CurrentTimeScale;
    }

    public void OpenDefeatedWindow()
    {
        if (!isClient)
        {
            Debug.LogWarning("Attempted to call OpenDefeatedWindow on a non-client");
            return;
        }
        LevelCoroutineHelper.BeginCoroutine(DelayedOpenDefeatedWindow());
    }

    IEnumerator DelayedOpenDefeatedWindow()
    {
        WaitForSeconds CoroutineDelay = new WaitForSeconds(0.5f);
        yield return CoroutineDelay;

        InputEnabled = false;
        if (playerUI != null)
        {
            playerUI.ToggleVisibility(false);
        }
        if (isLocalPlayer)
        {
            if (!bWindowOpened)
            {
                _endGameResult = "DEFEAT";
                if (UnityAnalyticsDataManager.Instance != null)
                    UnityAnalyticsDataManager.Instance.SendEndGameData();
                WindowManager.Instance.OpenSecondaryWindow(OpenScoreWindow("DEFEAT", ScoreWindow.ScoreWindowState.SCORE_STATE));
                bWindowOpened = true;
            }
        }
    }
    
    public void DelayedGoToMenu()
    {
        StartCoroutine(DelayedMenuReturn());
    }

    private IEnumerator DelayedMenuReturn()
    {
        yield return new WaitForSecondsRealtime(0.2f);
        GoToMainMenu();
    }

    

    public void GoToMainMenu()
    {
        if (isLocalPlayer)
        {
            WindowManager.Instance.CloseSecondaryWindow();
        }
        LeaveGame();
    }

    public ScoreWindow OpenScoreWindow(string title, ScoreWindow.ScoreWindowState tab = ScoreWindow.ScoreWindowState.SCORE_STATE)
    {
        if (_scoreWindow != null)
        {
            _scoreWindow.Open(tab);
        }
        else
        {
            _scoreWindow = new ScoreWindow(title, tab);
        }
        WindowManager.Instance.OpenWindow(_scoreWindow);
        return _scoreWindow;
    }
    
    public void OpenVictoryWindow()
    {
        if (!isClient)
        {
            Debug.LogWarning("Attempted to call OpenVictoryWindow on a non-client");
            return;
        }
        LevelCoroutineHelper.BeginCoroutine(DelayedOpenVictoryWindow());
    }

    public IEnumerator DelayedOpenVictoryWindow()
    {
        WaitForSeconds CoroutineDelay = new WaitForSeconds(0.5f);
        yield return CoroutineDelay;

        InputEnabled = false;
        if (playerUI != null)
        {
            playerUI.ToggleVisibility(false);
        }
        if (isLocalPlayer)
        {
            if (!bWindowOpened)
            {
                _endGameResult = "VICTORY";
                if (UnityAnalyticsDataManager.Instance != null)
                    UnityAnalyticsDataManager.Instance.SendEndGameData();
                if (GameState.campaignMode)
                {
                    List<LevelType> availableTypes = Data.LevelSettings.GetAvailableLevelTypes(LevelType.MapType.Campaign);
                    for (int i = 0; i < availableTypes.Count; i++)
                    {
                        if (availableTypes[i] == LevelGameState.Instance.levelType)
                        {
                            if (availableTypes[i].UseEndVideo)
                            {
                                GameState.CurrentLevelType = availableTypes[i];
                                GameState.ShowEndVideo = true;
                                GoToMainMenu();
                            }
                            else
                            {
                                WindowManager.Instance.OpenWindow(
                                    new MessageWindow(Language.Get("YOU_ARE_VICTORIOUS"), Language.Get("QUIT"), Language.Get("CONTINUE"),
                                    () => { GoToMainMenu(); },
                                    () => { StartNextMission(); }));
                            }
                        }
                    }
                }
                else
                {
                    WindowManager.Instance.OpenSecondaryWindow(OpenScoreWindow("VICTORY", ScoreWindow.ScoreWindowState.SCORE_STATE));
                    bWindowOpened = true;
                }
            }
        }
    }

    public void StartNextMission()
    {
        List<LevelType> availableTypes = Data.LevelSettings.GetAvailableLevelTypes(LevelType.MapType.Campaign);
        CampaignDialogManager.Instance.CancelAllDialogs();
        int CurrentLevelIndex = availableTypes.IndexOf(LevelGameState.Instance.levelType);
        if (availableTypes.Count > CurrentLevelIndex + 1)
        {
            LevelType nextLevel = availableTypes[CurrentLevelIndex + 1];
            if (nextLevel.campaignType == LevelGameState.Instance.levelType.campaignType)
            {
                WindowManager.Instance.OpenSecondaryWindow(new VideoWindow(nextLevel.CutScenePath, nextLevel.SubtitlesInfo, nextLevel.sceneName, true));
            }
            else
            {
                GoToMainMenu();
            }
        }
        else
        {
            GoToMainMenu();
        }
    }

    public void RestartLevel()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call RestartLevel on a non-master client");
            return;
        }

        _achievementsUpdatedOnGameOver = false;

        if (GameState.campaignMode && CampaignDialogManager.Instance)
        {
            CampaignDialogManager.Instance.CancelAllDialogs();
        }

        WindowManager.Instance.OpenLoadingWindow(false, true);

        if (GameState.loadFromSave && LoadGame.ReloadLastLoaded())
        {
            return;
        }

        WarpartyPUNGameSettingsManager.Instance.RestartGame();

    }

    public override void RestartPlayer()
    {
        base.RestartPlayer();

        oSelected.Clear();
        _linesList.Clear();
        playerUI.Restart();
        _chatManager.CleanupChat();
        _chatManager.ShowStartMessage();
        _cameraLocations.Clear();
        _hadConstructionAbilities = false;
    }

    void RpcRestartLevel()
    {
        RPC("PUNRpcRestartLevel");
    }

    [PunRPC]
    protected void PUNRpcRestartLevel()
    {
        for (int i = 0; i < oTargettedSelectionArr.Length; i++)
        {
            oTargettedSelectionArr[i].Clear();
        }
    }
    
    public void RestartCheckpoint()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call RestartCheckpoint on a non-master client");
            return;
        }

        RestartLevel();
    }

    #region Rpc
    public void RpcInitLevelGameState(string levelName, int difficultyID)
    {
        RPC("PUNRpcInitLevelGameState", levelName, difficultyID);
    }

    [PunRPC]
    public void PUNRpcInitLevelGameState(string levelName, int difficultyID)
    {
        if (isLocalPlayer)
        {
            if (verboseLogging)
            {
                Debug.Log("Player RpcInitLevelGameState() " + name);
            }
            WindowManager.Instance.OpenLoadingWindow(false, true);
            GameState.ChangeGameState(new LevelGameState(Data.LevelSettings.GetLevelType(levelName)));
        }
    }
    #endregion

    #region Sounds
    public void PlaySoundOnSelection()
    {

        if (!SettingsSave.Instance.soundEnabled)
            return;

        if (oSelected.Count > 0)
        {
            if (oSelected[0] != null)
            {
                UnitEntityType unitet = UnitEntityType.ET_None;
                BuildingEntityType buildet = BuildingEntityType.ET_None;
                foreach (BaseEntity u in oSelected)
                {
                    if (unitet == UnitEntityType.ET_None && buildet == BuildingEntityType.ET_None)
                    {
                        unitet = u.UnitEntityType;
                        buildet = u.BuildingEntityType;
                    }
                    else if (unitet != u.UnitEntityType && buildet != u.BuildingEntityType)
                    {
                        return;
                    }
                }
                EffectSoundManager.PlaySound(oSelected[0].UnitEntityType, oSelected[0].BuildingEntityType,
                    SoundDataCollection.SoundType.ST_Select, oSelected[0].DinoType, PowerType.PT_None, oSelected[0].FactionType,
                    false, transform.position, false, oSelected[0].HasSpecialSelectSound);
            }
        }
    }

    public void PlayShrineSounds(bool capturedShrine)
    {
        SoundDataCollection.SoundType s;
        if (capturedShrine)
            s = SoundDataCollection.SoundType.ST_ShrineCaptured;
        else
            s = SoundDataCollection.SoundType.ST_ShrineLost;
        EffectSoundManager.PlaySound(UnitEntityType.ET_None, BuildingEntityType.ET_None, s,
            DinoType.DT_None, PowerType.PT_None, GetFactionType(), false, Vector3.zero, false, false);
    }

    public bool PlayBuildSounds(Vector3 pos)
    {
            EffectSoundManager.PlaySound(UnitEntityType.ET_None, BuildingEntityType.ET_None, 
                SoundDataCollection.SoundType.ST_BuildCommand, DinoType.DT_None, PowerType.PT_None, GetFactionType(), true, pos);
        return false;
    }
    public bool StopBuildSounds(Vector3 pos)
    {
        EffectSoundManager.StopSound(UnitEntityType.ET_None, BuildingEntityType.ET_None,
                SoundDataCollection.SoundType.ST_BuildCommand, DinoType.DT_None, PowerType.PT_None, GetFactionType(), true, pos);
        return false;
    }

    public void StartWalkingSound(Vector3 pos, SoundType type)
    {
        if (playWalkingSound && type > lastUsedType)
        {
        }
    }

    public void StartSpiritSound(Vector3 pos)
    {
        if (!playSpiritWalkingSound)
            StartCoroutine(PlaySpiritWalkingSound(pos));
    }

    private IEnumerator PlaySpiritWalkingSound(Vector3 pos)
    {
        playSpiritWalkingSound = true;
        EffectSoundManager.PlaySound(UnitEntityType.ET_None, BuildingEntityType.ET_None, 
            SoundDataCollection.SoundType.ST_SpiritWalkingSound, DinoType.DT_None, PowerType.PT_None, GetFactionType(), true, pos, false, false, 1f, 1.8f);
        yield return new WaitForSeconds(2f);
        EffectSoundManager.StopSound(UnitEntityType.ET_None, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_SpiritWalkingSound,
            DinoType.DT_None, PowerType.PT_None, GetFactionType(), true, pos);
        playSpiritWalkingSound = false;
    }
    #endregion

    public string SetEndTime()
    {
        if (viewType == HumanPlayer.ViewType.OBSERVER_SPECTATOR)
        {
            if (AllGamePlayers.Any(e => e.eCurrentVictoryState == VictoryState.VS_Playing))
                return TimeToString(WarpartyPUNGameSettingsManager.Instance.GetCurrentGameTime());
        }

        if (!_endTimeGot)
        {
            _endTime = TimeToString(WarpartyPUNGameSettingsManager.Instance.GetCurrentGameTime());
            _endTimeGot = true;
        }
        return _endTime;
    }
}
