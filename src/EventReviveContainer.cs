/*
 * A parameterless UnityEvent subtype that Unity can serialize as a field.
 */
using System;
using UnityEngine.Events;

/// <summary>
/// Unity saves and shows its listeners only with this attribute.
/// </summary>
[Serializable]
public class EventReviveContainer : UnityEvent
{
}
