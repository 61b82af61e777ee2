/*
 * Fills one row of the lobby browser from a Steam lobby description. Child Text objects are found
 * by name and filled from the description and from the lobby's Steam metadata keys. The mode,
 * resource and map labels go through Language.Get. Populate finds the row's checkmark and hides
 * it, and ToggleSelected later shows or hides it.
 */
using Steamworks;
using System;
using UnityEngine;
using UnityEngine.UI;

public class LobbyListEntry : MonoBehaviour
{
	/// <summary>
	/// Stays null until Populate runs, so ToggleSelected before then only records the state.
	/// </summary>
	private GameObject _checkMark;

	private bool _checkMarckActive;

	public MatchSettings MatchSettings { get; private set; }

	public void Populate(SteamConnect.LobbyDescription desc)
	{
		MatchSettings = new MatchSettings(desc);
		base.transform.Find("GameName").GetComponent<Text>().text = desc.lobbyName;
		base.transform.Find("LockItem").gameObject.SetActive(value: false);
		string lobbyData = SteamMatchmaking.GetLobbyData(desc.lobbyID, "PlayersInLobby");
		string lobbyData2 = SteamMatchmaking.GetLobbyData(desc.lobbyID, "PlayerSize");
		// Both values are shown exactly as stored in the lobby data, without parsing.
		base.transform.Find("Players").GetComponent<Text>().text = lobbyData + "/" + lobbyData2;
		base.transform.Find("VillagerAmount").GetComponent<Text>().text = SteamMatchmaking.GetLobbyData(desc.lobbyID, "VillagerAmount");
		base.transform.Find("PingAmount").GetComponent<Text>().text = SteamMatchmaking.GetLobbyData(desc.lobbyID, "PingAmount");
		LobbySettingsHook.GameMode gameModeId = (LobbySettingsHook.GameMode)desc.GameModeId;
		string text = gameModeId.ToString();
		// Example: GM_King_Of_The_Hill becomes "King_Of_The_Hill", which is upper-cased to the key
		// "KING_OF_THE_HILL". An id outside the enum prints as its number.
		text = text.Replace("GM_", string.Empty);
		base.transform.Find("GameMode").GetComponent<Text>().text = Language.Get(text.ToUpper());
		if (desc.usePassword)
		{
			base.transform.Find("LockItem").gameObject.SetActive(value: true);
		}
		// A missing or non-numeric ResourceIncreaseType entry, or a number outside the four
		// known values, leaves the old text in place.
		int resourceType;
		if (!int.TryParse(SteamMatchmaking.GetLobbyData(desc.lobbyID, "ResourceIncreaseType"), out resourceType))
		{
			resourceType = -1;
		}
		switch ((LobbySettingsHook.ResourceIncreaseType)resourceType)
		{
		case LobbySettingsHook.ResourceIncreaseType.RIT_Low:
			base.transform.Find("ResourceType").GetComponent<Text>().text = Language.Get("LOW");
			break;
		case LobbySettingsHook.ResourceIncreaseType.RIT_Medium:
			base.transform.Find("ResourceType").GetComponent<Text>().text = Language.Get("MEDIUM");
			break;
		case LobbySettingsHook.ResourceIncreaseType.RIT_High:
			base.transform.Find("ResourceType").GetComponent<Text>().text = Language.Get("HIGH");
			break;
		case LobbySettingsHook.ResourceIncreaseType.RIT_DeathMatch:
			base.transform.Find("ResourceType").GetComponent<Text>().text = Language.Get("DEATHMATCH");
			break;
		}
		// The Map child is optional in the row. An unknown map index logs a warning and leaves the
		// text unchanged.
		Transform transform = base.transform.Find("Map");
		if (transform != null)
		{
			LevelType levelTypeBySaveId = Data.LevelSettings.GetLevelTypeBySaveId(desc.mapIndex);
			if (levelTypeBySaveId != null)
			{
				transform.GetComponent<Text>().text = Language.Get(levelTypeBySaveId.nameCode);
			}
			else
			{
				Debug.LogWarning("Could not find LevelType for map Mapindex: " + desc.mapIndex);
			}
		}
		_checkMark = base.transform.Find("Background").Find("Checkmark").gameObject;
		// Each Populate starts the row unselected, whatever ToggleSelected set before.
		_checkMark.SetActive(false);
	}

	private void SelectMatch(bool value)
	{
	}

	public void ToggleSelected(bool state)
	{
		_checkMarckActive = state;
		// The guard covers calls that come before Populate has found the checkmark.
		if (_checkMark != null)
		{
			_checkMark.SetActive(_checkMarckActive);
		}
	}
}
