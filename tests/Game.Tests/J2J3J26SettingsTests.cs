using System;
using System.Linq;
using System.Reflection;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>
/// J2 settings and J3 key rebinding: changed in the options window, kept across a restart (a new boot
/// on the same data folder, with the game's static singletons back at their start values).
/// J26: the in-match pause menu stops time, opens the options, continues, restarts the level and leaves it.
/// </summary>
public class J2J3J26SettingsTests
{
	[Fact]
	public void SettingsChangedInOptionsAreKeptAcrossARestart()
	{
		string dataPath = AchieveTestSupport.NewDataPath("j2");
		try
		{
			Restart();
			Transform options = OpenOptionsFromMainMenu();

			// Language: another code through the Game panel's dropdown (polled by GamePanel.Update).
			Dropdown language = Find<Dropdown>(options, "GamePanel/LanguageDropdown");
			Assert.Contains(language.options, o => o.text == "한국어");   // KR, CN and JP are offered too
			int deutsch = language.options.FindIndex(o => o.text == "Deutsch");
			Assert.True(deutsch > 0);
			language.value = deutsch;
			Engine.Step(2);
			Assert.Equal(LanguageCode.DE, Language.CurrentLanguage());
			Assert.Equal("DE", SettingsSave.Instance.selectedLanguage);

			// Audio: music volume 0.3 on the slider, passed on to the sound manager at once.
			Find<Toggle>(options, "Tabs/AudioTab").isOn = true;
			Assert.True(options.Find("AudioPanel").gameObject.activeSelf);
			Find<Slider>(options, "AudioPanel/MusicVolumeSlider").value = 0.3f;
			Assert.Equal("30%", Find<Text>(options, "AudioPanel/MusicVolumeSize").text);
			Assert.Equal(0.3f * 0.99f, SettingsSave.Instance.musicVolume, 4);

			// Video: a lower quality than the running one (the stand-in starts at its top level; the
			// settings' first guess for the stand-in's hardware is SIMPLE, so GOOD is a change too),
			// applied through Apply and the keep prompt.
			Find<Toggle>(options, "Tabs/VideoTab").isOn = true;
			Dropdown quality = Find<Dropdown>(options, "VideoPanel/QualityDropdown");
			Assert.Equal("Simple", quality.captionText.text);
			Assert.True(QualitySettings.GetQualityLevel() > (int)SettingsSave.GeneralQuality.GOOD);
			quality.value = quality.options.FindIndex(o => o.text == "Good");
			Find<Button>(options, "ApplyBtn").onClick.Invoke();
			ClickMessageButton("SmallButtonL");   // apply? yes
			ClickMessageButton("SmallButtonL");   // keep? yes
			Assert.Equal((int)SettingsSave.GeneralQuality.GOOD, QualitySettings.GetQualityLevel());

			// Back to the main menu: the options close and the settings are on disk.
			Find<Button>(options, "BackBtn").onClick.Invoke();
			Engine.Step(2);
			Assert.False(options.gameObject.activeSelf);
			Assert.True(GameObject.Find("Canvas/MainMenu").activeSelf);
			string saved = System.IO.File.ReadAllText(AdvancedPlayerPrefs.MainSavePath);
			Assert.Contains("\"settings\"", saved);
			Assert.Contains("selectedLanguage", saved);

			// Start again on the same data folder.
			Restart();
			Assert.Equal("DE", SettingsSave.Instance.selectedLanguage);
			Assert.Equal(LanguageCode.DE, Language.CurrentLanguage());
			Assert.Equal(SettingsSave.GeneralQuality.GOOD, SettingsSave.Instance.currentTextureQuality);
			Assert.Equal((int)SettingsSave.GeneralQuality.GOOD, QualitySettings.GetQualityLevel());
			Assert.Equal(0.3f * 0.99f, SettingsSave.Instance.musicVolume, 4);

			options = OpenOptionsFromMainMenu();
			Assert.Equal("Deutsch", Find<Dropdown>(options, "GamePanel/LanguageDropdown").captionText.text);
			Find<Toggle>(options, "Tabs/AudioTab").isOn = true;
			Assert.Equal(0.3f, Find<Slider>(options, "AudioPanel/MusicVolumeSlider").value, 4);
			Find<Toggle>(options, "Tabs/VideoTab").isOn = true;
			Assert.Equal("Good", Find<Dropdown>(options, "VideoPanel/QualityDropdown").captionText.text);
		}
		finally
		{
			AchieveTestSupport.Cleanup(dataPath);
		}
	}

	[Fact]
	public void ARebindingMadeInControlsIsKeptAcrossARestart()
	{
		string dataPath = AchieveTestSupport.NewDataPath("j3");
		try
		{
			Restart();
			Assert.Equal(KeyCode.Period, BoundKey("SelectAllIdleVillager"));
			Assert.Equal(KeyCode.Q, BoundKey("UnitAbility1"));
			Assert.Equal(KeyCode.W, BoundKey("UnitAbility2"));

			Transform options = OpenOptionsFromMainMenu();
			Find<Toggle>(options, "Tabs/ControlsTab").isOn = true;
			Assert.True(options.Find("ControlsPanel").gameObject.activeSelf);

			// Gameplay: "Select all idle villagers" from Period to Home, a key no other action uses.
			Find<Toggle>(options, "ControlsPanel/Categories/Gameplay").isOn = true;
			Engine.Step(2);
			Assert.Equal("Period", KeyText(options, "SelectAllIdleVillager"));
			Rebind(options, "SelectAllIdleVillager", KeyCode.Home);
			Assert.Equal(KeyCode.Home, BoundKey("SelectAllIdleVillager"));
			Assert.Equal("Home", KeyText(options, "SelectAllIdleVillager"));

			// Commands: unit ability 1 from Q to W, which unit ability 2 holds: the conflict is asked
			// through the message window, and yes takes W away from unit ability 2.
			Find<Toggle>(options, "ControlsPanel/Categories/Commands").isOn = true;
			Engine.Step(2);
			Assert.Equal("Q", KeyText(options, "UnitAbility1"));
			Rebind(options, "UnitAbility1", KeyCode.W, () =>
			{
				GameObject message = GameObject.Find("Canvas/MessageWindow");
				Assert.True(message != null && message.activeSelf, "no conflict question");
				Assert.Contains(Language.Get("UNITABILITY2"), message.transform.Find("Text").GetComponent<TMPro.TextMeshProUGUI>().text);
				ClickMessageButton("SmallButtonL");
			});
			Assert.Equal(KeyCode.W, BoundKey("UnitAbility1"));
			Assert.Equal(KeyCode.None, BoundKey("UnitAbility2"));
			Assert.Equal("W", KeyText(options, "UnitAbility1"));
			Assert.Equal("", KeyText(options, "UnitAbility2"));

			Find<Button>(options, "BackBtn").onClick.Invoke();
			Engine.Step(2);
			string keyboardMapKey = "WarParty|playerName=Player0|dataType=ControllerMap|controllerMapType=KeyboardMap|categoryId=0|layoutId=0|hardwareIdentifier=Keyboard";
			Assert.StartsWith("<", PlayerPrefs.GetString(keyboardMapKey));

			// Start again: ControlsPanel.LoadAllMaps at boot brings the saved maps back.
			Restart();
			Assert.Equal(KeyCode.Home, BoundKey("SelectAllIdleVillager"));
			Assert.Equal(KeyCode.W, BoundKey("UnitAbility1"));
			Assert.Equal(KeyCode.None, BoundKey("UnitAbility2"));
			Assert.Equal(KeyCode.E, BoundKey("UnitAbility3"));
			Player player = ReInput.players.GetPlayer(0);
			InputSim.Press(KeyCode.Home);
			Assert.True(player.GetButtonDown("SelectAllIdleVillager"));
			Engine.Step(1);
			InputSim.Release(KeyCode.Home);
			Engine.Step(1);

			options = OpenOptionsFromMainMenu();
			Find<Toggle>(options, "Tabs/ControlsTab").isOn = true;
			Engine.Step(2);
			Assert.Equal("W", KeyText(options, "UnitAbility1"));
			Find<Toggle>(options, "ControlsPanel/Categories/Gameplay").isOn = true;
			Engine.Step(2);
			Assert.Equal("Home", KeyText(options, "SelectAllIdleVillager"));
		}
		finally
		{
			AchieveTestSupport.Cleanup(dataPath);
		}
	}

	[Fact]
	public void EachPanelRestoresItsDefaultsAfterAskingFirst()
	{
		string dataPath = AchieveTestSupport.NewDataPath("j2d");
		try
		{
			Restart();
			Transform options = OpenOptionsFromMainMenu();
			Button defaults = Find<Button>(options, "DefaultBtn");

			// Game: the HUD sizes.
			Find<Slider>(options, "GamePanel/MiniMapSizeSlider").value = 0.6f;
			Find<Slider>(options, "GamePanel/UpperHUDSizeSlider").value = 0.9f;
			Assert.Equal(0.6f, SettingsSave.Instance.MiniMapSize, 4);
			Assert.Equal(new Vector3(0.9f, 0.9f, 0.9f), GameObject.Find("Canvas").transform.Find("PlayerUI/TopUIPanel/ResourceBar").localScale);
			defaults.onClick.Invoke();
			ClickMessageButton("SmallButtonL");
			Assert.Equal(SettingsSave.DEFAULT_MINI_MAP_SIZE, SettingsSave.Instance.MiniMapSize, 4);
			Assert.Equal(SettingsSave.DEFAULT_UPPER_HUD_SIZE, Find<Slider>(options, "GamePanel/UpperHUDSizeSlider").value, 4);

			// Audio: master and music volume; the music default comes back as 0.25 (not 0.25 x 0.99 x 0.99).
			Find<Toggle>(options, "Tabs/AudioTab").isOn = true;
			Find<Slider>(options, "AudioPanel/MasterVolumeSlider").value = 0.5f;
			Find<Slider>(options, "AudioPanel/MusicVolumeSlider").value = 0.8f;
			defaults.onClick.Invoke();
			ClickMessageButton("SmallButtonL");
			Assert.Equal(SettingsSave.DEFAULT_MASTER_VOLUME, SettingsSave.Instance.masterVolume, 4);
			Assert.Equal(SettingsSave.DEFAULT_MUSIC_VOLUME, SettingsSave.Instance.musicVolume, 4);
			Assert.Equal("25%", Find<Text>(options, "AudioPanel/MusicVolumeSize").text);

			// Video: a smaller resolution applied and kept, then the defaults bring the full one back.
			Find<Toggle>(options, "Tabs/VideoTab").isOn = true;
			Dropdown resolution = Find<Dropdown>(options, "VideoPanel/ResolutionDropdown");
			Assert.Equal("1920 x 1080 16:9", resolution.captionText.text);
			resolution.value = resolution.options.FindIndex(o => o.text == "1280 x 720 16:9");
			Find<Button>(options, "ApplyBtn").onClick.Invoke();
			ClickMessageButton("SmallButtonL");
			ClickMessageButton("SmallButtonL");
			Assert.Equal(1280, Screen.width);
			Assert.Equal("1280 x 720 @ 60Hz", SettingsSave.Instance.currentResolution);
			defaults.onClick.Invoke();
			ClickMessageButton("SmallButtonL");   // restore? yes
			ClickMessageButton("SmallButtonL");   // keep? yes
			Assert.Equal("1920 x 1080 16:9", resolution.captionText.text);
			Assert.Equal(1920, Screen.width);
			Assert.Equal(SettingsSave.DEFAULT_RESOLUTION, SettingsSave.Instance.currentResolution);

			// Controls: a rebinding undone by the default keyboard map.
			Find<Toggle>(options, "Tabs/ControlsTab").isOn = true;
			Engine.Step(2);
			Rebind(options, "UnitAbility1", KeyCode.Home);
			Assert.Equal(KeyCode.Home, BoundKey("UnitAbility1"));
			defaults.onClick.Invoke();
			ClickMessageButton("SmallButtonL");
			Assert.Equal(KeyCode.Q, BoundKey("UnitAbility1"));
			Assert.Equal("Q", KeyText(options, "UnitAbility1"));
		}
		finally
		{
			AchieveTestSupport.Cleanup(dataPath);
		}
	}

	[Fact]
	public void ThePauseMenuStopsTimeInAMatchAndContinueStartsItAgain()
	{
		using (var s = new SkirmishSession())
		{
			// The Pause action (F10) opens the pause menu; time stands still (all players are local).
			Assert.Equal(1f, Time.timeScale);
			InputSim.Tap(KeyCode.F10);
			Engine.Step(1);
			Assert.IsType<PauseWindow>(WindowManager.Instance.activeWindow);
			GameObject pause = GameObject.Find("Canvas/PauseWindow");
			Assert.True(pause != null && pause.activeSelf);
			Assert.Equal(0f, Time.timeScale);
			float gameTime = Time.time;
			Engine.Step(10);
			Assert.Equal(gameTime, Time.time);

			// Options from the pause menu, and Back returns to the pause menu with time still stopped.
			Transform buttons = pause.transform.Find("Background");
			Assert.Equal(Language.Get("CONTINUE"), buttons.Find("Btn0/Label").GetComponent<Text>().text);
			buttons.Find("Btn2").GetComponent<Button>().onClick.Invoke();
			Assert.IsType<OptionsWindow>(WindowManager.Instance.activeWindow);
			Assert.True(GameObject.Find("Canvas/OptionsMenu").activeSelf);
			Assert.Equal(0f, Time.timeScale);
			GameObject.Find("Canvas/OptionsMenu/BackBtn").GetComponent<Button>().onClick.Invoke();
			Assert.IsType<PauseWindow>(WindowManager.Instance.activeWindow);
			Assert.True(pause.activeSelf);
			Assert.Equal(0f, Time.timeScale);
			Engine.Step(2);

			// Continue: the menu closes and time runs again.
			buttons.Find("Btn0").GetComponent<Button>().onClick.Invoke();
			Assert.False(pause.activeSelf);
			Assert.Equal(1f, Time.timeScale);
			Engine.Step(10);
			Assert.True(Time.time > gameTime);
		}
	}

	[Fact]
	public void ThePauseMenuRestartsTheLevelAndLeavesIt()
	{
		using (var s = new SkirmishSession())
		{
			GameObject pause = GameObject.Find("Canvas").transform.Find("PauseWindow").gameObject;
			Transform buttons = pause.transform.Find("Background");

			// Restart (Btn1): the level starts over with the same player, and the pause menu works again.
			InputSim.Tap(KeyCode.F10);
			Engine.Step(1);
			Assert.True(pause.activeSelf);
			buttons.Find("Btn1").GetComponent<Button>().onClick.Invoke();
			Assert.False(pause.activeSelf);
			Assert.Equal(1f, Time.timeScale);
			Assert.True(WindowManager.Instance.LoadingWindowActive);
			Assert.True(Engine.StepUntil(() => !WindowManager.Instance.LoadingWindowActive && WarpartyPUNGameSettingsManager.Instance != null && !WarpartyPUNGameSettingsManager.Instance.IsRestarting, 3000), "the restart did not finish");
			Assert.Same(s.Human, WarpartyPlayer.Local);
			Assert.Equal(WarpartyPlayer.VictoryState.VS_Playing, s.Human.eCurrentVictoryState);
			Engine.Step(25);

			// Leave (Btn5, "Surrender" for a player): asked first, then the player surrenders and time runs.
			InputSim.Tap(KeyCode.F10);
			Engine.Step(1);
			Assert.True(pause.activeSelf);
			Assert.Equal(Language.Get("SURRENDER"), buttons.Find("Btn5/Label").GetComponent<Text>().text);
			buttons.Find("Btn5").GetComponent<Button>().onClick.Invoke();
			GameObject message = GameObject.Find("Canvas/MessageWindow");
			Assert.True(message != null && message.activeSelf, "leaving was not asked");
			Assert.Equal(Language.Get("AISKIRMISH_EXIT_CONFIRMATION"), message.transform.Find("Text").GetComponent<TMPro.TextMeshProUGUI>().text);
			ClickMessageButton("SmallButtonL");
			Assert.False(pause.activeSelf);
			Assert.Equal(1f, Time.timeScale);
			Assert.Equal(WarpartyPlayer.VictoryState.VS_Lost, s.Human.eCurrentVictoryState);
		}
	}

	#region Support
	/// <summary>The keyboard key that player 0's default keyboard map binds to the action (None when unbound).</summary>
	static KeyCode BoundKey(string action)
	{
		ControllerMap map = ReInput.players.GetPlayer(0).controllers.maps.GetMap(ControllerType.Keyboard, 0, 0, 0);
		ActionElementMap element = map.GetFirstButtonMapWithAction(ReInput.mapping.GetAction(action).id);
		return element == null ? KeyCode.None : element.keyCode;
	}

	static Transform Row(Transform options, string action)
	{
		Transform content = options.Find("ControlsPanel/ControlsScrollRect/Viewport/Content");
		Transform row = content.Cast<Transform>().FirstOrDefault(t => t.name == action && t.gameObject.activeInHierarchy);
		Assert.True(row != null, "no row for " + action);
		return row;
	}

	static string KeyText(Transform options, string action) => Row(options, action).Find("KeyBtn/KeyText").GetComponent<Text>().text;

	/// <summary>Clicks the action's key button, waits for the panel to poll, presses the key, and
	/// waits until the panel is idle again.</summary>
	static void Rebind(Transform options, string action, KeyCode key, Action onQuestion = null)
	{
		Row(options, action).Find("KeyBtn").GetComponent<Button>().onClick.Invoke();
		Engine.Step(2);
		InputSim.Press(key);
		Engine.Step(1);
		InputSim.Release(key);
		onQuestion?.Invoke();
		ControlsPanel panel = (ControlsPanel)typeof(OptionsWindow).GetField("controlsPanel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(WindowManager.Instance.activeWindow);
		Assert.True(Engine.StepUntil(() => panel.remapControlState == ControlsPanel.RemapControlState.Idle, 60), "the panel did not come back to idle");
		Engine.Step(1);
	}

	/// <summary>A new start of the game behind the version check: the engine and the game's statics
	/// as a new process has them, the same data folder.</summary>
	static void Restart()
	{
		Engine.Reset();
		AchieveTestSupport.BootToMainMenu();
	}

	static Transform OpenOptionsFromMainMenu()
	{
		GameObject.Find("Canvas/MainMenu").transform.Find("Panel/SettingsButton").GetComponent<Button>().onClick.Invoke();
		Assert.IsType<OptionsWindow>(WindowManager.Instance.activeWindow);
		Transform options = GameObject.Find("Canvas/OptionsMenu").transform;
		Assert.True(options.gameObject.activeSelf);
		Assert.True(options.Find("GamePanel").gameObject.activeSelf);
		Engine.Step(2);
		return options;
	}

	static T Find<T>(Transform root, string path) where T : Component
	{
		Transform t = root.Find(path);
		Assert.True(t != null, "no " + path);
		return t.GetComponent<T>();
	}

	static void ClickMessageButton(string name)
	{
		GameObject message = GameObject.Find("Canvas/MessageWindow");
		Assert.True(message != null && message.activeSelf, "no message window");
		message.transform.Find(name).GetComponent<Button>().onClick.Invoke();
		Engine.Step(1);
	}
	#endregion
}
