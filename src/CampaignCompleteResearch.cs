/*
 * Completes each listed research for one player: Start caches the scene's HumanPlayer, and
 * CompleteResearch falls back to any WarpartyPlayer when none was found before looping.
 */
using UnityEngine;

public class CampaignCompleteResearch : MonoBehaviour
{
    public ResearchContainer[] oResearchToComplete;
    WarpartyPlayer player = null;

    void Start()
    {
        player = FindObjectOfType<HumanPlayer>();
    }

    public void CompleteResearch()
    {
        if (!player)
            player = FindObjectOfType<WarpartyPlayer>();

        foreach (ResearchContainer researcher in oResearchToComplete)
        {
            player.oResearchComponent.CompleteResearch(researcher);
        }
    }
}
