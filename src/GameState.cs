using UnityEngine;

/// <summary>
/// Base for game states; one static instance is active at a time, and switching calls the exit and
/// enter hooks.
/// </summary>
public abstract class GameState
{
    public static GameState Instance { get; private set; }

    private MapManager _mapManager;
    public MapManager MapManager
    {
        get
        {
            //cache the lookup to avoid calls on every frame
            if (_mapManager!=null)
            {
                return _mapManager;
            }

            // If no MapManager exists, null stays cached and the search runs again on the next
            // access.
            _mapManager = Object.FindObjectOfType<MapManager>();
            return _mapManager;
        }
    }

    public virtual void Update() { }

    public virtual void OnLevelWasLoaded(int level) { }

    /// <summary>
    /// The AsyncOperation returned here goes unused by ChangeGameState.
    /// </summary>
    public virtual AsyncOperation OnStateEnter() { return null; }
    public virtual void OnStateExit() { }

    public virtual void OnApplicationQuit() { }

    public static Master master;
    public static bool campaignMode = false;
    public static bool SurvivalMode = false;

    public static bool loadFromSave = false;
    public static bool playingLevelFromEditor = false;
    public static bool loadNextMission = false;
    public static bool ShowEndVideo = false;
    public static LevelType CurrentLevelType;

    /// <summary>
    /// Static flags outlive state changes, so they carry mode choices from one state to the next.
    /// </summary>
    public static bool queueRanked = false; //ranked mode option for match making queue

    /// <summary>
    /// Changes the state of the game.
    /// </summary>
    /// <param name="newGameState">The game state to change to.</param>
    public static void ChangeGameState(GameState newGameState)
    {
        // Leave old game state
        if (Instance != null)
        {
            // The old state exits before Instance changes, so during its exit it is still the
            // current state.
            Instance.OnStateExit();
        }

        // Passing null leaves no active state after the old one exits.
        Instance = newGameState;

        // Enter new game state
        if (newGameState != null)
        {
            newGameState.OnStateEnter();
        }
    }
}
