/*
 * Implements an AI-controlled player on top of WarpartyPlayer. On the server it waits for the
 * level to load, then each frame runs its AI_PlayerManager once the build-location grid is ready,
 * checks for defeat and offline surrender, and updates the supply-capped end-game stat. It can
 * take over a disconnected human by copying their faction, resources, research and talent
 * progress, and it sends team, rally point and skill commands through Command to the matching
 * PunRPC methods.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Photon.Pun;
using Photon.Realtime;
using static GlobalConstants;
using static AI_PlayerManager;

public class AIPlayer : WarpartyPlayer
{
    #region General Fields

    /// <summary>
    /// Set by ReplaceHumanPlayer; StartAi then skips assigning the AI chieftain talents.
    /// </summary>
    public bool ReplacesHuman;
    /// <summary>
    /// Lets the surrender prompt appear at most once; RestartPlayer turns it off for good.
    /// </summary>
    private bool CanAcceptSurrender = true;
    public AI_PlayerManager PlayerManager;
    #endregion

    public AI_PlayerManager.DifficultyLevel GetDifficultyLevel()
    {
        return PlayerManager.AIDifficultyLevel;
    }

    /// <summary>
    /// Finds this player's colour in the settings palette by exact equality; returns -1 when the
    /// colour is not in the list.
    /// </summary>
    public int GetColorIndex()
    {
        List<Color> colors = Data.LocalGameSettings.aPlayercolors;
        for (int i = 0; i < colors.Count; i++)
        {
            if (colors[i] == cPlayerColor)
            {
                return i;
            }
        }
        return -1;
    }

    public virtual void SetDifficultyLevel(AI_PlayerManager.DifficultyLevel difficultyLevel)
    {
        PlayerManager.AIDifficultyLevel = difficultyLevel;
    }

    /// <summary>
    /// Copies state from the leaving player: faction, current food and crystal, each completed
    /// research, power, and the phase and settlement research flags. Call it before StartAi so the
    /// chieftain setup is skipped.
    /// </summary>
    public void ReplaceHumanPlayer(WarpartyPlayer disconnectedPlayer)
    {
        ReplacesHuman = true;
        SetPlayerFactionType(disconnectedPlayer.GetPlayerFactionType());
        oPlayerResources.SetFoodAmount(disconnectedPlayer.oPlayerResources.iCurrentFood);
        oPlayerResources.SetCrystalAmount(disconnectedPlayer.oPlayerResources.iCurrentCrystal);
        foreach (var completedResearch in disconnectedPlayer.oResearchComponent.GetCompletedResearches())
        {
            oResearchComponent.CompleteResearch(completedResearch.Value);
        }
        PowerHandler.SetPowerAmount(disconnectedPlayer.PowerHandler.GetPowerAmount());
        PlayerTalentManager.CompletedPhaseOneResearch = disconnectedPlayer.PlayerTalentManager.CompletedPhaseOneResearch;
        PlayerTalentManager.CompletedPhaseTwoResearch = disconnectedPlayer.PlayerTalentManager.CompletedPhaseTwoResearch;
        PlayerTalentManager.CompletedPhaseThreeResearch = disconnectedPlayer.PlayerTalentManager.CompletedPhaseThreeResearch;
        PlayerTalentManager.CompletedSettlementOneResearch = disconnectedPlayer.PlayerTalentManager.CompletedSettlementOneResearch;
        PlayerTalentManager.CompletedSettlementTwoResearch = disconnectedPlayer.PlayerTalentManager.CompletedSettlementTwoResearch;
    }

    #region Base Player Functions
    /// <summary>
    /// called on spawn on server
    /// </summary>
    public override void OnStartServer()
    {
        if (verboseLogging)
        {
            Debug.Log("Player OnStartServer()");
        }
        // wait before setting everything up.
        StartCoroutine(PostLevelLoadedInit());
    }

    /// <summary>
    /// called before ONSTARTCLIENT().
    /// This function is overloaded because AIPlayer must be registered before OnStartClient is called
    /// </summary>
    public override void PreStartClient()
    {
        base.PreStartClient(); 
    }

    /// <summary>
    /// called when player loads on client
    /// </summary>
    public override void OnStartClient()
    {
        base.OnStartClient();

        if (verboseLogging)
        {
            Debug.Log("Player OnStartClient");
        }

        // Registers with the room manager only once; OnDestroy unregisters when Registered is set.
        if (!Registered)
        {
            WarpartyPUNRoomManager.RegisterGamePlayer(this);
        }
    }
    
    protected override IEnumerator PostLevelLoadedInit()
    {
         // Keeps waiting each frame until the level-loaded flag is set, or until this player has
         // authority, is local, and the level state (if any) reports its scene loaded and a map
         // manager. One extra frame is then yielded before continuing.
         while (!s_levelHasLoaded &&
                 (!hasAuthority || !isLocalPlayer || (LevelGameState.Instance != null && !LevelGameState.Instance.SceneIsLoaded) || (LevelGameState.Instance != null && LevelGameState.Instance.MapManager == null)))
         {
             yield return null;
         }
        yield return null;

        // Client and server values are set only when the level was not already flagged as loaded.
        if (!s_levelHasLoaded)
        {
            SetClientServerValues();
        }

        OnLevelLoaded();
    }

    protected override void OnLevelLoaded()
    {
        base.OnLevelLoaded();

        if (verboseLogging)
        {
            // everything synced
            Debug.Log("-----------------------------------------------------" +
                      " \n" +
                      " Level is considered fully loaded " +
                      "\n" +
                      "-----------------------------------------------------");
        }
        // AiUpdate does nothing until this state is VS_Playing.
        eCurrentVictoryState = VictoryState.VS_Playing;
    }

    /// <summary>
    /// Sets the level-loaded flag that Update requires and hands this player to its manager; both
    /// are needed before AiUpdate can run.
    /// </summary>
    public virtual void StartAi()
    {
        s_levelHasLoaded = true;
        PlayerManager.InitializedAIManager(this);

        if (!ReplacesHuman)
        {
            PlayerTalentManager.SetAiChieftain();
        }
    }

    protected override void Update()
    {
        if (verboseLogging)
        {
            Debug.Log("AI Player Update");
        }

        base.Update();

        // The AI only runs on the server, after loading, while the settings manager has finished
        // loading and is not restarting, and while a local player exists; it also waits until the
        // build-location grid has generated points.
        if (isServer && s_levelHasLoaded && PlayerManager != null && WarpartyPUNGameSettingsManager.Instance != null && WarpartyPlayer.Local && WarpartyPUNGameSettingsManager.Instance.FinishedLoading && !WarpartyPUNGameSettingsManager.Instance.IsRestarting)
        {
            if (AIGeneralBuildLocations.Instance && AIGeneralBuildLocations.Instance.HasGeneratedPoints())
            {
                AiUpdate();
                SendEndgameStats();
            }
        }
    }
    protected void AiUpdate()
    {
        if (eCurrentVictoryState == VictoryState.VS_Playing)
        {
            // Defeat is checked first; the surrender prompt appears only offline, for an AI not on
            // the local player's team, when the manager reports a loss outside campaign mode.
            // Choosing yes calls MarkThisPlayerDefeated.
            if (PlayerManager.HasNothingLeft())
            {
                MarkThisPlayerDefeated();
            }
            else if (CanAcceptSurrender && WarpartyPUNManager.IsCurrentlyOffline && iTeamID != Local.iTeamID && PlayerManager.HasLost() && !GameState.campaignMode)
            {
                WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(Language.Get("ACCEPT_AI_SURRENDER"), Language.Get("YES_CONFIRM"), Language.Get("NO_CONFIRM"), MarkThisPlayerDefeated, null, 0));
                CanAcceptSurrender = false;
            }

            // The manager still updates in the same call after the defeat check.
            PlayerManager.AiManagerUpdate();
        }
    }
    /// <summary>
    /// Tracks whether the AI is supply capped. Example: cap 20, max 100 and cost 20 set the flag;
    /// cost then dropping to 18 clears it. With the cap already at its maximum, reaching it does
    /// not set the flag.
    /// </summary>
    protected void SendEndgameStats()
    {
        if (EndGameStatsManager && oPopManager)
        {
            if (!EndGameStatsManager.GetSupplyCapped() && oPopManager.CurrentPopulationCost >= oPopManager.currentPopulationCap && oPopManager.currentPopulationCap != oPopManager.MaxPopulationCap && oPopManager.currentPopulationCap > 0)
            {
                EndGameStatsManager.SetSupplyCapped(true);
            }
            else if (EndGameStatsManager.GetSupplyCapped() && oPopManager.CurrentPopulationCost < oPopManager.currentPopulationCap && oPopManager.currentPopulationCap > 0)
            {
                EndGameStatsManager.SetSupplyCapped(false);
            }
        }
    }
    public override void RestartPlayer()
    {
        base.RestartPlayer();

        // After the base reset, resets the manager, disables the surrender prompt and clears
        // completed talents.
        PlayerManager.RestartAiPlayer();
        CanAcceptSurrender = false;
        PlayerTalentManager.completedTalents.Clear();
    }
    /// <summary>
    /// Server only. The loop keeps taking the first entry until the list is empty, so it expects
    /// each CleanupEntity call to take that entity out of this list.
    /// </summary>
    public void CleanUpWhenDisconnected()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call CleanUpWhenDisconnected on a non-master client");
            return;
        }

        List<BaseEntity> entities = LevelCollectionManager.Instance.GetPlayerEntities(this);

        if (entities != null)
        {
            while (entities.Count > 0)
            {
                entities[0].CleanupEntity(null, true);
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (verboseLogging)
        {
            Debug.Log("Player OnDestroy()");
        }

        // deregister player at managers
        if (Registered)
        {
            WarpartyPUNRoomManager.UnregisterGamePlayer(this);
        }

        //close ui
        if (playerUI != null)
        {
            playerUI.Close();
            playerUI = null;
        }
    }
    #endregion
    #region SyncVarHooks

    void CmdSetNewTeam(byte newteam)
    {
        // Command dispatches by method name, so each string must match its PunRPC method exactly.
        Command("PUNCmdSetNewTeam", newteam);
    }
    [PunRPC] protected void PUNCmdSetNewTeam(byte newteam)
    {
        iTeamID = newteam;

        foreach (var ent in LevelCollectionManager.Instance.GetPlayerEntities(this))
        {
            // An entity's team becomes its own team setting offset added to the player's new team
            // ID, cast back to a byte.
            ent.iTeamID = (byte)(ent.eTeamSetting + this.iTeamID);
        }
    }

    public void CmdSetWarpartyBehaviourState(EWarpartyBehaviourState newstate)
    {
        Command("PUNCmdSetWarpartyBehaviourState", newstate);
    }
    [PunRPC] public void PUNCmdSetWarpartyBehaviourState(EWarpartyBehaviourState newstate)
    {
            eWarpartyBehaviourState = newstate;
    }
    #endregion

    void CmdSetRallyPoint(GameObject building, bool isReset, Vector3 pos)
    {
        Command("PUNCmdSetRallyPoint", building, isReset, pos);
    }
    [PunRPC] protected void PUNCmdSetRallyPoint(GameObject building, bool isReset, Vector3 pos)
    {
        SetRallyPoint(building, isReset, pos, false);
    }

    public override void CastSkill(EntitySkillCollectionComponent oskillCol, string skillName, Vector3 WorldSpaceMousePosition)
    {
        // The skill collection is sent as its GameObject, which the RPC resolves back to the
        // component.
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

        EntitySkillCollectionComponent comp = oSkillCol.GetComponent<EntitySkillCollectionComponent>();

        if (comp != null)
        {
            // Any skill in progress is cancelled before the new one is cast; a null object or
            // missing component makes the call do nothing.
            comp.CancelSkill();
            comp.CastSkill(skillName, WorldSpaceMousePosition);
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

        EntitySkillCollectionComponent comp = oSkillCol.GetComponent<EntitySkillCollectionComponent>();
        if (comp != null)
        {
            comp.CancelSkill();
        }
    }
}
