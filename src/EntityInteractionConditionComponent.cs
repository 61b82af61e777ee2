/*
 * Base condition whose test always fails unless a subclass overrides it.
 */
using UnityEngine;

public class EntityInteractionConditionComponent : BaseEntityComponent
{
    public virtual bool TestCondition(BaseEntity source)
    {
        return false;
    }
}
