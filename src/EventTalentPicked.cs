/*
 * Serializable UnityEvent that passes a WarpartyPlayer to its listeners, so handlers can be
 * assigned in the Inspector.
 */
using UnityEngine.Events;

[System.Serializable]
public class EventTalentPicked : UnityEvent<WarpartyPlayer>
{
}
