/*
 * Serializable UnityEvent carrying an animator notify type, animator state and handler.
 */
using UnityEngine;

[System.Serializable]
public class EventAnimationActionNotify : UnityEngine.Events.UnityEvent<EntityAnimatorEventHandler.AnimatorEventNotifyType, EntityAnimatorEventHandler.EAnimatorState, EntityAnimatorEventHandler>
{ }
