/*
 * Runs the options menu, blocking game input and the game camera while it is open. Four tab
 * toggles call OnUIToggleChanged, which closes any open panel and builds the chosen one. It then
 * marks the chosen tab red and lets that panel rewrite the back button's navigation. Update and
 * FixedUpdate forward ticks to the panels and recompute each frame whether Esc may close the
 * window. Close undoes Open, and Back opens either the main menu or the pause window.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OptionsWindow : UIWindow
{
    enum PanelState
    {
        ONENTER = 0,
        GAME,
        CONTROLS,
        AUDIO,
        VIDEO
    }

    GameObject menuRoot;
    Button defaultBtn;
	Button backBtn;
    Toggle gameTabToggle;
    Toggle controlsTabToggle;
    Toggle audioTabToggle;
    Toggle videoTabToggle;
    GamePanel gamePanel;
    ControlsPanel controlsPanel;
    AudioPanel audioPanel;
    VideoPanel videoPanel;
    Button applyBtn;
    PanelState currentPanelState;
    List<Toggle> uiToggleList = new List<Toggle>();

    /// <summary>
    /// Decides whether Back returns to the main menu or to the pause window.
    /// </summary>
    bool inMenu = false;

    /// <summary>
    /// Set through SetMessageWindow; while it is true, Esc cannot close the options.
    /// </summary>
    bool _messageDisplayed;

    public OptionsWindow(bool inMenu)
    {
        this.ShowHand = true;
        this.inMenu = inMenu;
        Open();
    }

    public override void Open()
    {
        base.Open();

        // Disable controls 
        InputController.Instance.AllowInput = false;

        // Disable game camera
        if (GameCamera.Instance != null)
        {
            GameCamera.Instance.Disabled = true;
        }

        menuRoot = UIManager.Instance.ActivateMenu("OptionsMenu", true);

        // Setup the navigation
        gameTabToggle = UIManager.Instance.FindToggle(menuRoot.transform, "GameTab");
        // Each tab uses an anonymous delegate to pass its own PanelState, so these listeners can
        // only be detached with RemoveAllListeners.
        gameTabToggle.onValueChanged.AddListener(delegate
        {
            OnUIToggleChanged(gameTabToggle, PanelState.GAME);
        });

        controlsTabToggle = UIManager.Instance.FindToggle(menuRoot.transform, "ControlsTab");
        controlsTabToggle.onValueChanged.AddListener(delegate
        {
            OnUIToggleChanged(controlsTabToggle, PanelState.CONTROLS);
        });

        audioTabToggle = UIManager.Instance.FindToggle(menuRoot.transform, "AudioTab");
        audioTabToggle.onValueChanged.AddListener(delegate
        {
            OnUIToggleChanged(audioTabToggle, PanelState.AUDIO);
        });

        videoTabToggle = UIManager.Instance.FindToggle(menuRoot.transform, "VideoTab");
        videoTabToggle.onValueChanged.AddListener(delegate
        {
            OnUIToggleChanged(videoTabToggle, PanelState.VIDEO);
        });

        uiToggleList.Add(gameTabToggle);
        uiToggleList.Add(controlsTabToggle);
        uiToggleList.Add(audioTabToggle);
        uiToggleList.Add(videoTabToggle);

        defaultBtn = UIManager.Instance.FindButton(menuRoot.transform, "DefaultBtn");

        applyBtn = UIManager.Instance.FindButton(menuRoot.transform, "ApplyBtn");
        applyBtn.gameObject.SetActive(false);

        backBtn = UIManager.Instance.FindButton(menuRoot.transform, "BackBtn");
        backBtn.onClick.AddListener(OnBack);

        // Open the first 
        this.gameTabToggle.isOn = true;
        // If gameTabToggle was already on, setting isOn raises no change event, so this explicit
        // call opens the panel. If the event did fire, this call returns at once because the state
        // already equals GAME.
        OnUIToggleChanged(gameTabToggle, PanelState.GAME);

        // Set selectable button highlight
        SetHighlightedGameObject(menuRoot, gameTabToggle.gameObject);
    }

    public override void Close()
    {
        base.Close();

        // Input and the game camera are restored before the panels close.
        InputController.Instance.AllowInput = true;

        // Enable game camera
        if (GameCamera.Instance != null)
        {
            GameCamera.Instance.Disabled = false;
        }

        if (gamePanel != null)
        {
            gamePanel.Close();
            gamePanel = null;
        }

        if (controlsPanel != null)
        {
            controlsPanel.Close();
            controlsPanel = null;
        }

        if (audioPanel != null)
        {
            audioPanel.Close();
            audioPanel = null;
        }

        if (videoPanel != null)
        {
            videoPanel.Close();
            videoPanel = null;
        }

        // Tab listeners are removed here so that a later Open does not add a second copy of each.
        for (int i = 0; i < uiToggleList.Count; i++)
        {
            uiToggleList[i].onValueChanged.RemoveAllListeners();
        }

        defaultBtn.onClick.RemoveAllListeners();
        backBtn.onClick.RemoveAllListeners();

        UIManager.Instance.ActivateMenu("OptionsMenu", false);
    }

    protected override void OnBack()
    {
        base.OnBack();
        if (inMenu)
        {
            WindowManager.Instance.OpenWindow(new MainMenuWindow());
        }
        else
        {
            WindowManager.Instance.OpenWindow(new PauseWindow());
        }
    }

    public override void Update()
    {
        base.Update();
        // The controls and game panels tick only while their tab is current.
        if (currentPanelState == PanelState.CONTROLS && controlsPanel != null)
        {
            controlsPanel.Update();
        }
        else if (currentPanelState == PanelState.GAME && gamePanel != null)
        {
            gamePanel.Update();
        }

        // Recomputed every frame. Esc is blocked while a message is shown or while the controls
        // panel is in any remap state other than Idle.
        CanBeClosedWithEsc = true;
        if ((_messageDisplayed) ||
            (controlsPanel != null && controlsPanel.remapControlState != ControlsPanel.RemapControlState.Idle))
        {
			CanBeClosedWithEsc = false;
		}

        // The video panel ticks whenever it exists, regardless of the current tab.
        if (videoPanel != null)
        {
            videoPanel.Update();
        }
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        // Only the controls panel receives physics-rate ticks.
        if (currentPanelState == PanelState.CONTROLS && controlsPanel != null)
        {
            controlsPanel.FixedUpdate();
        }
    }

    void OnUIToggleChanged(Toggle uiToggle, PanelState nextPanelState)
    {
        // Use to avoid double call from unlisted toggles
        if (currentPanelState == nextPanelState)
        {
            // currentPanelState starts at ONENTER (0), so the first switch to GAME is never
            // treated as a repeat.
            return;
        }
        // Calls from a toggle that is turning off return here, so only the toggle being switched
        // on changes the panel.
        if (!uiToggle.isOn)
        {
            return;
        }

        // Clean up and close the active panel
        defaultBtn.onClick.RemoveAllListeners();

        // The default button's listeners were cleared above and every panel is closed here, so the
        // panel built next starts from a clean state.
        if (gamePanel != null)
        {
            gamePanel.Close();
            gamePanel = null;
        }
        if (controlsPanel != null)
        {
            controlsPanel.Close();
            controlsPanel = null;
        }

        if (audioPanel != null)
        {
            audioPanel.Close();
            audioPanel = null;
        }

        if (videoPanel != null)
        {
            videoPanel.Close();
            videoPanel = null;
        }

        // Now open the new one
        currentPanelState = nextPanelState;

        // Reset rest of the tabs
        int uiToggleListCount = uiToggleList.Count;
        for (int i = 0; i < uiToggleListCount; i++)
        {
            // ColorBlock is a struct, so it is copied, changed and assigned back. Changing the
            // copy alone would have no effect on the toggle.
            ColorBlock tempColorBlock = uiToggleList[i].colors;
            tempColorBlock.normalColor = Color.white;
            uiToggleList[i].colors = tempColorBlock;
        }
        // Set the actice color
        ColorBlock tempCb = uiToggle.colors;
        tempCb.normalColor = Color.red;
        uiToggle.colors = tempCb;

        // Navigation is also a struct. The copy is edited by the panel through ref and written
        // back onto the button at the end.
        Navigation backBtnNavigation = backBtn.navigation;

        switch (currentPanelState)
        {
            case PanelState.GAME:
                if (gamePanel == null)
                {
                    gamePanel = new GamePanel();
                }
                else
                {
                    gamePanel.Open();
                }
                gamePanel.DoExplicitNavigation(ref backBtnNavigation, defaultBtn, uiToggleList, this);

                break;
            case PanelState.CONTROLS:
                if (controlsPanel == null)
                {
                    controlsPanel = new ControlsPanel(backBtn, defaultBtn, gameTabToggle, uiToggleList);
                }
                else
                {
                    controlsPanel.Open();
                }
                controlsPanel.DoExplicitNavigation(ref backBtnNavigation, defaultBtn, uiToggleList, this);

                break;
            case PanelState.AUDIO:
                if (audioPanel == null)
                {
                    audioPanel = new AudioPanel();
                }
                else
                {
                    audioPanel.Open();
                }
                audioPanel.DoExplicitNavigation(ref backBtnNavigation, defaultBtn, uiToggleList, this);
                break;
            case PanelState.VIDEO:
                if (videoPanel == null)
                {
                    videoPanel = new VideoPanel();
                }
                else
                {
                    videoPanel.Open();
                }
                videoPanel.DoExplicitNavigation(ref backBtnNavigation, defaultBtn, uiToggleList, this);
                break;
        }

        // For every tab except video, pressing right from the default button leads to the back
        // button. On the video tab this link is not set.
        if (currentPanelState != PanelState.VIDEO)
        {
            Navigation defaultNav = defaultBtn.navigation;
            defaultNav.selectOnRight = backBtn;
            defaultBtn.navigation = defaultNav;
        }

        backBtn.navigation = backBtnNavigation;
    }

    public void SetMessageWindow(bool window)
	
	{
		_messageDisplayed = window;
	}
}
