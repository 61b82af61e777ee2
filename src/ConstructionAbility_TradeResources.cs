/*
 * Grants a player food and crystal when a construction finishes, with a payout that shrinks each
 * time that player uses the same kind of trade. ServerEndConstruct picks the food or crystal use
 * counter on the player, passes it to HandleResourceTrade and only then increments it, so the
 * first trade pays the full starting amounts. GetDescription recomputes the same payout from the
 * local player's counter to fill a localized format string.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "Construction_Ability_ResourceTrading", menuName = "Construction abilities/ResouceTrading", order = 1)]
public class ConstructionAbility_TradeResources : BaseConstructionAbility
{
    public bool IsFoodResourceTrader;

    public int StartingFoodGained = 50;
    public int StartingCrystalGained = 50;
    public int FoodValueDecreaseStep = 5;
    public int CrystalValueDecreaseStep = 5;

    public int FoodLowerLimit = 10;
    public int CrystalLowerLimit = 10;

    public override PlayerConstructionAbilityManagerComponent.AbilityType GetAbilityType()
    {
        return PlayerConstructionAbilityManagerComponent.AbilityType.AT_Research;
    }

    public override bool ServerEndConstruct(WarpartyPlayer source, BaseEntity attachedEntity)
    {
        if (source == null)
            return false;

        // The counter is read before it is incremented below, so use 0 pays the starting values
        // and each later use pays one step less.
        HandleResourceTrade(source, IsFoodResourceTrader ? source.FoodResourceTradeUseCounter : source.CrystalResourceTradeUseCounter);

        if (IsFoodResourceTrader)
        {
            source.FoodResourceTradeUseCounter++;
        }
        else
        {
            source.CrystalResourceTradeUseCounter++;
        }
        return true;
    }

    private void HandleResourceTrade(WarpartyPlayer source, int counter)
    {
        // Each payout falls by one step per earlier use and is floored at its lower limit, e.g.
        // counter 3 gives 50 - 3*5 = 35, while counter 9 gives 50 - 45 = 5, which is raised to 10.
        int newFoodValue = Mathf.Max(StartingFoodGained - (counter * FoodValueDecreaseStep), FoodLowerLimit);
        int newCrystalValue = Mathf.Max(StartingCrystalGained - (counter * CrystalValueDecreaseStep), CrystalLowerLimit);
        // Both resources are changed on every trade; the trader kind only decides which counter
        // drives the decrease.
        source.oPlayerResources.ChangeFoodAmount(newFoodValue);
        source.oPlayerResources.ChangeCrystalAmount(newCrystalValue);
    }

    public override string GetDescription()
    {
        string description = Language.Get(sDescription);

        // Formatting runs only when the localized text has placeholders, and both keywords must
        // appear in the description key itself, not in the translated text; otherwise the text is
        // returned unformatted.
        if (description.Contains("{"))
        {
            // check if food is the activate argument
            int foodArgumentIndex = sDescription.IndexOf("FOOD", StringComparison.OrdinalIgnoreCase);
            if (foodArgumentIndex < 0)
            {
                return description;
            }

            // check if crystal is the activate argument
            int crystalArgumentIndex = sDescription.IndexOf("CRYSTAL", StringComparison.OrdinalIgnoreCase);
            if (crystalArgumentIndex < 0)
            {
                return description;
            }

            int counter = IsFoodResourceTrader ? WarpartyPlayer.Local.FoodResourceTradeUseCounter : WarpartyPlayer.Local.CrystalResourceTradeUseCounter;
            int newFoodValue = Mathf.Max(StartingFoodGained - (counter * FoodValueDecreaseStep), FoodLowerLimit);
            int newCrystalValue = Mathf.Max(StartingCrystalGained - (counter * CrystalValueDecreaseStep), CrystalLowerLimit);

            // Whichever keyword comes first in the key is the input resource; the format gets {0}
            // the input's requirement, {1} the other resource's current payout, {2} its decrease
            // step and {3} its floor, e.g. a food-first key at counter 2 gives crystal payout 40.
            bool inputResourceIsFood = foodArgumentIndex < crystalArgumentIndex;
            description = string.Format(description, (inputResourceIsFood ? iFoodRequirement : iCrystalRequirement), (inputResourceIsFood ? newCrystalValue : newFoodValue), (inputResourceIsFood ? CrystalValueDecreaseStep : FoodValueDecreaseStep), (inputResourceIsFood ? CrystalLowerLimit : FoodLowerLimit));
        }
        return description;
    }
}
