/*
 * Compares the food count of the triggering unit's owner with iValue and runs one of two follow-up
 * actions depending on the result. DoAction reads the unit from the incoming trigger, and
 * TestCondition picks the comparison from eCompareType. This object is then passed on as the
 * trigger, so the next action can read the same unit through TriggeringUnit.
 */
using UnityEngine;

public class FoodCondition : LevelAction, IUnitTrigger
{
    [Header("Comparison settings")]
    public CompareType eCompareType;
    public int iValue;
	public LevelAction levelAction;

    public LevelAction levelActionConditionFailed;
    
    public Entity_Unit TriggeringUnit { get; protected set; }

	public override void DoAction(ITrigger trigger, bool instantSequence)
	{
        base.DoAction(trigger, instantSequence);

        Entity_Unit _unit = ((IUnitTrigger)trigger).TriggeringUnit;

        if (TestCondition(_unit))
		{
			if (levelAction != null)
			{
				TriggeringUnit = _unit;
				levelAction.DoAction(this, instantSequence);
			}
		}
        else
        {
            if (levelActionConditionFailed != null)
            {
				TriggeringUnit = _unit;
				levelActionConditionFailed.DoAction(this, instantSequence);
            }
        }
	}

    public bool TestCondition(BaseEntity source)
    {
        int _iCurrentFood = 0;
        
        // A unit without an owner has no food count to compare, so the test returns false and the
        // failure action runs instead.
        if(source.HasOwner)
        {
            _iCurrentFood = source.GetOwner().oPlayerResources.iCurrentFood;
        }
        else
        {
            return false;
        }

        switch (eCompareType)
        {
            case CompareType.ECT_GreatherThen:
                return _iCurrentFood > iValue;

            case CompareType.ECT_SmallerThen:
                return _iCurrentFood < iValue;

            case CompareType.ECT_GreaterOrEqualto:
                return _iCurrentFood >= iValue;

            case CompareType.ECT_SmallerOrEqualto:
                return _iCurrentFood <= iValue;

            default:
            return false;
        }
    }
}
