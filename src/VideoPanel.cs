/*
 * Drives the video page of the options menu. On Open it finds the OptionsMenu widgets through
 * UIManager, fills the display-type, resolution and quality dropdowns, and selects the entries
 * that match SettingsSave.Instance. Nothing is written until Apply. The apply flow snapshots the
 * saved values, asks for confirmation, and then ApplyVideoSettings reads the widgets back into
 * SettingsSave, pushes them to Screen, QualitySettings and Application, and saves. A second
 * keep-or-revert prompt then either accepts the result or has RestorePreviousVideoSettings put the
 * snapshot back into the widgets and apply again. Dropdown entries are matched by their localized
 * text, and _optionsWindow is set only by DoExplicitNavigation, which the prompts depend on.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class VideoPanel : UIWindow
{
    #region Temporal Holders
    private GameObject menuRoot;
    private GameObject videoPanel;
    private Button applyBtn;
    #endregion

    #region UIObjects
    /// <summary>
    /// Maps each kept Resolution to its label, such as "1920 x 1080 16:9". The code assumes
    /// ElementAt(i) is the entry shown at dropdown option i, because both are built in the same
    /// insertion order.
    /// </summary>
    private Dictionary<Resolution, string> resolutionDictionary;
    private Dropdown displayDropdown;
    private Dropdown resolutionDropdown;
    private Toggle lockCursorToggle;
    private Toggle verticalSyncToggle;
    private Slider maxFPSSlider;
    private Text maxFPSText;
    private Dropdown qualityDropdown;
    #endregion

    #region Remembered_Settings
    /// <summary>
    /// Snapshot written by ApplyVideoSettingsConfirmation and read back by
    /// RestorePreviousVideoSettings when the user declines to keep new settings.
    /// </summary>
    private SettingsSave.DisplayType rememberedDisplayType;
    private string rememberedResolution;
    private bool rememberedLockCursor;
    private bool rememberedVerticalSync;
    private int rememberedMaxFPS;
    private SettingsSave.GeneralQuality rememberedGeneralQuality;
    private SettingsSave.ShadowQuality rememberedShadowQuality;
    #endregion


    private OptionsWindow _optionsWindow;


    /// <summary>
    /// Constructing the panel opens it at once, so every widget reference below is filled before
    /// any other method runs.
    /// </summary>
    public VideoPanel()
    {
        ShowHand = true;
        Open();
    }


    public override void Open()
    {
        base.Open();
        menuRoot = UIManager.Instance.FindMenu("OptionsMenu");
        videoPanel = UIManager.Instance.FindImage(menuRoot.transform, "VideoPanel").gameObject;
        videoPanel.SetActive(true);

        applyBtn = UIManager.Instance.FindButton(menuRoot.transform, "ApplyBtn");
        // Close removes all of this button's listeners, so Open and Close must stay paired or one
        // click would start several confirmations.
        applyBtn.onClick.AddListener(() => ApplyVideoSettingsConfirmation());
        applyBtn.gameObject.SetActive(true);

        displayDropdown = UIManager.Instance.FindDropdown(menuRoot.transform, "DisplayDropdown");
        List<Dropdown.OptionData> list = new List<Dropdown.OptionData>();
        foreach (SettingsSave.DisplayType type in System.Enum.GetValues(typeof(SettingsSave.DisplayType)))
        {
            list.Add(new Dropdown.OptionData(Language.Get(type.ToString())));
        }
        // AddOptions appends to the list; Close calls ClearOptions so a reopened panel does not
        // show duplicates.
        displayDropdown.AddOptions(list);
        // Picks the option whose text equals the localized current type. If no text matches, the
        // dropdown keeps whatever value it already had.
        for (int i = 0; i < displayDropdown.options.Count; i++)
            if (displayDropdown.options[i].text == Language.Get(SettingsSave.Instance.currentDisplayType.ToString()))
                displayDropdown.value = i;
        displayDropdown.Hide();

        resolutionDropdown = UIManager.Instance.FindDropdown(menuRoot.transform, "ResolutionDropdown");
        resolutionDictionary = new Dictionary<Resolution, string>();
        // The label is built only from width, height and a ratio derived from them, so sizes that
        // differ only by refresh rate collapse to one entry. For example, 1920x1080 at 60 Hz and
        // at 144 Hz both give "1920 x 1080 16:9", and only the first one met in this reversed walk
        // is kept.
        foreach (var res in Screen.resolutions.Reverse())
        { // Only add one resolution per aspect ratio
            string key = res.width + " x " + res.height + " " + AspectRatio(res.width, res.height);
            if (!resolutionDictionary.ContainsValue(key))
                resolutionDictionary.Add(res, key);
        }
        List<Dropdown.OptionData> list2 = new List<Dropdown.OptionData>();
        for (int i = 0; i < resolutionDictionary.Count; i++)
            list2.Add(new Dropdown.OptionData(resolutionDictionary.ElementAt(i).Value));
        resolutionDropdown.AddOptions(list2);
        bool ok = false;
        for (int i = 0; i < resolutionDictionary.Count; i++)
        {
            var item = resolutionDictionary.ElementAt(i);
            Resolution res = item.Key;
            // Compares the full Resolution string, refresh rate included, so a saved value whose
            // refresh rate was dropped by the collapse above finds no match and takes the fallback
            // branch.
            if (res.ToString() == SettingsSave.Instance.currentResolution)
            {
                resolutionDropdown.value = i;
                ok = true;
            }
        }
        // If user resolution not supported, change resolution to native
        if (!ok)
        {
            // Maps the saved display type to a FullScreenMode, with Windowed as the default and
            // FULLSCREEN overriding to exclusive mode.
            FullScreenMode fsm = SettingsSave.Instance.currentDisplayType == SettingsSave.DisplayType.FULLSCREENWINDOWED ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
            if (SettingsSave.Instance.currentDisplayType == SettingsSave.DisplayType.FULLSCREEN)
                fsm = FullScreenMode.ExclusiveFullScreen;
            // Uses the first dictionary entry, which is the last element of Screen.resolutions;
            // this needs at least one resolution to have been reported.
            Screen.SetResolution(resolutionDictionary.ElementAt(0).Key.width, resolutionDictionary.ElementAt(0).Key.height, fsm);
            SettingsSave.Instance.currentResolution = Screen.currentResolution.ToString();
        }
        resolutionDropdown.Hide();
        // With one or zero entries there is nothing to choose from, so the dropdown is disabled.
        if (list2.Count <= 1)
            resolutionDropdown.interactable = false;


        lockCursorToggle = UIManager.Instance.FindToggle(menuRoot.transform, "LockCursorToggle");
        lockCursorToggle.isOn = SettingsSave.Instance.LockCursorEnabled;


        verticalSyncToggle = UIManager.Instance.FindToggle(menuRoot.transform, "VerticalSyncToggle");
        verticalSyncToggle.isOn = SettingsSave.Instance.verticalSyncEnabled;


        maxFPSSlider = UIManager.Instance.FindSlider(menuRoot.transform, "MaxFPSSlider");
        maxFPSSlider.value = SettingsSave.Instance.maxFPS;
        // This listener only refreshes the number label; the slider value is stored only by
        // ApplyVideoSettings.
        maxFPSSlider.onValueChanged.AddListener((float a) => OnMaxFPSChanged());


        maxFPSText = UIManager.Instance.FindText(menuRoot.transform, "FPSNumber");
        maxFPSText.text = ((int)maxFPSSlider.value).ToString();
        // With vsync on, the frame cap is hidden and the label shows "-". ChangeToVSync repeats
        // this whenever the toggle changes.
        if (verticalSyncToggle.isOn)
        {
            maxFPSSlider.gameObject.SetActive(false);
            maxFPSText.text = "-";
        }
        verticalSyncToggle.onValueChanged.AddListener((bool a) => ChangeToVSync());


        qualityDropdown = UIManager.Instance.FindDropdown(menuRoot.transform, "QualityDropdown");
        List<Dropdown.OptionData> list4 = new List<Dropdown.OptionData>();
        foreach (SettingsSave.GeneralQuality type in System.Enum.GetValues(typeof(SettingsSave.GeneralQuality)))
            list4.Add(new Dropdown.OptionData(Language.Get(type.ToString())));
        qualityDropdown.AddOptions(list4);
        for (int i = 0; i < qualityDropdown.options.Count; i++)
            if (qualityDropdown.options[i].text == Language.Get(SettingsSave.Instance.currentTextureQuality.ToString()))
                qualityDropdown.value = i;
        qualityDropdown.Hide();


        // Gives keyboard and gamepad navigation a starting point on the first dropdown.
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(displayDropdown.gameObject);
    }


    public void ChangeToVSync()
    {
        if (verticalSyncToggle.isOn)
        {
            maxFPSSlider.gameObject.SetActive(false);
            maxFPSText.text = "-";
        }
        else
        {
            maxFPSSlider.gameObject.SetActive(true);
            maxFPSText.text = ((int)maxFPSSlider.value).ToString();
        }
    }


    /// <summary>
    /// Clears the generated options and listeners that Open created, so the next Open starts from
    /// empty widgets.
    /// </summary>
    public override void Close()
    {
        base.Close();

        displayDropdown.ClearOptions();
        resolutionDropdown.ClearOptions();
        qualityDropdown.ClearOptions();

        maxFPSSlider.onValueChanged.RemoveAllListeners();

        applyBtn.onClick.RemoveAllListeners();
        applyBtn.gameObject.SetActive(false);
        videoPanel.SetActive(false);

        AdvancedPlayerPrefs.Flush(false);
    }


    protected override void OnBack()
    {
        base.OnBack();
    }


    /// <summary>
    /// Checks every frame; when any dropdown's background alpha is below 1, it resets the whole
    /// colour to opaque white, which also discards any tint.
    /// </summary>
    public override void Update()
    {
        base.Update();

        // Keep the dropdown backgrounds fully opaque
        if (qualityDropdown.GetComponent<Image>().color.a != 1)
            qualityDropdown.GetComponent<Image>().color = new Color(1, 1, 1, 1);
        if (displayDropdown.GetComponent<Image>().color.a != 1)
            displayDropdown.GetComponent<Image>().color = new Color(1, 1, 1, 1);
        if (resolutionDropdown.GetComponent<Image>().color.a != 1)
            resolutionDropdown.GetComponent<Image>().color = new Color(1, 1, 1, 1);
    }


    /// <summary>
    /// Navigation is a struct, so the back button's value comes by ref and the caller must write it
    /// back. The toggles and the defaults button are copied, edited and reassigned here. The
    /// defaults listeners run in the order added: confirmation first, then the message flag.
    /// </summary>
    public void DoExplicitNavigation(ref Navigation backBtnNavigation, Button defaultBtn, List<Toggle> uiToggleList, OptionsWindow optionsWindow)
    {
        for (int i = 0; i < uiToggleList.Count; i++)
        {
            Navigation nav = uiToggleList[i].navigation;
            nav.selectOnRight = displayDropdown;
            uiToggleList[i].navigation = nav;
        }
        backBtnNavigation.selectOnLeft = applyBtn;
        Navigation nav3 = defaultBtn.navigation;
        nav3.selectOnRight = applyBtn;
        defaultBtn.navigation = nav3;

        _optionsWindow = optionsWindow;
        defaultBtn.onClick.AddListener(() => OnRestoreDefaultVideoSettingsConfirmation());
        defaultBtn.onClick.AddListener(() => _optionsWindow.SetMessageWindow(true));
    }


    /// <summary>
    /// Takes the snapshot from SettingsSave rather than from the widgets, so No can return to what
    /// was in effect before this apply. Yes leads to ApplyVideoSettingsWithKeepConfirmation; Cancel
    /// only closes the prompt and clears the message flag.
    /// </summary>
    private void ApplyVideoSettingsConfirmation()
    {
        rememberedDisplayType = SettingsSave.Instance.currentDisplayType;
        rememberedResolution = SettingsSave.Instance.currentResolution;
        rememberedLockCursor = SettingsSave.Instance.LockCursorEnabled;
        rememberedVerticalSync = SettingsSave.Instance.verticalSyncEnabled;
        rememberedMaxFPS = SettingsSave.Instance.maxFPS;
        rememberedGeneralQuality = SettingsSave.Instance.currentTextureQuality;
        _optionsWindow.SetMessageWindow(true);
        MessageWindow messageWindow = new MessageWindow(Language.Get("APPLY_VIDEO_SETTINGS_CONFIRMATION"), Language.Get("YES_CONFIRM"), Language.Get("CANCEL_CONFIRM"), ApplyVideoSettingsWithKeepConfirmation, () => { _optionsWindow.SetMessageWindow(false); WindowManager.Instance.CloseSecondaryWindow(); }, 0f, true);
        WindowManager.Instance.OpenSecondaryWindow(messageWindow);
    }


    /// <summary>
    /// Reads every widget back into SettingsSave, applies each value to the engine, and saves at
    /// the end. It closes the secondary window first, which removes whichever prompt led here.
    /// </summary>
    private void ApplyVideoSettings()
    {
        WindowManager.Instance.CloseSecondaryWindow();
        _optionsWindow.SetMessageWindow(false);

        // Set and apply DisplayMode settings
        bool displayTypeHasChanged = false;
        // The display type is found by comparing localized names. displayTypeHasChanged is set
        // only when the chosen type differs from the saved one.
        foreach (SettingsSave.DisplayType type in System.Enum.GetValues(typeof(SettingsSave.DisplayType)))
            if (displayDropdown.options[displayDropdown.value].text == Language.Get(type.ToString()) && SettingsSave.Instance.currentDisplayType != type)
            {
                SettingsSave.Instance.currentDisplayType = type;
                displayTypeHasChanged = true;
            }

        // Set Res settings
        Resolution newResolutionSetting = new Resolution();
        // newResolutionSetting stays default, with width and height of 0, if no label matches. The
        // check below then skips SetResolution entirely.
        for (int i = 0; i < resolutionDictionary.Count; i++)
            if (resolutionDropdown.options[resolutionDropdown.value].text == resolutionDictionary.ElementAt(i).Value)
            {
                newResolutionSetting = resolutionDictionary.ElementAt(i).Key;
                SettingsSave.Instance.currentResolution = newResolutionSetting.ToString();
            }

        // Apply Res settings
        if ((newResolutionSetting.width != 0 || newResolutionSetting.height != 0) && (displayTypeHasChanged || Screen.width != newResolutionSetting.width || Screen.height != newResolutionSetting.height))
            switch (SettingsSave.Instance.currentDisplayType)
            {
                case SettingsSave.DisplayType.FULLSCREEN:
                    Screen.SetResolution(newResolutionSetting.width, newResolutionSetting.height, FullScreenMode.ExclusiveFullScreen);
                    break;
                case SettingsSave.DisplayType.WINDOWED:
                    // For example, 1920x1080 windowed becomes 1920x1015, from 1080 × 0.94 = 1015.2
                    // truncated. The window height then never equals the entry's height, so every
                    // later windowed apply calls SetResolution again.
                    Screen.SetResolution(newResolutionSetting.width, (int)(newResolutionSetting.height * 0.94), FullScreenMode.Windowed); // Occupy a little less height, so the top bar and the bottom edge of the window are visible
                    break;
                case SettingsSave.DisplayType.FULLSCREENWINDOWED:
                    Screen.SetResolution(newResolutionSetting.width, newResolutionSetting.height, FullScreenMode.FullScreenWindow);
                    break;
            }

        // Set LockCursor settings
        SettingsSave.Instance.LockCursorEnabled = lockCursorToggle.isOn;

        // Set and apply VerticalSync settings
        SettingsSave.Instance.verticalSyncEnabled = verticalSyncToggle.isOn;
        // Unity ignores targetFrameRate on desktop while vSyncCount is non-zero, which matches the
        // panel hiding the frame-cap slider while vsync is on.
        QualitySettings.vSyncCount = SettingsSave.Instance.verticalSyncEnabled ? 1 : 0;

        // Set and apply MaxFPS settings
        SettingsSave.Instance.maxFPS = (int)maxFPSSlider.value;
        Application.targetFrameRate = SettingsSave.Instance.maxFPS;

        // Set and apply GeneralQualitySetting
        foreach (SettingsSave.GeneralQuality type in System.Enum.GetValues(typeof(SettingsSave.GeneralQuality)))
            if (qualityDropdown.options[qualityDropdown.value].text == Language.Get(type.ToString()))
            {
                SettingsSave.Instance.currentTextureQuality = type;
                // The enum's integer value is used directly as the quality level index, so
                // GeneralQuality's order must match the project's quality levels.
                QualitySettings.SetQualityLevel((int)SettingsSave.Instance.currentTextureQuality);
            }

        // Apply PostProcessing settings
        ChangePostProcessing postProcessing = Camera.main.GetComponent<ChangePostProcessing>();
        // Post-processing is refreshed only when the main camera carries a ChangePostProcessing
        // component.
        if (postProcessing)
            postProcessing.Execute();

        SettingsSave.Save();
    }


    /// <summary>
    /// Applies first and then asks whether to keep the result, so the user judges settings that are
    /// already live.
    /// </summary>
    private void ApplyVideoSettingsWithKeepConfirmation()
    {
        ApplyVideoSettings();
        KeepVideoSettingsConfirmation();
    }


    /// <summary>
    /// Applies the current widget values, then snapshots them. That call also opens an apply
    /// prompt, which ApplyVideoSettings inside OnRestoreDefaultVideoSettings closes again. Defaults
    /// are then written to the widgets and applied, and the keep prompt follows. Declining
    /// therefore reverts to the panel's state from before defaults were requested.
    /// </summary>
    private void ApplyDefaultVideoSettingsWithKeepConfirmation()
    {
        ApplyVideoSettings();
        ApplyVideoSettingsConfirmation();
        OnRestoreDefaultVideoSettings();
        KeepVideoSettingsConfirmation();
    }


    /// <summary>
    /// Yes closes the prompt and runs ResetLockCursor; No runs RestorePreviousVideoSettings.
    /// </summary>
    private void KeepVideoSettingsConfirmation()
    {
        _optionsWindow.SetMessageWindow(true);
        MessageWindow messageWindow = new MessageWindow(Language.Get("KEEP_VIDEO_SETTINGS_CONFIRMATION"), Language.Get("YES_CONFIRM"), Language.Get("NO_CONFIRM"), () => { _optionsWindow.SetMessageWindow(false); WindowManager.Instance.CloseSecondaryWindow(); ResetLockCursor(); }, RestorePreviousVideoSettings, 15f, true);
        WindowManager.Instance.OpenSecondaryWindow(messageWindow);
    }

    private void ResetLockCursor()
    { // For some reason, the mouse does not return visible from LockCursor=Locked when pressing Yes, so do the small trick to repair it:
        // Acts only when cursor locking is enabled; otherwise lockState is left as it is.
        if (SettingsSave.Instance.LockCursorEnabled)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.lockState = CursorLockMode.Locked;
        }
    }

    /// <summary>
    /// Puts the snapshot back into the widgets and then reuses ApplyVideoSettings, so the revert
    /// goes through the same path as a normal apply. Changing verticalSyncToggle here fires
    /// ChangeToVSync through its listener.
    /// </summary>
    private void RestorePreviousVideoSettings()
    {
        // Restore DisplayMode settings on UI
        for (int i = 0; i < displayDropdown.options.Count; i++)
            if (displayDropdown.options[i].text == Language.Get(rememberedDisplayType.ToString()))
                displayDropdown.value = i;

        // Restore Res settings on UI
        for (int i = 0; i < resolutionDictionary.Count; i++)
            if (resolutionDictionary.ElementAt(i).Key.ToString() == rememberedResolution)
                resolutionDropdown.value = i;

        // Restore LockCursor settings on UI
        lockCursorToggle.isOn = rememberedLockCursor;

        // Restore VSync settings on UI
        verticalSyncToggle.isOn = rememberedVerticalSync;

        // Restore MaxFPS settings on UI
        maxFPSSlider.value = rememberedMaxFPS;
        maxFPSText.text = ((int)maxFPSSlider.value).ToString();

        // Restore GeneralQuality settings on UI
        for (int i = 0; i < qualityDropdown.options.Count; i++)
            if (qualityDropdown.options[i].text == Language.Get(rememberedGeneralQuality.ToString()))
                qualityDropdown.value = i;

        // After restoring all video settings on UI, apply it
        ApplyVideoSettings();
    }


    private void OnRestoreDefaultVideoSettingsConfirmation()
    {
        MessageWindow messageWindow = new MessageWindow(Language.Get("RESTORE_DEFAULT_VIDEO_SETTINGS_CONFIRMATION"), Language.Get("YES_CONFIRM"), Language.Get("CANCEL_CONFIRM"), ApplyDefaultVideoSettingsWithKeepConfirmation, () => { _optionsWindow.SetMessageWindow(false); WindowManager.Instance.CloseSecondaryWindow(); }, 0f, true);
        WindowManager.Instance.OpenSecondaryWindow(messageWindow);
    }


    /// <summary>
    /// The resolution loop is bounded by the dropdown's option count but indexes
    /// resolutionDictionary. This works because Open builds both with the same count.
    /// </summary>
    private void OnRestoreDefaultVideoSettings()
    {
        _optionsWindow.SetMessageWindow(false);

        // Restore DisplayMode settings on UI
        for (int i = 0; i < displayDropdown.options.Count; i++)
            if (displayDropdown.options[i].text == Language.Get(SettingsSave.DEFAULT_DISPLAY_TYPE.ToString()))
                displayDropdown.value = i;

        // Restore Res settings on UI
        for (int i = 0; i < resolutionDropdown.options.Count; i++)
            if (resolutionDictionary.ElementAt(i).Key.ToString() == SettingsSave.DEFAULT_RESOLUTION)
                resolutionDropdown.value = i;

        // Restore LockCursor settings on UI
        lockCursorToggle.isOn = SettingsSave.DEFAULT_LOCK_CURSOR_ENABLED;

        // Restore VSync settings on UI
        verticalSyncToggle.isOn = SettingsSave.DEFAULT_VERTICAL_SYNC_ENABLED;

        // Restore MaxFPS settings on UI
        maxFPSSlider.value = SettingsSave.DEFAULT_MAX_FPS;
        maxFPSText.text = ((int)maxFPSSlider.value).ToString();

        // Restore GeneralQuality settings on UI
        for (int i = 0; i < qualityDropdown.options.Count; i++)
            if (qualityDropdown.options[i].text == Language.Get(SettingsSave.DEFAULT_GENERAL_QUALITY.ToString()))
                qualityDropdown.value = i;

        // After restoring all video settings on UI, apply it
        ApplyVideoSettings();
    }


    #region Helper_Options
    /// <summary>
    /// Reduces width and height by their common divisor. For example, 1920x1080 has a divisor of
    /// 120 and gives 16:9, while 1680x1050 has 210 and gives 8:5, which is relabelled 16:10. Sizes
    /// without a neat ratio, such as 1366x768, give 683:384.
    /// </summary>
    private static string AspectRatio(int x, int y)
    {
        int gcd = GreatestCommonDivider(x, y);
        int n1 = x / gcd;
        int n2 = y / gcd;
        if (n1 == 8 && n2 == 5)
        { // Correct 8x5 aspect ratio
            n1 = 16;
            n2 = 10;
        }
        return string.Format("{0}:{1}", n1, n2);
    }
    /// <summary>
    /// Uses Euclid's remainder loop. For example, 1920 and 1080 go to 1080 and 840, then 840 and
    /// 240, then 240 and 120, then 120 and 0, and the result is 120. Two zero inputs return 0,
    /// which would make AspectRatio divide by zero.
    /// </summary>
    private static int GreatestCommonDivider(int a, int b)
    {
        while (b != 0)
        {
            int remainder = a % b;
            a = b;
            b = remainder;
        }
        return a;
    }
    #endregion


    #region UI_EVENTS
    /// <summary>
    /// Casting truncates the slider value, so the label matches the integer that ApplyVideoSettings
    /// stores.
    /// </summary>
    private void OnMaxFPSChanged()
    {
        maxFPSText.text = ((int)maxFPSSlider.value).ToString();
    }

    private void OnBrightnessChanged(float value)
    {
    }
    #endregion
}
