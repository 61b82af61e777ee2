/*
 * Tracks one player's score. Each frame it diffs the current food, crystal and power against the
 * previous frame to add up gains, and it fills PlayerData from those gains and from end-game
 * stats. Clients push the score to the ScorePanel at a limited rate. The server takes a graph
 * snapshot every GraphUpdateInterval seconds, keeps it, and sends it to clients by RPC. The server
 * also sends PlayerData by RPC, at most once per frame. Restart only sets flags; the next Update
 * rebuilds PlayerData once settings have finished loading.
 */
using Photon.Pun;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static PlayerProfileData;

public class ScoreManager : WarpartyNetworkBehaviour
{
    public bool UpdateScoreWindow;

    protected int _playerScore;

    #region Graph Stuffs
    /// <summary>
    /// Sets the spacing between snapshots and the unit that timestamps are rounded to. With 20, the
    /// income average looks back 60 / 20 = 3 entries.
    /// </summary>
    public static float GraphUpdateInterval = 20f;
    #endregion

    /// <summary>
    /// The minimum number of seconds between pushes of PlayerScore to the panel.
    /// </summary>
    public const float MessageRefreshInterval = 3f;
    public bool SendDataToClients;
    private WarpartyPlayer _player;
    private bool _playerInit;
    private ScorePanel _scorePanel;
    public ScorePanel.PlayerMessage PlayerData;

    #region components
    /// <summary>
    /// These hold the amounts seen on the previous frame. Only positive differences count as
    /// gathered, so spending never lowers the totals.
    /// </summary>
    private int _lastFoodAmount;
    private int _lastCrystalAmount;
    private int _lastPowerAmount;

    private int _totalFoodSpentOnUpgrades;
    private int _totalCrystalSpentOnUpgrades;

    private int _totalFoodLost;
    private int _totalCrystalsLost;
    private int _totalPowerLost;

    /// <summary>
    /// The timestamp of the last kept snapshot. It keeps timestamps rising and sets the minimum gap
    /// before a final snapshot.
    /// </summary>
    private int _lastGraphSnapshotTime = 0;
    private float _nextMessageUpdateInterval;
    private bool _updatingScore;
    private bool _hasUpdatedLastTime = false;
    public bool _restarted = false;
    #endregion

    #region ScoreGraph
    public List<ScorePanel.GraphEntry> GraphData = new List<ScorePanel.GraphEntry>();
    private float _nextGraphUpdateTime;


    /// <summary>
    /// Income gathered since the last snapshot. It is stored in the next entry and then reset.
    /// </summary>
    private int _currentIncomeFood;
    private int _currentIncomeCrystals;
    private int _currentIncomePower;
    /// <summary>
    /// The frame of the last score RPC; UpdateMessage uses it to send at most once per frame.
    /// </summary>
    private int _lastScoreShareFrame;
    /// <summary>
    /// Ensures the defeat alert shows only once.
    /// </summary>
    private bool _hasReportedDeath;

    #endregion
    public override void OnPhotonSerializeView(Photon.Pun.PhotonStream stream, Photon.Pun.PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);

        if (stream.IsWriting)
        {
            stream.SendNext(PlayerScore);
        }
        if (stream.IsReading)
        {
            // Reading goes through the setter, so a changed value also notifies the panel.
            PlayerScore = (int)stream.ReceiveNext();
        }
    }
    
    /// <summary>
    /// Only a differing value notifies the panel. The notification runs before the field is
    /// written, and it posts PlayerData.Score rather than the incoming value.
    /// </summary>
    public int PlayerScore { get { return _playerScore; } set { if(_playerScore != value) { OnPlayerScoreChanged(); } _playerScore = value;} }

    void OnPlayerScoreChanged()
    {
        if (_scorePanel != null)
        {
            if (PlayerData != null)
            {
                _scorePanel.AddMessage(PlayerData.PlayerID, PlayerData.Score);
                _scorePanel.UpdateMiniScoreMessage();
            }
            else Debug.LogWarning("Tried to call OnPlayerScoreChanged with invalid PlayerData");
        }
        else Debug.LogWarning("Tried to call OnPlayerScoreChanged with _scorePanel being null");
    }

    // Clear scores and update window
    public void Restart()
    {
        SendDataToClients = false;
        _restarted = true;
        _hasUpdatedLastTime = false;
        _lastFoodAmount = 0;
        _lastCrystalAmount = 0;
        _lastPowerAmount = 0;
    }

    protected override void Start()
    {
        base.Start();
        _player = GetComponent<WarpartyPlayer>();

        // observers will return with nothing
        if (_player as HumanPlayer)
        {
            var humanPlayer = _player as HumanPlayer;
            if (humanPlayer.IsObserver)
            {
                _updatingScore = true;
                _playerInit = true;
                return;
            }
        }
        
        PlayerData = new ScorePanel.PlayerMessage();
        PlayerData.PlayerID = _player.netId;
        PlayerData.TeamID = _player.iTeamID;
        PlayerData.Name = _player.playerName;
        PlayerData.Color = _player.cPlayerColor;
        PlayerData.ELOScore = _player.eloScore;
        PlayerData.faction = _player.GetPlayerFactionType();
        _nextMessageUpdateInterval = Time.time;
        _nextGraphUpdateTime = Time.time;

        // Only clients fetch the panel. Elsewhere _scorePanel stays null, so OnPlayerScoreChanged
        // only logs a warning and PUNRpcUpdateScore returns early.
        if (WarpartyNetworkBehaviour.isClient)
        {
            _scorePanel = ScorePanel.GetScorePanel();
            _scorePanel.AddMessage(PlayerData);
            _scorePanel.UpdateMessage();
            _scorePanel.UpdateMiniScoreMessage();
        }

        _updatingScore = true;
        _playerInit = true;
    }

    void Update()
    {
        // Once the final message has been sent, Update does nothing again until something resets
        // this flag.
        if (_hasUpdatedLastTime) return;
        if (!WarpartyPUNGameSettingsManager.Instance || !WarpartyPUNGameSettingsManager.Instance.FinishedLoading) return;

        // This repeats Start's setup after Restart. An observer returns here on each frame without
        // building PlayerData.
        if (_restarted)
        {
            _restarted = false;
            _player = GetComponent<WarpartyPlayer>();

            if (_player as HumanPlayer)
            {
                var humanPlayer = _player as HumanPlayer;
                if (humanPlayer.IsObserver)
                {
                    return;
                }
            }

            PlayerData = new ScorePanel.PlayerMessage();
            PlayerData.PlayerID = _player.netId;
            PlayerData.TeamID = _player.iTeamID;
            PlayerData.Name = _player.playerName;
            PlayerData.Color = _player.cPlayerColor;
            PlayerData.ELOScore = _player.eloScore;
            PlayerData.faction = _player.GetPlayerFactionType();
            _hasUpdatedLastTime = false;

            if (WarpartyNetworkBehaviour.isClient)
            {
                _scorePanel = ScorePanel.GetScorePanel();
                _scorePanel.AddMessage(PlayerData);
                _scorePanel.UpdateMessage();
                _scorePanel.UpdateMiniScoreMessage();
            }

            _nextMessageUpdateInterval = Time.time;
            _nextGraphUpdateTime = Time.time;
            UpdateScoreWindow = true;
            _playerInit = true;
            _updatingScore = true;
        }

        bool anyPlayerStillPlaying = false;
        foreach (WarpartyPlayer player in WarpartyPlayer.AllGamePlayers)
        {
            if (player.eCurrentVictoryState == WarpartyPlayer.VictoryState.VS_Playing)
                anyPlayerStillPlaying = true;
        }
        
        // When nobody is still playing, one final message is sent. The scoring block below still
        // runs on this frame, and Update stops from the next frame on.
        if (!anyPlayerStillPlaying && !_hasUpdatedLastTime)
        {
            UpdateMessage();
            _hasUpdatedLastTime = true;
        }
        
        if (PlayerData != null && !PlayerData.Dead && _updatingScore)
        {
            // When the player leaves the playing state, a loss marks them dead and asks every
            // player's manager to send its data. Scoring then stops for this player either way.
            if (_player.eCurrentVictoryState != WarpartyPlayer.VictoryState.VS_Playing)
            {
                if (_player.eCurrentVictoryState == WarpartyPlayer.VictoryState.VS_Lost)
                {
                    PlayerData.Dead = true;
                    foreach (WarpartyPlayer player in WarpartyPlayer.AllGamePlayers)
                    {
                        player.ScoreManager.UpdateScoreForPlayer();
                    }
                    UpdateMessage();
                }
                _updatingScore = false;
                return;
            }

            int economyDelta = 0;

            // Example: food goes from 50 to 80, which adds 30 to FoodGathered; a later drop to 60
            // adds nothing and becomes the new baseline.
            economyDelta = _player.oPlayerResources.iCurrentFood - _lastFoodAmount;
            if (economyDelta > 0)
            {
                PlayerData.FoodGathered += economyDelta;

                // Income for the graph counts only after game time passes 3, so stock counted on
                // the first frame is not treated as income.
                if (WarpartyPUNGameSettingsManager.Instance.GetCurrentGameTime() > 3)
                    _currentIncomeFood += economyDelta;
            }
            economyDelta = _player.oPlayerResources.iCurrentCrystal - _lastCrystalAmount;
            if (economyDelta > 0)
            {
                PlayerData.CrystalGathered += economyDelta;

                if (WarpartyPUNGameSettingsManager.Instance.GetCurrentGameTime() > 3)
                    _currentIncomeCrystals += economyDelta;
            }
            economyDelta = _player.PowerHandler.GetPowerAmount() - _lastPowerAmount;
            if (economyDelta > 0)
            {
                PlayerData.PowerGathered += economyDelta;

                if (WarpartyPUNGameSettingsManager.Instance.GetCurrentGameTime() > 3)
                    _currentIncomePower += economyDelta;
            }

            _lastFoodAmount = _player.oPlayerResources.iCurrentFood;
            _lastCrystalAmount = _player.oPlayerResources.iCurrentCrystal;
            _lastPowerAmount = _player.PowerHandler.GetPowerAmount();

            PlayerData.EconomyScore = GetEconomyScore();
            PlayerData.MilitaryScore = GetMilitaryScore();
            PlayerData.SupplyCappedCount = _player.EndGameStatsManager.GetSupplyCappedCountAsFloat();
            PlayerData.VillagersTrained = _player.EndGameStatsManager.GetVillagersTrained();
            PlayerData.ActionsPerMinute = _player.EndGameStatsManager.GetActionsPerMinute();
            PlayerData.ArmyUnitsLost = _player.EndGameStatsManager.GetArmyUnitsLost();
            PlayerData.ArmyUnitsTrained = _player.EndGameStatsManager.GetArmyUnitsTrained();

            //Score for clients
            PlayerData.Score = PlayerData.FoodGathered + PlayerData.CrystalGathered + PlayerData.PowerGathered + GetMilitaryScore();


            // The value reaches PlayerScore, and so the panel, at most once every
            // MessageRefreshInterval seconds, and only when the lobby shows scores.
            if (LobbySettingsHook.ShowScores == 1 && _updatingScore && Time.time >= _nextMessageUpdateInterval)
            {
                _nextMessageUpdateInterval = Time.time + MessageRefreshInterval;
                PlayerScore = PlayerData.Score;
            }

            // Start sets the first snapshot time to the current time, so the first snapshot comes
            // almost at once. At timestamp 0 it only clears income.
            if (WarpartyNetworkBehaviour.isServer && Time.time >= _nextGraphUpdateTime)
            {
                MakeGraphSnapShot();
                _nextGraphUpdateTime = Time.time + ScoreManager.GraphUpdateInterval;
            }
        }
    }

    #region Score Graph

    public void MakeGraphSnapShot(bool final = false)
    {
        ScorePanel.GraphEntry gE = new ScorePanel.GraphEntry();

        int realTime = WarpartyPUNGameSettingsManager.Instance.GetCurrentGameTime();
        if (!final)
        {
            // realTime / 20 is integer division, so the value is floored. Example: 63 gives 3, so
            // the timestamp is 60; 19 gives 0.
            gE.timeStamp = Mathf.RoundToInt(realTime / (int)ScoreManager.GraphUpdateInterval) * (int)ScoreManager.GraphUpdateInterval;//Round to the last possible update, to prevent times like 31 and 63.
        }
        else
        {
            // A final snapshot uses the exact game time.
            gE.timeStamp = Mathf.RoundToInt(realTime);
        }
        // At timestamp 0 no entry is made, and income gathered so far is thrown away.
        if (gE.timeStamp == 0)
        {
            _currentIncomeFood = 0;
            _currentIncomeCrystals = 0;
            _currentIncomePower = 0;
            return;
        }

        int minGraphTimeInSec = 4;
        if(final && gE.timeStamp - _lastGraphSnapshotTime < minGraphTimeInSec)//No point showing a final value after only 1 or 2 seconds of a round.
        {
            return;
        }

        // Keeps timestamps rising. A smaller value is moved to one interval after the last
        // snapshot.
        if(gE.timeStamp < _lastGraphSnapshotTime)//No error reporting of previous flaws
        {//Not a critical error, but worth preventing.

            gE.timeStamp = (int)(_lastGraphSnapshotTime + ScoreManager.GraphUpdateInterval);
        }

        _lastGraphSnapshotTime = gE.timeStamp;

        gE.totalWorkerCount = 0;
        gE.idleWorkerCount = 0;
        // This faction's workers are wisps. Every other faction uses villagers. Both loops skip
        // destroyed, inactive and dead workers. Idle means not moving and in the idle state.
        if (_player.GetPlayerFactionType() == ChooseFactionType.FactionType_FactionSuzn)
        {
            List<EntityAiBehaviourWisp> workers = LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityAiBehaviourWisp>(_player);

            for (int i = workers.Count - 1; i >= 0; i--)
            {
                EntityAiBehaviourWisp worker = workers[i];

                if (!worker || !worker.gameObject.activeSelf || worker.oEntity.HealthComponent.GetHealth() <= 0)
                {
                    continue;
                }

                if (!worker.IsMoving && worker.GetCurrentVillagerState() == EntityAIBehaviourVillager.VillagerState.VS_Idle)
                {
                    gE.idleWorkerCount++;
                }

                gE.totalWorkerCount++;
            }
        }
        else
        {
            List<EntityAIBehaviourVillager> workers = LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityAIBehaviourVillager>(_player);

            for (int i = workers.Count - 1; i >= 0; i--)
            {
                EntityAIBehaviourVillager worker = workers[i];

                if (!worker || !worker.gameObject.activeSelf || worker.oEntity.HealthComponent.GetHealth() <= 0)
                {
                    continue;
                }

                if (!worker.IsMoving && worker.GetCurrentVillagerState() == EntityAIBehaviourVillager.VillagerState.VS_Idle)
                {
                    gE.idleWorkerCount++;
                }
                gE.totalWorkerCount++;
            }
        }
        
        List<EntityAIBehaviourTrader> traderList = LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityAIBehaviourTrader>(_player);

        // Traders add to the total as they are, without the liveness filter used for workers.
        gE.totalWorkerCount += traderList.Count;

        gE.totalFood = PlayerData.FoodGathered;
        gE.currentFood = _player.oPlayerResources.iCurrentFood;//Instantaneous State
        gE.currentSnapFoodIncome = this._currentIncomeFood;//Last provided X seconds amount, client side.

        gE.totalCrystals = PlayerData.CrystalGathered;
        gE.currentCrystals = _player.oPlayerResources.iCurrentCrystal;
        gE.currentSnapCrystalIncome = this._currentIncomeCrystals;

        gE.totalPower = PlayerData.PowerGathered;
        gE.currentPower = _player.PowerHandler.GetPowerAmount();
        gE.currentSnapPowerIncome = this._currentIncomePower;

        gE.foodLost = _totalFoodLost;
        gE.crystalLost = _totalCrystalsLost;
        gE.powerLost = _totalPowerLost;
        // Example: entries at 20, 40 and 60, with a new snapshot at 80. dataPoints is 3. The loop
        // adds the income of entries 60 and 40 to the current income, and lastTimeStamp ends at
        // 20. The time span is then 60, so the per-minute rate equals that sum. The oldest entry
        // is left out because its income came before its own timestamp.
        int dataPoints = Math.Min(GraphData.Count, (int)(60 / ScoreManager.GraphUpdateInterval));//Go back one minute in time (or less if the game doesn't run this long)
        int lastTimeStamp = 0;
        int sumFoodIncome = this._currentIncomeFood;
        int sumCrystalIncome = this._currentIncomeCrystals;
        int sumPowerIncome = this._currentIncomePower;
        for (int p = 1; p <= dataPoints; p++)
        {
            if (p != dataPoints)
            {
                sumFoodIncome += GraphData[GraphData.Count - p].currentSnapFoodIncome;
                sumCrystalIncome += GraphData[GraphData.Count - p].currentSnapCrystalIncome;
                sumPowerIncome += GraphData[GraphData.Count - p].currentSnapPowerIncome;
            }
            lastTimeStamp = GraphData[GraphData.Count - p].timeStamp;
        }
        float time = gE.timeStamp - lastTimeStamp;//Could break the rounding, as 19 seconds is reported after the first update, but just looking at the extra second is fine.
        // With no history, the span is the raw timestamp. Otherwise it is held between 4 and one
        // interval past the history covered.
        if (dataPoints > 0)
        {
            time = Mathf.Clamp(time, minGraphTimeInSec, (dataPoints + 1) * ScoreManager.GraphUpdateInterval);
        }

        float foodIncome = sumFoodIncome / time;
        float crystalIncome = sumCrystalIncome / time;
        float powerIncome = sumPowerIncome / time;
        // A span under one second gives zero rates rather than dividing by a tiny span.
        if (time < 1)
        {
            foodIncome = 0;
            crystalIncome = 0;
            powerIncome = 0;
        }
        // Per-second rates times 60, truncated toward zero.
        gE.foodPerMinute = (int)(foodIncome * 60);
        gE.crystalPerMinute = (int)(crystalIncome * 60);
        gE.powerPerMinute = (int)(powerIncome * 60);

        gE.foodSpentOnUpgrades = _totalFoodSpentOnUpgrades;
        gE.crystalSpentOnUpgrades = _totalCrystalSpentOnUpgrades;

        gE.buildingCount = LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityBuildingComponent>(_player).Count;


        gE.armyPopulation = 0;
        gE.militaryFoodValue = 0;
        gE.militaryCrystalValue = 0;
        foreach (Entity_Unit unit in LevelCollectionManager.Instance.GetPlayerUnits(_player))
        {
            // Only live, active military units count, excluding special units of the Char faction.
            // Population adds each unit's iUnitcost.
            if (!unit || !unit.gameObject.activeSelf || unit.bMarkedForCleanup || unit.HealthComponent.GetHealth() <= 0 || unit.EntityUIType != EntityUIType.ET_MilitaryEntities)
                continue;

            if (unit.UnitEntityType == UnitEntityType.ET_SpecialUnit && unit.FactionType == FactionType.FT_Char)
            {
                continue;
            }

            gE.armyPopulation += unit.iUnitcost;
            gE.militaryFoodValue += unit.iOriginalSpawnFoodCost;
            gE.militaryCrystalValue += unit.iOriginalSpawnCrystalCost;
            gE.militaryPowerValue += unit.iOriginalSpawnPowerCost;
        }

        // Income is reset only after it has been stored, so each gain lands in exactly one entry.
        this._currentIncomeFood = 0;
        this._currentIncomeCrystals = 0;
        this._currentIncomePower = 0;
        this.GraphData.Add(gE);

        this.RPC("PUNRpcAddGraphPoint", gE);
    }

    [PunRPC]
    public void PUNRpcAddGraphPoint(ScorePanel.GraphEntry graphEntry)
    {
        // The server already added the entry locally, so it ignores its own broadcast.
        if (WarpartyNetworkBehaviour.isServer || graphEntry == null) return;
        GraphData.Add(graphEntry);
    }
    #endregion

    public void UpdateScoreForPlayer()
    {
        UpdateMessage();
    }

    public void UpdateMessage()
    {
        if (!WarpartyNetworkBehaviour.isServer)
        {
            return;
        }

        // This lets many callers in the same frame, such as the defeat loop, send a single RPC.
        if (Time.frameCount == _lastScoreShareFrame)
        {
            return;
        }

        _lastScoreShareFrame = Time.frameCount;

        RpcUpdateScore(PlayerData);
    }

    public string GetTotalScore()
    {
        int score = PlayerData.Score;

        return score.ToString();
    }

    public int GetMilitaryScore()
    {
        return PlayerData.UnitsKilled + PlayerData.BuildingsDestroyed;
    }

    public int GetEconomyScore()
    {
        return PlayerData.FoodGathered + PlayerData.CrystalGathered + PlayerData.PowerGathered;
    }

    public int GetTotalFood()
    {
        return PlayerData.FoodGathered;
    }

    public int GetTotalCrystal()
    {
        return PlayerData.CrystalGathered;
    }

    public int GetTotalPower()
    {
        return PlayerData.PowerGathered;
    }

    public int GetTotalUnitsKilled()
    {
        return PlayerData.UnitsKilled;
    }

    public int GetTotalBuildingDestroyed()
    {
        return PlayerData.BuildingsDestroyed;
    }

    public int GetTeamScore()
    {
        return PlayerData.TeamScore;
    }

    public void AddUnitKill(BaseEntity unit)
    {
        if (!WarpartyNetworkBehaviour.isServer)
        {
            Debug.LogWarning("Attempted to call AddUnitKill on a non-master client");
            return;
        }

        // A kill adds 20% of the victim's max health, truncated: 150 gives 30. The building
        // version below does the same.
        PlayerData.UnitsKilled += (int)(unit.HealthComponent.MaxHealth * .2);
    }

    public void AddBuildingKill(BaseEntity building)
    {
        if (!WarpartyNetworkBehaviour.isServer)
        {
            Debug.LogWarning("Attempted to call AddBuildingKill on a non-master client");
            return;
        }

        PlayerData.BuildingsDestroyed += (int)(building.HealthComponent.MaxHealth * .2);
    }

    /// <summary>
    /// There is no server check here. These totals feed only the graph snapshots.
    /// </summary>
    public void AddUpgrade(int foodCost, int crystalCost)
    {
        _totalFoodSpentOnUpgrades += foodCost;
        _totalCrystalSpentOnUpgrades += crystalCost;
    }

    public void AddEntityLost(BaseEntity entity)
    {
        _totalFoodLost += entity.iOriginalSpawnFoodCost;
        _totalCrystalsLost += entity.iOriginalSpawnCrystalCost;
        _totalPowerLost += entity.iOriginalSpawnPowerCost;
    }

    // handles calling the server and client functions on every client
    private void RpcUpdateScore(ScorePanel.PlayerMessage playerData)
    {
        RPC("PUNRpcUpdateScore", playerData);
    }

    // RPC call to share data with clients
    [PunRPC]
    protected void PUNRpcUpdateScore(ScorePanel.PlayerMessage playerData)
    {
        // Without a panel, such as on a non-client, the received data is dropped, and PlayerData
        // is not replaced.
        if (_scorePanel == null)
        {
            return;
        }

        UpdateScoreWindow = true;

        // The defeat alert shows once per manager, on the first message marked dead.
        if (playerData.Dead && !_hasReportedDeath)
        {
            _hasReportedDeath = true;

            AlertManager.Instance.ShowAlert(AlertManager.AlertType.PlayerDefeated, null, playerData.Name, string.Empty);
        }

        // The received message replaces the local PlayerData. The panel is refreshed only after
        // initialisation.
        PlayerData = playerData;


        if (_playerInit)
        {
            _scorePanel.AddMessage(playerData);
            _scorePanel.UpdateMessage();
        }
    }

    //Used for ScorePanel and reseting score
    public void SetScores(int totalFood, int totalCrystal, int totalPower, int totalUnitsKilled, int totalBuildingDestroyed, int teamScore)
    {
        if (this.PlayerData == null)
        {
            return;
        }

        PlayerData.UnitsKilled = totalUnitsKilled;
        PlayerData.BuildingsDestroyed = totalBuildingDestroyed;
        PlayerData.FoodGathered = totalFood;
        PlayerData.CrystalGathered = totalCrystal;
        PlayerData.PowerGathered = totalPower;
        // Unlike Update, this score leaves out the military total.
        PlayerData.Score = PlayerData.FoodGathered + PlayerData.CrystalGathered + PlayerData.PowerGathered;
        PlayerData.TeamScore = teamScore;
    }

    /// <summary>
    /// This expects PlayerData and _scorePanel to be set, which holds only for a non-observer
    /// manager on a client.
    /// </summary>
    public void ClearAllScores()
    {
        this.PlayerData.Score = 0;
        this.PlayerData.PowerGathered = 0;
        this.PlayerData.FoodGathered = 0;
        this.PlayerData.CrystalGathered = 0;
        this.PlayerData.TeamScore = 0;
        this.PlayerData.UnitsKilled = 0;
        this.PlayerData.BuildingsDestroyed = 0;
        this.GraphData = new List<ScorePanel.GraphEntry>();
        this._lastFoodAmount = 0;
        this._lastCrystalAmount = 0;
        this._lastPowerAmount = 0;
        this._currentIncomeFood = 0;
        this._currentIncomeCrystals = 0;

        this._scorePanel.ClearPlayerList();
    }

    public void CalculateEloScores(bool isWinner)
    {
        int winner = 0;
        int loser = 0;
        bool winnerPlayingRanked = false;
        bool loserPlayingRanked = false;
        // The local player's rating goes into the first slot. The last other player in the list
        // fills the second slot, whatever isWinner says.
        for (int i = 0; i < WarpartyPlayer.AllGamePlayers.Count; i++)
        {
            if (WarpartyPlayer.AllGamePlayers[i].ScoreManager._player == WarpartyPlayer.Local)
            {
                winner = WarpartyPlayer.AllGamePlayers[i].ScoreManager.PlayerData.ELOScore;
                winnerPlayingRanked = WarpartyPlayer.AllGamePlayers[i].PlayingRanked;
            }
            else
            {
                loser = WarpartyPlayer.AllGamePlayers[i].ScoreManager.PlayerData.ELOScore;
                loserPlayingRanked = WarpartyPlayer.AllGamePlayers[i].PlayingRanked;
            }
        }

        // Ratings are saved only in a headless room. Everywhere else the loop has no effect.
        if (WarpartyPUNRoomManager.CurrentRoomType != WarpartyPUNRoomManager.PUNRoomType.RT_Headless) return;

        PlayerProfileData.Instance.SaveScore(isWinner, winner, loser, winnerPlayingRanked, loserPlayingRanked);
    }
}

/// <summary>
/// Serializable lets Unity show and save the parameterless event in the inspector.
/// </summary>
[Serializable]
public class EventSkillEvent : UnityEngine.Events.UnityEvent
{
}
