/*
 * Keeps one shared score panel that lists players as rich-text lines in a TextMeshPro label inside
 * the minimap area. Player records arrive through the AddMessage overloads, which insert or
 * replace by PlayerID and create the label from a prefab when needed. UpdateMessage or
 * UpdateMiniScoreMessage then rebuild the whole text from the list. When ShowScores equals 1, the
 * list is first reordered by a selection sort built on FindHighestPlayerScore, and each line shows
 * a score and a team average; otherwise lines show only the team number and name. Close clears the
 * list and destroys the label, but the singleton stays set, so GetScorePanel keeps returning the
 * same instance.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;


/// <summary>
///     Window that displays the player score panel.
///     Is a singleton.
/// </summary>
public class ScorePanel : UIWindow
{
  [Serializable]
  public class PlayerMessage
  {
    public int PlayerID;
    public string Name = string.Empty;
    public int Score;
    public int TeamScore;
    public int MilitaryScore;
    public int EconomyScore;
    public byte TeamID;
    public ChooseFactionType faction = ChooseFactionType.FactionType_Random;
    public SerializableColor SerializedColor;
    public bool Dead;
    public bool Disconnected;
    public bool IsReplaced;

    /// <summary>
    /// Each get builds a new Color from the four stored floats, so changing a channel on the
    /// returned value leaves the record untouched; assign a whole Color to change it.
    /// </summary>
    public Color Color { get => this.SerializedColor.GetColor(); set => this.SerializedColor = new SerializableColor(value); }
    // Metrics
    public int FoodGathered;
    public int CrystalGathered;
    public int PowerGathered;
    public int VillagersTrained;
    public int ArmyUnitsTrained;
    public int ArmyUnitsLost;
    public ushort ActionsPerMinute;
    public int UnitsKilled;
    public int BuildingsDestroyed;
    public float SupplyCappedCount;
    public int ELOScore;
  }

  /// <summary>
  /// Holds the four colour channels as plain floats so a player colour can be serialized inside
  /// PlayerMessage; the constructor and GetColor copy them across unchanged.
  /// </summary>
  [Serializable]
  public struct SerializableColor
  {

    public float r;
    public float g;
    public float b;
    public float a;

    public SerializableColor(Color col)
    {
      this.r = col.r;
      this.g = col.g;
      this.b = col.b;
      this.a = col.a;
    }

    public Color GetColor()
    {
      return new Color(this.r, this.g, this.b, this.a);
    }
  }

  #region Panel instance and player messages

  /// <summary>
  /// Replaced by a fresh list in Open and by the result of each sort, which also leaves the old
  /// list empty, so a reference kept by a caller goes stale.
  /// </summary>
  public List<PlayerMessage> PlayerMessages;

  /// <summary>
  /// Private, so instances come only from GetScorePanel; Open runs at construction, so the UI
  /// lookups happen here.
  /// </summary>
  ScorePanel() : base()
  {
    this.Open();
  }



  /// <summary>
  /// Stays null until AddMessage(PlayerMessage) adds the first new player, and both Update methods
  /// write to it without a check, so a record must be added before any update.
  /// </summary>
  TextMeshProUGUI _scorePanelInfo;
  GameObject _playerUI;
  GameObject _miniMapPanel;

  GameObject _scorePanelWindow;
  Transform  _playerScorePanel;

  /// <summary>
  /// Reset to 0 in Open and read only to compute the label's vertical offset.
  /// </summary>
  int _panelNumber;

  static ScorePanel _scorePanel;
  static bool              _initialized;

  /// <summary>
  /// Team ids for which UpdateMessage appends the team average to a score line.
  /// </summary>
  readonly List<int>      _teams = new List<int>();


  /// <summary>
  ///     Checks if the ScorePanel has been created before instantiating creation
  /// </summary>
  public static ScorePanel CheckForScorePanel()
  {
    // Returns the current instance without creating one, so it is null until GetScorePanel has
    // run.
    return _scorePanel;
  }

  public static ScorePanel GetScorePanel()
  {
    // The flag stays true after Close, so a closed panel is handed back as it is rather than
    // rebuilt.
    if (!_initialized)
    {
      _scorePanel = new ScorePanel();
      _initialized = true;
    }

    return _scorePanel;
  }

  #region Open, close and score display

  /// <summary>
  ///     Opens the ScorePanel window.
  /// </summary>
  public override void Open()
  {
    base.Open();

    // Open resets the list and rebinds every UI reference, so calling it again drops all stored
    // records.
    this.PlayerMessages = new List<PlayerMessage>();
    this._playerUI = UIManager.Instance.ActivateMenu("PlayerUI", true);
    // Transform.Find returns null for a missing child, so a missing BottomUIPanel, MiniMapPanel or
    // ScorePanel makes these chained calls throw.
    this._miniMapPanel = this._playerUI.transform.Find("BottomUIPanel").Find("MiniMapPanel").gameObject;
    this._scorePanelWindow = this._miniMapPanel.transform.Find("ScorePanel").gameObject;
    
    this._playerScorePanel = this._scorePanelWindow.transform.Find("PlayerScorePanelPos");

    this._panelNumber = 0;

    this.ClearPlayerList();
  }

  /// <summary>
  ///     Closes the window without parameter.
  /// </summary>
  public override void Close()
  {
    base.Close();
    this.ClearPlayerList();
    // After this destroy, the Unity null test in AddMessage treats the field as missing and builds
    // a new label for the next new player.
    UnityEngine.Object.Destroy(this._scorePanelInfo);

    if (this._scorePanelWindow != null)
    {
      // Object.Destroy is deferred to the end of the frame, so childCount and the child indices
      // stay stable through this loop; the PlayerScorePanelPos anchor is kept for the next Open.
      for (var i = 0; i < this._scorePanelWindow.transform.childCount; i++)
      {
        if (!this._scorePanelWindow.transform.GetChild(i).name.Equals("PlayerScorePanelPos"))
          UnityEngine.Object.Destroy(this._scorePanelWindow.transform.GetChild(i).gameObject);
      }
    }

    this._teams.Clear();
  }

  /// <summary>
  ///     Finds the highest player score.
  /// </summary>
  PlayerMessage FindHighestPlayerScore(PlayerMessage left, PlayerMessage right)
  {
    // For teammates, the higher Score wins; this block returns in every case, so TeamScore is
    // never compared within one team.
    if (left.TeamID == right.TeamID)
    {
      if (left.Score > right.Score)
        return left;

      if (left.Score < right.Score)
        return right;

      if (left.Score == right.Score)
      {
        // Equal scores fall back to name order, and left is kept when the names compare equal.
        var nameComparison=    string.Compare(left.Name, right.Name);
        if (nameComparison == -1)
          return left;

        if (nameComparison == 0)
          return left;

        return right;
      }
    }


    // Across teams, the TeamScore the record holds (normally written by the last display pass)
    // decides first, then Score, then name.
    if (left.TeamScore > right.TeamScore)
      return left;

    if (left.TeamScore < right.TeamScore)
      return right;

    if (left.Score > right.Score)
      return left;

    if (left.Score < right.Score)
      return right;


    var s = string.Compare(left.Name, right.Name);
    if (s == -1)
      return left;

    if (s == 0)
      return left;

    return right;
  }

  public List<PlayerMessage> GetSortedPlayerMessages()
  {
    this.PlayerMessages = this.SortPlayerMessages();
    return this.PlayerMessages;
  }

  /// <summary>
  ///     Sorts the playermessages from highest score to lowest.
  /// </summary>
  public List<PlayerMessage> SortPlayerMessages()
  {
    // Selection sort: each pass seeds with the last remaining record, folds FindHighestPlayerScore
    // over all the rest, and moves the winner to the result. For example, take A and B in team 1
    // with scores 50 and 30, and C in team 2 with 40, all with TeamScore 40: pass one picks A,
    // pass two picks C and pass three picks B.
    var playerMessages = new List<PlayerMessage>();
    for (var i = this.PlayerMessages.Count - 1; i >= 0; i--)
    {
      var highestPlayer = this.PlayerMessages[i];

      foreach (var t in this.PlayerMessages)
        highestPlayer = this.FindHighestPlayerScore(highestPlayer, t);

      playerMessages.Add(highestPlayer);
      // PlayerMessage defines no Equals, so Remove matches by reference and takes out only the
      // chosen object.
      this.PlayerMessages.Remove(highestPlayer);
    }

    this.PlayerMessages = playerMessages;
    return playerMessages;
  }


  /// <summary>
  ///     Updates the score message. Adds team score to every player that has the score in the panel.
  /// </summary>
  public void UpdateMiniScoreMessage()
  {
    // Survival mode blanks the label and skips all formatting.
    if (GameState.SurvivalMode)
    {
      this._scorePanelInfo.text = string.Empty;
      return;
    }

    var message = string.Empty;


    // FFA
    if (LobbySettingsHook.ShowScores == 1)
    {
      this.PlayerMessages = this.SortPlayerMessages();

      for (var i = 0; i < this.PlayerMessages.Count; i++)
      {
        var playerMessage = this.PlayerMessages[i];
        // A replaced player gets no line but still counts in their team's average below.
        if (playerMessage.IsReplaced)
          continue;

        var teamScore = 0;

        var teamsize = 0;
        // Averages Score over every record with this TeamID, the current player included, so
        // teamsize is never zero. Integer division truncates: scores 100 and 51 give 75.
        foreach (var player in this.PlayerMessages)
        {
          if (player.TeamID != playerMessage.TeamID)
            continue;

          teamsize++;
          teamScore += player.Score;
        }

        teamScore /= teamsize;

        var finalmessage = string.Empty;
        if (playerMessage.Name.Length > 20)
          finalmessage += playerMessage.Name.Substring(0, 20);
        else
          finalmessage += playerMessage.Name;

        finalmessage = finalmessage + " : " + playerMessage.Score;

        if (teamScore > 0)
          finalmessage = finalmessage + "/" + teamScore;

        // Stored for the next sort; the sort above used the values written by the previous pass.
        playerMessage.TeamScore = teamScore;

        if (playerMessage.Dead)
        {
            // Dead players are wrapped in a strikethrough tag, and the colour tag uses the RGBA
            // hex of the player colour.
            message = message +  GetChieftainSprite(this.PlayerMessages[i]) + "<s><color=#" + ColorUtility.ToHtmlStringRGBA(playerMessage.Color) + ">" + finalmessage
                      + "</color></s>";
        }
        else
        {
          message = message + GetChieftainSprite(this.PlayerMessages[i]) + "<color=#" + ColorUtility.ToHtmlStringRGBA(playerMessage.Color) + ">" + finalmessage + "</color>";
        }

        message += '\n';
      }
    }

    // Ordinary
    else
    {
      // Without scores, the list is shown in stored order with replaced players included, as the
      // team number in brackets followed by the full, untruncated name.
      for (var i = 0; i < this.PlayerMessages.Count; i++)
      {
        var playerMessage = this.PlayerMessages[i];
        if (playerMessage.Dead)
        {
          message = message + GetChieftainSprite(this.PlayerMessages[i]) + "<s><color=#" + ColorUtility.ToHtmlStringRGBA(playerMessage.Color) + ">["
                    + playerMessage.TeamID     + "] "
                    + playerMessage.Name + "</color></s>";
        }
        else
        {
          message = message +   GetChieftainSprite(this.PlayerMessages[i]) + "<color=#"                     + ColorUtility.ToHtmlStringRGBA(playerMessage.Color) + ">["
                    + playerMessage.TeamID     + "] "
                    + playerMessage.Name + "</color>";
        }

        message += '\n';
      }
    }

    this._scorePanelInfo.text = message;
  }

  private string GetChieftainSprite(PlayerMessage player)
  {
    // Factions other than the three mapped ones leave spriteTag null; StringBuilder.Append adds
    // nothing for null, so the result is a sprite tag with an empty name.
    string spriteTag = null;
    if (player.faction == ChooseFactionType.FactionType_FactionChar)
      spriteTag = "Chieftain_Icons_Char";
    else if (player.faction == ChooseFactionType.FactionType_FactionMika)
      spriteTag = "Chieftain_Icons_Mika";
    else if (player.faction == ChooseFactionType.FactionType_FactionSuzn) spriteTag = "Chieftain_Icons_Sage";
    
    // Utility.sb is a shared builder, so its length is reset first to keep earlier contents out of
    // this tag.
    Utility.sb.Length = 0;
    Utility.sb.Append("<sprite name=\"").Append(spriteTag).Append("\">");
    return Utility.sb.ToString();
  }
  #endregion

  /// <summary>
  ///     Adds the player score message.
  /// </summary>
  /// <param name="playerId"></param>
  /// <param name="score"></param>
  public void AddMessage(int playerId, int score)
  {
    // Sets the score on the first record with this id and ignores unknown ids; nothing is redrawn
    // until an Update method runs.
    for (var i = 0; i < this.PlayerMessages.Count; i++)
    {
      if (this.PlayerMessages[i].PlayerID != playerId)
        continue;

      this.PlayerMessages[i].Score = score;
      return;
    }
  }
  
  /// <summary>
  ///     Updates the score message. Adds team score to every player that has the score in the panel.
  /// </summary>
  public void UpdateMessage()
  {
    // Works like UpdateMiniScoreMessage without faction sprites, and it appends the team average
    // only when the team id is in _teams rather than when the average is above zero.
    if (GameState.SurvivalMode)
    {
      this._scorePanelInfo.text = string.Empty;
      return;
    }

    var message = string.Empty;
    
    // FFA
    if (LobbySettingsHook.ShowScores == 1)
    {
      this.PlayerMessages = this.SortPlayerMessages();

      for (var i = 0; i < this.PlayerMessages.Count; i++)
      {
        var playerMessage = this.PlayerMessages[i];
        if (playerMessage.IsReplaced)
          continue;

        var teamScore = 0;

        var teamsize = 0;
        foreach (var player in this.PlayerMessages)
        {
          if (player.TeamID != playerMessage.TeamID)
            continue;

          teamsize++;
          teamScore += player.Score;
        }

        teamScore /= teamsize;

        var finalmessage = string.Empty;
        if (playerMessage.Name.Length > 20)
          finalmessage += playerMessage.Name.Substring(0, 20);
        else
          finalmessage += playerMessage.Name;

        finalmessage = finalmessage + " : " + playerMessage.Score;

        if (this._teams.Contains(playerMessage.TeamID))
          finalmessage = finalmessage + "/" + teamScore;

        playerMessage.TeamScore = teamScore;

        if (playerMessage.Dead)
        {
          message = message + "<s><color=#" + ColorUtility.ToHtmlStringRGBA(playerMessage.Color) + ">" + finalmessage + "</color></s>";
        }
        else
        {
          message = message + "<color=#" + ColorUtility.ToHtmlStringRGBA(playerMessage.Color) + ">" + finalmessage + "</color>";
        }

        message += '\n';
      }
    }
    
    // Ordinary
    else
    {
      for (var i = 0; i < this.PlayerMessages.Count; i++)
      {
        var playerMessage = this.PlayerMessages[i];
        if (playerMessage.Dead)
        {
          message = message + "<s><color=#" + ColorUtility.ToHtmlStringRGBA(playerMessage.Color) + ">["
                    + playerMessage.TeamID     + "] "
                    + playerMessage.Name + "</color></s>";
        }
        else
        {
          message = message + "<color=#"                     + ColorUtility.ToHtmlStringRGBA(playerMessage.Color) + ">["
                    + playerMessage.TeamID     + "] "
                    + playerMessage.Name + "</color>";
        }

        message += '\n';
      }
    }

    this._scorePanelInfo.text = message;
  }


  /// <summary>
  ///     Adds the player score message.
  /// </summary>
  public void AddMessage(PlayerMessage message)
  {
    // A known id has its record replaced by the caller's object, so flags such as IsReplaced come
    // from the caller, and the early return skips label creation.
    for (var i = 0; i < this.PlayerMessages.Count; i++)
    {
      if (this.PlayerMessages[i].PlayerID != message.PlayerID)
        continue;

      this.PlayerMessages[i] = message;

      return;
    }

    this.PlayerMessages.Add(message);

    // The Unity bool test is also false for a destroyed label, so Close leads to a rebuild here.
    // The label is placed 10 times (_panelNumber + 1) units above the anchor, which is 10 while
    // _panelNumber is 0.
    if (!this._scorePanelInfo)
    {
      GameObject scorePanelPrefab = (GameObject)Resources.Load("Prefabs/UI/PlayerScorePanel");
      this._scorePanelInfo = UnityEngine.Object.Instantiate(scorePanelPrefab, 
        new Vector3(this._playerScorePanel.position.x,
          this._playerScorePanel.position.y + (10 * (this._panelNumber + 1)),
          this._playerScorePanel.position.z), 
        new Quaternion(),
        this._scorePanelWindow.transform).GetComponent<TextMeshProUGUI>();
    }
  }

  /// <summary>
  ///     Finds the player id and marks it as replaced in the list of player messages to show.
  /// </summary>
  /// <param name="id">Id of the player</param>
  public void RemovePlayerFromList(int id)
  {
    for (var i = 0; i < this.PlayerMessages.Count; i++)
    {
      if (this.PlayerMessages[i].PlayerID != id)
        continue;

      // Flags the record rather than deleting it, so the player still counts toward team averages
      // and still appears in the unsorted list.
      this.PlayerMessages[i].IsReplaced = true;
      return;
    }
  }

  public void ClearPlayerList()
  {
    if (this.PlayerMessages != null)
      this.PlayerMessages.Clear();
  }
  #endregion


  /// <summary>
  /// Serializable snapshot of economy and army counters recorded at timeStamp.
  /// </summary>
  [Serializable]
  public class GraphEntry
  {
    public int timeStamp;
    public int totalWorkerCount;
    public int idleWorkerCount;
    public int totalFood;
    public int currentFood;
    public int currentSnapFoodIncome;
    public int totalCrystals;
    public int currentCrystals;
    public int currentSnapCrystalIncome;
    public int totalPower;
    public int currentPower;
    public int currentSnapPowerIncome;
    public int foodLost;
    public int crystalLost;
    public int powerLost;
    public int foodPerMinute;
    public int crystalPerMinute;
    public int powerPerMinute;
    public int foodSpentOnUpgrades;
    public int crystalSpentOnUpgrades;
    public int buildingCount;
    public int armyPopulation;
    public int militaryFoodValue;
    public int militaryCrystalValue;
    public int militaryPowerValue;
  }
}
