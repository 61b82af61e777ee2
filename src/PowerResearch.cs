using UnityEngine;

/// <summary>
/// Research entry that unlocks a power. SetOwner must be called before Complete.
/// </summary>
public class PowerResearch : MonoBehaviour
{
    //used to research to activate a power when the player has researched it
    [HideInInspector] protected WarpartyPlayer _owner;
    
    //the specific research component
    [SerializeField] public ResearchContainer researchToComplete;
    
    //info data
    [SerializeField] public int PowerLevel;
    [SerializeField] public string PowerName;
    [SerializeField] public string PowerDescription;
    [SerializeField] public int PowerTrainingCost;

    public void SetOwner(WarpartyPlayer owner)
    {
        _owner = owner;
    }

    /// <summary>
    /// Complete research should only be called on the server
    /// </summary>
    public void Complete()
    {
        // Completes the linked research for the owner.
        _owner.oResearchComponent.CompleteResearch(researchToComplete);
    }

}
