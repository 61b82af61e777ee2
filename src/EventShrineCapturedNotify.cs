using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Defines an event raised when a shrine is captured.
/// </summary>
[System.Serializable]
public class EventShrineCapturedNotify : UnityEvent<ShrineCaptureLogic, WarpartyPlayer> { }
