/*
 * Serializable UnityEvent that passes a single ECrowdControl value to its listeners.
 */
using System;
using UnityEngine.Events;

[Serializable]
public class EventClearCrowdControlContainer : UnityEvent<ECrowdControl>
{
}
