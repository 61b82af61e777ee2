/*
 * Extends any Component so it can fetch the Entity_Unit on its game object, and returns null for a
 * null component.
 */
using UnityEngine;

public static class ComponentExtensions
{
    public static Entity_Unit GetUnitEntity(this Component comp)
    {
        if (comp != null)
        {
            return comp.GetComponent<Entity_Unit>();
        }
        else
        {
            return null;
        }
    }
}
