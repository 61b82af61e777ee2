/*
 * Serializable UnityEvent that passes an ECrowdControl value and a BaseEntity to its listeners.
 */
using System;
using UnityEngine.Events;

[Serializable]
public class EventApplyCrowdControlContainer : UnityEvent<ECrowdControl, BaseEntity>
{
}
