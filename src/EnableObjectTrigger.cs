/*
 * Activates one assigned GameObject when executed; with none assigned, executing does nothing.
 */
using UnityEngine;

public class EnableObjectTrigger : CampaignActionTrigger
{
    public GameObject GameObjectToEnable = null;

    public EnableObjectTrigger() { }

    public override void ExecuteAction()
    {
        if (GameObjectToEnable != null)
        {
            GameObjectToEnable.SetActive(true);
        }
    }
}
