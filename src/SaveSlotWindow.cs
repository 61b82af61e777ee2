/*
 * Lists MAX_SAVE_FILES slots for either saving or loading. Open blocks input, activates the menu,
 * destroys a root "SaveLoadManager" object when opened outside the menu, makes sure the save
 * directory exists and starts LoadSaves. LoadSaves reads SaveSlotCollection.wps, rebuilds one
 * SaveSlot prefab per slot index under Content and highlights the first one. In save mode, each
 * slot's OnGameSaved reruns LoadSaves(true), so the list refreshes and a saved message appears.
 * Going back closes the window and opens either the main menu's single-player section or the pause
 * window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using static Data;
using static SaveGame;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SaveSlotWindow : UIWindow
{
    GameObject _windowroot;
    GameObject _backBtn;
    /// <summary>
    /// Index of the highlighted save; -1 means none, and Open resets it to -1.
    /// </summary>
    int _highlightedSave;
    List<FileInfo> _fileInfo = new List<FileInfo>();

    string _path;
    List<GameObject> _fileButtons = new List<GameObject>();
    public const int MAX_SAVE_FILES = 5;
    Transform _content;
    /// <summary>
    /// True when opened from the main menu. It decides where OnBack returns to and whether
    /// SaveLoadManager is destroyed.
    /// </summary>
    bool _inMenu;
    bool _saving;
    public static bool Opened;

    public SaveSlotWindow(bool isMenu, bool saving = false)
    {
        _saving = saving;
        _inMenu = isMenu;
        ShowHand = true;
        CanExitWithback = true;
        Open();
    }

    public override void Open()
    {
        base.Open();

        InputController.Instance.AllowInput = false;
        _windowroot = UIManager.Instance.ActivateMenu("SaveSlotWindow");
        if (!_inMenu)
        {
            // Searches only the root objects of the scene that holds the window, and destroys the
            // first one with that name.
            Scene levelScene = _windowroot.gameObject.scene;
            GameObject[] rootObjs = levelScene.GetRootGameObjects();
            for (int i = 0; i < rootObjs.Length; i++)
            {
                if (rootObjs[i].name == "SaveLoadManager")
                {
                    UnityEngine.Object.Destroy(rootObjs[i]);
                    break;
                }
            }
        }

        _content = _windowroot.transform.Find("Viewport").Find("Content");
        GetAllButtons();
        _path = SaveGame.SaveLocation;
        if(!Directory.Exists(_path))
            Directory.CreateDirectory(_path);
        
        LevelCoroutineHelper.BeginCoroutine(LoadSaves());

        _highlightedSave = -1;
    }

    /// <summary>
    /// Adds every child of Content except the one named "Padding" to _fileButtons.
    /// </summary>
    void GetAllButtons()
    {
        for(int i = 0; i < _content.childCount; i++)
        {
            if(_content.GetChild(i).name != "Padding")
            {
                GameObject go = _content.GetChild(i).gameObject;
                _fileButtons.Add(go);

            }
        }
    }

    public override void Close()
    {
        base.Close();
        InputController.Instance.AllowInput = true;
        _windowroot.SetActive(false);
    }


    public IEnumerator LoadSaves(bool ShowSaveSuccessfull = false)
    {
        WindowManager.Instance.OpenLoadingWindow(false, false);
        _fileInfo.Clear();
        // Collects the entries currently under Content so they can be removed before the list is
        // rebuilt. SetActive(false) hides them at once, because Destroy only takes effect at the
        // end of the frame.
        GetAllButtons();

        foreach (GameObject go in _fileButtons)
        {
            if (go != null)
            {
                go.SetActive(false);
                UnityEngine.Object.Destroy(go);
            }
        }
        _fileButtons.Clear();
        
        // Starts empty, so when the callback receives null every slot is shown as empty.
        Dictionary<uint, SaveSlotDescription> SaveSlotDEscriptions
            = new Dictionary<uint, SaveSlotDescription>();
        
        yield return LoadGame.LoadFromFile<SaveSlotCollection>("SaveSlotCollection.wps",
            saveSlotDescription =>
            {
                if (saveSlotDescription != null)
                {
                    SaveSlotDEscriptions = saveSlotDescription.saveSlotDescriptions;
                }
            });
        
        // Slot i counts as occupied only when the collection has key i. In that case its label is
        // the localized level name; otherwise it is EMPTY, and the entry is flagged empty.
        for (uint i = 0; i < MAX_SAVE_FILES; i++)
        {
            string mapname = Language.Get("EMPTY");
            string lastWriteTime = "--";

            if (SaveSlotDEscriptions.ContainsKey(i))
            {
                mapname = Language.Get(LevelSettings.GetLevelType(SaveSlotDEscriptions[i].MapId).nameCode);
            }


            // The prefab is instantiated under Content, and its scale is set back to 1 after
            // parenting.
            SaveSlot button = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/SaveSlot"), _content).GetComponent<SaveSlot>();          
            button.Init(i, mapname, lastWriteTime, !SaveSlotDEscriptions.ContainsKey(i), _saving ? SaveSlot.SaveSlotType.SAVE : SaveSlot.SaveSlotType.LOAD);
            
            if (_saving)
            {
                button.OnGameSaved = () =>
                {
                    LevelCoroutineHelper.BeginCoroutine( LoadSaves(true) );
                };
            }
            button.transform.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
            _fileButtons.Add(button.gameObject);
        }

        // The first slot is highlighted only when no secondary window is open, so focus is not
        // taken from a message box.
        if (WindowManager.Instance.isSecondaryWindowVisible == false && _fileButtons.Count > 0)
        {
            SetHighlightedGameObject(_windowroot, _fileButtons[0].gameObject);
        }
        

        if (ShowSaveSuccessfull)
        {
            WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(Language.Get("FILE_SAVED"), Language.Get("CONTINUE")));
        }

        // The loading window is closed last, after the list and any saved message are ready.
        WindowManager.Instance.CloseLoadingWindow(true);
    }
    
    /// <summary>
    /// Closes this window, then opens the window it came from: the main menu showing its
    /// single-player section, or the pause window.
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
        {
            WindowManager.Instance.OpenWindow(new PauseWindow());
        }
    }

    /// <summary>
    /// Blocks closing with Esc while the delete confirmation is shown; the cancel callback turns
    /// Esc closing back on.
    /// </summary>
    void DeleteButton()
    {
        CanBeClosedWithEsc = false;
        WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(Language.Get("DELETE_FILE_CONFIRMATION"), Language.Get("YES_CONFIRM"), Language.Get("CANCEL_CONFIRM"), DeleteFile, () =>
        {
            CanBeClosedWithEsc = true;
        }) );
    }

    /// <summary>
    /// Deletes the file named after the highlighted index, removes that entry from _fileInfo,
    /// clears the highlight and rebuilds the list.
    /// </summary>
    void DeleteFile()
    {
        File.Delete(_highlightedSave + ".wps");
        _fileInfo.RemoveAt(_highlightedSave);
        _highlightedSave = -1;
        LevelCoroutineHelper.BeginCoroutine(LoadSaves());
    }
}
