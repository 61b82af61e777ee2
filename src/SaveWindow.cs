/*
 * Lists the save files in the save directory as toggle buttons, lets the player pick one or type a
 * name, and then saves, loads or deletes that file. Open finds the child objects and wires the
 * action button to saving or loading, LoadSaves rebuilds the toggles from disk, and Update runs
 * every frame to keep the name field, the chosen toggle, the colours and the buttons' enabled
 * state in step. The static _fileName and the index _highlightedSave are the state these methods
 * share. Loading while a local human player is in a game first leaves that game, then starts the
 * load from a sceneLoaded handler once the main menu scene is up.
 */
using static Data;
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using System.Linq;
using Rewired;

public class SaveWindow : UIWindow
{
  private GameObject _windowroot;
  private GameObject _scrollView;
  private GameObject _backBtn;
  private GameObject _deleteBtn;
  private GameObject _resumeBtn;
  /// <summary>
  /// Holds every file the directory listing returned, including files that got no toggle, so its
  /// indices match _fileButtons only when no file was skipped.
  /// </summary>
  private List<FileInfo> _fileInfo = new List<FileInfo>();
  private List<GameObject> _fileButtons = new List<GameObject>();
  /// <summary>
  /// Index into _fileButtons of the toggle whose label equals the typed name, or -1 when there is
  /// none.
  /// </summary>
  private int _highlightedSave;
  private Color _highlightedColor;
  private Color _normalColor;
  private string _path;
  /// <summary>
  /// Static so that the static LoadFile and LoadGameOnSceneLoaded can still read the chosen name
  /// after this window is gone.
  /// </summary>
  private static string _fileName;
  private Transform _content;
  private InputField _inputField;
  private Text _title;
  private ToggleGroup _toggleGroup;
  /// <summary>
  /// If the typed name contains any of these, Update disables the save/load button.
  /// </summary>
  private List<string> _forbiddenChars = new List<string>() { "/", "\\", "<", ">", ";", ":", ",", ".", "'", "\"", "#", "%", "^", "&", "*", "(", ")", "[", "]", "{", "}" };
  /// <summary>
  /// Set by LoadFileFromSaveslot and read later by LoadSlotOnSceneLoaded, after the scene has
  /// changed.
  /// </summary>
  private static uint _saveSlot;
  private bool _inMenu = false;
  private bool _saving = false;

  /// <summary>
  /// Both flags are stored before Open, because Open reads them to pick the mode.
  /// </summary>
  public SaveWindow(bool isMenu, bool saving = false)
  {
    _saving = saving;
    _inMenu = isMenu;
    ShowHand = true;
    Open();
  }

  public override void Open()
  {
    base.Open();
    // Game input stays off while the window is open; Close and OnBack (through Close) turn it back
    // on.
    InputController.Instance.AllowInput = false;
    _windowroot = UIManager.Instance.ActivateMenu("SaveWindow", true);

    _title = _windowroot.transform.Find("Title").GetComponent<Text>();

    //If the window is not being opened from the MainMenu, it destroys the SaveLoadManager if it persists
    if (!_inMenu)
    {
      UnityEngine.SceneManagement.Scene scene = _windowroot.gameObject.scene;
      foreach (GameObject go in scene.GetRootGameObjects())
      {
        if (go.name == "SaveLoadManager")
        {
          UnityEngine.Object.Destroy(go);
          break;
        }
      }
    }

    //GET THE CONTENT VARIABLE
    _scrollView = _windowroot.transform.Find("Scroll View").gameObject;
    _content = _scrollView.transform.Find("Viewport").Find("Mask").Find("Content");

    // Collects the existing toggle children of Content so that LoadSaves can destroy them before
    // it builds new ones.
    GetAllButtons();

    _fileName = string.Empty;
    _highlightedColor = new Color(0.7019608f, 0.27058825f, 0.20392157f);
    _normalColor = new Color(0.9647059f, 0.83137256f, 0.6431373f);

    _backBtn = _windowroot.transform.Find("BackBtn").gameObject;
    _deleteBtn = _windowroot.transform.Find("DeleteBtn").gameObject;
    _resumeBtn = _windowroot.transform.Find("LoadBtn").gameObject;
    _resumeBtn.GetComponentInChildren<UITranslatable>().languageID = "LOAD_BTN";
    _inputField = _windowroot.transform.Find("FileNameInputField").GetComponent<InputField>();
    _toggleGroup = _scrollView.transform.Find("Viewport").Find("ToggleGroup").GetComponent<ToggleGroup>();

    List<LevelType> levels = (LevelSettings.GetLevelTypes());
    LevelType activeLevel = null;

    foreach (LevelType level in levels)
    {
      if (level.sceneName == UnityEngine.SceneManagement.SceneManager.GetActiveScene().name)
      {
        activeLevel = level;
        break;
      }
    }

    if (activeLevel != null)
    {
      // Example: a localized name "Great Plains (Easy)" gives "skirmish_Great Plains (Easy)"; '('
      // is at index 22, so the cut at 21 drops the space before it and leaves
      // "skirmish_Great_Plains" after the space replacement. With no '(', IndexOf gives -1, so
      // index is -2 and the whole string is kept.
      string defaultName = (GameState.campaignMode ? "campaign_" : "skirmish_") + Language.Get(activeLevel.nameCode);
      int index = defaultName.IndexOf('(') - 1;
      if(index < 0)
      {
        index = defaultName.Length;
      }
      defaultName = defaultName.Substring(0, index);
      defaultName = defaultName.Replace(' ', '_');

      _inputField.text = defaultName;
    }

    _path = global::SaveGame.SaveLocation;

    if (!Directory.Exists(_path))
      Directory.CreateDirectory(_path);

    // The name field and its label are shown only when saving.
    _inputField.gameObject.SetActive(_saving);
    _backBtn.GetComponent<Button>().onClick.AddListener(OnBack);
    _deleteBtn.GetComponent<Button>().onClick.AddListener(DeleteButton);
    _windowroot.transform.Find("FileNameText").gameObject.SetActive(_saving);
    if (_saving)
    {
      _resumeBtn.GetComponentInChildren<UITranslatable>().languageID = "SAVE_BTN";
      _resumeBtn.GetComponentInChildren<UITranslatable>().UpdateText(Data.UISettings.AllInterfaceInUppercase);
      // Clearing first leaves exactly one click handler on the button, whichever mode was set
      // before.
      _resumeBtn.GetComponent<Button>().onClick.RemoveAllListeners();
      _resumeBtn.GetComponent<Button>().onClick.AddListener(SaveGame);
      _title.text = Language.Get("SAVE_GAME");
    }
    else
    {
      _resumeBtn.GetComponentInChildren<UITranslatable>().languageID = "LOAD_BTN";
      _resumeBtn.GetComponentInChildren<UITranslatable>().UpdateText(Data.UISettings.AllInterfaceInUppercase);
      _resumeBtn.GetComponent<Button>().onClick.RemoveAllListeners();
      _resumeBtn.GetComponent<Button>().onClick.AddListener(ResumeButton);
      _title.text = Language.Get("LOAD_GAME");
    }

    LoadSaves();
    if (_fileButtons.Count > 0)
    {
      // This only sets the UI focus on the first toggle; no save counts as chosen until the typed
      // name matches a label.
      SetHighlightedGameObject(_windowroot, _fileButtons[0].gameObject);
    }
    _highlightedSave = -1;
  }

  /// <summary>
  /// Appends to _fileButtons without clearing it, and skips the Padding spacer.
  /// </summary>
  private void GetAllButtons()
  {
    for (int i = 0; i < _content.childCount; i++)
    {
      if (_content.GetChild(i).name != "Padding")
      {
        GameObject button = _content.GetChild(i).gameObject;
        _fileButtons.Add(button);

        RectTransform rect = (RectTransform)button.transform;
        rect.localScale = new Vector3(1, 1, 1);

      }
    }
  }

  /// <summary>
  /// Listeners are removed here so that Toggle can add them again on reopening without stacking
  /// duplicates.
  /// </summary>
  public override void Close()
  {
    base.Close();
    InputController.Instance.AllowInput = true;
    if (_backBtn != null)
      _backBtn.GetComponent<Button>().onClick.RemoveAllListeners();
    _deleteBtn.GetComponent<Button>().onClick.RemoveAllListeners();
    _resumeBtn.GetComponent<Button>().onClick.RemoveAllListeners();

    _windowroot.SetActive(false);
  }

  /// <summary>
  /// Order matters: UpdateFileName first sets _fileName and _highlightedSave from the typed text,
  /// and the button states and colours below depend on those values.
  /// </summary>
  public override void Update()
  {
    base.Update();

    UpdateFileName();

    bool _strangeChar = false;
    for (int i = 0; i < _forbiddenChars.Count && !_strangeChar; i++)
    {
      if (_inputField.text.Contains(_forbiddenChars[i]))
        _strangeChar = true;
    }

    // Empty name: both buttons are off. Forbidden character: only delete stays on. Otherwise both
    // are on. Delete can still be turned off at the end of the method.
    if (_fileName.Equals(string.Empty))
    {
      _deleteBtn.GetComponent<Button>().interactable = false;
      _resumeBtn.GetComponent<Button>().interactable = false;
    }
    else if (_strangeChar)
    {
      _deleteBtn.GetComponent<Button>().interactable = true;
      _resumeBtn.GetComponent<Button>().interactable = false;
    }
    else
    {
      _resumeBtn.GetComponent<Button>().interactable = true;
      _deleteBtn.GetComponent<Button>().interactable = true;

    }

    bool _found = false;
    for (int i = 0; i < _fileButtons.Count; i++)
    {
      // A toggle that was clicked, or that is selected when submit or Enter is pressed, copies its
      // name into the field unless the field has focus.
      if (_fileButtons[i].GetComponent<SavedGameToggle>().GetInputText() ||
        ((ReInput.players.SystemPlayer.GetButtonDown("UISubmit") || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) &&
        _fileButtons[i].GetComponent<SavedGameToggle>().IsSelected()))
      {
        _fileButtons[i].GetComponent<Toggle>().isOn = true;
        SetInputText();
        _fileButtons[i].GetComponent<SavedGameToggle>().SetInputText(false);
      }

      // Only the entry whose label still equals the typed text is coloured and kept on; if the
      // text changed, the entry is cleared to -1.
      if (_highlightedSave == i)
      {
        if (_fileButtons[i].transform.Find("Name").GetComponent<Text>().text.Equals(_inputField.text))
        {
          _found = true;
          _fileButtons[i].transform.Find("Name").GetComponent<Text>().color = _highlightedColor;
          _fileButtons[i].transform.Find("Number").GetComponent<Text>().color = _highlightedColor;
          _fileButtons[i].transform.Find("Date").GetComponent<Text>().color = _highlightedColor;
          _fileButtons[i].GetComponent<Toggle>().isOn = true;
        }
        else
        {
          _fileButtons[i].GetComponent<Toggle>().isOn = false;
          _highlightedSave = -1;
        }
      }
      else
      {
        _fileButtons[i].transform.Find("Name").GetComponent<Text>().color = _normalColor;
        _fileButtons[i].transform.Find("Number").GetComponent<Text>().color = _normalColor;
        _fileButtons[i].transform.Find("Date").GetComponent<Text>().color = _normalColor;
        _fileButtons[i].GetComponent<Toggle>().isOn = false;
      }
    }
    // Delete works only when a listed save matches the typed name. This also keeps
    // _highlightedSave at zero or above whenever DeleteFile can run.
    if (!_found)
      _deleteBtn.GetComponent<Button>().interactable = false;
  }

  /// <summary>
  /// Rebuilds the toggle list from the files now on disk; the save, delete and overwrite paths all
  /// call it afterwards so the list stays current.
  /// </summary>
  public void LoadSaves()
  {
    _fileInfo.Clear();

    GetAllButtons();
    foreach (GameObject btn in _fileButtons)
    {
      if (btn != null)
      {
        // Object.Destroy takes effect only at the end of the frame, so the toggles are hidden at
        // once to keep them from showing beside the new ones.
        btn.SetActive(false);
        GameObject.Destroy(btn);
      }
    }
    _fileButtons.Clear();

    DirectoryInfo dir = new DirectoryInfo(_path);
    _fileInfo.AddRange(dir.GetFiles());
    int i = 0;
    foreach (FileInfo file in _fileInfo)
    {
      string fileName = file.Name;

      // Only the last extension is removed: "a.b.wps" becomes "a.b".
      if(fileName.Contains("."))
      {
        fileName = fileName.Remove(file.Name.LastIndexOf('.'));
      }

      // A file whose name is longer than the field allows gets no toggle, and the shown numbers
      // count only the files that were listed.
      if(fileName.Length <= _inputField.characterLimit)
      {
        GameObject button;
        button = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/UI/SavedGameToggle"));
        button.transform.Find("Number").GetComponent<Text>().text = (i + 1).ToString();
        button.transform.Find("Name").GetComponent<Text>().text = fileName;
        button.transform.Find("Date").GetComponent<Text>().text = file.LastWriteTime.ToString();
        button.GetComponent<Toggle>().group = _toggleGroup;

        button.transform.SetParent(_content);
        button.transform.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

        _fileButtons.Add(button);

        i++;
      }
    }

    // The Padding child found by name is moved first to index 0 and then past the last child, so
    // it ends up below the toggles that SetParent appended.
    _content.transform.Find("Padding").SetSiblingIndex(0);
    _content.transform.Find("Padding").SetSiblingIndex(_content.childCount + 1);
  }

  /// <summary>
  /// Reuses the built window: hiding it closes it, and showing it reloads the list, adds back the
  /// listeners Close removed, and clears the typed name.
  /// </summary>
  public void Toggle(bool showWindow, bool saving = false)
  {
    _windowroot.SetActive(showWindow);

    if (!showWindow)
      this.Close();
    else
    {
      LoadSaves();
      InputController.Instance.AllowInput = false;

      _saving = saving;
      _inputField.gameObject.SetActive(_saving);
      if (_backBtn != null)
        _backBtn.GetComponent<Button>().onClick.AddListener(OnBack);
      _deleteBtn.GetComponent<Button>().onClick.AddListener(DeleteButton);
      _windowroot.transform.Find("FileNameText").gameObject.SetActive(_saving);
      _inputField.text = string.Empty;
      if (_saving)
      {
        _resumeBtn.GetComponentInChildren<UITranslatable>().languageID = "SAVE_BTN";
        _resumeBtn.GetComponentInChildren<UITranslatable>().UpdateText(Data.UISettings.AllInterfaceInUppercase);
        _resumeBtn.GetComponent<Button>().onClick.RemoveAllListeners();
        _resumeBtn.GetComponent<Button>().onClick.AddListener(SaveGame);
        _title.text = Language.Get("SAVE_GAME");
      }
      else
      {
        _resumeBtn.GetComponentInChildren<UITranslatable>().languageID = "LOAD_BTN";
        _resumeBtn.GetComponentInChildren<UITranslatable>().UpdateText(Data.UISettings.AllInterfaceInUppercase);
        _resumeBtn.GetComponent<Button>().onClick.RemoveAllListeners();
        _resumeBtn.GetComponent<Button>().onClick.AddListener(ResumeButton);
        _title.text = Language.Get("LOAD_GAME");
      }
    }
  }

  /// <summary>
  /// Called every frame. Every toggle whose label equals the typed text is switched on and the
  /// others off; when several match, the last one sets _highlightedSave.
  /// </summary>
  private void UpdateFileName()
  {
    _fileName = _inputField.text;
    bool _found = false;
    for (int i = 0; i < _fileButtons.Count; i++)
    {
      if (_fileButtons[i].transform.Find("Name").GetComponent<Text>().text.Equals(_fileName))
      {
        {
          _highlightedSave = i;
          _fileButtons[i].GetComponent<Toggle>().isOn = true;
        }
        _found = true;
      }
      else
        _fileButtons[i].GetComponent<Toggle>().isOn = false;
    }

    if (!_found)
      _highlightedSave = -1;
  }

  /// <summary>
  /// Does nothing while the field has focus, so a click never overwrites what the player is typing.
  /// </summary>
  private void SetInputText()
  {
    if (!_inputField.isFocused)
    {
      GetSelectedSave();
      _inputField.text = _fileName;
    }
  }

  /// <summary>
  /// Takes the first toggle that is on. If none is on, _fileName and _highlightedSave stay as they
  /// were.
  /// </summary>
  private void GetSelectedSave()
  {
    bool _found = false;

    for (int i = 0; i < _fileButtons.Count && !_found; i++)
    {
      if(_fileButtons[i].GetComponent<Toggle>().isOn)
      {
        _fileName = _fileButtons[i].transform.Find("Name").GetComponent<Text>().text;
        _highlightedSave = i;
        _found = true;
      }
    }
  }

  /// <summary>
  /// Returns to the single-player section of the main menu, or to the pause window when the save
  /// window was opened during play.
  /// </summary>
  protected override void OnBack()
  {
    base.OnBack();

    Close();
    if (_inMenu)
    {
      WindowManager.Instance.OpenWindow(new MainMenuWindow());
      MainMenuWindow.instance.ShowSubCategory(MainMenuWindow.SubCategory.SinglePlayer);
    }
    else
      WindowManager.Instance.OpenWindow(new PauseWindow());
  }

  private void DeleteButton()
  {
    // Esc closing is paused while the confirmation is open; the cancel callback turns it back on.
    CanBeClosedWithEsc = false;

    WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(
      Language.Get("DELETE_FILE_CONFIRMATION"),
      Language.Get("YES_CONFIRM"),
      Language.Get("CANCEL_CONFIRM"),
      DeleteFile,
      () => { CanBeClosedWithEsc = true; },
      0f,
      true
      ));
  }

  private void DeleteFile()
  {
    // The file on disk is the typed name plus ".wps" in the save directory, so "campaign_x"
    // deletes "campaign_x.wps".
    File.Delete(_path + _fileName + ".wps");
    _fileInfo.RemoveAt(_highlightedSave);
    _highlightedSave = -1;
    _inputField.text = string.Empty;

    LoadSaves();
  }

  private void ResumeButton()
  {
    CanBeClosedWithEsc = false;

    WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(
      Language.Get("LOAD_FILE_CONFIRMATION"),
      Language.Get("YES_CONFIRM"),
      Language.Get("CANCEL_CONFIRM"),
      () =>
      {
        LoadFile(_fileName);
        Toggle(false);
      },
      () => { CanBeClosedWithEsc = true; },
      0f,
      true
    ));
  }

  /// <summary>
  /// With a local human player in a game, the name is stored, the local player is marked
  /// disconnected, the server ends the match for every team, and the load waits for the main menu
  /// scene. Otherwise loading starts at once.
  /// </summary>
  public static void LoadFile(string fileName)
  {
    if (WarpartyPlayer.Local && WarpartyPlayer.Local.GetComponent<HumanPlayer>())
    {
      _fileName = fileName;
      MainMenuWindow.keepLoadingWindowOnOpen = true;
      // The handler is added before LeaveGame so that it is already in place when the scene change
      // happens.
      UnityEngine.SceneManagement.SceneManager.sceneLoaded += LoadGameOnSceneLoaded;

      WarpartyPlayer.Local.eCurrentVictoryState = WarpartyPlayer.VictoryState.VS_Disconnected;
      if (WarpartyPlayer.isServer)
      {
        foreach (WarpartyPlayer player in WarpartyPlayer.AllGamePlayers)
        {
          if (player.iTeamID != WarpartyPlayer.Local.iTeamID)
          {
            player.SetVictorious();
          }
          else player.HasBeenDefeated(true);
        }
      }
      WarpartyPlayer.Local.LeaveGame();
    }
    else
    {
      LevelCoroutineHelper.BeginCoroutine(LoadGame.LoadSaveDataFromBinFile(fileName, -1));
    }
  }

  /// <summary>
  /// Same flow as LoadFile, but for a numbered save slot instead of a named file.
  /// </summary>
  public static void LoadFileFromSaveslot(uint slot)
  {
    if (WarpartyPlayer.Local && WarpartyPlayer.Local.GetComponent<HumanPlayer>())
    {
      MainMenuWindow.keepLoadingWindowOnOpen = true;
      _saveSlot = slot;
      UnityEngine.SceneManagement.SceneManager.sceneLoaded += LoadSlotOnSceneLoaded;

      WarpartyPlayer.Local.eCurrentVictoryState = WarpartyPlayer.VictoryState.VS_Disconnected;
      if (WarpartyPlayer.isServer)
      {
        foreach (WarpartyPlayer player in WarpartyPlayer.AllGamePlayers)
        {
          if (player.iTeamID != WarpartyPlayer.Local.iTeamID)
          {
            player.SetVictorious();
          }
          else player.HasBeenDefeated(true);
        }
      }
      WarpartyPlayer.Local.LeaveGame();
    }
    else
    {
      LevelCoroutineHelper.BeginCoroutine(LoadGame.LoadDataFromSaveSlot(slot, -1));
    }
  }

  private static void LoadGameOnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
  {
    // Other scenes are ignored. The handler removes itself after it fires, so each request loads
    // only once.
    if (scene.name.ToLower() == "mainmenuscene")
    {
      //wait for scene fade in
      LevelCoroutineHelper.BeginCoroutine(LoadGame.LoadSaveDataFromBinFile(_fileName, 2f));

      UnityEngine.SceneManagement.SceneManager.sceneLoaded -= LoadGameOnSceneLoaded;
    }
  }


  private static void LoadSlotOnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
  {
    if (scene.name.ToLower() == "mainmenuscene")
    {
      //wait for scene fade in
      LevelCoroutineHelper.BeginCoroutine(LoadGame.LoadDataFromSaveSlot(_saveSlot, 2f));
      UnityEngine.SceneManagement.SceneManager.sceneLoaded -= LoadSlotOnSceneLoaded;
    }
  }

  /// <summary>
  /// An empty name does nothing; a name that matches a listed save asks before overwriting; a new
  /// name is saved at once.
  /// </summary>
  private void SaveGame()
  {
    bool _found = false;

    if (_inputField.text.Length > 0)
    {
      for (int i = 0; i < _fileButtons.Count && !_found; i++)
      {
        if (_fileButtons[i].transform.Find("Name").GetComponent<Text>().text.Equals(_inputField.text))
        {
          _found = true;
        }
      }

      if (_found)
      {
        CanBeClosedWithEsc = false;

        WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(
          Language.Get("OVERWRITE_FILE_CONFIRMATION"),
          Language.Get("YES_CONFIRM"),
          Language.Get("CANCEL_CONFIRM"),
          SaveFile,
          () => { CanBeClosedWithEsc = true; },
          0f,
          true
        ));
      }
      else
      {
        SaveFile();
      }
    }
  }
  private void SaveFile()
  {
    // global:: is needed because this class's own SaveGame method would otherwise hide the
    // SaveGame type.
    global::SaveGame.SaveCurrentGameToFile(_inputField.text);

    // Pressing Continue turns Esc closing back on and reloads the list, so a newly saved file
    // shows up in it.
    WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(Language.Get("FILE_SAVED"), Language.Get("CONTINUE"), () =>
    {
      CanBeClosedWithEsc = true;
      LoadSaves();
    }));
  }
}
