/*
 * Builds a match listing entry from either a Photon room or a Steam lobby description. The room
 * constructor reads the size and name from the room itself and everything else from its custom
 * properties by string key, while the lobby constructor copies its fields straight across.
 * MatchPermissionsType pairs a permission kind with a friends-only flag and a language ID.
 */
using System;
using Photon.Realtime;
using static SteamConnect;
using UnityEngine;

[Serializable]
public class MatchPermissionsType
{
	public enum TypeID
	{
		Public,
		Friends_Only
	}

	public TypeID ID;
	public bool FriendsOnly;

	public String LanguageID;

	public MatchPermissionsType(TypeID id, bool friendsOnly, String languageID)
	{
		ID = id;
		FriendsOnly = friendsOnly;
		LanguageID = languageID;
	}
}

public class MatchSettings
{
	// Constructors
	public MatchSettings(RoomInfo room)
	{
		roomInfo = room;

		PUNRoomNameID = room.Name;
		CurrentSize = room.PlayerCount;
		MaxSize = room.MaxPlayers;
		GameName = room.Name;

		CloudRegion = GetPropertyFromRoom<string>(room, "CloudRegion");
		HostName = GetPropertyFromRoom<string>(room, "HostName");
		MapID = GetPropertyFromRoom<int>(room, "C1");
		// The cast unboxes to exactly byte before widening to Int32, so the stored value must be a
		// byte, and any other boxed type throws InvalidCastException.
		VillagerAmount = GetPropertyFromRoom<byte>(room, "C4");
		Password = GetPropertyFromRoom<string>(room, "Password");
		UsePassword = GetPropertyFromRoom<bool>(room, "UsePassword");
		Ping = GetPropertyFromRoom<int>(room, "ping");
		GameMode = GetPropertyFromRoom<LobbySettingsHook.GameMode>(room, "C2");
		ResourceIncreaseType = GetPropertyFromRoom<LobbySettingsHook.ResourceIncreaseType>(room, "C3");
	}

	public MatchSettings(LobbyDescription matchDesc)
	{
		// VillagerAmount, Ping, GameMode and ResourceIncreaseType are never set on this path and
		// keep their defaults.
		SteamLobbyDesc = matchDesc;
		PUNRoomNameID = matchDesc.PUNRoomName;
		CloudRegion = matchDesc.cloudRegion;
		CurrentSize = matchDesc.currentPlayers;
		MaxSize = matchDesc.maxPlayers;
		// The lobby's permission index maps by enum position: 0 is Public and 1 is Friends_Only.
		PermissionType = (MatchPermissionsType.TypeID)matchDesc.permissionIndex;
		GameName = matchDesc.lobbyName;
		HostName = matchDesc.lobbyOwnerName;
		MapID = matchDesc.mapIndex;
		UnetRelayUri = matchDesc.UnetRelayUri;
		Password = matchDesc.password;
		UsePassword = matchDesc.usePassword;
	}

	// Properties
	public String GameName { get; private set; }
	public String HostName { get; private set; }
	public Int32 MapID { get; private set; }
	public Int32 VillagerAmount { get; private set; }
	public Int32 CurrentSize { get; private set; }
	public Int32 MaxSize { get; private set; }
	public Int32 Ping { get; private set; }
	public String Password { get; private set; }
	public Boolean UsePassword { get; private set; }

	public String OccupationString
	{
		// For example, 3 players of 8 gives "3/8".
		get { return CurrentSize + "/" + MaxSize; }
	}

	public MatchPermissionsType.TypeID PermissionType { get; private set; }

	public String PUNRoomNameID { get; private set; }
	public String CloudRegion { get; private set; }
	public String UnetRelayUri { get; private set; }
	public RoomInfo roomInfo { get; private set; }
	public LobbySettingsHook.GameMode GameMode;
	public LobbySettingsHook.ResourceIncreaseType ResourceIncreaseType;

	// Methods
	private T GetPropertyFromRoom<T>(RoomInfo room, String key)
	{
		// This is a plain cast, so a value stored under the key with another type throws
		// InvalidCastException rather than being converted.
		return (T) room.CustomProperties[key];
	}

	// Variables
	private LobbyDescription SteamLobbyDesc { get; set; }
}
