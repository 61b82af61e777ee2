/*
 * Adds fixed crystal, food and power amounts either to the local player or, when AllPlayers is
 * set, to every player in WarpartyPlayer.AllGamePlayers.
 */
using UnityEngine;

public class GiveResourcesTrigger : CampaignActionTrigger
{
    public int PowerIncreaseAmount = 0;

    public int CrystalIncreaseAmount = 0;

    public int FoodIncreaseAmount = 0;

    public bool AllPlayers = false;

    public GiveResourcesTrigger() { }

    public override void ExecuteAction()
    {
        if (!AllPlayers)
        {
            WarpartyPlayer.Local.oPlayerResources.ChangeCrystalAmount(CrystalIncreaseAmount);
            WarpartyPlayer.Local.oPlayerResources.ChangeFoodAmount(FoodIncreaseAmount);
            // Power is changed by reading the current amount and sending the sum as the new
            // absolute value through CmdSetPowerAmount.
            WarpartyPlayer.Local.PowerHandler.CmdSetPowerAmount(WarpartyPlayer.Local.PowerHandler.GetPowerAmount() + PowerIncreaseAmount, false);
        }
        else
        {
            foreach(var player in WarpartyPlayer.AllGamePlayers)
            {
                player.oPlayerResources.ChangeCrystalAmount(CrystalIncreaseAmount);
                player.oPlayerResources.ChangeFoodAmount(FoodIncreaseAmount);
                player.PowerHandler.CmdSetPowerAmount(player.PowerHandler.GetPowerAmount() + PowerIncreaseAmount, false);
            }
        }
    }
}
