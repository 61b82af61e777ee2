using UnityEngine;
using Rewired;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Linq;
using System.Threading;

public class ControlsPanel : UIWindow
{
    private GameObject menuRoot;
    private GameObject controlsPanel;
    private ScrollRect controlsScrollRect;
    private Slider _scrollSlider;
    private GameObject selectedButton;
    private Dropdown _commandFilter;
    private List<GameObject> _buttons = new List<GameObject>();
    private Selectable previousSelectable = null;
    public UnityEngine.UI.Button firstButtonInControlsScrollRect { get; private set; }
    public UnityEngine.UI.Button lastButtonInControlsScrollRect { get; private set; }
    private Dictionary<int, GameObject> _dividers = new Dictionary<int, GameObject>();
    private List<bool> _dividersOpened = new List<bool>();
    private int actionCounter;
    private int actionListLength;

    private Button backBtn;
    private Toggle gameTabToggle;

    private Toggle _commandsToggle;
    private Toggle _gameplayToggle;
    private Toggle _observerToggle;
    private Toggle _cameraToggle;
    private Toggle _controlGroupsToggle;
    private ControlsState currentPanelState = ControlsState.NONE;
    private static int _categoryNum;

    /// <summary>
    /// Tracks the Controls remapping panel.
    /// </summary>
    public ControlsPanel.RemapControlState remapControlState;

    /// <summary>
    /// This is the prototype for the key that is used to save/load 
    /// </summary>
    private const string playerPrefsBaseKey = "WarParty";

    private static Player player;

    /// <summary>
    /// Values are Rewired action category ids and are compared with InputAction.categoryId, so they
    /// must match the Rewired configuration. NONE is outside that range.
    /// </summary>
    private enum ControlsState
    {
        COMMANDS = 2,
        GAMEPLAY = 3,
        OBSERVER = 6,
        CAMERA = 4,
        CONTROL_GROUPS = 5,
        CONSOLE = 7,
        NONE = 999
    }

    /// <summary>
    /// The states the Controls remapping panel is in
    /// </summary>
    public enum RemapControlState
    {
        /// <summary>
        /// The window is open but the cursor/UI selectable is only hovering (not yet click) over a Controls panel UI selectable/
        /// </summary>
        Idle,

        /// <summary>
        /// This is for the anti-spam control for creating new keybindings.
        /// We want to ignore Input until all keys are up and then wait for a new key press
        /// This state says we are waiting until all keys are up and nothing is being pressed
        /// </summary>
        PreparingToWaitForInput,

        /// <summary>
        /// This state says all keys are up and nothing is pressed, we can now start waiting for a new key press to create a new keybinding
        /// </summary>
        WaitingForInput,

        /// <summary>
        /// This is the state that we poll for any keys pressed after a user initiates the key binding button set up process
        /// </summary>
        WaitingForConfirm,

        /// <summary>
        /// This state get called when a new key binding is saved.  The state means that we are waiting for the key binded to be released so we can transition from pressing a key vs
        /// continuing to press the key on accident, because if we dont wait for the release after the setup process, the polling loop will continually think we are pressing the key
        /// vs for example TAP then Hold
        /// </summary>
        ProcessingInput,

        /// <summary>
        /// This state is used to make sure ProcessingInput check only occurs for more than 1 frame
        /// </summary>
        ProcessingInput_WaitForUpdate,
    }

    /// <summary>
    /// The panel always works on Rewired player 0 and opens as soon as it is constructed.
    /// </summary>
    public ControlsPanel(Button backBtn, Button defaultBtn, Toggle gameTabToggle, List<Toggle> uiToggleList)
    {
        this.backBtn = backBtn;
        this.gameTabToggle = gameTabToggle;
        player = ReInput.players.GetPlayer(0);
        ShowHand = true;
        Open();
    }

    public override void Open()
    {
        menuRoot = UIManager.Instance.FindMenu("OptionsMenu");

        _commandFilter = UIManager.Instance.FindDropdown(menuRoot.transform, "CommandFilter");
        _commandFilter.ClearOptions();
        // The option order defines the dropdown values used by the faction filter: 0 General, 1
        // and 2 the first two factions, and 3 only when the third faction is enabled.
        List<Dropdown.OptionData> list = new List<Dropdown.OptionData>();
        list.Add(new Dropdown.OptionData(Language.Get("GENERAL")));
        list.Add(new Dropdown.OptionData(Language.Get("FACTION_MIKA_NAME")));
        list.Add(new Dropdown.OptionData(Language.Get("FACTION_CHAR_NAME")));
        if (Data.ActiveBuildType.SageEnabled)
        {
            list.Add(new Dropdown.OptionData(Language.Get("FACTION_SAGE_NAME")));
        }
        _commandFilter.AddOptions(list);
        _commandFilter.Hide();
        _commandFilter.onValueChanged.AddListener(delegate { FilterByFaction(); });

        controlsPanel = UIManager.Instance.FindImage(menuRoot.transform, "ControlsPanel").gameObject;
        controlsPanel.SetActive(true);
        controlsScrollRect = UIManager.Instance.FindScrollRect(menuRoot.transform, "ControlsScrollRect");
        _scrollSlider = UIManager.Instance.FindSlider(controlsScrollRect.transform, "ScrollSlider");

        ChangeState(RemapControlState.Idle);

        _commandsToggle = UIManager.Instance.FindToggle(menuRoot.transform, "Commands");
        _commandsToggle.onValueChanged.AddListener(delegate { OnUIToggleChanged(_commandsToggle, ControlsState.COMMANDS); });
        _gameplayToggle = UIManager.Instance.FindToggle(menuRoot.transform, "Gameplay");
        _gameplayToggle.onValueChanged.AddListener(delegate { OnUIToggleChanged(_gameplayToggle, ControlsState.GAMEPLAY); });
        _observerToggle = UIManager.Instance.FindToggle(menuRoot.transform, "Observer");
        _observerToggle.onValueChanged.AddListener(delegate { OnUIToggleChanged(_observerToggle, ControlsState.OBSERVER); });
        _cameraToggle = UIManager.Instance.FindToggle(menuRoot.transform, "Camera");
        _cameraToggle.onValueChanged.AddListener(delegate { OnUIToggleChanged(_cameraToggle, ControlsState.CAMERA); });
        _controlGroupsToggle = UIManager.Instance.FindToggle(menuRoot.transform, "ControlGroups");
        _controlGroupsToggle.onValueChanged.AddListener(delegate { OnUIToggleChanged(_controlGroupsToggle, ControlsState.CONTROL_GROUPS); });

        // Saved bindings are loaded before the rows are built, so the key labels show them.
        LoadAllMaps();
        CreateButtons();

        // If the toggle is already on, setting isOn raises no event, so the explicit call makes
        // sure the Commands rows are built either way. When the event does fire, this call returns
        // early.
        _commandsToggle.isOn = true;
        OnUIToggleChanged(_commandsToggle, ControlsState.COMMANDS);
    }

    private bool _ignoreMouseXAxisAssignment = true;
    private bool _ignoreMouseYAxisAssignment = true;
    private ControllerPollingInfo firstModifierKeyInfo = new ControllerPollingInfo();

    private void CleanScrollRectContent()
    {
        // Destroy takes effect at the end of the frame, so the old rows remain children of the
        // content until then.
        foreach (Transform childTF in controlsScrollRect.content)
        {
            GameObject.Destroy(childTF.gameObject);
        }
    }

    private OptionsWindow _optionsWindow;
    /// <summary>
    /// Must run after Open, because it reads the first and last rows set while the buttons are
    /// built.
    /// </summary>
    public void DoExplicitNavigation(ref Navigation backBtnNavigation, Button defaultBtn, List<Toggle> uiToggleList, OptionsWindow optionsWindow)
    {
        //Adding navigation using code for new/dynamic elements
        //This could also be done manually in the editor, but this is easier and just as good
        //We add navigation for backBtn and defaultBtn at the same time
        for (int i = 0; i < uiToggleList.Count; i++)
        {
            Navigation navigation = uiToggleList[i].navigation;
            navigation.selectOnRight = firstButtonInControlsScrollRect;
            uiToggleList[i].navigation = navigation;
        }
        backBtnNavigation.selectOnUp = lastButtonInControlsScrollRect;
        backBtnNavigation.selectOnLeft = defaultBtn;

        //Adding OnRestoreDefaultControls as a listener to the default button
        _optionsWindow = optionsWindow;
        defaultBtn.onClick.AddListener(()=>OnRestoreDefaultControlsConfirmation());
        defaultBtn.onClick.AddListener(() => _optionsWindow.SetMessageWindow(true));
    }

    private void OnRestoreDefaultControlsConfirmation()
    {
        MessageWindow windowConfirm = new MessageWindow(Language.Get("RESTORE_DEFAULT_CONTROLS_CONFIRMATION"),
            Language.Get("YES_CONFIRM"),
            Language.Get("CANCEL_CONFIRM"),
            OnRestoreDefaultControls,//The method to fire when you confirm your choice
            () => { _optionsWindow.SetMessageWindow(false); WindowManager.Instance.CloseSecondaryWindow(); },//The method to fire when you decide to change your mind
            0,
            true);
        WindowManager.Instance.OpenSecondaryWindow(windowConfirm);
    }

    private bool restoreDefaultWaitForInput;
    private int restoreDefaultFrameCount;
    private Thread _thread;
    private void OnRestoreDefaultControls()
    {
        WindowManager.Instance.CloseSecondaryWindow();
        _optionsWindow.SetMessageWindow(false);
        // Resets keyboard and mouse only. The save that follows overwrites the stored bindings
        // with these defaults.
        player.controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
        player.controllers.maps.LoadDefaultMaps(ControllerType.Mouse);
        SaveAndLoadAllMaps();
        CreateButtons(false);

        //Because of an explicit navigation bug with changing parent transforms, we need to do the following:
        restoreDefaultWaitForInput = true;
        // Update turns ensure-visible back on only after a button press on a later frame.
        controlsScrollRect.GetComponent<ScrollRectEnsureVisible>().enabled = false;
        restoreDefaultFrameCount = Time.frameCount;
    }

    private void CreateButtons(bool newDividers = true)
    {
        float yPos = -5;
        float yPosForSubCatagory = -5;

        actionListLength = ReInput.mapping.UserAssignableActions.Count();

        foreach (InputAction action in ReInput.mapping.UserAssignableActions)
        {
            int i;
            // Every user-assignable action's descriptive name must begin with an integer before
            // '-'. That number sets the row order.
            bool isActioInt = int.TryParse(action.descriptiveName.Split('-')[0], out i);

            if (!isActioInt)
            {
                Debug.LogWarning("Descriptive name for action needs to be an int for ordering: " + action.name);
                // Returns before anything is cleared, so the panel keeps its previous rows when a
                // name fails this check.
                return;
            }
        }

        if (newDividers)
        {
            _dividersOpened.Clear();
        }
        _dividers.Clear();
        _buttons.Clear();

        CleanScrollRectContent();

        // Convert.ToInt16 throws an OverflowException above 32767, so order numbers must stay in
        // the 16-bit range even though the check above accepts any int.
        List<InputAction> orderedActions = ReInput.mapping.UserAssignableActions.OrderBy(a => Convert.ToInt16(a.descriptiveName.Split('-')[0])).ToList();

        int totalActions = 0;

        int dividerCount = 0;
        for (actionCounter = 0; actionCounter < ReInput.mapping.UserAssignableActions.Count(); actionCounter++)
        {
            InputAction action = orderedActions.ElementAt(actionCounter);

            // Console actions are never listed.
            if (action.categoryId == (int)ControlsState.CONSOLE)
            {
                continue;
            }
          

            // _categoryNum holds the selected tab's ControlsState value, so only actions whose
            // Rewired category id equals it are built.
            if (action.categoryId == _categoryNum)
            {
                // Every category other than Commands and Gameplay ignores the faction dropdown.
                if (action.categoryId != (int)ControlsState.COMMANDS && action.categoryId != (int)ControlsState.GAMEPLAY)
                {

                    // An action whose name contains '*' is a divider heading, not a bindable row.
                    // The language key is the name without its first character, in upper case; for
                    // example, "*Movement" gives "MOVEMENT".
                    if (action.name.Contains("*"))
                    {
                        GameObject divider =
                             GameObject.Instantiate(Resources.Load("Prefabs/UI/ControlsDivider"), new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                        RectTransform dividerRT = (RectTransform)divider.transform;
                        // Remove(0, 1) assumes the '*' is the first character of the name.
                        divider.transform.Find("Heading").GetComponent<Text>().text = Language.Get(action.name.Remove(0, 1).ToUpper());

                        dividerCount += 1;

                        if (newDividers)
                        {
                            _dividersOpened.Add(true);
                        }

                        // Captured per divider so that each click handler toggles its own slot.
                        // _dividers keys are 1-based, while _dividersOpened indexes are 0-based.
                        int numberToCheckIfOpened = dividerCount - 1;

                        divider.transform.Find("Button").GetComponent<Button>().onClick.AddListener(() => OnDividerClicked(numberToCheckIfOpened));

                        _dividers.Add(dividerCount, divider);

                        // With newDividers false, the open flags are reused by position, so the
                        // dividers must come in the same count and order as when the flags were
                        // created.
                        if (_dividersOpened[dividerCount - 1] == true)
                        {
                            divider.transform.Find("Arrow").rotation = new Quaternion(0, 0, 0, 0);
                        }
                        else
                        {
                            divider.transform.Find("Arrow").rotation = new Quaternion(0, 0, 90, 90);
                        }

                        divider.transform.SetParent(controlsScrollRect.content);
                        dividerRT.localScale = new Vector3(1, 1, 1);
                        dividerRT.SetWidth(490);
                        dividerRT.localPosition = new Vector3(20, yPos, 0);
                        // Each divider moves the running top position down by 50 and restarts the
                        // row offset inside its Buttons child at -5.
                        yPos += -50;
                        yPosForSubCatagory = -5;
                    }

                    else if (dividerCount == 0 || (dividerCount > 0 && _dividersOpened[dividerCount - 1] == true))
                    {
                        // Rows before the first divider are always shown. Rows after a divider are
                        // shown only while that divider is open.
                        if (action.type == InputActionType.Axis)
                        {
                            CreateButton(controlsScrollRect.content, action, AxisRange.Positive, ref yPos, ref yPosForSubCatagory, true, dividerCount);
                            totalActions += 1;
                            CreateButton(controlsScrollRect.content, action, AxisRange.Negative, ref yPos, ref yPosForSubCatagory, true, dividerCount);
                            totalActions += 1;
                        }
                        else if (action.type == InputActionType.Button)
                        {
                            CreateButton(controlsScrollRect.content, action, AxisRange.Positive, ref yPos, ref yPosForSubCatagory, false, dividerCount);
                            totalActions += 1;
                        }
                    }
                }

                else
                {

                    if (action.name.Contains("*"))
                    {
                        // Dropdown value 0 (General) shows only actions naming no faction, and
                        // values 1 to 3 show the matching faction. The option order in Open must
                        // stay in step with these values.
                        if (_commandFilter.value == 0 && !(action.name.Contains("Mika")) && !(action.name.Contains("Char"))
                          && !(action.name.Contains("Sage")))
                        {
                            GameObject divider =
                                 GameObject.Instantiate(Resources.Load("Prefabs/UI/ControlsDivider"), new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                            RectTransform dividerRT = (RectTransform)divider.transform;

                            divider.transform.Find("Heading").GetComponent<Text>().text = Language.Get(action.name.Remove(0, 1).ToUpper());

                            dividerCount += 1;

                            if (newDividers)
                            {
                                _dividersOpened.Add(true);
                            }

                            int numberToCheckIfOpened = dividerCount - 1;

                            divider.transform.Find("Button").GetComponent<Button>().onClick.AddListener(() => OnDividerClicked(numberToCheckIfOpened));

                            _dividers.Add(dividerCount, divider);

                            if (_dividersOpened[dividerCount - 1] == true)
                            {
                                divider.transform.Find("Arrow").rotation = new Quaternion(0, 0, 0, 0);
                            }
                            else
                            {
                                divider.transform.Find("Arrow").rotation = new Quaternion(0, 0, 90, 90);
                            }

                            divider.transform.SetParent(controlsScrollRect.content);
                            dividerRT.localScale = new Vector3(1, 1, 1);
                            dividerRT.SetWidth(490);
                            dividerRT.localPosition = new Vector3(20, yPos, 0);
                            yPos += -50;
                            yPosForSubCatagory = -5;
                        }
                        else if (action.name.Contains("Mika") && _commandFilter.value == 1)
                        {
                            GameObject divider =
                                 GameObject.Instantiate(Resources.Load("Prefabs/UI/ControlsDivider"), new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                            RectTransform dividerRT = (RectTransform)divider.transform;

                            divider.transform.Find("Heading").GetComponent<Text>().text = Language.Get(action.name.Remove(0, 1).ToUpper());

                            dividerCount += 1;

                            if (newDividers)
                            {
                                _dividersOpened.Add(true);
                            }

                            int numberToCheckIfOpened = dividerCount - 1;

                            divider.transform.Find("Button").GetComponent<Button>().onClick.AddListener(() => OnDividerClicked(numberToCheckIfOpened));

                            _dividers.Add(dividerCount, divider);

                            if (_dividersOpened[dividerCount - 1] == true)
                            {
                                divider.transform.Find("Arrow").rotation = new Quaternion(0, 0, 0, 0);
                            }
                            else
                            {
                                divider.transform.Find("Arrow").rotation = new Quaternion(0, 0, 90, 90);
                            }

                            divider.transform.SetParent(controlsScrollRect.content);
                            dividerRT.localScale = new Vector3(1, 1, 1);
                            dividerRT.SetWidth(490);
                            dividerRT.localPosition = new Vector3(20, yPos, 0);
                            yPos += -50;
                            yPosForSubCatagory = -5;
                        }
                        else if (action.name.Contains("Char") && _commandFilter.value == 2)
                        {
                            GameObject divider =
                                 GameObject.Instantiate(Resources.Load("Prefabs/UI/ControlsDivider"), new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                            RectTransform dividerRT = (RectTransform)divider.transform;
                            divider.transform.Find("Heading").GetComponent<Text>().text = Language.Get(action.name.Remove(0, 1).ToUpper());

                            dividerCount += 1;

                            if (newDividers)
                            {
                                _dividersOpened.Add(true);
                            }

                            int numberToCheckIfOpened = dividerCount - 1;

                            divider.transform.Find("Button").GetComponent<Button>().onClick.AddListener(() => OnDividerClicked(numberToCheckIfOpened));

                            _dividers.Add(dividerCount, divider);

                            if (_dividersOpened[dividerCount - 1] == true)
                            {
                                divider.transform.Find("Arrow").rotation = new Quaternion(0, 0, 0, 0);
                            }
                            else
                            {
                                divider.transform.Find("Arrow").rotation = new Quaternion(0, 0, 90, 90);
                            }

                            divider.transform.SetParent(controlsScrollRect.content);
                            dividerRT.localScale = new Vector3(1, 1, 1);
                            dividerRT.SetWidth(490);
                            dividerRT.localPosition = new Vector3(20, yPos, 0);
                            yPos += -50;
                            yPosForSubCatagory = -5;
                        }
                        else if (action.name.Contains("Sage") && _commandFilter.value == 3)
                        {
                            GameObject divider =
                                 GameObject.Instantiate(Resources.Load("Prefabs/UI/ControlsDivider"), new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                            RectTransform dividerRT = (RectTransform)divider.transform;
                            divider.transform.Find("Heading").GetComponent<Text>().text = Language.Get(action.name.Remove(0, 1).ToUpper());

                            dividerCount += 1;

                            if (newDividers)
                            {
                                _dividersOpened.Add(true);
                            }

                            int numberToCheckIfOpened = dividerCount - 1;

                            divider.transform.Find("Button").GetComponent<Button>().onClick.AddListener(() => OnDividerClicked(numberToCheckIfOpened));

                            _dividers.Add(dividerCount, divider);

                            if (_dividersOpened[dividerCount - 1] == true)
                            {
                                divider.transform.Find("Arrow").rotation = new Quaternion(0, 0, 0, 0);
                            }
                            else
                            {
                                divider.transform.Find("Arrow").rotation = new Quaternion(0, 0, 90, 90);
                            }

                            divider.transform.SetParent(controlsScrollRect.content);
                            dividerRT.localScale = new Vector3(1, 1, 1);
                            dividerRT.SetWidth(490);
                            dividerRT.localPosition = new Vector3(20, yPos, 0);
                            yPos += -50;
                            yPosForSubCatagory = -5;
                        }
                    }

                    else
                    {
                        if (_commandFilter.value == 0 && !(action.name.Contains("Mika")) && !(action.name.Contains("Char")) 
                            && !(action.name.Contains("Sage")))
                        {
                            if (dividerCount == 0 || (dividerCount > 0 && _dividersOpened[dividerCount - 1] == true))
                            {
                                if (action.type == InputActionType.Axis)
                                {
                                    CreateButton(controlsScrollRect.content, action, AxisRange.Positive, ref yPos, ref yPosForSubCatagory, true, dividerCount);
                                    totalActions += 1;
                                    CreateButton(controlsScrollRect.content, action, AxisRange.Negative, ref yPos, ref yPosForSubCatagory, true, dividerCount);
                                    totalActions += 1;
                                }
                                else if (action.type == InputActionType.Button)
                                {
                                    CreateButton(controlsScrollRect.content, action, AxisRange.Positive, ref yPos, ref yPosForSubCatagory, false, dividerCount);
                                    totalActions += 1;
                                }
                            }
                        }
                        else if (action.name.Contains("Mika") && _commandFilter.value == 1)
                        {
                            if (dividerCount == 0 || (dividerCount > 0 && _dividersOpened[dividerCount - 1] == true))
                            {
                                if (action.type == InputActionType.Axis)
                                {
                                    CreateButton(controlsScrollRect.content, action, AxisRange.Positive, ref yPos, ref yPosForSubCatagory, true, dividerCount);
                                    totalActions += 1;
                                    CreateButton(controlsScrollRect.content, action, AxisRange.Negative, ref yPos, ref yPosForSubCatagory, true, dividerCount);
                                    totalActions += 1;
                                }
                                else if (action.type == InputActionType.Button)
                                {
                                    CreateButton(controlsScrollRect.content, action, AxisRange.Positive, ref yPos, ref yPosForSubCatagory, false, dividerCount);
                                    totalActions += 1;
                                }
                            }
                        }
                        else if (action.name.Contains("Char") && _commandFilter.value == 2)
                        {
                            if (dividerCount == 0 || (dividerCount > 0 && _dividersOpened[dividerCount - 1] == true))
                            {
                                if (action.type == InputActionType.Axis)
                                {
                                    CreateButton(controlsScrollRect.content, action, AxisRange.Positive, ref yPos, ref yPosForSubCatagory, true, dividerCount);
                                    totalActions += 1;
                                    CreateButton(controlsScrollRect.content, action, AxisRange.Negative, ref yPos, ref yPosForSubCatagory, true, dividerCount);
                                    totalActions += 1;
                                }
                                else if (action.type == InputActionType.Button)
                                {
                                    CreateButton(controlsScrollRect.content, action, AxisRange.Positive, ref yPos, ref yPosForSubCatagory, false, dividerCount);
                                    totalActions += 1;
                                }
                            }
                        }
                        else if (action.name.Contains("Sage") && _commandFilter.value == 3)
                        {
                            if (dividerCount == 0 || (dividerCount > 0 && _dividersOpened[dividerCount - 1] == true))
                            {
                                if (action.type == InputActionType.Axis)
                                {
                                    CreateButton(controlsScrollRect.content, action, AxisRange.Positive, ref yPos, ref yPosForSubCatagory, true, dividerCount);
                                    totalActions += 1;
                                    CreateButton(controlsScrollRect.content, action, AxisRange.Negative, ref yPos, ref yPosForSubCatagory, true, dividerCount);
                                    totalActions += 1;
                                }
                                else if (action.type == InputActionType.Button)
                                {
                                    CreateButton(controlsScrollRect.content, action, AxisRange.Positive, ref yPos, ref yPosForSubCatagory, false, dividerCount);
                                    totalActions += 1;
                                }
                            }
                        }
                    }
                }
            }
        }

        // Content height is the total distance moved down. For example, two dividers with three
        // rows each give 5 + 50 + 180 + 50 + 180 = 465.
        controlsScrollRect.content.sizeDelta = new Vector2(controlsScrollRect.content.sizeDelta.x, -yPos);

        // Axis actions add two rows, one for each direction, so the slider appears from seven rows
        // upward.
        if (totalActions < 7)
        {
            _scrollSlider.gameObject.SetActive(false);
        }
        else
        {
            _scrollSlider.gameObject.SetActive(true);
        }
    }

    private void CreateButton(Transform parent, InputAction action, AxisRange axisRange,
        ref float yPos, ref float yPosForSubCatagory, bool isAxis, int dividerNumber, GameObject oldButton = null)
    {
        GameObject buttonGO = null;
        if (oldButton)
        {
            buttonGO = oldButton;
        }
        else
        {
            
            buttonGO =
                GameObject.Instantiate(Resources.Load("Prefabs/UI/Key"), new Vector3(0, 0, 0), Quaternion.identity) as
                    GameObject;
            _buttons.Add(buttonGO);
        }

        buttonGO.SetActive(true);
        if (_dividers.Count > 0)
        {
            // When any divider exists, the row goes under the current divider's Buttons child and
            // is positioned relative to that divider.
            buttonGO.transform.SetParent(_dividers[dividerNumber].transform.Find("Buttons"));
        }
        else
        {
            buttonGO.transform.SetParent(controlsScrollRect.content);
        }

        RectTransform buttonRT = (RectTransform)buttonGO.transform;
        buttonRT.localScale = new Vector3(1, 1, 1);
        buttonRT.SetWidth(550);
        buttonRT.localPosition = new Vector3(0, yPosForSubCatagory, 0);

        GameObject commandTextGO = buttonGO.transform.Find("CommandText").gameObject;
        Text commandText = commandTextGO.GetComponent<Text>();

        GameObject keyBtnGO = buttonGO.transform.Find("KeyBtn").gameObject;

		keyBtnGO.AddComponent<ClickSoundHelper>();

        GameObject currentKeyTextGO = keyBtnGO.transform.Find("KeyText").gameObject;
        Text currentKeyText = currentKeyTextGO.GetComponent<Text>();
       
        GameObject assignTextGO = keyBtnGO.transform.Find("AssignNewButtonText").gameObject;

        commandText.text = string.Empty;
        currentKeyText.text = string.Empty;
        assignTextGO.SetActive(false);

        if (isAxis)
        {
            switch (axisRange)
            {
                case AxisRange.Full:
                    // Row names double as language keys, so renaming a Rewired action changes
                    // which text entry is looked up.
                    buttonGO.name = !(action.name != string.Empty) ? action.descriptiveName : action.name;
                    break;
                case AxisRange.Positive:
                    // An axis without a direction name falls back to the action name with " +" or
                    // " -" appended.
                    buttonGO.name = string.IsNullOrEmpty(action.positiveDescriptiveName) ? action.name + " +" : action.positiveDescriptiveName;
                    break;
                case AxisRange.Negative:
                    buttonGO.name = string.IsNullOrEmpty(action.negativeDescriptiveName) ? action.name + " -" : action.negativeDescriptiveName;
                    break;
            }
        }
        else
        {
            buttonGO.name = !(action.name != string.Empty) ? action.descriptiveName : action.name;
        }

        //Sets the text of the button to be the translated version dependent on the language
        UITranslatable translatable = commandTextGO.GetComponent<UITranslatable>();
        // For example, "Select All" becomes the key "SELECT_ALL".
        string actionLangKey = buttonGO.name;
        actionLangKey = actionLangKey.Replace(" ", "_");
        actionLangKey = actionLangKey.ToUpper();
        translatable.languageID = actionLangKey;
        translatable.UpdateText(Data.UISettings.AllInterfaceInUppercase);

        // actionCounter indexes the whole sorted list, including hidden and Console actions. First
        // and last are therefore set only when the row belongs to the first or last action of that
        // list.
        if (actionCounter == 0)
        {
            firstButtonInControlsScrollRect = keyBtnGO.GetComponent<RightClickableButton>();
        }

        //Adding navigation using code for new/dynamic elements
        //This could also be done manually in the editor, but this is easier and just as good;
        Navigation newBtnNavigation = keyBtnGO.GetComponent<RightClickableButton>().navigation;
        newBtnNavigation.mode = Navigation.Mode.Explicit;

        // Links each new row with the one built before it, so up and down navigation follows the
        // build order.
        if (previousSelectable != null)
        {
            newBtnNavigation.selectOnUp = previousSelectable;
            Navigation previousSelectableNavigation = previousSelectable.GetComponent<RightClickableButton>().navigation;
            previousSelectableNavigation.selectOnDown = keyBtnGO.GetComponent<Selectable>();
            previousSelectable.GetComponent<RightClickableButton>().navigation = previousSelectableNavigation;
        }

        if (actionCounter == (actionListLength - 1))
        {
            newBtnNavigation.selectOnDown = backBtn;
            lastButtonInControlsScrollRect = keyBtnGO.GetComponent<RightClickableButton>();
        }

        newBtnNavigation.selectOnLeft = gameTabToggle;
        keyBtnGO.GetComponent<RightClickableButton>().navigation = newBtnNavigation;
        //End of explicit navigation code, see also remap(and not so much rebind)

        //Keep track of the last selectable so we can have proper explicit navigation on new buttons
        previousSelectable = keyBtnGO.GetComponent<Selectable>();

        // Clears the old handler first, because a reused row would otherwise carry its old action
        // as well.
        keyBtnGO.GetComponent<RightClickableButton>().onClick.RemoveAllListeners();
        keyBtnGO.GetComponent<RightClickableButton>().onClick.AddListener(() => OnButtonClicked(keyBtnGO, axisRange, action.id));

        foreach (ControllerMap map in player.controllers.maps.GetAllMaps())
        {
            //Sets the mouse/keyboard binding/button text
            foreach (ActionElementMap aem in map.ElementMapsWithAction(action.id))
            {
                if (aem.actionId == action.id)
                {
                    if (isAxis)
                    {
                        // Matches the element's contribution to the row's direction by enum name,
                        // so the positive row shows only the positive binding.
                        if (aem.axisContribution.ToString() == axisRange.ToString())
                        {
                            if ((map.controllerType == ControllerType.Mouse) || (map.controllerType == ControllerType.Keyboard))
                            {
                                // A "None" element is shown as an empty key label.
                                if (aem.elementIdentifierName == "None")
                                {
                                    currentKeyText.text = string.Empty;
                                }
                                else
                                {
                                    currentKeyText.text = aem.elementIdentifierName;
                                }

                                break;
                            }
                        }
                    }
                    else
                    {
                        if ((map.controllerType == ControllerType.Mouse) || (map.controllerType == ControllerType.Keyboard))
                        {
                            if (aem.elementIdentifierName == "None")
                            {
                                currentKeyText.text = string.Empty;
                            }
                            else
                            {
                                currentKeyText.text = aem.elementIdentifierName;
                            }

                            break;
                        }
                    }
                }
            }
        }

        yPos += -60;
        yPosForSubCatagory += -60;
    }

    public void OnButtonClicked(GameObject keyBtnGO, AxisRange axisRange, int actionId)
    {
        // Any phase of the right button counts, so a right click is seen on whichever frame the
        // click event arrives.
        bool rightClick = Input.GetMouseButtonDown(1) || Input.GetMouseButton(1) || Input.GetMouseButtonUp(1);

        if (remapControlState == RemapControlState.Idle)
        {
            GameObject currentKeyTextGO = keyBtnGO.transform.Find("KeyText").gameObject;
            currentKeyTextGO.SetActive(false);

            GameObject assignTextGO = keyBtnGO.transform.Find("AssignNewButtonText").gameObject;
            assignTextGO.SetActive(true);

            //Deactivate the Button until key polling completes
            keyBtnGO.GetComponent<Button>().interactable = false;

            //Store the button GO for later when we need to highlight it again in Update
            this.selectedButton = keyBtnGO;

            if (player == null)
                return;

            InputAction action = ReInput.mapping.GetAction(actionId);

            if (action == null)
            {
                return;
            }

            string description;
            if (action.type == InputActionType.Button)
            {
                description = action.descriptiveName;
            }
            else if (action.type == InputActionType.Axis)
            {
                switch (axisRange)
                {
                    case AxisRange.Full:
                        description = action.descriptiveName;
                        break;

                    case AxisRange.Positive:
                        description = string.IsNullOrEmpty(action.positiveDescriptiveName) ? action.descriptiveName + " +" : action.positiveDescriptiveName;
                        break;

                    case AxisRange.Negative:
                        description = string.IsNullOrEmpty(action.negativeDescriptiveName) ? action.descriptiveName + " -" : action.negativeDescriptiveName;
                        break;

                    default:
                        return;
                }
            }
            else
            {
                return;
            }

            // Placeholder mapping. Only the description is carried into
            // ReplaceElementForController, which rebuilds the rest once a key is polled.
            pendingInputMapping = new InputMapping(description, AxisRange.Positive, 0, null, null, ControllerType.Custom, 0);
            this.axisRange = axisRange;
            this.actionId = actionId;

            // Scrolling and UI navigation are stopped during capture so that arrow and navigation
            // keys are bound instead of moving the selection. Update turns them back on.
            controlsScrollRect.vertical = false;
            EventSystem.current.sendNavigationEvents = false;

            //Start Polling
            ChangeState(RemapControlState.PreparingToWaitForInput);
        }

        if (rightClick && (remapControlState == RemapControlState.PreparingToWaitForInput))
        {
            // Right click during capture is passed on as an empty keyboard poll, which
            // ReplaceElementForController handles as a reset.
            ReplaceElementForController(new ControllerPollingInfo(), ReInput.controllers.Keyboard);
        }
    }

    public void OnDividerClicked(int dividerNum)
    {
        controlsScrollRect.GetComponent<ScrollRect>().enabled = false;
        // Rebuilds with newDividers false so that every other divider keeps its open state.
        _dividersOpened[dividerNum] = !_dividersOpened[dividerNum];
        CreateButtons(false);
        controlsScrollRect.GetComponent<ScrollRect>().enabled = true;
    }

    public override void Update()
    {
        if (remapControlState == RemapControlState.ProcessingInput_WaitForUpdate)
        {
            // Waits a further 10 frames after the key is released before the row becomes usable
            // again. For example, a release seen at frame 100 re-enables the row at frame 111.
            if (Time.frameCount > frameCountProcessingInput + 10)//after 10 frames, stop checking
            {
                if (selectedButton != null)
                {
                    GameObject assignTextGO = selectedButton.transform.Find("AssignNewButtonText").gameObject;
                    assignTextGO.SetActive(false);

                    GameObject currentKeyTextGO = selectedButton.transform.Find("KeyText").gameObject;
                    currentKeyTextGO.SetActive(true);

                    selectedButton.GetComponent<Button>().interactable = true;
                    //Highlight the selected button again
                    SetHighlightedGameObject(menuRoot, selectedButton);
                }

                controlsScrollRect.vertical = true;
                EventSystem.current.sendNavigationEvents = true;
                ChangeState(RemapControlState.Idle);
            }
        }


        #region Scroll ensure-visible by last active controller

        //IF YOU BREAK THIS/THE BUTTON-SETUP-PROCESSING STATES. YOU WILL DESTROY REWIRED CONTROLLER PROCESSING SYSTEM
        //CAUTION IS ADVISED WHEN/IF MODIFYING THIS CODE.

        //WE have to 'switch out' the controller map before Input controllers can take over to check for new key bindings, which will bind values to buttons in the UI.
        Controller lastController = ReInput.controllers.GetLastActiveController();
        if (lastController != null)
        {
            if (restoreDefaultWaitForInput == false)
            {
                // The scroll view follows the selected row only when the last input came from
                // something other than the mouse.
                controlsScrollRect.GetComponent<ScrollRectEnsureVisible>().enabled = !(ReInput.controllers.GetLastActiveController().type == ControllerType.Mouse);
            }
            else
            {
                // After a restore, ensure-visible stays off until a button is pressed on a later
                // frame than the restore.
                if (((Time.frameCount > restoreDefaultFrameCount)) && (ReInput.controllers.GetAnyButtonDown() == true))
                {
                    restoreDefaultWaitForInput = false;
                }
            }
        }
        #endregion

        // The click that started the capture is usually still down, so polling begins only once
        // every button is up.
        if ((remapControlState == RemapControlState.PreparingToWaitForInput) && (ReInput.controllers.GetAnyButton() == false))
        {
            //All inputs are up, we can start polling without worrying about accidentally finding a 'prior' button down that just needs to be released
            ChangeState(RemapControlState.WaitingForInput);
        }

        if (remapControlState == RemapControlState.WaitingForInput)
        {
            //Poll for input
            PollForInputs();
        }

        //Some inputs need to be held, however we do not need to hold them when this binding is saved. Wait for them to release so the input system does not think we have a button stuck down
        if (remapControlState == RemapControlState.ProcessingInput)
        {
            // The state leaves ProcessingInput only once the player no longer reads the action as
            // held. This keeps the key just pressed from acting as a live input.
            if (player.GetButton(actionId) == false)
            {
                ChangeState(RemapControlState.ProcessingInput_WaitForUpdate);
                frameCountProcessingInput = Time.frameCount;
            }
        }
    }

    public override void FixedUpdate()
    {
    }

    public override void Close()
    {
       // Saving on close keeps any edits made in the panel, even when no separate save is made.
       SaveAndLoadAllMaps();
        CleanScrollRectContent();
        controlsPanel.SetActive(false);
        _commandFilter.onValueChanged.RemoveAllListeners();
    }

    private void PollForInputs()
    {
        if (player == null)
            return;
        
        KeyboardPolling();

        if (player.controllers.hasMouse)
            MousePolling();
    }

    private int frameCountProcessingInput;
    private int actionId;
    private InputMapping pendingInputMapping;
    private AxisRange axisRange;

    private void KeyboardPolling()
    {
        // Stays null until a row has been clicked, so no polling happens before then.
        if (pendingInputMapping == null)
        {
            return;
        }

        ControllerPollingInfo pollingInfo;
        ModifierKeyFlags modifierFlags;
        bool modifierKeyPressed;
        string pressedModifierKeyLabel;
        PollKeyboardForAssignment(out pollingInfo, out modifierKeyPressed, out modifierFlags, out pressedModifierKeyLabel);
        if (!pollingInfo.success)
        {
            return;
        }

        if (pollingInfo.controllerType != ControllerType.Keyboard)
        {
            return;
        }

        ReplaceElementForController(pollingInfo, ReInput.controllers.Keyboard, modifierFlags);
    }

    /// <summary>
    /// This is for keybinding polling, for now we only need to restrict keybindings with
    /// CTRL, ALT and/or SHIFT (We dont want the setup process to allow SPACE + ALT + SHIFT because that will likely accidentally happen)
    /// Pleae note that we DO SPECIFICALLY NEED to allow single buttons eg. W or A.
    /// </summary>
    /// <param name="pollingInfo"></param>
    /// <param name="modifierFlags"></param>
    private void PollKeyboardForAssignment(out ControllerPollingInfo pollingInfo, out bool modifierKeyPressed, out ModifierKeyFlags modifierFlags, out string label)
    {
        pollingInfo = new ControllerPollingInfo();
        label = string.Empty;
        modifierKeyPressed = false;
        modifierFlags = ModifierKeyFlags.None;

        int modifierKeyCount = 0;
        ControllerPollingInfo nonModifierKeyPollingInfo = new ControllerPollingInfo();
        ModifierKeyFlags flags = ModifierKeyFlags.None;
        foreach (ControllerPollingInfo info in ReInput.controllers.Keyboard.PollForAllKeys())
        {
            // AltGr is skipped, so it can neither be bound nor count as a modifier.
            if (info.keyboardKey == KeyCode.AltGr) continue;

            //Ignore modifer keys, they might be part of a larger polling, save the values though.
            if (Rewired.Keyboard.IsModifierKey(info.keyboardKey))
            {
                // Only the first modifier in poll order is kept for a modifier-only binding. The
                // others contribute only to the flags.
                if (modifierKeyCount == 0)
                {
                    this.firstModifierKeyInfo = info;
                }
                flags |= Rewired.Keyboard.KeyCodeToModifierKeyFlags(info.keyboardKey);
                modifierKeyCount++;
            }
            else
            {
                // Only the first non-modifier key in poll order is used.
                if (nonModifierKeyPollingInfo.keyboardKey != KeyCode.None)
                {
                    //found a second non-modifier key press, ignore it
                    continue;
                }
                nonModifierKeyPollingInfo = info;
            }
        }

        // A non-modifier key counts only on the frame it goes down. A key that is still held from
        // earlier, such as the click that began the capture, never becomes the binding.
        if (nonModifierKeyPollingInfo.keyboardKey != KeyCode.None)
        {
            //found a keyboard key down (ignores modifier keys)
            //Make sure it wasnt a previous modifier key down being stored/reused for larger polling
            if (!ReInput.controllers.Keyboard.GetKeyDown(nonModifierKeyPollingInfo.keyboardKey))
            {
                return;
            }

            //if no modifier key, return the key poll info
            if (modifierKeyCount == 0)
            {
                pollingInfo = nonModifierKeyPollingInfo;
                this.firstModifierKeyInfo = new ControllerPollingInfo();
                _modifierKeyWasDown = false;
                return;
            }

            //theres a modifier key, return the key poll info and set the modifierflags
            else
            {
                // The modifier flags go with the key. For example, holding Ctrl and then pressing
                // Q binds Q with the Control flag.
                pollingInfo = nonModifierKeyPollingInfo;
                modifierFlags = flags;
                this.firstModifierKeyInfo = new ControllerPollingInfo();
                _modifierKeyWasDown = false;
                return;
            }
        }
        else
        {
            //Dont return anything because user might not have finished the full polling and may still be pressing the modifier
            if (_modifierKeyWasDown && modifierKeyCount == 0)
            {
                //found modifier key down event, user must have released the modifier key after pressing it (if user never released modifier key
                //would have went to if statement above due to the state persisting.  Send the poll so it can be saved for keyboard polling logic
                pollingInfo =  this.firstModifierKeyInfo;
                // Binding a modifier alone takes two polls. Pressing Shift sets the was-down flag,
                // and releasing it with no other key pressed returns the first modifier seen, so
                // the result is a Shift binding.
                this.firstModifierKeyInfo = new ControllerPollingInfo();
                _modifierKeyWasDown = false;
                return;
            }
            //pressing 1 modifier or multiple, do nothing but block 
            else if(modifierKeyCount > 0)
            {
                // While any modifier is held without a normal key, no keyboard result is returned,
                // so the combination can still be completed.
                _modifierKeyWasDown = true;
                //if theres modifier key press(es) but no non-modifer press, then we want to block other keyboard/mouse controllers from doing polls
                //(eg. user is about to do ALT + LCTRL w/ left mouse click, and user has pressed ALT and LCTRL only)
                modifierKeyPressed = true;
            }
        }
    }

    private void MousePolling()
    {
        ControllerPollingInfo pollingInfo;
        if (_ignoreMouseXAxisAssignment || _ignoreMouseYAxisAssignment)
        {
            //Look for the first mouse element down, skip axes with an elementIndex of 0 or 1 if _ignoreMouseX or _ignoreMouseY is true
            pollingInfo = new ControllerPollingInfo();
            // Looks only at mouse elements pressed down this frame, on mouse index 0.
            foreach (ControllerPollingInfo info in ReInput.controllers.polling.PollControllerForAllElementsDown(ControllerType.Mouse, 0))
            {
                if (info.elementType == ControllerElementType.Axis)
                {
                    // Both ignore flags start true, so moving the mouse along either axis never
                    // becomes a binding.
                    if (_ignoreMouseXAxisAssignment && info.elementIndex == 0)
                    {
                        continue;
                    }
                    if (_ignoreMouseYAxisAssignment && info.elementIndex == 1)
                    {
                        continue;
                    }
                }

                pollingInfo = info;
                break;
            }
        }
        else
        {
            //Poll for any mouse key down.
            pollingInfo = ReInput.controllers.polling.PollControllerForFirstElementDown(ControllerType.Mouse, 0);
        }

        if (!pollingInfo.success)
        {
            return;
        }

        if (pollingInfo.controllerType != ControllerType.Mouse)
        {
            return;
        }

        ReplaceElementForController(pollingInfo, ReInput.controllers.Mouse);
    }

    /// <summary>
    /// Replaces an old element (controller binding) for the selected action.
    /// </summary>
    private void ReplaceElementForController(ControllerPollingInfo pollingInfo, Controller controller, ModifierKeyFlags modifierFlags = ModifierKeyFlags.None)
    {
        // Stops a poll from one device from being written into another device's map.
        if (pollingInfo.controllerType != controller.type)
        {
            Debug.LogError("Attempting to set a keybind in controller for pollinginfo that does not match the controller passed");
            return;
        }

        // Only the map in category 0 and layout 0 is edited.
        var map = player.controllers.maps.GetMap(controller.type, controller.id, 0, 0);

        ActionElementMap actionID = map.GetFirstButtonMapWithAction(actionId);

        //Check for the first keybind (Run)
        if (controller.id == 0)
        {
            if (actionID == null || actionID.elementIdentifierName == "None")
            {
                // A right click hands over an empty polling info, which has no controller name.
                // When the action has no keyboard binding, this branch treats that as a request to
                // restore this one action's default binding.
                if (pollingInfo.controllerName == null)
                {
                    //Save all maps regardless in case user has not previously saved or loaded for example a user could load a Logitech headset device map,
                    //then you save, then they never change again, and never press savecontrols in settings.  NOW their PlayerPrefs actually HAS NEVER BEEN SAVED
                    //even though they WERE playing with LOGITECH HEADSET, it will die.
                    SaveAllMaps();
                    // The current maps are written to PlayerPrefs first. Loading the defaults
                    // replaces them, and without that save the user's other bindings would be
                    // lost.
                    player.controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
                    player.controllers.maps.LoadDefaultMaps(ControllerType.Mouse);
                    var controllerMaps = player.controllers.maps.GetAllMaps();
                    // If no map holds this action by default, the assignment stays
                    // default-constructed.
                    ElementAssignment resetAssignment = new ElementAssignment();
                    foreach (ControllerMap selectedMap in controllerMaps)
                    {
                        var mapID = selectedMap.GetFirstButtonMapWithAction(actionId);
                        if (mapID != null)
                        {
                            resetAssignment = new ElementAssignment(
                                selectedMap.controllerType, //last mapping we touched
                                mapID.elementType, //the default types
                                mapID.elementIdentifierId, //the default id
                                            mapID.axisRange, //
                                mapID.keyCode,
                                mapID.modifierKeyFlags,
                                mapID.actionId, //the default id
                                mapID.axisContribution,
                                mapID.invert);
                            break;
                        }
                    }

                    // Reloads the user's saved maps over the temporary defaults, so that only the
                    // default element captured above survives from them.
                    LoadAllMaps();

                    //we just reset our SaveData default maps, but its possible the new polling might need to warn about our last edited keybind.
                    ChangeState(RemapControlState.WaitingForConfirm);
                    // Passing true makes ConfirmNewKeybind look up the existing element map id for
                    // the action, so the binding is replaced rather than added.
                    AssignKey(map, GetAssignmentConflicts(map, resetAssignment), resetAssignment, true);

                    return;
                }
            }
        }

        //If our map finds an existing mapping between action and button that controller previously had, we use that, otherwise we need to create a new mapping
        if (actionID != null)
        {
            pendingInputMapping = new InputMapping(pendingInputMapping.actionName, axisRange, actionId, map, actionID, pollingInfo.controllerType, pollingInfo.controllerId);
        }
        //create a new mapping between action and button for controller that didnt have it previously.
        else
        {
            // When the action had no element on this controller, binding it removes the same
            // direction's element from the other device. For example, a keyboard binding drops the
            // mouse one.
            pendingInputMapping = new InputMapping(pendingInputMapping.actionName, axisRange, actionId, map, actionID, pollingInfo.controllerType, pollingInfo.controllerId);

            //This is to 'ignore' any mouse bindings if the user is using the keyboard to bind.
            if (controller.type == ControllerType.Keyboard)
            {
                DeleteElementMapsOfControllerWithAction(ControllerType.Mouse, ReInput.mapping.GetAction(actionId).id);
            }

            //This is to 'ignore' any keyboard bindings if the user is using the mouse to bind.
            if (controller.type == ControllerType.Mouse)
            {
                DeleteElementMapsOfControllerWithAction(ControllerType.Keyboard, ReInput.mapping.GetAction(actionId).id);
            }

        }

        //This is just concrete data about what key we bind (Space, W, A, Mouse0, etc...)
        ElementAssignment newAssignment = pendingInputMapping.ToElementAssignment(pollingInfo, modifierFlags);

        //List of keybindings for an input mapping (we use 1), if conflicts not null, we have conflicts (there can be multiple ElementAssignmentConflictInfo's in a List)
        var conflicts = GetAssignmentConflicts(map, newAssignment);

        //At this point, we are waiting for the user to confirm the binding (if theres a conflict it will be a confirmation prompt of conflicting bindings, if not it's just the binding)
        ChangeState(RemapControlState.WaitingForConfirm);
        AssignKey(pendingInputMapping.map, conflicts, newAssignment);
    }

    /// <summary>
    /// Assigns the key.
    /// </summary>
    /// <param name="map">The controller map.</param>
    /// <param name="assignmentConflicts">The assignment conflicts.</param>
    /// <param name="assignment">The element assignment.</param>
    private void AssignKey(ControllerMap map, List<ElementAssignmentConflictInfo> assignmentConflicts, ElementAssignment assignment, bool mapIdsOverridden=false)
    {
        //if there are conflicts, we create a message window and provide a call back if user says ok
        if (assignmentConflicts.Count > 0)
        {
            // The message names only the first conflicting action, but confirming clears all of
            // the listed ones.
            ElementAssignmentConflictInfo conflict = assignmentConflicts[0];
            var conflictAction = ReInput.mapping.GetAction(conflict.actionId);
            string conflictActionName = conflictAction.name;
            conflictActionName = conflictActionName.Replace(" ", "_");
            conflictActionName = conflictActionName.ToUpper();
            conflictActionName = Language.Get(conflictActionName);
            string keybindingConfirm = Language.Get("KEYBINDING_CONFIRMATION_MESSAGE");
            keybindingConfirm = keybindingConfirm.Replace("{action}", conflictActionName);

            // "{action}" in the localised text is replaced with the conflicting action's name.
            // Choosing No skips the assignment and goes straight to waiting for the key release.
            WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(
                keybindingConfirm,
                Language.Get("YES_CONFIRM"),
                Language.Get("NO_CONFIRM"),() => ConfirmNewKeybind(map, assignmentConflicts, assignment, mapIdsOverridden),() => ChangeState(RemapControlState.ProcessingInput), 0, true));
        }
        else // if no conflicts, we now assign. it would still wait for clicking yes if there were conflicts
        {
            ConfirmNewKeybind(map, assignmentConflicts, assignment, mapIdsOverridden);
        }
    }
 
    /// <summary>
    /// Gets the assignment conflicts.
    /// </summary>
    /// <param name="controllerMap">The controller map.</param>
    /// <param name="assignment">The element assignment.</param>
    /// <returns></returns>
    private List<ElementAssignmentConflictInfo> GetAssignmentConflicts(ControllerMap controllerMap, ElementAssignment assignment)
    {
        // Filters Rewired's raw conflicts with the game's own rules. Descriptive names are read as
        // "order-priority", split on '-': segment 0 is the sort number and segment 1 is the
        // priority group. For example, "12-2" against "40-2" counts as a conflict because both are
        // in group 2. The rules run in sequence and each later rule can override the earlier ones,
        // so their order matters.
        List<ElementAssignmentConflictInfo> conflictList = new List<ElementAssignmentConflictInfo>();
        foreach (
            ElementAssignmentConflictInfo conflict in
                controllerMap.ElementAssignmentConflicts(assignment.ToElementAssignmentConflictCheck()))
        {
            //The ID of the conflict itself (every action gets an ID, this is conflict id from above code section)
            InputAction conflictInputAction = ReInput.mapping.GetAction(conflict.actionId);
            InputAction newAssignmentAction = ReInput.mapping.GetAction(assignment.actionId);

            string[] splitConflictCategory = conflictInputAction.descriptiveName.Split('-');
            string[] splitNewAssignmentCategory = newAssignmentAction.descriptiveName.Split('-');

            // When either descriptive name has no '-' segment, the conflict is dropped entirely.
            // When both do, the priority segments must parse as integers, or int.Parse below
            // throws a FormatException.
            bool conflictFound = false;                      

            //making sure conflict!=self
            if ((splitConflictCategory.Length > 1) && (splitNewAssignmentCategory.Length > 1))
            {
                //Check to see if the commands are in the same "priority"
                if ((splitConflictCategory.Count() > 1) && (splitNewAssignmentCategory.Count() > 1) &&
                        (splitConflictCategory[1] == splitNewAssignmentCategory[1]))
                {
                    conflictFound = true;
                }
                else
                {
                    //DEAL WITH A* special overrule
                    if ((conflictInputAction.categoryId == (int)ControlsState.COMMANDS) && (splitNewAssignmentCategory.Count() > 1))
                    {
                        // Priority 3 in the Commands category also clashes with any higher
                        // priority number. For example, "10-3" against "50-5" conflicts either way
                        // round, while "10-3" against "50-2" does not conflict under this rule.
                        if((((int.Parse(splitConflictCategory[1])==3) && (int.Parse(splitConflictCategory[1]) < (int.Parse(splitNewAssignmentCategory[1]))))
                            || (int.Parse(splitNewAssignmentCategory[1]) == 3) && (int.Parse(splitNewAssignmentCategory[1]) < (int.Parse(splitConflictCategory[1])))))
                        {
                            conflictFound = true;
                        }
                    }
                    
                    //deal will A_ special overrule
                    if ((conflictInputAction.categoryId == (int)ControlsState.GAMEPLAY) &&
                        ((splitConflictCategory.Count() > 1) && (splitNewAssignmentCategory.Count() > 1)))
                    {
                        // In Gameplay, differing priorities conflict except for the pair 1 and 2,
                        // which may share a key in either order.
                        if (!(((int.Parse(splitConflictCategory[1]) == 1) && (int.Parse(splitNewAssignmentCategory[1]) == 2)) ||
                            ((int.Parse(splitConflictCategory[1]) == 2) && (int.Parse(splitNewAssignmentCategory[1]) == 1))))
                        {
                            conflictFound = true;
                        }
                    }
                    
                }

               // SmartQueue is exempted here, but the category rule below can still set the
               // conflict back to true.
               if (conflictInputAction.categoryId == (int)ControlsState.GAMEPLAY)
                {
                    if ((conflictInputAction.name == "SmartQueue") || (newAssignmentAction.name == "SmartQueue"))
                    {
                        conflictFound = false;
                    }
                }
                //This is for Game Precedence
                if (conflictInputAction.categoryId == (int)ControlsState.COMMANDS)
                {
                    if (((int.Parse(splitConflictCategory[0]) == 23) && (int.Parse(splitNewAssignmentCategory[1]) == 1)) ||
                        ((int.Parse(splitConflictCategory[1]) == 1) && (int.Parse(splitNewAssignmentCategory[0]) == 23)))
                    {
                        conflictFound = true;
                    }
                }

                //different non-default categories always conflict
                if ((conflictInputAction.categoryId != 0) && (newAssignmentAction.categoryId != 0))
                {
                    // Two actions in different non-zero categories always conflict, whatever their
                    // priorities.
                    if (conflictInputAction.categoryId != newAssignmentAction.categoryId)
                    {
                        conflictFound = true;
                    }
                }

                // This rule runs last and wins over everything above. Two different factions never
                // conflict with each other, and an Observer action never conflicts with a
                // non-Observer one.
                if (((conflictInputAction.name.Contains("Mika") && newAssignmentAction.name.Contains("Char")) || (conflictInputAction.name.Contains("Mika") && newAssignmentAction.name.Contains("Sage"))
                    || (conflictInputAction.name.Contains("Char") && newAssignmentAction.name.Contains("Mika")) || (conflictInputAction.name.Contains("Char") && newAssignmentAction.name.Contains("Sage"))
                    || (conflictInputAction.name.Contains("Sage") && newAssignmentAction.name.Contains("Mika")) || (conflictInputAction.name.Contains("Sage") && newAssignmentAction.name.Contains("Char"))
                    || ((conflictInputAction.categoryId != (int)ControlsState.OBSERVER) && (newAssignmentAction.categoryId == (int)ControlsState.OBSERVER))
                    || ((conflictInputAction.categoryId == (int)ControlsState.OBSERVER) && (newAssignmentAction.categoryId != (int)ControlsState.OBSERVER))))
                {
                    conflictFound = false;
                }
            }

            //if conflict was found, we send it back to the conflict list that gets sent out
            if (conflictFound)
            {
                conflictList.Add(conflict);
            }
        }
        return conflictList;
    }
 
    /// <summary>
    /// These are a list of actions that we are about to delete due to conflicting inputs to save the new conflicting input
    /// Empty list if no conflicts.
    /// Process the assignment and save the new input.
    /// </summary>
    private void ConfirmNewKeybind(ControllerMap controllerMap, List<ElementAssignmentConflictInfo> assignmentConflicts,
        ElementAssignment assignment, bool mapIdsOverridden=false)
    {
        // With overridden ids, the new element is written straight into whichever map already
        // holds the action, using that element's own id, so the old binding is replaced.
        ControllerMap affectedMap = mapIdsOverridden ? null : controllerMap;
        if (mapIdsOverridden)
        {
            //We need a new element id for the ReplaceOrCreateElementMap to properly function
            var controllerMaps = player.controllers.maps.GetAllMaps();
            foreach (ControllerMap selectedMap in controllerMaps)
            {
                var mapID = selectedMap.GetFirstButtonMapWithAction(assignment.actionId);
                if (mapID != null)
                {
                    assignment.elementMapId = mapID.id;
                    affectedMap = selectedMap;
                    selectedMap.ReplaceOrCreateElementMap(assignment);
                    break;
                }
            }
        }

        // The map edited below is the first map whose controller type matches, and it overrides
        // the one chosen above.
        foreach (ControllerMap selectedMap in player.controllers.maps.GetAllMaps())
        {
            if (selectedMap.controllerType == controllerMap.controllerType)
            {
                affectedMap = selectedMap;
                break;
            }
        }

        if (affectedMap == null)
        {
            return;
        }

        if (assignmentConflicts != null)
        {
            // Confirming removes every element of each conflicting action from this map, not only
            // the clashing key. Other controllers keep theirs.
            foreach (ElementAssignmentConflictInfo conflict in assignmentConflicts)
            {
                //This deletes the mapping.  REMEMBER: mappings/bindings for actions are controller specific
                //ie.  In Game Controller >   A = One (Mouse Click Left Action)   Keyboard >   A = One.  If no conflict, we dont delete the binding
                //we just create a new one for proper controller
                affectedMap.DeleteElementMapsWithAction(conflict.actionId);
            }
        }
        // Saving right after the edit stores the new binding before the maps are reloaded.
        affectedMap.ReplaceOrCreateElementMap(assignment);
        SaveAndLoadAllMaps();
        // Rebuilding destroys and recreates every row, keeping only the dividers' open states.
        CreateButtons(false);

        //Set the text for the edited key binding here
        foreach (ActionElementMap map in affectedMap.GetElementMapsWithAction(actionId))
        {
            if (selectedButton != null)
            {
                if (map.axisContribution.ToString() == axisRange.ToString())
                {
                    GameObject currentKeyTextGO = selectedButton.transform.Find("KeyText").gameObject;
                    if (map.elementIdentifierName == "None")
                    {
                        currentKeyTextGO.GetComponent<Text>().text = string.Empty;
                    }
                    else
                    {
                        currentKeyTextGO.GetComponent<Text>().text = map.elementIdentifierName;
                    }
                }
            }
        }

        //Wait for them to release the key so the input system does not think we have a button stuck down
        ChangeState(RemapControlState.ProcessingInput);
    }

    private void DeleteElementMapsOfControllerWithAction(ControllerType controllerType, int actionId)
    {
        foreach (ControllerMap map in player.controllers.maps.GetAllMaps(controllerType))
        {
            //check if an actionID matches the controllers maps, based. EG. Keyboard = Action A  Game Controller = Action A
            if (!map.ContainsAction(actionId))
            {
                continue;
            }
            foreach (ActionElementMap aem in map.GetElementMapsWithAction(actionId))
            {
                // Only the element for the direction being edited is removed, so the other half of
                // an axis survives.
                if (aem.axisContribution.ToString() == axisRange.ToString())
                {
                        map.DeleteElementMap(aem.id);
                }
            }
        }
    }

    private bool _modifierKeyWasDown;

    private void OnUIToggleChanged(Toggle toggle, ControlsState state)
    {
        // Selecting the tab that is already shown does nothing. NONE is never a tab, so the first
        // selection always builds.
        if (currentPanelState == state)
            return;

        controlsScrollRect.GetComponent<ScrollRect>().enabled = false;

        // The toggle being switched off leaves the scroll rect disabled. The toggle being switched
        // on in the same group enables it again after the rebuild.
        if (!toggle.isOn)
            return;

        currentPanelState = state;

        if (_commandFilter == null)
        {
            return;
        }
        // The faction dropdown is shown only for Commands and Gameplay, the two categories that
        // CreateButtons filters by faction.
        _commandFilter.gameObject.SetActive(currentPanelState == ControlsState.COMMANDS || currentPanelState == ControlsState.GAMEPLAY);

        // The enum value is used as the Rewired category id directly.
        _categoryNum = (int)currentPanelState;

        CreateButtons();

        controlsScrollRect.GetComponent<ScrollRect>().enabled = true;
    }

    /// <summary>
    /// Load All Maps
    /// Totally Taken from Rewired, showing their User Data Store Example, but using PlayerPrefs.  The data is saved per playerID via data.playerInfo
    /// </summary>
    public static void LoadAllMaps()
    {
        if (!ReInput.isReady)
            return;

        // Static, so it fetches player 0 again rather than relying on the constructor having run.
        player = ReInput.players.GetPlayer(0);

        // First load input behaviors
        var inputBehaviors = ReInput.mapping.GetInputBehaviors(player.id);
        for (int i = 0; i < inputBehaviors.Count; i++)
        {
            var behavior = inputBehaviors[i];
            string loaded = GetInputBehaviorXml(player, behavior.id);
            // An empty string is how the lookup reports a missing key, so it is skipped the same
            // way as null.
            if (loaded == null || loaded == string.Empty)
            {
                continue;
            }
            inputBehaviors[i].ImportXmlString(loaded);
        }

        var xmlsKeyboard = GetAllControllerMapsXml(player, true, ControllerType.Keyboard, ReInput.controllers.Keyboard);
        var xmlsMouse = GetAllControllerMapsXml(player, true, ControllerType.Mouse, ReInput.controllers.Mouse);
        
        // Existing maps are cleared only when saved XML was found. With no saved data, the current
        // or default maps stay as they are.
        if (xmlsKeyboard.Count > 0)
        {
            player.controllers.maps.ClearMaps(ControllerType.Keyboard, true);
        }

        player.controllers.maps.AddMapsFromXml(ControllerType.Keyboard, 0, xmlsKeyboard);


        if (xmlsMouse.Count > 0)
        {
            player.controllers.maps.ClearMaps(ControllerType.Mouse, true);
        }

        player.controllers.maps.AddMapsFromXml(ControllerType.Mouse, 0, xmlsMouse);
    }

    /// <summary>
    /// Taken from Rewired Examples, store in PlayerPrefs instead of a file CUSTOM
    /// Saves all player data to PlayerPrefs.  This inclues controller maps and input behavior settings from the Rewired Configuration.
    /// </summary>
    private void SaveAllMaps()
    {
        // Only user-assignable maps are written, which matches the load side reading only
        // user-assignable categories.
        var saveData = player.GetSaveData(true); // user-assignable only

        foreach (InputBehavior behavior in saveData.inputBehaviors)
        {
            string key = GetInputBehaviorPlayerPrefsKey(player, behavior);
            PlayerPrefs.SetString(key, behavior.ToXmlString());
        }

        foreach (ControllerMapSaveData mapData in saveData.AllControllerMapSaveData)
        {
            string key = GetControllerMapPlayerPrefsKey(player, mapData);
            PlayerPrefs.SetString(key, mapData.map.ToXmlString());
        }

        // Flushes PlayerPrefs to disk right away, instead of leaving the write until the
        // application quits.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Taken from Input Remapper  GUI, borrowed for use with Input Remapper Extension
    /// </summary>
    /// <param name="player"></param>
    /// <returns></returns>
    private static string GetBasePlayerPrefsKey(Player player)
    {
        // Every stored key starts with this prefix, so changing the constant or the player's name
        // makes earlier bindings unreachable.
        string key = playerPrefsBaseKey;
        key += "|playerName=" + player.name;
        return key;
    }

    /// <summary>
    /// Taken from Input Remapper  GUI, borrowed for use with Input Remapper Extension
    /// </summary>
    /// <param name="player"></param>
    /// <param name="saveData"></param>
    /// <returns></returns>
    private string GetControllerMapPlayerPrefsKey(Player player, ControllerMapSaveData saveData)
    {
        // Must build exactly the same string as GetControllerMapXml does, or saved maps are never
        // found on load. The shape is
        // "WarParty|playerName=<name>|dataType=ControllerMap|controllerMapType=...|categoryId=...|layoutId=...|hardwareIdentifier=...".
        string key = GetBasePlayerPrefsKey(player);
        key += "|dataType=ControllerMap";
        key += "|controllerMapType=" + saveData.mapTypeString;
        key += "|categoryId=" + saveData.map.categoryId + "|layoutId=" + saveData.map.layoutId;
        key += "|hardwareIdentifier=" + saveData.controllerHardwareIdentifier;

        // Joystick map also needs joystick hardware GUID
        if (saveData.mapType == typeof(JoystickMap))
        {
            key += "|hardwareGuid=" + ((JoystickMapSaveData)saveData).joystickHardwareTypeGuid.ToString();
        }
        return key;
    }

    /// <summary>
    /// Taken from Input Remapper  GUI, borrowed for use with Input Remapper Extension
    /// </summary>
    /// <param name="player"></param>
    /// <param name="controllerType"></param>
    /// <param name="categoryId"></param>
    /// <param name="layoutId"></param>
    /// <param name="controller"></param>
    /// <returns></returns>
    private static string GetControllerMapXml(Player player, ControllerType controllerType, int categoryId, int layoutId, Controller controller)
    {
        // Mirrors GetControllerMapPlayerPrefsKey but builds the key from the live controller,
        // since no save data exists at load time.
        string key = GetBasePlayerPrefsKey(player);
        key += "|dataType=ControllerMap";
        key += "|controllerMapType=" + controller.mapTypeString;
        key += "|categoryId=" + categoryId + "|layoutId=" + layoutId;
        key += "|hardwareIdentifier=" + controller.hardwareIdentifier;
        if (controllerType == ControllerType.Joystick)
        {
            Joystick joystick = (Joystick)controller;
            key += "|hardwareGuid=" + joystick.hardwareTypeGuid.ToString();
        }

        // A missing key comes back as an empty string, which callers skip.
        if (!PlayerPrefs.HasKey(key))
        {
            return string.Empty;
        }
        return PlayerPrefs.GetString(key);
    }

    /// <summary>
    /// Taken from Input Remapper  GUI, borrowed for use with Input Remapper Extension
    /// </summary>
    private static List<string> GetAllControllerMapsXml(Player player, bool userAssignableMapsOnly, ControllerType controllerType, Controller controller)
    {
        List<string> xmlList = new List<string>();

        // Get all controller maps for all controllers owned by the Player for all categories and layouts
        foreach (var category in ReInput.mapping.MapCategories)
        {
            // Non-assignable categories are skipped, so their maps always come from the Rewired
            // configuration.
            if (userAssignableMapsOnly && !category.userAssignable) continue;

            foreach (var layout in ReInput.mapping.MapLayouts(controllerType))
            {
                string xml = GetControllerMapXml(player, controllerType, category.id, layout.id, controller);
                if (xml == string.Empty) continue;
                xmlList.Add(xml);
            }
        }

        return xmlList;
    }

    /// <summary>
    /// Taken from Input Remapper  GUI, borrowed for use with Input Remapper Extension
    /// </summary>
    private static string GetInputBehaviorPlayerPrefsKey(Player player, InputBehavior saveData)
    {
        string key = GetBasePlayerPrefsKey(player);
        key += "|dataType=InputBehavior";
        key += "|id=" + saveData.id;
        return key;
    }

    /// <summary>
    /// Taken from Input Remapper  GUI, borrowed for use with Input Remapper Extension
    /// </summary>
    private static string GetInputBehaviorXml(Player player, int id)
    {
        string key = GetBasePlayerPrefsKey(player);
        key += "|dataType=InputBehavior";
        key += "|id=" + id;

        if (!PlayerPrefs.HasKey(key))
        {
            return string.Empty;
        }
        return PlayerPrefs.GetString(key);
    }

    /// <summary>
    /// Saves all maps, then loads all maps 
    /// </summary>
    private void SaveAndLoadAllMaps()
    {
        //The order of these matter, because LoadAllMaps currently forces a clear from xmlKeyboard/mouse/json on their respective contexts
        //Even though we save, we want to have the changes take priority on rebinds, not take priority from what was saved before.
        SaveAllMaps();
        LoadAllMaps();
    }

    private void ChangeState(RemapControlState nextState)
    {
        this.remapControlState = nextState;
    }

    /// <summary>
    /// hides/shows gui elements dependent on _categoryNum
    /// </summary>
    private void FilterByFaction()
    { 
        CreateButtons(true);
    }
}
