/*
 * Runs the matchmaking wait screen for Photon headless rooms. Constructing it opens the menu and
 * asks the room manager to join a room, and Photon callbacks then move a small state machine. A
 * player entering the room during REQUESTING switches to JOINING and shows "game found". A
 * departure, a disconnect or a failed room creation drops to IDLE. From IDLE, Update starts a
 * fresh join once requestInterval has passed. A failed random join falls back to creating a room.
 * Open and Close register and unregister the Photon callbacks and also own the fact-rotation
 * coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding.Util;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LobbySearchQueue : UIWindow, IConnectionCallbacks, IMatchmakingCallbacks, IInRoomCallbacks
{
  private GameObject menuRoot;
  private Button cancelBtn;
  private Image loadingImage;
  private TextMeshProUGUI GameFoundText;
  private TextMeshProUGUI SearchingText;
  private TextMeshProUGUI SearchCounter;
  /// <summary>
  /// Seconds IDLE waits after the last request time before it retries a join.
  /// </summary>
  private static readonly float requestInterval = 5f;
  /// <summary>
  /// Kept static, together with isRanked, so the constructor's choices outlive this window
  /// instance.
  /// </summary>
  public static ChooseFactionType selectedFaction = ChooseFactionType.FactionType_Random;
  private float lastMatchesRequestTime;
  /// <summary>
  /// Holds a value from the State enum below; only the constructor, Update and the Photon callbacks
  /// change it.
  /// </summary>
  private LobbySearchQueue.State state = LobbySearchQueue.State.IDLE;
  private int requestCounter;
  private List<GameObject> cacheMessages = new List<GameObject>();
  /// <summary>
  /// Colours as RRGGBBAA hex without '#', meant for FormatMessage, which adds the '#'.
  /// </summary>
  private const string colorHexWarning = "CE4141FF";
  private const string colorHexRegular = "4381D5FF";
  /// <summary>
  /// Seconds spent searching; it only grows while in REQUESTING and feeds the elapsed-time label.
  /// </summary>
  private float _timer;
  public static bool isRanked;
  [SerializeField]
  private TextMeshProUGUI _factsText;
  [SerializeField]
  private List<string> _dinoFacts = new List<string>();
  [SerializeField]
  private int _skipTime = 15;
  [SerializeField]
  private int _dineFactsAmoount = 50;

  /// <summary>
  /// Open must run before SetHighlightedGameObject because it assigns menuRoot and cancelBtn.
  /// </summary>
  public LobbySearchQueue(ChooseFactionType faction, bool ranked)
  {
    LobbySearchQueue.selectedFaction = faction;
    LobbySearchQueue.isRanked = ranked;
    this.Open();
    this.SetHighlightedGameObject(this.menuRoot, this.cancelBtn.gameObject);
    this.lastMatchesRequestTime = Time.realtimeSinceStartup;
    this.state = LobbySearchQueue.State.REQUESTING;
    // This request starts the search; if the random join fails, OnJoinRandomFailed creates a room.
    WarpartyPUNRoomManager.JoinRoom(WarpartyPUNRoomManager.PUNRoomType.RT_Headless, true);
  }

  public override void Open()
  {
    base.Open();
    // Registration is needed for Photon to call the IConnection, IMatchmaking and IInRoom
    // callbacks on this object; Close removes it.
    PhotonNetwork.AddCallbackTarget(this);
    this.menuRoot = UIManager.Instance.ActivateMenu("LobbySearchQueue", true);
    this.loadingImage = UIManager.Instance.FindImage(this.menuRoot.transform, "LoadingSign");
    this.GameFoundText = UIManager.Instance.FindTextMeshProUGUI(this.menuRoot.transform, "GameFoundText");
    this.GameFoundText.gameObject.SetActive(false);
    this.SearchingText = UIManager.Instance.FindTextMeshProUGUI(this.menuRoot.transform, "SearchingText");
    this.SearchingText.gameObject.SetActive(true);
    this.SearchCounter = UIManager.Instance.FindTextMeshProUGUI(this.menuRoot.transform, "ElapsedTimeNumber");
    this.SearchCounter.gameObject.SetActive(true);
    this.SearchCounter.text = "00:00";
    this.cancelBtn = UIManager.Instance.FindButton(this.menuRoot.transform, "CancelButton");
    // Cancelling clears the profile's ranked flag before leaving, as Escape does in Update.
    this.cancelBtn.onClick.AddListener(() =>
    {
      if ((bool) PlayerProfileData.Instance)
        PlayerProfileData.Instance.rankedGame = false;
      this.OnBack();
    });
    this.cancelBtn.gameObject.SetActive(true);
    this._factsText = UIManager.Instance.FindTextMeshProUGUI(this.menuRoot.transform, "LoadingScreenFacts");
    if (this._dinoFacts != null)
    {
      // Looks up keys DINO_FACT1 through DINO_FACTn, with n = _dineFactsAmoount (default 50).
      // Empty results are skipped, and hits are added to whatever the serialized list already
      // holds.
      for (int index = 1; index < this._dineFactsAmoount + 1; ++index)
      {
        string str = Language.Get("DINO_FACT" + index.ToString(), "NoTranslation");
        if (!(str == string.Empty))
          this._dinoFacts.Add(str);
      }
    }
    if (this._factsText != null)
      this._factsText.StartCoroutine(this.SwitchFact());
  }

  public override void Close()
  {
    base.Close();
    PhotonNetwork.RemoveCallbackTarget(this);
    if (this._factsText != null)
      this._factsText.StopCoroutine(this.SwitchFact());
    this.CleanMessages();
    // Clearing listeners keeps the next Open from stacking a second cancel handler.
    this.cancelBtn.onClick.RemoveAllListeners();
    UIManager.Instance.ActivateMenu("LobbySearchQueue", false);
  }

  public override void Update()
  {
    base.Update();
    switch (this.state)
    {
      case LobbySearchQueue.State.REQUESTING:
        // This only moves the request timestamp forward; no new request is sent while REQUESTING.
        if ((double) Time.realtimeSinceStartup > (double) this.lastMatchesRequestTime + (double) LobbySearchQueue.requestInterval)
          this.lastMatchesRequestTime = Time.realtimeSinceStartup;
        this._timer += Time.deltaTime;
        if ((bool) this.SearchCounter)
        {
          // Builds an MM:SS label, zero-padding minutes under 10 and seconds under 10. Traces: 5 s
          // gives "00:05", 75.4 s gives "01:15", 605 s gives "10:05".
          if ((double) this._timer % 60.0 < 10.0 && (int) ((double) this._timer / 60.0) < 10)
            this.SearchCounter.text = "0" + ((int) ((double) this._timer / 60.0)).ToString() + ":0" + ((int) ((double) this._timer % 60.0)).ToString();
          else if ((double) this._timer % 60.0 < 10.0 && (int) ((double) this._timer / 60.0) >= 10)
            this.SearchCounter.text = ((int) ((double) this._timer / 60.0)).ToString() + ":0" + ((int) ((double) this._timer % 60.0)).ToString();
          else if ((double) this._timer % 60.0 > 10.0 && (int) ((double) this._timer / 60.0) < 10)
            this.SearchCounter.text = "0" + ((int) ((double) this._timer / 60.0)).ToString() + ":" + ((int) ((double) this._timer % 60.0)).ToString();
          else
            this.SearchCounter.text = ((int) ((double) this._timer / 60.0)).ToString() + ":" + ((int) ((double) this._timer % 60.0)).ToString();
        }
        // Escape is only read in REQUESTING, so it cannot cancel once a match is joining.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
          if ((bool) PlayerProfileData.Instance)
            PlayerProfileData.Instance.rankedGame = false;
          this.OnBack();
        }
        // Spins the loading icon clockwise at 500 degrees per second, independent of frame rate.
        this.loadingImage.rectTransform.Rotate(-new Vector3(0.0f, 0.0f, 1f) * Time.deltaTime * 500f);
        break;
      case LobbySearchQueue.State.JOINING:
        this.loadingImage.rectTransform.Rotate(-new Vector3(0.0f, 0.0f, 1f) * Time.deltaTime * 500f);
        break;
      case LobbySearchQueue.State.IDLE:
        // Waits until requestInterval (5 s) has passed since the last request time before it
        // re-enters REQUESTING and asks for a room again.
        if ((double) Time.realtimeSinceStartup <= (double) this.lastMatchesRequestTime + (double) LobbySearchQueue.requestInterval)
          break;
        this.lastMatchesRequestTime = Time.realtimeSinceStartup;
        this.state = LobbySearchQueue.State.REQUESTING;
        WarpartyPUNRoomManager.JoinRoom(WarpartyPUNRoomManager.PUNRoomType.RT_Headless, true);
        break;
    }
  }

  protected override void OnBack()
  {
    // Leaving is blocked while JOINING, once the cancel button has already been hidden.
    if (this.state == LobbySearchQueue.State.JOINING)
      return;
    base.OnBack();
    if (PhotonNetwork.CurrentRoom == null)
    {
      // Photon reports this as DisconnectByClientLogic, which OnDisconnected ignores, so the
      // screen does not flip back to IDLE while it navigates away.
      PhotonNetwork.Disconnect();
      GameState.ChangeGameState(new MainMenuGameState());
      WindowManager.Instance.OpenWindow((UIWindow) new MainMenuWindow());
      MainMenuWindow.instance.ShowSubCategory(MainMenuWindow.SubCategory.MultiPlayer);
    }
    else
      WarpartyPUNRoomManager.LeaveRoom();
  }

  private void CleanMessages()
  {
    foreach (GameObject cacheMessage in this.cacheMessages)
      UnityEngine.Object.Destroy(cacheMessage);
    this.cacheMessages.Clear();
  }

  /// <summary>
  /// Prefixes the local long time and wraps the result as rich text, e.g.
  /// &lt;color=#CE4141FF&gt;[time message]&lt;/color&gt;.
  /// </summary>
  public string FormatMessage(string message, string hexColor)
  {
    message = DateTime.Now.ToLongTimeString() + " " + message;
    return string.Format("<color=#{0}>[{1}]</color>", hexColor, message);
  }

  private IEnumerator SwitchFact()
  {
    while (true)
    {
      // While no facts are loaded it re-checks every frame instead of ending the loop.
      if (this._dinoFacts.Count <= 0)
      {
        yield return null;
        continue;
      }
      // Random.Range with ints excludes the upper bound, so the index always falls within the
      // list.
      this._factsText.text = this._dinoFacts[UnityEngine.Random.Range(0, this._dinoFacts.Count)];
      yield return new WaitForSeconds((float) this._skipTime);
    }
  }

  public void OnConnected()
  {
  }

  public void OnConnectedToMaster()
  {
  }

  public void OnDisconnected(DisconnectCause cause)
  {
    // Disconnects caused by this client, such as OnBack, are ignored; other causes reset to IDLE
    // so Update retries.
    if (cause == DisconnectCause.DisconnectByClientLogic)
      return;
    this.state = LobbySearchQueue.State.IDLE;
    if ((bool) PlayerProfileData.Instance)
      PlayerProfileData.Instance.rankedGame = false;
    this.GameFoundText.gameObject.SetActive(false);
    this.SearchCounter.gameObject.SetActive(true);
    this.SearchingText.gameObject.SetActive(true);
  }

  public void OnRegionListReceived(RegionHandler regionHandler)
  {
  }

  public void OnCustomAuthenticationResponse(Dictionary<string, object> data)
  {
  }

  public void OnCustomAuthenticationFailed(string debugMessage)
  {
  }

  public void OnFriendListUpdate(List<FriendInfo> friendList)
  {
  }

  public void OnCreatedRoom()
  {
  }

  public void OnCreateRoomFailed(short returnCode, string message)
  {
    // Resets to the searching UI and re-shows cancel; the next request follows after the IDLE
    // delay.
    this.state = LobbySearchQueue.State.IDLE;
    if ((bool) PlayerProfileData.Instance)
      PlayerProfileData.Instance.rankedGame = false;
    this.GameFoundText.gameObject.SetActive(false);
    this.SearchCounter.gameObject.SetActive(true);
    this.SearchingText.gameObject.SetActive(true);
    this.cancelBtn.gameObject.SetActive(true);
  }

  public void OnJoinedRoom()
  {
  }

  public void OnJoinRoomFailed(short returnCode, string message)
  {
  }

  public void OnJoinRandomFailed(short returnCode, string message)
  {
    Debug.LogError("We failed to join room; code:" + returnCode + " errmsg: " + message);
    // A failed random join falls back to hosting a new headless room and waiting for others to
    // enter it.
    WarpartyPUNRoomManager.CreateRoom(WarpartyPUNRoomManager.PUNRoomType.RT_Headless);
  }

  public void OnLeftRoom()
  {
  }

  public void OnPlayerEnteredRoom(Player newPlayer)
  {
    // Only the first arrival while searching counts; later arrivals are ignored.
    if (this.state != LobbySearchQueue.State.REQUESTING)
      return;
    this.state = LobbySearchQueue.State.JOINING;
    this.GameFoundText.gameObject.SetActive(true);
    this.SearchCounter.gameObject.SetActive(false);
    this.SearchingText.gameObject.SetActive(false);
    // Cancel is hidden here, matching OnBack, which refuses to leave during JOINING.
    this.cancelBtn.gameObject.SetActive(false);
    if (!(bool) PlayerProfileData.Instance)
      return;
    PlayerProfileData.Instance.rankedGame = true;
  }

  public void OnPlayerLeftRoom(Player otherPlayer)
  {
    // A departure only matters once a match was found; it sends the screen back to IDLE, and the
    // ranked flag is cleared.
    if (this.state != LobbySearchQueue.State.JOINING)
      return;
    this.state = LobbySearchQueue.State.IDLE;
    this.GameFoundText.gameObject.SetActive(false);
    this.SearchCounter.gameObject.SetActive(true);
    this.SearchingText.gameObject.SetActive(true);
    if (!(bool) PlayerProfileData.Instance)
      return;
    PlayerProfileData.Instance.rankedGame = false;
  }

  public void OnRoomPropertiesUpdate(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
  {
  }

  public void OnPlayerPropertiesUpdate(Player targetPlayer, ExitGames.Client.Photon.Hashtable changedProps)
  {
  }

  public void OnMasterClientSwitched(Player newMasterClient)
  {
  }

  /// <summary>
  /// ASK_FOR_SELF_HOST is declared but not used by any of the code here.
  /// </summary>
  public enum State
  {
    REQUESTING,
    ASK_FOR_SELF_HOST,
    JOINING,
    IDLE,
  }
}
