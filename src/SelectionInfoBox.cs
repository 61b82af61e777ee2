/*
 * Drives the bottom HUD's selection info: one entity gets a name, description, portrait and stats
 * panel, several get a grid of pooled SelectionIcon slots plus type-grouped GroupSelectionButton
 * entries. The constructor finds the UI nodes by name under the PlayerUI window and fills both
 * pools, reusing existing children and instantiating prefabs up to 22 icons and 12 group buttons.
 * Fill clears the pools and picks the single or multiple layout; Update, called by the owner, then
 * refreshes either the stats text or the grid every fifteenth frame. Icons call
 * UpdateSelectionGroup to push a changed selection back to the local HumanPlayer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Serialization;

public class SelectionInfoBox {
    private TextMeshProUGUI _name;
    private TextMeshProUGUI _shortDescriptionLine;
    private TextMeshProUGUI _statsLine;
    private Image _portrait;

    private Transform _playerUIRoot;
    private Transform _bottomInfoBoxRoot;
    private Transform _oneSelectionPanel;
    private Transform _multipleSelectionPanel;
    private Transform _bottomHUDSize;
    
    private EntityUIComponent _singleSelectedEntityUI;
    
    private readonly GameObject _selectionIcon;
    private readonly GameObject _groupSelectionButton;

    //Grid for squads
    private List<SelectionIcon> _cachedSelectionIcons = new List<SelectionIcon>();
    private Vector2 _iconStartPosition = new Vector2(40, -115);
    private int _maxAllowedIcons = 22;
    private int _maxGroupSelections = 12;

    //Grid for group selection
    private List<GroupSelectionButton> _cachedGroupSelectionIcons = new List<GroupSelectionButton>();
    private Vector2 _groupBtnStartPosition = new Vector2(40, -75);
    private readonly float _groupBtnXOffset = 65;
    private readonly float _groupBtnYOffset = 32;

    /// <summary>
    /// Lookups run in this order because each node is found under the previous one; the
    /// multiple-selection panel sits beside BottomInfoBox under BottomHUDSize, not inside it.
    /// </summary>
    public SelectionInfoBox() {
        _playerUIRoot = UIManager.Instance.FindWindowRoot("PlayerUI");
        _bottomHUDSize = _playerUIRoot.Find("BottomHUDSize");
        _bottomInfoBoxRoot = _bottomHUDSize.Find("BottomInfoBox");
        _oneSelectionPanel = _bottomInfoBoxRoot.Find("1SelectionPanel");
        _multipleSelectionPanel = _bottomHUDSize.Find("MultipleSelectionPanel");
        _name = UIManager.Instance.FindTextMeshProUGUI(_bottomInfoBoxRoot, "itemName");
        _shortDescriptionLine = UIManager.Instance.FindTextMeshProUGUI(_bottomInfoBoxRoot, "itemShortDescription");
        _statsLine = UIManager.Instance.FindTextMeshProUGUI(_bottomInfoBoxRoot, "itemStats");
        _portrait = UIManager.Instance.FindImage(_bottomInfoBoxRoot, "ItemImage");
       
        _selectionIcon = Resources.Load("Prefabs/UI/SelectionIcon") as GameObject;
        _groupSelectionButton = Resources.Load("Prefabs/UI/GroupSelectionBtn") as GameObject;
        
        // Passing true also collects icons on inactive children, so slots placed in the scene are
        // reused rather than duplicated.
        SelectionIcon[] icons = _multipleSelectionPanel.GetComponentsInChildren<SelectionIcon>(true);
        for (int i = 0; i < icons.Length; i++) {
            icons[i].Init(false);
            _cachedSelectionIcons.Add(icons[i]);
        }
        
        // Tops the pool up to _maxAllowedIcons; with 3 icons already in the panel, 19 are created,
        // named 3_SelectionIcon up to 21_SelectionIcon.
        for (int i = _cachedSelectionIcons.Count; i < _maxAllowedIcons; i++) {
            GameObject go = MonoBehaviour.Instantiate(_selectionIcon, _multipleSelectionPanel);
            go.transform.localScale = Vector3.one;
            go.transform.name = i + "_SelectionIcon";
            SelectionIcon selectionIcon = go.GetComponent<SelectionIcon>();
            _cachedSelectionIcons.Add(selectionIcon);
            selectionIcon.Init(false);
        }

        //Group Selection
        GroupSelectionButton[] selectButtons = _multipleSelectionPanel.GetComponentsInChildren<GroupSelectionButton>(true);
        for (int i = 0; i < selectButtons.Length; i++) {
            selectButtons[i].Init(false);
            _cachedGroupSelectionIcons.Add(selectButtons[i]);
        }

        // Column counter for the new buttons, cycling 0 to 3; the row comes from i itself.
        int offsetTurn = 0;
        for (int i = _cachedGroupSelectionIcons.Count; i < _maxGroupSelections; i++) {
            GameObject go = MonoBehaviour.Instantiate(_groupSelectionButton);
            go.transform.SetParent(_multipleSelectionPanel);
            // SetParent keeps the world transform by default, which can change the local scale, so
            // it is reset after parenting.
            go.transform.localScale = Vector3.one;
            go.transform.name = "Group_" + _cachedGroupSelectionIcons.Count + "_SelectionIcon";
            if (offsetTurn == 4) {
                offsetTurn = 0;
            }
            // Row index i / 4, clamped to 3. With no existing buttons, i = 5 gives column 1, row
            // 1, so the button lands at (40 + 65, -75 + 32) = (105, -43); rows move upwards
            // because the y offset is positive.
            int yOffsetTurn = Mathf.Clamp(i / 4, 0, 3);
            go.GetComponent<RectTransform>().anchoredPosition = new Vector2(_groupBtnStartPosition.x + offsetTurn * _groupBtnXOffset, _groupBtnStartPosition.y + _groupBtnYOffset * yOffsetTurn);
            offsetTurn++;
            GroupSelectionButton selectionIcon = go.GetComponent<GroupSelectionButton>();
            selectionIcon.Init(false);
            _cachedGroupSelectionIcons.Add(selectionIcon);
        }
    }

    /// <summary>
    /// The info box root is shown even for an empty list, but then neither panel is refilled.
    /// </summary>
    public void Fill(List<BaseEntity> selectedEntities) {
        CleanUpPreviousIcons();
        _bottomInfoBoxRoot.gameObject.SetActive(true);
        if (selectedEntities.Count == 0) {
            return;
        }

        if (selectedEntities.Count == 1) {
            FillWith1Item(selectedEntities[0]);
        } else {
            FillWithMultipleItems(selectedEntities);
        }
    }

    /// <summary>
    /// Keeps the entity's UI component so Update can refresh the stats line; an entity without one
    /// hides all four fields instead.
    /// </summary>
    void FillWith1Item(BaseEntity baseEntity) {
        _multipleSelectionPanel.gameObject.SetActive(false);
        _oneSelectionPanel.gameObject.SetActive(true);
        
        EntityUIComponent oUIComponent = baseEntity.UIComponent;
        this._singleSelectedEntityUI = oUIComponent;
        if (oUIComponent != null) {
            _name.enabled = true;
            _name.text = Language.Get(oUIComponent.nameLanguageCode);

            _shortDescriptionLine.enabled = true;
            _shortDescriptionLine.text = Language.Get(oUIComponent.descriptionLanguageCode);

            _portrait.enabled = true;
            _portrait.sprite = oUIComponent.portrait;

            _statsLine.enabled = true;
            _statsLine.text = oUIComponent.GetStatList();
        } else {
            _name.enabled = false;
            _shortDescriptionLine.enabled = false;
            _portrait.enabled = false;
            _statsLine.enabled = false;
        }
    }

    /// <summary>
    /// Clearing the single-entity reference makes Update switch to refreshing the grid.
    /// </summary>
    private void FillWithMultipleItems(List<BaseEntity> selectedEntities) {
        _singleSelectedEntityUI = null;
        foreach (SelectionIcon selectionIcon in _cachedSelectionIcons) {
            selectionIcon.Init(false);
        }
        _multipleSelectionPanel.gameObject.SetActive(true);
        _oneSelectionPanel.gameObject.SetActive(false);
        
        for (int index = 0; index < selectedEntities.Count; index++) {
            SelectionIcon entityIcon = null;
            foreach (SelectionIcon sel in _cachedSelectionIcons) {
                // Takes the first free slot, or the slot already bound to this entity. Every slot
                // was just reset, so entity k normally lands in slot k; past 22 entities no slot
                // is found and entityIcon stays null.
                if (!sel.IsActive || sel.linkedEntity == selectedEntities[index]) {
                    sel.Init(selectedEntities[index], this);
                    entityIcon = sel;
                    break;
                }
            }
            GroupSelectionButton groupButton = null;
            for (int i = 0; i < _cachedGroupSelectionIcons.Count; i++) {
                GroupSelectionButton gb = _cachedGroupSelectionIcons[i];
                // Buttons with no linked entities are skipped, so only groups already in use can
                // be matched by type.
                if (gb.linkedEntities == null || gb.linkedEntities.Count <= 0) {
                    continue;
                }

                // A group matches only when both the unit type and the building type equal the
                // entity's.
                if ((gb.UnitType == selectedEntities[index].UnitEntityType) && (gb.BuildingType == selectedEntities[index].BuildingEntityType)) {
                        groupButton = gb;
                        break;
                }
            }
            
            // No matching group: the first inactive button is set up with this entity; if every
            // button is active, groupButton stays null.
            if (!groupButton) {
                for (int i = 0; i < _cachedGroupSelectionIcons.Count; i++) {
                    if (!_cachedGroupSelectionIcons[i].IsActive) {
                        _cachedGroupSelectionIcons[i].Init(selectedEntities[index], this);
                        groupButton = _cachedGroupSelectionIcons[i];
                        break;
                    }
                }
            } else {
                // The Contains check keeps an entity from being passed to the same group twice.
                if (!groupButton.linkedEntities.Contains(selectedEntities[index])) {
                    groupButton.Init(selectedEntities[index], this);
                }
            }

            // Sets the group on the icon slot the entity went into.
            if (entityIcon != null) {
                // The slot remembers its group button, which may be null, so the grid refresh can
                // reach it.
                entityIcon.groupSelectBtn = groupButton;
            }
        }

        UpdateMultiSelectionGrid();
    }

    /// <summary>
    /// Runs every fifteenth frame; the stats text is rebuilt for a single selection, the grid
    /// re-laid otherwise.
    /// </summary>
    public void Update() {
        if (Time.frameCount % 15 == 0) {
            if (_singleSelectedEntityUI == null) {
                UpdateMultiSelectionGrid();
            } else if (_singleSelectedEntityUI != null) {
                _statsLine.text = _singleSelectedEntityUI.GetStatList();
            }
        }       
    }

    /// <summary>
    /// Lays out slots on a 4-wide grid starting at _iconStartPosition with 50-unit steps.
    /// maxNonScrollingIcons is 4 * 3 + 3 = 15, so slots 0 to 14 sit on the grid, e.g. slot 6 at (40
    /// + 100, -115 - 50) = (140, -165).
    /// </summary>
    private void UpdateMultiSelectionGrid() {
        for (int i = 0; i < _cachedSelectionIcons.Count; i++) {
            // Slots that are active yet have no linked entity ask their group button to recount.
            if (_cachedSelectionIcons[i].linkedEntity == null && _cachedSelectionIcons[i].IsActive && _cachedSelectionIcons[i].groupSelectBtn != null)
                _cachedSelectionIcons[i].groupSelectBtn.UpdateAmount();
            float xOffset = 50;
            float yOffset = -50;
            int gridWidth = 4;
            int gridHeight = gridWidth;
            int xloop = i % gridWidth;
            int yloop = Mathf.Clamp(i / gridWidth, 0, gridHeight);
            
            int maxNonScrollingIcons = gridWidth * (gridHeight - 1) + (gridHeight - 1);
            
            // Stops once i reaches _maxAllowedIcons + 1, which needs more than 23 slots in the
            // pool.
            if (i - 1 == _maxAllowedIcons) {
                break;
            }
            
            // Overflow slots from index 15 sit in the last row, starting at (140, -265) over slot
            // 14 and stepping 7 units right each; their buttons are disabled and moving them to
            // sibling index 0 draws them behind the others.
            if (i >= maxNonScrollingIcons) {
                float xOffSetScrolling = 7; //adjusts the spacing between the non scrolling icons depending on how many icons are over that
                int leftOverIcons = i - maxNonScrollingIcons;
                _cachedSelectionIcons[i].rectTransform.anchoredPosition = new Vector2(_iconStartPosition.x + xOffset * 2 + (xOffSetScrolling * leftOverIcons), _iconStartPosition.y + yOffset * (gridHeight - 1));
                _cachedSelectionIcons[i].btn.enabled = false;
                _cachedSelectionIcons[i].transform.SetSiblingIndex(0);
            } else {
                _cachedSelectionIcons[i].rectTransform.anchoredPosition = new Vector2(_iconStartPosition.x + xOffset * xloop, _iconStartPosition.y + yOffset * yloop);
                _cachedSelectionIcons[i].btn.enabled = true;
            }
        }
    }

    /// <summary>
    /// The grid is re-laid only when the local player has a HumanPlayer component; otherwise the
    /// request is dropped.
    /// </summary>
    public void UpdateSelectionGroup(List<BaseEntity> newEntities) {
        HumanPlayer player = WarpartyPlayer.Local.GetComponent<HumanPlayer>();
        if (player != null) {
            player.ChangeMouseoverSelection(newEntities.ToArray());
            UpdateMultiSelectionGrid();
        }
    }

    /// <summary>
    /// The null check lets Close run even if the constructor found no BottomInfoBox.
    /// </summary>
    public void Close() {
        CleanUpPreviousIcons();
        if (_bottomInfoBoxRoot != null) {
            _bottomInfoBoxRoot.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The truth checks skip pooled objects already destroyed; group buttons are asked to check for
    /// removed units rather than being reset.
    /// </summary>
    void CleanUpPreviousIcons() {
        for (int i = 0; i < _cachedSelectionIcons.Count; i++) {
            if (_cachedSelectionIcons[i]) {
                _cachedSelectionIcons[i].Init(false);
            }
        }

        for (int i = 0; i < _cachedGroupSelectionIcons.Count; i++) {
            if (_cachedGroupSelectionIcons[i]) {
                _cachedGroupSelectionIcons[i].CheckForRemovedUnits();
            }
        }
    }

    public void SetPanelScale(float scale) {
        
    }
}
