/*
 * Pairs an action with seconds to wait after the previous one.
 */
using System;
using UnityEngine;

[Serializable]
public class DelayedActions
{
    [SerializeField]
    public float Delay;
    [SerializeField]
    public CampaignActionTrigger ActionToTriggerOnDelay;
}
