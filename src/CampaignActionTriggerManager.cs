/*
 * Holds an inspector-editable list of campaign action triggers; no code here runs them.
 */
using System.Collections.Generic;
using UnityEngine;

public class CampaignActionTriggerManager : MonoBehaviour
{
    public List<CampaignActionTrigger> ActionTriggers = new List<CampaignActionTrigger>();

    public CampaignActionTriggerManager() { }
}
