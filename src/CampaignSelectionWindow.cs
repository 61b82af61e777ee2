/*
 * Shows the campaign mission list for the player's current faction. The constructor loads that
 * faction's selection scene and subscribes to sceneLoaded. When the scene arrives, the handler
 * unsubscribes, removes the loading screen and calls Open. Open builds a button for each matching
 * campaign level, hides buttons past the saved unlock index, sets the heading and restores the
 * difficulty dropdown. Picking a mission closes the window and passes its cutscene, subtitles and
 * scene name to a VideoWindow, while Back returns to faction selection. Difficulty changes go to
 * LobbySettingsHook and are also saved to preferences.
 */
using System.Collections.Generic;
using static Data;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CampaignSelectionWindow : UIWindow
{
  private GameObject        menuRoot;
  private Transform         _missionBtnspanel;
  private Button            _backButton;
  private Dropdown          _difficultyDropdown;
  private TextMeshProUGUI   _missionText;
  private List<Button> _missionBtns = new List<Button>();

  public CampaignSelectionWindow()
  {
    ShowHand = true;
    WindowManager.Instance.OpenLoadingWindow(false, false);

    // The handler is subscribed before LoadScene so the load completion is not missed, because
    // that handler is what eventually calls Open.
    SceneManager.sceneLoaded += SceneManager_sceneLoaded;

    // Load scene and get back on track. Give it some time to load the scene
    switch (PlayerProfileData.Instance.CurrentFactionState)
    {
      case PlayerProfileData.FactionState.Char:
        Master.LoadScene("NecromasCampaignSelection", LoadSceneMode.Single);
        break;

      case PlayerProfileData.FactionState.Mika:
        Master.LoadScene("WildlandersCampaignSelection", LoadSceneMode.Single);
        break;

      case PlayerProfileData.FactionState.Sage:
        Master.LoadScene("SageCampaignSelection", LoadSceneMode.Single);
        break;
      default:
        break;
    }

    CanExitWithback = true;
  }

  public override void Open()
  {
    // Stops Open from building a second set of buttons and listeners while the window is already
    // shown.
    if (Visible)
      return;

    base.Open();
    menuRoot = UIManager.Instance.ActivateMenu("CampaignMissionSelectionWindow", true);

    _missionText = UIManager.Instance.FindTextMeshProUGUI(menuRoot.transform, "MissionsHeadText");
    _missionBtnspanel = GameObject.Find("MissionsPanel").transform;
    // Empties whatever the scene's MissionsPanel already holds, so only the buttons created below
    // remain in it.
    foreach (Transform child in _missionBtnspanel.transform)
      Object.Destroy(child.gameObject);

    _backButton = UIManager.Instance.FindButton(menuRoot.transform, "BackBtn");
    _backButton.onClick.RemoveAllListeners();
    _backButton.onClick.AddListener(() => OnBack());
    ShowUiBack(true);

    foreach (var btn in _missionBtns)
    {
      if (btn != null)
      {
        btn.onClick.RemoveAllListeners();
        Object.Destroy(btn.gameObject);
      }
    }
    List<LevelType> levelTypes = LevelSettings.GetAvailableLevelTypes(LevelType.MapType.Campaign, false);
    
    
    foreach (var lt in levelTypes)
    {
      if (lt.IsTutorial)
        continue;   // Skip the tutorial map

      // A level is listed when its campaign type matches the current faction, or when it is marked
      // All and so is shared by every faction.
      if ((lt.campaignType == LevelType.CampaignType.Char && PlayerProfileData.Instance.CurrentFactionState == PlayerProfileData.FactionState.Char) ||
          (lt.campaignType == LevelType.CampaignType.Mika && PlayerProfileData.Instance.CurrentFactionState == PlayerProfileData.FactionState.Mika)||
          (lt.campaignType == LevelType.CampaignType.Sage && PlayerProfileData.Instance.CurrentFactionState == PlayerProfileData.FactionState.Sage)||
          (lt.campaignType == LevelType.CampaignType.All))
          AddMissionButton(lt);
    }

    // Each valid faction overwrites this value. An unknown faction logs an error and leaves Open
    // early, before the heading and difficulty dropdown are set up.
    int savedLevel = 5;
    switch (PlayerProfileData.Instance.CurrentFactionState)
    {
      case PlayerProfileData.FactionState.Char:
        savedLevel = AdvancedPlayerPrefs.GetInt("UnlockedCampaignNumberChar");
        break;
      case PlayerProfileData.FactionState.Mika:
        savedLevel = AdvancedPlayerPrefs.GetInt("UnlockedCampaignNumberMika");
        break;
      case PlayerProfileData.FactionState.Sage:
        savedLevel = AdvancedPlayerPrefs.GetInt("UnlockedCampaignNumberSage");
        break;

      default:
        Debug.LogError("PlayerProfileData.Instance.CurrentFactionState has invalid value on CampaignSelectionWindow");
        return;
    }
    
    // Setting the index to the button count makes the check below pass for every button, so all
    // missions show.
    if (Data.BuildTypeData.ActiveBuildType.AllMissionsUnlocked)
      savedLevel = _missionBtns.Count;

    for (int i = 0; i < _missionBtns.Count; i++)
    {
      // savedLevel is an index, so buttons 0 through savedLevel inclusive are shown: a saved value
      // of 2 shows the first three missions and hides the rest. Shown buttons are also made
      // interactable, since AddMissionButton creates them disabled.
      if (i > savedLevel)
      {
        _missionBtns[i].gameObject.SetActive(false);
      }
      else
      {
        _missionBtns[i].gameObject.SetActive(true);
        _missionBtns[i].interactable = true;
      }
    }

    switch (PlayerProfileData.Instance.CurrentFactionState)
    {
      case PlayerProfileData.FactionState.Char:
        _missionText.text = Language.Get("CAMPAIGN") + " " + Language.Get("FACTION_CHAR_NAME");
        
        break;

      case PlayerProfileData.FactionState.Mika:
        _missionText.text = Language.Get("CAMPAIGN") + " " + Language.Get("FACTION_MIKA_NAME");
        
        break;
      
      case PlayerProfileData.FactionState.Sage:
        _missionText.text = Language.Get("CAMPAIGN") + " " + Language.Get("FACTION_SAGE_NAME");
        
        break;
      
      default:
        break;
    }

    // The five options give indices 0 to 4.
    _difficultyDropdown = UIManager.Instance.FindDropdown(menuRoot.transform, "CampaignDifficultyDropdown");
    _difficultyDropdown.ClearOptions();
    var items = new List<Dropdown.OptionData>();

    items.Add(new Dropdown.OptionData(Language.Get("VERY_EASY_CAMPAIGN")));
    items.Add(new Dropdown.OptionData(Language.Get("EASY_CAMPAIGN")));
    items.Add(new Dropdown.OptionData(Language.Get("MEDIUM_CAMPAIGN")));
    items.Add(new Dropdown.OptionData(Language.Get("HARD_CAMPAIGN")));
    items.Add(new Dropdown.OptionData(Language.Get("VERY_HARD_CAMPAIGN")));
    _difficultyDropdown.ClearOptions();
    _difficultyDropdown.AddOptions(items);
    _difficultyDropdown.Hide();

    // Restore saved campaign difficulty
    _difficultyDropdown.value = AdvancedPlayerPrefs.GetInt("SavedCampaignDifficulty", 2);
    LobbySettingsHook.CampaignDifficulty = (AI_PlayerManager.DifficultyLevel)_difficultyDropdown.value;

    _difficultyDropdown.onValueChanged.AddListener(a => OnDifficultyChanged());
    // Called once here so the restored value is applied and saved even if the user never touches
    // the dropdown.
    OnDifficultyChanged();
  }

  private void AddMissionButton(LevelType levelType)
  {
    GameObject tmp              = (GameObject)Object.Instantiate(Resources.Load("Prefabs/UI/ChapterSelectionButton"));
    // The prefab's scale is read before SetParent, which by default keeps the world scale and so
    // can change localScale. The scale is restored afterwards.
    var        localScaleOrigin = tmp.GetComponent<RectTransform>().localScale;

    tmp.transform.name = "CHAPTER_" + levelType.levelId;
    tmp.transform.SetParent(_missionBtnspanel);

    Button btn = tmp.GetComponentInChildren<Button>();
    

    ChapterTextFiller chapterTextFiller = tmp.GetComponent<ChapterTextFiller>();
    RectTransform rt = tmp.GetComponent<RectTransform>();
    rt.localScale = localScaleOrigin;
    
    // A prefab without a ChapterTextFiller stays in the panel but is never added to _missionBtns,
    // so neither the unlock pass nor Close touches it.
    if (chapterTextFiller == null) return;

    chapterTextFiller.SetText(Language.Get(levelType.descriptionCode), Language.Get(levelType.nameCode));

    // Starts disabled; Open enables only the buttons within the unlocked range.
    btn.interactable = false;
    btn.onClick.AddListener(() => OnStartMission(levelType.CutScenePath, levelType));
    _missionBtns.Add(btn); 
  }

  private void OnStartMission(string path, LevelType type)
  {
    // Closes this window first, then plays the level's cutscene in a secondary VideoWindow,
    // passing along the subtitles and the scene name.
    Close();

    WindowManager.Instance.OpenSecondaryWindow(new VideoWindow(path, type.SubtitlesInfo, type.sceneName, false));
  }

  // ReSharper disable once RedundantParams
  private void SceneManager_sceneLoaded(Scene arg0, LoadSceneMode arg1)
  {
    // Unsubscribing at once keeps later scene loads from calling Open on this window again.
    SceneManager.sceneLoaded -= SceneManager_sceneLoaded;

    WindowManager.Instance.CloseLoadingWindow(false);
    Open();
  
  }

  /// <summary>
  /// Toggles only the mission heading text, not a back button, and does nothing until Open has
  /// found that text.
  /// </summary>
  public void ShowUiBack(bool show)
  {
    if (_missionText != null)
      _missionText.gameObject.SetActive(show);
  }

  protected override void OnBack()
  {
    Close();
    // Sets campaign mode before the faction picker opens.
    GameState.campaignMode = true;

    WindowManager.Instance.OpenWindow(new PickFactionWindow());
  }

  public override void Close()
  {
    base.Close();
    _backButton.onClick.RemoveAllListeners();
    foreach (var btn in _missionBtns)
    {
      if (btn != null)
      {
        btn.onClick.RemoveAllListeners();
        Object.Destroy(btn.gameObject);
      }
    }

    // Removes the difficulty entries; Open adds them again on the next build.
    _difficultyDropdown.ClearOptions();

    UIManager.Instance.ActivateMenu("CampaignMissionSelectionWindow", false);
  }
  
  private void OnDifficultyChanged()
  {
    LobbySettingsHook.CampaignDifficulty = (AI_PlayerManager.DifficultyLevel)_difficultyDropdown.value;

    // Saves the index under the same key that Open reads it back from, and flushes at once.
    AdvancedPlayerPrefs.SetInt("SavedCampaignDifficulty", _difficultyDropdown.value);
    AdvancedPlayerPrefs.Flush(false);
  }
}
