/*
 * Tracks one player's achievement progress as a Unity component. It builds static catalogs of
 * every trackable power, faction and building pair, and talent. It loads the names the player has
 * already used from comma-separated AdvancedPlayerPrefs strings, and each report method adds a new
 * name, writes the whole list back and unlocks an achievement through AchievementManager once
 * every catalog entry is present. Per-instance counters for towers, settlements, fortification
 * research and trained units drive a defense achievement and per-game milestones. Reports are
 * ignored when achievements are disabled for the build type, when the local player is an observer,
 * or when the game was loaded from a save.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

using static Data;
using static Stats;

public class AchievementTracker : MonoBehaviour
{
	/// <summary>
	/// Shared by every instance and built only while null, so the first load fills it and later
	/// instances reuse it.
	/// </summary>
	private static List<string> AllPowerNames;
	/// <summary>
	/// Names already used, stored under "usedPowers"; null until LoadPowers runs.
	/// </summary>
	private List<string> _usedPowers;

	private static List<string> AllBuildingNames;
	private List<string> _usedBuildings;
	
	private static List<string> AllTalentNames;
	private List<string> _usedTalents;

	/// <summary>
	/// Reused buffer for writing the used lists; each writer clears it by setting Length to 0.
	/// </summary>
	private StringBuilder _sb = new StringBuilder();
	/// <summary>
	/// Per-game counters that are never saved, so each new component starts from zero.
	/// </summary>
	private int _golemsTrained = 0;
	private int _trexTrained = 0;
	private int _mammothsTrained = 0;

	private int _towersBuilt = 0;
	private int _settlementsBuilt = 0;
	private bool _fortificationResearched = false;

	private WarpartyPlayer _attachedPlayer;

	private void Awake()
	{
		// Skipping the loads leaves the used lists null; the report methods test the same flag
		// first, so they return before reading them.
		if(!Data.BuildTypeData.ActiveBuildType.AchievementsEnabled)
			return;

		LoadPowers();
		LoadBuildings();
		LoadTalents();
	}

	#region loading data
	private void LoadPowers()
	{
		if(null == AllPowerNames)
		{
			AllPowerNames = new List<string>();

			PowerType[] powerTypes = Utility.GetAllEnumValues<PowerType>();
			for(int i = 0; i < powerTypes.Length; ++i)
			{
				// don't track the unset powertype
				if(PowerType.PT_None == powerTypes[i])
					continue;
				// Enum names are the stored keys, so renaming an enum value stops matching names
				// saved earlier.
				AllPowerNames.Add(powerTypes[i].ToString());
			}
		}

		_usedPowers = LoadUsedList("usedPowers");
	}

	private void LoadBuildings()
	{
		if(null == AllBuildingNames)
		{
			AllBuildingNames = new List<string>();

			BuildingEntityType[] buildingTypes = Utility.GetAllEnumValues<BuildingEntityType>();
			FactionType[] factionTypes = Utility.GetAllEnumValues<FactionType>();

			// Combined values and values with no bit set in the low 12 bits are skipped; each
			// remaining building is paired with every faction except FT_None, FT_All and FT_Dinos.
			for(int i = 0; i < buildingTypes.Length; ++i)
			{
				// filters
				if(buildingTypes[i] == BuildingEntityType.ET_AllBuildings || buildingTypes[i] == BuildingEntityType.Everything ||
					(4095 & (int)buildingTypes[i]) == 0)
					continue;

				for(int j = 0; j < factionTypes.Length; ++j)
				{
					// filters
					if(factionTypes[j] == FactionType.FT_None || factionTypes[j] == FactionType.FT_All || factionTypes[j] == FactionType.FT_Dinos)
						continue;

					// sage do not have towers/totems
					if(factionTypes[j] == FactionType.FT_Sage && buildingTypes[i] == BuildingEntityType.ET_WatchTower)
						continue;

					// Key format "faction:building" must match the string BuiltBuilding builds, or
					// a built structure never counts toward the catalog.
					AllBuildingNames.Add(factionTypes[j].ToString() + ":" + buildingTypes[i].ToString());
				}
			}	
		}

		_usedBuildings = LoadUsedList("usedBuildings");
	}

	private void LoadTalents()
	{
		// Cached here so the unit-training counters can ignore reports meant for players other
		// than the local one.
		if(null == _attachedPlayer)
			_attachedPlayer = GetComponent<WarpartyPlayer>();

		if(null == AllTalentNames)
		{
			AllTalentNames = new List<string>();

			// Names from the three collections are appended in order with no duplicate check.
			LoadTalentsFromCollection(ResourceLoadHelper.Load<TalentCollection>("Data/Talents/Talents_Wildlanders"));
			LoadTalentsFromCollection(ResourceLoadHelper.Load<TalentCollection>("Data/Talents/Talents_Necromas"));
			LoadTalentsFromCollection(ResourceLoadHelper.Load<TalentCollection>("Data/Talents/Talents_BeastMasters"));
		}

		_usedTalents = LoadUsedList("usedTalents");
	}
	#endregion

	#region determining power usage
	private void LoadTalentsFromCollection(TalentCollection collection)
	{
		foreach(Talent talent in collection)
		{
			if(string.IsNullOrEmpty(talent.TalentName))
				continue;

			// filter out the starting talents
			if(talent.TalentName.Contains("TRAIN"))
				continue;

			AllTalentNames.Add(talent.TalentName);
		}
	}

	/// <summary>
	/// Splits the stored string on commas and drops empty pieces, so "A,,B" gives [A, B]; a missing
	/// or empty value gives an empty list.
	/// </summary>
	private List<string> LoadUsedList(string playerPrefKey)
	{
		List<string> usedList = new List<string>();

		// load in the stored list of names
		string usedPowersString = AdvancedPlayerPrefs.GetString(playerPrefKey, null);
		if(!string.IsNullOrEmpty(usedPowersString))
		{
			string[] usedPowerNames = usedPowersString.Split(',');
			for(int i = 0; i < usedPowerNames.Length; ++i)
			{
				if(string.IsNullOrEmpty(usedPowerNames[i]))
					continue;

				usedList.Add(usedPowerNames[i]);
			}
		}

		return usedList;
	}

	public void UsedPower(PowerType type)
	{
		if(!Data.BuildTypeData.ActiveBuildType.AchievementsEnabled)
			return;

		if(WarpartyPlayer.Local && WarpartyPlayer.Local.IsObserver)
			return;

		// JIC
		if(null == _usedPowers)
			LoadPowers();

		if(null == _usedPowers)
			return;

		// Already-recorded names and loaded games return before anything is written.
		if(_usedPowers.Contains(type.ToString()) || GameState.loadFromSave)
			return;

		_usedPowers.Add(type.ToString());

		// update storage
		_sb.Length = 0;
		// Joins the list with commas and no trailing comma, so [A, B] is stored as "A,B", the
		// format LoadUsedList reads back.
		for(int i = 0; i < _usedPowers.Count; ++i)
		{
			_sb.Append(_usedPowers[i]);
			if(i < _usedPowers.Count - 1)
				_sb.Append(',');
		}

		AdvancedPlayerPrefs.SetString("usedPowers", _sb.ToString());
		AdvancedPlayerPrefs.Flush(false);

		// A count check alone is not enough, because the used list can hold names the catalog
		// lacks, such as PT_None; every catalog name is then checked one by one.
		if(_usedPowers.Count >= AllPowerNames.Count)
		{
			// make sure all powers were used
			foreach(string power in AllPowerNames)
				if(!_usedPowers.Contains(power))
					return;

			// Reached only when a new name was just added, since repeated names return earlier.
			AchievementManager.Instance.UnlockAchievement(AchievementManager.AchievementId.USE_ALL_POWERS);
		}
	}

	public void BuiltBuilding(FactionType faction, BuildingEntityType buildingType)
	{
		if(!Data.BuildTypeData.ActiveBuildType.AchievementsEnabled)
			return;

		if(WarpartyPlayer.Local && WarpartyPlayer.Local.IsObserver)
			return;

		// JIC
		if(null == _usedBuildings)
			LoadBuildings();

		string name = faction.ToString() + ":" + buildingType.ToString();
		// LoadBuildings always assigns the list, so the null test only guards calls made before
		// that.
		if(null == _usedBuildings || _usedBuildings.Contains(name) || GameState.loadFromSave)
			return;

		_usedBuildings.Add(name);

		// update storage
		_sb.Length = 0;
		for(int i = 0; i < _usedBuildings.Count; ++i)
		{
			_sb.Append(_usedBuildings[i]);
			if(i < _usedBuildings.Count - 1)
				_sb.Append(',');
		}

		AdvancedPlayerPrefs.SetString("usedBuildings", _sb.ToString());
		AdvancedPlayerPrefs.Flush(false);

		if(_usedBuildings.Count >= AllBuildingNames.Count)
		{
			// make sure all structures were built
			foreach(string buildingName in AllBuildingNames)
				if(!_usedBuildings.Contains(buildingName))
					return;

			AchievementManager.Instance.UnlockAchievement(AchievementManager.AchievementId.BUILD_ALL_STRUCTURES);
		}
	}

	/// <summary>
	/// The talent name is compared exactly as given against catalog names taken from the
	/// collections.
	/// </summary>
	public void WonWithTalent(string talentName)
	{
		if(!Data.BuildTypeData.ActiveBuildType.AchievementsEnabled)
			return;

		if(WarpartyPlayer.Local && WarpartyPlayer.Local.IsObserver)
			return;

		// JIC
		if(null == _usedTalents)
			LoadTalents();

		if(null == _usedTalents || _usedTalents.Contains(talentName) || GameState.loadFromSave)
			return;

		_usedTalents.Add(talentName);

		// update storage
		_sb.Length = 0;
		for(int i = 0; i < _usedTalents.Count; ++i)
		{
			_sb.Append(_usedTalents[i]);
			if(i < _usedTalents.Count - 1)
				_sb.Append(',');
		}

		AdvancedPlayerPrefs.SetString("usedTalents", _sb.ToString());
		AdvancedPlayerPrefs.Flush(false);

		if(_usedTalents.Count >= AllTalentNames.Count)
		{
			// make sure all talents were won with
			foreach(string allTalent in AllTalentNames)
			{
				if(!_usedTalents.Contains(allTalent))
				{
					return;
				}
			}

			AchievementManager.Instance.UnlockAchievement(AchievementManager.AchievementId.PICK_ALL_TALENTS);
		}
	}

	public void AddTowerBuilt()
	{
		if(!Data.BuildTypeData.ActiveBuildType.AchievementsEnabled)
			return;

		if(WarpartyPlayer.Local && WarpartyPlayer.Local.IsObserver)
			return;

		if(GameState.loadFromSave)
			return;

		// Tower, settlement and research reports all feed one shared check, and they may arrive in
		// any order.
		_towersBuilt++;
		CheckBuildDefenseAchievement();
	}

	public void AddSettlementBuilt()
	{
		if(!Data.BuildTypeData.ActiveBuildType.AchievementsEnabled)
			return;

		if(WarpartyPlayer.Local && WarpartyPlayer.Local.IsObserver)
			return;

		if(GameState.loadFromSave)
			return;

		_settlementsBuilt++;
		CheckBuildDefenseAchievement();
	}

	public void SetFortificationResearched()
	{
		if(!Data.BuildTypeData.ActiveBuildType.AchievementsEnabled)
			return;
		
		if(WarpartyPlayer.Local && WarpartyPlayer.Local.IsObserver)
			return;

		if(GameState.loadFromSave)
			return;

		_fortificationResearched = true;
		CheckBuildDefenseAchievement();
	}

	public void AddGolemTrained()
	{
		// Only the local player's own tracker counts trained units.
		if(_attachedPlayer != WarpartyPlayer.Local)
			return;

		if(!Data.BuildTypeData.ActiveBuildType.AchievementsEnabled)
			return;

		if(WarpartyPlayer.Local && WarpartyPlayer.Local.IsObserver)
			return;

		if(GameState.loadFromSave)
			return;

		_golemsTrained++;
		// Fires only when the count equals 10 exactly, so the 11th golem in the same game does not
		// update the milestone again.
		if(10 == _golemsTrained)
			_attachedPlayer.UpdatePlayerMilestoneTracker(MilestoneTrackerID.SINGLE_GAME_10_GOLEMS_CREATED, 1);
	}

	public void AddTrexTrained()
	{
		if(_attachedPlayer != WarpartyPlayer.Local)
			return;

		if(!Data.BuildTypeData.ActiveBuildType.AchievementsEnabled)
			return;

		if(WarpartyPlayer.Local && WarpartyPlayer.Local.IsObserver)
			return;

		if(GameState.loadFromSave)
			return;

		_trexTrained++;
		if(10 == _trexTrained)
			_attachedPlayer.UpdatePlayerMilestoneTracker(MilestoneTrackerID.SINGLE_GAME_10_TREX_CREATED, 1);
	}

	public void AddMammothTrained()
	{
		if(_attachedPlayer != WarpartyPlayer.Local)
			return;

		if(!Data.BuildTypeData.ActiveBuildType.AchievementsEnabled)
			return;

		if(WarpartyPlayer.Local && WarpartyPlayer.Local.IsObserver)
			return;

		if(GameState.loadFromSave)
			return;

		_mammothsTrained++;
		if(10 == _mammothsTrained)
			_attachedPlayer.UpdatePlayerMilestoneTracker(MilestoneTrackerID.SINGLE_GAME_10_MAMMOTHS_CREATED, 1);
	}

	/// <summary>
	/// Requires at least 10 towers, at least 3 settlements and the fortification research within
	/// one game; for example, 10 towers and 3 settlements unlock nothing until the research is
	/// reported.
	/// </summary>
	private void CheckBuildDefenseAchievement()
	{
		if(!Data.BuildTypeData.ActiveBuildType.AchievementsEnabled)
			return;

		if(WarpartyPlayer.Local && WarpartyPlayer.Local.IsObserver)
			return;

		if(GameState.loadFromSave)
			return;

		// Once all three hold, every later tower, settlement or research report calls
		// UnlockAchievement again.
		if(_towersBuilt >= 10 && _settlementsBuilt >= 3 && _fortificationResearched)
			AchievementManager.Instance.UnlockAchievement(AchievementManager.AchievementId.BUILD_A_DEFENSE);
	}
	#endregion
}
