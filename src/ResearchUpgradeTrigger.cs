using UnityEngine;

public class ResearchUpgradeTrigger : CampaignActionTrigger
{
    public BaseConstructionAbility[] ResearcherToComplete;

    // this is the player that we want to complete the research on, this is hardcoded to the english name, do not change
    // do not use his, the campaign maker will not understand what this is.
    public string[] PlayerNameToCompleteFor;

    // iF this is true, we will complete for the player who activated this trigger, AI or not
    public bool CompleteForLocalPlayer;

    public ResearchUpgradeTrigger(){ }

    public override void ExecuteAction()
    {
        // A researcher may be completed several times, once for each matching name and again for
        // the local player.
        foreach (BaseConstructionAbility researcher in ResearcherToComplete)
        {
            if (PlayerNameToCompleteFor.Length > 0)
            {
                foreach (WarpartyPlayer player in WarpartyPlayer.All)
                {
                    foreach (string name in PlayerNameToCompleteFor)
                    {
                        // Names are compared against the localized player name, so each entry must
                        // be a language key.
                        if (player.playerName == Language.Get(name))
                        {
                            researcher.ServerEndConstruct(player, null);
                        }
                    }
                }
            }
            if (CompleteForLocalPlayer)
            {
                researcher.ServerEndConstruct(WarpartyPlayer.Local, null);
            }
        }
    }
}
