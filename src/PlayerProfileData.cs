using Steamworks;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton that lives across scenes and holds the local player's profile: the faction picked in
/// the menus, the tutorial and ranked flags, the ranked record (Elo, games, rank) read from the
/// Steam leaderboard "leaderboard" that the headless server writes, and the downloaded global and
/// friend standings. It also remembers the lobbies the player was kicked from.
/// </summary>
public class PlayerProfileData : MonoBehaviour
{
    /// <summary>
    /// The ranks from lowest to highest, so a higher rank compares greater (CurrentRank > OldRank
    /// is a promotion). Each tier below Gonsteel covers RANK_POINTS Elo points; the names upper-cased
    /// are the text keys and the badge object names (STONEIII ... CRYSTALI, GONSTEEL).
    /// </summary>
    public enum rank
    {
        StoneIII,
        StoneII,
        StoneI,
        CopperIII,
        CopperII,
        CopperI,
        BronzeIII,
        BronzeII,
        BronzeI,
        IronIII,
        IronII,
        IronI,
        ObsidianIII,
        ObsidianII,
        ObsidianI,
        CrystalIII,
        CrystalII,
        CrystalI,
        Gonsteel
    }

    public enum FactionState
    {
        Nothing,
        Mika,
        Sage,
        Char,
        Random
    }

    /// <summary>
    /// One row of the ranked leaderboard. PlayerRank is the global place, elorank the Elo score and
    /// rankName the upper-cased rank name.
    /// </summary>
    public struct leaderboardInfo
    {
        public string playerName;
        public int PlayerRank;
        public int elorank;
        public int lostGames;
        public int winGames;
        public string rankName;
        public CSteamID steamId;
    }

    #region Variables
    [HideInInspector]
    public static PlayerProfileData Instance;

    /// <summary>
    /// Elo points per tier; 1000 (the start value) is IronII.
    /// </summary>
    public const int RANK_POINTS = 100;

    /// <summary>
    /// Seconds a lobby the player was kicked from stays blocked.
    /// </summary>
    public const float KICK_BLOCK_TIME = 300f;

    [Header("Profile")]
    public FactionState CurrentFactionState = FactionState.Nothing;
    public bool IsTutorial;

    [Header("Ranked")]
    [Tooltip("The Elo score of a player who has no leaderboard entry yet")]
    public int StartValue = 1000;
    [Tooltip("How many of the best players at or above the Gonsteel points hold the Gonsteel rank")]
    public int GonSteelRankAmount = 10;

    [HideInInspector]
    public int ELOScore;
    [HideInInspector]
    public int LastEloPointsExtra;
    [HideInInspector]
    public int Ranking;
    [HideInInspector]
    public int PlayedGames;
    [HideInInspector]
    public int GamesWon;
    [HideInInspector]
    public int GamesLost;
    [HideInInspector]
    public rank CurrentRank;
    [HideInInspector]
    public rank OldRank;
    [HideInInspector]
    public bool newPlayer = true;

    [HideInInspector]
    public List<leaderboardInfo> FullLeaderboardList = new List<leaderboardInfo>();
    [HideInInspector]
    public List<leaderboardInfo> FriendLeaderboardList = new List<leaderboardInfo>();
    public bool LeaderboardRefreshing;
    /// <summary>
    /// Set after a ranked result, so the leaderboard window downloads the new standings once.
    /// </summary>
    public bool RefreshLeaderboardOnOpen;

    private bool _rankedGame;
    private bool _scoreSavedThisMatch;

    private static string _currentLobbyId = string.Empty;
    private static readonly Dictionary<string, float> _kickedLobbies = new Dictionary<string, float>();

    private string _rankedLeaderboardName = "leaderboard";
    private SteamLeaderboard_t _leaderboard;
    private bool _leaderboardFound;
    private bool _steamReady;
    private bool _ownEntryDownloaded;

    private CallResult<LeaderboardFindResult_t> _callResultFindLeaderboard;
    private CallResult<LeaderboardScoresDownloaded_t> _onLeaderboardScoresDownloadedOwn;
    private CallResult<LeaderboardScoresDownloaded_t> _onLeaderboardScoresDownloadedFull;
    private CallResult<LeaderboardScoresDownloaded_t> _onLeaderboardScoresDownloadedFriends;
    private CallResult<LeaderboardScoreUploaded_t> _onLeaderboardScoreUploaded;
    #endregion

    #region Properties
    /// <summary>
    /// True while the player queues for or plays a ranked match. Setting it to true starts a new
    /// match, whose result has not been saved yet.
    /// </summary>
    public bool rankedGame
    {
        get { return _rankedGame; }
        set
        {
            if (value && !_rankedGame)
            {
                _scoreSavedThisMatch = false;
            }
            _rankedGame = value;
        }
    }

    /// <summary>
    /// The lobby the player joined last; KickPlayer blocks it.
    /// </summary>
    public static string CurrentLobbyId
    {
        get { return _currentLobbyId; }
        set { _currentLobbyId = value ?? string.Empty; }
    }

    /// <summary>
    /// The lobbies the player was kicked from in the last KICK_BLOCK_TIME seconds.
    /// </summary>
    public static IEnumerable<string> KickedLobbyNames
    {
        get
        {
            List<string> blocked = new List<string>();
            foreach (KeyValuePair<string, float> kicked in _kickedLobbies)
            {
                if (Time.realtimeSinceStartup - kicked.Value < KICK_BLOCK_TIME)
                {
                    blocked.Add(kicked.Key);
                }
            }
            return blocked;
        }
    }
    #endregion

    #region Unity
    /// <summary>
    /// A duplicate (the menu scene loaded again) is destroyed, so the first instance and its data
    /// stay.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        DontDestroyOnLoad(this.gameObject);
        ELOScore = StartValue;
        CurrentRank = OldRank = FindRank(ELOScore, string.Empty);
        _steamReady = SteamAPI.Init();
    }

    void Start()
    {
        if (!_steamReady)
        {
            return;
        }
        LeaderboardRefreshing = false;
        // The call results must exist before any Set call below, since each Set binds a Steam API
        // call to its handler.
        _callResultFindLeaderboard = CallResult<LeaderboardFindResult_t>.Create(OnFindLeaderboard);
        _onLeaderboardScoresDownloadedOwn = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardScoresDownloadedOwn);
        _onLeaderboardScoresDownloadedFull = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardScoresDownloadedFull);
        _onLeaderboardScoresDownloadedFriends = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardScoresDownloadedFriends);
        _onLeaderboardScoreUploaded = CallResult<LeaderboardScoreUploaded_t>.Create(OnLeaderboardScoreUploaded);
        _callResultFindLeaderboard.Set(SteamUserStats.FindLeaderboard(_rankedLeaderboardName), null);
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
    #endregion

    #region Ranks
    /// <summary>
    /// The rank of a player with this Elo score: one tier per RANK_POINTS points from StoneIII at
    /// 0 up to CrystalI; at or above the Gonsteel points the player is Gonsteel when among the
    /// first GonSteelRankAmount places of the global leaderboard (found by name), else CrystalI.
    /// </summary>
    public rank FindRank(int elo, string name)
    {
        int tier = Mathf.Max(0, elo) / RANK_POINTS;
        if (tier >= (int)rank.Gonsteel)
        {
            int place = FullLeaderboardList.FindIndex(info => info.playerName == name);
            if (!string.IsNullOrEmpty(name) && place >= 0 && place < GonSteelRankAmount)
            {
                return rank.Gonsteel;
            }
            return rank.CrystalI;
        }
        return (rank)tier;
    }

    private string OwnName()
    {
        return _steamReady ? SteamFriends.GetPersonaName() : string.Empty;
    }
    #endregion

    #region Match results
    /// <summary>
    /// Called on the local player's side when a ranked match ends: works out the Elo change as the
    /// server does (a ranked loser losing to an unranked player loses at most 5 points), updates
    /// the record and rank, and asks the leaderboard window to download the server's new standings.
    /// ownScore and opponentScore are the Elo scores the match was played with.
    /// </summary>
    public void SaveScore(bool isWinner, int ownScore, int opponentScore, bool ownPlayingRanked, bool opponentPlayingRanked)
    {
        OldRank = CurrentRank;
        _scoreSavedThisMatch = true;
        if (!ownPlayingRanked)
        {
            LastEloPointsExtra = 0;
            return;
        }
        int change = EloHelper.CalculateScoreChange(isWinner, ownScore, opponentScore);
        if (!isWinner && !opponentPlayingRanked && change < -5)
        {
            change = -5;
        }
        LastEloPointsExtra = change;
        ELOScore = ownScore + change;
        PlayedGames++;
        if (isWinner)
        {
            GamesWon++;
        }
        else
        {
            GamesLost++;
        }
        newPlayer = false;
        CurrentRank = FindRank(ELOScore, OwnName());
        RefreshLeaderboardOnOpen = true;
    }

    /// <summary>
    /// Called when the game is quit during a ranked match whose result was not saved: the match
    /// counts as lost against an equal opponent, and the punished score is uploaded.
    /// </summary>
    public void PunishmentSaveScore()
    {
        if (!rankedGame || _scoreSavedThisMatch)
        {
            return;
        }
        int ownScore = newPlayer ? StartValue : ELOScore;
        SaveScore(false, ownScore, ownScore, true, true);
        if (_steamReady && _leaderboardFound && _ownEntryDownloaded)
        {
            var steamAPICall = SteamUserStats.UploadLeaderboardScore(_leaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate, ELOScore, new int[] { PlayedGames, GamesWon }, 2);
            _onLeaderboardScoreUploaded.Set(steamAPICall, null);
        }
    }

    /// <summary>
    /// Blocks the current lobby for KICK_BLOCK_TIME seconds after the player was kicked from it.
    /// </summary>
    public void KickPlayer()
    {
        if (!string.IsNullOrEmpty(CurrentLobbyId))
        {
            _kickedLobbies[CurrentLobbyId] = Time.realtimeSinceStartup;
        }
        CurrentLobbyId = string.Empty;
    }
    #endregion

    #region Leaderboard
    /// <summary>
    /// Downloads the own entry, the global list and the friends list again. LeaderboardRefreshing
    /// stays true until the global list has arrived.
    /// </summary>
    public void RefreshScoreBoard()
    {
        if (!_steamReady || !_leaderboardFound)
        {
            LeaderboardRefreshing = false;
            return;
        }
        LeaderboardRefreshing = true;
        // Lists are cleared up front because the download handlers only append.
        FullLeaderboardList.Clear();
        FriendLeaderboardList.Clear();
        var users = new CSteamID[] { SteamUser.GetSteamID() };
        _onLeaderboardScoresDownloadedOwn.Set(SteamUserStats.DownloadLeaderboardEntriesForUsers(_leaderboard, users, users.Length), null);
        int count = SteamUserStats.GetLeaderboardEntryCount(_leaderboard);
        _onLeaderboardScoresDownloadedFull.Set(SteamUserStats.DownloadLeaderboardEntries(_leaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 1, Mathf.Max(1, count)), null);
        _onLeaderboardScoresDownloadedFriends.Set(SteamUserStats.DownloadLeaderboardEntries(_leaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends, 1, Mathf.Max(1, count)), null);
    }

    private void OnFindLeaderboard(LeaderboardFindResult_t pCallback, bool bIOFailure)
    {
        _leaderboardFound = !bIOFailure && pCallback.m_bLeaderboardFound != 0;
        if (!_leaderboardFound)
        {
            Debug.LogWarning("PlayerProfileData: leaderboard '" + _rankedLeaderboardName + "' not found");
            return;
        }
        _leaderboard = pCallback.m_hSteamLeaderboard;
        // Every refresh needs the leaderboard handle, so nothing is downloaded until this find
        // call completes.
        RefreshScoreBoard();
    }

    /// <summary>
    /// The own entry: score is the Elo, the details are games played and games won, as the
    /// server writes them. No entry means a new player with StartValue.
    /// </summary>
    private void OnLeaderboardScoresDownloadedOwn(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
    {
        LeaderboardEntry_t entry;
        int[] details = new int[] { -1, 0 };
        // After a failed download the values below are not the server's, so they are not uploaded.
        _ownEntryDownloaded = !bIOFailure;
        if (bIOFailure || pCallback.m_cEntryCount < 1 || !SteamUserStats.GetDownloadedLeaderboardEntry(pCallback.m_hSteamLeaderboardEntries, 0, out entry, details, 2) || details[0] == -1)
        {
            newPlayer = true;
            ELOScore = StartValue;
            CurrentRank = OldRank = FindRank(ELOScore, OwnName());
            return;
        }
        newPlayer = false;
        ELOScore = entry.m_nScore;
        Ranking = entry.m_nGlobalRank;
        PlayedGames = details[0];
        GamesWon = details[1];
        GamesLost = Mathf.Max(0, PlayedGames - GamesWon);
        CurrentRank = OldRank = FindRank(ELOScore, OwnName());
    }

    private void OnLeaderboardScoresDownloadedFull(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
    {
        if (!bIOFailure)
        {
            ReadEntries(pCallback, FullLeaderboardList);
            // Ranks are assigned only once the whole global list is there, because Gonsteel
            // depends on the place in it.
            for (int i = 0; i < FullLeaderboardList.Count; i++)
            {
                leaderboardInfo info = FullLeaderboardList[i];
                info.rankName = FindRank(info.elorank, info.playerName).ToString().ToUpper();
                FullLeaderboardList[i] = info;
            }
            CopyRanksToFriends();
            if (!newPlayer)
            {
                CurrentRank = OldRank = FindRank(ELOScore, OwnName());
            }
        }
        LeaderboardRefreshing = false;
    }

    private void OnLeaderboardScoresDownloadedFriends(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
    {
        if (!bIOFailure)
        {
            ReadEntries(pCallback, FriendLeaderboardList);
            CopyRanksToFriends();
        }
    }

    private void OnLeaderboardScoreUploaded(LeaderboardScoreUploaded_t pCallback, bool bIOFailure)
    {
        RefreshLeaderboardOnOpen = true;
    }

    private void ReadEntries(LeaderboardScoresDownloaded_t pCallback, List<leaderboardInfo> list)
    {
        for (int i = 0; i < pCallback.m_cEntryCount; i++)
        {
            LeaderboardEntry_t entry;
            int[] details = new int[] { -1, 0 };
            if (!SteamUserStats.GetDownloadedLeaderboardEntry(pCallback.m_hSteamLeaderboardEntries, i, out entry, details, 2) || details[0] == -1)
            {
                continue;
            }
            leaderboardInfo info = default(leaderboardInfo);
            info.playerName = SteamFriends.GetFriendPersonaName(entry.m_steamIDUser);
            info.PlayerRank = entry.m_nGlobalRank;
            info.elorank = entry.m_nScore;
            info.winGames = details[1];
            info.lostGames = Mathf.Max(0, details[0] - details[1]);
            info.steamId = entry.m_steamIDUser;
            info.rankName = FindRank(info.elorank, info.playerName).ToString().ToUpper();
            list.Add(info);
        }
    }

    /// <summary>
    /// Friends take the rank of their global entry, since the downloads can finish in either
    /// order.
    /// </summary>
    private void CopyRanksToFriends()
    {
        for (int i = 0; i < FriendLeaderboardList.Count; i++)
        {
            CSteamID id = FriendLeaderboardList[i].steamId;
            int index = FullLeaderboardList.FindIndex(info => info.steamId == id);
            if (index >= 0)
            {
                leaderboardInfo friendInfo = FriendLeaderboardList[i];
                friendInfo.rankName = FullLeaderboardList[index].rankName;
                FriendLeaderboardList[i] = friendInfo;
            }
        }
    }
    #endregion
}
