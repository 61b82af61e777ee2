/*
 * Serializable UnityEvent carrying two animator states and the handler that reports them.
 */
using UnityEngine;

[System.Serializable]
public class EventChangedAnimatorState : UnityEngine.Events.UnityEvent<EntityAnimatorEventHandler.EAnimatorState, EntityAnimatorEventHandler.EAnimatorState, EntityAnimatorEventHandler>
{ }
