using System.Collections;
using WarpartySteamWebAPI;

public class WarpartyPunHeadless
{
    static public bool sendingScores { get; private set; }

    public const bool RunningAsHeadless =
#if UNITY_SERVER && !UNITY_EDITOR && !UNITY_WEBGL
        true;
#else
        false;
#endif

    public static void SendMatchResultToLeaderboard(WarpartyPlayer winner, WarpartyPlayer loser)
    {
        LevelCoroutineHelper.BeginCoroutine(SendMatchResultToLeaderboardEnumerator(winner, loser));
    }

    static IEnumerator SendMatchResultToLeaderboardEnumerator(WarpartyPlayer winner, WarpartyPlayer loser)
    {
        sendingScores = true;
        yield return SteamWebConnect.UpdateScoresForPlayers(winner, loser);
        sendingScores = false;
    }
}
