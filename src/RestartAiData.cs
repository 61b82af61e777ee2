/*
 * Plain data record for one AI player: name, team, difficulty, colour index and faction.
 */
using UnityEngine;

public class RestartAiData {
	public string AIName;
	public int TeamNumber;
	public AI_PlayerManager.DifficultyLevel AiType;
	public int PlayerColorIndex;
    public ChooseFactionType FactionType;
}
