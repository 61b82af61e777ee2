/*
 * Handles a human player's win-time bookkeeping, the pause key, unit selection, numbered control
 * groups, camera bookmarks and the hotkeys that find a faction's buildings. Control groups live in
 * oTargettedSelectionArr, an array of entity lists indexed 0 to MAX_GROUP_AMOUNT - 1. Selecting
 * works in two steps: a method fills oMouseOverTargets, then ReselectCurrentGroup copies that list
 * into oSelected and updates the selection visuals. Most changes only set static refresh flags on
 * SelectionInfoUI and ActionButtonPanelUI, which those panels act on later.
 * HandleAllGroupingActions and HandleAllCameraActions are per-frame hotkey handlers and do nothing
 * while a drag-select is in progress.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine.SceneManagement;
using Pathfinding;
using Photon.Pun;
using Photon.Realtime;
using Random = UnityEngine.Random;

#pragma warning disable 0414

public partial class HumanPlayer : WarpartyPlayer
{
	/// <summary>
	/// Runs on each client for this player object. Stats and achievements are recorded only for the
	/// local player, only once per game, only after the minimum game time and never in a scene
	/// whose name contains "tutorial". The victory sound, the local UI teardown and the final
	/// power-ability reset then follow for every call.
	/// </summary>
	[PunRPC]
	public void PUNRpcShowPlayerWinMessage()
	{
		if (this == WarpartyPlayer.Local && _achievementsUpdatedOnGameOver == false && WarpartyPUNGameSettingsManager.Instance.GetCurrentGameTime() >= MINIMUM_GAMETIME_TO_REGISTER_ACHIEVEMENTS)
		{
			Scene loadedLevelActiveScene = SceneManager.GetActiveScene();
			if (loadedLevelActiveScene.name.ToLower().Contains("tutorial") == false)
			{
				// Set before any tracker update, so a repeated RPC for the same game cannot count
				// the win twice.
				_achievementsUpdatedOnGameOver = true;
				// A skirmish win counts only offline, outside survival and campaign, with exactly
				// one human. The very-hard achievement also needs exactly one AI player, and that
				// AI must be on very hard.
				if (WarpartyPUNManager.IsCurrentlyOffline == true && GameState.SurvivalMode == false && GameState.campaignMode == false && WarpartyPlayer.AllHumanPlayers.Count == 1)
				{
					UpdatePlayerMilestoneTracker(Stats.MilestoneTrackerID.SKIRMISH_WINS, 1);
					if (WarpartyPlayer.AllAi.Count == 1 && (WarpartyPlayer.AllAi[0].GetComponent<AIPlayer>().GetDifficultyLevel() == AI_PlayerManager.DifficultyLevel.VERY_HARD_AI))
					{
						AchievementManager.Instance.UnlockAchievement(AchievementManager.AchievementId.BEAT_VERY_HARD);
					}
				}

				if (GameState.campaignMode == false
					&& GameState.SurvivalMode == false)
				{
					// The team game is counted once if any other player shares the local team id;
					// the break stops a second ally from adding another count.
					foreach (WarpartyPlayer player in WarpartyPlayer.All)
					{
						if (player != WarpartyPlayer.Local
							&& player.iTeamID == WarpartyPlayer.Local.iTeamID)
						{
							UpdatePlayerMilestoneTracker(Stats.MilestoneTrackerID.TEAM_GAMES_WON, 1);
							break;
						}
					}
				}

				// The Suzn faction is recorded under the SAGE_WINS tracker.
				if (GetPlayerFactionType() == ChooseFactionType.FactionType_FactionMika)
				{
					UpdatePlayerMilestoneTracker(Stats.MilestoneTrackerID.MIKA_WINS, 1);
				}
				else if (GetPlayerFactionType() == ChooseFactionType.FactionType_FactionChar)
				{
					UpdatePlayerMilestoneTracker(Stats.MilestoneTrackerID.CHAR_WINS, 1);
				}
				else if (GetPlayerFactionType() == ChooseFactionType.FactionType_FactionSuzn)
				{
					UpdatePlayerMilestoneTracker(Stats.MilestoneTrackerID.SAGE_WINS, 1);
				}

				//raptor rush special achievement
				if (GetPlayerFactionType() == ChooseFactionType.FactionType_FactionSuzn)
				{
					// Unlocks only if every build order entry is None, Villager, Warrior or
					// FireWarrior and at least one entry is Warrior or FireWarrior. Example:
					// [Villager, Warrior] unlocks; [Villager] does not; [Warrior, any other unit]
					// does not; an empty build order does not.
					bool allowedToUnlockRaptorAchievement = true;
					bool hasRaptorInBuildQueue = false;

					foreach (BuildOrderEntry entry in BuildOrder)
					{
						if (entry.unitType != UnitEntityType.ET_None
							&& entry.unitType != UnitEntityType.ET_Villager
							&& entry.unitType != UnitEntityType.ET_Warrior
							&& entry.unitType != UnitEntityType.ET_FireWarrior)
						{
							allowedToUnlockRaptorAchievement = false;
						}
						else if (entry.unitType == UnitEntityType.ET_Warrior
							|| entry.unitType == UnitEntityType.ET_FireWarrior)
						{
							hasRaptorInBuildQueue = true;
						}
					}

					if (allowedToUnlockRaptorAchievement == true)
					{
						if (hasRaptorInBuildQueue == true)
						{
							AchievementManager.Instance.UnlockAchievement(AchievementManager.AchievementId.WIN_WITH_RAPTORS);
						}
					}
				}

				// Each completed talent is reported separately, so one win can count for several
				// talents.
				foreach (SaveGame.TalentSave talent in PlayerTalentManager.completedTalents)
				{
					AchievementTracker.WonWithTalent(talent.talentName);
				}

				// Campaign stuff
				if (GameState.campaignMode)
				{
					if (Data.BuildTypeData.ActiveBuildType.CampaignEnabled)
					{
						// Tutorial levels are dropped here, so the indexes and the count below
						// cover only the real missions.
						List<LevelType> campaignLevels = Data.LevelSettings.GetAvailableLevelTypes(LevelType.MapType.Campaign, false);
						campaignLevels.RemoveAll(x => x.sceneName.ToLower().Contains("tutorial"));

						// The mission number is counted from the first level of the player's
						// faction. Example: Mika levels at indexes 3, 4 and 5 with the active
						// scene at 5 give 5 - 3 + 1 = 3. If the active scene is not found, the
						// number stays 0 and no progress is saved.
						int firstMissionNumber = -1;
						int currentMissionNumber = 0;
						for (int i = 0; i < campaignLevels.Count; i++)
						{
							if ((GetFactionType() == FactionType.FT_Mika && campaignLevels[i].campaignType == LevelType.CampaignType.Mika) ||
								(GetFactionType() == FactionType.FT_Char && campaignLevels[i].campaignType == LevelType.CampaignType.Char) ||
								(GetFactionType() == FactionType.FT_Sage && campaignLevels[i].campaignType == LevelType.CampaignType.Sage))
							{
								if (firstMissionNumber == -1)
								{
									firstMissionNumber = i;
								}

								if (campaignLevels[i].sceneName == SceneManager.GetActiveScene().name)
								{
									currentMissionNumber = i - firstMissionNumber + 1;
									break;
								}
							}
						}

						// Factions outside the three cases leave the key null, which skips the
						// save below.
						string missionNumberKey = null;
						int campaignNumberProgress = 0;
						switch (GetPlayerFactionType())
						{
							case ChooseFactionType.FactionType_FactionMika:
								missionNumberKey = "UnlockedCampaignNumberMika";
								break;
							case ChooseFactionType.FactionType_FactionChar:
								missionNumberKey = "UnlockedCampaignNumberChar";
								break;
							case ChooseFactionType.FactionType_FactionSuzn:
								missionNumberKey = "UnlockedCampaignNumberSage";
								break;
							default:
								break;
						}

						if (!string.IsNullOrEmpty(missionNumberKey))
						{
							campaignNumberProgress = AdvancedPlayerPrefs.GetInt(missionNumberKey, 0);
							// Stored progress only ever increases; replaying an earlier mission
							// leaves it unchanged.
							if (currentMissionNumber > campaignNumberProgress)
							{
								AdvancedPlayerPrefs.SetInt(missionNumberKey, currentMissionNumber);
								AdvancedPlayerPrefs.Flush(false);
							}
						}

						// The achievement unlocks when the three saved progress values together
						// reach the number of non-tutorial campaign levels, for example 3 + 3 + 3
						// >= 9. The Count > 0 check keeps an empty level list from unlocking it.
						if (AdvancedPlayerPrefs.GetInt("UnlockedCampaignNumberMika", 0) +
							AdvancedPlayerPrefs.GetInt("UnlockedCampaignNumberChar", 0) +
							AdvancedPlayerPrefs.GetInt("UnlockedCampaignNumberSage", 0) >= campaignLevels.Count &&
							campaignLevels.Count > 0)
						{
							AchievementManager.Instance.UnlockAchievement(AchievementManager.AchievementId.BEAT_THE_CAMPAIGN);
						}
					}
				}
			}
		}

		// Plays for every player object on the local player's team, so allies' wins also sound
		// here.
		if (iTeamID == Local.iTeamID)
		{
			EffectSoundManager.PlaySound(UnitEntityType.ET_None,
				BuildingEntityType.ET_None,
				SoundDataCollection.SoundType.ST_Victory,
				DinoType.DT_None,
				PowerType.PT_None,
				GetFactionType()
			);
		}

		// Only the local player restores the time scale, clears the selection, hides the HUD and
		// computes Elo. The victory window opens only while in a room.
		if (isLocalPlayer)
		{
			Time.timeScale = CurrentTimeScale;

			DeselectAll();
			if (playerUI != null)
			{
				playerUI.ToggleVisibility(false);
			}

			_scoreManager.CalculateEloScores(true);
			if (WarpartyPUNRoomManager.InRoom)
			{
				OpenVictoryWindow();
			}
		}

		// Runs for every player, whatever the branches above did.
		SetUsingPowerAbilityValues(false);
	}

	/// <summary>
	/// The attack, patrol and repair move flags are exclusive: each setter turns on one flag and
	/// clears the other two.
	/// </summary>
	public void SetAttackMove()
	{
		_issuingAttackMoveCommand = true;
		_issuingPatrolMoveCommand = false;
		_issuingRepairMoveCommand = false;
	}

	public void SetPatrolmove()
	{
		_issuingPatrolMoveCommand = true;
		_issuingAttackMoveCommand = false;
		_issuingRepairMoveCommand = false;
	}

	public void SetActivateRepairMove()
	{
		_issuingRepairMoveCommand = true;
		_issuingPatrolMoveCommand = false;
		_issuingAttackMoveCommand = false;
	}

	/// <summary>
	/// Clears all three pending move modes, so the next order is a plain move.
	/// </summary>
	public void CancelAllMoves()
	{
		_issuingRepairMoveCommand = false;
		_issuingPatrolMoveCommand = false;
		_issuingAttackMoveCommand = false;
	}

	/// <summary>
	/// Releasing Pause while constructing cancels the construction and sets
	/// _wentDownToCancelConstruction. The next Pause press that passes the checks below is then
	/// used up clearing that flag, without opening or closing the pause window.
	/// </summary>
	void HandlePauseWindow()
	{
		if(this.isLocalPlayer
			&& eCurrentInputState == EInputState.inputState_Constructing
			&& InputController.Instance.GetButtonUp("Pause"))
		{
			_wentDownToCancelConstruction = true;
			oConstructionManager.ClearConstruction();
			return;
		}
		else if (this.isLocalPlayer && InputController.Instance.GetButtonUp("Pause"))
		{
			// Clearing this on release means a window closed with escape blocks Pause() for the
			// current press only.
			PauseWindow.wasClosedWithEscape = false;
		}

		// Needs the local player, no camera transition, the frame after the transition became
		// ready, a playing or spectating state, and a frame after the pause window last closed.
		// The last check keeps the press that closed the window from reopening it.
		if(this.isLocalPlayer
			&& InputController.Instance.GetButtonDown("Pause")
			&& CameraTransitionAction.IsActive == false
			&& Time.frameCount > CameraTransitionAction.ReadyFrameCount
			&& (eCurrentVictoryState == VictoryState.VS_Playing || eCurrentVictoryState == VictoryState.VS_Spectating)
			&& Time.frameCount > PauseWindow.lastClosedFrame)
		{
			if (_wentDownToCancelConstruction)
			{
				_wentDownToCancelConstruction = false;
				return;
			}

			// Opens only when no other window, pause window or loading window is showing and no
			// window closed this same frame.
			if (WindowManager.Instance.ActiveWindowVisible == false
				&& WindowManager.Instance.isPauseWindowVisible == false
				&& WindowManager.Instance.OpeningInSameFrameWeClosed == false
				&& WindowManager.Instance.LoadingWindowActive == false)
			{
				PauseWindow.wasOpenedWithEscape = true;
				Pause();
			}
			else if (WindowManager.Instance.isPauseWindowVisible == true
				&& PauseWindow.PlayerIDWhoPaused == this.playerControllerId
				&& Time.frameCount > PauseWindow.openedFrameCount)
			{
				UnPause();
			}
		}
	}

	/// <summary>
	/// Declines once if the previous window was closed with escape. Otherwise it closes the active,
	/// secondary and message windows first, so the pause window is the only one open.
	/// </summary>
	public void Pause()
	{
		if (PauseWindow.wasClosedWithEscape)
		{
			// The previous window was closed with escape, don't open this one
			PauseWindow.wasClosedWithEscape = false;
			return;
		}

		PauseWindow.PlayerType playerType = PauseWindow.PlayerType.Client;
		// The host gets the Host pause type; every other peer opens it as a Client.
		if (WarpartyNetworkBehaviour.isServer)
		{
			playerType = PauseWindow.PlayerType.Host;
		}

		WindowManager.Instance.CloseActiveWindow();
		WindowManager.Instance.CloseSecondaryWindow();
		WindowManager.Instance.CloseMessageWindow();
		WindowManager.Instance.OpenWindow(new PauseWindow(playerType, this.playerControllerId));
	}

	/// <summary>
	/// Closes nothing while spectating or after the game ends, so in those states the pause window
	/// stays open.
	/// </summary>
	void UnPause()
	{
		if (eCurrentVictoryState == VictoryState.VS_Playing)
		{
			WindowManager.Instance.CloseMessageWindow();
			WindowManager.Instance.CloseActiveWindow();
		}
	}

	/// <summary>
	/// Replaces oSelected with the contents of oMouseOverTargets. Old entries are deselected before
	/// the list is cleared and new ones selected after it is filled; the Unity bool checks skip
	/// destroyed entities or those without a UI component.
	/// </summary>
	public void ReselectCurrentGroup()
	{
		foreach (BaseEntity currentlySelected in oSelected)
		{
			if (currentlySelected && currentlySelected.UIComponent)
			{
				currentlySelected.UIComponent.DeSelect();
			}
		}

		oSelected.Clear();
		oSelected.AddRange(oMouseOverTargets);

		foreach (BaseEntity newlySelected in oSelected)
		{
			if (newlySelected && newlySelected.UIComponent)
			{
				newlySelected.UIComponent.Select();
			}
		}

		PlaceRallyPointForBuilding();
		ClearConstructionMarkerIfNoVillagerIsSelected();
	}

	/// <summary>
	/// Only flags the panels for refresh and moves the rally point; oSelected itself is unchanged.
	/// </summary>
	public void ReselectAfterConstruction()
	{
		SelectionInfoUI.ShouldRefreshSelection = true;
		ActionButtonPanelUI.ShouldRefreshSelection = true;
		PlaceRallyPointForBuilding();
	}

	/// <summary>
	/// Hides the marker, then shows it for the first selected entity that produces units. The scan
	/// stops at the first entity not owned by the local player, so selecting an enemy building
	/// never shows a marker.
	/// </summary>
	public void PlaceRallyPointForBuilding()
	{
		oRallyPoint.SetActive(false);
		for (int i = 0; i < oSelected.Count; i++)
		{
			if (oSelected[i].GetOwner() != Local)
			{
				break;
			}
			EntityConstructionAbilityCollectionComponent abilityCollection = oSelected[i].AbilityCollection;
			if (abilityCollection != null && abilityCollection.bProducesUnits)
			{
				if (oRallyPoint != null)
				{
					oRallyPoint.SetActive(true);
					if (abilityCollection.CanPlaceRallyPoint)
					{
						// The marker uses the last rally point in the list. With a target it is
						// parented to it so it moves with the target; without one it is unparented
						// and placed at the stored position.
						if (abilityCollection.RallyPointPositionList[abilityCollection.RallyPointPositionList.Count - 1].Target != null)
						{
							oRallyPoint.transform.parent = abilityCollection.RallyPointPositionList[abilityCollection.RallyPointPositionList.Count - 1].Target.transform;
							oRallyPoint.transform.position = abilityCollection.RallyPointPositionList[abilityCollection.RallyPointPositionList.Count - 1].Target.transform.position;
						}
						else
						{
							oRallyPoint.transform.parent = null;
							oRallyPoint.transform.position = abilityCollection.RallyPointPositionList[abilityCollection.RallyPointPositionList.Count - 1].Position;
						}
					}
				}
				// Only the first producing building places the marker, even when several are
				// selected.
				break;
			}
		}
	}

	/// <summary>
	/// Replaces oldUnit with unitToSwap in every control group. The new unit is appended, so it
	/// moves to the end of the group. Going backwards keeps RemoveAt from skipping entries, and the
	/// appended unit lies past j so it is not checked again.
	/// </summary>
	public void SwapUpgradedUnitWithPreviousUnit(BaseEntity oldUnit, BaseEntity unitToSwap)
	{
		for (int i = oTargettedSelectionArr.Length - 1; i >= 0; i--)
		{
			for (int j = oTargettedSelectionArr[i].Count - 1; j >= 0; j--)
			{
				if (oTargettedSelectionArr[i][j] == oldUnit)
				{
					oTargettedSelectionArr[i].RemoveAt(j);
					oTargettedSelectionArr[i].Add(unitToSwap);
				}
			}
		}

		SelectionInfoUI.ShouldRefreshControlGroups = true;
	}

	private void HandleAllGroupingActions()
	{
		// Dead entries are pruned every frame before any hotkey is read. A non-zero drag start
		// point means a drag-select is active, and group hotkeys are ignored until it ends.
		RemoveDeadFromControlGroups();
		if (vDragSelectStartPoint != Vector3.zero)
		{
			return;
		}
		for (int i = 0; i < MAX_GROUP_AMOUNT; i++)
		{
			HandleControlGroupButtonActions(i);
		}
	}

	/// <summary>
	/// For group i only the first matching hotkey is handled each frame, in the order set, select,
	/// add, create unique, add unique. Each one leaves power-ability mode first.
	/// </summary>
	private void HandleControlGroupButtonActions(int i)
	{
		if (InputController.Instance.GetButtonDown(_groupSelections[i]))
		{
			SetUsingPowerAbilityValues(false);
			SetSelectionToControlGroup(i);
		}
		else if (InputController.Instance.GetButtonDown(_toggleGroups[i]))
		{
			SetUsingPowerAbilityValues(false);
			SelectControlGroup(i);
		}
		else if (InputController.Instance.GetButtonDown(_addToGroups[i]))
		{
			SetUsingPowerAbilityValues(false);
			AddSelectionToControlGroup(i);
		}
		else if (InputController.Instance.GetButtonDown(_createUniqueGroups[i]))
		{
			SetUsingPowerAbilityValues(false);
			CreateUniqueControlGroup(i);
		}
		else if (InputController.Instance.GetButtonDown(_addToUniqueGroups[i]))
		{
			SetUsingPowerAbilityValues(false);
			AddToUniqueControlGroup(i);
		}
	}

	/// <summary>
	/// A null or destroyed entity, or one whose animator reports death, counts as dead.
	/// </summary>
	private bool UnitIsDead(BaseEntity entity)
	{
		return entity == null || (entity.HasAnimatorHandler && entity.AnimatorHandler.IsDead);
	}

	public void RemoveDeadFromControlGroups()
	{
		for (int i = 0; i < MAX_GROUP_AMOUNT; i++)
		{
			// Goes backwards so RemoveAt does not shift entries that are still unchecked.
			for (int k = oTargettedSelectionArr[i].Count - 1; k >= 0; k--)
			{
				if (UnitIsDead(oTargettedSelectionArr[i][k]))
				{
					oTargettedSelectionArr[i].RemoveAt(k);
					SelectionInfoUI.ShouldRefreshControlGroups = true;
				}
			}
		}
	}

	/// <summary>
	/// Returns the live list, so callers that change it change the control group itself.
	/// </summary>
	public List<BaseEntity> GetEntitiesFromControlGroup(int i)
	{
		return oTargettedSelectionArr[i];
	}

	public List<BaseEntity>[] GetControlGroups()
	{
		return oTargettedSelectionArr;
	}

	/// <summary>
	/// Moves the selection out of every group and then into group i, so each selected unit ends up
	/// in one group while group i keeps its other members. Example: units in group 1 pressed into
	/// unique group 2 leave group 1.
	/// </summary>
	public void AddToUniqueControlGroup(int i)
	{
		// An empty selection returns early here and in the three methods below, so pressing a
		// group key with nothing selected never empties a group.
		if (oSelected.Count < 1)
		{
			return;
		}
		RemoveSelectedFromControlGroups();
		AddToControlGroup(i);
		EndGameStatsManager.AddAction();
	}

	/// <summary>
	/// Like AddToUniqueControlGroup, but group i is also cleared, so it holds exactly the current
	/// selection.
	/// </summary>
	public void CreateUniqueControlGroup(int i)
	{
		if (oSelected.Count < 1)
		{
			return;
		}
		RemoveSelectedFromControlGroups();
		oTargettedSelectionArr[i].Clear();
		AddToControlGroup(i);
		EndGameStatsManager.AddAction();
	}

	/// <summary>
	/// Adds to group i and keeps any other group memberships of the selected units.
	/// </summary>
	public void AddSelectionToControlGroup(int i)
	{
		if (oSelected.Count < 1)
		{
			return;
		}
		AddToControlGroup(i);
		EndGameStatsManager.AddAction();
	}

	/// <summary>
	/// Replaces group i with the selection; the units may still belong to other groups.
	/// </summary>
	public void SetSelectionToControlGroup(int i)
	{
		if (oSelected.Count < 1)
		{
			return;
		}
		oTargettedSelectionArr[i].Clear();
		AddToControlGroup(i);
		EndGameStatsManager.AddAction();
	}

	/// <summary>
	/// Returns the position of the selected entity closest to the camera's target point, or
	/// Vector3.zero when nothing is selected.
	/// </summary>
	private Vector3 GetNearestToPosition()
	{
		float nearest = float.MaxValue;
		Vector3 nearestPosition = Vector3.zero;
		foreach (BaseEntity entity in oSelected)
		{
			float distance = Vector3.Distance(GameCamera.Instance.GetTargetPositionWithoutZoom(), entity.transform.position);
			if (distance < nearest)
			{
				nearestPosition = entity.transform.position;
				nearest = distance;
			}
		}
		return nearestPosition;
	}

	/// <summary>
	/// Copies the group's living members into oMouseOverTargets and selects them through
	/// ReselectCurrentGroup. Any building in the group switches the double-tap focus from the
	/// averaged position to the nearest selected entity.
	/// </summary>
	public void SelectControlGroup(int i)
	{
		if (oTargettedSelectionArr[i].Count < 1)
		{
			return;
		}
		bool focusOnAll = true;
		oMouseOverTargets.Clear();
		foreach (BaseEntity entity in oTargettedSelectionArr[i])
		{
			if (entity != null)
			{
				if (!entity.HasHealthComponent || entity.HealthComponent.GetHealth() > 0f)
				{
					if (!entity.HasAnimatorHandler || !entity.AnimatorHandler.IsDead)
					{
						if (entity.BuildingEntityType != BuildingEntityType.ET_None)
						{
							focusOnAll = false;
						}
						oMouseOverTargets.Add(entity);
					}
				}
			}
		}
		ReselectCurrentGroup();

		// Doubletap to focus
		if (_previouslyPressedTime > UnityEngine.Time.time - _maxTimeBetweenPressedToFocus && _previouslyPressedGroup == i)
		{
			if (focusOnAll)
			{
				GameCamera.Instance.InstantFocusOnTargetLocation(GameCamera.Instance.AveragedPosition());
			}
			else
			{
				// if there is a building in the group, focus on the nearest selected entity instead of all units
				GameCamera.Instance.InstantFocusOnTargetLocation(GetNearestToPosition());
			}

			SelectionInfoUI.ShouldRefreshSelection = true;
			ActionButtonPanelUI.ShouldRefreshSelection = true;
			_previouslyPressedTime = UnityEngine.Time.time;
			_previouslyPressedGroup = -1;
		}
		else
		{
			_previouslyPressedTime = UnityEngine.Time.time;
			_previouslyPressedGroup = i;
		}

		// Update the sidebar
		SelectionInfoUI.ShouldRefreshSelection = true;
		ActionButtonPanelUI.ShouldRefreshSelection = true;
		EndGameStatsManager.AddAction();

		PlaySoundOnSelection();
		// oMouseOverTargets was borrowed as the selection source, so it is rebuilt for hover
		// afterwards.
		CollectMouseOverTargets();
	}

	/// <summary>
	/// Capture point vision entities cannot be selected. With only the target selected, the focus
	/// position is the target's own position.
	/// </summary>
	public void SelectEntity(BaseEntity target, bool focusCamera)
	{
		if (target == null || target.BuildingEntityType == BuildingEntityType.ET_CapturePointVision)
		{
			return;
		}

		oMouseOverTargets.Clear();
		oMouseOverTargets.Add(target);
		ReselectCurrentGroup();

		if (focusCamera)
		{
			GameCamera.Instance.InstantFocusOnTargetLocation(GetNearestToPosition());
		}

		// Update the sidebar
		SelectionInfoUI.ShouldRefreshSelection = true;
		ActionButtonPanelUI.ShouldRefreshSelection = true;
		EndGameStatsManager.AddAction();

		PlaySoundOnSelection();
		CollectMouseOverTargets();
	}

	/// <summary>
	/// The targets are not checked for death or ownership; ReselectCurrentGroup only skips
	/// destroyed entries or those without a UI component.
	/// </summary>
	public void SelectGroup(List<BaseEntity> targets)
	{
		if(targets == null)
		{
			return;
		}

		oMouseOverTargets.Clear();
		oMouseOverTargets.AddRange(targets);
		ReselectCurrentGroup();

		// Update the sidebar
		SelectionInfoUI.ShouldRefreshSelection = true;
		ActionButtonPanelUI.ShouldRefreshSelection = true;
		EndGameStatsManager.AddAction();

		PlaySoundOnSelection();
		CollectMouseOverTargets();
	}

	/// <summary>
	/// Adds only selected entities that are not null, not already in the group, with health above
	/// zero, not dead, and owned by this player unless the player is an observer.
	/// </summary>
	public void AddToControlGroup(int i)
	{
		foreach (BaseEntity entity in oSelected)
		{
			if (entity != null && !oTargettedSelectionArr[i].Contains(entity))
			{
				if (!entity.HasHealthComponent || entity.HealthComponent.GetHealth() > 0f)
				{
					if (!entity.HasAnimatorHandler || !entity.AnimatorHandler.IsDead)
					{
						if (IsObserver || entity.GetOwnerID() == netId)
						{
							oTargettedSelectionArr[i].Add(entity);
						}
					}
				}
			}
		}
		SelectionInfoUI.ShouldRefreshSelection = true;
		SelectionInfoUI.ShouldRefreshControlGroups = true;
		ActionButtonPanelUI.ShouldRefreshSelection = true;
	}

	/// <summary>
	/// Adds without any checks, so duplicates and other players' units are possible through this
	/// overload.
	/// </summary>
	public void AddToControlGroup(int i, BaseEntity entity)
	{
		oTargettedSelectionArr[i].Add(entity);
		SelectionInfoUI.ShouldRefreshSelection = true;
		SelectionInfoUI.ShouldRefreshControlGroups = true;
		ActionButtonPanelUI.ShouldRefreshSelection = true;
	}

	/// <summary>
	/// Clears the selection from every group; used by the unique-group methods so a unit cannot
	/// remain in two groups.
	/// </summary>
	public void RemoveSelectedFromControlGroups()
	{
		for (int i = 0; i < MAX_GROUP_AMOUNT; i++)
		{
			foreach (BaseEntity oSelectedEntity in oSelected)
			{
				if (oTargettedSelectionArr[i].Contains(oSelectedEntity))
				{
					oTargettedSelectionArr[i].Remove(oSelectedEntity);
				}
			}
		}
		SelectionInfoUI.ShouldRefreshControlGroups = true;
	}

	public void RemoveSelectedFromControlGroup(int i)
	{
		foreach (BaseEntity entity in oSelected)
		{
			oTargettedSelectionArr[i].Remove(entity);
		}
		SelectionInfoUI.ShouldRefreshControlGroups = true;
	}

	/// <summary>
	/// True when every selected entity is in group i; an empty selection also returns true.
	/// </summary>
	public bool HasOnlyControlGroupUnitsSelected(int i)
	{
		foreach (BaseEntity oSelectedEntity in oSelected)
		{
			if (!oTargettedSelectionArr[i].Contains(oSelectedEntity))
			{
				return false;
			}
		}
		return true;
	}

	private void HandleAllCameraActions()
	{
		if (vDragSelectStartPoint != Vector3.zero)
		{
			return;
		}
		// The first call fills the location list and the two key lists up to MAX_CAMERA_LOCATIONS.
		// The key names are numbered from 1, while index i starts at 0, so index 0 uses
		// "CreateLocation1" and "JumpToLocation1".
		for (int i = 0; i < MAX_CAMERA_LOCATIONS; i++)
		{
			if (_cameraLocations.Count < MAX_CAMERA_LOCATIONS)
			{
				for (int j = 1; j <= MAX_CAMERA_LOCATIONS; j++)
				{
					_cameraLocations.Add(new CameraLocationContent
					{
						IsSet = false,
						Location = Vector3.zero,
						CameraMinimapLocation = null
					});
					_cameraCreateKeys.Add("CreateLocation" + j);
					_cameraJumpToKeys.Add("JumpToLocation" + j);
				}
			}
			if (InputController.Instance.GetButtonDown(_cameraCreateKeys[i]))
			{
				SetUsingPowerAbilityValues(false);
				// set location
				_cameraLocations[i].Location = GameCamera.Instance.GetTargetPositionWithoutZoom();
				if (_cameraLocations[i].CameraMinimapLocation == null)
				{
					_cameraLocations[i].CameraMinimapLocation = Instantiate(CameraLocationObject, _cameraLocations[i].Location, CameraLocationObject.transform.rotation).GetComponent<CameraLocationMinimapIconSpawner>();
				}
				_cameraLocations[i].CameraMinimapLocation.SetPosition(_cameraLocations[i].Location);
				_cameraLocations[i].IsSet = true;
			}
			else if (InputController.Instance.GetButtonDown(_cameraJumpToKeys[i]))
			{
				SetUsingPowerAbilityValues(false);

				// Jumping to a slot that was never saved does nothing.
				if (_cameraLocations[i].IsSet)
				{
					GameCamera.Instance.InstantFocusOnTargetLocation(_cameraLocations[i].Location, false, true, false);
					GameCamera.Instance.StartFollowingUnits(false);
				}
			}
		}
	}

	private void HandleFindBuildingAction()
	{
		// Returns early when there is no talent manager, before any key is read.
		if (_talentManager == null)
		{
			//went out of the talent tower and crashed when pressing this action
			return;
		}

		// The value persists across the loop, so a name that matches no case keeps the earlier
		// type, starting from ET_None.
		BuildingEntityType buildingEntityType = BuildingEntityType.ET_None;
		switch (_talentManager._factionType)
		{
			case ChooseFactionType.FactionType_FactionMika:
				{
					foreach (string actionName in findMikaBuildingActions)
					{
						if (isLocalPlayer && InputController.Instance.GetButtonDown(actionName))
						{
							// Drops the first six characters of the action name and prefixes
							// "ET_", so an action whose text after the sixth character is
							// "BarracksMika" becomes "ET_BarracksMika" and maps to ET_Barracks.
							string entityTypeName = actionName.Remove(0, 6).Insert(0, "ET_");
							switch (entityTypeName)
							{
								case "ET_SettlementMika":
									buildingEntityType = BuildingEntityType.ET_Settlement;
									break;
								case "ET_BarracksMika":
									buildingEntityType = BuildingEntityType.ET_Barracks;
									break;
								case "ET_StableMika":
									buildingEntityType = BuildingEntityType.ET_Stables;
									break;
								case "ET_BerserkerHutMika":
									buildingEntityType = BuildingEntityType.ET_BerserkerHut;
									break;
								case "ET_MedicHutMika":
									buildingEntityType = BuildingEntityType.ET_MedicHut;
									break;
								case "ET_TradePostMika":
									buildingEntityType = BuildingEntityType.ET_TradePost;
									break;
								case "ET_StorageHutMika":
									buildingEntityType = BuildingEntityType.ET_GatherHut;
									break;
								case "ET_GonSmitheryMika":
									buildingEntityType = BuildingEntityType.ET_GonSmithery;
									break;
								case "ET_GonTotemMika":
									buildingEntityType = BuildingEntityType.ET_GonTotem;
									break;
							}
							// When SelectNextBuildingOfType returns false the method returns at
							// once, so the rally point is not refreshed.
							if (SelectNextBuildingOfType(buildingEntityType) == false)
							{
								return;
							}
						}
					}

					PlaceRallyPointForBuilding();
					break;
				}
			// Char buildings map onto the shared building types, for example burial grounds to
			// ET_Barracks and witch doctor hut to ET_Stables.
			case ChooseFactionType.FactionType_FactionChar:
				{
					foreach (string actionName in findCharBuildingActions)
					{
						if (isLocalPlayer && InputController.Instance.GetButtonDown(actionName))
						{
							string entityTypeName = actionName.Remove(0, 6).Insert(0, "ET_");
							switch (entityTypeName)
							{
								case "ET_SettlementChar":
									buildingEntityType = BuildingEntityType.ET_Settlement;
									break;
								case "ET_BurialGroundsChar":
									buildingEntityType = BuildingEntityType.ET_Barracks;
									break;
								case "ET_ShamanCaveChar":
									buildingEntityType = BuildingEntityType.ET_MedicHut;
									break;
								case "ET_WitchDoctorHutChar":
									buildingEntityType = BuildingEntityType.ET_Stables;
									break;
								case "ET_GonForgeChar":
									buildingEntityType = BuildingEntityType.ET_BerserkerHut;
									break;
								case "ET_MiningCampChar":
									buildingEntityType = BuildingEntityType.ET_TradePost;
									break;
								case "ET_StoragePitChar":
									buildingEntityType = BuildingEntityType.ET_GatherHut;
									break;
								case "ET_GonSmitheryChar":
									buildingEntityType = BuildingEntityType.ET_GonSmithery;
									break;
								case "ET_GonTotemChar":
									buildingEntityType = BuildingEntityType.ET_GonTotem;
									break;
							}
							if (SelectNextBuildingOfType(buildingEntityType) == false)
							{
								return;
							}
						}
					}

					PlaceRallyPointForBuilding();
					break;
				}
			// Sage buildings map onto the same shared types, for example nest to ET_Barracks and
			// crystal well to ET_GatherHut.
			case ChooseFactionType.FactionType_FactionSuzn:
				{
					foreach (string actionName in findSageBuildingActions)
					{
						if (isLocalPlayer && InputController.Instance.GetButtonDown(actionName))
						{
							string entityTypeName = actionName.Remove(0, 6).Insert(0, "ET_");
							switch (entityTypeName)
							{
								case "ET_SettlementSage":
									buildingEntityType = BuildingEntityType.ET_Settlement;
									break;
								case "ET_NestSage":
									buildingEntityType = BuildingEntityType.ET_Barracks;
									break;
								case "ET_HealingSpringSage":
									buildingEntityType = BuildingEntityType.ET_MedicHut;
									break;
								case "ET_BeastDenSage":
									buildingEntityType = BuildingEntityType.ET_Stables;
									break;
								case "ET_GuardianCircleSage":
									buildingEntityType = BuildingEntityType.ET_BerserkerHut;
									break;
								case "ET_CrystalHatcherySage":
									buildingEntityType = BuildingEntityType.ET_TradePost;
									break;
								case "ET_CrystalWellSage":
									buildingEntityType = BuildingEntityType.ET_GatherHut;
									break;
								case "ET_GonSmitherySage":
									buildingEntityType = BuildingEntityType.ET_GonSmithery;
									break;
								case "ET_GonCatalystSage":
									buildingEntityType = BuildingEntityType.ET_GonTotem;
									break;
							}
							if (SelectNextBuildingOfType(buildingEntityType) == false)
							{
								return;
							}
						}
					}

					PlaceRallyPointForBuilding();
					break;
				}
		}
	}
}
