/*
 * Drives one production row linked either to a building's construction queue or to a rebuildable
 * construction yard. It shows the source's icon and tooltip, selects the entity when clicked,
 * fills a progress bar each frame and destroys itself once its source or tracked queue item is
 * gone.
 */
using UnityEngine;
using UnityEngine.UI;


public class SpectatorProductionEntry : MonoBehaviour
{
    /// <summary>
    /// The queue item that was at the front when Init ran; the row follows only this item, never
    /// later ones.
    /// </summary>
    EntityConstructionAbilityCollectionComponent.ConstructionQueueItem _linkedQueueItem;

    [HideInInspector]
    public EntityConstructionAbilityCollectionComponent LinkedConstructionCollection;

    [HideInInspector]
    public EntityRebuildableComponent LinkedConstructionYard;
    
    public Image ConstructionBar;
    public Image Icon;
    public InfoPanelTrigger InfoPanel;
    public Button SelectionButton;

    public void Init(EntityConstructionAbilityCollectionComponent constructionAbilityCollectionComponent)
    {
        LinkedConstructionCollection = constructionAbilityCollectionComponent;
        // Needs a non-empty queue, which CheckProduction checks before creating the row.
        _linkedQueueItem = constructionAbilityCollectionComponent.aConstructionqueue[0];
        Icon.sprite = _linkedQueueItem.oConstrucionAbilityTarget.texIcon;
        InfoPanel.Init(Language.Get(_linkedQueueItem.oConstrucionAbilityTarget.sName), Language.Get(_linkedQueueItem.oConstrucionAbilityTarget.sDescription), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
        SelectionButton.onClick.AddListener(() => {
            // The null check covers a collection destroyed after the row was created.
            if (LinkedConstructionCollection != null)
                WarpartyPlayer.Local.SelectEntity(LinkedConstructionCollection.oEntity, true);
        });
    }

    public void Init(EntityRebuildableComponent constructionYard)
    {
        LinkedConstructionYard = constructionYard;
        Icon.sprite = constructionYard.oEntity.UIComponent.portrait;
        InfoPanel.Init(Language.Get(constructionYard.oEntity.UIComponent.nameLanguageCode), Language.Get(constructionYard.oEntity.UIComponent.descriptionLanguageCode), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
        SelectionButton.onClick.AddListener(() => {
            if (LinkedConstructionYard != null)
                WarpartyPlayer.Local.SelectEntity(LinkedConstructionYard.oEntity, true);
        });
    }

    void Update()
    {
        // Handle Building Construction Yard
        if (LinkedConstructionYard != null)
        {
            // Progress counts up, e.g. a timer at 3 of 10 seconds fills the bar to 0.3.
            ConstructionBar.fillAmount = LinkedConstructionYard.fConstructionTimer / LinkedConstructionYard.fTimeTillConstruct;
            return;
        }
        else if (LinkedConstructionCollection != null) // Handle normal buildings
        {
            // Once the tracked item leaves the queue, such as when it finishes, the row removes
            // itself; CheckProduction then adds a row for the new front item.
            if (_linkedQueueItem == null || !LinkedConstructionCollection.aConstructionqueue.Contains(_linkedQueueItem))
            {
                Destroy(gameObject);
            }

            // Remaining time counts down, so 4 of 10 seconds left gives 1 - 0.4 = 0.6 filled.
            ConstructionBar.fillAmount = 1 - _linkedQueueItem.fTimeRemaining / _linkedQueueItem.fBaseConstructionTime;
        }
        else
        {
            // With neither link set, or both destroyed, the row has nothing to show.
            Destroy(gameObject);
        }
    }
}
