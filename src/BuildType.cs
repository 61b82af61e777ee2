/*
 * Defines the per-build feature switches, such as demo, cheats, online features, campaigns,
 * analytics and minimum map state. BuildTypeData stores several of these and exposes the one
 * picked by activeElementIndex.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public class BuildType
{
	public string Name;

	public bool IsSteamDemoVersion;

	public bool CheatsEnabled;

	public bool FpsCounterEnabled;

	public bool SafetyCheck;

	public bool SteamApiEnabled;
    
	/// <summary>
	/// Keeps values saved under the previous field name when existing assets are loaded.
	/// </summary>
	[FormerlySerializedAs("SteamAchievementsEnabled")]
	public bool AchievementsEnabled;

	public bool AllMissionsUnlocked;

	public bool CampaignEnabled;

    public bool MikaCampaignEnabled;
    
    public bool CharCampaignEnabled;

    public bool SageCampaignEnabled;
    
	public bool SurvivalEnabled;
    
	public bool KingOfTheHillEnabled;
    
	public bool SageEnabled;

	public LevelType.MapState minimumMapState = LevelType.MapState.MS_Complete;

	public bool OnlyDemoLevel;

	public bool PlayOnlineEnabled;
    
	public bool SettingsEnabled;
    
	public bool FeedbackEnabled;

	public bool IsBetaBuild;
    
	public bool ShowBetaMessage;
    
	public bool UseAnalytics;
    
	public bool LevelSaveLoadEnabled;
    
	public bool AllowScoreboardUsage;

	public bool ShowCutScene;
}

[CreateAssetMenu(fileName = "BuildTypeData", menuName = "Data/BuildTypeData", order = 1)]
public class BuildTypeData : ScriptableObject
{
	public List<BuildType> buildTypes = new List<BuildType>();
    
	/// <summary>
	/// Must be a valid index into buildTypes for ActiveBuildType to work.
	/// </summary>
	public int activeElementIndex;

	/// <summary>
	/// The list indexer throws ArgumentOutOfRangeException when the index is negative or not below
	/// Count, for example when the list is empty.
	/// </summary>
	public BuildType ActiveBuildType => this.buildTypes[this.activeElementIndex];
}
