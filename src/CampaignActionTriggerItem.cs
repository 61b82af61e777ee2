using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Item that is used in the CampaignActionTriggerManager 
/// </summary>

[System.Serializable]
public class CampaignActionTriggerItem : CampaignActionTrigger
{
    /// <summary>
    /// Adds nothing to the base trigger, so ExecuteAction does nothing.
    /// </summary>
    public CampaignActionTriggerItem() { }
}
