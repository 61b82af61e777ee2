/*
 * Sets a named float parameter on a list of animators, switching between fBaseValue and
 * fTargetValue. In toggle mode each call flips bTargetIsSet. Otherwise the first call applies the
 * target value and every later call returns early.
 */
using System.Collections.Generic;
using RewiredConsts;
using UnityEngine;

public class SetAnimatorFloatAction : LevelAction 
{
    protected float fTimeIntoLerp;
    protected bool bTargetIsSet;
    [Tooltip("base value for toggling")]
    public float fBaseValue;
    
    [Tooltip("List of animators to set float")][Header("Control animator float parameter")]
    public List<Animator> aAnimatorTargets = new List<Animator>();
    [Tooltip("Parameter name to set")]
    public string sAnimParameterName = string.Empty;
    [Tooltip("Target value to set")]
    public float fTargetValue = 1f;
    [Tooltip("Is this is toggle")]
    public bool bActionTriggerIsToggle = true;

    public override void DoAction(ITrigger trigger, bool instantSequence)
    {
        base.DoAction(trigger, instantSequence);

        if (bActionTriggerIsToggle)
        {
            bTargetIsSet = !bTargetIsSet;
        } else if (bTargetIsSet == false)
            bTargetIsSet = true;
        else return;


        foreach(Animator target in aAnimatorTargets)
        {
            // Animators that lack the parameter are skipped, so one name can serve a mixed list.
            if(target != null && target.ContainsParam(sAnimParameterName))
            {
                target.SetFloat(sAnimParameterName,((bTargetIsSet == false)?fBaseValue:fTargetValue));
            }
        }
    }
}
