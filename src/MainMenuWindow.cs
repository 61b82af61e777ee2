/*
 * Runs the main menu screen. It waits for the main menu scene, and on Open it resets the mode
 * flags in GameState, looks up each button under the "MainMenu" root, wires its click handlers and
 * picks which button group is visible. Show/Hide methods switch GameObjects between a main group,
 * a singleplayer group, a multiplayer group and a survival group, and Update maps Escape and the
 * Rewired "UICancel" action onto them. Most actions that leave the menu call Close first, which
 * strips the listeners Open added and deactivates the menu, and then open another window through
 * WindowManager. A sub-category requested while the window is hidden is stored and applied on the
 * next Open.
 */
using System.Collections;
using System.Collections.Generic;
using Process = System.Diagnostics.Process;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Photon.Pun;
using UnityEngine.SceneManagement;

public class MainMenuWindow : UIWindow
{
	/// <summary>
	/// Assigned in Open, so it points at the window that was opened most recently.
	/// </summary>
	public static MainMenuWindow instance;

	/// <summary>
	/// Root returned by UIManager.ActivateMenu in Open. Every button lookup searches under it, so
	/// Open must set it before any Show method runs.
	/// </summary>
	private GameObject menuRoot;

	/// <summary>
	/// Hidden together with _feedbackPanel while the beta message is showing, and shown again when
	/// it is dismissed.
	/// </summary>
	private GameObject _panel;

	private GameObject _feedbackPanel;

	private TextMeshProUGUI playerName;

	private TextMeshProUGUI versionNumber;

	private Button multiplayerButton;

	private Button _singleplayerButton;

	private Button settingsButton;

	private Button quitGameButton;

	private Button _gameModesButton;

	private Button campaignButton;

	private Button aiSkirmishButton;

	private Button quickMatchButton;

	private Button unrankedQuickMatchButton;

	private Button findMatchButton;

	private Button _survivalModeButton;

	private Button _survivalLeaderboardButton;

	private Button cancelButton;

	private Button _wikiButton;

	private Button _leaderboardButton;

	private Button _savedGamesButton;

	private Button _tutorialButton;

	private Button _creditsButton;

	private Button _changeAccountButton;

	private static bool _openedMainMenuBefore;

	/// <summary>
	/// When true, Open leaves the loading window up. Open sets it back to false every time, so it
	/// affects a single opening only.
	/// </summary>
	public static bool keepLoadingWindowOnOpen;

	/// <summary>
	/// While true, Escape in Update does not bring up the quit confirmation.
	/// </summary>
	public static bool VideoPlaying;

	private bool _scoreWindowOpen;

	/// <summary>
	/// Holds a sub-category requested through ShowSubCategory while the window was not Visible.
	/// Open shows it in place of the main categories and then resets it to None, which means
	/// nothing is staged.
	/// </summary>
	private MainMenuWindow.SubCategory StagedSubCategory = MainMenuWindow.SubCategory.None;

	/// <summary>
	/// If the main menu scene is already active, the window opens at once. Otherwise opening is
	/// deferred to the sceneLoaded callback. Escape closing is turned off because Update uses
	/// Escape for the quit prompt.
	/// </summary>
	public MainMenuWindow()
	{
		base.CanBeClosedWithEsc = false;
		if (SceneManager.GetActiveScene().name == Data.LevelSettings.mainMenu.sceneName)
		{
			this.Open();
			return;
		}
		SceneManager.sceneLoaded += this.OnSceneLoaded;
	}

	/// <summary>
	/// The handler unsubscribes only once the main menu scene loads, so loads of other scenes pass
	/// through and Open runs once.
	/// </summary>
	private void OnSceneLoaded(Scene loadedScene, LoadSceneMode mode)
	{
		if (loadedScene.name == Data.LevelSettings.mainMenu.sceneName)
		{
			this.Open();
			SceneManager.sceneLoaded -= this.OnSceneLoaded;
		}
	}

	/// <summary>
	/// Builds the whole menu state each time it opens: it resets the flags, wires the buttons,
	/// hides every sub-group and then shows either the staged sub-category or the main group.
	/// </summary>
	public override void Open()
	{
		this.ShowHand = true;
		Debug.Log("Opening the main menu window ");
		base.Open();
		MainMenuWindow.instance = this;
		// Clears the flags that the click handlers below set, so each return to the menu starts
		// neutral and every handler sets only the flag it needs.
		GameState.campaignMode = false;
		GameState.loadFromSave = false;
		GameState.SurvivalMode = false;
		GameState.queueRanked = false;
		GameState.playingLevelFromEditor = false;
		// A leftover score panel is closed only when the ScoreWindow root exists and is inactive,
		// meaning the panel is not currently on screen.
		ScorePanel scorePanel = ScorePanel.CheckForScorePanel();
		Transform transform = UIManager.Instance.FindWindowRoot("ScoreWindow");
		if (scorePanel != null && transform != null && !transform.gameObject.activeInHierarchy)
		{
			scorePanel.Close();
		}
		// Read once here; it decides below whether the multiplayer and AI skirmish buttons get
		// listeners or are just disabled.
		bool steamIsActive = SteamConnect.Instance.steamIsActive;
		this.menuRoot = UIManager.Instance.ActivateMenu("MainMenu", true);
		this._panel = this.menuRoot.transform.Find("Panel").gameObject;
		this._feedbackPanel = this.menuRoot.transform.Find("FeedBackPanel").gameObject;
		Button discordButton = UIManager.Instance.FindButton(this._feedbackPanel.transform, "DiscordButton");
		// The social link buttons are cleared before a listener is added, because Close leaves
		// them alone; without the clear, each Open would stack another handler. Each button opens
		// a web page in the Steam overlay.
		discordButton.onClick.RemoveAllListeners();
		discordButton.onClick.AddListener(delegate
		{
			SteamFriends.ActivateGameOverlayToWebPage("https://discord.gg/examplestudio");
		});
		Button facebookButton = UIManager.Instance.FindButton(this._feedbackPanel.transform, "FacebookButton");
		facebookButton.onClick.RemoveAllListeners();
		facebookButton.onClick.AddListener(delegate
		{
			SteamFriends.ActivateGameOverlayToWebPage("https://www.facebook.com/examplestudio/");
		});
		Button youtubeButton = UIManager.Instance.FindButton(this._feedbackPanel.transform, "YoutubeButton");
		youtubeButton.onClick.RemoveAllListeners();
		youtubeButton.onClick.AddListener(delegate
		{
			SteamFriends.ActivateGameOverlayToWebPage("https://www.youtube.com/channel/EXAMPLE_CHANNEL_ID");
		});
		Button twitterButton = UIManager.Instance.FindButton(this._feedbackPanel.transform, "TwitterButton");
		twitterButton.onClick.RemoveAllListeners();
		twitterButton.onClick.AddListener(delegate
		{
			SteamFriends.ActivateGameOverlayToWebPage("https://twitter.com/ExampleStudio");
		});
		this._wikiButton = UIManager.Instance.FindButton(this.menuRoot.transform, "WikiButton");
		// From here on, listeners are added without clearing first. Close removes them, so Open
		// and Close have to alternate or one click would run a handler twice.
		this._wikiButton.onClick.AddListener(new UnityAction(this.ShowWikiMenu));
		this.playerName = UIManager.Instance.FindTextMeshProUGUI(this.menuRoot.transform, "ProfileName");
		this.playerName.text = SteamConnect.Instance.GetPersonalName();
		this.versionNumber = UIManager.Instance.FindTextMeshProUGUI(this.menuRoot.transform, "VersionNr");
		this.versionNumber.text = Application.version;
		if (PlayerProfileData.Instance != null)
		{
			PlayerProfileData.Instance.IsTutorial = false;
		}
		this.multiplayerButton = UIManager.Instance.FindButton(this.menuRoot.transform, "MultiplayerButton");
		// Without Steam the button gets no listeners and stays disabled. With Steam it is
		// clickable only if the build type allows online play.
		if (steamIsActive)
		{
			this.multiplayerButton.onClick.AddListener(new UnityAction(this.HideSingleplayerSubCategories));
			this.multiplayerButton.onClick.AddListener(new UnityAction(this.ShowMultiplayerSubCategories));
			this.multiplayerButton.onClick.AddListener(new UnityAction(this.SetGameToBeMultiplayer));
			this.multiplayerButton.interactable = Data.ActiveBuildType.PlayOnlineEnabled;
		}
		else
		{
			this.multiplayerButton.interactable = false;
		}
		this._singleplayerButton = UIManager.Instance.FindButton(this.menuRoot.transform, "SingleplayerButton");
		this._singleplayerButton.onClick.AddListener(new UnityAction(this.HideMultiplayerSubCategories));
		this._singleplayerButton.onClick.AddListener(new UnityAction(this.ShowSingleplayerSubCategories));
		this._gameModesButton = UIManager.Instance.FindButton(this.menuRoot.transform, "GameModes");
		this._gameModesButton.onClick.AddListener(new UnityAction(this.ShowGameModeCategory));
		// The sub-group buttons start hidden. ShowMainCategories or ShowSubCategory at the end of
		// Open sets their final visibility.
		this._gameModesButton.gameObject.SetActive(false);
		this._survivalModeButton = UIManager.Instance.FindButton(this.menuRoot.transform, "SurvivalMode");
		this._survivalModeButton.onClick.RemoveAllListeners();
		this._survivalModeButton.onClick.AddListener(new UnityAction(this.OnSurvivalModeClicked));

		this._survivalModeButton.gameObject.SetActive(false);
		this._survivalLeaderboardButton = UIManager.Instance.FindButton(this.menuRoot.transform, "SurvivalLeaderboardButton");
		this._survivalLeaderboardButton.onClick.RemoveAllListeners();
		this._survivalLeaderboardButton.onClick.AddListener(new UnityAction(this.OnSurvivalLeaderboardClicked));
		this._survivalLeaderboardButton.gameObject.SetActive(false);
		this.campaignButton = UIManager.Instance.FindButton(this.menuRoot.transform, "CampaignButton");
		this.campaignButton.onClick.AddListener(new UnityAction(this.OnCampaignClicked));
		// Steam demo builds keep the campaign button visible but not clickable.
		if (Data.ActiveBuildType.IsSteamDemoVersion)
		{
			this.campaignButton.interactable = false;
		}
		else
		{
			this.campaignButton.interactable = true;
		}
		this.settingsButton = UIManager.Instance.FindButton(this.menuRoot.transform, "SettingsButton");
		this.settingsButton.onClick.AddListener(new UnityAction(this.OpenSettingsWindow));
		this.settingsButton.onClick.AddListener(new UnityAction(this.HideSingleplayerSubCategories));
		this.settingsButton.onClick.AddListener(new UnityAction(this.HideMultiplayerSubCategories));
		this.settingsButton.interactable = Data.ActiveBuildType.SettingsEnabled;

		this.quitGameButton = UIManager.Instance.FindButton(this.menuRoot.transform, "QuitButton");
		this.quitGameButton.onClick.RemoveAllListeners();
		this.quitGameButton.onClick.AddListener(new UnityAction(this.OnQuitGameClicked));

		this._leaderboardButton = UIManager.Instance.FindButton(this.menuRoot.transform, "LeaderboardButton");
		this._leaderboardButton.onClick.RemoveAllListeners();
		this._leaderboardButton.onClick.AddListener(new UnityAction(this.OnLeaderboardClicked));
		this._leaderboardButton.gameObject.SetActive(false);
		// OnlyDemoLevel builds override the interactable value set above for campaign and also
		// lock the quit button.
		if (Data.ActiveBuildType.OnlyDemoLevel)
		{
			this.campaignButton.interactable = false;
			this.quitGameButton.interactable = false;
		}
		this.aiSkirmishButton = UIManager.Instance.FindButton(this.menuRoot.transform, "AISkirmishButton");
		// With Steam, AI skirmish gets its handler but stays hidden until the singleplayer group
		// is shown. Without Steam it has no handler and is only disabled.
		if (steamIsActive)
		{
			this.aiSkirmishButton.onClick.AddListener(new UnityAction(this.OnAiSkirmishClicked));
			this.aiSkirmishButton.gameObject.SetActive(false);
		}
		else
		{
			this.aiSkirmishButton.interactable = false;
		}
		_savedGamesButton = UIManager.Instance.FindButton(this.menuRoot.transform, "SavedGamesButton");
		_savedGamesButton.onClick.AddListener(new UnityAction(this.OnSavedGamesClicked));
		_savedGamesButton.gameObject.SetActive(false);
		_savedGamesButton.interactable = Data.ActiveBuildType.LevelSaveLoadEnabled;
		this._tutorialButton = UIManager.Instance.FindButton(this.menuRoot.transform, "Tutorial");
		this._tutorialButton.onClick.AddListener(new UnityAction(this.OnTutorialClicked));
		this._tutorialButton.gameObject.SetActive(false);
		this.quickMatchButton = UIManager.Instance.FindButton(this.menuRoot.transform, "QuickMatchButton");
		this.quickMatchButton.onClick.AddListener(new UnityAction(this.OnQuickMatchClicked));
		this.quickMatchButton.gameObject.SetActive(false);
		this.unrankedQuickMatchButton = UIManager.Instance.FindButton(this.menuRoot.transform, "UnrankedQuickMatchButton");
		this.unrankedQuickMatchButton.onClick.AddListener(new UnityAction(this.OnUnrankedQuickMatchClicked));
		this.unrankedQuickMatchButton.gameObject.SetActive(false);
		this.findMatchButton = UIManager.Instance.FindButton(this.menuRoot.transform, "FindMatchButton");
		this.findMatchButton.onClick.AddListener(new UnityAction(this.OnOpenLobbyListClicked));
		this.findMatchButton.gameObject.SetActive(false);
		// The lobby list is not reachable in Steam demo builds.
		this.findMatchButton.interactable = !Data.ActiveBuildType.IsSteamDemoVersion;
		// Cancel hides both sub-groups and then restores the main group, in the same order Update
		// uses for UICancel.
		this.cancelButton = UIManager.Instance.FindButton(this.menuRoot.transform, "CancelButton");
		this.cancelButton.onClick.AddListener(new UnityAction(this.HideMultiplayerSubCategories));
		this.cancelButton.onClick.AddListener(new UnityAction(this.HideSingleplayerSubCategories));
		this.cancelButton.onClick.AddListener(new UnityAction(this.ShowMainCategories));
		this.cancelButton.gameObject.SetActive(false);
		this._creditsButton = UIManager.Instance.FindButton(this.menuRoot.transform, "CreditsButton");
		this._creditsButton.onClick.AddListener(new UnityAction(this.ShowCreditsMenu));
		this._creditsButton.gameObject.SetActive(false);
		this._changeAccountButton = UIManager.Instance.FindButton(this.menuRoot.transform, "ChangeAccountsButton");
		this._changeAccountButton.gameObject.SetActive(false);
		// A staged category wins over the default main group, and is cleared so that the next Open
		// falls back to the main group.
		if (this.StagedSubCategory != MainMenuWindow.SubCategory.None)
		{
			this.ShowSubCategory(this.StagedSubCategory);
			this.StagedSubCategory = MainMenuWindow.SubCategory.None;
		}
		else
		{
			this.ShowMainCategories();
			this.SetHighlightedGameObject(this.menuRoot, this._singleplayerButton.gameObject);
		}
		Debug.Log("About to close the loadingwindow");
		// The flag is consumed here: the loading window stays up for this opening only.
		if (!MainMenuWindow.keepLoadingWindowOnOpen)
		{
			WindowManager.Instance.CloseLoadingWindow(true);
		}
		MainMenuWindow.keepLoadingWindowOnOpen = false;
		if (MainMenuNotificationPanel.Instance)
		{
			MainMenuNotificationPanel.Instance.SetNotificationText();
		}
	}

	/// <summary>
	/// Escape opens the quit prompt only when no secondary window is visible, no video is playing
	/// and the quit button is active, which is true only while the main group is shown. The prompt
	/// appears 0.1 seconds later through a coroutine hosted on the quit button.
	/// </summary>
	public override void Update()
	{
		base.Update();
		if (!WindowManager.Instance.isSecondaryWindowVisible && Input.GetKeyDown(KeyCode.Escape) && !MainMenuWindow.VideoPlaying && this.quitGameButton != null && this.quitGameButton.IsActive())
		{
			this.quitGameButton.StartCoroutine(this.WaitAndStartQuitWindow(0.1f));
		}
		Rewired.Player player = null;
		if (Rewired.ReInput.isReady)
		{
			player = Rewired.ReInput.players.GetPlayer(0);
			if (player != null && player.GetButtonDown("UICancel"))
			{
				// An active campaign or quick match button means a singleplayer or multiplayer
				// group is open, so cancel goes back to the main group. An active survival button
				// means the game-mode group is open, so cancel steps back one level to the
				// singleplayer group. Otherwise cancel does nothing.
				if ((this.campaignButton != null && this.campaignButton.gameObject.activeSelf) || (this.quickMatchButton != null && this.quickMatchButton.gameObject.activeSelf))
				{
					this.HideMultiplayerSubCategories();
					this.HideSingleplayerSubCategories();
					this.ShowMainCategories();
				}
				else if (_survivalModeButton && _survivalModeButton.gameObject.activeSelf)
				{
					this.HideMultiplayerSubCategories();
					this.HideSingleplayerSubCategories();
					this.HideMainCategories();
					this.ShowSingleplayerSubCategories();
				}
			}
		}
		// This logs on every frame in which Rewired is not ready or has no player 0.
		if (player == null)
		{
			Debug.LogError("Rewired input player was null in MainMenu.Update()");
		}
	}

	/// <summary>
	/// Needs a prior Open, because each button field is used without a null check. The social
	/// buttons are not touched here, since Open clears them itself.
	/// </summary>
	public override void Close()
	{
		base.Close();
		_survivalModeButton.onClick.RemoveAllListeners();
		_survivalLeaderboardButton.onClick.RemoveAllListeners();
		this.multiplayerButton.onClick.RemoveAllListeners();
		this._singleplayerButton.onClick.RemoveAllListeners();
		this.settingsButton.onClick.RemoveAllListeners();
		this._creditsButton.onClick.RemoveAllListeners();
		this._wikiButton.onClick.RemoveAllListeners();
		this.quitGameButton.onClick.RemoveAllListeners();
		this.campaignButton.onClick.RemoveAllListeners();
		this._gameModesButton.onClick.RemoveAllListeners();
		this.aiSkirmishButton.onClick.RemoveAllListeners();
		this.quickMatchButton.onClick.RemoveAllListeners();
		this.unrankedQuickMatchButton.onClick.RemoveAllListeners();
		this.findMatchButton.onClick.RemoveAllListeners();
		this._savedGamesButton.onClick.RemoveAllListeners();
		this._tutorialButton.onClick.RemoveAllListeners();
		this._leaderboardButton.onClick.RemoveAllListeners();
		UIManager.Instance.ActivateMenu("MainMenu", false);
	}
	/// <summary>
	/// Replaces the singleplayer group with the survival buttons plus cancel. In Steam demo builds
	/// the survival button is shown but disabled. It does not hide the multiplayer group.
	/// </summary>
	public void ShowGameModeCategory()
	{
		this.HideSingleplayerSubCategories();
		this.HideMainCategories();
		_survivalModeButton.gameObject.SetActive(true);
		if (Data.ActiveBuildType.IsSteamDemoVersion)
		{
			_survivalModeButton.interactable = false;
		}
		_survivalLeaderboardButton.gameObject.SetActive(true);
		this.cancelButton.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// When visible, the category is shown at once, and None matches no case and does nothing. When
	/// hidden, the category is stored for Open; storing None cancels an earlier staged request.
	/// </summary>
	public void ShowSubCategory(MainMenuWindow.SubCategory category)
	{
		if (this.Visible)
		{
			switch (category)
			{
			case MainMenuWindow.SubCategory.SinglePlayer:
				this.ShowSingleplayerSubCategories();
				break;
			case MainMenuWindow.SubCategory.MultiPlayer:
				this.ShowMultiplayerSubCategories();
				break;
			case MainMenuWindow.SubCategory.SurvivalMode:
				this.ShowGameModeCategory();
				break;
			}
		}
		else
		{
			this.StagedSubCategory = category;
		}
	}

	/// <summary>
	/// Shows the main group and hides the singleplayer-only items. It leaves the multiplayer group
	/// and the cancel button alone, so callers hide those first. In OnlyDemoLevel builds,
	/// multiplayer and quit are visible but locked, and settings is forced to be clickable.
	/// </summary>
	private void ShowMainCategories()
	{

		multiplayerButton.gameObject.SetActive(true);
		quitGameButton.gameObject.SetActive(true);
		if (Data.ActiveBuildType.OnlyDemoLevel)
		{
			quitGameButton.gameObject.SetActive(true);
			settingsButton.gameObject.SetActive(true);
			multiplayerButton.interactable = false;
			settingsButton.interactable = true;
			quitGameButton.interactable = false;
		}
		else
		{
			settingsButton.gameObject.SetActive(true);
		}
		_singleplayerButton.gameObject.SetActive(true);
		aiSkirmishButton.gameObject.SetActive(false);
		_creditsButton.gameObject.SetActive(true);

		_savedGamesButton.gameObject.SetActive(false);
		_tutorialButton.gameObject.SetActive(false);
		campaignButton.gameObject.SetActive(false);
		_changeAccountButton.gameObject.SetActive(false);
		_wikiButton.gameObject.SetActive(true);

		SetHighlightedGameObject(menuRoot, _singleplayerButton.gameObject);
		// Also moves the EventSystem selection so that keyboard and gamepad navigation start on
		// the singleplayer button.
		if (EventSystem.current != null)
		{
			EventSystem.current.SetSelectedGameObject(_singleplayerButton.gameObject);
		}
	}

	/// <summary>
	/// Each button is checked through Unity's bool conversion, so this is harmless before Open has
	/// found the buttons or after their objects have been destroyed.
	/// </summary>
	private void HideMainCategories()
	{
		if (_survivalModeButton)
		{
			_survivalModeButton.gameObject.SetActive(false);
		}
		if (_gameModesButton)
		{
			_gameModesButton.gameObject.SetActive(false);
		}
		if (multiplayerButton)
		{
			multiplayerButton.gameObject.SetActive(false);
		}
		if (_singleplayerButton)
		{
			_singleplayerButton.gameObject.SetActive(false);
		}
		if (campaignButton)
		{
			campaignButton.gameObject.SetActive(false);
		}
		if (settingsButton)
		{
			settingsButton.gameObject.SetActive(false);
		}
		if (quitGameButton)
		{
			quitGameButton.gameObject.SetActive(false);
		}
		if (_creditsButton)
		{
			_creditsButton.gameObject.SetActive(false);
		}
		if (_survivalLeaderboardButton)
		{
			_survivalLeaderboardButton.gameObject.SetActive(false);
		}
		if (_wikiButton)
		{
			_wikiButton.gameObject.SetActive(false);
		}
		if (_changeAccountButton)
		{
			_changeAccountButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Uses the same null-checked pattern as HideMainCategories and also hides the cancel button,
	/// which both sub-groups share.
	/// </summary>
	private void HideSingleplayerSubCategories()
	{
		if (_gameModesButton)
		{
			_gameModesButton.gameObject.SetActive(false);
		}
		if (_survivalModeButton)
		{
			_survivalModeButton.gameObject.SetActive(false);
		}
		if (_survivalLeaderboardButton)
		{
			_survivalLeaderboardButton.gameObject.SetActive(false);
		}
		if (campaignButton)
		{
			campaignButton.gameObject.SetActive(false);
		}
		if (aiSkirmishButton)
		{
			aiSkirmishButton.gameObject.SetActive(false);
		}
		if (_savedGamesButton)
		{
			_savedGamesButton.gameObject.SetActive(false);
		}
		if (_tutorialButton)
		{
			_tutorialButton.gameObject.SetActive(false);
		}
		if (cancelButton)
		{
			cancelButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Hides the main group, shows the multiplayer choices plus cancel, and moves the highlight to
	/// quick match.
	/// </summary>
	private void ShowMultiplayerSubCategories()
	{
		this.HideMainCategories();
		this.quickMatchButton.gameObject.SetActive(true);
		this.unrankedQuickMatchButton.gameObject.SetActive(true);
		this._leaderboardButton.gameObject.SetActive(true);
		this.findMatchButton.gameObject.SetActive(true);
		this.cancelButton.gameObject.SetActive(true);
		this.SetHighlightedGameObject(this.menuRoot, this.quickMatchButton.gameObject);
	}

	private void ShowSingleplayerSubCategories()
	{
		this.HideMainCategories();
		this.aiSkirmishButton.gameObject.SetActive(true);
		// The game-modes entry appears only when the active build type enables survival. The
		// survival buttons themselves stay hidden until ShowGameModeCategory runs.
		this._gameModesButton.gameObject.SetActive(Data.BuildTypeData.ActiveBuildType.SurvivalEnabled);
		this._survivalModeButton.gameObject.SetActive(false);
		this._survivalLeaderboardButton.gameObject.SetActive(false);
		this.campaignButton.gameObject.SetActive(true);
		this._savedGamesButton.gameObject.SetActive(true);
		this._tutorialButton.gameObject.SetActive(true);
		this.cancelButton.gameObject.SetActive(true);
		// The highlight starts on the tutorial button, not on the first item.
		this.SetHighlightedGameObject(this.menuRoot, this._tutorialButton.gameObject);
	}

	private void SetGameToBeMultiplayer()
	{
	}

	/// <summary>
	/// Unlike the hide methods above, this one dereferences the buttons directly, so Open must have
	/// run first.
	/// </summary>
	private void HideMultiplayerSubCategories()
	{
		this.quickMatchButton.gameObject.SetActive(false);
		this.unrankedQuickMatchButton.gameObject.SetActive(false);
		this.findMatchButton.gameObject.SetActive(false);
		this.cancelButton.gameObject.SetActive(false);
		this._leaderboardButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// The menu closes first, so its listeners are removed before the options window takes over.
	/// </summary>
	private void OpenSettingsWindow()
	{
		this.Close();
		WindowManager.Instance.OpenWindow(new OptionsWindow(true));
	}

	/// <summary>
	/// QuitGame runs only from the confirm button. The extra arguments are passed straight through
	/// to MessageWindow.
	/// </summary>
	private void OnQuitGameClicked()
	{
		WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(Language.Get("EXIT_GAME_CONFIRMATION"), Language.Get("YES_CONFIRM"), Language.Get("CANCEL_CONFIRM"), new UnityAction(this.QuitGame), null, 0f, true));
	}

	private void QuitGame()
	{
		// Ends the process at once through System.Diagnostics instead of going through Unity's own
		// quit sequence.
		Process.GetCurrentProcess().Kill();
	}

	/// <summary>
	/// Resets the lobby settings for the named mode and sets the survival flag before faction
	/// selection, so PickFactionWindow sees survival mode. OnCampaignClicked follows the same order
	/// for campaign.
	/// </summary>
	private void OnSurvivalModeClicked()
	{
		this.Close();
		LobbySettingsHook.Reset("Survival");
		GameState.SurvivalMode = true;
		WindowManager.Instance.OpenWindow(new PickFactionWindow());
	}

	private void OnSurvivalLeaderboardClicked()
	{
		this.Close();
		WindowManager.Instance.OpenWindow(new SurvivalLeaderboard());
	}

	private void OnCampaignClicked()
	{
		this.Close();
		LobbySettingsHook.Reset("Campaign");
		GameState.campaignMode = true;
		WindowManager.Instance.OpenWindow(new PickFactionWindow());
	}

	/// <summary>
	/// The menu is not closed here; the tutorial is loaded as a campaign level. IsTutorial is set
	/// back to false by the next Open.
	/// </summary>
	private void OnTutorialClicked()
	{
		if (PlayerProfileData.Instance != null)
		{
			PlayerProfileData.Instance.IsTutorial = true;
			PlayerProfileData.Instance.CurrentFactionState = PlayerProfileData.FactionState.Mika;
		}
		GameState.master.LoadCampaignLevel("Tutorial");
	}

	private void OnAiSkirmishClicked()
	{
		this.SetupNewVersusAILobby(false);
	}

	private void OnSavedGameClicked()
	{
	}

	private void OnLeaderboardClicked()
	{
		this.Close();
		WindowManager.Instance.OpenWindow(new LeaderboardWindow());
	}

	private void OnSavedGamesClicked()
	{
		this.Close();
		WindowManager.Instance.OpenWindow(new SaveWindow(true, false));
	}

	/// <summary>
	/// Ranked and unranked quick match differ only in GameState.queueRanked. Both reset
	/// SurvivalMode in case it was left set.
	/// </summary>
	private void OnQuickMatchClicked()
	{
		this.Close();
		GameState.SurvivalMode = false;
		GameState.queueRanked = true;
		WindowManager.Instance.OpenWindow(new PickFactionWindow());
	}

	private void OnUnrankedQuickMatchClicked()
	{
		this.Close();
		GameState.SurvivalMode = false;
		GameState.queueRanked = false;
		WindowManager.Instance.OpenWindow(new PickFactionWindow());
	}

	private void OnOpenLobbyListClicked()
	{
		this.Close();
		WindowManager.Instance.OpenWindow(new LobbyListWindow());
	}

	private void OnHostMatchClicked()
	{
		WindowManager.Instance.OpenWindow(new CreateLobbyWindow());
	}
    /// <summary>
    /// Closes the menu, shows the loading window, fills the static LobbySettingsHook values,
    /// creates an offline room and opens the lobby. The level id is cast to byte, so any id above
    /// 255 would wrap. creationOrigin is set last because it is read from LobbyWindow.instance
    /// after the window has been opened.
    /// </summary>
    private void SetupNewVersusAILobby(bool matchAdvertise = true)
    {
        Close();
        WindowManager.Instance.OpenLoadingWindow(false, false);

        LobbySettingsHook.MapID = (byte)Data.LevelSettings.GetLevelType("SkirmishMap_IceLake_1v1").levelId;
        LobbySettingsHook.LobbyName = "TestCase";
        LobbySettingsHook.LobbyLeaderName = SteamConnect.Instance.GetPersonalName();
        LobbySettingsHook.MaxPlayerCount = 6;
        WarpartyPUNRoomManager.CreateRoom(WarpartyPUNRoomManager.PUNRoomType.RT_Offline);
        WindowManager.Instance.OpenWindow(new LobbyWindow(false));
        LobbyWindow.instance.creationOrigin = LobbyWindow.LobbyCreationOrigin.AISkirmish;
    }

    private void ShowCreditsMenu()
	{
		Close();
		WindowManager.Instance.OpenWindow(new CreditsScreen());
	}

	private void ShowWikiMenu()
	{
		Close();
		WindowManager.Instance.OpenWindow(new WikiWindow());
	}

	/// <summary>
	/// Both panels stay hidden while the message is up. The OK callback shows them again and puts
	/// the highlight back on the singleplayer button.
	/// </summary>
	private void ShowBetaMessage()
	{
		_panel.SetActive(false);
		_feedbackPanel.SetActive(false);
		WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(Language.Get("BETA_MESSAGE"), Language.Get("OK_CONFIRM"), delegate
		{
			SetHighlightedGameObject(menuRoot, _singleplayerButton.gameObject);
			_panel.SetActive(true);
			_feedbackPanel.SetActive(true);
		}));
	}

	/// <summary>
	/// Waits for the given number of seconds, then opens the same confirmation as the quit button.
	/// </summary>
	private IEnumerator WaitAndStartQuitWindow(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		this.OnQuitGameClicked();
		yield break;
	}

	/// <summary>
	/// None is the "nothing staged" value for StagedSubCategory and matches no case in
	/// ShowSubCategory.
	/// </summary>
	public enum SubCategory
	{
		SinglePlayer,
		MultiPlayer,
		SurvivalMode,
		None
	}
}
