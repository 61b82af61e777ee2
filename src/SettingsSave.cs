/*
 * Holds the player's game, HUD, sound and video settings as one shared instance, written to and
 * read from player prefs as JSON. Defaults live in static fields that the instance fields copy
 * when an object is created, so Instance and ResetSettings both start from defaults; the static
 * constructor first fills the default resolution from the screen. Load picks a first-run quality
 * level from the hardware, then replaces the instance with the saved JSON and applies its video
 * settings. The volume properties scale the stored values by the master volume and a dialog factor
 * on each read.
 */
using System;
using UnityEngine;

    [Serializable]
    public class SettingsSave
    {
        /// <summary>
        /// Player-prefs key under which Save writes and Load reads the JSON.
        /// </summary>
        private static readonly string LAST_LEVEL_SAVE_KEY = "settings";

        public static readonly bool DEFAULT_SHOW_HEALTH_BARS = true;
        /// <summary>
        /// Defaults without an initializer take the type's default: false for these bools, 0 for
        /// DEFAULT_SELECTION_COLOR and FULLSCREEN for DEFAULT_DISPLAY_TYPE.
        /// </summary>
        public static readonly bool DEFAULT_DISPLAY_HEALING_NUMBERS_ENABLED;
        public static readonly bool DEFAULT_DISPLAY_DAMAGE_NUMBERS_ENABLED;
        public static readonly bool DEFAULT_METRIC_ENABLED = true;
        public static readonly bool DEFAULT_CONTROLLER_VIBRATION_ENABLED = true;

        public static readonly float DEFAULT_MINI_MAP_SIZE = 0.8f;
        public static readonly float DEFAULT_BOTTOM_HUD_SIZE = 0.8f;
        public static readonly float DEFAULT_UPPER_HUD_SIZE = 0.8f;
        public static readonly float DEFAULT_CAMERA_PANNING_SPEED = 1f;
        public static readonly float DEFAULT_DRAG_SCROLL_SPEED = 1f;
        public static readonly string DEFAULT_LANGUAGE = "EN";

        public static readonly int DEFAULT_SELECTION_COLOR;
        public static readonly bool DEFAULT_TEXT_CHAT_ENABLED = true;

        public static readonly bool DEFAULT_SHOW_VILLAGER_SLOTS_ENABLED;
        public static readonly bool DEFAULT_FRIEND_FOE_COLORS_ENABLED;

		public static readonly bool DEFAULT_SHOW_CONTROL_GROUP_BUTTONS_ENABLED = true;
		public static readonly bool DEFAULT_SHOW_UI_TOOL_TIPS = true;
		public static readonly bool DEFAULT_SHOW_GAME_TOOL_TIPS = true;
		public static readonly bool DEFAULT_SHOW_DELETE_MESSAGE = true;

		public static readonly bool DEFAULT_SELECT_HOTKEYS_SNAP_CAMERA = true;
		public static readonly bool DEFAULT_HOLD_TO_LOCK_CAMERA;

        public static readonly bool DEFAULT_SOUND_ENABLED = true;
        public static readonly float DEFAULT_MASTER_VOLUME = 1f;
		public static readonly bool DEFAULT_PLAY_AUDIO_IN_BACKGROUND = true;

        public static readonly float DEFAULT_EFFECTS_VOLUME = 0.5f;
        public static readonly float DEFAULT_VOICE_VOLUME = 0.5f;
        public static readonly float DEFAULT_AMBIENT_VOLUME = 0.2f;
        public static readonly float DEFAULT_DIALOG_VOLUME = 1.0f;
        public static readonly bool DEFAULT_MUSIC_ENABLED = true;
        public static readonly float DEFAULT_MUSIC_VOLUME = 0.25f;

		public static DisplayType DEFAULT_DISPLAY_TYPE;
		/// <summary>
		/// Replaced by the static constructor, which runs before any instance is made, so
		/// currentResolution starts from the detected value.
		/// </summary>
		public static string DEFAULT_RESOLUTION = string.Empty;
        public static readonly bool DEFAULT_LOCK_CURSOR_ENABLED = true;
        public static readonly bool DEFAULT_VERTICAL_SYNC_ENABLED;

		public static readonly int DEFAULT_MAX_FPS = 60;
		public static GeneralQuality DEFAULT_GENERAL_QUALITY = GeneralQuality.GOOD;
		public static readonly bool DEFAULT_ANTI_ALIASING_ENABLED = true;
		public static readonly bool DEFAULT_LOW_FX_ENABLED = true;
		public static readonly float DEFAULT_BRIGHTNESS = 1f;


        public enum DisplayType
        {
            FULLSCREEN = 0,
            WINDOWED = 1,
            FULLSCREENWINDOWED = 2
        }

        /// <summary>
        /// SetVideoSettings passes these values straight to QualitySettings.SetQualityLevel. Each
        /// number is therefore a quality level index, and changing one changes the level applied.
        /// </summary>
        public enum GeneralQuality
        {
            SIMPLE = 1,
            GOOD = 3,
            BEAUTIFUL = 4
        }

        public enum ShadowQuality
        {
            LOW = 0,
            MEDIUM = 1,
            HIGH = 2,
            OFF = 3
        }

        #region VALUES FOR ALL SETTINGS
        #region BATTLE_UI
        /// <summary>
        /// JsonUtility saves and loads public fields and [SerializeField] private fields, not
        /// properties. These fields and the private volume backing fields are what persists.
        /// </summary>
        public bool showHealthBarNumbers = DEFAULT_SHOW_HEALTH_BARS;
        public bool displayHealingNumbersEnabled = DEFAULT_DISPLAY_HEALING_NUMBERS_ENABLED;
        public bool displayDamageNumbersEnabled = DEFAULT_DISPLAY_DAMAGE_NUMBERS_ENABLED;
        public bool metricEnabled = DEFAULT_METRIC_ENABLED;
        public bool controllerVibrationEnabled = DEFAULT_CONTROLLER_VIBRATION_ENABLED;
        #endregion

        #region HUD_SIZE
        public float miniMapSize = DEFAULT_MINI_MAP_SIZE;
        public float bottomHUDSize = DEFAULT_BOTTOM_HUD_SIZE;
		public float upperHUDSize = DEFAULT_UPPER_HUD_SIZE;
        public float cameraPanningSpeed = DEFAULT_CAMERA_PANNING_SPEED;
		public float cameraDragScrollSpeed = DEFAULT_DRAG_SCROLL_SPEED;
        public string selectedLanguage = DEFAULT_LANGUAGE;
        #endregion

        #region general ui games settings
        public int selectionColor = DEFAULT_SELECTION_COLOR;
        public bool textChatEnabled = DEFAULT_TEXT_CHAT_ENABLED;
        public bool showVillagerSlots = DEFAULT_SHOW_VILLAGER_SLOTS_ENABLED;
        public bool friendFoeColors = DEFAULT_FRIEND_FOE_COLORS_ENABLED;
		public bool ShowControlGroupButtons = DEFAULT_SHOW_CONTROL_GROUP_BUTTONS_ENABLED;
		public bool ShowUIToolTips = DEFAULT_SHOW_UI_TOOL_TIPS;
		public bool ShowGameToolTips = DEFAULT_SHOW_GAME_TOOL_TIPS;
		public bool ShowDeleteMessage = DEFAULT_SHOW_DELETE_MESSAGE;

		public bool SelectHotkeysSnapCamera = DEFAULT_SELECT_HOTKEYS_SNAP_CAMERA;
		public bool HoldToLockCamera = DEFAULT_HOLD_TO_LOCK_CAMERA;
        #endregion

        #region sound_settings
        public bool soundEnabled = DEFAULT_SOUND_ENABLED;
        public float masterVolume = DEFAULT_MASTER_VOLUME;
		public bool playAudioInBackground = DEFAULT_PLAY_AUDIO_IN_BACKGROUND;

        [SerializeField]
        private float _effectsVolume = DEFAULT_EFFECTS_VOLUME;
        public float effectsVolume
        {
            get
            {
                // Reads return the stored value scaled by masterVolume and MuteforDialogFactor,
                // while writes store the raw value, so a read after a write can differ. For
                // example, 0.5 stored with a master volume of 0.8 during dialog reads 0.5 × 0.8 ×
                // 0.5 = 0.2.
                return _effectsVolume * masterVolume * MuteforDialogFactor;
            }
            set
            {
                _effectsVolume = value;
            }
        }

        [SerializeField]
        private float _voiceVolume = DEFAULT_VOICE_VOLUME;
        public float voiceVolume
        {
            get
            {
                return _voiceVolume * masterVolume * MuteforDialogFactor;
            }
            set
            {
                _voiceVolume = value;
            }
        }

        [SerializeField]
        private float _ambientVolume = DEFAULT_AMBIENT_VOLUME;
        public float ambientVolume
        {
            get
            {
                return _ambientVolume * masterVolume * MuteforDialogFactor;
            }
            set
            {
                _ambientVolume = value;
            }
        }

        public float AmbientVolumeFactor
        {
            get
            {
                // Gives 0 when sound is off, or when the application is out of focus and
                // background audio is not allowed; otherwise it gives the scaled ambientVolume. It
                // reads Instance rather than this object.
                return !Instance.soundEnabled || (!Master.IsFocussedOnApplication && !Instance.playAudioInBackground) ? 
                    0f : 
                    Instance.ambientVolume;
            }
        }

        [SerializeField]
        private float _dialogVolume = DEFAULT_DIALOG_VOLUME;
        public float dialogVolume
        {
            get
            {
                // Dialog volume is scaled only by master volume, so it stays at full level while
                // the other channels are halved during dialog.
                return _dialogVolume * masterVolume;
            }
            set
            {
                _dialogVolume = value;
            }
        }

        public float DialogVolumeFactor
        {
            get
            {
                return !Instance.soundEnabled || (!Master.IsFocussedOnApplication && !Instance.playAudioInBackground) ? 
                    0f : 
                    Instance.dialogVolume;
            }
        }

        public bool musicEnabled = DEFAULT_MUSIC_ENABLED;
        [SerializeField]
        private float _musicVolume = DEFAULT_MUSIC_VOLUME;
        public float musicVolume
        {
            get
            {
                return _musicVolume * masterVolume * MuteforDialogFactor;
            }
            set
            {
                _musicVolume = value;
            }
        }

        private float MuteforDialogFactor
        {
            get
            {
                // 0.5 while a campaign dialog or cutscene dialog plays, otherwise 1. It is applied
                // on every read of effects, voice, ambient and music volume.
                return CampaignDialog.CurrentlyPlayingDialog || CampaignDialog.IsPlayingCutsceneDialog ? 
                    0.5f : 
                    1f;
            }
        }
        #endregion

        #region video_settings

		public DisplayType currentDisplayType = DEFAULT_DISPLAY_TYPE;

		/// <summary>
		/// Starts as the text produced by Resolution.ToString.
		/// </summary>
		public string currentResolution = DEFAULT_RESOLUTION;

        public bool lockCursorEnabled = DEFAULT_LOCK_CURSOR_ENABLED;
        public bool verticalSyncEnabled = DEFAULT_VERTICAL_SYNC_ENABLED;

		public int maxFPS = DEFAULT_MAX_FPS;
		public GeneralQuality currentTextureQuality = DEFAULT_GENERAL_QUALITY;
		public bool antiAliasingEnabled = DEFAULT_ANTI_ALIASING_ENABLED;
		public bool lowFXEnabled = DEFAULT_LOW_FX_ENABLED;
		public float currentBrightness = DEFAULT_BRIGHTNESS;
		#endregion
        #endregion

        #region INITIALIZATION
		static SettingsSave()
		{
			// Init resolutions
			if(Screen.resolutions != null && Screen.resolutions.Length > 0)
			{
				// Takes the last entry of Screen.resolutions. When the list is null or empty, a
				// 1920 by 1080 at 60 Hz value is formatted instead.
				DEFAULT_RESOLUTION = Screen.resolutions[Screen.resolutions.Length - 1].ToString ();
			}
			else 
			{
				Resolution MainResolution = new Resolution ()
				{
					width = 1920,
					height = 1080,
					refreshRate = 60
				};
				DEFAULT_RESOLUTION = MainResolution.ToString ();
			}
		}
        #endregion

        #region INSTANCE
        private static SettingsSave _instance;

        public static SettingsSave Instance
        {
            get
            {
                // Created on first access with default values. Load and ResetSettings replace the
                // object, so references kept from before then point to the old settings.
                if (_instance == null)
                    _instance = new SettingsSave();
                return _instance;
            }
        }
        #endregion

        public static void ResetSettings()
        {
            // Only the in-memory settings change; nothing is saved and no video or cursor setting
            // is applied.
            _instance = new SettingsSave();
        }

        #region INTERFACE
        #region GAMEPLAY_UI
        #region VALUES
        public bool LockCursorEnabled
        {
            get { return lockCursorEnabled; }
            set
            {
                // The setter applies the cursor lock at once. Loading JSON writes only the field,
                // so it does not change Cursor.lockState.
                lockCursorEnabled = value;
                Cursor.lockState = value ? CursorLockMode.Confined : CursorLockMode.None;
            }
        }
        #endregion

        #region HUD_SIZE
        public float UpperHUDSize
        {
            get { return upperHUDSize; }
            set
            {
                upperHUDSize = value;
            }
        }

        public float BottomHUDSize
        {
            get { return bottomHUDSize; }
            set
            {
                bottomHUDSize = value;
            }
        }

        public float MiniMapSize
        {
            get { return miniMapSize; }
            set
            {
                miniMapSize = value;
            }
        }
        #endregion
        #endregion

        #region SAVING_AND_LOADING

        public static void Save()
        {
            // Writes the current Instance as indented JSON. Only serialized fields are included,
            // so the stored volumes are the raw values, not the scaled ones the properties return.
            AdvancedPlayerPrefs.SetString(LAST_LEVEL_SAVE_KEY, JsonUtility.ToJson(Instance, true));
        }

            public static void Load()
        {
			// Runs once per player-prefs store, guarded by the setDefaultVideoSettings flag. Each
			// hardware check adds one point: 4096 MB video memory, 8 cores, 3000 MHz and 8192 MB
			// RAM score 3, giving GOOD; a score of 4 gives BEAUTIFUL, and 0 or 1 gives SIMPLE.
			if (PlayerPrefs.GetInt ("setDefaultVideoSettings", -1) == -1)
            {
                // Determines default values for quality settings
                int qualityScore = 0;
                if (SystemInfo.graphicsMemorySize >= 3000)
                    qualityScore++;
                if (SystemInfo.processorCount >= 4)
                    qualityScore++;
                if (SystemInfo.processorFrequency >= 2600)
                    qualityScore++;
                if (SystemInfo.systemMemorySize >= 16000)
                    qualityScore++;

                if (qualityScore >= 4)
                    Instance.currentTextureQuality = GeneralQuality.BEAUTIFUL;
                else if (qualityScore >= 2)
                    Instance.currentTextureQuality = GeneralQuality.GOOD;
                else
                    Instance.currentTextureQuality = GeneralQuality.SIMPLE;
				PlayerPrefs.SetInt ("setDefaultVideoSettings", 1);
            }

            // When saved JSON exists it replaces the whole instance, including the quality picked
            // above. Without it, Load does not call SetVideoSettings.
            if (AdvancedPlayerPrefs.HasKey(LAST_LEVEL_SAVE_KEY))
            {
                string fileContent = AdvancedPlayerPrefs.GetString(LAST_LEVEL_SAVE_KEY);

                // If parsing throws, the error is logged and the earlier instance stays. If only
                // SetVideoSettings throws, the loaded instance is already in place.
                try
                {
                    _instance = JsonUtility.FromJson<SettingsSave>(fileContent);

                    SetVideoSettings();
                }
                catch (System.Exception ex)
                {
                    Debug.LogError("Failed to set video settings from SettingsSave JSON file, exception: " + ex);
                }
            }
        }

		private static string AspectRatio(int x, int y)
		{
			// Reduces the ratio by the greatest common divisor. 1920 by 1080 shares 120 and gives
			// 16:9, while 1680 by 1050 shares 210, gives 8:5 and is rewritten as 16:10.
			int d = GreatestCommonDivider (x, y);
			x = x / d;
			y = y / d;

			if (x == 8 && y == 5) {
				x = 16;
				y = 10;
			}

			return string.Format ("{0}:{1}", x, y);
		}

		private static int GreatestCommonDivider(int a, int b)
		{
			// Euclid's algorithm: for 1920 and 1080 the remainders run 840, 240, 120 and 0, so it
			// returns 120.
			while ( 0 != b ) 
			{
				int c = a % b;
				a = b;
				b = c;
			}
			return a;
		}

		public static void SetVideoSettings()
		{
			// Quality Settings
			QualitySettings.SetQualityLevel((int)Instance.currentTextureQuality);
			// A vSyncCount of 1 waits for every vertical blank and 0 turns vertical sync off. The
			// other video fields are not applied here.
			QualitySettings.vSyncCount = Instance.verticalSyncEnabled ? 1 : 0;
		}
		#endregion
		#endregion
	}
