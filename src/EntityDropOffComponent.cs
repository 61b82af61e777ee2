/*
 * Base drop-off component that holds the interaction settings shared by resource drop-offs. Here
 * Interact returns false and both resource properties return 0; each resource type overrides them.
 */
using UnityEngine;

public class EntityDropOffComponent : BaseEntityComponent
{

    [Header("Resource storage settings")]
    public float fInteractionRange = 2f;
    public bool bIsContinuousInteraction = false;
    /// <summary>
    /// When set, subclasses try to move the interactor's whole capacity per interaction instead of
    /// its power-based amount.
    /// </summary>
    public bool bDrainEntireContainerInOneInteract = false;
    /// <summary>
    /// Bit mask of unit types, edited as flags in the inspector.
    /// </summary>
    [BitMask(typeof(UnitEntityType))]
    public UnitEntityType eDropOffBy;


    public bool IsContinuousInteract() {return bIsContinuousInteraction;}
    
    /// <summary>
    /// Interacts with the player resources manager.
    /// </summary>
    public virtual bool Interact(BaseEntity interactor)  { return false;}
    
    #region AbstractEntityProperties
    public virtual int iCurrentResource { get {return 0;} }
    
    public virtual int iMaxResource { get { return 0; } }
    #endregion


}
