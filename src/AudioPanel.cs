/*
 * Drives the audio section of the options menu. Open finds each toggle, slider and percentage
 * label under the OptionsMenu root, loads their starting state from SettingsSave.Instance and
 * attaches change handlers. Close detaches those handlers, hides the panel and flushes
 * AdvancedPlayerPrefs. Each handler writes one setting back to SettingsSave.Instance, refreshes
 * its label where it has one, and saves at once, so every control change is persisted immediately.
 * Category sliders are shown relative to the master volume when opened, and the restore-defaults
 * path moves the controls so that their own handlers run. DoExplicitNavigation reads controls that
 * Open found, so it has to run after Open.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class AudioPanel : UIWindow
{
    private GameObject menuRoot;
    private GameObject audioPanel;
    private Toggle enableSoundToggle;
    private Slider effectsVolumeSlider;
    private Text effectsVolumeNumber;
    private Slider voiceVolumeSlider;
    private Text voiceVolumeNumber;
    private Slider ambientVolumeSlider;
    private Text ambientVolumeNumber;
    private Slider dialogVolumeSlider;
    private Text dialogVolumeNumber;
    private Toggle enableMusicToggle;
    private Slider musicVolumeSlider;
    private Text musicVolumeNumber;
    private Slider masterVolumeSlider;
    private Text masterVolumeNumber;
    private Toggle playAudioInBackgroundToggle;

    /// <summary>
    /// Cached in Open from each slider's maxValue. The handlers and the restore path use these to
    /// convert between slider positions and stored volumes; the music value is derived differently,
    /// as described in Open.
    /// </summary>
    private float effectsVolumeSliderMaxValue;
    private float voiceVolumeSliderMaxValue;
    private float ambientVolumeSliderMaxValue;
    private float dialogVolumeSliderMaxValue;
    private float musicVolumeSliderMaxValue;
    private float masterVolumeSliderMaxValue;
    /// <summary>
    /// Set in DoExplicitNavigation and used to switch the options window's message-window flag on
    /// and off around the confirmation dialog.
    /// </summary>
    private OptionsWindow _optionsWindow;

    /// <summary>
    /// Constructing the panel opens it immediately, so the controls are found and wired as soon as
    /// the object exists.
    /// </summary>
    public AudioPanel()
    {
        ShowHand = true;
        Open();
    }

    public override void Open()
    {
        base.Open();
        
        // Every control below is looked up by its scene name under this menu root.
        menuRoot = UIManager.Instance.FindMenu("OptionsMenu");
        audioPanel = UIManager.Instance.FindImage(menuRoot.transform, "AudioPanel").gameObject;
        audioPanel.SetActive(true);

        var masterVol = SettingsSave.Instance.masterVolume;
        
        // Clamps so the category divisions below never divide by zero. For example, a stored
        // master of 0 becomes 0.01, and an effects volume of 0.005 then places the effects slider
        // at half its maximum. Only this local copy is clamped; the master slider uses the
        // unclamped stored value.
        if (masterVol < 0.01f)
            masterVol = 0.01f;
        
        enableSoundToggle = UIManager.Instance.FindToggle(menuRoot.transform, "EnableSoundToggle");
        enableSoundToggle.isOn = SettingsSave.Instance.soundEnabled;
        enableSoundToggle.onValueChanged.AddListener(a => OnEnableSoundChanged());
        effectsVolumeSlider = UIManager.Instance.FindSlider(menuRoot.transform, "EffectsVolumeSlider");
        effectsVolumeSliderMaxValue = effectsVolumeSlider.maxValue;
        // Category sliders show the stored volume as a share of master: with master 0.5, effects
        // 0.4 and maxValue 1, the slider starts at 0.8 and the label reads 80%. The value is set
        // before AddListener, so setup does not run OnEffectsVolumeChanged.
        effectsVolumeSlider.value = (SettingsSave.Instance.effectsVolume / masterVol) * effectsVolumeSliderMaxValue;
        effectsVolumeSlider.onValueChanged.AddListener(a => OnEffectsVolumeChanged());
        effectsVolumeNumber = UIManager.Instance.FindText(menuRoot.transform, "EffectsVolumeSize");
        // The label is the raw slider value times 100, rounded with decimal.Round, which rounds
        // halves to even, so 62.5 shows as 62%.
        effectsVolumeNumber.text = decimal.Round((decimal)effectsVolumeSlider.value * 100) + "%";
        voiceVolumeSlider = UIManager.Instance.FindSlider(menuRoot.transform, "VoiceVolumeSlider");
        voiceVolumeSliderMaxValue = voiceVolumeSlider.maxValue;
        voiceVolumeSlider.value = (SettingsSave.Instance.voiceVolume / masterVol) * voiceVolumeSliderMaxValue;
        voiceVolumeSlider.onValueChanged.AddListener(a => OnVoiceVolumeChanged());
        voiceVolumeNumber = UIManager.Instance.FindText(menuRoot.transform, "VoiceVolumeSize");
        voiceVolumeNumber.text = decimal.Round((decimal)voiceVolumeSlider.value * 100) + "%";
        ambientVolumeSlider = UIManager.Instance.FindSlider(menuRoot.transform, "AmbientVolumeSlider");
        ambientVolumeSliderMaxValue = ambientVolumeSlider.maxValue;
        ambientVolumeSlider.value = (SettingsSave.Instance.ambientVolume / masterVol) * ambientVolumeSliderMaxValue;
        ambientVolumeSlider.onValueChanged.AddListener(a => OnAmbientVolumeChanged());
        ambientVolumeNumber = UIManager.Instance.FindText(menuRoot.transform, "AmbientVolumeSize");
        ambientVolumeNumber.text = decimal.Round((decimal)ambientVolumeSlider.value * 100) + "%";
        dialogVolumeSlider = UIManager.Instance.FindSlider(menuRoot.transform, "DialogVolumeSlider");
        dialogVolumeSliderMaxValue = dialogVolumeSlider.maxValue;
        dialogVolumeSlider.value = (SettingsSave.Instance.dialogVolume / masterVol) * dialogVolumeSliderMaxValue;
        dialogVolumeSlider.onValueChanged.AddListener(a => OnDialogVolumeChanged());
        dialogVolumeNumber = UIManager.Instance.FindText(menuRoot.transform, "DialogVolumeSize");
        dialogVolumeNumber.text = decimal.Round((decimal)dialogVolumeSlider.value * 100) + "%";
        enableMusicToggle = UIManager.Instance.FindToggle(menuRoot.transform, "EnableMusicToggle");
        enableMusicToggle.isOn = SettingsSave.Instance.musicEnabled;
        enableMusicToggle.onValueChanged.AddListener(a => OnEnableMusicChanged());
        musicVolumeSlider = UIManager.Instance.FindSlider(menuRoot.transform, "MusicVolumeSlider");
        // The music factor is the slider maximum less one hundredth of it, so maxValue 1 gives
        // 0.99. Here the stored volume is divided by it, and OnMusicVolumeChanged multiplies by
        // it, so a stored 0.495 with master 1 places the slider at 0.5.
        musicVolumeSliderMaxValue = musicVolumeSlider.maxValue - (musicVolumeSlider.maxValue / 100f);
        musicVolumeSlider.value = ((SettingsSave.Instance.musicVolume / masterVol) / musicVolumeSliderMaxValue);
        musicVolumeSlider.onValueChanged.AddListener(a => OnMusicVolumeChanged());
        musicVolumeNumber = UIManager.Instance.FindText(menuRoot.transform, "MusicVolumeSize");
        musicVolumeNumber.text = decimal.Round((decimal)musicVolumeSlider.value * 100) + "%";
        masterVolumeSlider = UIManager.Instance.FindSlider(menuRoot.transform, "MasterVolumeSlider");
        masterVolumeSliderMaxValue = masterVolumeSlider.maxValue;
        // The master slider is set from the unclamped stored value times its maximum, not relative
        // to anything else.
        masterVolumeSlider.value = SettingsSave.Instance.masterVolume * masterVolumeSliderMaxValue;
        masterVolumeSlider.onValueChanged.AddListener(a => OnMasterVolumeChanged());
        masterVolumeNumber = UIManager.Instance.FindText(menuRoot.transform, "MasterVolumeSize");
        masterVolumeNumber.text = decimal.Round((decimal)masterVolumeSlider.value * 100) + "%";

        playAudioInBackgroundToggle = UIManager.Instance.FindToggle(menuRoot.transform, "PlayAudioInBackgroundToggle");
        playAudioInBackgroundToggle.isOn = SettingsSave.Instance.playAudioInBackground;
        playAudioInBackgroundToggle.onValueChanged.AddListener(a => OnPlayAudioInBackgroundChanged());

        // Gives keyboard or gamepad focus to the first control so the panel can be navigated
        // without a pointer.
        EventSystem.current.SetSelectedGameObject(enableSoundToggle.gameObject);
    }

    /// <summary>
    /// Listeners are removed so that a later Open does not attach a second copy of each handler to
    /// these controls; the flush then writes the prefs out.
    /// </summary>
    public override void Close()
    {
        base.Close();
        
        enableSoundToggle.onValueChanged.RemoveAllListeners();
        effectsVolumeSlider.onValueChanged.RemoveAllListeners();
        voiceVolumeSlider.onValueChanged.RemoveAllListeners();
        ambientVolumeSlider.onValueChanged.RemoveAllListeners();
        dialogVolumeSlider.onValueChanged.RemoveAllListeners();
        enableMusicToggle.onValueChanged.RemoveAllListeners();
        musicVolumeSlider.onValueChanged.RemoveAllListeners();
        masterVolumeSlider.onValueChanged.RemoveAllListeners();
        audioPanel.SetActive(false);

        AdvancedPlayerPrefs.Flush(false);
        
    }

    /// <summary>
    /// Saves settings before the base back handling leaves the panel.
    /// </summary>
    protected override void OnBack()
    {
        SettingsSave.Save();
        base.OnBack();
    }

    /// <summary>
    /// Points every toggle in uiToggleList right to the sound toggle and points the back button up
    /// to the ambient slider and left to the defaults button. Navigation is a struct, so each
    /// toggle's copy is edited and assigned back. backBtnNavigation is passed by ref, so the
    /// caller's copy changes, but the caller still has to assign it to its button.
    /// </summary>
    public void DoExplicitNavigation(ref Navigation backBtnNavigation, Button defaultBtn, List<Toggle> uiToggleList, OptionsWindow optionsWindow)
    {
        //hook nav up to EnableSoundToggle
        for (int i = 0; i < uiToggleList.Count; i++)
        {
            Navigation tempnav = uiToggleList[i].navigation;
            tempnav.selectOnRight = enableSoundToggle;
            uiToggleList[i].navigation = tempnav;
        }

        backBtnNavigation.selectOnUp = ambientVolumeSlider;
        backBtnNavigation.selectOnLeft = defaultBtn;

        _optionsWindow = optionsWindow;
        // Adds two listeners: one opens the confirmation dialog and the other raises the options
        // window's message-window flag. Calling this method again adds both a second time.
        defaultBtn.onClick.AddListener(() => OnRestoreDefaultAudioSettingsConfirmation());
        defaultBtn.onClick.AddListener(() => _optionsWindow.SetMessageWindow(true));
    }

    /// <summary>
    /// Persists the toggle, then, when a level is running with a local player, stops effect sounds
    /// through EffectSoundManager.
    /// </summary>
    private void OnEnableSoundChanged()
    {
        SettingsSave.Instance.soundEnabled = enableSoundToggle.isOn;
        SettingsSave.Save();
        if (LevelGameState.Instance != null && WarpartyPlayer.Local)
            EffectSoundManager.StopAllSounds();
    }

    private void OnPlayAudioInBackgroundChanged()
    {
        SettingsSave.Instance.playAudioInBackground = playAudioInBackgroundToggle.isOn;
        SettingsSave.Save();
    }

    /// <summary>
    /// Stores the slider position over its maximum; the label divides the stored value by the
    /// maximum again. With maxValue 1, a slider at 0.75 stores 0.75 and shows 75%. Category volumes
    /// are not rewritten when master moves.
    /// </summary>
    private void OnMasterVolumeChanged()
    {
        SettingsSave.Instance.masterVolume = masterVolumeSlider.value / masterVolumeSliderMaxValue;
        masterVolumeNumber.text = Mathf.RoundToInt(((SettingsSave.Instance.masterVolume / masterVolumeSliderMaxValue) * 100)).ToString() + "%";
        SettingsSave.Save();
    }

    /// <summary>
    /// Stores the slider position over its maximum, so 0.3 of a maximum of 1 stores 0.3 and shows
    /// 30%. The voice, ambient and dialog handlers follow the same pattern.
    /// </summary>
    private void OnEffectsVolumeChanged()
    {
        SettingsSave.Instance.effectsVolume = effectsVolumeSlider.value / effectsVolumeSliderMaxValue;
        effectsVolumeNumber.text = Mathf.RoundToInt((effectsVolumeSlider.value / effectsVolumeSliderMaxValue)*100).ToString() + "%";
        SettingsSave.Save();
    }

    private void OnVoiceVolumeChanged()
    {
        SettingsSave.Instance.voiceVolume = voiceVolumeSlider.value / voiceVolumeSliderMaxValue;
        voiceVolumeNumber.text = Mathf.RoundToInt((voiceVolumeSlider.value / voiceVolumeSliderMaxValue)*100).ToString() + "%";
        SettingsSave.Save();
    }

    private void OnAmbientVolumeChanged()
    {
        SettingsSave.Instance.ambientVolume = ambientVolumeSlider.value / ambientVolumeSliderMaxValue;
        ambientVolumeNumber.text = Mathf.RoundToInt((ambientVolumeSlider.value / ambientVolumeSliderMaxValue)*100).ToString() + "%";
        SettingsSave.Save();
    }

    private void OnDialogVolumeChanged()
    {
        SettingsSave.Instance.dialogVolume = dialogVolumeSlider.value / dialogVolumeSliderMaxValue;
        dialogVolumeNumber.text = Mathf.RoundToInt((dialogVolumeSlider.value / dialogVolumeSliderMaxValue)*100).ToString() + "%";
        SettingsSave.Save();
    }

    /// <summary>
    /// When music is enabled, all SoundManager sounds are stopped and scene music restarts for the
    /// current context: a level with a local player first, otherwise the main menu, and nothing if
    /// neither exists. When disabled, sounds stop and scene music is stopped on each game state
    /// that exists.
    /// </summary>
    private void OnEnableMusicChanged()
    {
        SettingsSave.Instance.musicEnabled = enableMusicToggle.isOn;
        SettingsSave.Save();
        if (SettingsSave.Instance.musicEnabled)
        {
            SoundManager.Instance.StopAllSounds();
            if (LevelGameState.Instance != null && WarpartyPlayer.Local != null)
            {
                LevelGameState.Instance.StartSceneMusicImmediate();
            }
            else if (MainMenuGameState.Instance != null)
            {
                MainMenuGameState.Instance.PlaySceneMusic();
            }


        }
        else
        {
            SoundManager.Instance.StopAllSounds();
            if (LevelGameState.Instance != null)
                LevelGameState.Instance.StopSceneMusic();
            if (MainMenuGameState.Instance != null)
                MainMenuGameState.Instance.StopSceneMusic();
        }
    }

    /// <summary>
    /// Stores the slider position times the factor from Open, so a full slider with maxValue 1
    /// stores 0.99 and shows 99%. SoundManager is told before saving so it can react to the new
    /// value.
    /// </summary>
    private void OnMusicVolumeChanged()
    {
        SettingsSave.Instance.musicVolume = musicVolumeSlider.value * musicVolumeSliderMaxValue;
        SoundManager.Instance.OnMusicVolumeChanged();
        musicVolumeNumber.text = Mathf.RoundToInt((musicVolumeSlider.value * musicVolumeSliderMaxValue) * 100).ToString() + "%";
        SettingsSave.Save();
    }

    /// <summary>
    /// Builds a yes/cancel dialog from localized strings. Yes runs OnRestoreDefaultAudioSettings;
    /// cancel clears the options window's message-window flag and closes the secondary window.
    /// </summary>
    private void OnRestoreDefaultAudioSettingsConfirmation()
    {
        MessageWindow confirmMessageWindow = new MessageWindow(Language.Get("RESTORE_DEFAULT_AUDIO_SETTINGS_CONFIRMATION"), Language.Get("YES_CONFIRM"), Language.Get("CANCEL_CONFIRM"),
            OnRestoreDefaultAudioSettings, () => { _optionsWindow.SetMessageWindow(false); WindowManager.Instance.CloseSecondaryWindow(); }, 0f, true);

        WindowManager.Instance.OpenSecondaryWindow(confirmMessageWindow);
    }

    /// <summary>
    /// Closes the dialog, then writes each default and moves its control. Setting a Slider value or
    /// Toggle isOn to a different value fires onValueChanged, so the matching handler also runs,
    /// rewrites the setting from the control and saves; the music toggle can stop or restart music
    /// this way. The final Save persists the defaults even when no control changed.
    /// </summary>
    private void OnRestoreDefaultAudioSettings()
    {
        WindowManager.Instance.CloseSecondaryWindow();
        _optionsWindow.SetMessageWindow(false);

        SettingsSave.Instance.soundEnabled = SettingsSave.DEFAULT_SOUND_ENABLED;
        enableSoundToggle.isOn = SettingsSave.Instance.soundEnabled;
        SettingsSave.Instance.masterVolume = SettingsSave.DEFAULT_MASTER_VOLUME;
        masterVolumeSlider.value = SettingsSave.Instance.masterVolume * masterVolumeSliderMaxValue;
        SettingsSave.Instance.effectsVolume = SettingsSave.DEFAULT_EFFECTS_VOLUME;
        effectsVolumeSlider.value = SettingsSave.Instance.effectsVolume * effectsVolumeSliderMaxValue;
        SettingsSave.Instance.voiceVolume = SettingsSave.DEFAULT_VOICE_VOLUME;
        voiceVolumeSlider.value = SettingsSave.Instance.voiceVolume * voiceVolumeSliderMaxValue;
        SettingsSave.Instance.ambientVolume = SettingsSave.DEFAULT_AMBIENT_VOLUME;
        ambientVolumeSlider.value = SettingsSave.Instance.ambientVolume * ambientVolumeSliderMaxValue;
        SettingsSave.Instance.dialogVolume = SettingsSave.DEFAULT_DIALOG_VOLUME;
        dialogVolumeSlider.value = SettingsSave.Instance.dialogVolume * dialogVolumeSliderMaxValue;
        SettingsSave.Instance.musicEnabled = SettingsSave.DEFAULT_MUSIC_ENABLED;
        enableMusicToggle.isOn = SettingsSave.Instance.musicEnabled;
        SettingsSave.Instance.musicVolume = SettingsSave.DEFAULT_MUSIC_VOLUME;
        musicVolumeSlider.value = SettingsSave.Instance.musicVolume / musicVolumeSliderMaxValue;

        SettingsSave.Save();
    }
}
