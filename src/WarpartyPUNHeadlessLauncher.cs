using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Analytics;


/// <summary>
/// Headless match host: joins the room named by the fifth command line argument, takes master
/// client, starts the match and quits on failure, on the last human leaving, or on the time limits.
/// </summary>
public class WarpartyPUNHeadlessLauncher : MonoBehaviourPunCallbacks
{
    // constants for timing
    // game length in seconds
    const int MAXIMUM_GAME_LENGTH = 300;
    const int FIRST_GAME_LENGTH_WARNING = 300 * 16;
    const int SECOND_GAME_LENGTH_WARNING = 300;
    const int SEND_SCORE_WAIT_TIME = 30;

    int GetRandomMap()
    {
        List<LevelType> mapList = Data.LevelSettings.GetAvailableLevelTypes(LevelType.MapType.Skirmish, false).Where(leveltype => leveltype.isCompetitiveMap).ToList();
        return mapList.ElementAt(Random.Range(0, mapList.Count)).levelId;
    }




    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        Data.Init();
        WarpartyPUNManager.Init();

        // Runs the frame loop no faster than the higher of the two network rates; with the
        // defaults of 30 and 20 that is 30 frames per second.
        Application.targetFrameRate = Mathf.Max(WarpartyPUNManager.Instance.Sendrate, WarpartyPUNManager.Instance.SerializationRate);

        // enable performance reporting
        // is disabled by default, only enable when running as headless!
        PerformanceReporting.enabled = true;

        // first make sure we have a good clean set of data
        LobbySettingsHook.Reset("Dedicated room");
        LobbySettingsHook.MapID = GetRandomMap();
        LobbySettingsHook.CurrentResourceIncreaseType = LobbySettingsHook.ResourceIncreaseType.RIT_Medium;

        // try to join the room given on the command line
        string[] ParamList = System.Environment.GetCommandLineArgs();
        // Index 4 is read below, so fewer than five arguments means there is no room name and the
        // process quits at once.
        if (ParamList.Length < 5)
        {
            Debug.LogError("We didn't find a corresponding room name to join");
            StopApplication();
            return;
        }

        string roomName = ParamList[4];
        Debug.Log("Attempting to join room " + roomName);
        WarpartyPUNRoomManager.JoinRoom(WarpartyPUNRoomManager.PUNRoomType.RT_Headless, roomName);

        // The timeout coroutine starts right after the join request, so the countdown runs from
        // launch and not from the moment the match begins.
        StartCoroutine(GameLengthHandler());
    }


    #region photonhandling
    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();

        //if we are not connected to any other players, kill the instance
        if (PhotonNetwork.PlayerList.Length < 3)
        {
            StopApplication();
        }

        // Taking master client raises OnMasterClientSwitched below, which is where the lobby gets
        // built.
        PhotonNetwork.SetMasterClient(PhotonNetwork.LocalPlayer);
    }

    public override void OnMasterClientSwitched(Player newMasterClient)
    {
        base.OnMasterClientSwitched(newMasterClient);
        if (newMasterClient.IsLocal)
        {
            // Only the local headless client builds the lobby, so a switch to any other player
            // does nothing here.
            StartCoroutine(StartLobby());
        }
    }
    IEnumerator StartLobby()
    {
        LobbySettingsManager.Init();
        //create the player objects for our "humans"
        foreach (Player remotePlayer in PhotonNetwork.PlayerList)
        {
            // The local player is this server, so it gets no human lobby player.
            if (remotePlayer.IsLocal)
                continue;
            else
                WarpartyPUNRoomManager.Instance.CreateHumanLobbyPlayerForConnection(remotePlayer);
        }

        //make sure the host is kicked if he disconnects
        LobbySettingsManager.Instance.CheckHostConnection();

        //if we have less than 3 players, kick off
        if (PhotonNetwork.PlayerList.Length < 3)
        {
            StopApplication();
        }

        //Go!
        LobbySettingsManager.Instance.StartGameCountdown(1);
        // Yields one frame only after the countdown has been started; the loop and checks above
        // run in the first frame.
        yield return null;
    }


    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        base.OnPlayerLeftRoom(otherPlayer);
        //last human left, shut down this machine
        if (PhotonNetwork.PlayerList.Length < 2 || WarpartyPlayer.AllHumanPlayers.Count < 2)
        {
            WarpartyPUNRoomManager.LeaveRoom();
        }
    }

    public override void OnLeftRoom()
    {
        base.OnLeftRoom();
        Stop();
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        base.OnDisconnected(cause);
        Stop();
    }


    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        base.OnJoinRoomFailed(returnCode, message);
        StopApplication();
    }

    public override void OnJoinRandomFailed(short returnCode, string message)
    {
        base.OnJoinRandomFailed(returnCode, message);
        Debug.LogError("We failed to join a lobby: " + message);
        StopApplication();
    }
    #endregion

    private void Stop()
    {
        //if this server has played a game, send it's scores before shutting off
        try
        {
            // The coroutine runs on LevelCoroutineHelper rather than on this object; if starting
            // it throws, the process quits without waiting.
            LevelCoroutineHelper.BeginCoroutine(WaitUntillScoresAreSent());
        }
        catch (System.Exception)
        {
            StopApplication();
        }

    }


    private IEnumerator WaitUntillScoresAreSent()
    {
        float sendScoreTime = Time.realtimeSinceStartup;
        // Polls every 0.1 s while scores are being sent, but gives up after SEND_SCORE_WAIT_TIME
        // (30) real seconds so shutdown is never held up for longer than that.
        while (WarpartyPunHeadless.sendingScores && Time.realtimeSinceStartup - sendScoreTime < SEND_SCORE_WAIT_TIME)
        {
            yield return new WaitForSecondsRealtime(0.1f);
        }
        StopApplication();
    }


    private void StopApplication()
    {
        Application.Quit();
    }

    /// <summary>
    /// Uses unscaled real time since startup, so it fires whatever the game's time scale is.
    /// </summary>
    private void Update()
    {
        //hard stop shortly after the game length has run out
        if (Time.realtimeSinceStartup > 5420)
            StopApplication();
    }

    IEnumerator GameLengthHandler()
    {
        // Timeline from launch: FIRST_GAME_LENGTH_WARNING is 4800 s, then 300 s more, then 300 s,
        // five 1 s steps and 3 s, so the quit here comes at 5408 s, before the 5420 s stop in
        // Update.
        yield return new WaitForSecondsRealtime(FIRST_GAME_LENGTH_WARNING);
        //warning 1: 10 minutes left
        WarpartyPUNSystemChatManager.SendSystemMessageToAll(WarpartyPUNSystemChatManager.GameTimoutMessage.AUTO_END_MINUTES, 10);

        //5 minutes left
        yield return new WaitForSecondsRealtime(SECOND_GAME_LENGTH_WARNING);
        WarpartyPUNSystemChatManager.SendSystemMessageToAll(WarpartyPUNSystemChatManager.GameTimoutMessage.AUTO_END_MINUTES, 5);

        //5 seconds left
        yield return new WaitForSecondsRealtime(SECOND_GAME_LENGTH_WARNING);
        WarpartyPUNSystemChatManager.SendSystemMessageToAll(WarpartyPUNSystemChatManager.GameTimoutMessage.AUTO_END_SECONDS, 5);

        yield return new WaitForSecondsRealtime(1);
        WarpartyPUNSystemChatManager.SendSystemMessageToAll(WarpartyPUNSystemChatManager.GameTimoutMessage.AUTO_END_SECONDS, 4);

        yield return new WaitForSecondsRealtime(1);
        WarpartyPUNSystemChatManager.SendSystemMessageToAll(WarpartyPUNSystemChatManager.GameTimoutMessage.AUTO_END_SECONDS, 3);

        yield return new WaitForSecondsRealtime(1);
        WarpartyPUNSystemChatManager.SendSystemMessageToAll(WarpartyPUNSystemChatManager.GameTimoutMessage.AUTO_END_SECONDS, 2);

        yield return new WaitForSecondsRealtime(1);
        WarpartyPUNSystemChatManager.SendSystemMessageToAll(WarpartyPUNSystemChatManager.GameTimoutMessage.AUTO_END_SECONDS, 1);

        yield return new WaitForSecondsRealtime(1);
        WarpartyPUNSystemChatManager.SendSystemMessageToAll(WarpartyPUNSystemChatManager.GameTimoutMessage.AUTO_END, 0);

        //if the game didn't end and post their scores, kill it off after some more time
        yield return new WaitForSecondsRealtime(3);
        StopApplication();
    }


    /// <summary>
    /// Destroying or disabling this object also quits the process, so it must stay alive across
    /// scene loads, which the DontDestroyOnLoad in Awake ensures.
    /// </summary>
    private void OnDestroy()
    {
        StopApplication();
    }
    private void OnDisable()
    {
        StopApplication();
    }
}
