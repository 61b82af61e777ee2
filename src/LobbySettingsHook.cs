/*
 * Holds the current lobby's settings in process-wide static fields. Reset restores most of them to
 * defaults. The enums name the choices for resources, visibility, fog and game mode.
 */
using System;
using UnityEngine;

public static class LobbySettingsHook
{
	public static string LobbyName = "lobbyNameTODO";

	public static string LobbyLeaderName = string.Empty;

	public static int MapID = 100;

	public static ResourceIncreaseType CurrentResourceIncreaseType = ResourceIncreaseType.RIT_Medium;

	public static byte StartVillagerAmount = 4;

	public static SurvivalAIPlayer.SurvivalDifficultyLevels SurvivalDifficulty = SurvivalAIPlayer.SurvivalDifficultyLevels.SDL_Hard;

	public static AI_PlayerManager.DifficultyLevel CampaignDifficulty = AI_PlayerManager.DifficultyLevel.EASY_AI;

	public static string Version = string.Empty;

	public static LobbyType CurrentLobbyType;

	public static string Password = string.Empty;

	/// <summary>
	/// Stays zero until Reset sets it to 2.
	/// </summary>
	public static byte MaxPlayerCount;

	public static byte ShowScores;

	public static FogOfWarType FogOfWar;

	public static GameMode GameModeId;

	public static bool UsePassword;

	/// <summary>
	/// Password, UsePassword and CampaignDifficulty are left untouched, so they carry over from an
	/// earlier lobby.
	/// </summary>
	public static void Reset(string name)
	{
		LobbyName = name;
		LobbyLeaderName = string.Empty;
		MapID = 100;
		CurrentResourceIncreaseType = ResourceIncreaseType.RIT_Medium;
		StartVillagerAmount = 4;
		CurrentLobbyType = LobbyType.LT_Public;
		MaxPlayerCount = 2;
		ShowScores = 0;
		FogOfWar = FogOfWarType.FOWT_Revealed;
		Version = string.Empty;
		GameModeId = GameMode.GM_Standard;
		SurvivalDifficulty = SurvivalAIPlayer.SurvivalDifficultyLevels.SDL_Hard;
	}

	/// <summary>
	/// The numeric values 0 to 3 matter, because LobbyListEntry parses lobby data as an integer and
	/// casts it to this enum. Reordering the members changes what stored lobbies mean.
	/// </summary>
	public enum ResourceIncreaseType
	{
		RIT_Low,
		RIT_Medium,
		RIT_High,
		RIT_DeathMatch
	}

	public enum LobbyType
	{
		LT_Public,
		LT_Private
	}

	public enum FogOfWarType
	{
		FOWT_Revealed,
		FOWT_Full_Vision
	}

	/// <summary>
	/// Values are cast from a lobby's numeric id. LobbyListEntry strips "GM_" from the member names
	/// to form language keys, so renaming a member changes its label.
	/// </summary>
	public enum GameMode
	{
		GM_Standard,
		GM_Regicide,
		GM_King_Of_The_Hill,
		GM_Survival
	}
}
