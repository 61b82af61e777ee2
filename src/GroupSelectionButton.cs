using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One button per entity type in the selection bar; it holds the entities of that type and hands
/// them to the info box on click.
/// </summary>
public class GroupSelectionButton : MonoBehaviour
{
    public bool IsActive = false;
    public Button btn;
    public Image icon;
    public Text number;
    public UnitEntityType UnitType = UnitEntityType.ET_None;
    public BuildingEntityType BuildingType = BuildingEntityType.ET_None;
    
    private SelectionInfoBox infoBox;    

    public List<BaseEntity> linkedEntities { get; private set; }

    public void CheckForRemovedUnits()
    {
        // Empties the whole list rather than removing only destroyed entries, so the count drops
        // to zero and UpdateAmount hides the button.
        linkedEntities.Clear();
        UpdateAmount();
    }

    void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            // linkedEntities must already exist here, so Init must run before the application
            // first regains focus.
            if (linkedEntities.Count > 0)
            {
                IsActive = true;
                SetAlpha(1);
            }
            else
            {
                Init(false);
            }
        }
    }

    /// <summary>
    /// Initializing the button on the bottom, adding a listener for the button, having mentioned listener
    /// a reference to this infobox and calls unit selection correctly, hands that button the BaseEntity 
    /// so we can list the types of units.
    /// </summary>
    /// <param name="entity"></param>
    /// <param name="infoBox"></param>
    public void Init(BaseEntity entity, SelectionInfoBox infoBox)
    {
        this.infoBox = infoBox;

        this.icon.sprite = entity.UIComponent.portrait;
        this.UnitType = entity.UnitEntityType;
        this.BuildingType = entity.BuildingEntityType;
        if (linkedEntities == null)
            linkedEntities = new List<BaseEntity>();
        // Init never clears the list, so each call appends; calling it twice with the same entity
        // links it twice and counts 2.
        this.linkedEntities.Add(entity);

        // Listeners are removed first so re-initialising a reused button never stacks several
        // Onclick handlers.
        this.btn.onClick.RemoveAllListeners();
        this.btn.onClick.AddListener(Onclick);

        IsActive = true;
        SetAlpha(1);

        UpdateAmount();
    }

    /// <summary>
    /// This function disables the UI completely without making it null, so you can access the GroupSelectionButton
    /// when you need it.
    /// </summary>
    /// <param name="isActive"></param>
    public void Init(bool isActive)
    {
        // The list is kept rather than cleared, so a hidden button can still hold entities until
        // CheckForRemovedUnits empties it.
        if (linkedEntities == null)
            linkedEntities = new List<BaseEntity>();

        this.UnitType = UnitEntityType.ET_None;
        this.BuildingType = BuildingEntityType.ET_None;

        IsActive = isActive;
        // Always hides, even when isActive is true; visibility and IsActive are set independently
        // here.
        SetAlpha(0);
    }

    /// <summary>
    /// Configures alpha through getComponent<CanvasRenderer>, so the CanvasRenderer that belong to the buttons can be 
    /// named correctly after they are instantiated as prefabs.
    /// Button(prefab).CanvasRenderer was failing the condition of not being able to be found, false value
    /// is set so the button will be non visible.
    /// </summary>
    /// <param name="alpha"></param>
    private void SetAlpha(int alpha)
    {
        // Fails if this object has no CanvasRenderer. GetComponentsInChildren also returns this
        // object's own renderer, so it is set twice.
        GetComponent<CanvasRenderer>().SetAlpha(alpha);

        foreach (var param in GetComponentsInChildren<CanvasRenderer>())
        {
            param.SetAlpha(alpha);
        }
    }

    public void UpdateAmount()
    {
        number.text = linkedEntities.Count.ToString();
        // An empty button resets to no type and becomes invisible instead of being destroyed, so
        // it can be reused.
        if (linkedEntities.Count <= 0)
            Init(false);
    }

    /// <summary>
    /// Hands the linked entities to the selection info box when the button is active and the local player is human.
    /// </summary>
    private void Onclick()
    {
        if (IsActive == false)
            return;

        HumanPlayer player = WarpartyPlayer.Local.GetComponent<HumanPlayer>();
        if (player != null)
        {
            infoBox.UpdateSelectionGroup(linkedEntities);
        }
    }
}
