/*
 * On the server, watches the entity's damage event and compares health before and after each
 * change against a list of thresholds. It runs the linked action of each entry whose threshold is
 * crossed in the configured direction. Each threshold is either a fixed health value or a
 * percentage of max health.
 */
using System.Collections.Generic;
using UnityEngine;

public class EntityEffectTriggerOnHealthThreshholdComponent : EntityEffectTriggerComponent
{
    /// <summary>
    /// One rule: a crossing direction, a threshold read either as raw health or as a percentage of
    /// max health, and the action to run when it is crossed.
    /// </summary>
    [System.Serializable]
    public struct ThreshHoldEffectAction
    {
        public EThreshHoldType threshHoldCrossType;
        public bool bValueIsPercentage;
        public int iThreshHoldValue;
        public EntityEffectActionComponent oLevelActionOnThreshHold;
    }

    public List<ThreshHoldEffectAction> aThreshHoldAction = new List<ThreshHoldEffectAction>();

    public override void ServerSideInit()
    {
        base.ServerSideInit();
        oEffect.oEntity.GetComponent<EntityHealthComponent>().EventOnTakeDamage.AddListener(OnDamageTaken);
    }

    public override void ServerCleanupEffect()
    {
        base.ServerCleanupEffect();
        oEffect.oEntity.GetComponent<EntityHealthComponent>().EventOnTakeDamage.RemoveListener(OnDamageTaken);
    }
    
    protected void OnDamageTaken(BaseEntity source, float iAmount, EDamageType damagetype)
    {
        // EntityHealthComponent.ChangeHealth raises this event with a negative amount before it
        // applies the change, so GetHealth() is still the old health and GetHealth() + iAmount is
        // the new one. (AbilityLavaElemental and AbilityDarkShaman raise the event themselves with
        // a positive amount; Lava Elemental does so after lowering health.)
        CheckThreshHolds(oEntity.GetComponent<EntityHealthComponent>().GetHealth(),
            oEntity.GetComponent<EntityHealthComponent>().GetHealth() + iAmount, 
            oEntity.GetComponent<EntityHealthComponent>().GetMaxHealth(),
            oEntity, ref aThreshHoldAction);
    }

    /// <summary>
    /// Each entry is checked on its own, so one change can fire several actions. Entries without an
    /// action are skipped, and the ref list is only read.
    /// </summary>
    public void CheckThreshHolds(float iOld, float iNew, float iMax, ITrigger tripwireSource,  ref List<ThreshHoldEffectAction> threshHoldActionsToCheck)
    {
        foreach (var threshHoldAction in threshHoldActionsToCheck)
        {
            if (threshHoldAction.oLevelActionOnThreshHold != null)
            {
                // Percentages use float division, e.g. 25 with max health 400 gives 100.
                float iVal = threshHoldAction.bValueIsPercentage ? threshHoldAction.iThreshHoldValue / 100f * iMax 
                    : threshHoldAction.iThreshHoldValue;
                
                switch (threshHoldAction.threshHoldCrossType)
                {
                    case EThreshHoldType.ETHT_OnBoth:
                        // Each test needs the old value strictly on one side and the new value on
                        // or past the line, so a start exactly on the threshold never fires. With
                        // threshold 100, old 120 and new 90 fire a decrease; old 100 and new 80 do
                        // not.
                        if (iOld < iVal && iNew >= iVal)
                        {
                            threshHoldAction.oLevelActionOnThreshHold.DoAction(this); 
                        }
                            
                        // Old health cannot be both below and above the threshold, so an OnBoth
                        // entry fires at most once per change.
                        if (iOld > iVal && iNew <= iVal)
                        {
                            threshHoldAction.oLevelActionOnThreshHold.DoAction(this); 
                        }
                            
                        break;
                    case EThreshHoldType.ETHT_OnIncrease:
                        if (iOld < iVal && iNew >= iVal)
                        {
                            threshHoldAction.oLevelActionOnThreshHold.DoAction(this); 
                        }

                        break;
                    case EThreshHoldType.ETHT_OnDecrease:
                        if (iOld > iVal && iNew <= iVal)
                        {
                            threshHoldAction.oLevelActionOnThreshHold.DoAction(this); 
                        }

                        break;
                    default:
                        break;
                }
            }
        }
    }
}
