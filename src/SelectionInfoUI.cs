/*
 * Drives the bottom selection panel of the player HUD. It looks up and caches its Unity UI widgets
 * once, then on each Update refreshes live stats and rebuilds the panel whenever the static
 * ShouldRefreshSelection flag is raised. One selected entity, or a dummy target held by the
 * player, fills the single-selection panel. Several entities fill the multi-selection panel, which
 * sorts them into up to 15 type groups, 14 tabs of 25 and 24 unit frames. CurrentlyShowingEntities
 * links the rebuilds, the per-frame refreshes and the click handlers, which reorder or clear it
 * and raise the flag so the next Update redraws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A plain class rather than a component, so nothing refreshes unless its owner calls Update every
/// frame. The constructor must run first, because Update reads the widgets it caches.
/// </summary>
public class SelectionInfoUI
{
    #region Members

    /// <summary>
    /// Widgets of the single-selection panel. Each stat value label's parent object is the whole
    /// stat row, and that row is what gets shown or hidden.
    /// </summary>
    private Image _unitIcon;
    private TMPro.TextMeshProUGUI _nameLabel;
    private Image _healthbar;
    private TMPro.TextMeshProUGUI _healthLabel;
    private TMPro.TextMeshProUGUI _unitsKilledLabel;
    private TMPro.TextMeshProUGUI _damageValueLabel;
    private TMPro.TextMeshProUGUI _armorPenetrationValueLabel;
    private TMPro.TextMeshProUGUI _movementSpeedValueLabel;
    private TMPro.TextMeshProUGUI _defenseValueLabel;
    private TMPro.TextMeshProUGUI _rangeValueLabel;
    private TMPro.TextMeshProUGUI _regenerationValueLabel;
    private TMPro.TextMeshProUGUI _descriptionLabel;

    /// <summary>
    /// Construction queue widgets. The name label, progress label and construction bar belong to
    /// the main slot (slot 0), which shows the item currently being produced.
    /// </summary>
    private TMPro.TextMeshProUGUI _queueItemNameLabel;
    private TMPro.TextMeshProUGUI _queueItemProductionProgressLabel;
    private GameObject _queueItems;
    private Image _constructionBar;

    /// <summary>
    /// _foodLabel and _crystalLabel show what a villager carries. The two node labels show what is
    /// left in a resource node; the crystal node label is also reused for a caravan's crystal load.
    /// </summary>
    private TMPro.TextMeshProUGUI _foodLabel;
    private TMPro.TextMeshProUGUI _crystalLabel;
    private TMPro.TextMeshProUGUI _crystalNodeLabel;
    private TMPro.TextMeshProUGUI _foodNodeLabel;
    private Transform _resourceInfo;

    private Transform _singleSelectionRoot;
    /// <summary>
    /// Five queue slots: index 0 is the main button and 1–4 are the secondary buttons. These are
    /// the same indices that OnClickRemoveFromQueue receives.
    /// </summary>
    private List<QueueItem> _unitIcons = new List<QueueItem>();
    /// <summary>
    /// Starts true so that the first ToggleSingleSelectionPanel(false) during initialisation sees a
    /// change and really deactivates the panel. Starting false would turn that call into a no-op.
    /// </summary>
    private bool _singleSelectionIsActive = true;

    private Transform _multiSelectionRoot;
    private bool _multiSelectionIsActive = true;
    /// <summary>
    /// Filled once in InitializeMultiSelectionVariables and only refilled with content afterwards:
    /// 15 type group slots, 14 tab slots and 24 unit frames.
    /// </summary>
    private List<TypeGroupItem> _typeGroupItems = new List<TypeGroupItem>();
    private List<SelectionTabItem> _selectionTabAmounts = new List<SelectionTabItem>();
    private List<SelectedUnitItem> _selectedUnitItems = new List<SelectedUnitItem>();
    
    /// <summary>
    /// Shown as the value of any stat whose component the entity lacks.
    /// </summary>
    private const string Str0 = "0";

    /// <summary>
    /// The large centre widget of the multi-selection panel. Only InfoPanel, UnitImage and
    /// ParentObject are set on it; its HealthBar and queue fields stay null.
    /// </summary>
    private SelectedUnitItem _currentlySelectedUnit;
    private TMPro.TextMeshProUGUI _currentlySelectedNameText;

    /// <summary>
    /// Unit type of the type group the player last picked. SetMultipleSelectionUnits uses it to
    /// find that group's new slot after ClearAllSelections has rebuilt the groups. ET_None means
    /// there is nothing to restore.
    /// </summary>
    private UnitEntityType _currentlySelectedUnitType;

    private Transform _controlGroups;
    private List<ControlGroupItem> _controlGroupItems = new List<ControlGroupItem>();

    /// <summary>
    /// Entities whose details are drawn. In single mode it holds exactly the selected entity at
    /// index 0. In multi mode it holds up to 25 entities in display order.
    /// SetMultipleSelectionUnits refills it only when it is empty, so clearing it forces a fresh
    /// fill.
    /// </summary>
    public List<BaseEntity> CurrentlyShowingEntities = new List<BaseEntity>();

    /// <summary>
    /// Static handle to the most recently constructed instance.
    /// </summary>
    public static SelectionInfoUI Instance;

    private HumanPlayer _player;
    /// <summary>
    /// Copy of the player's selection taken at the last rebuild. Update compares against it to tell
    /// a changed selection from a mere redraw request.
    /// </summary>
    private BaseEntity[] PreviousSelection;

    /// <summary>
    /// Index into _typeGroupItems (0–14) of the type group shown in the centre widget.
    /// </summary>
    private int _currentTypeGroupSelected;
    /// <summary>
    /// Set while a dummy target is shown, so that the per-frame refresh does not overwrite the
    /// dummy's snapshot stats with live-entity code.
    /// </summary>
    private bool _isShowingDummy;

    /// <summary>
    /// Scratch counters for MostProminentEntity. They are static because that method is static, and
    /// they are cleared at the start of every call.
    /// </summary>
    private static Dictionary<BuildingEntityType, int> _buildingProminencyTracker = new Dictionary<BuildingEntityType, int>();
    private static Dictionary<UnitEntityType, int> _unitProminencyTracker = new Dictionary<UnitEntityType, int>();

    #endregion

    /// <summary>
    /// Each initializer asks UIManager to activate the "PlayerUI" menu and then finds its children
    /// by name, so that menu must be available when this runs.
    /// </summary>
    public SelectionInfoUI(HumanPlayer p)
    {
        Instance = this;
        _player = p;
        InitializeControlGroups();
        InitializeSingleSelectionVariables();
        InitializeMultiSelectionVariables();
    }

    private void InitializeSingleSelectionVariables()
    {
        // Transform.Find returns null for a missing child, so renaming any child in the hierarchy
        // makes the next chained call throw here.
        var playerUI = UIManager.Instance.ActivateMenu("PlayerUI", true);
        var selectionArea = playerUI.transform.Find("BottomUIPanel").Find("BottomPanelArt").Find("SelectionArea");
        _singleSelectionRoot = selectionArea.Find("SingleSelectionPanel").transform;
        var basicInfo = _singleSelectionRoot.transform.Find("BasicInfo").transform;
        _unitIcon = basicInfo.transform.Find("BackgroundRock").Find("Foreground").Find("ItemIcon").GetComponent<Image>();
        _nameLabel = basicInfo.transform.Find("ItemName").GetComponent<TMPro.TextMeshProUGUI>();
        _healthLabel = basicInfo.transform.Find("ItemHealth").GetComponent<TMPro.TextMeshProUGUI>();
        _unitsKilledLabel = basicInfo.transform.Find("UnitsKilled").GetComponent<TMPro.TextMeshProUGUI>();
        _healthbar = basicInfo.transform.Find("BackgroundRock").Find("HealthBar").GetComponent<Image>();

        var statInfo = _singleSelectionRoot.transform.Find("StatInfo").transform;
        _damageValueLabel = statInfo.transform.Find("Damage").Find("Value").GetComponent<TMPro.TextMeshProUGUI>();
        // Tooltip texts are localized once at start-up and are not refreshed if the language
        // changes later.
        statInfo.transform.Find("Damage").Find("Icon").GetComponent<InfoPanelTrigger>().Init(Language.Get("DAMAGE_TOOLTIP"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
        _armorPenetrationValueLabel = statInfo.transform.Find("ArmorPenetration").Find("Value").GetComponent<TMPro.TextMeshProUGUI>();
        statInfo.transform.Find("ArmorPenetration").Find("Icon").GetComponent<InfoPanelTrigger>().Init(Language.Get("ARMOR_PEN_TOOLTIP"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
        _movementSpeedValueLabel = statInfo.transform.Find("MovementSpeed").Find("Value").GetComponent<TMPro.TextMeshProUGUI>();
        statInfo.transform.Find("MovementSpeed").Find("Icon").GetComponent<InfoPanelTrigger>().Init(Language.Get("MOVEMENTSPEED_TOOLTIP"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
        _defenseValueLabel = statInfo.transform.Find("Defense").Find("Value").GetComponent<TMPro.TextMeshProUGUI>();
        statInfo.transform.Find("Defense").Find("Icon").GetComponent<InfoPanelTrigger>().Init(Language.Get("DEFENSE_TOOLTIP"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
        _rangeValueLabel = statInfo.transform.Find("Range").Find("Value").GetComponent<TMPro.TextMeshProUGUI>();
        statInfo.transform.Find("Range").Find("Icon").GetComponent<InfoPanelTrigger>().Init(Language.Get("RANGE_TOOLTIP"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
        _regenerationValueLabel = statInfo.transform.Find("Regeneration").Find("Value").GetComponent<TMPro.TextMeshProUGUI>();
        statInfo.transform.Find("Regeneration").Find("Icon").GetComponent<InfoPanelTrigger>().Init(Language.Get("REGEN_TOOLTIP"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
        _descriptionLabel = statInfo.transform.Find("Description").GetComponent<TMPro.TextMeshProUGUI>();

        _queueItems = _singleSelectionRoot.transform.Find("QueuedItems").gameObject;
        // The main slot keeps its icon and tooltip on ActionButton_Main. The secondary slots below
        // keep their tooltip on the outer button object.
        QueueItem queueItem;
        queueItem = new QueueItem
        {
            UnitIcon = _queueItems.transform.Find("MainQueueButton").Find("ActionButton_Main").Find("icon").GetComponent<Image>(),
            InfoPanel = _queueItems.transform.Find("MainQueueButton").Find("ActionButton_Main").GetComponent<InfoPanelTrigger>()
        };
        _unitIcons.Add(queueItem);
        _constructionBar = _queueItems.transform.Find("MainQueueButton").Find("QueueBarTimer").Find("QueueBarForeground").GetComponent<Image>();
        // Secondary slots QueueButton_Secondary_1 to _4, added after the main slot so that
        // _unitIcons indices match queue positions.
        for (var i = 1; i < 5; i++)
        {
            // A for-loop variable is shared by all iterations in C#, so the delegate captures this
            // per-iteration copy. Without it every button would remove index 5.
            var num = i;
            var component = _queueItems.transform.Find("QueueButton_Secondary_" + i).Find("icon").GetComponent<Button>();
            // Clears listeners previously added from script, so building this object again does
            // not stack duplicate handlers.
            component.onClick.RemoveAllListeners();
            component.onClick.AddListener(delegate { OnClickRemoveFromQueue(num); });
            queueItem = new QueueItem
            {
                UnitIcon = _queueItems.transform.Find("QueueButton_Secondary_" + i).Find("icon").GetComponent<Image>(),
                InfoPanel = _queueItems.transform.Find("QueueButton_Secondary_" + i).GetComponent<InfoPanelTrigger>()
            };
            _unitIcons.Add(queueItem);
        }
        var buttonMain = _queueItems.transform.Find("MainQueueButton").Find("ActionButton_Main").GetComponent<Button>();
        buttonMain.onClick.RemoveAllListeners();
        // The main button removes queue position 0, the item currently in production.
        buttonMain.onClick.AddListener(delegate { OnClickRemoveFromQueue(0); });
        _queueItemNameLabel = _queueItems.transform.Find("MainQueueButton").Find("UnitName").GetComponent<TMPro.TextMeshProUGUI>();
        _queueItemProductionProgressLabel = _queueItems.transform.Find("MainQueueButton").Find("DonePercentage").GetComponent<TMPro.TextMeshProUGUI>();
        _resourceInfo = _singleSelectionRoot.transform.Find("ResourceInfo").transform;
        _foodLabel = _resourceInfo.transform.Find("FoodInfo").Find("Value").GetComponent<TMPro.TextMeshProUGUI>();
        _crystalLabel = _resourceInfo.transform.Find("CrystalInfo").Find("Value").GetComponent<TMPro.TextMeshProUGUI>();
        _resourceInfo.gameObject.SetActive(false);

        _crystalNodeLabel = _singleSelectionRoot.transform.Find("CrystalNodeInfo").Find("Value").GetComponent<TMPro.TextMeshProUGUI>();
        _foodNodeLabel = _singleSelectionRoot.transform.Find("FoodNodeInfo").Find("Value").GetComponent<TMPro.TextMeshProUGUI>();
        // Hidden until Update finds exactly one selected entity.
        ToggleSingleSelectionPanel(false);
    }

    /// <summary>
    /// Number of type groups that currently hold entities. For example, 4 archers and 2 villagers
    /// selected give 2.
    /// </summary>
    public int SelectedTypesCount
    {
        get
        {
            return _typeGroupItems.Count(x => x.EntitiesInGroup.Count > 0);
        }
    }

    public List<TypeGroupItem> TypeGroupItems
    {
        get
        {
            return _typeGroupItems;
        }
    }

    #region Multi selection 

    /// <summary>
    /// Builds the widget lists for the multi-selection panel from children named with a running
    /// index. The names must exist for every index the loops use.
    /// </summary>
    private void InitializeMultiSelectionVariables()
    {

        var playerUI = UIManager.Instance.ActivateMenu("PlayerUI", true);
        var selectionArea = playerUI.transform.Find("BottomUIPanel").Find("BottomPanelArt").Find("SelectionArea");
        _multiSelectionRoot = selectionArea.Find("MultipleSelectionPanel").transform;
        var typeGroups = _multiSelectionRoot.transform.Find("TypeGroups").transform;
        for (var i = 0; i < 15; i++)
        {
            var go = typeGroups.transform.Find("TypeGroup_" + i).transform;
            var selectTypeBtn = go.GetComponent<Button>();
            var t = i;
            selectTypeBtn.onClick.RemoveAllListeners();
            // The index is stored before the handler runs, so the selection is remembered even
            // when the handler returns early through a modifier key.
            selectTypeBtn.onClick.AddListener(delegate { _currentTypeGroupSelected = t; OnClickSelectUnitsOfType(t); });
            Image image = go.Find("Image").GetComponent<Image>();
            TMPro.TextMeshProUGUI amount = go.Find("Amount").GetComponent<TMPro.TextMeshProUGUI>();
            go.GetComponent<InfoPanelTrigger>().Init(Language.Get("TYPE_GROUP_INFO"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
            _typeGroupItems.Add(new TypeGroupItem { UnitImage = image, UnitTypeAmount = amount, SelectTypeBtn = selectTypeBtn });
        }
        var selectionTabs = _multiSelectionRoot.transform.Find("SelectionTabs").transform;
        // Tabs split large selections into pages of 25, so 14 tabs can hold up to 350 entities.
        for (var i = 0; i < 14; i++)
        {
            var go = selectionTabs.transform.Find("SelectionTab_" + i).transform;
            TMPro.TextMeshProUGUI amount = go.Find("Amount").GetComponent<TMPro.TextMeshProUGUI>();
            var selectTabBtn = go.GetComponent<Button>();
            var tabGroup = i;
            selectTabBtn.onClick.RemoveAllListeners();
            selectTabBtn.onClick.AddListener(delegate { OnClickSelectUnitsOfTab(tabGroup); });
            go.GetComponent<InfoPanelTrigger>().Init(Language.Get("TAB_GROUP_INFO"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
            _selectionTabAmounts.Add(new SelectionTabItem { SelectionInTabAmount = amount, ParentObject = go.gameObject, SelectUnitsBtn = selectTabBtn });
        }
        var selectedUnitsArea = _multiSelectionRoot.transform.Find("SelectedUnitsArea").transform;
        // 24 frames for individual units. Entities in CurrentlyShowingEntities beyond index 23 are
        // never drawn.
        for (var i = 0; i < 24; i++)
        {
            var go = selectedUnitsArea.transform.Find("SelectedUnit_" + i).transform;
            var unitImage = go.Find("Button").Find("icon").GetComponent<Image>();
            var unitQueues = new List<Image>();
            var button = go.Find("Button").GetComponent<Button>();
            // Children are named QueueIcon_00 to QueueIcon_04. They act as a five-step indicator
            // of how many items the entity has queued.
            for (var ii = 0; ii < 5; ii++)
            {
                unitQueues.Add(go.Find("BuildingQueueFillIcons").Find("QueueIcon_0" + ii).GetComponent<Image>());
            }
            var healthBar = go.Find("FullhealthBar").GetComponent<Image>();
            var info = go.Find("Button").GetComponent<InfoPanelTrigger>();
            var unitItem = new SelectedUnitItem
            {
                InfoPanel = info,
                HealthBar = healthBar,
                SelectUnitBtn = button,
                UnitImage = unitImage,
                UnitQueueItems = unitQueues,
                ParentObject = go.gameObject,
                QueueItems = go.Find("BuildingQueueFillIcons").gameObject
            };
            unitItem.SelectUnitBtn.onClick.RemoveAllListeners();
            // The closure captures the item object, not an entity, so a click reads whatever
            // LinkedEntity AddUnitToMultipleSelection assigned most recently.
            unitItem.SelectUnitBtn.onClick.AddListener(delegate { OnClickMoveUnitToFocusFromUnitItem(unitItem); });
            _selectedUnitItems.Add(unitItem);
        }
        var currentHighlightedUnit = selectedUnitsArea.transform.Find("CurrentHighlightedUnit").transform;
        var centreUnitImage = currentHighlightedUnit.Find("Button").Find("icon").GetComponent<Image>();
        var centreUnitInfo = currentHighlightedUnit.Find("Button").GetComponent<InfoPanelTrigger>();
        _currentlySelectedNameText = currentHighlightedUnit.Find("UnitName").GetComponent<TMPro.TextMeshProUGUI>();
        // The centre widget reuses SelectedUnitItem only to hold its image and tooltip. It is
        // never passed to AddUnitToMultipleSelection.
        _currentlySelectedUnit = new SelectedUnitItem
        {
            InfoPanel = centreUnitInfo,
            UnitImage = centreUnitImage,
            ParentObject = currentHighlightedUnit.gameObject
        };

        ToggleMultiSelectionPanel(false);
    }

    /// <summary>
    /// Frames are reached only through their own button, and LinkedEntity may still be null for a
    /// frame that has not been filled. OnClickMoveUnitToFocus then returns on that null.
    /// </summary>
    private void OnClickMoveUnitToFocusFromUnitItem(SelectedUnitItem item)
    {
        if (item != null)
        {
            OnClickMoveUnitToFocus(item.LinkedEntity);
        }
    }

    #endregion

    /// <summary>
    /// Builds the ten control group buttons. The list index equals the group number passed to the
    /// HumanPlayer control-group methods.
    /// </summary>
    private void InitializeControlGroups()
    {
        var playerUI = UIManager.Instance.ActivateMenu("PlayerUI", true);
        var bottomPanelArt = playerUI.transform.Find("BottomUIPanel").Find("BottomPanelArt").transform;
        _controlGroups = bottomPanelArt.transform.Find("ControlGroups").transform;
        // Children are named ControlGroup_00 to ControlGroup_09.
        for (var i = 0; i < 10; i++)
        {
            var controlGroupItem = new ControlGroupItem();
            var go = _controlGroups.transform.Find("ControlGroup_0" + i).transform;
            controlGroupItem.UnitAmountText = go.Find("UnitInGroupCount").GetComponent<TMPro.TextMeshProUGUI>();
            controlGroupItem.UnitImage = go.Find("UnitIcon").GetComponent<Image>();
            controlGroupItem.ControlGroupBtn = go.GetComponent<RightClickableButton>();
            go.GetComponent<InfoPanelTrigger>().Init(Language.Get("CONTROL_GROUP_INFO"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
            var groupNumber = i;
            controlGroupItem.ControlGroupGameObject = go.gameObject;
            controlGroupItem.ControlGroupBtn.onClick.RemoveAllListeners();
            // The click handler itself checks the mouse state to tell a right click on this
            // RightClickableButton from a left click.
            controlGroupItem.ControlGroupBtn.onClick.AddListener(delegate { OnClickControlGroup(groupNumber); });
            _controlGroupItems.Add(controlGroupItem);
        }
    }

    /// <summary>
    /// Raised by the click handlers and by other code to ask for a rebuild. Update lowers it before
    /// rebuilding, so one raise produces one rebuild.
    /// </summary>
    public static bool ShouldRefreshSelection { get; set; }
    /// <summary>
    /// When true, UpdateControlGroups recomputes the icon of every non-empty group even if its unit
    /// count did not change.
    /// </summary>
    public static bool ShouldRefreshControlGroups = false;

    #region PUBLIC METHODS

    /// <summary>
    /// Returns the entity type that is currently being selected
    /// </summary>
    /// <returns></returns>
    public UnitEntityType GetCurrentlySelectedEntityType()
    {
        // In single mode the answer is the unit type of the shown entity. In multi mode it is the
        // unit type of the highlighted type group. With neither panel active it is ET_None.
        if (_singleSelectionIsActive)
        {
            if (CurrentlyShowingEntities.Count > 0)
            {
                return CurrentlyShowingEntities[0].UnitEntityType;
            }
            return UnitEntityType.ET_None;
        }
        if (_multiSelectionIsActive)
        {
            // This relies on _currentTypeGroupSelected staying within 0–14, which HandleInput and
            // the rebuild keep.
            return _typeGroupItems[_currentTypeGroupSelected].CurrentUnitTypeInGroup;
        }
        return UnitEntityType.ET_None;
    }

    /// <summary>
    /// Cycles the highlighted type group when the MoveThroughTypeGroups input fires. It passes
    /// enableMods false, so held Shift or Ctrl do not turn the cycle into a selection change.
    /// </summary>
    private void HandleInput()
    {
        if (CurrentlyShowingEntities.Count < 1)
        {
            return;
        }
        if (InputController.Instance.GetButtonDown("MoveThroughTypeGroups"))
        {
            HumanPlayer.IsUsingPower = false;
            _currentTypeGroupSelected++;
            // The next slot is taken only if it exists, holds a type and is not empty. For
            // example, with groups 0–2 filled and 2 highlighted, the index becomes 3; slot 3 is
            // empty, so the else branch wraps back to 0.
            if (_currentTypeGroupSelected < _typeGroupItems.Count && (_typeGroupItems[_currentTypeGroupSelected].CurrentBuildingTypeInGroup != BuildingEntityType.ET_None || _typeGroupItems[_currentTypeGroupSelected].CurrentUnitTypeInGroup != UnitEntityType.ET_None) && _typeGroupItems[_currentTypeGroupSelected].EntitiesInGroup.Count > 0)
            {
                OnClickSelectUnitsOfType(_currentTypeGroupSelected, false);
            }
            else
            {
                _currentTypeGroupSelected = 0;
                // Clearing the remembered type stops SetMultipleSelectionUnits from jumping back
                // to the previous group during the rebuild this selection triggers.
                _currentlySelectedUnitType = UnitEntityType.ET_None;
                OnClickSelectUnitsOfType(_currentTypeGroupSelected, false);
            }
        }
    }

    /// <summary>
    /// Runs in this order each frame: input, live refresh of what is already shown, control-group
    /// row visibility, and last the rebuild if one was requested.
    /// </summary>
    public void Update()
    {
        HandleInput();
        UpdateInformation();

        // SetActive is called only when the setting and the current state differ, so a steady
        // state costs one comparison per frame.
        if(SettingsSave.Instance.ShowControlGroupButtons != _controlGroups.gameObject.activeSelf)
        {
            _controlGroups.gameObject.SetActive(SettingsSave.Instance.ShowControlGroupButtons);
        }

        if (!ShouldRefreshSelection) return;
        ShouldRefreshSelection = false;

        // A dummy target takes priority over the real selection and is drawn from its stored
        // stats. PreviousSelection stays untouched, so returning to real entities compares against
        // the last real selection.
        if (_player.SelectedDummyUITarget != null)
        {
            _isShowingDummy = true;
            SetSingleSelectionForDummyTarget(_player.SelectedDummyUITarget);
            ToggleMultiSelectionPanel(false);
            return;
        }

        _isShowingDummy = false;
            // Compares the current selection with the snapshot as sets, in both directions,
            // ignoring order. A pure redraw request, such as a type-group click that only
            // reordered CurrentlyShowingEntities, therefore keeps that order.
            if (PreviousSelection != null)
        {
            bool isSelectionMatchingPrevious = true;
            foreach(var current in _player.oSelected)
            {
                bool hasFoundEntity = false;
                foreach(var previous in PreviousSelection)
                {
                    if(current == previous)
                    {
                        hasFoundEntity = true;
                        break;
                    }
                }
                if(!hasFoundEntity)
                {
                    isSelectionMatchingPrevious = false;
                    break;
                }
            }
            foreach (var previous in PreviousSelection)
            {
                if (!_player.oSelected.Contains(previous))
                {
                    isSelectionMatchingPrevious = false;
                    break;
                }
            }
            // A changed selection drops the shown order and resets the highlight to group 0, so
            // SetMultipleSelectionUnits refills CurrentlyShowingEntities from the new selection.
            // It also tells ActionButtonPanelUI to rebuild.
            if(!isSelectionMatchingPrevious)
            {
                    ActionButtonPanelUI.ShouldRefreshSelection = true;
                    CurrentlyShowingEntities.Clear();
                    _currentlySelectedUnitType = _typeGroupItems[_currentTypeGroupSelected].CurrentUnitTypeInGroup;
                    _currentTypeGroupSelected = 0;
                    _currentlySelectedUnitType = UnitEntityType.ET_None;
            }
        }

        if (_player.oSelected.Count > 0)
        {
            // Copies the selection into a new array so that later changes to oSelected cannot
            // alter the snapshot.
            PreviousSelection = new BaseEntity[_player.oSelected.Count];
            _player.oSelected.CopyTo(PreviousSelection);
        }
        else
        {
            PreviousSelection = null;
        }

        // Every rebuild empties all type groups and tabs first, because SetMultipleSelectionUnits
        // only appends to them.
        ClearAllSelections();

        if (_player.oSelected.Count > 0)
        {
            // Exactly one entity uses the single panel, more than one uses the multi panel, and
            // none hides both.
            if (_player.oSelected.Count == 1)
            {
                ToggleMultiSelectionPanel(false);
                ToggleSingleSelectionPanel(true);
                SetSingleSelectionToUnit(_player.oSelected[0]);
            }
            else
            {
                ToggleSingleSelectionPanel(false);
                ToggleMultiSelectionPanel(true);
                SetMultipleSelectionUnits();
            }
            return;
        }
        ToggleSingleSelectionPanel(false);
        ToggleMultiSelectionPanel(false);
    }

    /// <summary>
    /// Forgets the shown entities and hides both panels. The remaining fields keep their values
    /// until the next rebuild.
    /// </summary>
    public void Restart()
    {
        CurrentlyShowingEntities.Clear();
        ToggleSingleSelectionPanel(false);
        ToggleMultiSelectionPanel(false);
    }
    #endregion
    #region PRIVATE METHODS
    private void UpdateInformation()
    {
        UpdateControlGroups();

        // Both refreshes can be skipped on the same frame. While a dummy is shown, the single
        // panel keeps the values SetSingleSelectionForDummyTarget wrote.
        if (_singleSelectionIsActive && !_isShowingDummy)
        {
            UpdateSingleUnitInfo();
        }
        if (_multiSelectionIsActive)
        {
            UpdateMultiUnitInfo();
        }
    }

    /// <summary>
    /// Per-frame counterpart of SetSingleSelectionToUnit. It updates only the values that change
    /// while an entity is selected. Name, portrait and description are written once at selection
    /// time and are not touched here.
    /// </summary>
    private void UpdateSingleUnitInfo()
    {
        if(CurrentlyShowingEntities.Count == 0)
        {
            ToggleSingleSelectionPanel(false);
            return;
        }

        var u = CurrentlyShowingEntities[0];
        // Unity's overloaded == also reports a destroyed entity as null. In that case the panel
        // hides and a rebuild is requested, which picks up the shrunken selection.
        if(u == null)
        {
            ShouldRefreshSelection = true;
            ToggleSingleSelectionPanel(false);
            return;
        }

        // Resource nodes show only their remaining amount. The same text goes to both node labels,
        // but only the label matching the node type is visible.
        if (u.BuildingEntityType == BuildingEntityType.ET_BerryBush || u.BuildingEntityType == BuildingEntityType.ET_Crystal)
        {
            _queueItems.SetActive(false);
            _resourceInfo.gameObject.SetActive(false);
            _crystalNodeLabel.transform.parent.gameObject.SetActive(u.BuildingEntityType == BuildingEntityType.ET_Crystal);
            _foodNodeLabel.transform.parent.gameObject.SetActive(u.BuildingEntityType == BuildingEntityType.ET_BerryBush);

            var gatherComp = u.GatherComponent;
            // Utility.sb is a StringBuilder shared with other code. Resetting its Length avoids
            // allocating a new builder every frame, and the text must be taken out before anything
            // else reuses it.
            Utility.sb.Length = 0;
            Utility.sb.Append(gatherComp.iCurrentResource).Append("/").Append(gatherComp.iMaxResource);
            var addition = Utility.sb.ToString();
            // Text is reassigned only when it differs, so a label is not rebuilt on frames where
            // its value did not change.
            if (!_crystalNodeLabel.text.Equals(addition))
            {
                _crystalNodeLabel.text = addition;
            }
            if (!_foodNodeLabel.text.Equals(addition))
            {
                _foodNodeLabel.text = addition;
            }

            _regenerationValueLabel.transform.parent.gameObject.SetActive(false);
            _defenseValueLabel.transform.parent.gameObject.SetActive(false);
            _healthLabel.transform.parent.gameObject.SetActive(false);
            _rangeValueLabel.transform.parent.gameObject.SetActive(false);
            _armorPenetrationValueLabel.transform.parent.gameObject.SetActive(false);
            _damageValueLabel.transform.parent.gameObject.SetActive(false);
            _movementSpeedValueLabel.transform.parent.gameObject.SetActive(false);
            return;
        }

        // Villagers are excluded from the queue display even though they have an ability
        // collection. Queues are shown only to the owner or an observer.
        if (u.HasAbilityCollection && u.UnitEntityType != UnitEntityType.ET_Villager)
        {
            if (u.OwnerIsLocalPlayer() || WarpartyPlayer.Local.IsObserver)
            {
                _queueItems.SetActive(true);
                for (var i = 0; i < _unitIcons.Count; i++)
                {
                    // Slot i is shown only while the queue has an item at position i. With 2 items
                    // queued, slots 0 and 1 are visible and 2–4 are hidden.
                    if (i < u.AbilityCollection.aConstructionqueue.Count)
                    {
                        _unitIcons[i].UnitIcon.transform.parent.gameObject.SetActive(true);
                        if (i == 0)
                        {
                            _constructionBar.transform.parent.gameObject.SetActive(true);
                            _queueItemNameLabel.gameObject.SetActive(true);
                            _queueItemProductionProgressLabel.gameObject.SetActive(true);
                            var addition = Language.Get(u.AbilityCollection.aConstructionqueue[i].oConstrucionAbilityTarget.sName);
                            if (!_queueItemNameLabel.text.Equals(addition))
                            {
                                _queueItemNameLabel.text = addition;
                            }
                            Utility.sb.Length = 0;
                            // Percent done is 100 minus the share of time remaining, truncated to
                            // an int. For example, 3 s left of a 12 s build gives 100 − 25 = 75,
                            // shown as "75 %".
                            Utility.sb.Append((int)((100f - u.AbilityCollection.aConstructionqueue[i].fTimeRemaining / u.AbilityCollection.aConstructionqueue[i].fBaseConstructionTime * 100f))).Append(" %");
                            addition = Utility.sb.ToString();
                            if (!_queueItemProductionProgressLabel.text.Equals(addition))
                            {
                                _queueItemProductionProgressLabel.text = addition;
                            }
                            // The same ratio drives the bar: 1 − 3/12 = 0.75 of the bar filled.
                            _constructionBar.fillAmount = 1f -
                                                          u.AbilityCollection.aConstructionqueue[i].
                                                              fTimeRemaining /
                                                          u.AbilityCollection.aConstructionqueue[i].
                                                              fBaseConstructionTime;
                        }
                        _unitIcons[i].UnitIcon.sprite =
                            u.AbilityCollection.aConstructionqueue[i].oConstrucionAbilityTarget.texIcon;
                        _unitIcons[i].InfoPanel.Init(Language.Get(u.AbilityCollection.aConstructionqueue[i].oConstrucionAbilityTarget.sName), Language.Get(u.AbilityCollection.aConstructionqueue[i].oConstrucionAbilityTarget.sDescription), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
                    }
                    else
                    {
                        if (i == 0)
                        {
                            _queueItemNameLabel.gameObject.SetActive(false);
                            _queueItemProductionProgressLabel.gameObject.SetActive(false);
                            _constructionBar.transform.parent.gameObject.SetActive(false);
                        }
                        _unitIcons[i].UnitIcon.transform.parent.gameObject.SetActive(false);
                    }
                }
            }
        }
        else
        {
            _queueItems.SetActive(false);
        }

        if (u.HasHealthComponent)
        {
            _healthbar.gameObject.SetActive(true);
            _healthbar.fillAmount = u.HealthComponent.GetHealth() / u.HealthComponent.MaxHealth;
            // The health sprite changes in thirds. For example, 50/100 gives a fill of 0.5, which
            // is above 0.33 but not above 0.66, so the medium sprite is used.
            if (_healthbar.fillAmount > 0.66f)
            {
                _healthbar.sprite = _player.HighHealth;
            }
            else if (_healthbar.fillAmount > 0.33f)
            {
                _healthbar.sprite = _player.MediumHealth;
            }
            else
            {
                _healthbar.sprite = _player.LowHealth;
            }
            _healthLabel.transform.parent.gameObject.SetActive(true);
            {
                Utility.sb.Length = 0;
                Utility.sb.Append((int)u.HealthComponent.GetHealth()).Append("/").Append(u.HealthComponent.MaxHealth);
                var addition = Utility.sb.ToString();
                if (!_healthLabel.text.Equals(addition))
                {
                    _healthLabel.text = addition;
                }
            }
            // Buildings show no regeneration row. Other entities show their spawn value followed
            // by the coloured change that GetAddition computes.
            if (!u.HasBuildingComponent)
            {
                _regenerationValueLabel.transform.parent.gameObject.SetActive(true);
                {
                    Utility.sb.Length = 0;
                    Utility.sb.Append(u.HealthComponent.HealthRegenOnSpawn).Append(GetAddition(u.HealthComponent.HealthRegen, u.HealthComponent.HealthRegenOnSpawn));
                    var addition = Utility.sb.ToString();
                    if (!_regenerationValueLabel.text.Equals(addition))
                    {
                        _regenerationValueLabel.text = addition;
                    }
                }
            }
            else
            {
                _regenerationValueLabel.transform.parent.gameObject.SetActive(false);
            }
            _defenseValueLabel.transform.parent.gameObject.SetActive(true);
            {
                Utility.sb.Length = 0;
                Utility.sb.Append(u.HealthComponent.ArmorOnSpawn).Append(GetAddition(u.HealthComponent.Armor, u.HealthComponent.ArmorOnSpawn));
                var addition = Utility.sb.ToString();
                if (!_defenseValueLabel.text.Equals(addition))
                {
                    _defenseValueLabel.text = addition;
                }
            }
        }
        else
        {
            // An entity without health still shows its health and defense rows, filled with "0"
            // rather than hidden.
            _healthLabel.transform.parent.gameObject.SetActive(true);
            _healthLabel.text = Str0;
            if (!u.HasBuildingComponent)
            {
                _regenerationValueLabel.transform.parent.gameObject.SetActive(true);
                _regenerationValueLabel.text = Str0;
            }
            else
            {
                _regenerationValueLabel.transform.parent.gameObject.SetActive(false);
            }
            _defenseValueLabel.transform.parent.gameObject.SetActive(true);
            _defenseValueLabel.text = Str0;
        }

        // Kill count and weapon stats appear only with a weapon. Without one, the kill label hides
        // and the weapon rows show "0".
        if (u.HasWeaponComponent)
        {
            _unitsKilledLabel.gameObject.SetActive(true);
            {
                Utility.sb.Length = 0;
                Utility.sb.Append(Language.Get("UNITS_KILLED")).Append(": ").Append(u.UnitsKilled);
                string addition = Utility.sb.ToString();
                if (!_unitsKilledLabel.text.Equals(addition))
                {
                    _unitsKilledLabel.text = addition;
                }
            }

            _damageValueLabel.transform.parent.gameObject.SetActive(true);
            {
                Utility.sb.Length = 0;
                Utility.sb.Append(u.WeaponComponent.DamageOnSpawn).Append(GetAddition(u.WeaponComponent.fDamage, u.WeaponComponent.DamageOnSpawn));
                string addition = Utility.sb.ToString();
                if (!_damageValueLabel.text.Equals(addition))
                {
                    _damageValueLabel.text = addition;
                }
            }

            _armorPenetrationValueLabel.transform.parent.gameObject.SetActive(true);
            {
                Utility.sb.Length = 0;
                Utility.sb.Append(u.WeaponComponent.ArmPenOnSpawn).Append(GetAddition(u.WeaponComponent.fArmorPen, u.WeaponComponent.ArmPenOnSpawn));
                string addition = Utility.sb.ToString();
                if (!_armorPenetrationValueLabel.text.Equals(addition))
                {
                    _armorPenetrationValueLabel.text = addition;
                }
            }

            _rangeValueLabel.transform.parent.gameObject.SetActive(true);
            {
                Utility.sb.Length = 0;
                Utility.sb.Append(u.WeaponComponent.RangeOnSpawn).Append(GetAddition(u.WeaponComponent.MinimumRange, u.WeaponComponent.RangeOnSpawn));
                string addition = Utility.sb.ToString();
                if (!_rangeValueLabel.text.Equals(addition))
                {
                    _rangeValueLabel.text = addition;
                }
            }
        }
        else
        {
            _unitsKilledLabel.gameObject.SetActive(false);
            _damageValueLabel.transform.parent.gameObject.SetActive(true);
            _damageValueLabel.text = Str0;
            _armorPenetrationValueLabel.transform.parent.gameObject.SetActive(true);
            _armorPenetrationValueLabel.text = Str0;
            _rangeValueLabel.transform.parent.gameObject.SetActive(true);
            _rangeValueLabel.text = Str0;
        }

        // On the server the value comes from GetCurrentMovementSpeed(); elsewhere it comes from
        // the MovementSpeed property. Either value is compared with MovementSpeedOnSpawn.
        if (!u.HasBuildingComponent)
        {
            _movementSpeedValueLabel.transform.parent.gameObject.SetActive(true);
            {
                Utility.sb.Length = 0;
                Utility.sb.Append(u.MovementSpeedOnSpawn).Append(GetAddition((!WarpartyNetworkBehaviour.isServer ? u.MovementSpeed : u.GetCurrentMovementSpeed()), u.MovementSpeedOnSpawn));
                string addition = Utility.sb.ToString();
                if (!_movementSpeedValueLabel.text.Equals(addition))
                {
                    _movementSpeedValueLabel.text = addition;
                }
            }
        }
        else
        {
            _movementSpeedValueLabel.transform.parent.gameObject.SetActive(false);
        }

        // The trader component is looked up inside the caravan condition, so it is fetched only
        // for caravans and used only when found. Carried resources are shown only to the owner or
        // an observer.
        EntityAIBehaviourTrader entityAIBehaviourTrader = null;
        if (u.UnitEntityType == UnitEntityType.ET_Villager && (u.OwnerIsLocalPlayer() || WarpartyPlayer.Local.IsObserver))
        {
            // This cast assumes every villager has an EntityAIBehaviourVillager. The cast throws
            // if the component is of another type, and the next property access throws if none was
            // found.
            EntityAIBehaviourVillager villager = (EntityAIBehaviourVillager)u.GetComponent(typeof(EntityAIBehaviourVillager));
            _queueItems.SetActive(false);
            _resourceInfo.gameObject.SetActive(true);
            _crystalNodeLabel.transform.parent.gameObject.SetActive(false);
            _foodNodeLabel.transform.parent.gameObject.SetActive(false);
            {
                Utility.sb.Length = 0;
                Utility.sb.Append(villager.oFoodStorageComponent.GetCurrentResource()).Append("/").Append(villager.oFoodStorageComponent.MaxResources);
                var addition = Utility.sb.ToString();
                if (!_foodLabel.text.Equals(addition))
                {
                    _foodLabel.text = addition;
                }
            }
            {
                Utility.sb.Length = 0;
                Utility.sb.Append(villager.oCrystalStorageComponent.GetCurrentResource()).Append("/").Append(villager.oCrystalStorageComponent.MaxResources);
                var addition = Utility.sb.ToString();
                if (!_crystalLabel.text.Equals(addition))
                {
                    _crystalLabel.text = addition;
                }
            }
        }
        else if ((u.UnitEntityType == UnitEntityType.ET_Caravan) && ((entityAIBehaviourTrader = (EntityAIBehaviourTrader)u.GetComponent(typeof(EntityAIBehaviourTrader))) != null) && (u.OwnerIsLocalPlayer() || WarpartyPlayer.Local.IsObserver))
        {
            _queueItems.SetActive(false);
            _resourceInfo.gameObject.SetActive(false);

            _crystalNodeLabel.transform.parent.gameObject.SetActive(true);
            _foodNodeLabel.transform.parent.gameObject.SetActive(false);
            {
                Utility.sb.Length = 0;
                Utility.sb.Append(entityAIBehaviourTrader.oCrystalStorage.GetCurrentResource()).Append("/").Append(entityAIBehaviourTrader.oCrystalStorage.MaxResources);
                var addition = Utility.sb.ToString();
                if (!_crystalNodeLabel.text.Equals(addition))
                {
                    _crystalNodeLabel.text = addition;
                }
            }
        }
        else
        {
            _resourceInfo.gameObject.SetActive(false);
            _crystalNodeLabel.transform.parent.gameObject.SetActive(false);
            _foodNodeLabel.transform.parent.gameObject.SetActive(false);
        }

        // Runs last, so it overrides any branch above that showed the queue for an entity the
        // local player neither owns nor observes.
        if (!u.OwnerIsLocalPlayer() && !WarpartyPlayer.Local.IsObserver)
        {
            _queueItems.SetActive(false);
        }
    }

    /// <summary>
    /// Refreshes the health bars and queue indicators of the filled frames each frame. It does not
    /// show or hide frames; that happens only in SetMultipleSelectionUnits.
    /// </summary>
    private void UpdateMultiUnitInfo()
    {
        for(int i = 0; i < 24; i++)
        {
            if(i < CurrentlyShowingEntities.Count)
            {
                var currenctUnit = CurrentlyShowingEntities[i];
                if(CurrentlyShowingEntities[i].HasHealthComponent)
                {
                     _selectedUnitItems[i].HealthBar.fillAmount = CurrentlyShowingEntities[i].HealthComponent.GetHealth() / CurrentlyShowingEntities[i].HealthComponent.MaxHealth;
                    if (_selectedUnitItems[i].HealthBar.fillAmount > 0.66f)
                    {
                        _selectedUnitItems[i].HealthBar.sprite = _player.HighHealth;
                    }
                    else if (_selectedUnitItems[i].HealthBar.fillAmount > 0.33f)
                    {
                        _selectedUnitItems[i].HealthBar.sprite = _player.MediumHealth;
                    }
                    else
                    {
                        _selectedUnitItems[i].HealthBar.sprite = _player.LowHealth;
                    }
                } 
                if(currenctUnit.HasAbilityCollection && currenctUnit.UnitEntityType != UnitEntityType.ET_Villager)
                {
                    _selectedUnitItems[i].QueueItems.SetActive(true);
                    for(int ii = 0; ii < _selectedUnitItems[i].UnitQueueItems.Count; ii++)
                    {
                        // Exactly one indicator lights: the one at index count − 1. For example, 3
                        // queued items light QueueIcon_02. With 0 items, or more than 5, none
                        // lights.
                        if(ii + 1 == currenctUnit.AbilityCollection.aConstructionqueue.Count) _selectedUnitItems[i].UnitQueueItems[ii].gameObject.SetActive(true);
                        else _selectedUnitItems[i].UnitQueueItems[ii].gameObject.SetActive(false);
                    }
                }
                else
                {
                    _selectedUnitItems[i].QueueItems.SetActive(false);
                }
            }
        }
        // Indexing EntitiesInGroup[0] assumes the highlighted type group is not empty, which the
        // rebuild keeps by resetting or restoring the highlight.
        _currentlySelectedUnit.UnitImage.sprite = _typeGroupItems[_currentTypeGroupSelected].UnitImage.sprite;
        _currentlySelectedNameText.text = Language.Get(_typeGroupItems[_currentTypeGroupSelected].EntitiesInGroup[0].UIComponent.nameLanguageCode);
    }

    /// <summary>
    /// Updates count, icon and visibility of the ten control group buttons each frame. Groups are
    /// processed in the keyboard order 1–9 then 0, so the show-the-next-empty-group rule follows
    /// that order.
    /// </summary>
    private void UpdateControlGroups()
    {
        var firstCtrlGroupWithNoUnitsInGroup = false;
        for(var i = 0; i < _controlGroupItems.Count; i++)
        {
            // For i = 0..9 the group number runs 1, 2, … 9, and the value 10 wraps to 0.
            var ctrlGroupNumber = i + 1;
            if (ctrlGroupNumber >= _controlGroupItems.Count)
            {
                ctrlGroupNumber = 0;
            }
            var entitiesInGroup = _player.GetEntitiesFromControlGroup(ctrlGroupNumber);
            // UnitAmount starts at -1, so the first pass counts even an empty group as changed and
            // writes its "0" text.
            var currentUnitAmountDiffersFromPreviousAmount = entitiesInGroup.Count != _controlGroupItems[ctrlGroupNumber].UnitAmount;
            if(currentUnitAmountDiffersFromPreviousAmount)
            {
                _controlGroupItems[ctrlGroupNumber].UnitAmountText.text = entitiesInGroup.Count.ToString();
                _controlGroupItems[ctrlGroupNumber].UnitAmount = entitiesInGroup.Count;
            }

            if (currentUnitAmountDiffersFromPreviousAmount || (ShouldRefreshControlGroups && entitiesInGroup.Count > 0))
            {
                // The icon is the portrait of the most common type stored in the group's
                // EntitiesInGroup. A group with nothing to show has its icon hidden.
                var mostProminentUnit = MostProminentEntity(_controlGroupItems[ctrlGroupNumber].EntitiesInGroup);
                if (mostProminentUnit == null)
                {
                    _controlGroupItems[ctrlGroupNumber].UnitImage.gameObject.SetActive(false);
                    continue;
                }
                _controlGroupItems[ctrlGroupNumber].UnitImage.gameObject.SetActive(true);
                _controlGroupItems[ctrlGroupNumber].UnitImage.sprite = mostProminentUnit.UIComponent.portrait;
                _controlGroupItems[ctrlGroupNumber].MostProminentUnitEntity = mostProminentUnit.UnitEntityType;
                _controlGroupItems[ctrlGroupNumber].MostProminentBuildingEntity = mostProminentUnit.BuildingEntityType;
            }
            _controlGroupItems[ctrlGroupNumber].EntitiesInGroup = entitiesInGroup;
            // The neighbour to the left in keyboard order: group 0 looks at 9, and group 1 maps to
            // itself.
            var ctrlGroupNumberBeforeCurrent = ctrlGroupNumber - 1;
            if (ctrlGroupNumberBeforeCurrent < 0) ctrlGroupNumberBeforeCurrent = 9;
            if (ctrlGroupNumberBeforeCurrent == 0) ctrlGroupNumberBeforeCurrent = 1;
            var isPreviousGroupNotEmpty = _controlGroupItems[ctrlGroupNumberBeforeCurrent].EntitiesInGroup.Count > 0;
            // Group 1 is always shown. Another group is shown if it has entities, or if its left
            // neighbour has entities and no empty group has been shown yet. For example, with only
            // 1 and 2 filled, group 3 shows as the one free slot, and 4–9 and 0 are hidden.
            if (ctrlGroupNumber == 1 || (isPreviousGroupNotEmpty && !firstCtrlGroupWithNoUnitsInGroup || _controlGroupItems[ctrlGroupNumber].EntitiesInGroup.Count > 0))
            {
                _controlGroupItems[ctrlGroupNumber].ControlGroupGameObject.SetActive(true);
                if (_controlGroupItems[ctrlGroupNumber].EntitiesInGroup.Count == 0)
                {
                    firstCtrlGroupWithNoUnitsInGroup = true;
                    continue;
                }
            }
            else
            {
                _controlGroupItems[ctrlGroupNumber].ControlGroupGameObject.SetActive(false);
                continue;
            }
        }
    }

    /// <summary>
    /// Returns one entity whose type occurs most often in the list, or null for a null or empty
    /// list. Unit and building types are counted separately, and an entity with both counts toward
    /// both.
    /// </summary>
    public static BaseEntity MostProminentEntity(List<BaseEntity> blist)
    {
        if (blist == null || blist.Count == 0) return null;

        _buildingProminencyTracker.Clear();
        _unitProminencyTracker.Clear();

        BaseEntity prominenceWinner =null;
        int winCount = 0;
        for (var i = 0; i < blist.Count; i++)
        {
            var entity = blist[i];
            if(entity.BuildingEntityType != BuildingEntityType.ET_None)
            {
                if(!_buildingProminencyTracker.ContainsKey(entity.BuildingEntityType))
                {
                    _buildingProminencyTracker[entity.BuildingEntityType] = 0;
                }
                _buildingProminencyTracker[entity.BuildingEntityType] = _buildingProminencyTracker[entity.BuildingEntityType] + 1;
                // Because the comparison is strict, a tie goes to the type that reached the count
                // first. For example, [Archer, Spear, Spear, Archer] yields the second Spear,
                // since Archer only ties at 2.
                if(_buildingProminencyTracker[entity.BuildingEntityType] > winCount)
                {
                    winCount = _buildingProminencyTracker[entity.BuildingEntityType];
                    prominenceWinner = entity;
                }
            }
            if(entity.UnitEntityType != UnitEntityType.ET_None)
            {
                if (!_unitProminencyTracker.ContainsKey(entity.UnitEntityType))
                {
                    _unitProminencyTracker[entity.UnitEntityType] = 0;
                }
                _unitProminencyTracker[entity.UnitEntityType] = _unitProminencyTracker[entity.UnitEntityType] + 1;

                if (_unitProminencyTracker[entity.UnitEntityType] > winCount)
                {
                    winCount = _unitProminencyTracker[entity.UnitEntityType];
                    prominenceWinner = entity;
                }
            }
        }
        return prominenceWinner;
    }

    /// <summary>
    /// The flag caches the panel state, so repeated calls with the same value do no work. This only
    /// holds while nothing else toggles _singleSelectionRoot.
    /// </summary>
    private void ToggleSingleSelectionPanel(bool toggle)
    {
        if (_singleSelectionIsActive != toggle)
        {
            _singleSelectionIsActive = toggle;
            _singleSelectionRoot.gameObject.SetActive(toggle);
        }
    }

    /// <summary>
    /// Unlike the single panel, this also checks the object's real activeSelf before calling
    /// SetActive.
    /// </summary>
    private void ToggleMultiSelectionPanel(bool toggle)
    {
        if (_multiSelectionIsActive != toggle)
        {
            _multiSelectionIsActive = toggle;
            if(_multiSelectionRoot.gameObject.activeSelf != toggle)
            {
                _multiSelectionRoot.gameObject.SetActive(toggle);
            }
        }
    }

    /// <summary>
    /// Fills the single panel from the dummy's LatestStats snapshot instead of from live
    /// components. The movement row and the queue are always hidden for dummies.
    /// </summary>
    private void SetSingleSelectionForDummyTarget(DummyUIComponent target)
    {
        ToggleSingleSelectionPanel(true);
        _nameLabel.text = Language.Get(target.nameLanguageCode);
        _descriptionLabel.text = Language.Get(target.descriptionLanguageCode);
        _unitIcon.sprite = target.Portrait;

        _movementSpeedValueLabel.transform.parent.gameObject.SetActive(false);

        _queueItems.SetActive(false);
        // Resource dummies show the crystal label when IsCrystalResource is true, and otherwise
        // the food label.
        if (target.DummyBuildingEntityType == BuildingEntityType.ET_BerryBush || target.DummyBuildingEntityType == BuildingEntityType.ET_Crystal)
        {
            _regenerationValueLabel.transform.parent.gameObject.SetActive(false);
            _defenseValueLabel.transform.parent.gameObject.SetActive(false);
            _healthLabel.transform.parent.gameObject.SetActive(false);
            _rangeValueLabel.transform.parent.gameObject.SetActive(false);
            _armorPenetrationValueLabel.transform.parent.gameObject.SetActive(false);
            _damageValueLabel.transform.parent.gameObject.SetActive(false);
            _movementSpeedValueLabel.transform.parent.gameObject.SetActive(false);
            _resourceInfo.gameObject.SetActive(false);

            _crystalNodeLabel.transform.parent.gameObject.SetActive(target.LatestStats.IsCrystalResource);
            _foodNodeLabel.transform.parent.gameObject.SetActive(!target.LatestStats.IsCrystalResource);
            if (target.LatestStats.IsCrystalResource)
            {
                _crystalNodeLabel.text = target.LatestStats.CurrentResourceAmount + "/" + target.LatestStats.MaxResourceAmount;
            }
            else
            {
                _foodNodeLabel.text = target.LatestStats.CurrentResourceAmount + "/" + target.LatestStats.MaxResourceAmount;
            }
            return;
        }

        _crystalNodeLabel.transform.parent.gameObject.SetActive(false);
        _foodNodeLabel.transform.parent.gameObject.SetActive(false);

        if (target.HasHealthComponent)
        {
            // Uses the same thirds thresholds as live entities, applied to the snapshot's current
            // and maximum health.
            _healthbar.fillAmount = target.LatestStats.CurrentHealth / target.LatestStats.MaxHealth;
            if (_healthbar.fillAmount > 0.66f)
            {
                _healthbar.sprite = _player.HighHealth;
            }
            else if (_healthbar.fillAmount > 0.33f)
            {
                _healthbar.sprite = _player.MediumHealth;
            }
            else
            {
                _healthbar.sprite = _player.LowHealth;
            }
            _healthLabel.transform.parent.gameObject.SetActive(true);
            _healthLabel.text = (int)target.LatestStats.CurrentHealth + "/" + target.LatestStats.MaxHealth;

            _regenerationValueLabel.transform.parent.gameObject.SetActive(true);
            _regenerationValueLabel.text = target.LatestStats.HealthRegeneration + GetAddition(target.LatestStats.HealthRegeneration, target.LatestStats.HealthRegenerationOnSpawn);
            _defenseValueLabel.transform.parent.gameObject.SetActive(true);
            _defenseValueLabel.text = target.LatestStats.Armor + GetAddition(target.LatestStats.Armor, target.LatestStats.ArmorOnSpawn);
        }
        else
        {
            _healthLabel.transform.parent.gameObject.SetActive(true);
            _healthLabel.text = Str0;

            _regenerationValueLabel.transform.parent.gameObject.SetActive(true);
            _regenerationValueLabel.text = Str0;
            _defenseValueLabel.transform.parent.gameObject.SetActive(true);
            _defenseValueLabel.text = Str0;
        }

        if (target.HasWeaponComponent)
        {
            
            // The ghost of a dead entity has no live entity left to count its kills.
            _unitsKilledLabel.gameObject.SetActive(target.LinkedEntity != null);
            if (target.LinkedEntity != null)
                _unitsKilledLabel.text = "Units Killed: " + target.LinkedEntity.UnitsKilled;
            _damageValueLabel.transform.parent.gameObject.SetActive(true);
            _damageValueLabel.text = target.LatestStats.Damage + GetAddition(target.LatestStats.Damage, target.LatestStats.DamageOnSpawn);
            _armorPenetrationValueLabel.transform.parent.gameObject.SetActive(true);
            _armorPenetrationValueLabel.text = target.LatestStats.ArmorPenetration + GetAddition(target.LatestStats.ArmorPenetration, target.LatestStats.ArmorPenetrationOnOnSpawn);
            _rangeValueLabel.transform.parent.gameObject.SetActive(true);
            _rangeValueLabel.text = target.LatestStats.Range + GetAddition(target.LatestStats.Range, target.LatestStats.RangeOnSpawn);
        }
        else
        {
            _unitsKilledLabel.gameObject.SetActive(false);
            _damageValueLabel.transform.parent.gameObject.SetActive(true);
            _damageValueLabel.text = Str0;
            _armorPenetrationValueLabel.transform.parent.gameObject.SetActive(true);
            _armorPenetrationValueLabel.text = Str0;
            _rangeValueLabel.transform.parent.gameObject.SetActive(true);
            _rangeValueLabel.text = Str0;
        }
    }

    /// <summary>
    /// Fills the whole single panel once when a single entity becomes selected. An entity without a
    /// UIComponent is ignored, so the panel keeps its previous content.
    /// </summary>
    private void SetSingleSelectionToUnit(BaseEntity unit)
    {
        if (unit == null || unit.UIComponent == null) return;
        // Makes the entity the only element of CurrentlyShowingEntities, which
        // UpdateSingleUnitInfo reads every frame afterwards.
        CurrentlyShowingEntities.Clear();
        CurrentlyShowingEntities.Add(unit);

        ToggleSingleSelectionPanel(true);
        
        // Name, portrait and description are written only here, so they stay fixed until the next
        // selection rebuild.
        _nameLabel.text = Language.Get(unit.UIComponent.nameLanguageCode);
        _unitIcon.sprite = unit.UIComponent.portrait;

        _descriptionLabel.text = Language.Get(unit.UIComponent.descriptionLanguageCode);

        // Same node layout as in UpdateSingleUnitInfo, written unconditionally because there is no
        // previous text worth comparing against.
        if (unit.BuildingEntityType == BuildingEntityType.ET_BerryBush || unit.BuildingEntityType == BuildingEntityType.ET_Crystal)
        {
            _queueItems.SetActive(false);
            _resourceInfo.gameObject.SetActive(false);
            _crystalNodeLabel.transform.parent.gameObject.SetActive(unit.BuildingEntityType == BuildingEntityType.ET_Crystal);
            _foodNodeLabel.transform.parent.gameObject.SetActive(unit.BuildingEntityType == BuildingEntityType.ET_BerryBush);
            Utility.sb.Length = 0;
            Utility.sb.Append(unit.GatherComponent.iCurrentResource).Append("/").Append(unit.GatherComponent.iMaxResource);
            _crystalNodeLabel.text = Utility.sb.ToString();
            _foodNodeLabel.text = Utility.sb.ToString();
            _regenerationValueLabel.transform.parent.gameObject.SetActive(false);
            _defenseValueLabel.transform.parent.gameObject.SetActive(false);
            _healthLabel.transform.parent.gameObject.SetActive(false);
            _rangeValueLabel.transform.parent.gameObject.SetActive(false);
            _armorPenetrationValueLabel.transform.parent.gameObject.SetActive(false);
            _damageValueLabel.transform.parent.gameObject.SetActive(false);
            _movementSpeedValueLabel.transform.parent.gameObject.SetActive(false);
            return;
        }

        if (unit.HasAbilityCollection && unit.UnitEntityType != UnitEntityType.ET_Villager )
        {
            if (unit.OwnerIsLocalPlayer() || WarpartyPlayer.Local.IsObserver)
            {
                _queueItems.SetActive(true);
                for (var i = 0; i < _unitIcons.Count; i++)
                {
                    if (i < unit.AbilityCollection.aConstructionqueue.Count)
                    {
                        _unitIcons[i].UnitIcon.transform.parent.gameObject.SetActive(true);
                        if (i == 0)
                        {
                            _constructionBar.transform.parent.gameObject.SetActive(true);
                            _queueItemNameLabel.gameObject.SetActive(true);
                            _queueItemProductionProgressLabel.gameObject.SetActive(true);
                            _queueItemNameLabel.text = Language.Get(unit.AbilityCollection.aConstructionqueue[i].oConstrucionAbilityTarget.sName);
                            // Same formula as the per-frame refresh. For example, 6 s left of 8 s
                            // gives (int)(100 − 75) = 25, shown as "25 %".
                            _queueItemProductionProgressLabel.text = (int)((100f - unit.AbilityCollection.aConstructionqueue[i].fTimeRemaining / unit.AbilityCollection.aConstructionqueue[i].fBaseConstructionTime * 100f)) + " %";
                            _constructionBar.fillAmount = 1f -
                                                         unit.AbilityCollection.aConstructionqueue[i].
                                                             fTimeRemaining /
                                                         unit.AbilityCollection.aConstructionqueue[i].
                                                             fBaseConstructionTime;
                        }
                        _unitIcons[i].UnitIcon.sprite =
                            unit.AbilityCollection.aConstructionqueue[i].oConstrucionAbilityTarget.texIcon;
                        _unitIcons[i].InfoPanel.Init(Language.Get(unit.AbilityCollection.aConstructionqueue[i].oConstrucionAbilityTarget.sName), Language.Get(unit.AbilityCollection.aConstructionqueue[i].oConstrucionAbilityTarget.sDescription), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
                    }
                    else
                    {
                        if (i == 0)
                        {
                            _queueItemNameLabel.gameObject.SetActive(false);
                            _queueItemProductionProgressLabel.gameObject.SetActive(false);
                            _constructionBar.transform.parent.gameObject.SetActive(false);
                        }
                        _unitIcons[i].UnitIcon.transform.parent.gameObject.SetActive(false);
                    }
                }
            }
        }
        else
        {
            _queueItems.SetActive(false);
        }

        if (unit.HasHealthComponent)
        {
            _healthbar.fillAmount = unit.HealthComponent.GetHealth() / unit.HealthComponent.MaxHealth;
            if (_healthbar.fillAmount > 0.66f)
            {
                _healthbar.sprite = _player.HighHealth;
            }
            else if (_healthbar.fillAmount > 0.33f)
            {
                _healthbar.sprite = _player.MediumHealth;
            }
            else
            {
                _healthbar.sprite = _player.LowHealth;
            }
            _healthLabel.transform.parent.gameObject.SetActive(true);
            _healthLabel.text = (int)unit.HealthComponent.GetHealth() + "/" + unit.HealthComponent.MaxHealth;

            if (!unit.HasBuildingComponent)
            {
                _regenerationValueLabel.transform.parent.gameObject.SetActive(true);
                _regenerationValueLabel.text = unit.HealthComponent.HealthRegenOnSpawn + GetAddition(unit.HealthComponent.HealthRegen, unit.HealthComponent.HealthRegenOnSpawn);
            }
            else
            {
                _regenerationValueLabel.transform.parent.gameObject.SetActive(false);
            }
            _defenseValueLabel.transform.parent.gameObject.SetActive(true);
            _defenseValueLabel.text = unit.HealthComponent.ArmorOnSpawn + GetAddition(unit.HealthComponent.Armor, unit.HealthComponent.ArmorOnSpawn);
        }
        else
        {
            _healthLabel.transform.parent.gameObject.SetActive(true);
            _healthLabel.text = Str0;
            if (!unit.HasBuildingComponent)
            {
                _regenerationValueLabel.transform.parent.gameObject.SetActive(true);
                _regenerationValueLabel.text = Str0;
            }
            else
            {
                _regenerationValueLabel.transform.parent.gameObject.SetActive(false);
            }
            _defenseValueLabel.transform.parent.gameObject.SetActive(true);
            _defenseValueLabel.text = Str0;
        }

        if (unit.HasWeaponComponent)
        {
            _unitsKilledLabel.gameObject.SetActive(true);
            _unitsKilledLabel.text = Language.Get("UNITS_KILLED") + ": " + unit.UnitsKilled;
            _damageValueLabel.transform.parent.gameObject.SetActive(true);

            _damageValueLabel.text = unit.WeaponComponent.DamageOnSpawn + GetAddition(unit.WeaponComponent.fDamage, unit.WeaponComponent.DamageOnSpawn);

            _armorPenetrationValueLabel.transform.parent.gameObject.SetActive(true);

            _armorPenetrationValueLabel.text = unit.WeaponComponent.ArmPenOnSpawn + GetAddition(unit.WeaponComponent.fArmorPen, unit.WeaponComponent.ArmPenOnSpawn);
            _rangeValueLabel.transform.parent.gameObject.SetActive(true);
            _rangeValueLabel.text = unit.WeaponComponent.RangeOnSpawn + GetAddition(unit.WeaponComponent.MinimumRange, unit.WeaponComponent.RangeOnSpawn);
        }
        else
        {
            _unitsKilledLabel.gameObject.SetActive(false);
            _damageValueLabel.transform.parent.gameObject.SetActive(true);
            _damageValueLabel.text = Str0;
            _armorPenetrationValueLabel.transform.parent.gameObject.SetActive(true);
            _armorPenetrationValueLabel.text = Str0;
            _rangeValueLabel.transform.parent.gameObject.SetActive(true);
            _rangeValueLabel.text = Str0;
        }

        if (!unit.HasBuildingComponent)
        {
            _movementSpeedValueLabel.transform.parent.gameObject.SetActive(true);
            _movementSpeedValueLabel.text = unit.MovementSpeedOnSpawn + GetAddition(((!WarpartyNetworkBehaviour.isServer ? unit.MovementSpeed : unit.GetCurrentMovementSpeed())), unit.MovementSpeedOnSpawn);
        }
        else
        {
            _movementSpeedValueLabel.transform.parent.gameObject.SetActive(false);
        }

        // The storage components are fetched by type here, while the per-frame refresh reads them
        // through the villager behaviour.
        if (unit.UnitEntityType == UnitEntityType.ET_Villager && (unit.OwnerIsLocalPlayer() || WarpartyPlayer.Local.IsObserver))
        {
            _queueItems.SetActive(false);
            _resourceInfo.gameObject.SetActive(true);

            _crystalNodeLabel.transform.parent.gameObject.SetActive(false);
            _foodNodeLabel.transform.parent.gameObject.SetActive(false);
            var entityFoodStorageComponent = unit.GetComponent<EntityFoodStorageComponent>();
            _foodLabel.text = entityFoodStorageComponent.GetCurrentResource() + "/" + entityFoodStorageComponent.MaxResources;
            var entityCrystalStorageComponent = unit.GetComponent<EntityCrystalStorageComponent>();
            _crystalLabel.text = entityCrystalStorageComponent.GetCurrentResource() + "/" + entityCrystalStorageComponent.MaxResources;
        }
        else if (unit.GetComponent<EntityAIBehaviourTrader>() && (unit.OwnerIsLocalPlayer() || WarpartyPlayer.Local.IsObserver))
        {
            // Any entity with an EntityAIBehaviourTrader qualifies here, because Unity's implicit
            // bool treats a missing component as false.
            _queueItems.SetActive(false);
            _resourceInfo.gameObject.SetActive(false);

            _crystalNodeLabel.transform.parent.gameObject.SetActive(true);
            _foodNodeLabel.transform.parent.gameObject.SetActive(false);
            var entityCrystalStorageComponent = unit.GetComponent<EntityCrystalStorageComponent>();
            _crystalNodeLabel.text = entityCrystalStorageComponent.GetCurrentResource() + "/" + entityCrystalStorageComponent.MaxResources;
        }
        else
        {
            _resourceInfo.gameObject.SetActive(false);
            _crystalNodeLabel.transform.parent.gameObject.SetActive(false);
            _foodNodeLabel.transform.parent.gameObject.SetActive(false);
        }

        if (!unit.OwnerIsLocalPlayer() && !WarpartyPlayer.Local.IsObserver)
        {
            _queueItems.SetActive(false);
        }
    }

    /// <summary>
    /// Formats the difference between a current and a starting stat as text to append after the
    /// starting value.
    /// </summary>
    string GetAddition(float currentValue, float startValue)
    {
        // The difference is rounded to one decimal. For example, 12.34 against 10 gives 2.3 and
        // returns " +2.3" in green, while 8 against 10 returns " -2" in red. No change returns a
        // single space.
        var num = (float)Math.Round(currentValue - startValue, 1);
        var text = " " + ((num != 0f) ? ((!(num > 0f)) ? "<color=\"red\">-" + Mathf.Abs(num) + "</color>" : "<color=\"green\">+" + Mathf.Abs(num) + "</color>") : string.Empty);
        return text;
    }

    /// <summary>
    /// Rebuilds the multi panel from the player's selection. Type groups and tabs are built from
    /// the whole selection, but the frames are built only from CurrentlyShowingEntities.
    /// </summary>
    private void SetMultipleSelectionUnits()
    {
        // Only an empty list is refilled, taking the first 25 selected entities. A list kept from
        // a type-group or tab click keeps its order.
        if(CurrentlyShowingEntities.Count == 0)
        {
            for(int i = 0; i < Mathf.Min(_player.oSelected.Count, 25); i++)
            {
                CurrentlyShowingEntities.Add(_player.oSelected[i]);
            }
        }
        // A 60-unit selection fills tabs 0, 1 and 2 with 25, 25 and 10 entities, and adds each
        // unit to the group of its type.
        for (int i = 0; i < _player.oSelected.Count; i++)
        {
            AddUnitToTypeGroup(_player.oSelected[i]);
            AddUnitToSelectionTab(_player.oSelected[i]);
        }
        for (int i = 0; i < 24; i++)
        {
            if (i < CurrentlyShowingEntities.Count)
            {
                var unit = CurrentlyShowingEntities[i];
                ShowFrame(i);
                AddUnitToMultipleSelection(_selectedUnitItems[i], unit);
            }
            else
            {
                // Frame 0 is never hidden by this loop.
                if (i > 0) HideFrame(i);
            }
        }
        // Re-finds the remembered group by unit type, because ClearAllSelections reassigned the
        // slots. The lookup is skipped on the frame the cycle input fires, and the memory is
        // cleared once used.
        if (!InputController.Instance.GetButtonDown("MoveThroughTypeGroups") && _currentlySelectedUnitType != UnitEntityType.ET_None)
        {
            var indexOfCurrentlySelectedTypeGroup = _typeGroupItems.FindIndex(x => x.CurrentUnitTypeInGroup == _currentlySelectedUnitType);
            if(indexOfCurrentlySelectedTypeGroup >= 0)
            {
                _currentTypeGroupSelected = indexOfCurrentlySelectedTypeGroup;
                OnClickSelectUnitsOfType(_currentTypeGroupSelected, false);
            }
            _currentlySelectedUnitType = UnitEntityType.ET_None;
        }
        // This runs for every multi rebuild and relies on the highlighted group being non-empty.
        _currentlySelectedUnit.UnitImage.sprite = _typeGroupItems[_currentTypeGroupSelected].UnitImage.sprite;
        _currentlySelectedNameText.text = Language.Get(_typeGroupItems[_currentTypeGroupSelected].EntitiesInGroup[0].UIComponent.nameLanguageCode);


    }

    /// <summary>
    /// Empties every tab and type group and hides their widgets. Group slot widgets are shown again
    /// only when AddUnitToTypeGroup claims a slot.
    /// </summary>
    private void ClearAllSelections()
    {
        for (int i = 0; i < _selectionTabAmounts.Count; i++)
        {
            _selectionTabAmounts[i].EntitiesInGroup.Clear();
            _selectionTabAmounts[i].ParentObject.SetActive(false);
        }
        for (int i = 0; i < _typeGroupItems.Count; i++)
        {
            _typeGroupItems[i].EntitiesInGroup.Clear();
            _typeGroupItems[i].CurrentUnitTypeInGroup = UnitEntityType.ET_None;
            _typeGroupItems[i].CurrentBuildingTypeInGroup = BuildingEntityType.ET_None;
            _typeGroupItems[i].UnitTypeAmount.text = Str0;
            _typeGroupItems[i].UnitTypeAmount.gameObject.transform.parent.gameObject.SetActive(false);
        }
    }

    private void ClearEmptyTabs()
    {
        for (int i = 0; i < _selectionTabAmounts.Count; i++)
        {
            if (_selectionTabAmounts[i].EntitiesInGroup.Count == 0)
            {
                _selectionTabAmounts[i].ParentObject.SetActive(false);
            }
        }
    }

    private void HideFrame(int i)
    {
        _selectedUnitItems[i].ParentObject.SetActive(false);
    }

    private void ShowFrame(int i)
    {
        _selectedUnitItems[i].ParentObject.SetActive(true);
    }

    /// <summary>
    /// Binds one frame to one entity by setting the tooltip, linked entity, health bar, portrait
    /// and queue indicator. The frame's click then acts on that entity.
    /// </summary>
    private void AddUnitToMultipleSelection(SelectedUnitItem selectedUnitItem, BaseEntity entity)
    {
        // Unity's implicit bool skips frames whose InfoPanelTrigger is missing or destroyed.
        if (selectedUnitItem.InfoPanel)
        {
            selectedUnitItem.InfoPanel.Init(Language.Get(entity.UIComponent.nameLanguageCode),
                Language.Get(entity.UIComponent.descriptionLanguageCode), InfoPanelTrigger.ToolTipType.TTT_GAME_TOOL_TIP);
        }
        selectedUnitItem.LinkedEntity = entity;
        if (entity.HasHealthComponent)
        {
            selectedUnitItem.HealthBar.fillAmount = entity.HealthComponent.GetHealth() / entity.HealthComponent.MaxHealth;
            if (selectedUnitItem.HealthBar.fillAmount > 0.66f)
            {
                selectedUnitItem.HealthBar.sprite = _player.HighHealth;
            }
            else if (selectedUnitItem.HealthBar.fillAmount > 0.33f)
            {
                selectedUnitItem.HealthBar.sprite = _player.MediumHealth;
            }
            else
            {
                selectedUnitItem.HealthBar.sprite = _player.LowHealth;
            }
        }
        selectedUnitItem.UnitImage.sprite = entity.UIComponent.portrait;

        if (entity.HasAbilityCollection && entity.UnitEntityType != UnitEntityType.ET_Villager)
        {
            if (!selectedUnitItem.QueueItems.activeSelf)
            {
                selectedUnitItem.QueueItems.SetActive(true);
            }

            for (var i = 0; i < selectedUnitItem.UnitQueueItems.Count; i++)
            {
                // Same count − 1 rule as in UpdateMultiUnitInfo. SetActive is called only when the
                // state differs.
                var toggle = i + 1 == entity.AbilityCollection.aConstructionqueue.Count;
                if (selectedUnitItem.UnitQueueItems[i].gameObject.activeSelf != toggle)
                {
                    selectedUnitItem.UnitQueueItems[i].gameObject.SetActive(toggle);
                }
            }
        }
        else if (selectedUnitItem.QueueItems.activeSelf)
        {
            selectedUnitItem.QueueItems.SetActive(false);
        }
    }

    /// <summary>
    /// An entity joins the first group whose unit and building types both match. If none matches,
    /// it claims the first slot with both types ET_None. A sixteenth distinct type finds no slot
    /// and is not added to any group.
    /// </summary>
    private void AddUnitToTypeGroup(BaseEntity entity)
    {
        for (int i = 0; i < _typeGroupItems.Count; i++)
        {
            if(_typeGroupItems[i].CurrentUnitTypeInGroup == entity.UnitEntityType && _typeGroupItems[i].CurrentBuildingTypeInGroup == entity.BuildingEntityType)
            {
                _typeGroupItems[i].EntitiesInGroup.Add(entity);
                _typeGroupItems[i].UnitTypeAmount.text = _typeGroupItems[i].EntitiesInGroup.Count.ToString();
                return;
            }
        }
        for (int i = 0; i < _typeGroupItems.Count; i++)
        {
            if (_typeGroupItems[i].CurrentUnitTypeInGroup == UnitEntityType.ET_None && _typeGroupItems[i].CurrentBuildingTypeInGroup == BuildingEntityType.ET_None)
            {
                if(!_typeGroupItems[i].UnitTypeAmount.gameObject.transform.parent.gameObject.activeSelf)
                {
                    // The slot's widget is hidden by ClearAllSelections and becomes visible when
                    // the slot is first claimed.
                    _typeGroupItems[i].UnitTypeAmount.gameObject.transform.parent.gameObject.SetActive(true);
                }

                _typeGroupItems[i].EntitiesInGroup.Add(entity);
                _typeGroupItems[i].CurrentUnitTypeInGroup = entity.UnitEntityType;
                _typeGroupItems[i].CurrentBuildingTypeInGroup = entity.BuildingEntityType;
                _typeGroupItems[i].UnitImage.sprite = entity.UIComponent.portrait;
                _typeGroupItems[i].UnitTypeAmount.text = _typeGroupItems[i].EntitiesInGroup.Count.ToString();
                return;
            }
        }
    }

    private void AddUnitToSelectionTab(BaseEntity entity)
    {
        for (int i = 0; i < _selectionTabAmounts.Count; i++)
        {
            // Tabs fill in order up to 25 each. Once all 14 are full, further entities are not
            // added to any tab.
            if (_selectionTabAmounts[i].EntitiesInGroup.Count < 25)
            {
                if (!_selectionTabAmounts[i].ParentObject.activeSelf)
                {
                    _selectionTabAmounts[i].ParentObject.SetActive(true);
                }

                _selectionTabAmounts[i].EntitiesInGroup.Add(entity);
                _selectionTabAmounts[i].SelectionInTabAmount.text = _selectionTabAmounts[i].EntitiesInGroup.Count.ToString();
                return;
            }
        }
    }

    /// <summary>
    /// Click on a single frame. The outcome depends on the modifier keys, and the result goes to
    /// _player.SelectGroup.
    /// </summary>
    private void OnClickMoveUnitToFocus(BaseEntity entity)
    {
        // Unity's implicit bool also rejects an entity that has been destroyed.
        if (!entity) return;

        ActionButtonPanelUI.ShouldRefreshSelection = true;
        ShouldRefreshSelection = true;
        var newEntities = new List<BaseEntity>();
        // Shift+Ctrl drops every entity of the clicked type. Ctrl alone keeps only that type.
        // Shift alone drops just the clicked entity. No modifier selects only the clicked entity.
        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftControl))
        {
            newEntities.AddRange(_player.oSelected);
            for (int i = 0; i < newEntities.Count; i++)
            {
                if (newEntities[i].BuildingEntityType == entity.BuildingEntityType && newEntities[i].UnitEntityType == entity.UnitEntityType)
                {
                    newEntities.RemoveAt(i);
                    // Stepping back after RemoveAt keeps the loop from skipping the element that
                    // moved into slot i.
                    i--;
                }
            }
        }
        else if (Input.GetKey(KeyCode.LeftControl))
        {
            newEntities.AddRange(_player.oSelected);
            for (int i = 0; i < newEntities.Count; i++)
            {
                if (newEntities[i].BuildingEntityType != entity.BuildingEntityType || newEntities[i].UnitEntityType != entity.UnitEntityType)
                {
                    newEntities.RemoveAt(i);
                    i--;
                }
            }
        }
        else if (Input.GetKey(KeyCode.LeftShift))
        {
            newEntities.AddRange(_player.oSelected);
            newEntities.Remove(entity);
        }
        else
        {
            newEntities.Add(entity);
        }
        _player.SelectGroup(newEntities);
        // Clearing makes the rebuild, when it sees the changed selection, refill the frames from
        // the new selection.
        CurrentlyShowingEntities.Clear();
    }

    /// <summary>
    /// Click or cycle on a type group. enableMods false ignores Shift and Ctrl.
    /// </summary>
    private void OnClickSelectUnitsOfType(int i, bool enableMods = true)
    {
        // The flags are raised even when the group is empty and the method returns early.
        ActionButtonPanelUI.ShouldRefreshSelection = true;
        ShouldRefreshSelection = true;
        if(_typeGroupItems[i].EntitiesInGroup.Count <= 0)
        {
            return;
        }
        if (enableMods)
        {
            if (Input.GetKey(KeyCode.LeftShift))
            {
                // Shift builds the new selection as the current one minus this group. The player
                // then reselects from oMouseOverTargets.
                _player.oMouseOverTargets = new List<BaseEntity>(_player.oSelected);
                foreach (var t in _typeGroupItems[i].EntitiesInGroup)
                {
                    _player.oMouseOverTargets.Remove(t);
                }
                _player.ReselectCurrentGroup();
                CurrentlyShowingEntities.Clear();
                return;
            }
            if (Input.GetKey(KeyCode.LeftControl))
            {
                // Ctrl replaces the selection with only this group's entities.
                _player.oMouseOverTargets.Clear();
                _player.oMouseOverTargets.AddRange(_typeGroupItems[i].EntitiesInGroup);
                _player.ReselectCurrentGroup();
                CurrentlyShowingEntities.Clear();
                return;
            }
        }

        // Without modifiers the selection itself is unchanged. The group's entities move to the
        // front of CurrentlyShowingEntities, so with [A1, B1, A2] and group B chosen, the frames
        // show [B1, A1, A2].
        foreach(var entity in _typeGroupItems[i].EntitiesInGroup)
        {
            CurrentlyShowingEntities.Remove(entity);
        }
        CurrentlyShowingEntities.InsertRange(0, _typeGroupItems[i].EntitiesInGroup);

        _currentTypeGroupSelected = i;
        _currentlySelectedUnitType = _typeGroupItems[i].CurrentUnitTypeInGroup;
        _currentlySelectedUnit.UnitImage.sprite = _typeGroupItems[i].UnitImage.sprite;
        _currentlySelectedNameText.text = Language.Get(_typeGroupItems[i].EntitiesInGroup[0].UIComponent.nameLanguageCode);

    }

    /// <summary>
    /// Click on a tab. Shift removes the tab's entities from the selection, Ctrl keeps only them,
    /// and a plain click shows only that tab's entities in the frames without changing the
    /// selection.
    /// </summary>
    private void OnClickSelectUnitsOfTab(int i)
    {
        ActionButtonPanelUI.ShouldRefreshSelection = true;
        ShouldRefreshSelection = true;
        if (Input.GetKey(KeyCode.LeftShift))
        {
            _player.oMouseOverTargets = new List<BaseEntity>(_player.oSelected);
            foreach (var t in _selectionTabAmounts[i].EntitiesInGroup)
            {
                _player.oMouseOverTargets.Remove(t);
            }
            _player.ReselectCurrentGroup();
            CurrentlyShowingEntities.Clear();
            return;
        }
        if (Input.GetKey(KeyCode.LeftControl))
        {
            _player.oMouseOverTargets.Clear();
            foreach (var t in _selectionTabAmounts[i].EntitiesInGroup)
            {
                _player.oMouseOverTargets.Add(t);
            }
            _player.ReselectCurrentGroup();
            CurrentlyShowingEntities.Clear();
            return;
        }
        if (_selectionTabAmounts[i].EntitiesInGroup.Count > 0)
        {
            CurrentlyShowingEntities.Clear();
            CurrentlyShowingEntities.AddRange(_selectionTabAmounts[i].EntitiesInGroup);
        }
    }

    /// <summary>
    /// Click on control group i. Right clicks with a selection edit the group, a left click selects
    /// the group, and a right click with nothing selected does nothing.
    /// </summary>
    private void OnClickControlGroup(int i)
    {
        ActionButtonPanelUI.ShouldRefreshSelection = true;
        ShouldRefreshSelection = true;

        // A right click counts while button 1 is pressed, held or released this frame, so the
        // handler catches it whichever phase the button event fires in.
        var rightClicked = Input.GetMouseButtonDown(1) || Input.GetMouseButton(1) || Input.GetMouseButtonUp(1);

        // Ctrl+Shift+right click uses the player's unique-control-group operation. Without Ctrl
        // held, the Shift branch below applies.
        if (_player.oSelected.Count > 0 && Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftShift))
        {
            if (rightClicked)
            {
                _player.AddToUniqueControlGroup(i);
                return;
            }
        }

        if (_player.oSelected.Count > 0 && Input.GetKey(KeyCode.LeftShift))
        {
            if (rightClicked)
            {
                // Shift+right click toggles: if the selection consists only of this group's units
                // they are removed from it, otherwise the selection is added to it.
                if (_player.HasOnlyControlGroupUnitsSelected(i))
                {
                    _player.RemoveSelectedFromControlGroup(i);
                }
                else
                {
                    _player.AddSelectionToControlGroup(i);
                }
                return;
            }
        }

        if (_player.oSelected.Count > 0)
        {
            if (rightClicked)
            {
                // A plain right click replaces the group's content with the selection.
                _player.SetSelectionToControlGroup(i);
                return;
            }
        }

        if (!rightClicked)
        {
            _player.SelectControlGroup(i);
        }
    }

    /// <summary>
    /// Asks the server, through the construction manager command, to remove queue position i (0 for
    /// the main slot, 1–4 for the secondary slots) from the entity shown in the single panel.
    /// Observers are refused.
    /// </summary>
    private void OnClickRemoveFromQueue(int i)
    {
        if (WarpartyPlayer.Local.IsObserver) return;
        if (CurrentlyShowingEntities.Count < 1) return;
        var unit = CurrentlyShowingEntities[0];
        
        // The index is checked against the current queue length, since the slot may be stale by
        // the time the click arrives.
        if (unit && i < unit.AbilityCollection.aConstructionqueue.Count)
        {
            WarpartyPlayer.Local.oConstructionManager.CmdRequestConstructionRemoval(unit.gameObject, i, true);
            ActionButtonPanelUI.ShouldRefreshSelection = true;
        }
    }
    #endregion

    #region Classes
    /// <summary>
    /// One queue slot's icon image and tooltip.
    /// </summary>
    public class QueueItem
    {
        public Image UnitIcon;

        public InfoPanelTrigger InfoPanel;
    }

    /// <summary>
    /// One type group slot. Both type fields at ET_None mark the slot as free for
    /// AddUnitToTypeGroup.
    /// </summary>
    public class TypeGroupItem
    {
        public Image UnitImage;

        public TMPro.TextMeshProUGUI UnitTypeAmount;

        public UnitEntityType CurrentUnitTypeInGroup;

        public BuildingEntityType CurrentBuildingTypeInGroup;

        public List<BaseEntity> EntitiesInGroup = new List<BaseEntity>();

        public Button SelectTypeBtn;
    }

    /// <summary>
    /// One unit frame and the entity bound to it. It is also reused, partly filled, for the centre
    /// highlighted unit.
    /// </summary>
    private class SelectedUnitItem
    {
        public Image UnitImage;

        public GameObject QueueItems;
        public List<Image> UnitQueueItems = new List<Image>();

        public Image HealthBar;

        public GameObject ParentObject;

        public Button SelectUnitBtn;

        public BaseEntity LinkedEntity;
        public InfoPanelTrigger InfoPanel;
    }

    /// <summary>
    /// One control group button, with the count and entity list from the last UpdateControlGroups
    /// pass.
    /// </summary>
    private class ControlGroupItem
    {
        public Image UnitImage;
        /// <summary>
        /// -1 can never equal a real count, so the first refresh always writes the count text.
        /// </summary>
        public int UnitAmount = -1;
        public TMPro.TextMeshProUGUI UnitAmountText;
        public RightClickableButton ControlGroupBtn;
        public List<BaseEntity> EntitiesInGroup = new List<BaseEntity>();
        public UnitEntityType MostProminentUnitEntity;
        public BuildingEntityType MostProminentBuildingEntity;
        public GameObject ControlGroupGameObject;
    }

    /// <summary>
    /// One tab of up to 25 entities, with its count label and button.
    /// </summary>
    private class SelectionTabItem
    {
        public TMPro.TextMeshProUGUI SelectionInTabAmount;
        public GameObject ParentObject;
        public Button SelectUnitsBtn;
        public List<BaseEntity> EntitiesInGroup = new List<BaseEntity>();
    }
    #endregion
}
