/*
 * Works as a lookup table that maps a faction plus a unit, building or research type to
 * localization keys and an icon. GetLocalizationAndIcon and GetEntityNameKey scan the serialized
 * entries and return the first match. For FT_Dinos, they fall back to the Mika, Char and Sage
 * entries in that order. GetBuildingLanguageCode ignores faction and matches on building type
 * alone.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class can be used to retrieve build order data for a faction
/// </summary>
[CreateAssetMenu(fileName = "BuildOrderDisplayData", menuName = "Data/BuildOrderDisplayData", order = 1)]
public class BuildOrderDisplayData : ScriptableObject {
    #region SUBCLASS

    /// <summary>
    /// The display info for a unit type
    /// </summary>
    [System.Serializable]
    public class BuildOrderDisplayEntry
    {
        public FactionType factionType;
        public UnitEntityType unitType;
        public BuildingEntityType buildingType;
        public ActionTypeResearch researchType;
        public ActionTypeResearchGroup researchTypeGroup;
        public string locNameKey;
        public string locDescKey;
        public Sprite icon;
    }
    #endregion

    /// <summary>
    /// List order matters because every lookup returns the first entry that matches.
    /// </summary>
    [SerializeField]
    private List<BuildOrderDisplayEntry> _unitDisplayInfo = new List<BuildOrderDisplayEntry>();

    public void GetLocalizationAndIcon(FactionType faction, UnitEntityType unitType, BuildingEntityType buildingType, ActionTypeResearch researchType, out string locNameKey, out string locDescKey, out Sprite icon)
    {
        // These are reset first, so a query with no match leaves empty keys and a null icon.
        locNameKey = string.Empty;
        locDescKey = string.Empty;
        icon = null;

        // Search in the data to see if we get a hit
        foreach (BuildOrderDisplayEntry entry in _unitDisplayInfo)
        {
            // A type only takes part when the caller passed a non-default value, and any single
            // matching type is enough. For example, a query with a default unit type and building
            // X matches the first entry of that faction whose buildingType is X.
            if (entry.factionType == faction && ((unitType != default(UnitEntityType) && entry.unitType == unitType)
                || (buildingType != BuildingEntityType.ET_None && entry.buildingType == buildingType) 
                || (researchType != default(ActionTypeResearch) && entry.researchType == researchType)))
            {
                locNameKey = entry.locNameKey;
                locDescKey = entry.locDescKey;
                icon = entry.icon;
                return;
            }
        }

        // If we are the disabled faction - try loading the research options of another faction
        if (string.IsNullOrEmpty(locNameKey) && faction == FactionType.FT_Dinos)
        {
            // These recursive calls use non-Dinos factions, so they recurse only one level. The
            // last call's outputs stand even when they are empty.
            GetLocalizationAndIcon(FactionType.FT_Mika, unitType, buildingType, researchType, out locNameKey, out locDescKey, out icon);
            // A fallback hit with an empty name key counts as a miss, and the next faction's call
            // then overwrites all three outputs.
            if (string.IsNullOrEmpty(locNameKey) == false )
            {
                return;
            }

            GetLocalizationAndIcon(FactionType.FT_Char, unitType, buildingType, researchType, out locNameKey, out locDescKey, out icon);
            if (string.IsNullOrEmpty(locNameKey) == false)
            {
                return;
            }

            GetLocalizationAndIcon(FactionType.FT_Sage, unitType, buildingType, researchType, out locNameKey, out locDescKey, out icon);
        }
    }

    /// <summary>
    /// Same matching as GetLocalizationAndIcon without the research type. It returns the name key
    /// of the first hit, or an empty string once the Dinos fallbacks also miss.
    /// </summary>
    public string GetEntityNameKey(FactionType faction, UnitEntityType unitType, BuildingEntityType buildingType)
    {
        // Search in the data to see if we get a hit
        foreach (BuildOrderDisplayEntry entry in _unitDisplayInfo)
        {
            if (entry.factionType == faction && ((unitType != default(UnitEntityType) && entry.unitType == unitType)
                || (buildingType != BuildingEntityType.ET_None && entry.buildingType == buildingType)))
            {
                // A matched entry with an empty key is returned as is, without trying the fallback
                // factions.
                return entry.locNameKey;

            }
        }

        if (faction == FactionType.FT_Dinos)
        {
            string name = GetEntityNameKey(FactionType.FT_Mika, unitType, buildingType);
            if (string.IsNullOrEmpty(name) == false)
            {
                return name;
            }
            name = GetEntityNameKey(FactionType.FT_Char, unitType, buildingType);
            if (string.IsNullOrEmpty(name)==false)
            {
                return name;
            }
            name = GetEntityNameKey(FactionType.FT_Sage, unitType, buildingType);
            if (string.IsNullOrEmpty(name) == false)
            {
                return name;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Faction is not checked, so the first entry in the list with this building type wins. Passing
    /// ET_None matches the first entry whose building type is ET_None.
    /// </summary>
    public string GetBuildingLanguageCode(BuildingEntityType buildingType)
    {
        // Search in the data to see if we get a hit
        foreach (BuildOrderDisplayEntry entry in _unitDisplayInfo)
        {
            if (entry.buildingType == buildingType)
            {
                return entry.locNameKey;

            }
        }
        // Callers receive this literal text instead of an empty string when nothing matches.
        return "NOT FOUND";
    }
};
