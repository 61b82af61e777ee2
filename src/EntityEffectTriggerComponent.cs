/*
 * Base for triggers: subclasses set oSource to the entity behind the event, which actions such as
 * damage and object spawning read, and aEffectActionsToTrigger lists the actions tied to the
 * trigger.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class EntityEffectTriggerComponent : EntityEffectComponent
{
    [HideInInspector]
    public BaseEntity oSource { get; protected set; }

    [Header("Actions linked to this trigger")]
    public List<EntityEffectActionComponent> aEffectActionsToTrigger = new List<EntityEffectActionComponent>();
}
