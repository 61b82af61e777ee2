/*
 * Drives the bottom HUD bar for a human player. The constructor builds the selection-info,
 * action-button and minimap panels, while the power panel is built later, inside Update, once the
 * player has five chosen powers. Each Update refreshes power (once built), minimap and selection
 * info, then passes the first shown entity, or null, to the action panel. If that first entity is
 * rebuildable, a non-rebuildable entity of the same kind is moved to the front first. Restart
 * resets the panels and clears the power flag so a fresh power panel is built.
 */
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class BottomBarUI
{
    #region PRIVATE MEMBERS
    private PowerUI _powerUI;
    private SelectionInfoUI _selectionInfoUI;
    private ActionButtonPanelUI _actionBtnPanelUI;
    public MinimapPanelUI MinimapUI;

    private HumanPlayer _player;
    /// <summary>
    /// False until a PowerUI exists; Restart clears it so the next Update rebuilds the panel from
    /// the current chosen powers.
    /// </summary>
    private bool _PowerInitialized;
    #endregion
    public BottomBarUI(WarpartyPlayer player)
    {
        _player = player.GetComponent<HumanPlayer>();
        _selectionInfoUI = new SelectionInfoUI(_player);
        _actionBtnPanelUI = new ActionButtonPanelUI(_player);
        MinimapUI = new MinimapPanelUI(_player);
    }

    public void Restart()
    {
        if (_selectionInfoUI != null)
            _selectionInfoUI.Restart();

        if (_actionBtnPanelUI != null)
            _actionBtnPanelUI.Restart();

        if (_powerUI != null)
            _powerUI.Restart();

        _PowerInitialized = false;
    }

    public UnitEntityType GetCurrentlySelectedEntityType()
    {
        return _selectionInfoUI.GetCurrentlySelectedEntityType();
    }

    public void Update()
    {
        // The PowerUI constructor reads ChosenPowers indexes 0 to 4, so it is only built once the
        // count is exactly five.
        if (_player.PowerHandler.ChosenPowers.Count == 5 && _PowerInitialized == false)
        {
            _powerUI = new PowerUI(_player);

            if(_powerUI != null)
                _PowerInitialized = true;
        }

        if(_PowerInitialized)
            _powerUI.Update();

        MinimapUI.Update();

        _selectionInfoUI.Update();
        if(_selectionInfoUI.CurrentlyShowingEntities.Count>0)
        {
            if (_selectionInfoUI.CurrentlyShowingEntities[0].HasRebuildableComponent)
            {
                // Stays 0 when no candidate is found, which leaves the list order untouched.
                int indexToSwap = 0;

                bool hasSwappedEnt = false;
                //we look for a replacement first, no scaffold
                for (int i = 0; i < _selectionInfoUI.CurrentlyShowingEntities.Count && !hasSwappedEnt; ++i)
                {
                    // An entity counts as the same kind if either its unit type or its building
                    // type matches the first entity; only entities differing in both are skipped.
                    if(_selectionInfoUI.CurrentlyShowingEntities[i].UnitEntityType != _selectionInfoUI.CurrentlyShowingEntities[0].UnitEntityType && 
                        _selectionInfoUI.CurrentlyShowingEntities[i].BuildingEntityType != _selectionInfoUI.CurrentlyShowingEntities[0].BuildingEntityType)
                    {
                        continue;
                    }
                    else if(!_selectionInfoUI.CurrentlyShowingEntities[i].HasRebuildableComponent)
                    {
                        hasSwappedEnt = true;
                        indexToSwap = i;

                    }
                }

                if(indexToSwap != 0)
                {
                    BaseEntity entToSwap = _selectionInfoUI.CurrentlyShowingEntities[indexToSwap];
                    // Moves the found entity to the front; entities before it shift one place
                    // back. For example, [A rebuildable, B, A plain] becomes [A plain, A
                    // rebuildable, B].
                    _selectionInfoUI.CurrentlyShowingEntities.RemoveAt(indexToSwap);
                    _selectionInfoUI.CurrentlyShowingEntities.Insert(0, entToSwap);
                }
            }

            // The action panel works from this single entity only, so the reordering above decides
            // which buttons appear.
            _actionBtnPanelUI.Update(_selectionInfoUI.CurrentlyShowingEntities[0]);
        }
        else
        {
            _actionBtnPanelUI.Update(null);
        }
    }
}
