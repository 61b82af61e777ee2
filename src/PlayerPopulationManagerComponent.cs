/*
 * Keeps a player's population usage and population cap up to date and checks whether new units
 * fit. Update reruns RecalculatePopulation about every RefreshUpdateTimer seconds. That method
 * recomputes the cost from living units, buildings and the head item of each building's queue,
 * then recomputes the cap from settlements, houses and totems, then shows a one-time cap-reached
 * alert. Both values are stored as bytes; on the server, a change is broadcast by RPC, and the
 * other peers apply it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Photon.Pun;

[RequireComponent(typeof(WarpartyPlayer))]
[NetworkSettings(channel = 0, sendInterval = 1.0f)]
// The playerpopulationmanager makes sure the player can't make more units then his population cap.

public class PlayerPopulationManagerComponent : WarpartyNetworkBehaviour
{
    /// <summary>
    /// Stored as a byte, so setting it through CurrentPopulationCost with a value above 255 keeps
    /// only the low 8 bits.
    /// </summary>
    protected byte iCurrentPopulationCost;
    [HideInInspector]
    public int HighestAmountOfSettlements;
    protected byte iCurrentPopCap;
    public int CurrentPopulationCost
    {
        get { return iCurrentPopulationCost; }
        set
        {
            SetPopulationCost((byte)value);
        }
    }

    public int currentPopulationCap
    {
        get { return iCurrentPopCap; }
        set
        {
            SetPopulationCap((byte)value);
        }
    }
    /// <summary>
    /// Upper clamp for the cap, which also keeps the cap within byte range.
    /// </summary>
    public int MaxPopulationCap = 180;
    public int AmountOfHousesValidPerSettlement = 4;
    /// <summary>
    /// Cost of queue-head units already added to the current cost, so that HasRoomInPopulation does
    /// not count them twice.
    /// </summary>
    int _constructionQueuePopulation = 0;
    /// <summary>
    /// Cost of queue-head units that did not fit under the cap; ReportCapReached uses it to raise
    /// the alert early.
    /// </summary>
    int _additionalPopulationInQueue = 0;
    float _updateTimer = 0;
    public float RefreshUpdateTimer = 0.3f;
    bool _hasReportedCapReached = false;

    WarpartyPlayer m_oPlayer;
    public WarpartyPlayer oPlayer
    {
        get
        {
            if (m_oPlayer == null)
            {
                m_oPlayer = GetComponent<WarpartyPlayer>();
            }

            return m_oPlayer;
        }
    }

    /// <summary>
    /// Godmode and zero-cost units always pass. For example, with cap 50, cost 48, reserved queue 2
    /// and a unit of 3, the test is 50 &gt;= 48 + 3 - 2 = 49, so it passes.
    /// </summary>
    public bool HasRoomInPopulation(int iUnitCost)
    {
        if (oPlayer.bGodmode) return true;
        return (iCurrentPopCap >= iCurrentPopulationCost + iUnitCost - _constructionQueuePopulation) || iUnitCost == 0;
    }

    /// <summary>
    /// The timer holds the next due time and is pushed forward by RecalculatePopulation.
    /// </summary>
    private void Update()
    {
        if (_updateTimer < Time.time)
            RecalculatePopulation();
    }

    /// <summary>
    /// Latches so the alert plays only once. The latch resets when the cap is positive and usage
    /// plus the overflow queue drops below it. Only a local human player gets the alert.
    /// </summary>
    private void ReportCapReached()
    {
        if (!_hasReportedCapReached && iCurrentPopulationCost + _additionalPopulationInQueue >= iCurrentPopCap)
        {
            if (oPlayer != null && oPlayer.isLocalPlayer && oPlayer is HumanPlayer)
            {
                _hasReportedCapReached = true;
                AlertManager.Instance.ShowAlert(AlertManager.AlertType.MaxPopulationReached);
                if (oPlayer == WarpartyPlayer.Local)
                    EffectSoundManager.PlaySound(UnitEntityType.ET_Chieftain, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_PopulationMaxSound, DinoType.DT_None, PowerType.PT_None, oPlayer.GetFactionType(), false, new Vector3(-1000f, -1000f, -1000f));
            }
        }
        else if (iCurrentPopCap > 0 && iCurrentPopulationCost + _additionalPopulationInQueue < iCurrentPopCap)
            _hasReportedCapReached = false;
    }

    public void RecalculatePopulationCost()
    {
        // Does nothing until the game settings have finished loading.
        if (oPlayer == null || LevelCollectionManager.Instance == null || WarpartyPUNGameSettingsManager.Instance == null || !WarpartyPUNGameSettingsManager.Instance.FinishedLoading)
            return;

        int currPopulation = 0;
        _constructionQueuePopulation = 0;
        _additionalPopulationInQueue = 0;

        foreach (Entity_Unit unit in LevelCollectionManager.Instance.GetPlayerUnits(oPlayer))
        {
            // Units count only while active, not marked for cleanup and alive.
            if (unit && unit.gameObject.activeSelf && (!unit.bMarkedForCleanup) && unit.HealthComponent.GetHealth() > 0)
            {
                currPopulation += unit.iUnitcost;
            }
        }

        List<EntityBuildingComponent> buildings = LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityBuildingComponent>(oPlayer);
        foreach (EntityBuildingComponent building in buildings)
        {
            if (!building || !building.oEntity)
                continue;
            
            if (building.gameObject.activeSelf && building.oEntity.HealthComponent.GetHealth() > 0)
            {
                currPopulation += building.PopulationCost;
            }

            // Only the first item of each queue counts. For example, with cap 20 and usage 18, a
            // head item costing 3 gives 21 > 20, so 3 goes to _additionalPopulationInQueue instead
            // of the current cost.
            if (building.oEntity.HasAbilityCollection && building.oEntity.AbilityCollection.aConstructionqueue.Count > 0)
            {
                if (currPopulation + (building.oEntity.AbilityCollection.aConstructionqueue[0].oConstrucionAbilityTarget.ActualPopulationCost()) <= iCurrentPopCap)
                {
                    currPopulation += building.oEntity.AbilityCollection.aConstructionqueue[0].oConstrucionAbilityTarget.ActualPopulationCost();
                    _constructionQueuePopulation += building.oEntity.AbilityCollection.aConstructionqueue[0].oConstrucionAbilityTarget.ActualPopulationCost();
                }
                else
                {
                    _additionalPopulationInQueue += building.oEntity.AbilityCollection.aConstructionqueue[0].oConstrucionAbilityTarget.ActualPopulationCost();
                }
            }
        }

        if (iCurrentPopulationCost != currPopulation)
        {
            CurrentPopulationCost = currPopulation;
            // The achievement check runs only for the local player, and only when the cost
            // changes.
            if (m_oPlayer == WarpartyPlayer.Local && AchievementManager.Instance != null && iCurrentPopulationCost >= AchievementManager.Instance.GetAchievementTarget(AchievementManager.AchievementId.REACH_POPULATION_200))
            {
                AchievementManager.Instance.UnlockAchievement(AchievementManager.AchievementId.REACH_POPULATION_200);
            }

        }
    }

    /// <summary>
    /// Reads m_oPlayer directly, so it depends on the oPlayer getter having filled the field.
    /// RecalculatePopulation ensures this by calling RecalculatePopulationCost first.
    /// </summary>
    public void RecalculatePopulationCap()
    {
        if (m_oPlayer == null || m_oPlayer.eCurrentVictoryState != WarpartyPlayer.VictoryState.VS_Playing || WarpartyPUNGameSettingsManager.Instance == null || !WarpartyPUNGameSettingsManager.Instance.FinishedLoading || LevelCollectionManager.Instance == null)
            return;

        int iSettlements = 0,
            iHousesPerSettlement = 0,
            tmpPopCap = 0;

        List<BaseEntity> entitylist = LevelCollectionManager.Instance.GetPlayerEntities(m_oPlayer);
        foreach (BaseEntity entity in entitylist)
        {
            if (entity == null)
                continue;

            // Entities with a rebuildable component add nothing to the cap.
            if (entity.HasRebuildableComponent)
                continue;

            if (entity.BuildingEntityType == BuildingEntityType.ET_Settlement)
            {
                iSettlements += 1;
                tmpPopCap += entity.BuildingComponent.iWarpartyIncreaseForBuilding;

                if (iSettlements > HighestAmountOfSettlements)
                    HighestAmountOfSettlements = iSettlements;

            }
            else if (entity.BuildingEntityType == BuildingEntityType.ET_House)
            {
                // The house counter covers all houses in list order, not each settlement
                // separately. So with the default of 4, only the first four houses in the list add
                // to the cap.
                iHousesPerSettlement += 1;

                if (iHousesPerSettlement <= AmountOfHousesValidPerSettlement)
                    tmpPopCap += entity.BuildingComponent.iWarpartyIncreaseForBuilding;
            }
            else if (entity.BuildingEntityType == BuildingEntityType.ET_GonTotem)
            {
                tmpPopCap += entity.BuildingComponent.iWarpartyIncreaseForBuilding;
            }
        }

        if (tmpPopCap == iCurrentPopCap)
            return;

        // The total is clamped to 0..MaxPopulationCap before the cast to byte.
        currentPopulationCap = (byte)Mathf.Clamp(tmpPopCap, 0, MaxPopulationCap);
    }

    /// <summary>
    /// The next due time is set first, so the checks in Update are spaced even if a step returns
    /// early.
    /// </summary>
    public void RecalculatePopulation()
    {
        _updateTimer = Time.time + RefreshUpdateTimer;
        RecalculatePopulationCost();
        RecalculatePopulationCap();
        ReportCapReached();
    }

    #region synchronization
    [PunRPC]
    protected void PUNRpcSetCurrentPopulationCost(byte population)
    {
        // you already have the data set if the code runs on the server.
        // Both values are synchronized anyway...
        if (!isServer)
            SetPopulationCost(population);
    }

    /// <summary>
    /// Does nothing for an unchanged value. Only the server broadcasts, so clients follow the
    /// server's value.
    /// </summary>
    public void SetPopulationCost(byte population)
    {
        if (iCurrentPopulationCost != population)
        {
            iCurrentPopulationCost = population;
            if (isServer)
            {
                RPC("PUNRpcSetCurrentPopulationCost", new object[] { population });
            }
        }
    }

    [PunRPC]
    protected void PUNRpcSetCurrentPopulationCap(byte populationCap)
    {
        // you already have the data set if the code runs on the server.
        // Both values are synchronized anyway...
        if (!isServer)
            SetPopulationCap(populationCap);
    }

    /// <summary>
    /// Mirrors SetPopulationCost for the cap, including the server-only broadcast.
    /// </summary>
    public void SetPopulationCap(byte populationCap)
    {
        if (iCurrentPopCap != populationCap)
        {
            iCurrentPopCap = populationCap;
            if (isServer)
            {
                RPC("PUNRpcSetCurrentPopulationCap", new object[] { populationCap });
            }
        }
    }
    #endregion
}
