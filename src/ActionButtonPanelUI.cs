/*
 * Drives the bottom action panel of the player UI for whatever the local player has selected. The
 * constructor looks up four button groups under PlayerUI/BottomUIPanel/ActionPanel: unit commands
 * with their stances, building queue controls with their stances, the builder's construction grid,
 * and skill buttons. It wires their click handlers and hides them all. Each frame Update refreshes
 * the stance highlights, handles hotkeys and the pending rally-point click, and updates the unit
 * ability button. When the static ShouldRefreshSelection flag is set, it also picks which groups
 * to show and links the construction and skill buttons to the selected entity.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ActionButtonPanelUI
{
	/// <summary>
	/// Each "...Active" flag mirrors whether its group's GameObject is active, so the Toggle
	/// methods only call SetActive when the state actually changes. Each flag starts true, so the
	/// first Toggle(false) made during initialization really hides the group.
	/// </summary>
	private bool _stanceButtonsActive = true;
	private Transform _stanceButtonGroup;
	public Button StandardAggressiveStance;
	public Button StandardDefensiveStance;
	public Button StandardStandGround;
	public Button StandStop;
	public GameObject StandardAggressiveStanceHighlight;
	public GameObject StandardDefensiveStanceHighlight;
	public GameObject StandardStandGroundHighlight;
	private bool _standardButtonsActive = true;
	private Transform _standardButtonGroup;
	public Button StandardAttackMove;
	public Button StandardPatrol;
	public Button StandardRepair;
	public Button StandardBuild;
	public Button StandardStopCommand;
	public Button UnitAbilityCommand;
	public Image UnitAbilityCooldownImage;
	public Image UnitAbilityIcon;
	public TMPro.TextMeshProUGUI UnitAbilityCooldownText;
	private InfoPanelTrigger _infoPanelTriggerObject;
	private bool _buildingStanceButtonsActive = true;
	private Transform _buildingStanceButtonGroup;
	private Button _buildingAggressiveStance;
	private Button _buildingDefensiveStance;
	private Button _buildingStandGround;
	private GameObject _buildingAggressiveStanceHighlight;
	private GameObject _buildingDefensiveStanceHighlight;
	private GameObject _buildingStandGroundHighlight;
	private Button _rallyPointButton;
	/// <summary>
	/// Time.frameCount of the frame the rally point button was clicked. HandleHotKeyInput ignores a
	/// SelectBuildSkill release on that same frame, so the click that pressed the button does not
	/// also place the rally point.
	/// </summary>
	private int _rallyClickedFrameCount;
	/// <summary>
	/// Static, so other code can see or cancel rally-point placement. It is set by
	/// OnClickRallyPoint and cleared when a placement click is handled or when the selection
	/// refreshes.
	/// </summary>
	public static bool SettingRallyPoint;
	private bool _buildingButtonsActive = true;
	private Transform _buildingButtonGroup;
	public Button BuildingCancelCommand;
	/// <summary>
	/// Eight production-queue buttons found by name, ActionButton_1_1 through ActionButton_4_2 (i
	/// from 1 to 4, j from 1 to 2). They are matched to abilities by their GridPosition, not by
	/// list order.
	/// </summary>
	public List<ActionButton> UnitConstructionButtons = new List<ActionButton>();
	private bool _builderButtonsActive = true;
	private Transform _builderButtonGroup;
	/// <summary>
	/// Twelve builder construction buttons, ActionButton_1_1 through ActionButton_4_3, also matched
	/// by GridPosition.
	/// </summary>
	private List<ActionButton> _builderButtons = new List<ActionButton>();
	private SkillButton[] _skillButtons;
	private Button _backButton;
	private HumanPlayer _player;
	/// <summary>
	/// Last attack state shown by each set of stance highlights. It starts as Aggressive to match
	/// the highlights that the Initialize methods switch on, so RefreshHighlightedStates only
	/// redraws when the entity's state differs.
	/// </summary>
	private EntityAiBehaviour.UnitAttackState CurrentToggledUnitState = EntityAiBehaviour.UnitAttackState.Aggressive;
	private EntityAiBehaviour.UnitAttackState CurrentToggledBuildingState = EntityAiBehaviour.UnitAttackState.Aggressive;
	/// <summary>
	/// Static request flag. The selection-dependent layout and button linking in Update run only
	/// while it is true. Update clears it on most branches, and OnClickBuildingCancelCommand sets
	/// it again.
	/// </summary>
	public static bool ShouldRefreshSelection;
	/// <summary>
	/// The entity the panel layout was last built for. It is set only in the refresh part of
	/// Update, and most click handlers read it as the primary selection.
	/// </summary>
	private BaseEntity CurrentlySelectedEntity;

	/// <summary>
	/// Every Initialize method must run before the first Update, since the Toggle and hotkey code
	/// dereferences the group transforms and buttons found here without checks.
	/// </summary>
	public ActionButtonPanelUI(HumanPlayer player)
	{
		_player = player;
		InitializeStandardButtons();
		InitializeBuildingButtons();
		InitializeBuilderButtons();
		// StandardButtons sits directly under ActionPanel, so this hides the whole action panel,
		// not just the standard group.
		_standardButtonGroup.parent.gameObject.SetActive(false);
	}

	private void ToggleStanceButtonsPanel(bool toggle)
	{
		if (_stanceButtonsActive != toggle)
		{
			_stanceButtonsActive = toggle;
			_stanceButtonGroup.gameObject.SetActive(toggle);
		}
	}

	private void InitializeStandardButtons()
	{
		// Each Initialize method calls ActivateMenu("PlayerUI", true) again and walks the same
		// path to the ActionPanel.
		Transform transform = UIManager.Instance.ActivateMenu("PlayerUI", true).transform;
		Transform transform2 = transform.Find("BottomUIPanel").Find("ActionPanel").transform;
		_standardButtonGroup = transform2.Find("StandardButtons").transform;
		// The true argument also collects SkillButtons on inactive children, so skill buttons are
		// found even while their groups are hidden.
		_skillButtons = transform2.GetComponentsInChildren<SkillButton>(true);
		_stanceButtonGroup = transform2.Find("StanceButtons").transform;
		StandardAggressiveStanceHighlight = _stanceButtonGroup.Find("AggressiveHighlight").gameObject;
		StandardDefensiveStanceHighlight = _stanceButtonGroup.Find("DefensiveHighlight").gameObject;
		StandardStandGroundHighlight = _stanceButtonGroup.Find("StandGroundHighlight").gameObject;
		// Aggressive starts highlighted to agree with the initial value of
		// CurrentToggledUnitState.
		StandardAggressiveStanceHighlight.SetActive(true);
		StandardDefensiveStanceHighlight.SetActive(false);
		StandardStandGroundHighlight.SetActive(false);
		StandardAggressiveStance = _stanceButtonGroup.Find("AggressiveStanceBtn").GetComponent<Button>();
		// Clearing listeners added from script before adding this one keeps the button at a single
		// handler even if initialization runs again on the same UI.
		StandardAggressiveStance.onClick.RemoveAllListeners();
		StandardAggressiveStance.onClick.AddListener(OnClickStandardAggressiveStance);
		StandardAggressiveStance.GetComponent<InfoPanelTrigger>().Init(Language.Get("AGGRESSIVE_STANCE"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
		StandardDefensiveStance = _stanceButtonGroup.Find("DefensiveStanceBtn").GetComponent<Button>();
		StandardDefensiveStance.onClick.RemoveAllListeners();
		StandardDefensiveStance.onClick.AddListener(OnClickStandardDefensiveStance);
		StandardDefensiveStance.GetComponent<InfoPanelTrigger>().Init(Language.Get("DEFENSIVE_STANCE"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
		StandardStandGround = _stanceButtonGroup.Find("StandGroundBtn").GetComponent<Button>();
		StandardStandGround.onClick.RemoveAllListeners();
		StandardStandGround.onClick.AddListener(OnClickStandardStandGround);
		StandardStandGround.GetComponent<InfoPanelTrigger>().Init(Language.Get("STAND_GROUND"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
		// The stance group's own stop button is optional. When it exists, it runs the same handler
		// as the standard stop command.
		if ((bool)_stanceButtonGroup.Find("StopCommandStanceBtn"))
		{
			StandStop = _stanceButtonGroup.Find("StopCommandStanceBtn").GetComponent<Button>();
			StandStop.onClick.RemoveAllListeners();
			StandStop.onClick.AddListener(OnClickStandardStopCommand);
			StandStop.GetComponent<InfoPanelTrigger>().Init(Language.Get("STOP_COMMAND"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
		}
		StandardAttackMove = _standardButtonGroup.Find("AttackMoveBtn").GetComponent<Button>();
		StandardAttackMove.onClick.RemoveAllListeners();
		StandardAttackMove.onClick.AddListener(OnClickStandardAttackMove);
		StandardAttackMove.GetComponent<InfoPanelTrigger>().Init(Language.Get("ATTACK_MOVE"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
		StandardPatrol = _standardButtonGroup.Find("PatrolBtn").GetComponent<Button>();
		StandardPatrol.onClick.RemoveAllListeners();
		StandardPatrol.onClick.AddListener(OnClickStandardPatrol);
		StandardPatrol.GetComponent<InfoPanelTrigger>().Init(Language.Get("PATROL_COMMAND"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
		StandardRepair = _standardButtonGroup.Find("RepairBtn").GetComponent<Button>();
		StandardRepair.onClick.RemoveAllListeners();
		StandardRepair.onClick.AddListener(OnClickStandardRepair);
		StandardRepair.GetComponent<InfoPanelTrigger>().Init(Language.Get("REPAIR_COMMAND"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
		// For the Sage faction, repair starts hidden. Update later re-enables it for villagers
		// whose FactionType is not Sage.
		if (_player.GetFactionType() == FactionType.FT_Sage)
		{
			StandardRepair.gameObject.SetActive(false);
		}
		StandardBuild = _standardButtonGroup.Find("BuildBtn").GetComponent<Button>();
		StandardBuild.onClick.RemoveAllListeners();
		StandardBuild.onClick.AddListener(OnClickStandardBuild);
		StandardBuild.GetComponent<InfoPanelTrigger>().Init(Language.Get("BUILD_COMMAND"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
		StandardStopCommand = _standardButtonGroup.Find("StopCommandBtn").GetComponent<Button>();
		StandardStopCommand.onClick.RemoveAllListeners();
		StandardStopCommand.onClick.AddListener(OnClickStandardStopCommand);
		StandardStopCommand.GetComponent<InfoPanelTrigger>().Init(Language.Get("STOP_COMMAND"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
		UnitAbilityCommand = _standardButtonGroup.Find("UnitAbilityBtn").GetComponent<Button>();
		UnitAbilityCommand.onClick.RemoveAllListeners();
		// A mouse click passes true, so OnClickUnitAbilityCommand skips its key-down check, which
		// only applies to hotkey presses.
		UnitAbilityCommand.onClick.AddListener(delegate
		{
			OnClickUnitAbilityCommand(true);
		});
		UnitAbilityCommand.GetComponent<InfoPanelTrigger>().Init(Language.Get("UNIT_ABILITY"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
		UnitAbilityCooldownImage = UnitAbilityCommand.transform.Find("CooldownImage").GetComponent<Image>();
		UnitAbilityIcon = UnitAbilityCommand.transform.Find("icon").GetComponent<Image>();
		UnitAbilityCooldownText = UnitAbilityCommand.transform.Find("Cooldown").GetComponent<TMPro.TextMeshProUGUI>();
		// The ability button's tooltip trigger is cached here, because Update re-initializes it
		// every frame with the selected entity's ability tooltip.
		_infoPanelTriggerObject = UnitAbilityCommand.GetComponent<InfoPanelTrigger>();
		_standardButtonsActive = true;
		ToggleStandardButtonsPanel(false);
	}

	private void ToggleStandardButtonsPanel(bool toggle)
	{
		if (_standardButtonsActive != toggle)
		{
			_standardButtonsActive = toggle;
			_standardButtonGroup.gameObject.SetActive(toggle);
		}
	}

	private void ToggleBuildingStanceButtons(bool toggle)
	{
		if (_buildingStanceButtonsActive != toggle)
		{
			_buildingStanceButtonsActive = toggle;
			_buildingStanceButtonGroup.gameObject.SetActive(toggle);
		}
	}

	private void ToggleRallyPointButton(bool toggle)
	{
	}

	private void InitializeBuildingButtons()
	{
		Transform transform = UIManager.Instance.ActivateMenu("PlayerUI", true).transform;
		Transform transform2 = transform.Find("BottomUIPanel").Find("ActionPanel").transform;
		_buildingButtonGroup = transform2.Find("BuildingButtons").transform;
		_buildingStanceButtonGroup = transform2.Find("BuildingStanceButtons").transform;
		_buildingAggressiveStanceHighlight = _buildingStanceButtonGroup.Find("AggressiveHighlight").gameObject;
		_buildingDefensiveStanceHighlight = _buildingStanceButtonGroup.Find("DefensiveHighlight").gameObject;
		_buildingStandGroundHighlight = _buildingStanceButtonGroup.Find("StandGroundHighlight").gameObject;
		_buildingAggressiveStanceHighlight.SetActive(true);
		_buildingDefensiveStanceHighlight.SetActive(false);
		_buildingStandGroundHighlight.SetActive(false);
		_buildingAggressiveStance = _buildingStanceButtonGroup.Find("AggressiveStanceBtn").GetComponent<Button>();
		_buildingAggressiveStance.onClick.RemoveAllListeners();
		_buildingAggressiveStance.onClick.AddListener(OnClickBuildingAggressiveStance);
		_buildingAggressiveStance.GetComponent<InfoPanelTrigger>().Init(Language.Get("AGGRESSIVE_STANCE"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
		_buildingDefensiveStance = _buildingStanceButtonGroup.Find("DefensiveStanceBtn").GetComponent<Button>();
		_buildingDefensiveStance.onClick.RemoveAllListeners();
		_buildingDefensiveStance.onClick.AddListener(OnClickBuildingDefensiveStance);
		_buildingDefensiveStance.GetComponent<InfoPanelTrigger>().Init(Language.Get("DEFENSIVE_STANCE"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
		_buildingStandGround = _buildingStanceButtonGroup.Find("StandGroundBtn").GetComponent<Button>();
		_buildingStandGround.onClick.RemoveAllListeners();
		_buildingStandGround.onClick.AddListener(OnClickBuildingStandGround);
		_buildingStandGround.GetComponent<InfoPanelTrigger>().Init(Language.Get("STAND_GROUND"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
		// The rally point button is optional. When it is missing, _rallyPointButton stays null,
		// and the hotkey labelling checks for that before using it.
		Transform transform3 = transform2.Find("RallyPointButton");
		if ((bool)transform3)
		{
			_rallyPointButton = transform3.GetComponent<Button>();
			_rallyPointButton.onClick.RemoveAllListeners();
			_rallyPointButton.onClick.AddListener(OnClickRallyPoint);
			_rallyPointButton.GetComponent<InfoPanelTrigger>().Init(Language.Get("SETRALLYPOINT"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
		}
		BuildingCancelCommand = _buildingButtonGroup.Find("CancelCommandBtn").GetComponent<Button>();
		BuildingCancelCommand.onClick.RemoveAllListeners();
		BuildingCancelCommand.onClick.AddListener(OnClickBuildingCancelCommand);
		BuildingCancelCommand.GetComponent<InfoPanelTrigger>().Init(Language.Get("CANCELQUEUE"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
		// The nested loops build the names ActionButton_1_1, ActionButton_1_2, ActionButton_2_1
		// ... ActionButton_4_2. A missing name makes Find return null and GetComponent throw.
		for (int i = 1; i < 5; i++)
		{
			for (int j = 1; j < 3; j++)
			{
				UnitConstructionButtons.Add(_buildingButtonGroup.Find("ActionButton_" + i + "_" + j).GetComponent<ActionButton>());
			}
		}
		_buildingButtonsActive = true;
		ToggleBuildingButtonsPanel(false);
	}

	private void ToggleBuildingButtonsPanel(bool toggle)
	{
		if (_buildingButtonsActive != toggle)
		{
			_buildingButtonsActive = toggle;
			_buildingButtonGroup.gameObject.SetActive(toggle);
		}
	}

	private void InitializeBuilderButtons()
	{
		Transform transform = UIManager.Instance.ActivateMenu("PlayerUI", true).transform;
		Transform transform2 = transform.Find("BottomUIPanel").Find("ActionPanel").transform;
		_builderButtonGroup = transform2.Find("BuilderButtons").transform;
		// j runs 1 to 3 here, so the builder grid has three columns per row and 12 buttons in
		// total, against 8 for the building grid.
		for (int i = 1; i < 5; i++)
		{
			for (int j = 1; j < 4; j++)
			{
				_builderButtons.Add(_builderButtonGroup.Find("ActionButton_" + i + "_" + j).GetComponent<ActionButton>());
			}
		}
		_backButton = _builderButtonGroup.Find("BackBtn").GetComponent<Button>();
		// The back button's hotkey is CancelCommandGlobal (see HandleHotKeyInput), the same action
		// as the stop command. Which one fires depends on whether the builder group is active.
		_backButton.onClick.AddListener(OnClickReturnToStandard);
		_backButton.GetComponent<InfoPanelTrigger>().Init(Language.Get("BACK_INFO"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
		_builderButtonsActive = true;
		ToggleBuilderButtonsPanel(false);
	}

	private void ToggleBuilderButtonsPanel(bool toggle)
	{
		if (_builderButtonsActive != toggle)
		{
			_builderButtonsActive = toggle;
			_builderButtonGroup.gameObject.SetActive(toggle);
		}
	}

	/// <summary>
	/// Shows the key bound to actionName for the first Rewired player in letterLabel. The label's
	/// parent frame is hidden when the lookup returns "NO_HOTKEY".
	/// </summary>
	private void SetHotkeyForButton(string actionName, Text letterLabel)
	{
		string text = string.Empty;
		// If Rewired is not ready, text stays empty. That is not "NO_HOTKEY", so the frame stays
		// visible with a blank label.
		if (Rewired.ReInput.isReady)
		{
			text = ActionButton.FindMappedKey(actionName, Rewired.ReInput.players.GetPlayer(0));
		}
		if (letterLabel != null)
		{
			letterLabel.transform.parent.gameObject.SetActive(text != "NO_HOTKEY");
			letterLabel.text = text;
		}
	}

	/// <summary>
	/// Syncs the stance highlights with the selected entity's attack state. Unit stances come from
	/// AIBehaviour, and building stances come from AbilityCollection.UnitAttackState on entities
	/// that also have a building component. Each block returns as soon as its state matches the
	/// cached value, so unchanged frames do no SetActive work.
	/// </summary>
	public void RefreshHighlightedStates()
	{
		if ((bool)CurrentlySelectedEntity)
		{
			if (CurrentlySelectedEntity.HasAIBehaviour)
			{
				// When the cached unit state already matches, the whole method returns here,
				// before the building-stance block below is reached.
				if (CurrentToggledUnitState == CurrentlySelectedEntity.AIBehaviour.GetAttackState())
				{
					return;
				}
				CurrentToggledUnitState = CurrentlySelectedEntity.AIBehaviour.GetAttackState();
				switch (CurrentlySelectedEntity.AIBehaviour.GetAttackState())
				{
				case EntityAiBehaviour.UnitAttackState.StandGround:
					StandardAggressiveStanceHighlight.SetActive(false);
					StandardDefensiveStanceHighlight.SetActive(false);
					StandardStandGroundHighlight.SetActive(true);
					break;
				case EntityAiBehaviour.UnitAttackState.Aggressive:
					StandardAggressiveStanceHighlight.SetActive(true);
					StandardDefensiveStanceHighlight.SetActive(false);
					StandardStandGroundHighlight.SetActive(false);
					break;
				case EntityAiBehaviour.UnitAttackState.Defensive:
					StandardAggressiveStanceHighlight.SetActive(false);
					StandardDefensiveStanceHighlight.SetActive(true);
					StandardStandGroundHighlight.SetActive(false);
					break;
				}
			}
			// Building stances are the attack state a production building gives the units it
			// makes, kept on its AbilityCollection rather than on an AIBehaviour.
			if (CurrentlySelectedEntity.HasAbilityCollection && CurrentlySelectedEntity.HasBuildingComponent)
			{
				if (CurrentToggledBuildingState == CurrentlySelectedEntity.AbilityCollection.UnitAttackState)
				{
					return;
				}
				CurrentToggledBuildingState = CurrentlySelectedEntity.AbilityCollection.UnitAttackState;
				switch (CurrentlySelectedEntity.AbilityCollection.UnitAttackState)
				{
				case EntityAiBehaviour.UnitAttackState.StandGround:
					_buildingAggressiveStanceHighlight.SetActive(false);
					_buildingDefensiveStanceHighlight.SetActive(false);
					_buildingStandGroundHighlight.SetActive(true);
					break;
				case EntityAiBehaviour.UnitAttackState.Aggressive:
					_buildingAggressiveStanceHighlight.SetActive(true);
					_buildingDefensiveStanceHighlight.SetActive(false);
					_buildingStandGroundHighlight.SetActive(false);
					break;
				case EntityAiBehaviour.UnitAttackState.Defensive:
					_buildingAggressiveStanceHighlight.SetActive(false);
					_buildingDefensiveStanceHighlight.SetActive(true);
					_buildingStandGroundHighlight.SetActive(false);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Hides every group through the Toggle methods, which also resets each "...Active" flag, so
	/// the next selection refresh starts from an empty panel.
	/// </summary>
	public void Restart()
	{
		ToggleBuilderButtonsPanel(false);
		ToggleBuildingButtonsPanel(false);
		ToggleBuildingStanceButtons(false);
		ToggleRallyPointButton(false);
		ToggleStandardButtonsPanel(false);
		ToggleStanceButtonsPanel(false);
	}

	public void HandleHotKeyInput()
	{
		// While GeneralPlayerUI.UpdateKeybinds is true, every button's hotkey letter is re-read
		// each frame from the button's SkillLetterFrame/Text child.
		if (GeneralPlayerUI.UpdateKeybinds)
		{
			SetHotkeyForButton("AggressiveStanceBuildingGlobal", _buildingAggressiveStance.transform.Find("SkillLetterFrame").transform.Find("Text").GetComponent<Text>());
			SetHotkeyForButton("DefensiveStanceBuildingGlobal", _buildingDefensiveStance.transform.Find("SkillLetterFrame").transform.Find("Text").GetComponent<Text>());
			SetHotkeyForButton("StandGroundBuildingGlobal", _buildingStandGround.transform.Find("SkillLetterFrame").transform.Find("Text").GetComponent<Text>());
			SetHotkeyForButton("CancelQueueGlobal", BuildingCancelCommand.transform.Find("SkillLetterFrame").transform.Find("Text").GetComponent<Text>());
			SetHotkeyForButton("AggressiveStanceGlobal", StandardAggressiveStance.transform.Find("SkillLetterFrame").transform.Find("Text").GetComponent<Text>());
			SetHotkeyForButton("DefensiveStanceGlobal", StandardDefensiveStance.transform.Find("SkillLetterFrame").transform.Find("Text").GetComponent<Text>());
			SetHotkeyForButton("StandGroundGlobal", StandardStandGround.transform.Find("SkillLetterFrame").transform.Find("Text").GetComponent<Text>());
			SetHotkeyForButton("AttackMoveGlobal", StandardAttackMove.transform.Find("SkillLetterFrame").transform.Find("Text").GetComponent<Text>());
			SetHotkeyForButton("PatrolGlobal", StandardPatrol.transform.Find("SkillLetterFrame").transform.Find("Text").GetComponent<Text>());
			SetHotkeyForButton("ToggleBuildMenuGlobal", StandardBuild.transform.Find("SkillLetterFrame").transform.Find("Text").GetComponent<Text>());
			SetHotkeyForButton("RepairGlobal", StandardRepair.transform.Find("SkillLetterFrame").transform.Find("Text").GetComponent<Text>());
			SetHotkeyForButton("CancelCommandGlobal", StandardStopCommand.transform.Find("SkillLetterFrame").transform.Find("Text").GetComponent<Text>());
			SetHotkeyForButton("ActiveAbilityGlobal", UnitAbilityCommand.transform.Find("SkillLetterFrame").transform.Find("Text").GetComponent<Text>());
			SetHotkeyForButton("CancelCommandGlobal", _backButton.transform.Find("SkillLetterFrame").transform.Find("Text").GetComponent<Text>());
			if ((bool)_rallyPointButton)
			{
				SetHotkeyForButton("SetRallyPointGlobal", _rallyPointButton.transform.Find("SkillLetterFrame").transform.Find("Text").GetComponent<Text>());
			}
		}
		// Hotkeys follow the visible groups. While the builder grid is open, the only hotkey
		// handled is CancelCommandGlobal, which returns to the standard buttons. Otherwise the
		// building and standard hotkeys are checked independently, each only while its group is
		// active.
		if (!_builderButtonsActive)
		{
			if (_buildingButtonsActive)
			{
				if (InputController.Instance.GetButtonDown("AggressiveStanceBuildingGlobal", false))
				{
					OnClickBuildingAggressiveStance();
				}
				if (InputController.Instance.GetButtonDown("DefensiveStanceBuildingGlobal", false))
				{
					OnClickBuildingDefensiveStance();
				}
				if (InputController.Instance.GetButtonDown("StandGroundBuildingGlobal", false))
				{
					OnClickBuildingStandGround();
				}
				if (InputController.Instance.GetButtonDown("CancelQueueGlobal", false))
				{
					OnClickBuildingCancelCommand();
				}
			}
			if (_standardButtonsActive)
			{
				if (InputController.Instance.GetButtonDown("AggressiveStanceGlobal", false))
				{
					OnClickStandardAggressiveStance();
				}
				if (InputController.Instance.GetButtonDown("DefensiveStanceGlobal", false))
				{
					OnClickStandardDefensiveStance();
				}
				if (InputController.Instance.GetButtonDown("StandGroundGlobal", false))
				{
					OnClickStandardStandGround();
				}
				if (InputController.Instance.GetButtonDown("AttackMoveGlobal", false))
				{
					OnClickStandardAttackMove();
				}
				if (InputController.Instance.GetButtonDown("PatrolGlobal", false))
				{
					OnClickStandardPatrol();
				}
				// Build and repair hotkeys only act when the current selection is a villager. That
				// matches Update, which shows those buttons only for villagers.
				if (CurrentlySelectedEntity.UnitEntityType == UnitEntityType.ET_Villager)
				{
					if (InputController.Instance.GetButtonDown("ToggleBuildMenuGlobal", false))
					{
						OnClickStandardBuild();
					}
					if (InputController.Instance.GetButtonDown("RepairGlobal", false))
					{
						OnClickStandardRepair();
					}
				}
				if (InputController.Instance.GetButtonDown("CancelCommandGlobal", false))
				{
					OnClickStandardStopCommand();
				}
				// GetButton is true on every frame the key is held, not just the first.
				// OnClickUnitAbilityCommand then checks GetButtonDown again for abilities that are
				// neither targetable nor placeable. So holding the key re-triggers only targetable
				// or placeable abilities each frame, and instant abilities fire once per press.
				if (InputController.Instance.GetButton("ActiveAbilityGlobal", false))
				{
					OnClickUnitAbilityCommand(false);
				}
			}
		}
		else if (_builderButtonsActive && InputController.Instance.GetButtonDown("CancelCommandGlobal", false))
		{
			OnClickReturnToStandard();
		}
		// Rally placement completes on the release of SelectBuildSkill. It needs a pending rally
		// point and a frame later than the one where the rally button was clicked. Otherwise the
		// method stops here.
		if (!SettingRallyPoint || _rallyClickedFrameCount == Time.frameCount || !InputController.Instance.GetButtonUp("SelectBuildSkill", false))
		{
			return;
		}
		// The pending state is cleared before the raycast, so a click that hits nothing still ends
		// placement mode.
		SettingRallyPoint = false;
		RaycastHit hitInfo;
		bool hitSomething;
		// Over the minimap, the ray starts at the world position under the minimap cursor and
		// points straight down. It can only hit terrain, so clicks on the minimap always produce a
		// ground point, never a unit target.
		if (GameCamera.Instance.oMinimapHandler.bMouseIsOnMap)
		{
			Ray ray = new Ray(GameCamera.Instance.oMinimapHandler.GetWorldSpaceMinimapPosition(), Vector3.down);
			hitSomething = Physics.Raycast(ray, out hitInfo, Data.LocalGameSettings.fRayCastDistance, Utility.RayCastOnlyTerrain);
		}
		else
		{
			Ray ray2 = GameCamera.MainCamera.ScreenPointToRay(Input.mousePosition);
			// In the main view, the ray goes from the camera through the mouse, and both terrain
			// and entities count as hits.
			hitSomething = Physics.Raycast(ray2, out hitInfo, Data.LocalGameSettings.fRayCastDistance, Utility.RayCastOnlyTerrain | Utility.RayCastOnlyEntities);
		}
		if (!hitSomething)
		{
			return;
		}
		Entity_Unit component = hitInfo.collider.gameObject.GetComponent<Entity_Unit>();
		// Clicking a unit sets a rally target instead of a point. A selected entity with a turret
		// component first gets a chance to treat the click as an enemy click through
		// HandleClickOnEnemy. The rally target is sent only when there is no turret or it returns
		// false.
		if ((bool)component)
		{
			if (CurrentlySelectedEntity.turretComponent == null || !CurrentlySelectedEntity.turretComponent.HandleClickOnEnemy())
			{
				WarpartyPlayer.Local.CmdSetRallyTarget(CurrentlySelectedEntity.gameObject, false, hitInfo.collider.gameObject, InputController.Instance.GetButton("SequenceCommand", false));
			}
		}
		else
		{
			Vector3 navmeshPoint;
			// The ground hit is projected onto the navmesh, and navmeshPoint is sent as the rally
			// point. SequenceCommand held is passed along as the final flag of both rally
			// commands.
			Utility.IsPointOnNavmesh(hitInfo.point, 0f, out navmeshPoint);
			WarpartyPlayer.Local.CmdSetRallyPoint(CurrentlySelectedEntity.gameObject, false, navmeshPoint, InputController.Instance.GetButton("SequenceCommand", false));
		}
	}

	/// <summary>
	/// Per-frame entry point. entity is the entity the caller treats as the primary selection. The
	/// stance highlights and hotkeys run first, using CurrentlySelectedEntity as it was left by
	/// earlier refreshes. Then the ability button is updated. Only when ShouldRefreshSelection is
	/// set is the panel layout rebuilt.
	/// </summary>
	public void Update(BaseEntity entity)
	{
		RefreshHighlightedStates();
		HandleHotKeyInput();
		// The ability button is shown only when the entity has an active ability and every ability
		// widget was found. In any other case it is hidden.
		if ((bool)entity && (bool)entity.ActiveAbility && (bool)UnitAbilityCommand && (bool)UnitAbilityCooldownImage && (bool)UnitAbilityCooldownText && (bool)UnitAbilityIcon)
		{
			UnitAbilityCommand.gameObject.SetActive(true);
			if ((bool)_infoPanelTriggerObject)
			{
				_infoPanelTriggerObject.Init(Language.Get(entity.ActiveAbilityUnit.TooltipCode), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
			}
			BaseEntity baseEntity = entity;
			if ((bool)entity.ActiveAbility && entity.ActiveAbility.IsOnCooldown && (bool)WarpartyPlayer.Local)
			{
				foreach (BaseEntity item in WarpartyPlayer.Local.oSelected)
				{
					if ((bool)item && item.UnitEntityType == entity.UnitEntityType)
					{
						if ((bool)item.ActiveAbility && !item.ActiveAbility.IsOnCooldown)
						{
							baseEntity = item;
							break;
						}
						// This compares against the passed entity's timer, not the best one found
						// so far, so the last qualifying item in oSelected wins. For example, with
						// timers 20 (passed), 10 and 15 in selection order, the entity with 15 is
						// shown.
						if ((bool)item.ActiveAbility && item.ActiveAbility.GetCooldownTimer() < entity.ActiveAbility.GetCooldownTimer())
						{
							baseEntity = item;
						}
					}
				}
			}
			if (baseEntity.ActiveAbility.IsOnCooldown)
			{
				UnitAbilityCommand.interactable = false;
				// The fill is the remaining fraction of the cooldown, and the text is the
				// remaining time truncated to an int. For example, a timer of 12.7 on a cooldown
				// of 30 gives a fill of about 0.42 and the text "12".
				UnitAbilityCooldownImage.fillAmount = baseEntity.ActiveAbility.GetCooldownTimer() / baseEntity.ActiveAbility.Cooldown;
				UnitAbilityCooldownText.text = ((int)baseEntity.ActiveAbility.GetCooldownTimer()).ToString();
			}
			else
			{
				UnitAbilityCommand.interactable = true;
				UnitAbilityCooldownImage.fillAmount = 0f;
				UnitAbilityCooldownText.text = string.Empty;
			}
			UnitAbilityIcon.sprite = baseEntity.ActiveAbility.AbilityIcon;
			entity = baseEntity;
		}
		else if ((bool)UnitAbilityCommand)
		{
			UnitAbilityCommand.gameObject.SetActive(false);
		}
		if (!ShouldRefreshSelection)
		{
			return;
		}
		// Any selection refresh cancels a pending rally-point placement.
		SettingRallyPoint = false;
		// Skill buttons are linked only for entities the player owns, and all of them are unlinked
		// otherwise. The null check written as entity != null goes through UnityEngine.Object's
		// overloaded operator, so destroyed entities count as null.
		LinkUpSkillButtons((entity != null && entity.GetOwner() == _player) ? entity.GetComponent<EntitySkillCollectionComponent>() : null);
		// No entity, or an entity owned by someone else, clears the selection and hides every
		// group.
		if (entity == null || entity.GetOwner() != _player)
		{
			CurrentlySelectedEntity = null;
			ToggleStandardButtonsPanel(false);
			ToggleStanceButtonsPanel(false);
			ToggleBuildingButtonsPanel(false);
			ToggleBuildingStanceButtons(false);
			ToggleRallyPointButton(false);
			ToggleBuilderButtonsPanel(false);
		}
		else if (CurrentlySelectedEntity != null && CurrentlySelectedEntity == entity)
		{
			// The entity is the same one the panel was built for, so the group visibility is kept,
			// for example an open builder grid, and only the construction buttons are relinked
			// because their availability may have changed.
			if (CurrentlySelectedEntity.UnitEntityType == UnitEntityType.ET_Villager)
			{
				LinkUpBuilderButtons();
			}
			if (CurrentlySelectedEntity.HasBuildingComponent)
			{
				LinkUpBuildingButtons();
			}
			ShouldRefreshSelection = false;
		}
		else if (CurrentlySelectedEntity != null && entity != null && CurrentlySelectedEntity.UnitEntityType == UnitEntityType.ET_Villager && entity.UnitEntityType == UnitEntityType.ET_Villager)
		{
			// When moving from one villager to another, the panel layout, including an open
			// builder grid, is kept. If a construction marker exists, the construction manager and
			// the marker are pointed at the new villager's AbilityCollection, so a pending
			// placement is issued by it.
			CurrentlySelectedEntity = entity;
			if ((bool)_player.oConstructionManager && (bool)_player.oConstructionManager.oConstructionMarker)
			{
				_player.oConstructionManager.SetLastColUse(CurrentlySelectedEntity.AbilityCollection);
				_player.oConstructionManager.oConstructionMarker.GetComponent<ConstructionMarker>().entityBuildCommandSource = CurrentlySelectedEntity.AbilityCollection;
			}
			if (CurrentlySelectedEntity.UnitEntityType == UnitEntityType.ET_Villager)
			{
				LinkUpBuilderButtons();
			}
			if (CurrentlySelectedEntity.HasBuildingComponent)
			{
				LinkUpBuildingButtons();
			}
			ShouldRefreshSelection = false;
		}
		else
		{
			// This is the full rebuild for a newly selected kind of entity. It is considered only
			// for entities with AI or an ability collection, and caravans are excluded by the
			// condition below. Anything that does not qualify falls through to hiding every group.
			ShouldRefreshSelection = false;
			CurrentlySelectedEntity = entity;
			if ((bool)CurrentlySelectedEntity && (CurrentlySelectedEntity.HasAIBehaviour || CurrentlySelectedEntity.HasAbilityCollection) && CurrentlySelectedEntity.UnitEntityType != UnitEntityType.ET_Caravan)
			{
				if (CurrentlySelectedEntity.HasBuildingComponent)
				{
					ToggleBuildingButtonsPanel(true);
					// Stance and rally controls for buildings are shown only when the building can
					// create military units.
					if ((bool)CurrentlySelectedEntity.AbilityCollection && CurrentlySelectedEntity.AbilityCollection.CanCreateMilitaryUnits)
					{
						ToggleBuildingStanceButtons(true);
						ToggleRallyPointButton(true);
					}
					else
					{
						ToggleBuildingStanceButtons(false);
						ToggleRallyPointButton(false);
					}
					ToggleStandardButtonsPanel(false);
					ToggleStanceButtonsPanel(false);
					LinkUpBuildingButtons();
				}
				else
				{
					// Villagers get the build and repair buttons with no stances. Repair stays
					// hidden for the Sage faction, as at initialization. Other units get stances
					// and no build or repair.
					if (CurrentlySelectedEntity.UnitEntityType == UnitEntityType.ET_Villager)
					{
						if ((bool)StandardBuild)
						{
							StandardBuild.gameObject.SetActive(true);
						}
						if (CurrentlySelectedEntity.FactionType != FactionType.FT_Sage)
						{
							StandardRepair.gameObject.SetActive(true);
						}
						ToggleStanceButtonsPanel(false);
					}
					else if (CurrentlySelectedEntity.UnitEntityType == UnitEntityType.ET_Caravan)
					{
						if ((bool)StandardBuild)
						{
							StandardBuild.gameObject.SetActive(false);
						}
						StandardRepair.gameObject.SetActive(false);
						ToggleStanceButtonsPanel(false);
					}
					else
					{
						if ((bool)StandardBuild)
						{
							StandardBuild.gameObject.SetActive(false);
						}
						StandardRepair.gameObject.SetActive(false);
						ToggleStanceButtonsPanel(true);
					}
					ToggleBuildingButtonsPanel(false);
					ToggleBuildingStanceButtons(false);
					ToggleRallyPointButton(false);
					ToggleStandardButtonsPanel(true);
				}
				// Every full rebuild closes the builder grid. It only opens again through
				// OnClickStandardBuild.
				ToggleBuilderButtonsPanel(false);
				return;
			}
			ToggleStandardButtonsPanel(false);
			ToggleStanceButtonsPanel(false);
			ToggleBuildingButtonsPanel(false);
			ToggleBuildingStanceButtons(false);
			ToggleRallyPointButton(false);
			ToggleBuilderButtonsPanel(false);
		}
	}

	/// <summary>
	/// Unlinks every production button, then links each available construction ability on the
	/// selected entity to the button with the same integer GridPosition. An ability with no
	/// matching button is not shown. If two abilities share a position, the later one in the loop
	/// wins.
	/// </summary>
	private void LinkUpBuildingButtons()
	{
		if (CurrentlySelectedEntity == null)
		{
			return;
		}
		foreach (ActionButton unitConstructionButton in UnitConstructionButtons)
		{
			unitConstructionButton.Unlink();
		}
		if (!CurrentlySelectedEntity.HasAbilityCollection)
		{
			return;
		}
		foreach (BaseConstructionAbility aAbilityDescription in CurrentlySelectedEntity.AbilityCollection.aAbilityDescriptions)
		{
			// Availability is read from the out parameter isAvailable, and the call's return value
			// is not used.
			aAbilityDescription.CanStartConstruction(_player, CurrentlySelectedEntity, out var isAvailable);
			if (!isAvailable)
			{
				continue;
			}
			foreach (ActionButton unitConstructionButton2 in UnitConstructionButtons)
			{
				if ((int)aAbilityDescription.GridPosition.x == (int)unitConstructionButton2.GridPosition.x && (int)aAbilityDescription.GridPosition.y == (int)unitConstructionButton2.GridPosition.y)
				{
					unitConstructionButton2.Link(_player, CurrentlySelectedEntity.AbilityCollection, aAbilityDescription);
					// An ability placed at grid position (4, 2) also calls
					// ToggleRallyPointButton(false).
					if ((int)aAbilityDescription.GridPosition.x == 4 && (int)aAbilityDescription.GridPosition.y == 2)
					{
						ToggleRallyPointButton(false);
					}
					break;
				}
			}
		}
	}

	/// <summary>
	/// Unlinks all skill buttons, then links skills in the order the aSkills dictionary enumerates
	/// its values. Skills beyond the number of buttons are skipped, and a null collection leaves
	/// every button unlinked.
	/// </summary>
	private void LinkUpSkillButtons(EntitySkillCollectionComponent skillCollection)
	{
		foreach (SkillButton skillButton in _skillButtons)
		{
			skillButton.Unlink();
		}
		if (skillCollection == null)
		{
			return;
		}
		int i = 0;
		foreach (BaseSkill skill in skillCollection.aSkills.Values)
		{
			if (i < _skillButtons.Length)
			{
				_skillButtons[i++].Link(_player, skillCollection, skill);
			}
		}
	}

	/// <summary>
	/// Same matching as LinkUpBuildingButtons, but over the 12 builder buttons.
	/// </summary>
	private void LinkUpBuilderButtons()
	{
		if (CurrentlySelectedEntity == null)
		{
			return;
		}
		foreach (ActionButton builderButton in _builderButtons)
		{
			builderButton.Unlink();
		}
		if (!CurrentlySelectedEntity.HasAbilityCollection)
		{
			return;
		}
		foreach (BaseConstructionAbility aAbilityDescription in CurrentlySelectedEntity.AbilityCollection.aAbilityDescriptions)
		{
			aAbilityDescription.CanStartConstruction(_player, CurrentlySelectedEntity, out var isAvailable);
			if (!isAvailable)
			{
				continue;
			}
			foreach (ActionButton builderButton2 in _builderButtons)
			{
				if ((int)aAbilityDescription.GridPosition.x == (int)builderButton2.GridPosition.x && (int)aAbilityDescription.GridPosition.y == (int)builderButton2.GridPosition.y)
				{
					builderButton2.Link(_player, CurrentlySelectedEntity.AbilityCollection, aAbilityDescription);
					break;
				}
			}
		}
	}

	/// <summary>
	/// The standard stance handlers first cancel the local player's pending move modes and power
	/// use. They then send the new attack state only to selected entities with AI that are not
	/// villagers and are not already in that state, which avoids redundant commands.
	/// </summary>
	private void OnClickStandardAggressiveStance()
	{
		WarpartyPlayer.Local.GetComponent<HumanPlayer>().CancelAllMoves();
		HumanPlayer.IsUsingPower = false;
		foreach (BaseEntity item in _player.oSelected)
		{
			if (item.HasAIBehaviour && item.UnitEntityType != UnitEntityType.ET_Villager && item.AIBehaviour.GetAttackState() != EntityAiBehaviour.UnitAttackState.Aggressive)
			{
				item.AIBehaviour.CmdSetAttackState(EntityAiBehaviour.UnitAttackState.Aggressive);
			}
		}
	}

	private void OnClickStandardDefensiveStance()
	{
		WarpartyPlayer.Local.GetComponent<HumanPlayer>().CancelAllMoves();
		HumanPlayer.IsUsingPower = false;
		foreach (BaseEntity item in _player.oSelected)
		{
			if (item.HasAIBehaviour && item.UnitEntityType != UnitEntityType.ET_Villager && item.AIBehaviour.GetAttackState() != EntityAiBehaviour.UnitAttackState.Defensive)
			{
				item.AIBehaviour.CmdSetAttackState(EntityAiBehaviour.UnitAttackState.Defensive);
			}
		}
	}

	private void OnClickStandardStandGround()
	{
		WarpartyPlayer.Local.GetComponent<HumanPlayer>().CancelAllMoves();
		HumanPlayer.IsUsingPower = false;
		foreach (BaseEntity item in _player.oSelected)
		{
			if (item.HasAIBehaviour && item.UnitEntityType != UnitEntityType.ET_Villager && item.AIBehaviour.GetAttackState() != EntityAiBehaviour.UnitAttackState.StandGround)
			{
				item.AIBehaviour.CmdSetAttackState(EntityAiBehaviour.UnitAttackState.StandGround);
			}
		}
	}

	/// <summary>
	/// Attack-move, patrol and repair only switch the player into the matching command mode. The
	/// target is chosen later by the player's own click handling.
	/// </summary>
	private void OnClickStandardAttackMove()
	{
		HumanPlayer.IsUsingPower = false;
		_player.SetAttackMove();
	}

	private void OnClickStandardPatrol()
	{
		HumanPlayer.IsUsingPower = false;
		_player.SetPatrolmove();
	}

	private void OnClickStandardRepair()
	{
		HumanPlayer.IsUsingPower = false;
		_player.SetActivateRepairMove();
	}

	/// <summary>
	/// Stop goes to every selected entity with AI, villagers included, unlike the stance commands.
	/// </summary>
	private void OnClickStandardStopCommand()
	{
		WarpartyPlayer.Local.GetComponent<HumanPlayer>().CancelAllMoves();
		HumanPlayer.IsUsingPower = false;
		foreach (BaseEntity item in _player.oSelected)
		{
			if (item.HasAIBehaviour)
			{
				item.AIBehaviour.CmdStopCommand();
			}
		}
	}

	/// <summary>
	/// wasClicked is true only for a mouse click on the button. A hotkey passes false and is
	/// further limited by the key-down check below.
	/// </summary>
	private void OnClickUnitAbilityCommand(bool wasClicked = false)
	{
		if (!CurrentlySelectedEntity)
		{
			return;
		}
		UnitActiveAbility activeAbility = CurrentlySelectedEntity.ActiveAbility;
		if (!activeAbility || !_player)
		{
			return;
		}
		// Non-targetable, non-placeable abilities fire only on a click or on the first frame of
		// the key press. Targetable or placeable ones pass whenever they are called.
		if (!activeAbility.IsTargetable && !activeAbility.IsPlaceable && !InputController.Instance.GetButtonDown("ActiveAbilityGlobal", false) && !wasClicked)
		{
			return;
		}
		if ((bool)WarpartyPlayer.Local)
		{
			WarpartyPlayer.Local.CancelAllMoves();
		}
		HumanPlayer.IsUsingPower = false;
		// A global ability is triggered on every selected entity of the same unit and building
		// type. This path calls HandleAbilityClicked without checking cooldown.
		if (activeAbility.IsGlobalAbility)
		{
			for (int i = 0; i < _player.oSelected.Count; i++)
			{
				BaseEntity baseEntity = _player.oSelected[i];
				if ((bool)baseEntity && CurrentlySelectedEntity.UnitEntityType == baseEntity.UnitEntityType && CurrentlySelectedEntity.BuildingEntityType == baseEntity.BuildingEntityType)
				{
					baseEntity.GetComponent<UnitActiveAbility>().HandleAbilityClicked();
				}
			}
			return;
		}
		// A non-global ability is triggered on only the first matching selected entity that is off
		// cooldown, so repeated presses use up the group one entity at a time.
		for (int j = 0; j < _player.oSelected.Count; j++)
		{
			BaseEntity baseEntity2 = _player.oSelected[j];
			if ((bool)baseEntity2 && CurrentlySelectedEntity.UnitEntityType == baseEntity2.UnitEntityType && CurrentlySelectedEntity.BuildingEntityType == baseEntity2.BuildingEntityType && baseEntity2.HasActiveAbility && !baseEntity2.ActiveAbility.IsOnCooldown)
			{
				baseEntity2.ActiveAbility.HandleAbilityClicked();
				break;
			}
		}
	}

	/// <summary>
	/// Building stance handlers set the attack state on every selected entity that has both an
	/// ability collection and a building component. There is no check for the current state.
	/// </summary>
	private void OnClickBuildingAggressiveStance()
	{
		WarpartyPlayer.Local.GetComponent<HumanPlayer>().CancelAllMoves();
		HumanPlayer.IsUsingPower = false;
		foreach (BaseEntity item in _player.oSelected)
		{
			if (item.HasAbilityCollection && item.HasBuildingComponent)
			{
				item.AbilityCollection.CmdSetUnitAttackState(EntityAiBehaviour.UnitAttackState.Aggressive);
			}
		}
	}

	private void OnClickBuildingDefensiveStance()
	{
		WarpartyPlayer.Local.GetComponent<HumanPlayer>().CancelAllMoves();
		HumanPlayer.IsUsingPower = false;
		foreach (BaseEntity item in _player.oSelected)
		{
			if (item.HasAbilityCollection && item.HasBuildingComponent)
			{
				item.AbilityCollection.CmdSetUnitAttackState(EntityAiBehaviour.UnitAttackState.Defensive);
			}
		}
	}

	private void OnClickBuildingStandGround()
	{
		WarpartyPlayer.Local.GetComponent<HumanPlayer>().CancelAllMoves();
		HumanPlayer.IsUsingPower = false;
		foreach (BaseEntity item in _player.oSelected)
		{
			if (item.HasAbilityCollection && item.HasBuildingComponent)
			{
				item.AbilityCollection.CmdSetUnitAttackState(EntityAiBehaviour.UnitAttackState.StandGround);
			}
		}
	}

	/// <summary>
	/// Cancels queued units. Any pending construction placement is cleared first. Afterwards both
	/// SelectionInfoUI and this panel are flagged for a selection refresh, so queue displays and
	/// button availability update.
	/// </summary>
	private void OnClickBuildingCancelCommand()
	{
		WarpartyPlayer.Local.GetComponent<HumanPlayer>().CancelAllMoves();
		HumanPlayer.IsUsingPower = false;
		WarpartyPlayer.Local.oConstructionManager.ClearConstruction();
		// With a single selection, SequenceCommand held cancels up to 5 units from that building's
		// queue, otherwise 1.
		if (_player.oSelected.Count == 1)
		{
			for (int i = 0; i < (InputController.Instance.GetButton("SequenceCommand", false) ? 5 : 1); i++)
			{
				BaseEntity baseEntity = _player.oSelected[0];
				if (baseEntity.HasAbilityCollection && baseEntity.HasBuildingComponent)
				{
					baseEntity.AbilityCollection.CmdCancelLastUnitFromQueue();
				}
			}
		}
		else if (InputController.Instance.GetButton("SequenceCommand", false))
		{
			// With several buildings selected and SequenceCommand held, each building matching the
			// primary selection's unit and building type cancels one unit.
			foreach (BaseEntity item in _player.oSelected)
			{
				if (CurrentlySelectedEntity.UnitEntityType == item.UnitEntityType && CurrentlySelectedEntity.BuildingEntityType == item.BuildingEntityType && item.HasAbilityCollection && item.HasBuildingComponent)
				{
					item.AbilityCollection.CmdCancelLastUnitFromQueue();
				}
			}
		}
		else
		{
			// Without SequenceCommand, only one building cancels: the matching building with the
			// longest construction queue. The first match is taken as a starting point, and ties
			// keep the earlier one. For example, queues of 2, 5 and 3 cancel from the one with 5.
			BaseEntity baseEntity2 = null;
			foreach (BaseEntity item2 in _player.oSelected)
			{
				if (CurrentlySelectedEntity.UnitEntityType == item2.UnitEntityType && CurrentlySelectedEntity.BuildingEntityType == item2.BuildingEntityType && (baseEntity2 == null || (item2.HasAbilityCollection && item2.HasBuildingComponent && item2.AbilityCollection.aConstructionqueue.Count > baseEntity2.AbilityCollection.aConstructionqueue.Count)))
				{
					baseEntity2 = item2;
				}
			}
			if ((bool)baseEntity2)
			{
				baseEntity2.AbilityCollection.CmdCancelLastUnitFromQueue();
			}
		}
		SelectionInfoUI.ShouldRefreshSelection = true;
		ShouldRefreshSelection = true;
	}

	/// <summary>
	/// Opens the builder grid in place of the standard buttons and relinks it, so availability
	/// reflects the current resources. Nothing opens when there is no current selection.
	/// </summary>
	private void OnClickStandardBuild()
	{
		WarpartyPlayer.Local.GetComponent<HumanPlayer>().CancelAllMoves();
		HumanPlayer.IsUsingPower = false;
		WarpartyPlayer.Local.oConstructionManager.ClearConstruction();
		if (!(CurrentlySelectedEntity == null))
		{
			ToggleStandardButtonsPanel(false);
			ToggleBuilderButtonsPanel(true);
			LinkUpBuilderButtons();
		}
	}

	/// <summary>
	/// Used by the back button and, while the builder grid is open, by the CancelCommandGlobal
	/// hotkey. It drops any pending placement and shows the standard buttons again.
	/// </summary>
	private void OnClickReturnToStandard()
	{
		WarpartyPlayer.Local.GetComponent<HumanPlayer>().CancelAllMoves();
		HumanPlayer.IsUsingPower = false;
		WarpartyPlayer.Local.oConstructionManager.ClearConstruction();
		ToggleStandardButtonsPanel(true);
		ToggleBuilderButtonsPanel(false);
	}

	/// <summary>
	/// Only arms rally placement. The point itself is chosen by the next SelectBuildSkill release
	/// handled in HandleHotKeyInput on a later frame.
	/// </summary>
	private void OnClickRallyPoint()
	{
		SettingRallyPoint = true;
		_rallyClickedFrameCount = Time.frameCount;
	}
}
