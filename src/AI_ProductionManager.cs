/*
 * Turns an AI request for a unit type into a construction order queued at one of the AI's
 * buildings. Initialize must run first, because ActionCreateUnit reads the buildings, player and
 * settings it stores. The reserved unit type in the shared economy settings is cleared on AT_None,
 * on a successful queue, or when resources cover the cost but construction still cannot start.
 */
using UnityEngine;

public class AI_ProductionManager
{
    private AI_Expansion_Build _buildings;
    private WarpartyPlayer _player;
    private AI_PlayerManager.AISettings _settings;

    public bool SpendingFreeze = false;

    public AI_ProductionManager()
    {

    }

    public void Initialize(AI_Expansion_Build buildings, WarpartyPlayer player, AI_PlayerManager.AISettings settings)
    {
        _buildings = buildings;
        _player = player;
        _settings = settings;
    }

    /// <summary>
    /// Scans each building's construction abilities in order and queues at most one unit, at the
    /// first matching ability that can start on a building with an empty queue.
    /// </summary>
    public void ActionCreateUnit(ActionTypeUnit unitType)
    {
        if (unitType == ActionTypeUnit.AT_None)
        {
            _settings.EconomySettings.ReservedUnitType = ActionTypeUnit.AT_None;
            return;
        }

        foreach (EntityBuildingComponent building in _buildings.GetAllBuildings())
        {
            EntityConstructionAbilityCollectionComponent abilityCollection = building.oEntity.AbilityCollection;
            if (abilityCollection)
            {
                foreach (BaseConstructionAbility constructionAbility in abilityCollection.aAbilityDescriptions)
                {
                    if (constructionAbility.ActionTypeUnit == unitType)
                    {
                        bool hasPopulation;
                        if (constructionAbility.CanStartConstruction(_player, abilityCollection.oEntity, out hasPopulation))
                        {
                            //To prevent queuing multiple units
                            if (abilityCollection.aConstructionqueue.Count > 0) continue;

                            // Reached only when the queue was empty; a busy queue moves on to the
                            // next ability instead.
                            _player.EndGameStatsManager.AddAction();

                            abilityCollection.AddToConstructionQueue(constructionAbility, Vector3.zero, Quaternion.identity, true);
                            _settings.EconomySettings.ReservedUnitType = ActionTypeUnit.AT_None;
                            _settings.EconomySettings.PositionInList++;
                            return;
                        }
                        else
                        {
                            // Keeps an 80-food margin: with a food cost of 50, at least 130 food
                            // and the crystal cost are needed to drop the reservation here.
                            if (_player.oPlayerResources.iCurrentFood >= 80 + constructionAbility.ActualFoodCost(_player, abilityCollection.oEntity)
                                && _player.oPlayerResources.iCurrentCrystal >= constructionAbility.ActualCrystalCost(_player, abilityCollection.oEntity))
                            {
                                _settings.EconomySettings.ReservedUnitType = ActionTypeUnit.AT_None;
                            }
                        }
                    }
                }
            }
        }
    }
}
