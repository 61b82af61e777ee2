/*
 * Scores and queues research upgrades for an AI player. Initialize stores the building tracker,
 * player and settings that every other method reads, so it has to run first.
 * GetHighestUtilityValue walks the configured upgrade list and drops entries that are already
 * researched, belong to another faction, lack their building or miss a tier prerequisite. It
 * scores the rest from the player's food plus crystal. ActionUpgrade takes one research type and
 * queues it on the first idle building that offers it, writing
 * EconomySettings.ReservedResearchType and PositionInList back into the shared settings object.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class AI_ExpansionManager
{
    /// <summary>
    /// Building tracker, queried for counts per building type and for every building with its
    /// construction queue.
    /// </summary>
    private AI_Expansion_Build _buildings;
    private WarpartyPlayer _player;
    /// <summary>
    /// Shared settings object; this class writes ReservedResearchType and PositionInList into its
    /// EconomySettings.
    /// </summary>
    private AI_PlayerManager.AISettings _settings;

    public void Initialize(AI_Expansion_Build buildings, WarpartyPlayer player, AI_PlayerManager.AISettings settings)
    {
        _buildings = buildings;
        _player = player;
        _settings = settings;
    }

    /// <summary>
    /// Returns one entry per upgrade that passes all checks, in the order of UpgradesToComplete. It
    /// picks no maximum itself, and an empty list means nothing qualifies.
    /// </summary>
    public List<AI_PlayerManager.ActionValues> GetHighestUtilityValue()
    {
        List<AI_PlayerManager.ActionValues> list = new List<AI_PlayerManager.ActionValues>();
        foreach (var item in _settings.EconomySettings.UpgradesToComplete)
        {
            bool hasResearch = false;
            // Linear scan of completed researches; a match means the upgrade is finished and will
            // not be added below.
            foreach (var item1 in _player.oResearchComponent.GetCompletedResearches())
            {
                if (item1.Value.ResearchType == item.UpgradesToComplete)
                {
                    hasResearch = true;
                    break;
                }
            }

            var Allowed = true;
            if (!hasResearch)
            {
                // An item marked for another faction fails this check and is skipped; later
                // upgrades in the list are still scored.
                if (item.FactionType == FactionType.FT_Char && _player.GetPlayerFactionType() != ChooseFactionType.FactionType_FactionChar ||
                    item.FactionType == FactionType.FT_Mika && _player.GetPlayerFactionType() != ChooseFactionType.FactionType_FactionMika ||
                    item.FactionType == FactionType.FT_Sage && _player.GetPlayerFactionType() != ChooseFactionType.FactionType_FactionSuzn)
                {
                    Allowed = false;
                    continue;
                }
            }

            var hasBuilding = true;

            // Only these six building types are checked; any other BuildingType leaves hasBuilding
            // true, so that upgrade needs no building.
            switch (item.BuildingType)
            {
                case BuildingEntityType.ET_Settlement:
                    if (_buildings.GetSettlements().Count <= 0)
                        hasBuilding = false;
                    break;
                case BuildingEntityType.ET_GonSmithery:
                    if (_buildings.GetGonExtractor().Count <= 0)
                        hasBuilding = false;
                    break;
                case BuildingEntityType.ET_GatherHut:
                    if (_buildings.GetStorageHuts().Count <= 0)
                        hasBuilding = false;
                    break;
                case BuildingEntityType.ET_Barracks:
                    if (_buildings.GetBarracks().Count <= 0)
                        hasBuilding = false;
                    break;
                case BuildingEntityType.ET_TradePost:
                    if (_buildings.GetTradePost().Count <= 0)
                        hasBuilding = false;
                    break;
                case BuildingEntityType.ET_GonTotem:
                    if (_buildings.GetFertilityTotem().Count <= 0)
                        hasBuilding = false;
                    break;
            }

            // The continue here skips only this upgrade.
            bool hasPerquisite = true;
            // Tier 2 needs the first settlement research and tier 3 the second; tier 1 and any
            // other tier pass.
            if (item.Tier == ResearchTier.RT_Tier2 && !_player.PlayerTalentManager.CompletedSettlementOneResearch ||
                item.Tier == ResearchTier.RT_Tier3 && !_player.PlayerTalentManager.CompletedSettlementTwoResearch)
            {
                hasPerquisite = false;
                continue;
            }
            //>>>Build if:
            // Does have that building
            // Does have the perquisite for that upgrade
            if (hasBuilding)
            {
                if (hasPerquisite)
                {
                    if (!hasResearch)
                    {
                        if (Allowed)
                        {
                            list.Add(new AI_PlayerManager.ActionValues()
                            {
                                Research = item.UpgradesToComplete,
                                value = GetUtilityValue(item.ResearchCurve, item.MaxAmountOfResourcesUntilUpgrade)
                            });
                        }
                    }
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Scores by total stock: (food + crystal) / MaxAmount is fed to the curve, scaled by 100 and
    /// truncated to int. Example: 300 food and 200 crystal with MaxAmount 1000 give 0.5; a curve
    /// value of 0.42 there yields 42.
    /// </summary>
    private int GetUtilityValue(AnimationCurve curve, int MaxAmount)
    {
        int CurrentAmount = _player.ScoreManager.GetTotalFood() + _player.ScoreManager.GetTotalCrystal();
        return (int) (curve.Evaluate((float) CurrentAmount / (float) MaxAmount) * 100);
    }

    /// <summary>
    /// True when any tracked building's construction queue holds an item for this research type.
    /// Buildings whose ability collection is not a construction collection fail the as cast and are
    /// skipped.
    /// </summary>
    private bool IsAlreadyBeingResearched(ActionTypeResearch researchType)
    {
        foreach (var item in _buildings.GetAllBuildings())
        {
            var buildingController =
                item.oEntity.AbilityCollection as EntityConstructionAbilityCollectionComponent;
            if (buildingController)
            {
                foreach (EntityConstructionAbilityCollectionComponent.ConstructionQueueItem queueItem in
                    buildingController.aConstructionqueue)
                {
                    if (queueItem.oConstrucionAbilityTarget.ActionTypeResearch == researchType)
                        return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Clears ReservedResearchType and returns when the type is AT_None, already queued or already
    /// completed. Otherwise it looks for a building ability of this type that can start. The first
    /// such ability on a building with an empty queue is queued, PositionInList advances and the
    /// reservation is cleared.
    /// </summary>
    public void ActionUpgrade(ActionTypeResearch researchType)
    {
        if (researchType == ActionTypeResearch.AT_None || IsAlreadyBeingResearched(researchType))
        {
            _settings.EconomySettings.ReservedResearchType = ActionTypeResearch.AT_None;
            return;
        }

        foreach (var item in _player.oResearchComponent.GetCompletedResearches())
        {
            if (item.Value.ResearchType == researchType)
            {
                _settings.EconomySettings.ReservedResearchType = ActionTypeResearch.AT_None;
                return;
            }
        }

        foreach (EntityBuildingComponent item1 in _buildings.GetAllBuildings())
        {
            // Null entries in the building list are passed over.
            if (!item1)
                continue;

            var buildingController =
                item1.oEntity.AbilityCollection as EntityConstructionAbilityCollectionComponent;

            if (buildingController)
            {
                foreach (BaseConstructionAbility item2 in buildingController.aAbilityDescriptions)
                {
                    if (item2)
                    {
                        if (item2.ActionTypeResearch == researchType)
                        {
                            bool returnvalue;
                            if (item2.CanStartConstruction(_player, buildingController.oEntity,
                                out returnvalue))
                            {
                                // A busy building is not used. This continue moves to the next
                                // ability of the same building, and later buildings are still
                                // tried.
                                if (buildingController.aConstructionqueue.Count > 0)
                                {
                                    continue;
                                }

                                // Counts the action in end-game stats before queuing.
                                _player.EndGameStatsManager.AddAction();
                                buildingController.AddToConstructionQueue(item2, Vector3.zero, Quaternion.identity);
                                _settings.EconomySettings.PositionInList++;
                                _settings.EconomySettings.ReservedResearchType = ActionTypeResearch.AT_None;

                                return;
                            }
                            else
                            {
                                // The start check failed. If food covers the cost plus 80 and
                                // crystal covers its cost, the reservation is dropped; when the
                                // player is short, ReservedResearchType is left unchanged.
                                if (_player.oPlayerResources.iCurrentFood >=
                                    80 + item2.ActualFoodCost(_player, item1.oEntity) &&
                                    _player.oPlayerResources.iCurrentCrystal >=
                                    item2.ActualCrystalCost(_player, item1.oEntity))
                                {
                                    _settings.EconomySettings.ReservedResearchType = ActionTypeResearch.AT_None;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
