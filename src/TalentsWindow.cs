/*
 * Drives the local player's talent selection UI from the phase reported by the player's
 * TalentManager. The constructor finds the window parts and wires each talent button to
 * OnButtonPressed with its index: four chieftain talents, and up to three dropdown talents. On
 * each call, UpdateTalentWindow reads the phase: -1 hides the window, 0 shows the chieftain
 * selection and locks camera and input, and other phases use the dropdown behind a pulsing toggle
 * button. A button press completes the current phase with that talent's name and hides everything.
 * Restart keeps the camera locked until the next unlock.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TalentsWindow : UIWindow
{

    private GameObject _windowroot;
    private Transform _playerUI;
    private Button _talentsDropdownButton;
    /// <summary>
    /// True while the dropdown is open; it also stops the button pulse and gates dropdown
    /// refreshes.
    /// </summary>
    private bool _talentsWindowButtonPressed = false;
    private TalentManager _talentManager;

    private WarpartyPlayer _player;

    private Image _femaleChieftain;
    private Image _maleChieftain;

    private GameObject _background1;

    /// <summary>
    /// The last visibility Toggle applied, so that Toggle acts only on changes.
    /// </summary>
    bool _windowWasVisible;
    /// <summary>
    /// Set by Restart and cleared only by LockCamera(false); while it is set, each update locks the
    /// camera again.
    /// </summary>
    bool _restarting;

    GameObject _talentDropdownWindow; // This is the window that is dropped down when needed! 

    class TalentObject
    {
        public GameObject ParentObject;
        public string TalentFullName;

        public Image TalentImage;
        public TextMeshProUGUI TalentName;
        public TextMeshProUGUI TalentDesc;
        public Button TalentButton;
    }

    bool _chieftainSelectionDone;

    /// <summary>
    /// Filled in hierarchy order from objects whose name contains "talent_4"; index i is the one
    /// passed to OnButtonPressed.
    /// </summary>
    List<TalentObject> _fourTalents = new List<TalentObject>();
    float _minScale = 1.0f; // Minimum scale (smaller size)

    float _pulseSpeed = 0.5f; // Speed of the pulse animation

    List<TalentObject> _talentsInDropdown = new List<TalentObject>();


    public TalentsWindow()
    {
        _player = WarpartyPlayer.Local;
        _talentManager = _player.PlayerTalentManager;

        // The menu is fetched in its inactive state; Toggle later controls its visibility.
        _windowroot = UIManager.Instance.ActivateMenu("TalentsWindow", false);
        _background1 = _windowroot.transform.Find("Background1").gameObject;
        _background1.transform.Find("MikaTitle").GetComponent<TextMeshProUGUI>().text = Language.Get("CHIEFTAIN_MIKA_NAME");
        _background1.transform.Find("CharTitle").GetComponent<TextMeshProUGUI>().text = Language.Get("BADGUY_NAME");

        _talentDropdownWindow = _windowroot.transform.Find("TalentsWindowDropDown").Find("TalentDropdown").gameObject;
        // Every Button under the dropdown becomes one entry, in hierarchy order.
        Button[] dropDownButtons = _talentDropdownWindow.GetComponentsInChildren<Button>();


        // Load the Talents in the dropdown

        foreach (Button talentButtons in dropDownButtons)
        {

            _talentsInDropdown.Add(InitTalent(talentButtons.transform));
        }

        // Only the first three entries get a listener; any further buttons stay without one.
        for (int i = 0; i < _talentsInDropdown.Count; i++)
        {
            var index = i;
            _talentsInDropdown[i].TalentButton.onClick.RemoveAllListeners();

            switch (index)
            {
                case 0:
                    _talentsInDropdown[i].TalentButton.onClick.AddListener(() => OnButtonPressed(0));
                    break;
                case 1:
                    _talentsInDropdown[i].TalentButton.onClick.AddListener(() => OnButtonPressed(1));
                    break;
                case 2:
                    _talentsInDropdown[i].TalentButton.onClick.AddListener(() => OnButtonPressed(2));
                    break;
            }
        }

        _talentsDropdownButton = _talentDropdownWindow.transform.parent.Find("TalentDropdownButton").gameObject.GetComponent<Button>();
        _talentsDropdownButton.onClick.RemoveAllListeners();
        _talentsDropdownButton.onClick.AddListener(ToggleTalentDropdown);
        _talentsDropdownButton.gameObject.SetActive(false);
        _talentDropdownWindow.SetActive(false);


        // Passing true includes inactive objects, so hidden talent slots and chieftain images are
        // still found.
        Transform[] componentsInWindow = _windowroot.GetComponentsInChildren<Transform>(true);

        foreach (Transform t in componentsInWindow)
        {
            if (t.name.ToLower().Contains("talent_4"))
            {
                AddTalents(ref _fourTalents, t);
            }
            else if (t.name.ToLower().Equals("femalechieftain"))
            {
                _femaleChieftain = t.GetComponent<Image>();
            }
            else if (t.name.ToLower().Equals("malechieftain"))
            {
                _maleChieftain = t.GetComponent<Image>();
            }
        }

        // Each slot's button reports its position in the list; slots past the fourth only log
        // "default".
        for (int i = 0; i < _fourTalents.Count; i++)
        {
            var index = i;
            _fourTalents[i].TalentButton.onClick.RemoveAllListeners();

            switch (index)
            {
                case 0:
                    _fourTalents[i].TalentButton.onClick.AddListener(() => OnButtonPressed(0));
                    break;
                case 1:
                    _fourTalents[i].TalentButton.onClick.AddListener(() => OnButtonPressed(1));
                    break;
                case 2:
                    _fourTalents[i].TalentButton.onClick.AddListener(() => OnButtonPressed(2));
                    break;
                case 3:
                    _fourTalents[i].TalentButton.onClick.AddListener(() => OnButtonPressed(3));
                    break;
                default:
                    Debug.Log("default");
                    break;

            }
        }

        // The player HUD is kept so that it can be hidden during the chieftain choice.
        _playerUI = UIManager.Instance.ActivateMenu("PlayerUI", true).transform;
    }

    public override void Open()
    {
        base.Open();
        UIManager.Instance.ActivateMenu("TalentsWindow", true);

    }

    public override void Close()
    {
        base.Close();
        UIManager.Instance.ActivateMenu("TalentsWindow", false);
        
    }
    
    /// <summary>
    /// Unlike InitTalent, the button is the child "Select" rather than the slot itself; the name
    /// starts empty.
    /// </summary>
    void AddTalents(ref List<TalentObject> list, Transform child)
    {
        list.Add(new TalentObject
        {
            ParentObject = child.gameObject,
            TalentImage = child.Find("TalentImage").GetComponent<Image>(),
            TalentFullName = string.Empty,
            TalentName = child.Find("TalentName").GetComponent<TextMeshProUGUI>(),
            TalentDesc = child.Find("TalentDesc").GetComponent<TextMeshProUGUI>(),
            TalentButton = child.Find("Select").GetComponent<Button>()
        });
    }

    TalentObject InitTalent(Transform talentTransform)
    {

        return new TalentObject
        {
            ParentObject = talentTransform.gameObject,
            TalentImage = talentTransform.Find("TalentImage").GetComponent<Image>(),
            TalentFullName = string.Empty,
            TalentName = talentTransform.Find("TalentName").GetComponent<TextMeshProUGUI>(),
            TalentDesc = talentTransform.Find("TalentDesc").GetComponent<TextMeshProUGUI>(),
            TalentButton = talentTransform.GetComponent<Button>(),
        };
    }


    /// <summary>
    /// Unlocking also clears _restarting, which ends the forced lock started by Restart.
    /// </summary>
    void LockCamera(bool locked)
    {
        if(GameCamera.Instance != null) { GameCamera.Instance.LockCamera = locked; }
        if(!locked)                     { _restarting = false; }
        InputController.Instance.AllowInput = !locked;
    }

    void RefreshTalents(ref List<TalentObject> list, int phase)
    {
    }

    /// <summary>
    /// Phase -1 means nothing to choose, so the window hides. Phase 0 reopens the chieftain
    /// selection on every call while that phase lasts.
    /// </summary>
    private void SetPhase()
    {
        var phase = _talentManager.AtPhase();

        Toggle(phase != -1);

        if(phase == 0)
        {
            OpenChieftainSelection();
            RefreshTalents(ref _fourTalents, phase);
        }
        else
        {
            if(_talentsWindowButtonPressed)
            {
                RefreshTalents(ref _talentsInDropdown, phase);
            }
           
        }
    }

    /// <summary>
    /// Shows both chieftain images, the background and the four slots, hides the HUD, and blocks
    /// camera and input until a choice is made.
    /// </summary>
    private void OpenChieftainSelection()
    {
        _chieftainSelectionDone = false;
        // Enable things

        _maleChieftain.gameObject.SetActive(true);
        _femaleChieftain.gameObject.SetActive(true);
        _background1.SetActive(true);
        LockCamera(true);
        _playerUI.gameObject.SetActive(false);
        for (int i = 0; i < _fourTalents.Count; i++)
        {
            _fourTalents[i].ParentObject.SetActive(true);
        }
    }

    /// <summary>
    /// The phase decides which list the index refers to: 0 uses the four chieftain slots, and any
    /// other phase uses the dropdown entries.
    /// </summary>
    private void OnButtonPressed(int i)
    {

        if (_talentManager.AtPhase() == 0) // Choose Chieftain
        {
            _talentManager.CompletePhase(_talentManager.AtPhase(), _fourTalents[i].TalentFullName);
        }
        else // Other, so we use the 3-talents pick
        {
            _talentManager.CompletePhase(_talentManager.AtPhase(), _talentsInDropdown[i].TalentFullName);
        }

        // Only the first press after OpenChieftainSelection tears down the chieftain view and
        // gives back camera and input.
        if (!_chieftainSelectionDone)
        {
            _background1.SetActive(false);
            LockCamera(false);
            _playerUI.gameObject.SetActive(true);
            for (int j = 0; j < _fourTalents.Count; j++)
            {
                _fourTalents[j].ParentObject.SetActive(false);
            }

            _chieftainSelectionDone = true; // Flag that the user already selcted a Chieftain and does not neet to select another one
            _maleChieftain.transform.gameObject.SetActive(false);
            _femaleChieftain.transform.gameObject.SetActive(false);
        }

        _talentsWindowButtonPressed = false; // Set the tab button to close

        // Toggle may return early if the window already counts as hidden, so the dropdown and root
        // are also switched off directly below.
        Toggle(false);

        _talentDropdownWindow.SetActive(false); // Turn off the TalentDropdown
        _windowroot.SetActive(false);
    }

    private void ToggleTalentDropdown()
    {
        _talentsWindowButtonPressed = !_talentsWindowButtonPressed;
        _talentDropdownWindow.SetActive(_talentsWindowButtonPressed);
    }

    public void UpdateTalentWindow()
    {
        // In campaign mode the phase is not read, so only the pulse and restart lock run.
        if (!GameState.campaignMode)
            SetPhase();

        if (!_talentsWindowButtonPressed && _talentsDropdownButton.gameObject.activeSelf)
        {

            // Get the button's scale
            Vector3 currentScale = _talentsDropdownButton.transform.localScale;

            // Calculate the new scale using a ping-pong pattern
            float newScale = _minScale + Mathf.PingPong(Time.time * _pulseSpeed, 0.1f);
            currentScale.x = newScale;
            currentScale.y = newScale;

            // Apply the new scale to the button
            _talentsDropdownButton.transform.localScale = currentScale;
        }
        else
        {
            _talentsDropdownButton.transform.localScale = Vector3.one;
        }

        if (_restarting) LockCamera(true); // force lock
    }

    void Toggle(bool showWindow)
    {
        if (_windowWasVisible == showWindow) { return; }

        // While the loading window is visible, the root is hidden but _windowWasVisible is not
        // updated, so a later call tries again.
        if (WindowManager.Instance.IsLoadingWindowVisible)
        {
            _windowroot.SetActive(false);
            return;
        }

       
        _talentsWindowButtonPressed = false;
        _windowroot.SetActive(showWindow);
        if(_talentManager.AtPhase() == 0) //Choose Chieftain
        {
            _talentsDropdownButton.gameObject.SetActive(false);
            // This needs at least one chieftain slot; the first slot's button gets the highlight.
            SetHighlightedGameObject(_windowroot, _fourTalents[0].TalentButton.gameObject);
        }
        else
        {
            // Outside phase 0, the dropdown toggle button shows and hides with the window.
            _talentsDropdownButton.gameObject.SetActive(showWindow);
        }

        _windowWasVisible = showWindow;
    }

    public void Restart()
    {
        _talentsDropdownButton.gameObject.SetActive(false);
        _talentDropdownWindow.SetActive(false);
        _restarting = true;
    }
}
