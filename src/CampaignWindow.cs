/*
 * Shows a mission picker for campaign levels, with a details pane and an AI difficulty dropdown.
 * Open is called by the constructor; it wires the Back and Start buttons, creates a button for
 * each campaign level and preselects the last one. Clicking a mission button marks it as selected
 * and fills in the title, picture, description and objective list. It also stores the level id,
 * which Start later uses to look up the level and load its scene. AiType follows the dropdown
 * through its listener and also through polling in Update.
 */
using System.Collections.Generic;
using static Data;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;

public class CampaignWindow : UIWindow
{
  private GameObject menuRoot;
  private Button backButton;
  private Button startMissionButton;
  private Transform missionBtnspanel;
  /// <summary>
  /// Both colours are taken from the button prefab's colour block: the normal colour, and the
  /// highlighted colour that marks the selected mission.
  /// </summary>
  private Color normalBtnColor;
  private Color selectedBtnColor;
  private Text missionTitle;
  private Image missionImage;
  private Text missionDescription;
  /// <summary>
  /// Level id of the mission shown in the details pane; OnStartMission loads the level with this
  /// id.
  /// </summary>
  private int activeMissionID;
  private Transform objectivesPanel;
  /// <summary>
  /// Public AI difficulty, set to the dropdown index plus one; it starts at EASY_AI.
  /// </summary>
  public AI_PlayerManager.DifficultyLevel AiType = AI_PlayerManager.DifficultyLevel.EASY_AI;
  private Dropdown _difficultyDropdown;
  /// <summary>
  /// Last dropdown value Update has seen. It starts at 0, matching the value Open gives the
  /// dropdown.
  /// </summary>
  private int _previousDifficultyValue;
  // LIST OF DIFFERENT UIS
  private List<Button> missionBtns = new List<Button>();
  private List<Toggle> objectiveLines = new List<Toggle>();
  
  public CampaignWindow()
  {
    Open();
  }

  public override void Open()
  {
    base.Open();
    CanBeClosedWithEsc = true;
    menuRoot           = UIManager.Instance.ActivateMenu("CampaignWindow", true);

    backButton = UIManager.Instance.FindButton(menuRoot.transform, "BackBtn");
    backButton.onClick.AddListener(OnBack);

    startMissionButton = UIManager.Instance.FindButton(menuRoot.transform, "StartBtn");
    startMissionButton.onClick.AddListener(OnStartMission);

    missionTitle       = UIManager.Instance.FindText(menuRoot.transform, "MissionTitle");
    missionImage       = UIManager.Instance.FindImage(menuRoot.transform, "MissionImage");
    missionDescription = UIManager.Instance.FindText(menuRoot.transform, "MissionDescription");

    missionBtnspanel = GameObject.Find("MissionsPanel").transform;
    objectivesPanel  = GameObject.Find("ObjectivesPanel").transform;

    _difficultyDropdown = UIManager.Instance.FindDropdown(menuRoot.transform, "CampaignDifficultyDropdown");
    var items = new List<Dropdown.OptionData>();
    items.Add(new Dropdown.OptionData(Language.Get("EASY_AI")));
    items.Add(new Dropdown.OptionData(Language.Get("MEDIUM_AI")));
    items.Add(new Dropdown.OptionData(Language.Get("HARD_AI")));
    items.Add(new Dropdown.OptionData(Language.Get("VERY_HARD_AI")));
    _difficultyDropdown.ClearOptions();
    _difficultyDropdown.AddOptions(items);
    _difficultyDropdown.Hide();
    _difficultyDropdown.value = 0;
    _difficultyDropdown.onValueChanged.AddListener(OnDifficultyChanged);

    // Starts with the first entry. The loop below replaces it with the last campaign entry, which
    // belongs to the last button added, so the preselected button and the details shown match.
    LevelType lastLevelType = LevelSettings.GetAvailableLevelTypes(LevelType.MapType.Campaign, false)[0]; // The default highlighted map.
    foreach (var lt in LevelSettings.GetAvailableLevelTypes(LevelType.MapType.Campaign, false))
    {
      if (lt.mapType == LevelType.MapType.Campaign)
      {
        lastLevelType = lt; // kept for updating mission-description
        AddMissionButton(lt);
      }
    }

    // With no buttons, no details are shown and nothing is selected.
    if (missionBtns.Count > 0)
    {
      OnMissionBtnClicked(lastLevelType, missionBtns[missionBtns.Count - 1]);
      missionBtns[missionBtns.Count - 1].Select();
    }
  }

  public override void Close()
  {
    base.Close();
    backButton.onClick.RemoveAllListeners();
    startMissionButton.onClick.RemoveAllListeners();
    ClearObjectiveLines();

    // DestroyImmediate removes the buttons at once, and the list is emptied so a later Open starts
    // without old entries.
    foreach (var btn in missionBtns)
      Object.DestroyImmediate(btn.gameObject);
    missionBtns.Clear();

    UIManager.Instance.ActivateMenu("CampaignWindow", false);
  }

  public override void Update()
  {
    base.Update();

    // Detects dropdown changes by comparing the value with the last one seen, once each frame.
    if (_previousDifficultyValue != _difficultyDropdown.value)
    {
      _previousDifficultyValue = _difficultyDropdown.value;
      OnDifficultyChanged(_difficultyDropdown.value);
    }
  }

  protected override void OnBack()
  {
    Close();

    WindowManager.Instance.OpenWindow(new MainMenuWindow());
    // Expects the newly opened main menu to be reachable through MainMenuWindow.instance right
    // after OpenWindow returns.
    MainMenuWindow.instance.ShowSubCategory(MainMenuWindow.SubCategory.SinglePlayer);
  }

  private void OnStartMission()
  {
    WindowManager.Instance.OpenLoadingWindow(false, true);
    // activeMissionID holds the level's levelId, which is passed here as the save id.
    var levelType = LevelSettings.GetLevelTypeBySaveId(activeMissionID);
    GameState.master.LoadCampaignLevel(levelType.sceneName);
  }

  private void AddMissionButton(LevelType levelType)
  {
    GameObject tmp              = (GameObject)Object.Instantiate(Resources.Load("Prefabs/UI/MissionSelectMissionBtn"));
    var        localScaleOrigin = tmp.GetComponent<RectTransform>().localScale;

    tmp.transform.name = Language.Get("MISSION") + "_" + levelType.levelId;
    tmp.transform.SetParent(missionBtnspanel);

    Button button = tmp.GetComponent<Button>();
    // The lambda captures this call's levelType and button, so each button reports its own level.
    button.onClick.AddListener(() => OnMissionBtnClicked(levelType, button));
    button.GetComponent<Text>().text = Language.Get("MISSION") + " " + levelType.levelId;

    // Each call overwrites these with the same prefab's colours, so only the last call's values
    // remain.
    normalBtnColor   = button.colors.normalColor;
    selectedBtnColor = button.colors.highlightedColor;

    RectTransform rt = button.GetComponent<RectTransform>();
    rt.localScale = localScaleOrigin;
    missionBtns.Add(button);
  }

  private void OnMissionBtnClicked(LevelType levelType, Button button)
  {
    foreach (Button btn in missionBtns)
    {
      // ColorBlock is a struct, so it is copied, edited and assigned back. Assigning
      // btn.colors.normalColor directly would not compile.
      var colors = btn.colors;
      colors.normalColor = normalBtnColor;
      btn.colors         = colors;
    }

    var buttonColors = button.colors;
    // Every button was reset just above, so only this one rests in the highlighted colour.
    buttonColors.normalColor = selectedBtnColor;
    button.colors            = buttonColors;

    UpdateMissionInfo(levelType);
  }

  private void UpdateMissionInfo(LevelType levelType)
  {
    // For a level with id 3 the title is the translated MISSION word, then 3, a dash and the
    // translated level name.
    missionTitle.text       = Language.Get("MISSION") + " " + levelType.levelId + " - " + Language.Get(levelType.nameCode);
    missionImage.sprite     = levelType.menuPicture;
    missionDescription.text = Language.Get(levelType.descriptionCode);
    activeMissionID         = levelType.levelId;

    // Old lines are removed first, so the new level's lines start again at the first slot.
    ClearObjectiveLines();

    if (levelType.MissionObjectiveData != null)
    {
      foreach (MissionObjectivesData.ObjectiveContainer oState in levelType.MissionObjectiveData.aMainObjectivesSaveDescription)
      {
        // Every main objective gets a line. One with no description shows MISSING and stays
        // unchecked.
        if (oState.oObjectiveDesc != null)
          AddObjectiveLine(oState.oObjectiveDesc.sName, oState.state == ObjectiveState.Completed);
        else
        {
          AddObjectiveLine("MISSING", false);
        }

      }

      foreach (MissionObjectivesData.ObjectiveContainer oState in levelType.MissionObjectiveData.aOptionalObjectivesSaveDescription)
      {
        // Optional objectives appear only once completed, with " (Optional)" added; inside this
        // branch the completed flag passed on is always true.
        if (oState.state == ObjectiveState.Completed)
          AddObjectiveLine((oState.oObjectiveDesc != null ? oState.oObjectiveDesc.sName : "MISSING") + " (Optional)", oState.state == ObjectiveState.Completed);
      }
    }
  }

  private void AddObjectiveLine(string message, bool completed)
  {
    // The new line's position, counting from 1, decides its slot.
    int       count  = objectiveLines.Count + 1;
    const int perRow = 5;
    const float offsetY = -35f;
    const float offsetX = 400f;
    var tmpY = 0f;
    var tmpX = 0f;

    // Lines fill columns of five, placed 35 units apart going down, and each new column is 400
    // units to the right. Traced: count 1 gives (0, 0), count 5 gives (0, -140) and count 6 resets
    // y, giving (400, 0).
    for (int i = 0; i < count; i++)
    {
      tmpY += offsetY;
      if (i % perRow == 0)
      {
        tmpY = 0;
        if (i != 0)
          tmpX += offsetX;
      }
    }

    GameObject tmp = (GameObject)Object.Instantiate(Resources.Load("Prefabs/UI/MissionSelectObjectiveLine"));
    tmp.transform.name = "objective_" + count;
    tmp.transform.SetParent(objectivesPanel);
    // Scale is set back to one after SetParent, which may have changed it to keep the world scale.
    tmp.transform.localScale = new Vector3(1f, 1f, 1f);

    var objectiveLine = tmp.GetComponent<Toggle>();
    objectiveLine.GetComponent<RectTransform>().anchoredPosition = new Vector3(tmpX, tmpY, 0);
    objectiveLine.targetGraphic.GetComponent<Text>().text         = message;
    if (completed)
      objectiveLine.targetGraphic.GetComponent<Text>().color = new Color(157 / 255f, 202 / 255f, 66 / 255f);

    objectiveLine.isOn = completed; //done or not
    objectiveLines.Add(objectiveLine);
  }

  private void ClearObjectiveLines()
  {
    // DestroyImmediate removes the lines at once instead of at the end of the frame, before new
    // lines are added.
    foreach (var objectiveLine in objectiveLines)
      Object.DestroyImmediate(objectiveLine.gameObject);
    objectiveLines.Clear();
  }

  private void OnDifficultyChanged(int value)
  {
    // The level is offset by one from the dropdown index: index 0 gives the level with underlying
    // value 1, and index 3 gives 4.
    AiType = (AI_PlayerManager.DifficultyLevel)value + 1;
    Debug.Log(AiType + " : " + value);
  }
}
