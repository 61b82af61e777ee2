/*
 * Runs the lobby's faction and difficulty picker. Open activates the "LobbyFactionSelection" menu,
 * finds its buttons and texts, and wires click handlers for survival, campaign or ordinary match
 * mode. Each faction button writes its choice to PlayerProfileData.Instance.CurrentFactionState.
 * ChangeFactionClick then highlights that button and either shows the next-step buttons or, in
 * campaign mode, moves straight on. JoinSurvivalGame and JoinGame read the stored faction to
 * choose the ChooseFactionType they pass on. Close strips every listener and resets the visuals so
 * the next Open starts fresh. OnBack uses the mode flags recorded in Open to pick which main-menu
 * sub-category to return to.
 */
using System;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PickFactionWindow : UIWindow
{
    private GameObject _menuRoot;

    private Button _mikaFactionButton;

    private Button _sageFactionButton;

    private Button _charFactionButton;

    private Button _randomFactionButton;

    private TextMeshProUGUI _mikaFactionText;

    private TextMeshProUGUI _sageFactionText;

    private TextMeshProUGUI _charFactionText;

    private TextMeshProUGUI _randomFactionText;

    private Button _playButton;

    private Button _backButton;

    private Button _easyPlayButton;

    private Button _mediumPlayButton;

    private Button _hardPlayButton;

    private TextMeshProUGUI _sageHeadText;

    private TextMeshProUGUI _sageDescText;

    private bool _playingCampaign;

    private bool _playingSurvival;

    /// <summary>
    /// Creating an instance is enough to show the window, because the constructor sets ShowHand and
    /// then calls Open.
    /// </summary>
    public PickFactionWindow()
    {
        ShowHand = true;
        Open();
    }

    public override void Open()
    {
        base.Open();
        // Without a profile the window closes before any menu lookup and returns, so nothing below
        // runs.
        if (!PlayerProfileData.Instance)
        {
            Debug.LogError("NO PROFILE");
            // Uses base.Close rather than this class's Close, because the override touches button
            // and text fields that are not looked up yet at this point.
            base.Close();
            return;
        }
        // Resetting the faction to Nothing means no info text is highlighted and the mode's play
        // or difficulty buttons stay hidden until a faction button is clicked.
        PlayerProfileData.Instance.CurrentFactionState = PlayerProfileData.FactionState.Nothing;
        _menuRoot = UIManager.Instance.ActivateMenu("LobbyFactionSelection", state: true);
        _mikaFactionButton = UIManager.Instance.FindButton(_menuRoot.transform, "MikaFactionButton");
        _sageFactionButton = UIManager.Instance.FindButton(_menuRoot.transform, "SageFactionButton");
        _charFactionButton = UIManager.Instance.FindButton(_menuRoot.transform, "CharFactionButton");
        _randomFactionButton = UIManager.Instance.FindButton(_menuRoot.transform, "RandomFactionButton");
        // The demo build blocks every faction except Mika; Mika is then preselected near the end
        // of Open.
        if (Data.ActiveBuildType.IsSteamDemoVersion)
        {
            _sageFactionButton.interactable = false;
            _charFactionButton.interactable = false;
            _randomFactionButton.interactable = false;
        }
        _easyPlayButton = UIManager.Instance.FindButton(_menuRoot.transform, "EasyDifficultyButton");
        // Each difficulty button gets a localized tooltip through its InfoPanelTrigger; these
        // buttons are only ever shown in survival mode.
        _easyPlayButton.GetComponent<InfoPanelTrigger>().Init(Language.Get("EASY_DIFFICULTY_INFO"), InfoPanelTrigger.ToolTipType.TTT_PICK_FACTION);
        _mediumPlayButton = UIManager.Instance.FindButton(_menuRoot.transform, "MediumDifficultyButton");
        _mediumPlayButton.GetComponent<InfoPanelTrigger>().Init(Language.Get("MEDIUM_DIFFICULTY_INFO"), InfoPanelTrigger.ToolTipType.TTT_PICK_FACTION);
        _hardPlayButton = UIManager.Instance.FindButton(_menuRoot.transform, "HardDifficultyButton");
        _hardPlayButton.GetComponent<InfoPanelTrigger>().Init(Language.Get("HARD_DIFFICULTY_INFO"), InfoPanelTrigger.ToolTipType.TTT_PICK_FACTION);
        _playButton = UIManager.Instance.FindButton(_menuRoot.transform, "PlayButton");
        _mikaFactionText = UIManager.Instance.FindTextMeshProUGUI(_menuRoot.transform, "MikaInfoText");
        _sageFactionText = UIManager.Instance.FindTextMeshProUGUI(_menuRoot.transform, "SagaInfoText");
        _charFactionText = UIManager.Instance.FindTextMeshProUGUI(_menuRoot.transform, "CharInfoText");
        _randomFactionText = UIManager.Instance.FindTextMeshProUGUI(_menuRoot.transform, "RandomInfoText");
        _sageDescText = UIManager.Instance.FindTextMeshProUGUI(_menuRoot.transform, "SagaInfoText");
        _sageHeadText = UIManager.Instance.FindTextMeshProUGUI(_menuRoot.transform, "SagaTitleText");
        _backButton = UIManager.Instance.FindButton(_menuRoot.transform, "CampaignBackBtn");
        // Back clears the ranked flag before leaving, so a ranked choice does not carry into the
        // next visit.
        _backButton.onClick.AddListener(delegate
        {
            if (PlayerProfileData.Instance != null)
            {
                PlayerProfileData.Instance.rankedGame = false;
            }
            OnBack();
        });
        // All info texts start hidden; ChangeFactionClick reveals only the one for the chosen
        // faction.
        _mikaFactionText.gameObject.SetActive(false);
        _sageFactionText.gameObject.SetActive(false);
        _charFactionText.gameObject.SetActive(false);
        _randomFactionText.gameObject.SetActive(false);
        // The faction is stored before ChangeFactionClick runs, because that method reads
        // CurrentFactionState to decide which button to mark as pressed.
        _mikaFactionButton.onClick.AddListener(delegate
        {
            PlayerProfileData.Instance.CurrentFactionState = PlayerProfileData.FactionState.Mika;
            ChangeFactionClick();
        });
        _sageFactionButton.onClick.AddListener(delegate
        {
            PlayerProfileData.Instance.CurrentFactionState = PlayerProfileData.FactionState.Sage;
            ChangeFactionClick();
        });
        _charFactionButton.onClick.AddListener(delegate
        {
            PlayerProfileData.Instance.CurrentFactionState = PlayerProfileData.FactionState.Char;
            ChangeFactionClick();
        });
        _randomFactionButton.gameObject.SetActive(true);
        _randomFactionButton.onClick.AddListener(delegate
        {
            PlayerProfileData.Instance.CurrentFactionState = PlayerProfileData.FactionState.Random;
            ChangeFactionClick();
        });
        // Survival is checked before campaign, so if both flags are set, survival wiring wins.
        if (GameState.SurvivalMode)
        {
            _easyPlayButton.gameObject.SetActive(false);
            _mediumPlayButton.gameObject.SetActive(false);
            _hardPlayButton.gameObject.SetActive(false);
            _playButton.gameObject.SetActive(false);
            // The indices 0, 1 and 2 are cast to SurvivalDifficultyLevels in JoinSurvivalGame. In
            // this mode Play gets no listener, so the difficulty buttons alone start the game.
            _easyPlayButton.onClick.AddListener(delegate
            {
                JoinSurvivalGame(0);
            });
            _mediumPlayButton.onClick.AddListener(delegate
            {
                JoinSurvivalGame(1);
            });
            _hardPlayButton.onClick.AddListener(delegate
            {
                JoinSurvivalGame(2);
            });
            // This flag tells OnBack to clear SurvivalMode and return to the survival
            // sub-category.
            _playingSurvival = true;
        }
        else if (GameState.campaignMode)
        {
            _easyPlayButton.gameObject.SetActive(false);
            _mediumPlayButton.gameObject.SetActive(false);
            _hardPlayButton.gameObject.SetActive(false);
            _playButton.gameObject.SetActive(false);
            // Play stays hidden in campaign mode, and ChangeFactionClick never shows it there;
            // picking a faction calls JoinCampaignMenu directly instead.
            _playButton.onClick.AddListener(JoinCampaignMenu);
            if (GameState.campaignMode)
            {
                // A faction whose campaign is disabled is greyed out and loses its listener, so
                // clicking it neither stores a faction nor advances.
                if (!Data.ActiveBuildType.MikaCampaignEnabled)
                {
                    _mikaFactionButton.interactable = false;
                    _mikaFactionButton.onClick.RemoveAllListeners();
                }
                if (!Data.ActiveBuildType.SageCampaignEnabled)
                {
                    _sageFactionButton.interactable = false;
                    _sageFactionButton.onClick.RemoveAllListeners();
                }
                if (!Data.ActiveBuildType.CharCampaignEnabled)
                {
                    _charFactionButton.interactable = false;
                    _charFactionButton.onClick.RemoveAllListeners();
                }
            }
            // Random is not offered for campaigns, so its button is hidden.
            _randomFactionButton.gameObject.SetActive(false);
            _sageFactionButton.interactable = true;
            _playingCampaign = true;
        }
        else
        {
            // Ordinary match mode: Play is wired to JoinGame and appears once a faction has been
            // picked.
            _easyPlayButton.gameObject.SetActive(false);
            _mediumPlayButton.gameObject.SetActive(false);
            _hardPlayButton.gameObject.SetActive(false);
            _playButton.gameObject.SetActive(false);
            _playButton.onClick.AddListener(JoinGame);
            _sageDescText.enabled = true;
        }
        // The demo preselection runs after the mode wiring, so ChangeFactionClick sees the correct
        // buttons. In campaign mode this also goes straight into JoinCampaignMenu.
        if (Data.ActiveBuildType.IsSteamDemoVersion)
        {
            PlayerProfileData.Instance.CurrentFactionState = PlayerProfileData.FactionState.Mika;
            ChangeFactionClick();
        }
        _backButton.gameObject.SetActive(true);
    }

    protected override void OnBack()
    {
        // The main menu window is built before anything else so its sub-category can be set before
        // it opens; the loading window covers the state change.
        MainMenuWindow mainMenuWindow = new MainMenuWindow();
        WindowManager.Instance.OpenLoadingWindow(false, false);
        // Close runs first to remove listeners and hide the faction menu; the mode flags are
        // cleared afterwards.
        Close();
        // Survival clears GameState.SurvivalMode and returns to the SurvivalMode tab. Campaign
        // clears campaignMode and returns to SinglePlayer. Anything else returns to MultiPlayer.
        if (_playingSurvival)
        {
            GameState.SurvivalMode = false;
            _playingSurvival = false;
            mainMenuWindow.ShowSubCategory(MainMenuWindow.SubCategory.SurvivalMode);
        }
        else if (_playingCampaign)
        {
            GameState.campaignMode = false;
            _playingCampaign = false;
            mainMenuWindow.ShowSubCategory(MainMenuWindow.SubCategory.SinglePlayer);
        }
        else
        {
            mainMenuWindow.ShowSubCategory(MainMenuWindow.SubCategory.MultiPlayer);
        }
        GameState.ChangeGameState(new MainMenuGameState());
        WindowManager.Instance.OpenWindow(mainMenuWindow);
        WindowManager.Instance.CloseLoadingWindow(false);
    }

    /// <summary>
    /// Every button is first reset to its disabled sprite and an enabled component. Only the chosen
    /// one then gets its pressed sprite and a disabled Button component, so clicking it again does
    /// nothing. Example: choosing Sage shows the Sage text and pressed sprite, and the other three
    /// show disabled sprites.
    /// </summary>
    private void ChangeFactionClick()
    {
        _charFactionText.gameObject.SetActive(false);
        _mikaFactionText.gameObject.SetActive(false);
        _sageFactionText.gameObject.SetActive(false);
        _randomFactionText.gameObject.SetActive(false);
        _mikaFactionButton.GetComponent<Image>().sprite = _mikaFactionButton.spriteState.disabledSprite;
        _sageFactionButton.GetComponent<Image>().sprite = _sageFactionButton.spriteState.disabledSprite;
        _charFactionButton.GetComponent<Image>().sprite = _charFactionButton.spriteState.disabledSprite;
        _randomFactionButton.GetComponent<Image>().sprite = _randomFactionButton.spriteState.disabledSprite;
        _mikaFactionButton.enabled = true;
        _sageFactionButton.enabled = true;
        _charFactionButton.enabled = true;
        _randomFactionButton.enabled = true;
        // Reveals the next step. Survival shows the three difficulty buttons, ordinary mode shows
        // Play, and campaign shows neither because it proceeds at once.
        if (GameState.SurvivalMode)
        {
            _easyPlayButton.gameObject.SetActive(true);
            _mediumPlayButton.gameObject.SetActive(true);
            _hardPlayButton.gameObject.SetActive(true);
        }
        else if (!GameState.campaignMode)
        {
            _playButton.gameObject.SetActive(true);
        }
        // A state of Nothing matches no case, so no button is highlighted.
        switch (PlayerProfileData.Instance.CurrentFactionState)
        {
            case PlayerProfileData.FactionState.Char:
                _charFactionText.gameObject.SetActive(true);
                _charFactionButton.GetComponent<Image>().sprite = _charFactionButton.spriteState.pressedSprite;
                _charFactionButton.enabled = false;
                break;
            case PlayerProfileData.FactionState.Sage:
                _sageFactionText.gameObject.SetActive(true);
                _sageFactionButton.GetComponent<Image>().sprite = _sageFactionButton.spriteState.pressedSprite;
                _sageFactionButton.enabled = false;
                break;
            case PlayerProfileData.FactionState.Mika:
                _mikaFactionText.gameObject.SetActive(true);
                _mikaFactionButton.GetComponent<Image>().sprite = _mikaFactionButton.spriteState.pressedSprite;
                _mikaFactionButton.enabled = false;
                break;
            case PlayerProfileData.FactionState.Random:
                _randomFactionText.gameObject.SetActive(true);
                _randomFactionButton.GetComponent<Image>().sprite = _randomFactionButton.spriteState.pressedSprite;
                _randomFactionButton.enabled = false;
                break;
        }
        // Campaign needs no further input here, so any accepted faction click opens the campaign
        // selection.
        if (GameState.campaignMode)
        {
            JoinCampaignMenu();
        }
    }

    public override void Update()
    {
        base.Update();
        // Escape clears the ranked flag and calls Close directly, rather than going through
        // OnBack.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (PlayerProfileData.Instance != null)
            {
                PlayerProfileData.Instance.rankedGame = false;
            }
            Close();
        }
    }

    /// <summary>
    /// Closes first, then sets the shared survival difficulty. It then loads the "SurvivalMode" map
    /// with the stored faction; Sage maps to FactionType_FactionSuzn. With a state of Nothing the
    /// window only closes.
    /// </summary>
    private void JoinSurvivalGame(int difficultyLevel)
    {
        Close();
        LobbySettingsHook.SurvivalDifficulty = (SurvivalAIPlayer.SurvivalDifficultyLevels)difficultyLevel;
        switch (PlayerProfileData.Instance.CurrentFactionState)
        {
            case PlayerProfileData.FactionState.Char:
                GameState.master.LoadCustomMapSurvival("SurvivalMode", ChooseFactionType.FactionType_FactionChar);
                break;
            case PlayerProfileData.FactionState.Mika:
                GameState.master.LoadCustomMapSurvival("SurvivalMode", ChooseFactionType.FactionType_FactionMika);
                break;
            case PlayerProfileData.FactionState.Sage:
                GameState.master.LoadCustomMapSurvival("SurvivalMode", ChooseFactionType.FactionType_FactionSuzn);
                break;
            case PlayerProfileData.FactionState.Random:
                GameState.master.LoadCustomMapSurvival("SurvivalMode", ChooseFactionType.FactionType_Random);
                break;
        }
    }

    /// <summary>
    /// The chosen faction stays in the profile, where the campaign selection window opened here can
    /// read it.
    /// </summary>
    private void JoinCampaignMenu()
    {
        Close();
        Debug.Log("TODO: SET THE DIFFICULTY TO CAMPAIGN MODE");
        WindowManager.Instance.OpenWindow(new CampaignSelectionWindow());
    }

    /// <summary>
    /// Maps the stored faction to a ChooseFactionType and opens the matchmaking queue using
    /// GameState.queueRanked. With a state of Nothing it only closes.
    /// </summary>
    private void JoinGame()
    {
        Close();
        switch (PlayerProfileData.Instance.CurrentFactionState)
        {
            case PlayerProfileData.FactionState.Char:
                WindowManager.Instance.OpenWindow(new LobbySearchQueue(ChooseFactionType.FactionType_FactionChar, GameState.queueRanked));
                break;
            case PlayerProfileData.FactionState.Mika:
                WindowManager.Instance.OpenWindow(new LobbySearchQueue(ChooseFactionType.FactionType_FactionMika, GameState.queueRanked));
                break;
            case PlayerProfileData.FactionState.Sage:
                WindowManager.Instance.OpenWindow(new LobbySearchQueue(ChooseFactionType.FactionType_FactionSuzn, GameState.queueRanked));
                break;
            case PlayerProfileData.FactionState.Random:
                WindowManager.Instance.OpenWindow(new LobbySearchQueue(ChooseFactionType.FactionType_Random, GameState.queueRanked));
                break;
        }
    }

    /// <summary>
    /// Open adds listeners every time it runs, so removing them all here prevents doubled handlers
    /// on the next Open. The rest restores the sprites, texts and the Sage title key.
    /// </summary>
    public override void Close()
    {
        base.Close();
        UIManager.Instance.ActivateMenu("PlayerUI", state: false);
        _mikaFactionButton.onClick.RemoveAllListeners();
        _charFactionButton.onClick.RemoveAllListeners();
        _randomFactionButton.onClick.RemoveAllListeners();
        _sageFactionButton.onClick.RemoveAllListeners();
        _playButton.onClick.RemoveAllListeners();
        _easyPlayButton.onClick.RemoveAllListeners();
        _mediumPlayButton.onClick.RemoveAllListeners();
        _hardPlayButton.onClick.RemoveAllListeners();
        _backButton.onClick.RemoveAllListeners();
        _mikaFactionText.gameObject.SetActive(false);
        _sageFactionText.gameObject.SetActive(false);
        _charFactionText.gameObject.SetActive(false);
        _randomFactionText.gameObject.SetActive(false);
        _mikaFactionButton.enabled = true;
        _sageFactionButton.enabled = true;
        _charFactionButton.enabled = true;
        _randomFactionButton.enabled = true;
        _sageDescText.enabled = true;
        UITranslatable component = _sageHeadText.GetComponent<UITranslatable>();
        if (component != null)
        {
            component.languageID = "FACTION_SAGE_NAME";
        }
        _mikaFactionButton.GetComponent<Image>().sprite = _mikaFactionButton.spriteState.disabledSprite;
        _sageFactionButton.GetComponent<Image>().sprite = _sageFactionButton.spriteState.disabledSprite;
        _charFactionButton.GetComponent<Image>().sprite = _charFactionButton.spriteState.disabledSprite;
        _randomFactionButton.GetComponent<Image>().sprite = _randomFactionButton.spriteState.disabledSprite;
        UIManager.Instance.ActivateMenu("LobbyFactionSelection", state: false);
    }
}
