/*
 * Holds a public list of LeaderboardListItem entries and has no behaviour of its own.
 */
using System.Collections.Generic;
using UnityEngine;

public class UILeaderboard : MonoBehaviour
{
	public List<LeaderboardListItem> leaderboardScores;
}
