/*
 * Keeps a list of flags that ActivateBool sets one by one, and executes actionTrigger once every
 * flag is true.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConditionalTrigger : MonoBehaviour
{
    [SerializeField]
    List<bool> booleans;

    public CampaignActionTrigger actionTrigger;

    // Start is called before the first frame update
    void Start()
    {
           
    }

    /// <summary>
    /// The index must lie within the list, or the List indexer throws. Every call rechecks all
    /// flags, so each call after all are set executes the action again. An empty list never
    /// triggers.
    /// </summary>
    public void ActivateBool(int index)
    {
        booleans[index] = true;
        bool triggered = false;
        foreach(bool activated in booleans)
        {
            if (!activated)
            {
                triggered = false;
                print("condition missing");
                break;
            }
            print("all set");
            triggered = true;
        }

        if (triggered)
        {
            print("execute trigger");
            actionTrigger.ExecuteAction();
        }

    }
}
