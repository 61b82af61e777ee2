using System;
using UnityEngine;

/// <summary>
/// Serializable type with no members; it serializes as an empty object.
/// </summary>
[Serializable]
public class DialogItem
{
}
