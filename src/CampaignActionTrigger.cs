/*
 * Base component for campaign actions; ExecuteAction does nothing until a subclass overrides it.
 */
using UnityEngine;

[System.Serializable]
public class CampaignActionTrigger : MonoBehaviour
{
    public CampaignActionTrigger() { }

    public virtual void ExecuteAction()
    {

    }
}
