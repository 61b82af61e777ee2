/*
A simple interactable which calls a tripwire action on the object when an unit interacts with it. An example of this is the alpha gates.
Uses unit commands for interaction command, and requires a unit with entityUnit component attached to it.
*/

using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;
/// <summary>
/// The invoked entity is the interacting source, and it may be null.
/// </summary>
public class EventInteract : UnityEngine.Events.UnityEvent<BaseEntity> { } // Simple event container for custom trigger events invoked when the interact occurs


public class EntityInteractComponent : BaseEntityComponent, IUnitTrigger
{
    // Animationid used for the unit interacting with the component
    [Header("Interaction settings")]
    public int iInteractionAnimationID;

    // Maximum amount of interactions before object is no longer interactable
    public int iMaxTimesTriggered;

    // A set of requirements for the unit to be able to interact
    public List<EntityInteractionConditionComponent> aConditionsToInteract = new List<EntityInteractionConditionComponent>();

    // times interacted
    protected int iTimesTriggered = 0;

    public bool bIsContinuousInteract = false;

    // Can the interaction be interrupted by other commands besides stop?
    public bool bCommandCanCancel = true;

    // Can the interaction be cancelled by getting damaged?
    public bool bDamageCanCancel = true;

    // Can the interaction be cancelled by hard cc effects?
    public bool bCCCanCancel = true;

    // Should the unit return to interacting the component when an effect m_Event is finished?
    public bool bUnlockAnimationAfterNotify = true;

    [Header("Tripwire settings")]
    public LevelAction levelAction; // a custom tripwire action
    [Header("Script events")]
    public EventInteract oEventOnInteract = new EventInteract();    //Custom events on interaction.

    // Distance at which the interaction can occur from
    public float fInteractionRange = 1f;
    [Header("Cursor Settings")]
    public CursorSettings oMouseOverCursor;
    public CursorSettings oClickCursor;
    
    /// <summary>
    /// Called when a unit interacts with this component
    /// </summary>
    /// <param name="source"> The instigator of the interaction</param>
    /// <returns></returns>
    public virtual bool Interact(BaseEntity source)
    {   
        // Interaction count, tripwire actions and events only run on the server.
        if (!WarpartyNetworkBehaviour.isServer)
        {
            Debug.LogWarning("Attempted to call Interact on a non-master client");
            return false;
        }

        // Every interaction counts toward the maximum, with or without a level action or source.
        iTimesTriggered++;
        // unit and tripwire actions tied to the component
        if (levelAction != null && source != null)
        {
            TriggeringUnit = source as Entity_Unit;
            levelAction.DoAction(this);
        }
        // Custom events are invoked on every call, even with no level action or a null source.
        oEventOnInteract.Invoke(source);  // custom events, will be called through level action when defined through me

        return true;
    }

    /// <summary>
    /// Checks if the interaction can occur, if all condition components returns true in their test functions 
    /// </summary>
    /// <param name="source"></param>
    /// <returns></returns>
    public virtual bool IsInteractable(BaseEntity source)
    {
        // A maximum of zero or below means there is no limit.
        if (iMaxTimesTriggered > 0 && iTimesTriggered >= iMaxTimesTriggered)
        {
            return false;
        }
        // Every condition component must pass; an empty list always allows interaction.
        for (int i = 0; i < aConditionsToInteract.Count; i++)
        {
            if (!aConditionsToInteract[i].TestCondition(source))
            {
                return false;
            }
        }
        return true; 
    }


    public Entity_Unit TriggeringUnit { get; protected set; }
    public Component TriggeringComponent { get { return this; } }
}
