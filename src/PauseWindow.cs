/*
 * Runs the in-game pause menu. Open blocks game input, freezes time when every game player is
 * local, activates the "PauseWindow" menu and picks which numbered buttons (Btn0 to Btn6) are
 * shown and wired, based on online versus offline or campaign play, game mode and spectator
 * status. Update refreshes a ping label in networked sessions and closes the window on the Pause
 * button. Close restores input and time scale, removes the listeners Open added, and stamps static
 * frame fields. Each menu action closes this window first, then opens options, save/load or a
 * confirmation window.
 */
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Photon.Pun;

public class PauseWindow : UIWindow
{
	/// <summary>
	/// Assigned by both constructors to the newest window and left in place after Close.
	/// </summary>
	public static PauseWindow Instance;

	/// <summary>
	/// Leaves playerType and PlayerIDWhoPaused as the previous pause set them.
	/// </summary>
	public PauseWindow()
	{
		this.ShowHand = true;
		PauseWindow.Instance = this;
		this.Open();
	}

	/// <summary>
	/// Stores who paused before Open runs, so the statics are already current while the menu is
	/// built.
	/// </summary>
	public PauseWindow(PauseWindow.PlayerType nextPlayerType, int playerID)
	{
		PauseWindow.Instance = this;
		PauseWindow.playerType = nextPlayerType;
		PauseWindow.PlayerIDWhoPaused = playerID;
		this.ShowHand = true;
		this.Open();
	}

	/// <summary>
	/// False until Open has found the menu root; afterwards it follows whether that root is active
	/// in the hierarchy.
	/// </summary>
	public bool IsActive
	{
		get
		{
			return this.windowroot != null && this.windowroot.gameObject.activeInHierarchy;
		}
	}

	public override void Open()
	{
		base.Open();
		this.CanBeClosedWithEsc = false;
		PauseWindow.wasClosedWithEscape = false;
		PauseWindow.openedFrameCount = Time.frameCount;
		InputController.Instance.AllowInput = false;
		// Only Rewired player 0 is polled for the Pause button in Update.
		this._player = ReInput.players.GetPlayer(0);
		// With 2 local players out of 2, time stops; with 1 of 2, a remote player is present and
		// time keeps running.
		if (WarpartyPlayer.NumLocalGamePlayers == WarpartyPlayer.NumGamePlayers)
		{
			Time.timeScale = 0f;
		}
		this.windowroot = UIManager.Instance.ActivateMenu("PauseWindow", true);
		this.pauseWindowBackground = UIManager.Instance.FindImage(this.windowroot.transform, "Background");
		this.continueButton = UIManager.Instance.FindButton(this.pauseWindowBackground.transform, "Btn0");
		this.continueButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnContinue));
		// Marker for Continue's normal spot; the offline branch moves Continue back here after an
		// online layout shifted it.
		this._continueButtonPos = this.pauseWindowBackground.transform.Find("Btn0Pos");
		this.restartGameButton = UIManager.Instance.FindButton(this.pauseWindowBackground.transform, "Btn1");
		this.restartGameButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnRestartLevel));
		this.settingsButton = UIManager.Instance.FindButton(this.pauseWindowBackground.transform, "Btn2");
		this.settingsButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnOptions));
		this.settingsButton.interactable = Data.ActiveBuildType.SettingsEnabled;
		// Hidden in offline mode, where Update also never writes to it.
		pingText = UIManager.Instance.FindTextMeshProUGUI(this.pauseWindowBackground.transform, "Ping");
		pingText.gameObject.SetActive(!PhotonNetwork.OfflineMode);
		pingUpdateTimer = PingUpdateInterval; // Force immediate update

		// Online, non-campaign layout: Restart is hidden, Continue takes its position, Btn3
		// becomes the leave button, and Btn4 and Btn5 are hidden.
		if (!WarpartyPUNManager.IsCurrentlyOffline && !GameState.campaignMode)
		{
			this.restartGameButton.gameObject.SetActive(false);
			this.continueButton.transform.SetPositionAndRotation(this.restartGameButton.transform.position, this.continueButton.transform.rotation);
			UIManager.Instance.FindButton(this.pauseWindowBackground.transform, "Btn3").gameObject.SetActive(true);
			this.leaveGameButton = UIManager.Instance.FindButton(this.pauseWindowBackground.transform, "Btn3");
			UIManager.Instance.FindButton(this.pauseWindowBackground.transform, "Btn4").gameObject.SetActive(false);
			UIManager.Instance.FindButton(this.pauseWindowBackground.transform, "Btn5").gameObject.SetActive(false);
		}
		else
		{
			this.restartGameButton.gameObject.SetActive(true);
			// Save and load appear only outside survival, which is checked both through GameState
			// and the lobby game mode, outside campaign, and for players who are not observer
			// spectators.
			if (!GameState.SurvivalMode && LobbySettingsHook.GameModeId != LobbySettingsHook.GameMode.GM_Survival && !GameState.campaignMode && WarpartyPlayer.Local.viewType != HumanPlayer.ViewType.OBSERVER_SPECTATOR)
			{
				this.saveGameButton = UIManager.Instance.FindButton(this.pauseWindowBackground.transform, "Btn3");
				this.saveGameButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnSaveGame));
				this.saveGameButton.interactable = !Data.ActiveBuildType.OnlyDemoLevel;
				this.saveGameButton.interactable = Data.ActiveBuildType.LevelSaveLoadEnabled;
				UIManager.Instance.FindButton(this.pauseWindowBackground.transform, "Btn3").gameObject.SetActive(true);
				this.loadGameButton = UIManager.Instance.FindButton(this.pauseWindowBackground.transform, "Btn4");
				this.loadGameButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnLoadGame));
				this.loadGameButton.interactable = !Data.ActiveBuildType.OnlyDemoLevel;
				this.loadGameButton.interactable = Data.ActiveBuildType.LevelSaveLoadEnabled;
				UIManager.Instance.FindButton(this.pauseWindowBackground.transform, "Btn4").gameObject.SetActive(true);
			}
			else
			{
				UIManager.Instance.FindButton(this.pauseWindowBackground.transform, "Btn3").gameObject.SetActive(false);
				UIManager.Instance.FindButton(this.pauseWindowBackground.transform, "Btn4").gameObject.SetActive(false);
			}
			this.continueButton.transform.SetPositionAndRotation(this._continueButtonPos.position, this.continueButton.transform.rotation);
			// In this layout Btn5 is the leave button, because Btn3 may be Save.
			this.leaveGameButton = UIManager.Instance.FindButton(this.pauseWindowBackground.transform, "Btn5");
			this.leaveGameButton.gameObject.SetActive(true);
		}
		// Both branches assign leaveGameButton, so this listener is attached in every layout.
		this.leaveGameButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnLeaveGame));
		this.leaveGameButton.interactable = true;
		// Btn6 stays hidden in every layout.
		UIManager.Instance.FindButton(this.pauseWindowBackground.transform, "Btn6").gameObject.SetActive(false);
		if (this.pauseWindowBackground != null && this.continueButton.gameObject != null)
		{
			// Gives keyboard or controller navigation its starting focus on Continue.
			base.SetHighlightedGameObject(this.pauseWindowBackground.gameObject, this.continueButton.gameObject);
		}
		this.SetTextObjects();
		this.SetTextObjects();
	}

	public override void Close()
	{
		base.Close();
		PauseWindow.wasOpenedWithEscape = false;
		InputController.Instance.AllowInput = true;
		// Returns to the local player's own time scale, or to 1 when there is no local player.
		Time.timeScale = ((!WarpartyPlayer.Local) ? 1f : WarpartyPlayer.Local.CurrentTimeScale);
		this.continueButton.onClick.RemoveAllListeners();
		this.restartGameButton.onClick.RemoveAllListeners();
		this.settingsButton.onClick.RemoveAllListeners();
		// Save and load stay unassigned when their layout hid them; Unity's bool conversion skips
		// null or destroyed buttons.
		if (this.saveGameButton)
		{
			this.saveGameButton.onClick.RemoveAllListeners();
		}
		if (this.loadGameButton)
		{
			this.loadGameButton.onClick.RemoveAllListeners();
		}
		this.leaveGameButton.onClick.RemoveAllListeners();
		UIManager.Instance.ActivateMenu("PauseWindow", false);
		// Stamps a frame 20 ahead, so closing on frame 1000 stores 1020.
		PauseWindow.lastClosedFrame = Time.frameCount + 20;
		GeneralPlayerUI.UpdateKeybinds = true;
	}

	/// <summary>
	/// Writes localized labels into each button's first child Text, skipping unassigned buttons.
	/// The leave button reads SURRENDER for a local non-spectator player and QUIT for spectators or
	/// when there is no local player.
	/// </summary>
	private void SetTextObjects()
	{
		if (this.continueButton)
		{
			this.continueButton.transform.GetChild(0).GetComponent<Text>().text = Language.Get("CONTINUE");
		}
		if (this.restartGameButton)
		{
			this.restartGameButton.transform.GetChild(0).GetComponent<Text>().text = Language.Get("RESTART_GAME");
		}
		if (this.settingsButton)
		{
			this.settingsButton.transform.GetChild(0).GetComponent<Text>().text = Language.Get("SETTINGS");
		}
		if (this.saveGameButton)
		{
			this.saveGameButton.transform.GetChild(0).GetComponent<Text>().text = Language.Get("SAVE_GAME");
		}
		if (this.loadGameButton)
		{
			this.loadGameButton.transform.GetChild(0).GetComponent<Text>().text = Language.Get("LOAD_GAME");
		}
		if (this.leaveGameButton)
		{
			if (WarpartyPlayer.Local != null && WarpartyPlayer.Local.viewType != HumanPlayer.ViewType.OBSERVER_SPECTATOR)
			{
				this.leaveGameButton.transform.GetChild(0).GetComponent<Text>().text = Language.Get("SURRENDER");
			}
			else
			{
				this.leaveGameButton.transform.GetChild(0).GetComponent<Text>().text = Language.Get("QUIT");
			}
		}
	}

	public override void Update()
	{
		base.Update();
		
		// Update ping display every 0.5 seconds - PUN mode only
		if (!PhotonNetwork.OfflineMode)
		{
			// Unscaled time keeps counting while timeScale is 0; at 60 fps the label refreshes
			// about every 30 frames.
			pingUpdateTimer += Time.unscaledDeltaTime;
			if (pingUpdateTimer >= PingUpdateInterval)
			{
				pingUpdateTimer = 0f;
				if (pingText)
				{
					pingText.text = "Ping: " + PhotonNetwork.GetPing().ToString() + " ms";
				}
			}
		}
		
		this.CanBeClosedWithEsc = true;
		// When wasOpenedWithEscape is set, the first Pause press only clears it; the next one
		// closes the window.
		if (this.CanBeClosedWithEsc && this._player != null && ReInput.isReady && this._player.GetButtonDown("Pause"))
		{
			if (PauseWindow.wasOpenedWithEscape)
			{
				PauseWindow.wasOpenedWithEscape = false;
				return;
			}
			this.Close();
			// Set after Close, which leaves this flag alone.
			PauseWindow.wasClosedWithEscape = true;
		}
	}

	public override void FixedUpdate()
	{
		base.FixedUpdate();
	}

	/// <summary>
	/// Uses the same Escape rule as Update; otherwise the base back handling runs, then the window
	/// closes.
	/// </summary>
	protected override void OnBack()
	{
		if (PauseWindow.wasOpenedWithEscape)
		{
			PauseWindow.wasOpenedWithEscape = false;
			return;
		}
		base.OnBack();
		this.OnContinue();
	}

	private void OnContinue()
	{
		this.Close();
	}

	/// <summary>
	/// Every caller closes the window, but only the server asks the local HumanPlayer to restart.
	/// </summary>
	private void OnRestartLevel()
	{
		this.Close();
		if (WarpartyNetworkBehaviour.isServer)
		{
			HumanPlayer component = WarpartyPlayer.Local.GetComponent<HumanPlayer>();
			if (component != null)
			{
				component.RestartLevel();
			}
		}
	}

	private void OnOptions()
	{
		this.Close();
		// Close has just restored the time scale, so the freeze is applied again under the same
		// all-local rule.
		if (WarpartyPlayer.NumLocalGamePlayers == WarpartyPlayer.NumGamePlayers)
		{
			Time.timeScale = 0f;
		}
		WindowManager.Instance.OpenWindow(new OptionsWindow(false));
	}

	private void OnSaveGame()
	{
		this.Close();
		// Save and load freeze time regardless of how many players are remote.
		Time.timeScale = 0f;
		WindowManager.Instance.OpenWindow(new SaveWindow(false, true));
	}

	private void OnLoadGame()
	{
		this.Close();
		Time.timeScale = 0f;
		WindowManager.Instance.OpenWindow(new SaveWindow(false, false));
	}

	private void OnSurrender()
	{
	}

	/// <summary>
	/// The confirmation text depends on campaign, offline or online play; Yes runs QuitLevel and
	/// Cancel has no action.
	/// </summary>
	private void OnLeaveGame()
	{
		if (GameState.campaignMode)
		{
			WindowManager.Instance.OpenMessageWindow(new MessageWindow(Language.Get("EXIT_GAME_CONFIRMATION"), Language.Get("YES_CONFIRM"), Language.Get("CANCEL_CONFIRM"), new UnityEngine.Events.UnityAction(this.QuitLevel), null, 0f, true));
		}
		else if (WarpartyPUNManager.IsCurrentlyOffline)
		{
			WindowManager.Instance.OpenMessageWindow(new MessageWindow(Language.Get("AISKIRMISH_EXIT_CONFIRMATION"), Language.Get("YES_CONFIRM"), Language.Get("CANCEL_CONFIRM"), new UnityEngine.Events.UnityAction(this.QuitLevel), null, 0f, true));
		}
		else
		{
			WindowManager.Instance.OpenMessageWindow(new MessageWindow(Language.Get("ONLINE_EXIT_CONFIRMATION"), Language.Get("YES_CONFIRM"), Language.Get("CANCEL_CONFIRM"), new UnityEngine.Events.UnityAction(this.QuitLevel), null, 0f, true));
		}
	}

	/// <summary>
	/// Analytics are skipped in campaign. Spectators are marked disconnected and sent to the menu,
	/// while other local players surrender through a command.
	/// </summary>
	private void QuitLevel()
	{
		this.Close();
		if (!GameState.campaignMode)
		{
			UnityAnalyticsDataManager.Instance.SendPlayerLeftData();
		}
		if (WarpartyPlayer.Local)
		{
			if (WarpartyPlayer.Local.viewType == HumanPlayer.ViewType.OBSERVER_SPECTATOR)
			{
				WarpartyPlayer.Local.eCurrentVictoryState = WarpartyPlayer.VictoryState.VS_Disconnected;
				WarpartyPlayer.Local.DelayedGoToMenu();
			}
			else
			{
				WarpartyPlayer.Local.CmdSurrender();
			}
		}
	}

	public static PauseWindow.PlayerType playerType;

	/// <summary>
	/// Written only by the constructor that takes a player type.
	/// </summary>
	public static int PlayerIDWhoPaused;

	public static int openedFrameCount;

	public static int lastClosedFrame;

	public static bool wasClosedWithEscape;

	/// <summary>
	/// Cleared but never set in this class; while true it absorbs the next Pause or back input.
	/// </summary>
	public static bool wasOpenedWithEscape;

	private GameObject windowroot;

	private Image pauseWindowBackground;

	private Button continueButton;

	private Transform _continueButtonPos;

	private Button restartGameButton;

	private Button settingsButton;

	private Button saveGameButton;

	private Button loadGameButton;

	private Button leaveGameButton;

	// Ping display
	private TextMeshProUGUI pingText;
	/// <summary>
	/// Seconds of unscaled time since the ping label was last written.
	/// </summary>
	private float pingUpdateTimer;
	private const float PingUpdateInterval = 0.5f;

	private Player _player;

	public enum PlayerType
	{
		Host,
		Client,
		SinglePlayer
	}
}
