/*
 * Serializable-style UnityEvent types that pass a SteamConnect.LobbyDescription to their
 * listeners.
 */
using UnityEngine;
using UnityEngine.Events;

public class EventOnRuntimeSteamLobbyEntered : UnityEvent<SteamConnect.LobbyDescription> { }
public class EventOnRuntimeSteamInviteAccepted : UnityEvent<SteamConnect.LobbyDescription> { }
