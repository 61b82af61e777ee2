/*
 * Defines an asset of matchmaking choices: match modes, player-count options and a
 * MatchPermissionsType table indexed by TypeID. dummyPlayerName keeps its serialized value until
 * init runs.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/MatchMakerSettings", fileName = "MatchMakerSettings", order = 1)]
public class MatchMakerSettings : ScriptableObject
{
	[Serializable]
	public struct MatchMode
	{
		public MatchModeType matchType;
		public string name;
	}

	public enum MatchModeType
	{
		TEAM_ARMIES,
		FREE_FOR_ALL
	}

	public string[] dummyPlayerNames = new string[] { "Gerald Ford", "Jimmy Carter", "Ronald Reagan", "bill clinton", "George Bush", "Barack Obama", "Donald Trump" };

	public string dummyPlayerName;

	public MatchModeType[] matchModes;

	public int profileID = 123456789;

	public int[] maxPlayerSize = new int[] { 2, 3, 4, 6, 8 };
	public int[] maxPlayerSizeConsole = new int[] { 2, 4 };
	[HideInInspector]
	public int[] MaxPlayerSize
	{
		// Exposes only maxPlayerSize; maxPlayerSizeConsole is not reached through this property.
		get { return maxPlayerSize; }
		set
		{
			maxPlayerSize = value;

			maxPlayerSize = value;
		}
	}

	public MatchPermissionsType[] matchPermissionTypes = new MatchPermissionsType[0];

	public void init() {
		// Int Random.Range excludes its upper bound, so any name can be picked and the suffix runs
		// 0 to 99998; an empty name array makes the indexing throw.
		dummyPlayerName = string.Format("{0}-{1}",dummyPlayerNames[UnityEngine.Random.Range(0, dummyPlayerNames.Length)], UnityEngine.Random.Range(0, 99999));
	}

	public MatchPermissionsType MatchPermissionId2Object(MatchPermissionsType.TypeID typeID)
	{
		// Out-of-range IDs return null instead of throwing, e.g. TypeID 3 with three entries;
		// lookups rely on array order matching enum values.
		if ((int)typeID < 0 || (int)typeID >= matchPermissionTypes.Length)
		{
			return null;
		}

		return matchPermissionTypes[(int)typeID];
			
	}

	public MatchPermissionsType[] GetAllMatchPermissions()
	{
		// Returns the array itself, so edits to its elements change this asset.
		return matchPermissionTypes;
	}
}
