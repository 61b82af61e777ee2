/*
 * Keeps the local player's Survival statistics and the global and friends Survival leaderboards in
 * sync with a Steam leaderboard. Start registers the Steam call results and looks up the
 * leaderboard by name. When the lookup returns, the handle is stored and RefreshSurvivalScoreBoard
 * sends three downloads: the player's own entry, the global list and the friends list, each
 * answered by its own callback. The global list is ranked into tiers, and those tiers are copied
 * onto friends by Steam ID. SaveSurvivalScore may upload only after the own entry has arrived, and
 * each upload starts another refresh.
 */
using Steamworks;
using System.Collections.Generic;
using UnityEngine;

public class SurvivalPlayerProfileData : MonoBehaviour
{
    [HideInInspector]
    public static SurvivalPlayerProfileData Instance;

    [HideInInspector]
    public int PlayedSurvivalGames;
    [HideInInspector]
    public int HighestSurvivalRound;
    [HideInInspector]
    public int SurvivalRanking;
    [HideInInspector]
    public PlayerProfileData.rank SurvivalRank;

    /// <summary>
    /// Default until OnFindLeaderboardSurvival stores the found handle; the refresh and upload
    /// calls both pass it to Steam.
    /// </summary>
    private SteamLeaderboard_t _survivalleaderboard;

    /// <summary>
    /// Each CallResult sends the answer to one asynchronous Steam call to the handler given in
    /// Start, once its Set method links it to that call's handle.
    /// </summary>
    private static CallResult<LeaderboardFindResult_t> _callResultFindLeaderboardSurvival;
    private CallResult<LeaderboardScoresDownloaded_t> _onLeaderboardScoresDownloadedCallResultOwnSurvival;
    private CallResult<LeaderboardScoresDownloaded_t> _onLeaderboardScoresDownloadedCallFullLeaderboardSurvival;
    private CallResult<LeaderboardScoresDownloaded_t> _onLeaderboardScoresDownloadedCallFriendLeaderboardSurvival;
    private CallResult<LeaderboardScoreUploaded_t> _onLeaderboardScoreUploadedCallResultSurvival;
    private SteamLeaderboardEntries_t _steamLeaderboardEntriesSurvival;
    [HideInInspector]
    public bool newSurvivalPlayer;
    /// <summary>
    /// Set once the own entry (or its absence) was downloaded; until then the local values are not
    /// the server's, and a forced upload would overwrite the real record.
    /// </summary>
    private bool _ownSurvivalEntryDownloaded;

    [HideInInspector]
    public List<leaderboardInfoSurvival> SurvivalFullLeaderboardList = new List<leaderboardInfoSurvival>();
    [HideInInspector]
    public List<leaderboardInfoSurvival> SurvivalFriendLeaderboardList = new List<leaderboardInfoSurvival>();
    /// <summary>
    /// True from the moment RefreshSurvivalScoreBoard starts until the global list has been read
    /// and ranked.
    /// </summary>
    public bool SurvivalLeaderboardRefreshing;

    private string _survivalLeaderboardName = "SurvivalLeaderboard";


    /// <summary>
    /// One leaderboard row: the score is the highest wave, and the single detail value is the
    /// number of games played.
    /// </summary>
    public struct leaderboardInfoSurvival
    {
        public int playedSurvivalGames;
        public int survivalHighestWave;
        public int survivalRanking;
        public PlayerProfileData.rank survivalRank;
        public string name;
        public CSteamID steamId;
    }
    void Awake()
    {
        //singleton pattern
        if(Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            // The duplicate returns here, so it never calls SteamAPI.Init again.
            Destroy(this.gameObject);
            return;
        }
        //Init the steam API to get the leaderboard working
        SteamAPI.Init();
    }
    // Start is called before the first frame update
    public void Start()
    {
        SurvivalLeaderboardRefreshing = false;
            // The call results must exist before FindLeaderboard, because the find callback at
            // once calls RefreshSurvivalScoreBoard, which uses the download call results.
            _callResultFindLeaderboardSurvival = CallResult<LeaderboardFindResult_t>.Create(OnFindLeaderboardSurvival);
            _onLeaderboardScoresDownloadedCallResultOwnSurvival = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardScoresDownloadedOnwValueSurvival);
            _onLeaderboardScoresDownloadedCallFullLeaderboardSurvival = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardScoresDownloadedFullLeaderboardSurvival);
            _onLeaderboardScoresDownloadedCallFriendLeaderboardSurvival = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardScoresDownloadedFriendLeaderboardSurvival);
            _onLeaderboardScoreUploadedCallResultSurvival = CallResult<LeaderboardScoreUploaded_t>.Create(OnLeaderboardScoreUploadedSurvival);
            var handle = SteamUserStats.FindLeaderboard(_survivalLeaderboardName);
            _callResultFindLeaderboardSurvival.Set(handle, null);
    }
    private void OnLeaderboardScoresDownloadedOnwValueSurvival(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
    {
        if (bIOFailure)
        {
            return;
        }
        // The flag is set before the data check, so a player with no entry yet may still upload;
        // after an IO failure it stays false and SaveSurvivalScore refuses.
        _ownSurvivalEntryDownloaded = true;
        _steamLeaderboardEntriesSurvival = pCallback.m_hSteamLeaderboardEntries;
        LeaderboardEntry_t dataSurvival;
        // The detail buffer starts at -1, so a read that fills no detail is treated the same as a
        // missing entry.
        int[] _Data = new int[] { -1 };
        var hasdata = SteamUserStats.GetDownloadedLeaderboardEntry(_steamLeaderboardEntriesSurvival, 0, out dataSurvival, _Data, 1);
        if (!hasdata || _Data[0] == -1)
        {
            newSurvivalPlayer = true;
            return;
        }

        PlayedSurvivalGames = _Data[0];
        HighestSurvivalRound = dataSurvival.m_nScore;
        SurvivalRanking = dataSurvival.m_nGlobalRank;
    }

    private void OnLeaderboardScoresDownloadedFullLeaderboardSurvival(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
    {
        LeaderboardEntry_t dataSurvival;
        // Reads entries by index and stops at the first one that is missing or whose detail stays
        // -1.
        for (int i = 0; i <= pCallback.m_cEntryCount; i++)
        {
            _steamLeaderboardEntriesSurvival = pCallback.m_hSteamLeaderboardEntries;
            int[] _Data = new int[] { -1 };
            var hasdata = SteamUserStats.GetDownloadedLeaderboardEntry(_steamLeaderboardEntriesSurvival, i, out dataSurvival, _Data, 1);
            if (!hasdata || _Data[0] == -1)
            {
                break;
            }
            leaderboardInfoSurvival lb = default(leaderboardInfoSurvival);
            lb.survivalRanking = dataSurvival.m_nGlobalRank;
            lb.playedSurvivalGames = _Data[0];
            lb.name = SteamFriends.GetFriendPersonaName(dataSurvival.m_steamIDUser);
            lb.survivalHighestWave = dataSurvival.m_nScore;
            lb.steamId = dataSurvival.m_steamIDUser;
            SurvivalFullLeaderboardList.Add(lb);
        }
        // Here the list passed in is the field itself, so the friend-rank copy inside
        // rankingLogicSurvival already sees the new ranks.
        SurvivalFullLeaderboardList = rankingLogicSurvival(SurvivalFullLeaderboardList, true);
        SurvivalLeaderboardRefreshing = false;
    }

    private void OnLeaderboardScoresDownloadedFriendLeaderboardSurvival(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
    {
        LeaderboardEntry_t dataSurvival;
        for (int i = 0; i <= pCallback.m_cEntryCount; i++)
        {
            _steamLeaderboardEntriesSurvival = pCallback.m_hSteamLeaderboardEntries;
            int[] _Data = new int[] { -1 };
            var hasdata = SteamUserStats.GetDownloadedLeaderboardEntry(_steamLeaderboardEntriesSurvival, i, out dataSurvival, _Data, 1);
            if (!hasdata || _Data[0] == -1)
            {
                break;
            }
            leaderboardInfoSurvival lb = default(leaderboardInfoSurvival);
            lb.survivalRanking = dataSurvival.m_nGlobalRank;
            lb.playedSurvivalGames = _Data[0];
            lb.name = SteamFriends.GetFriendPersonaName(dataSurvival.m_steamIDUser);
            lb.survivalHighestWave = dataSurvival.m_nScore;
            lb.steamId = dataSurvival.m_steamIDUser;
            SurvivalFriendLeaderboardList.Add(lb);
        }
        for (int i = 0; i < SurvivalFriendLeaderboardList.Count; i++)
        {
            // If no match is found, Find returns a default struct whose games count is 0, so only
            // friends found in the global list get a rank; rankingLogicSurvival repeats this copy,
            // so ranks come through whichever list arrives last.
            leaderboardInfoSurvival oldInfo = SurvivalFullLeaderboardList.Find((ni => ni.steamId == SurvivalFriendLeaderboardList[i].steamId));
            if(oldInfo.playedSurvivalGames != 0)
            {
                leaderboardInfoSurvival friendInfo = SurvivalFriendLeaderboardList[i];
                friendInfo.survivalRank = oldInfo.survivalRank;
                SurvivalFriendLeaderboardList[i] = friendInfo;
            }
        }
    }

    private void OnFindLeaderboardSurvival(LeaderboardFindResult_t pCallback, bool bIOFailure)
    {
        _survivalleaderboard = pCallback.m_hSteamLeaderboard;
        RefreshSurvivalScoreBoard();
    }

    private void OnLeaderboardScoreUploadedSurvival(LeaderboardScoreUploaded_t pCallback, bool bIOFailure)
    {
        RefreshSurvivalScoreBoard();
    }

    /// <summary>
    /// Splits the list, in leaderboard order, into seven bands, each sized as a percentage of the
    /// whole list and rounded up; for example, with 10 entries the bands hold 1, 1, 1, 1, 2, 3 and
    /// then the 1 remaining entry. The first band gets Gonsteel, and each later band gets a lower
    /// enum value.
    /// </summary>
    public List<leaderboardInfoSurvival> rankingLogicSurvival(List<leaderboardInfoSurvival> list, bool saveown)
    {
        int[] percentages = { 2, 3, 5, 10, 15, 25, 100 };

        float total = list.Count;
        int start = 0;
        int end = 0;
        PlayerProfileData.rank currentRank = PlayerProfileData.rank.Gonsteel;
        for (int i = 0; i < percentages.Length; i++)
        {
            // The bound is the band's start plus its size, and the j >= Count check makes the 100%
            // band take only what is left; an empty list gets no ranks at all.
            for (int j = start; j < (end + Mathf.Ceil((total / 100) * percentages[i])); j++)
            {
                if (j >= list.Count)
                {
                    break;
                }

                leaderboardInfoSurvival info = list[j];
                info.survivalRank = currentRank;
                list[j] = info;
                if (saveown)
                {
                    if (list[j].steamId == SteamUser.GetSteamID())
                    {
                        // Only when saveown is true does the local player's own tier go into
                        // SurvivalRank.
                        SurvivalRank = currentRank;
                    }
                }

                start++;
            }
            // The rank moves down 1 after the first band and 3 after each later band, so the enum
            // is assumed to hold tiers in groups of three.
            if (i == 0)
            {
                //go down only one rank to the first rank in the group
                currentRank = currentRank - 1;
            }
            else
            {
                //go three ranks down normally since the rank is a triple set of tiers
                currentRank = currentRank - 3;
            }
            end = start;
        }
        for (int i = 0; i < SurvivalFriendLeaderboardList.Count; i++)
        {
            leaderboardInfoSurvival oldInfo = SurvivalFullLeaderboardList.Find((ni => ni.steamId == SurvivalFriendLeaderboardList[i].steamId));
            if(oldInfo.playedSurvivalGames != 0)
            {
                leaderboardInfoSurvival friendInfo = SurvivalFriendLeaderboardList[i];
                friendInfo.survivalRank = oldInfo.survivalRank;
                SurvivalFriendLeaderboardList[i] = friendInfo;
            }
        }
        return list;
    }

    /// <summary>
    /// Clears both lists first, so rows from an earlier refresh are never mixed with the new
    /// download.
    /// </summary>
    public void RefreshSurvivalScoreBoard()
    {
        SurvivalLeaderboardRefreshing = true;
        SurvivalFullLeaderboardList.Clear();
        SurvivalFriendLeaderboardList.Clear();
        var users = new CSteamID[] { SteamUser.GetSteamID() };
        var steamAPICallOwn = SteamUserStats.DownloadLeaderboardEntriesForUsers(_survivalleaderboard, users, users.Length);
        _onLeaderboardScoresDownloadedCallResultOwnSurvival.Set(steamAPICallOwn, null);

        // The global and friends requests both ask for entries 0 up to the leaderboard's current
        // entry count.
        var steamAPICallFull = SteamUserStats.DownloadLeaderboardEntries(_survivalleaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 0, SteamUserStats.GetLeaderboardEntryCount(_survivalleaderboard));
        _onLeaderboardScoresDownloadedCallFullLeaderboardSurvival.Set(steamAPICallFull, null);

        var steamAPICallFriend = SteamUserStats.DownloadLeaderboardEntries(_survivalleaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends, 0, SteamUserStats.GetLeaderboardEntryCount(_survivalleaderboard));
        _onLeaderboardScoresDownloadedCallFriendLeaderboardSurvival.Set(steamAPICallFriend, null);
    }

    /// <summary>
    /// Counts one more game played and uploads the best wave, with that count as the single detail
    /// value; the upload callback then refreshes the boards.
    /// </summary>
    public void SaveSurvivalScore(int points)
    {
        if (!_ownSurvivalEntryDownloaded)
        {
            Debug.LogWarning("SurvivalPlayerProfileData: own leaderboard entry not downloaded, score not uploaded");
            return;
        }
        // Keeps the best result: with a stored best of 12 and 9 points, 12 stays and only the
        // games count rises.
        if(HighestSurvivalRound < points)
        {
            HighestSurvivalRound = points;
        }
        PlayedSurvivalGames++;
        // ForceUpdate makes Steam store this value even if it is lower, which is why the local
        // value must come from the server first.
        var steamAPICall = SteamUserStats.UploadLeaderboardScore(_survivalleaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate, HighestSurvivalRound, new int[] { PlayedSurvivalGames }, 1);
        _onLeaderboardScoreUploadedCallResultSurvival.Set(steamAPICall, null);
        newSurvivalPlayer = false;
    }
}
