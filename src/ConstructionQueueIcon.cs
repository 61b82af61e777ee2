/*
 * Drives one slot icon in a construction queue display: it shows a queued item's sprite with a
 * fill bar of its progress, and turns clicks into construction removal requests. An icon is set up
 * in one of two ways: live, bound to a queue item and its collection, or as an empty, hidden,
 * non-raycast slot holding an index. Each frame a live icon recomputes its fill from the item's
 * remaining and base times, and raises CleanUpNow once the time runs out. It only raises that flag
 * and does nothing further with it. Clicks send removal commands through the local player's
 * construction manager, then flag the selection and action panels to refresh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class ConstructionQueueIcon : MonoBehaviour
{
    /// <summary>
    /// Set true by Update when the bound item's time runs out; both Init overloads reset it to
    /// false.
    /// </summary>
    [HideInInspector]
    public bool CleanUpNow;

    public bool IsActive;

    public Image icon;
    public Image amountFrame;
    public Text amountLabel;
    public Image progressBar;
    public Image progressBarBack;

    private RectTransform rectTransform;
    /// <summary>
    /// Slot index given by Init(int); OnClick uses it for a plain removal request, and the other
    /// Init overload leaves it unchanged.
    /// </summary>
    private int index;

    /// <summary>
    /// Bound by the first Init overload; Update and OnClick read its times and target types.
    /// </summary>
    private EntityConstructionAbilityCollectionComponent.ConstructionQueueItem queueItem;
    private EntityConstructionAbilityCollectionComponent constructionCollection;

    private void Awake()
    {
        progressBar.fillAmount = 0;

        amountFrame.enabled = false;
        amountLabel.enabled = false;
        icon.enabled = false;

        // Needs a Button on the same object; the listener is added once here rather than in each
        // Init.
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    public void Init(EntityConstructionAbilityCollectionComponent.ConstructionQueueItem queueItem,
        EntityConstructionAbilityCollectionComponent constructionCollection)
    {
        CleanUpNow = false;
        this.queueItem = queueItem;
        this.constructionCollection = constructionCollection;

        IsActive = true;

        icon.sprite = queueItem.oConstrucionAbilityTarget.texIcon;
        icon.enabled = true;
        gameObject.SetActive(IsActive);
        // Fill is the completed fraction: a base time of 10 with 4 remaining gives 1 - 0.4 = 0.6.
        progressBar.fillAmount = 1f - queueItem.fTimeRemaining / queueItem.fBaseConstructionTime;

        rectTransform = GetComponent<RectTransform>();
        gameObject.layer = LayerMask.NameToLayer("UI");
    }

    public void Init(int index)
    {
        CleanUpNow = false;

        this.index = index;

        IsActive = false;

        icon.enabled = IsActive;

        rectTransform = GetComponent<RectTransform>();

        gameObject.SetActive(IsActive);
        // Empty slots are moved to Ignore Raycast, while the live Init puts icons on the UI layer.
        gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
    }

    public void UpdatePosition(Vector2 pos)
    {
        rectTransform.anchoredPosition = pos;
    }

    void Update()
    {
        if(!IsActive)
        {
            return;
        }

        progressBar.fillAmount = 1f - queueItem.fTimeRemaining/queueItem.fBaseConstructionTime;

        // The backing bar appears once some progress exists and hides again when the fill is
        // exactly zero.
        if (false == progressBarBack.gameObject.activeSelf)
        {
            if (progressBar.fillAmount > 0f)
            {
                progressBarBack.gameObject.SetActive(true);
            }
        }
        else
        {
            if (progressBar.fillAmount == 0f)
            {
                progressBarBack.gameObject.SetActive(false);
            }
        }

        if (!CleanUpNow)
        {
            // Time at or below zero counts as finished; outside the Init overloads the flag is
            // only raised, never lowered.
            if (queueItem.fTimeRemaining <= 0)
            {
                CleanUpNow = true;
            }
        }
    }

    private void OnClick()
    {
        if (!IsActive)
        {
            return;
        }

        // With the SmartQueue button held, removal targets entries matching this item's unit and
        // building types instead of a fixed index.
        if (InputController.Instance.GetButton("SmartQueue", false))
        {
            List<BaseEntity> selectedUnits = WarpartyPlayer.Local.oSelected;

            if (1 == selectedUnits.Count)
            {
                BaseEntity unit = selectedUnits[0];

                // Runs SmartQueueAmount passes over the single selected unit's queue; each pass
                // requests removal of the first matching entry at its current position, sent for
                // the construction collection's object.
                for (int w = 0; w < LevelGameState.Instance.SmartQueueAmount; ++w)
                {
                    for (int i = 0; i < unit.AbilityCollection.aConstructionqueue.Count; ++i)
                    {
                        var item = unit.AbilityCollection.aConstructionqueue[i];
                        if (item.oConstrucionAbilityTarget.UnitEntityType == queueItem.oConstrucionAbilityTarget.UnitEntityType &&
                            item.oConstrucionAbilityTarget.BuildingEntityType == queueItem.oConstrucionAbilityTarget.BuildingEntityType)
                        {
                            WarpartyPlayer.Local.oConstructionManager.CmdRequestConstructionRemoval(constructionCollection.gameObject, i, true);
                            break;
                        }
                    }
                }
            }
            else
            {
                foreach (BaseEntity unit in selectedUnits)
                {
                    if (unit != null)
                    {
                        // Only selected units with the same unit and building types as the
                        // collection's owner are touched, and each loses at most its first
                        // matching entry.
                        if (unit.HasAbilityCollection && unit.UnitEntityType == constructionCollection.oEntity.UnitEntityType && unit.BuildingEntityType == constructionCollection.oEntity.BuildingEntityType)
                        {
                            for (int i = 0; i < unit.AbilityCollection.aConstructionqueue.Count; ++i)
                            {
                                var item = unit.AbilityCollection.aConstructionqueue[i];

                                if (item.oConstrucionAbilityTarget.UnitEntityType == queueItem.oConstrucionAbilityTarget.UnitEntityType &&
                                    item.oConstrucionAbilityTarget.BuildingEntityType == queueItem.oConstrucionAbilityTarget.BuildingEntityType)
                                {
                                    // The removal is sent for the unit whose queue holds the index.
                                    WarpartyPlayer.Local.oConstructionManager.CmdRequestConstructionRemoval(unit.gameObject, i, true);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        else
        {
            // Without SmartQueue, a single request removes the entry at the stored index.
            WarpartyPlayer.Local.oConstructionManager.CmdRequestConstructionRemoval(constructionCollection.gameObject, index, true);
        }

        // Both panels are flagged to refresh whichever path ran, even when no matching entry was
        // found.
        SelectionInfoUI.ShouldRefreshSelection = true;
        ActionButtonPanelUI.ShouldRefreshSelection = true;
    }
}
