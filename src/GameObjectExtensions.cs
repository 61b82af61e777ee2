/*
 * Adds a new component of type T and returns GetCopyOf on it with toAdd.
 */
using UnityEngine;

public static class GameobjectExtensions
{
    public static T AddComponent<T>(this GameObject go, T toAdd) where T : Component
    {
        return go.AddComponent<T>().GetCopyOf(toAdd) as T;
    }
}
