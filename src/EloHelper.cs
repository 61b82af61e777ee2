using UnityEngine;

/// <summary>
/// Elo rating change for one player after a one-on-one match.
/// </summary>
public static class EloHelper
{
	/// <summary>
	/// How many points a single match can move a rating at most.
	/// </summary>
	public const int K_FACTOR = 32;

	/// <summary>
	/// The chance of the player to win, from 0 to 1: 0.5 for equal ratings, about 0.76 when 200
	/// points higher.
	/// </summary>
	public static float ExpectedScore(int ownScore, int opponentScore)
	{
		return 1f / (1f + Mathf.Pow(10f, (opponentScore - ownScore) / 400f));
	}

	/// <summary>
	/// The points to add to the player's own rating (negative after a loss). Equal ratings give
	/// +16 for a win and -16 for a loss; beating a stronger player gives more.
	/// </summary>
	public static int CalculateScoreChange(bool won, int ownScore, int opponentScore)
	{
		float result = won ? 1f : 0f;
		return Mathf.RoundToInt(K_FACTOR * (result - ExpectedScore(ownScore, opponentScore)));
	}
}
