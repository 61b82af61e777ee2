/*
 * Builds the Game tab of the options menu. It finds each toggle, slider, label and dropdown under
 * the GamePanel object and loads their values from SettingsSave. It then wires change handlers
 * that write the new value back and save at once. Toggles and sliders report through listeners
 * added in Open and removed in Close, while the two dropdowns are polled in each Update against a
 * remembered index. A language change closes and reopens the panel to rebuild it.
 * DoExplicitNavigation, called after Open, links controller navigation and the restore-defaults
 * button through the owning OptionsWindow.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class GamePanel : UIWindow
{
	GameObject menuRoot;
	GameObject gamePanel;

	Toggle showHealthBarsToggle;
	Toggle displayHealingNumbersToggle;
	Toggle displayDamageNumbersToggle;
	Toggle textChatToggle;
	Toggle _showVillagerSlotsToggle;
	Toggle _friendFoeColorsToggle;
	Toggle _showControlGroupButtons;
	Toggle _showUIToolTips;
	Toggle _showGameToolTips;
	Toggle _showDeleteWarning;
	Toggle _pauseOnSelectionWheel;
	Toggle _confirmOnSelectionWheelClose;
	Toggle _selectHotkeysSnapCamera;
	Toggle _holdToLockCamera;

	Slider miniMapSizeSLider;
	Slider bottomHUDSlider;
	Slider upperHUDSlider;
	Slider _cameraPanningSpeedSlider;
	Slider _cameraDragScrollSpeedSlider;

	Text miniMapSize;
	Text bottomHudSize;
	Text upperHudSize;
	Text _cameraPanningSpeed;
	Text _cameraDragScrollSpeed;

	Dropdown _languageDropdown;
	/// <summary>
	/// Maps language codes to the native names shown in the dropdown. Codes from
	/// Language.GetLanguages that are missing here get no option, and OnLanguageChanged reverses
	/// the map by matching the caption text against these values.
	/// </summary>
	Dictionary<string, string> languageDictionary = new Dictionary<string, string>()
	{
		{"EN", "English" },
		{"DE", "Deutsch" },
		{"FR", "Français" },
		{"NL", "Nederlands" },
		{"ES", "Español" },
		{"PT", "Português" },
		{"RU", "русский" },
		{"PL", "Polski" },
		{"IT", "Italiano" },
		{"TR", "Türk" },
		{"KR", "한국어" },
		{"CN", "中文" },
		{"JP", "日本語" },
	};
	/// <summary>
	/// Dropdown index seen at the last check. Update compares it with the current value to detect a
	/// user pick, since no listener is attached to this dropdown.
	/// </summary>
	int _lastLanguageValue;

	Dropdown _selectionColorDropdown;
	/// <summary>
	/// Same role as _lastLanguageValue, for the selection colour dropdown.
	/// </summary>
	int _lastSelectionColorValue;

	/// <summary>
	/// Assigned only by DoExplicitNavigation; both restore-defaults callbacks use it, so that call
	/// must come first.
	/// </summary>
	OptionsWindow _optionsWindow;

	/// <summary>
	/// Appended in step with the selection colour options, one colour per option index.
	/// </summary>
	List<Color> _selectionColors = new List<Color>();

	/// <summary>
	/// Opens immediately, so every control field is assigned once construction finishes.
	/// </summary>
	public GamePanel()
	{
		ShowHand = true;

		Open();
	}

	public override void Open()
	{
		base.Open();

		menuRoot = UIManager.Instance.FindMenu("OptionsMenu");
		// Every lookup below is relative to this panel's transform, so the controls must be its
		// descendants.
		gamePanel = UIManager.Instance.FindImage(menuRoot.transform, "GamePanel").gameObject;
		gamePanel.SetActive(true);

		showHealthBarsToggle = UIManager.Instance.FindToggle(gamePanel.transform, "ShowHealthBars");
		// Each control's stored value is assigned before its listener is added, so loading does
		// not fire a handler and re-save the same value.
		showHealthBarsToggle.isOn = SettingsSave.Instance.showHealthBarNumbers;
		showHealthBarsToggle.onValueChanged.AddListener(delegate { OnHideHealthBarsChanged(); });

		displayHealingNumbersToggle = UIManager.Instance.FindToggle(gamePanel.transform, "DisplayHealingNumbersToggle");
		displayHealingNumbersToggle.isOn = SettingsSave.Instance.displayHealingNumbersEnabled;
		displayHealingNumbersToggle.onValueChanged.AddListener(delegate { OnDisplayHealingNumbersChanged(); });

		displayDamageNumbersToggle = UIManager.Instance.FindToggle(gamePanel.transform, "DisplayDamageNumbersToggle");
		displayDamageNumbersToggle.isOn = SettingsSave.Instance.displayDamageNumbersEnabled;
		displayDamageNumbersToggle.onValueChanged.AddListener(delegate { OnDisplayDamageNumbersChanged(); });

		textChatToggle = UIManager.Instance.FindToggle(gamePanel.transform, "TextChatToggle");
		textChatToggle.isOn = SettingsSave.Instance.textChatEnabled;
		textChatToggle.onValueChanged.AddListener(delegate { OnTextChatChanged(); });

		_showVillagerSlotsToggle = UIManager.Instance.FindToggle(gamePanel.transform, "ShowVillagerSlotsToggle");
		_showVillagerSlotsToggle.isOn = SettingsSave.Instance.showVillagerSlots;
		_showVillagerSlotsToggle.onValueChanged.AddListener(delegate { OnShowVillagerSlotsChanged(); });

		_friendFoeColorsToggle = UIManager.Instance.FindToggle(gamePanel.transform, "FriendFoeColorsToggle");
		_friendFoeColorsToggle.isOn = SettingsSave.Instance.friendFoeColors;
		_friendFoeColorsToggle.onValueChanged.AddListener(delegate { OnFriendFoeColorsToggleChanged(); });
		_friendFoeColorsToggle.enabled = WarpartyPlayer.AllGamePlayers.Count == 0; // Allow change when in menu but not in game.

		_showControlGroupButtons = UIManager.Instance.FindToggle(gamePanel.transform, "ShowControlGroupButtons");
		_showControlGroupButtons.isOn = SettingsSave.Instance.ShowControlGroupButtons;
		_showControlGroupButtons.onValueChanged.AddListener(delegate { OnShowControlGroupButtons(); });

		_showUIToolTips = UIManager.Instance.FindToggle(gamePanel.transform, "ShowUIToolTips");
		_showUIToolTips.isOn = SettingsSave.Instance.ShowUIToolTips;
		_showUIToolTips.onValueChanged.AddListener(delegate { OnShowUIToolTips(); });

		_showGameToolTips = UIManager.Instance.FindToggle(gamePanel.transform, "ShowGameToolTips");
		_showGameToolTips.isOn = SettingsSave.Instance.ShowGameToolTips;
		_showGameToolTips.onValueChanged.AddListener(delegate { OnShowGameToolTips(); });

		_showDeleteWarning = UIManager.Instance.FindToggle(gamePanel.transform, "EnableDeleteWarning");
		_showDeleteWarning.isOn = SettingsSave.Instance.ShowDeleteMessage;
		_showDeleteWarning.onValueChanged.AddListener(delegate { OnShowDeleteMessage(); });

		_pauseOnSelectionWheel = UIManager.Instance.FindToggle(gamePanel.transform, "PauseOnSelectionWheelToggle");
		// These two toggles are hidden and get no value or listener, which is why Close leaves
		// them out of listener removal.
		_pauseOnSelectionWheel.gameObject.SetActive(false);

		_confirmOnSelectionWheelClose = UIManager.Instance.FindToggle(gamePanel.transform, "ConfirmSelectionWheelOnCloseToggle");
		_confirmOnSelectionWheelClose.gameObject.SetActive(false);

		_selectHotkeysSnapCamera = UIManager.Instance.FindToggle(gamePanel.transform, "SelectHotkeysSnapCamera");
		_selectHotkeysSnapCamera.isOn = SettingsSave.Instance.SelectHotkeysSnapCamera;
		_selectHotkeysSnapCamera.onValueChanged.AddListener(delegate { OnSelectHotkeysCameraSnap(); });

		_holdToLockCamera = UIManager.Instance.FindToggle(gamePanel.transform, "HoldToLockCamera");
		_holdToLockCamera.isOn = SettingsSave.Instance.HoldToLockCamera;
		_holdToLockCamera.onValueChanged.AddListener(delegate { OnHoldToLockCamera(); });

		miniMapSizeSLider = UIManager.Instance.FindSlider(gamePanel.transform, "MiniMapSizeSlider");
		miniMapSizeSLider.minValue = 0.5f;
		miniMapSizeSLider.maxValue = 1.0f;
		// Unity clamps a slider value to its range, so a saved value of 1.2 shows as 1.0 here.
		// Because the listener is not attached yet, the clamped value is not written back until
		// the user moves the slider.
		miniMapSizeSLider.value = SettingsSave.Instance.MiniMapSize;
		miniMapSizeSLider.onValueChanged.AddListener(delegate { OnMiniMapSizeChanged(); });
		miniMapSize = UIManager.Instance.FindText(gamePanel.transform, "MiniMapSize");
		// The label shows the value rounded to two places, e.g. 0.7534 becomes 0.75, formatted by
		// the current culture.
		miniMapSize.text = decimal.Round((decimal)miniMapSizeSLider.value, 2).ToString();

		bottomHUDSlider = UIManager.Instance.FindSlider(gamePanel.transform, "BottomHUDSizeSlider");
		bottomHUDSlider.minValue = 0.5f;
		bottomHUDSlider.maxValue = 1.0f;
		bottomHUDSlider.value = SettingsSave.Instance.BottomHUDSize;
		bottomHUDSlider.onValueChanged.AddListener(delegate { OnBottomHUDSizeChanged(); });
		bottomHudSize = UIManager.Instance.FindText(gamePanel.transform, "BottomHUDSize");
		bottomHudSize.text = decimal.Round((decimal)bottomHUDSlider.value, 2).ToString();

		upperHUDSlider = UIManager.Instance.FindSlider(gamePanel.transform, "UpperHUDSizeSlider");
		upperHUDSlider.minValue = 0.5f;
		upperHUDSlider.maxValue = 1.0f;
		upperHUDSlider.value = SettingsSave.Instance.UpperHUDSize;
		upperHUDSlider.onValueChanged.AddListener(delegate { OnUpperHUDSizeChanged(); });
		upperHudSize = UIManager.Instance.FindText(gamePanel.transform, "UpperHUDSize");
		upperHudSize.text = decimal.Round((decimal)upperHUDSlider.value, 2).ToString();

		_cameraPanningSpeedSlider = UIManager.Instance.FindSlider(gamePanel.transform, "CameraPanningSpeedSlider");
		_cameraPanningSpeedSlider.minValue = 0.5f;
		_cameraPanningSpeedSlider.maxValue = 5.0f;
		_cameraPanningSpeedSlider.value = SettingsSave.Instance.cameraPanningSpeed;
		_cameraPanningSpeedSlider.onValueChanged.AddListener(delegate { OnCameraPanningSizeChanged(); });
		_cameraPanningSpeed = UIManager.Instance.FindText(gamePanel.transform, "CameraPanningSpeed");
		_cameraPanningSpeed.text = decimal.Round((decimal)_cameraPanningSpeedSlider.value, 2).ToString();

		_cameraDragScrollSpeedSlider = UIManager.Instance.FindSlider(gamePanel.transform, "CameraDragScrollSpeedSlider");
		_cameraDragScrollSpeedSlider.minValue = 0.5f;
		_cameraDragScrollSpeedSlider.maxValue = 10.0f;
		_cameraDragScrollSpeedSlider.value = SettingsSave.Instance.cameraDragScrollSpeed;
		_cameraDragScrollSpeedSlider.onValueChanged.AddListener(delegate { OnCameraDragScrollSizeChanged(); });
		_cameraDragScrollSpeed = UIManager.Instance.FindText(gamePanel.transform, "CameraDragScrollSpeed");
		_cameraDragScrollSpeed.text = decimal.Round((decimal)_cameraDragScrollSpeedSlider.value, 2).ToString();

		List<Dropdown.OptionData> languageOptions = new List<Dropdown.OptionData>();
		_languageDropdown = UIManager.Instance.FindDropdown(gamePanel.transform, "LanguageDropdown");

		// The language label and dropdown show only when there is no LevelGameState or no local
		// player, so the language cannot be changed during a match.
		UIManager.Instance.FindText(gamePanel.transform, "LanguageLabel").gameObject.SetActive(LevelGameState.Instance == null || WarpartyPlayer.Local == null);
		int selectOption = 0;
		// selectOption is taken from languageOptions.Count before the Add, so it is the index of
		// the option being added. For example, codes EN, XX, DE with DE current give options
		// English, Deutsch and selectOption 1. If the current language has no option, it stays 0.
		foreach (string languageCode in Language.GetLanguages())
		{
			if (languageDictionary.ContainsKey(languageCode))
			{
				if(Language.CurrentLanguage().ToString() == languageCode)
				{
					selectOption = languageOptions.Count;
				}
				languageOptions.Add(new Dropdown.OptionData(languageDictionary[languageCode]));
			}
		}

		_languageDropdown.ClearOptions();
		_languageDropdown.AddOptions(languageOptions);
		// Setting the value and _lastLanguageValue to the same index keeps Update from treating
		// the initial selection as a user change.
		_languageDropdown.value = selectOption;
		_lastLanguageValue = selectOption;
		_languageDropdown.Hide();

		_languageDropdown.gameObject.SetActive(LevelGameState.Instance == null || WarpartyPlayer.Local == null);

		_selectionColorDropdown = UIManager.Instance.FindDropdown(gamePanel.transform, "SelectionColorDropdown");

		List<Dropdown.OptionData> selectionColorsDropDown = new List<Dropdown.OptionData>();

		// The loop runs over selectionLineColors, so selectionLineColorNames needs at least as
		// many entries. Names pass through Language.Get, which is why reopening after a language
		// change relocalises them.
		for (int i = 0; i < Data.LocalGameSettings.selectionLineColors.Count; i++)
		{
			selectionColorsDropDown.Add(new Dropdown.OptionData(Language.Get(Data.LocalGameSettings.selectionLineColorNames[i])));
			_selectionColors.Add(Data.LocalGameSettings.selectionLineColors[i]);
		}

		_selectionColorDropdown.ClearOptions();
		_selectionColorDropdown.AddOptions(selectionColorsDropDown);
		// The saved selectionColor is used directly as an option index, so it must stay below the
		// number of colours.
		_selectionColorDropdown.value = SettingsSave.Instance.selectionColor;
		_lastSelectionColorValue = _selectionColorDropdown.value;

		// Set "Show Health Bars" to be the default selected UI element in this menu.
		EventSystem.current.SetSelectedGameObject(showHealthBarsToggle.gameObject);
	}

	/// <summary>
	/// Removes the listeners added in Open so a later Open does not stack duplicate handlers, then
	/// flushes AdvancedPlayerPrefs.
	/// </summary>
	public override void Close()
	{
		base.Close();

		showHealthBarsToggle.onValueChanged.RemoveAllListeners();
		displayHealingNumbersToggle.onValueChanged.RemoveAllListeners();
		displayDamageNumbersToggle.onValueChanged.RemoveAllListeners();
		textChatToggle.onValueChanged.RemoveAllListeners();
		_showVillagerSlotsToggle.onValueChanged.RemoveAllListeners();
		_friendFoeColorsToggle.onValueChanged.RemoveAllListeners();
		_showControlGroupButtons.onValueChanged.RemoveAllListeners();
		_showUIToolTips.onValueChanged.RemoveAllListeners();
		_showGameToolTips.onValueChanged.RemoveAllListeners();
		_showDeleteWarning.onValueChanged.RemoveAllListeners();
		_selectHotkeysSnapCamera.onValueChanged.RemoveAllListeners();
		_holdToLockCamera.onValueChanged.RemoveAllListeners();
		miniMapSizeSLider.onValueChanged.RemoveAllListeners();
		bottomHUDSlider.onValueChanged.RemoveAllListeners();
		upperHUDSlider.onValueChanged.RemoveAllListeners();
		_cameraPanningSpeedSlider.onValueChanged.RemoveAllListeners();
		_cameraDragScrollSpeedSlider.onValueChanged.RemoveAllListeners();
		_languageDropdown.onValueChanged.RemoveAllListeners();
		_selectionColorDropdown.onValueChanged.RemoveAllListeners();

		// Reactivates the language dropdown, which Open may have hidden during a match, so it
		// starts active and the next Open decides again.
		_languageDropdown.gameObject.SetActive(true);

		gamePanel.SetActive(false);

		AdvancedPlayerPrefs.Flush();
	}

	/// <summary>
	/// Polls both dropdowns. When an index differs from the remembered one, the handler runs first
	/// and the new index is stored after, so each pick is handled once. It also forces each
	/// dropdown's Image back to opaque white whenever its alpha is not exactly 1.
	/// </summary>
	public override void Update()
	{
		if (_languageDropdown.value != _lastLanguageValue)
		{
			OnLanguageChanged();
			_lastLanguageValue = _languageDropdown.value;
		}


		if(_languageDropdown.GetComponent<Image>().color.a != 1.0f)
		{
			_languageDropdown.GetComponent<Image>().color = new Color(1,1,1,1.0f);
		}

		if (_selectionColorDropdown.value != _lastSelectionColorValue)
		{
			OnSelectionColorChanged();
			_lastSelectionColorValue = _selectionColorDropdown.value;
		}

		if(_selectionColorDropdown.GetComponent<Image>().color.a != 1.0f)
		{
			_selectionColorDropdown.GetComponent<Image>().color = new Color(1, 1, 1, 1.0f);
		}
	}

	protected override void OnBack()
	{
		base.OnBack();
	}

	/// <summary>
	/// Must run after Open, since it points each given toggle's right-hand navigation at
	/// showHealthBarsToggle. Navigation is a struct, so each copy is edited and reassigned.
	/// backBtnNavigation is edited through ref, and the caller must apply it to its button. The two
	/// click listeners on defaultBtn are not removed by Close.
	/// </summary>
	public void DoExplicitNavigation(ref Navigation backBtnNavigation, Button defaultBtn, List<Toggle> uiToggleList, OptionsWindow optionsWindow)
	{
		for (int i = 0; i < uiToggleList.Count; i++)
		{
			Navigation nav = uiToggleList[i].navigation;
			nav.selectOnRight = showHealthBarsToggle;
			uiToggleList[i].navigation = nav;
		}
		backBtnNavigation.selectOnLeft = defaultBtn;

		_optionsWindow = optionsWindow;

		defaultBtn.onClick.AddListener(() => OnRestoreDefaultGameSettingsConfirmation());
		defaultBtn.onClick.AddListener(() => _optionsWindow.SetMessageWindow(true));
	}

	/// <summary>
	/// Each toggle handler copies isOn into its SettingsSave field and saves immediately.
	/// </summary>
	void OnHideHealthBarsChanged()
	{
		SettingsSave.Instance.showHealthBarNumbers = showHealthBarsToggle.isOn;
		SettingsSave.Save();
	}

	void OnDisplayHealingNumbersChanged()
	{
		SettingsSave.Instance.displayHealingNumbersEnabled = displayHealingNumbersToggle.isOn;
		// Unlike the other toggles, this handler and the damage-number handler also set
		// EntityHealthComponent.LabelsChanged.
		EntityHealthComponent.LabelsChanged = true;
		SettingsSave.Save();
	}

	void OnDisplayDamageNumbersChanged()
	{
		SettingsSave.Instance.displayDamageNumbersEnabled = displayDamageNumbersToggle.isOn;
		EntityHealthComponent.LabelsChanged = true;
		SettingsSave.Save();
	}

	void OnTextChatChanged()
	{
		SettingsSave.Instance.textChatEnabled = textChatToggle.isOn;
		SettingsSave.Save();
	}

	void OnShowVillagerSlotsChanged()
	{
		SettingsSave.Instance.showVillagerSlots = _showVillagerSlotsToggle.isOn;
		SettingsSave.Save();
	}

	void OnFriendFoeColorsToggleChanged()
	{
		SettingsSave.Instance.friendFoeColors = _friendFoeColorsToggle.isOn;
		SettingsSave.Save();
	}

	void OnShowControlGroupButtons()
	{
		SettingsSave.Instance.ShowControlGroupButtons = _showControlGroupButtons.isOn;
		SettingsSave.Save();
	}

	void OnShowUIToolTips()
	{
		SettingsSave.Instance.ShowUIToolTips = _showUIToolTips.isOn;
		SettingsSave.Save();
	}

	void OnShowGameToolTips()
	{
		SettingsSave.Instance.ShowGameToolTips = _showGameToolTips.isOn;
		SettingsSave.Save();
	}

	void OnShowDeleteMessage()
	{
		SettingsSave.Instance.ShowDeleteMessage = _showDeleteWarning.isOn;
		SettingsSave.Save();
	}

	void OnSelectHotkeysCameraSnap()
	{
		SettingsSave.Instance.SelectHotkeysSnapCamera = _selectHotkeysSnapCamera.isOn;
		SettingsSave.Save();
	}

	void OnHoldToLockCamera()
	{
		SettingsSave.Instance.HoldToLockCamera = _holdToLockCamera.isOn;
		SettingsSave.Save();
	}

	/// <summary>
	/// Slider handlers save the value and refresh the two-place label. The three HUD size handlers
	/// also call GeneralPlayerUI.SetScale so the new scale applies at once; the camera speed
	/// handlers do not.
	/// </summary>
	void OnMiniMapSizeChanged()
	{
		SettingsSave.Instance.MiniMapSize = miniMapSizeSLider.value;
		SettingsSave.Save();
		GeneralPlayerUI.SetScale();
		miniMapSize.text = decimal.Round((decimal)miniMapSizeSLider.value, 2).ToString();
	}

	void OnBottomHUDSizeChanged()
	{
		SettingsSave.Instance.BottomHUDSize = bottomHUDSlider.value;
		SettingsSave.Save();
		GeneralPlayerUI.SetScale();
		bottomHudSize.text = decimal.Round((decimal)bottomHUDSlider.value, 2).ToString();
	}

	void OnUpperHUDSizeChanged()
	{
		SettingsSave.Instance.UpperHUDSize = upperHUDSlider.value;
		SettingsSave.Save();
		GeneralPlayerUI.SetScale();
		upperHudSize.text = decimal.Round((decimal)upperHUDSlider.value, 2).ToString();
	}

	void OnCameraPanningSizeChanged()
	{
		SettingsSave.Instance.cameraPanningSpeed = _cameraPanningSpeedSlider.value;
		SettingsSave.Save();
		_cameraPanningSpeed.text = decimal.Round((decimal)_cameraPanningSpeedSlider.value, 2).ToString();
	}

	void OnCameraDragScrollSizeChanged()
	{
		SettingsSave.Instance.cameraDragScrollSpeed = _cameraDragScrollSpeedSlider.value;
		SettingsSave.Save();
		_cameraDragScrollSpeed.text = decimal.Round((decimal)_cameraDragScrollSpeedSlider.value, 2).ToString();
	}

	/// <summary>
	/// Finds the language whose native name equals the caption text and switches to its code. If no
	/// name matches, nothing is switched or stored, but the panel is still rebuilt. Close then Open
	/// tears down and rebuilds every control so texts fetched through Language.Get appear in the
	/// new language. Open resets _lastLanguageValue, and Update then stores the current index after
	/// this returns.
	/// </summary>
	void OnLanguageChanged()
	{
		foreach (KeyValuePair<string, string> language in languageDictionary)
		{
			if (_languageDropdown.captionText.text.Equals(language.Value))
			{
				Language.SwitchLanguage(language.Key);

				SettingsSave.Instance.selectedLanguage = language.Key;
			}
		}

		// Visually update elements, not just vars.
		menuRoot.gameObject.SetActive(false);
		menuRoot.gameObject.SetActive(true);
		Close();
		Open();
		_languageDropdown.Hide();


		SettingsSave.Save();
	}

	/// <summary>
	/// The dropdown index is both stored and used to pick the live colour from selectionLineColors,
	/// so option order must match that list.
	/// </summary>
	void OnSelectionColorChanged()
	{
		SettingsSave.Instance.selectionColor = _selectionColorDropdown.value;
		Data.LocalGameSettings.cSelectionLineColor = Data.LocalGameSettings.selectionLineColors[_selectionColorDropdown.value];
		SettingsSave.Save();
	}

	void OnRestoreDefaultGameSettingsConfirmation()
	{
		// Yes runs OnRestoreDefaultGameSettings. Cancel clears the OptionsWindow message flag and
		// closes the secondary window, the same cleanup the Yes path does first.
		MessageWindow restoreMessageWindow = new MessageWindow(Language.Get("RESTORE_DEFAULT_GAME_SETTINGS_CONFIRMATION"), Language.Get("YES_CONFIRM"), Language.Get("CANCEL_CONFIRM"), OnRestoreDefaultGameSettings, () => { _optionsWindow.SetMessageWindow(false); WindowManager.Instance.CloseSecondaryWindow(); });
		WindowManager.Instance.OpenSecondaryWindow(restoreMessageWindow);
	}

	/// <summary>
	/// Closes the confirmation, then writes each default to SettingsSave before setting its
	/// control. The listeners are attached while the panel is open, so a control whose value
	/// actually changes fires its handler. That handler stores the same value and saves again, and
	/// for HUD sliders it also rescales the UI. The selection colour dropdown has no listener; its
	/// new index is noticed by Update on a later frame.
	/// </summary>
	void OnRestoreDefaultGameSettings()
	{
		WindowManager.Instance.CloseSecondaryWindow();
		_optionsWindow.SetMessageWindow(false);

		SettingsSave.Instance.showHealthBarNumbers = SettingsSave.DEFAULT_SHOW_HEALTH_BARS;
		showHealthBarsToggle.isOn = SettingsSave.Instance.showHealthBarNumbers;

		SettingsSave.Instance.displayHealingNumbersEnabled = SettingsSave.DEFAULT_DISPLAY_HEALING_NUMBERS_ENABLED;
		displayHealingNumbersToggle.isOn = SettingsSave.Instance.displayHealingNumbersEnabled;

		SettingsSave.Instance.displayDamageNumbersEnabled = SettingsSave.DEFAULT_DISPLAY_DAMAGE_NUMBERS_ENABLED;
		displayDamageNumbersToggle.isOn = SettingsSave.Instance.displayDamageNumbersEnabled;

		SettingsSave.Instance.textChatEnabled = SettingsSave.DEFAULT_TEXT_CHAT_ENABLED;
		textChatToggle.isOn = SettingsSave.Instance.textChatEnabled;

		SettingsSave.Instance.showVillagerSlots = SettingsSave.DEFAULT_SHOW_VILLAGER_SLOTS_ENABLED;
		_showVillagerSlotsToggle.isOn = SettingsSave.Instance.showVillagerSlots;

		SettingsSave.Instance.friendFoeColors = SettingsSave.DEFAULT_FRIEND_FOE_COLORS_ENABLED;
		_friendFoeColorsToggle.isOn = SettingsSave.Instance.friendFoeColors;

		SettingsSave.Instance.ShowControlGroupButtons = SettingsSave.DEFAULT_SHOW_CONTROL_GROUP_BUTTONS_ENABLED;
		_showControlGroupButtons.isOn = SettingsSave.Instance.ShowControlGroupButtons;

		SettingsSave.Instance.ShowUIToolTips = SettingsSave.DEFAULT_SHOW_UI_TOOL_TIPS;
		_showUIToolTips.isOn = SettingsSave.Instance.ShowUIToolTips;

		SettingsSave.Instance.ShowGameToolTips = SettingsSave.DEFAULT_SHOW_GAME_TOOL_TIPS;
		_showGameToolTips.isOn = SettingsSave.Instance.ShowGameToolTips;

		SettingsSave.Instance.ShowDeleteMessage = SettingsSave.DEFAULT_SHOW_DELETE_MESSAGE;
		_showDeleteWarning.isOn = SettingsSave.Instance.ShowDeleteMessage;

		SettingsSave.Instance.MiniMapSize = SettingsSave.DEFAULT_MINI_MAP_SIZE;
		miniMapSizeSLider.value = SettingsSave.Instance.MiniMapSize;

		SettingsSave.Instance.BottomHUDSize = SettingsSave.DEFAULT_BOTTOM_HUD_SIZE;
		bottomHUDSlider.value = SettingsSave.Instance.BottomHUDSize;

		SettingsSave.Instance.UpperHUDSize = SettingsSave.DEFAULT_UPPER_HUD_SIZE;
		upperHUDSlider.value = SettingsSave.Instance.UpperHUDSize;

		SettingsSave.Instance.cameraPanningSpeed = SettingsSave.DEFAULT_CAMERA_PANNING_SPEED;
		_cameraPanningSpeedSlider.value = SettingsSave.Instance.cameraPanningSpeed;

		SettingsSave.Instance.cameraDragScrollSpeed = SettingsSave.DEFAULT_DRAG_SCROLL_SPEED;
		_cameraDragScrollSpeedSlider.value = SettingsSave.Instance.cameraDragScrollSpeed;

		SettingsSave.Instance.selectionColor = SettingsSave.DEFAULT_SELECTION_COLOR;
		_selectionColorDropdown.value = SettingsSave.Instance.selectionColor;
		// Applies the default colour now rather than waiting for Update to notice the new index.
		Data.LocalGameSettings.cSelectionLineColor = Data.LocalGameSettings.selectionLineColors[SettingsSave.Instance.selectionColor];

		SettingsSave.Save();

		// This reset comes after the explicit Save, so it is persisted only through the toggle's
		// own handler, which fires only when isOn actually changes.
		SettingsSave.Instance.SelectHotkeysSnapCamera = SettingsSave.DEFAULT_SELECT_HOTKEYS_SNAP_CAMERA;
		_selectHotkeysSnapCamera.isOn = SettingsSave.Instance.SelectHotkeysSnapCamera;
	}
}
