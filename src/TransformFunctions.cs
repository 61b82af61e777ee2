/*
 * Walks a Unity transform hierarchy depth first. It finds the first or every descendant that
 * matches a name or predicate, runs an action over a subtree, finds a component regardless of
 * active state, and copies one transform's placement onto another.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class TransformFunctions
{
    /// <summary>
    /// Exact, case-sensitive name match; the starting transform itself is never tested.
    /// </summary>
    public static Transform FindChildRecursively(Transform transform, string name)
    {
        return FindChildRecursively(transform, t => t.name == name);
    }
	
    /// <summary>
    /// Pre-order search: each child is tested, then its whole subtree, before the next sibling. A
    /// match deep under an earlier sibling therefore wins over a later direct child. Returns null
    /// when nothing matches.
    /// </summary>
    public static Transform FindChildRecursively(Transform transform, Predicate<Transform> condition)
    {
        foreach (Transform child in transform)
        {
            // If we find a match, return
            if (condition(child))
                return child;
            // Otherwise, examine the child's children
            Transform t = FindChildRecursively(child, condition);
            if (t != null)
                return t;
        }
        return null;
    }
	
    public static List<Transform> FindChildrenRecursively(Transform transform, Predicate<Transform> condition)
    {
        List<Transform> childrenUnderRoot = new List<Transform>();
        FindChildrenRecursively(transform, condition, childrenUnderRoot);
        return childrenUnderRoot;
    }
	
    /// <summary>
    /// One list is shared across the recursion, so matches appear in pre-order; the starting
    /// transform is never added.
    /// </summary>
    private static void FindChildrenRecursively(Transform transform, Predicate<Transform> condition, List<Transform> matching)
    {
        foreach (Transform child in transform)
        {
            // Note that if the parent matches we also include it
            if (condition(child))
                matching.Add(child);
            FindChildrenRecursively(child, condition, matching);
        }
    }

    /// <summary>
    /// The recursion passes true, so every descendant gets the action; doActionOnRoot affects only
    /// the top call.
    /// </summary>
    public static void ForEachChildRecursively(Transform root, Action<Transform> action, bool doActionOnRoot)
    {
        if (doActionOnRoot)
        {
            action(root);
        }
        foreach (Transform child in root)
        {
            ForEachChildRecursively(child, action, true);
        }
    }

    /// <summary>
    /// Checks t itself first, then walks children by index instead of calling
    /// GetComponentInChildren, which skips inactive objects by default.
    /// </summary>
    public static T GetComponentInChildrenIncludingInactive<T>(Transform t) where T : Component
    {
        // try get directly
        var result = t.GetComponent<T>();
        if (result != null) return result;
        // recursivly
        var n = t.childCount;
        for (var i = 0; i < n; i++)
        {
            // Get into
            var child = t.GetChild(i);
            result = GetComponentInChildrenIncludingInactive<T>(child);
            if (result != null) return result;
        }

        // if nothing found return null
        return null;
    }

    /// <summary>
    /// Position is copied in world space. Scale goes to localScale and rotation to world rotation,
    /// both as returned by GetScaleAndRotation.
    /// </summary>
    public static void CopyTransformValues(Transform source, Transform copy)
    {
        Vector3 scale;
        Quaternion rotation;
        GetScaleAndRotation(source, out scale, out rotation);
        copy.position = source.position;
        copy.localScale = scale;
        copy.rotation = rotation;
    }
}
