/*
 * Keeps lifetime milestone counters in a static dictionary and saves them as a
 * "Name=count|Name=count" string in AdvancedPlayerPrefs. It also mirrors the counters to Steam
 * stats and drives achievement unlocks and progress. Load fills the dictionary at startup.
 * UpdateMilestoneTracker adds to a counter, asks FlushStats to save, pushes the new total to Steam
 * and checks the achievement tied to that counter. FlushStats writes at most once per 20 seconds
 * of real time unless forced; after its first write, a coroutine and a scene-change hook write out
 * any changes still pending.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public static class Stats
{
    /// <summary>
    /// The member names are the keys in the save string and are read back with Enum.Parse, so
    /// renaming a member stops old saves from loading. Each ordinal also indexes SteamStatAPINames.
    /// </summary>
    public enum MilestoneTrackerID
    {
        DINO_KILLS,
        SKIRMISH_WINS,
        SHRINES_CAPTURED,
        SINGLE_GAME_10_GOLEMS_CREATED,
        SINGLE_GAME_10_TREX_CREATED,
        SINGLE_GAME_10_MAMMOTHS_CREATED,
        TEAM_GAMES_WON,
        SHRINES_STOLEN,
        STRUCTURES_DESTROYED,
        WILD_TREX_KILLS,
        MIKA_WINS,
        CHAR_WINS,
        SAGE_WINS,
        ABILITIES_CAST,
        CRYSTALS_MINED,
        NONE
    };

    private const string PLAYERPREFS_STATS_KEY = "stats";
    private const char seperator = '|';

    /// <summary>
    /// Indexed by (int)MilestoneTrackerID, so the order must match the enum; for example,
    /// SHRINES_CAPTURED is 2 and maps to "ShrineCaptures".
    /// </summary>
    public static string[] SteamStatAPINames = {
           "DinosKilled",
           "SkirmishWon",
           "ShrineCaptures",
           "SingleGame10GolemsMade",
           "SingleGame10TrexMade",
           "SingleGame10MammothsMade",
           "TeamWon",
           "ShrinesStolen",
           "StructuresDestroyed",
           "WildTrexKilled",
           "MikaWins",
           "CharWins",
           "SageWins",
           "AbilitiesCast",
           "CrystalsMined",
           "None"
    };

    /// <summary>
    /// Starts with every ID except NONE; ResetStats later inserts NONE as well.
    /// </summary>
    public static Dictionary<MilestoneTrackerID, int> milestoneTrackers = new Dictionary<MilestoneTrackerID, int>
    {
        {MilestoneTrackerID.DINO_KILLS,                     0},
        {MilestoneTrackerID.SKIRMISH_WINS,                  0},
        {MilestoneTrackerID.SHRINES_CAPTURED,               0},
        {MilestoneTrackerID.SINGLE_GAME_10_GOLEMS_CREATED,  0},
        {MilestoneTrackerID.SINGLE_GAME_10_TREX_CREATED,    0},
        {MilestoneTrackerID.SINGLE_GAME_10_MAMMOTHS_CREATED,0},
        {MilestoneTrackerID.TEAM_GAMES_WON,                 0},
        {MilestoneTrackerID.SHRINES_STOLEN,                 0},
        {MilestoneTrackerID.STRUCTURES_DESTROYED,           0},
        {MilestoneTrackerID.WILD_TREX_KILLS,                0},
        {MilestoneTrackerID.MIKA_WINS,                      0},
        {MilestoneTrackerID.CHAR_WINS,                      0},
        {MilestoneTrackerID.SAGE_WINS,                      0},
        {MilestoneTrackerID.ABILITIES_CAST,                 0},
        {MilestoneTrackerID.CRYSTALS_MINED, 0}
    };

    /// <summary>
    /// Minimum real-time gap, in seconds, between two unforced writes to AdvancedPlayerPrefs.
    /// </summary>
    const float STATFLUSHINTERVAL = 20.0f;
    /// <summary>
    /// Compared with Time.realtimeSinceStartup; it starts at 0, so the first unforced flush writes
    /// immediately.
    /// </summary>
    static float NextStatFlushMinimum = 0f;
    const float DIRTYFLUSHINTERVAL = 5.0f;
    /// <summary>
    /// True while counters have changed but have not yet been written.
    /// </summary>
    static bool dirtyStats = false;
    /// <summary>
    /// Stays null until the first write, which makes the coroutine and the scene hook start only
    /// once.
    /// </summary>
    static Coroutine EnsureFlushWhileDirtyRoutine = null;

    /// <summary>
    /// Loads in the tracker data.  Call at start of program
    /// </summary>
    public static void Load()
    {
        // If no key exists, the counters keep their initial zeros.
        if (AdvancedPlayerPrefs.HasKey(PLAYERPREFS_STATS_KEY))
        {
            string s = AdvancedPlayerPrefs.GetString(PLAYERPREFS_STATS_KEY);

            bool validSave = true;
            // validSave only turns false for a null or empty string.
            LoadFromString(s, ref validSave);

            if (!validSave)
            {
                Debug.LogWarning("Could not load stats save file");
            }
        }
        else
        {
            Debug.Log("haskey failed stats");
        }
    }

    /// <summary>
    /// Update a milestone tracker value
    /// </summary>
    /// <param name="id">the ID of the tracker</param>
    /// <param name="value">the value to increment the tracker by (usually just use 1)</param>
    public static void UpdateMilestoneTracker(MilestoneTrackerID id, int value, WarpartyPlayer player)
    {
        // Don't try trackers if we're not supposed to
        if (GameState.loadFromSave || !Data.BuildTypeData.ActiveBuildType.AchievementsEnabled)
        {
            return;
        }
        // Only non-observer human players count. A null player also returns here, so player is
        // non-null from here on.
        // The stats are this machine's player's (Steam account's), so another peer's player is not credited here.
        if (player as HumanPlayer == null || (player as HumanPlayer).IsObserver || player != WarpartyPlayer.Local) return;

        // The redundant null check on the next line always passes, since a null player has already
        // returned above.
        int newValue = 0;
        
        if (player != null && !player.CanUnlockAchievements) return;
        // FlushStats below writes the totals to AdvancedPlayerPrefs (at most every 20 s; the rest when dirty).
        milestoneTrackers[id] += value;
        newValue = milestoneTrackers[id];
        // An unforced flush: the change is always marked dirty, but the write itself may be
        // deferred by up to 20 seconds.
        FlushStats(false);

        // Steam receives the new running total, not the increment.
        if (SteamConnect.Instance.steamIsActive)
        {
            SteamConnect.Instance.SetStat(SteamStatAPINames[(int)id], newValue);
        }

        switch(id)
        {
            case MilestoneTrackerID.MIKA_WINS:
            case MilestoneTrackerID.CHAR_WINS:
            case MilestoneTrackerID.SAGE_WINS:
                // Each counter must be above 10, so each faction needs at least 11 wins.
                if(milestoneTrackers[MilestoneTrackerID.MIKA_WINS] > 10 &&
                    milestoneTrackers[MilestoneTrackerID.CHAR_WINS] > 10 &&
                    milestoneTrackers[MilestoneTrackerID.SAGE_WINS] > 10)
                {
                    AchievementManager.Instance.UnlockAchievement(AchievementManager.AchievementId.WIN_WITH_ALL_FACTIONS);
                }
                break;
            case MilestoneTrackerID.DINO_KILLS:
                // The progress popup appears at 100, 200, 300 and 400; at 500, CheckAchievement
                // unlocks the achievement instead.
                if (newValue % 100 == 0 && newValue < 500) SteamConnect.ShowAchievementProgress(AchievementManager.AchievementId.KILL_500_DINOS, newValue, 500);
                CheckAchievement(AchievementManager.AchievementId.KILL_500_DINOS, newValue);
                break;
            case MilestoneTrackerID.SKIRMISH_WINS:
                // Progress is shown only once, at the halfway mark of 10 out of 20.
                if (newValue == 10) SteamConnect.ShowAchievementProgress(AchievementManager.AchievementId.WIN_20_BATTLES, newValue, 20);
                CheckAchievement(AchievementManager.AchievementId.WIN_20_BATTLES, newValue);
                break;
            case MilestoneTrackerID.SHRINES_CAPTURED:
                if (newValue % 50 == 0 && newValue < 100) SteamConnect.ShowAchievementProgress(AchievementManager.AchievementId.CAPTURE_100_SHRINES, newValue, 100);
                CheckAchievement(AchievementManager.AchievementId.CAPTURE_100_SHRINES, newValue);
                break;
            case MilestoneTrackerID.CRYSTALS_MINED:
                if (newValue % 10000 == 0 && newValue < 100000) SteamConnect.ShowAchievementProgress(AchievementManager.AchievementId.MINE_100000_CRYSTALS, newValue, 100000);
                CheckAchievement(AchievementManager.AchievementId.MINE_100000_CRYSTALS, newValue);
                break;
            case MilestoneTrackerID.TEAM_GAMES_WON:
                if (newValue == 5) SteamConnect.ShowAchievementProgress(AchievementManager.AchievementId.WIN_10_TEAM_GAMES, newValue, 10);
                CheckAchievement(AchievementManager.AchievementId.WIN_10_TEAM_GAMES, newValue);
                break;
            case MilestoneTrackerID.STRUCTURES_DESTROYED:
                if (newValue % 50 == 0 && newValue < 200) SteamConnect.ShowAchievementProgress(AchievementManager.AchievementId.DESTROY_200_STRUCTURES, newValue, 200);
                CheckAchievement(AchievementManager.AchievementId.DESTROY_200_STRUCTURES, newValue);
                break;
            case MilestoneTrackerID.ABILITIES_CAST:
                if (newValue % 50 == 0 && newValue < 200) SteamConnect.ShowAchievementProgress(AchievementManager.AchievementId.USE_200_ACTIVE_ABILITIES, newValue, 200);
                CheckAchievement(AchievementManager.AchievementId.USE_200_ACTIVE_ABILITIES, newValue);
                break;
            case MilestoneTrackerID.SHRINES_STOLEN:
                // No progress popup here; CheckAchievement alone either records progress or
                // unlocks.
                CheckAchievement(AchievementManager.AchievementId.STEAL_25_SHRINES, newValue);
                break;
            case MilestoneTrackerID.WILD_TREX_KILLS:
                CheckAchievement(AchievementManager.AchievementId.KILL_25_TREX, newValue);
                break;
            case MilestoneTrackerID.SINGLE_GAME_10_GOLEMS_CREATED:
            case MilestoneTrackerID.SINGLE_GAME_10_TREX_CREATED:
            case MilestoneTrackerID.SINGLE_GAME_10_MAMMOTHS_CREATED:
                // Any nonzero value for all three counters unlocks the achievement.
                if (milestoneTrackers[MilestoneTrackerID.SINGLE_GAME_10_GOLEMS_CREATED] > 0 &&
                    milestoneTrackers[MilestoneTrackerID.SINGLE_GAME_10_MAMMOTHS_CREATED] > 0 &&
                    milestoneTrackers[MilestoneTrackerID.SINGLE_GAME_10_TREX_CREATED] > 0)
                {
                    AchievementManager.Instance.UnlockAchievement(AchievementManager.AchievementId.TRAIN_30_LARGE_UNITS);
                }
                break;
        }
    }

    /// <summary>
    /// Reset all trackers to zero
    /// </summary>
    public static void ResetStats()
    {
        // Enum.GetValues includes NONE, and the dictionary indexer adds missing keys, so after
        // this call NONE is stored and saved too.
        foreach(MilestoneTrackerID id in System.Enum.GetValues(typeof(MilestoneTrackerID)))
        {
            milestoneTrackers[id] = 0;
        }
        
        // Steam is updated before the forced local write; forcing bypasses the 20-second limit.
        if (SteamConnect.SteamIsActive)
        {
            SteamConnect.Instance.SetStats();
            SteamConnect.Instance.StoreStats();
        }
        FlushStats(true);
    }

    /// <summary>
    /// At or past the target the achievement unlocks; below it, the current value is reported as
    /// progress.
    /// </summary>
    static void CheckAchievement(AchievementManager.AchievementId id, int value)
    {
        if (value >= AchievementManager.Instance.GetAchievementTarget(id))
        {
            AchievementManager.Instance.UnlockAchievement(id);
        }
        else
        {
            AchievementManager.Instance.SetAchievementProgress(id, value);
        }
    }

    /// <summary>
    /// Overwrites the counter without calling FlushStats, so the new value reaches prefs only with
    /// a later flush. Steam is updated only when updateSteam is true and Steam is active.
    /// </summary>
    public static void SetMilestoneTracker(MilestoneTrackerID id, int value, bool updateSteam = false)
    {
        milestoneTrackers[id] = value;
        if (SteamConnect.Instance.steamIsActive)
        {
            if (updateSteam)
            {
                SteamConnect.Instance.SetStat(SteamStatAPINames[(int)id], value);
            }
        }
    }

    /// <summary>
    /// Loads the savestate from the given string
    /// The string will be in the format:
    /// key1=value1|key2=value2|key3=value3
    /// keys are strings, values are ints
    /// </summary>
    /// <param name="s">the save string</param>
    /// <param name="validSave">Whether or not the save was successfully loaded, do not apply the save if this is false</param>
    static void LoadFromString(string s, ref bool validSave)
    {
        Debug.Log("LoadFromString " + s);
        if (string.IsNullOrEmpty(s))
        {
            validSave = false;
            Debug.LogWarning("Invalid settings save string");
            return;
        }

        // For example, "DINO_KILLS=3|SKIRMISH_WINS=1" splits into two pairs.
        string[] milestoneTrackerKeyValPairs = s.Split(seperator);
        foreach (string milestoneTrackerKVP in milestoneTrackerKeyValPairs)
        {
            string[] splitKVP = milestoneTrackerKVP.Split('=');
            // Each key must be an exact enum member name and each value must parse as an int. IDs
            // missing from the string keep their current values.
            milestoneTrackers[ (Stats.MilestoneTrackerID) System.Enum.Parse(typeof(Stats.MilestoneTrackerID), splitKVP[0])] = int.Parse(splitKVP[1]) ;
        }
    }

    /// <summary>
    /// Creates a save state from the current application to the format:
    /// key1=value1|key2=value2|key3=value3
    /// keys are strings, values are ints
    /// </summary>
    /// <returns>the save state as an encoded string</returns>
    static string SaveToString()
    {
        // The pairs are written in dictionary enumeration order, for example
        // "DINO_KILLS=3|SKIRMISH_WINS=1|...".
        string s = string.Empty;

        foreach (KeyValuePair<MilestoneTrackerID, int> milestoneTrackerKVP in milestoneTrackers)
        {
            string kvp = milestoneTrackerKVP.Key + "=" + milestoneTrackerKVP.Value;
            // The separator goes only between pairs, never before the first one.
            if (s !=  string.Empty) s += seperator;
            s += kvp;
        }

        return s;
    }

    static void FlushStats(bool force)
    {
        // Marking dirty before the rate check keeps a skipped write pending for the coroutine or
        // the scene change.
        dirtyStats = true;
        // For example, after a write at 100 s, an unforced call at 110 s returns here; a call at
        // 121 s writes.
        if (!force && NextStatFlushMinimum > Time.realtimeSinceStartup)
        {
            return;
        }
        dirtyStats = false;

        // Any successful write, forced or not, restarts the 20-second window.
        NextStatFlushMinimum = Time.realtimeSinceStartup + STATFLUSHINTERVAL;
        AdvancedPlayerPrefs.SetString(PLAYERPREFS_STATS_KEY, SaveToString());
        AdvancedPlayerPrefs.Flush(false);

        //Every time a stat gets dirtified, we also process it in fixed intervals. We may not need to flush again until the scene changes
        //This Coroutine ensures that in those cases, we let ourselves flush again after a set amount of time, to not miss particularly important ones.
        if(EnsureFlushWhileDirtyRoutine == null)
        {
            // Guarded by the null check, so the coroutine starts once and the scene handler is
            // added once.
            EnsureFlushWhileDirtyRoutine = LevelCoroutineHelper.BeginCoroutine(EnsureFlushWhileDirty());
            // Cached so the same delegate instance is used for subscribing.
            if(activeSceneChangedCallback == null) activeSceneChangedCallback = SceneManager_activeSceneChanged;
            SceneManager.activeSceneChanged += activeSceneChangedCallback;
        }
    }

    private static UnityAction<Scene, Scene> activeSceneChangedCallback = null;

    /// <summary>
    /// Writes pending changes whenever the active scene changes, ignoring the rate limit.
    /// </summary>
    static void SceneManager_activeSceneChanged(Scene oldscene, Scene newScene)
    {
        if(dirtyStats)
        {
            FlushStats(true);
        }
    }

    static IEnumerator EnsureFlushWhileDirty()
    {
        while(true)
        {
            // Checks every 5 seconds of real time, but the unforced flush below still honours the
            // 20-second window.
            yield return new WaitForSecondsRealtime(DIRTYFLUSHINTERVAL);

            if (dirtyStats) FlushStats(false);
        }
    }
}
