/*
 * Serializable UnityEvent with a single bool flag for casting notifications.
 */
using UnityEngine;

[System.Serializable]
public class EventAnimationCastingNotify : UnityEngine.Events.UnityEvent<bool>
{ }
