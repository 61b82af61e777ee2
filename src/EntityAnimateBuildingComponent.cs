using UnityEngine;

/// <summary>
/// This class is the based class for a Building that can play animations.
/// </summary>
public class EntityAnimateBuildingComponent : EntityBuildingSubComponent
{
    //======================================================================
    //
    //
    //
    //  All regions below are to hold all of the different creation settings
    //  that will automatically be deserialized.
    //
    //  Details for each setting will be detailed above the variable itself.
    //
    //
    //
    //======================================================================

    #region Settings

    [Header("Animations")]
    /// <summary>
    /// Which animation should play while this building is inactive?
    /// </summary>
    public AnimationClip oIdleAnimClip;

    /// <summary>
    /// Check if this is an Arctic themed building
    /// </summary>
    public bool IsArctic;

    #endregion

    /// <summary>
    /// Animator trigger name that subclasses fire when construction completes.
    /// </summary>
    protected string sTriggerCompletedAnimation = "TriggerCompleted";
}
