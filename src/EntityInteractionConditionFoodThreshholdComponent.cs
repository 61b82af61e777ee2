/*
 * Compares a player's current food against a fixed threshold, using the comparison mode chosen in
 * the inspector. The food comes from the source entity's owner if there is one, and otherwise from
 * this component's own owner.
 */
using UnityEngine;

public class EntityInteractionConditionFoodThreshholdComponent : EntityInteractionConditionComponent
{
    [Header("Comparison settings")]
    public CompareType eCompareType = CompareType.ECT_NONE;
    public int iValue = 0;

    public override bool TestCondition(BaseEntity source)
    {
        int iFood = 0;

        // If neither the source nor this component has an owner, the test fails.
        if(source.GetOwner() != null)
        {
            iFood = source.GetOwner().oPlayerResources.iCurrentFood;
        }
        else
        {
            if (GetOwner() != null)
            {
                iFood = GetOwner().oPlayerResources.iCurrentFood;
            }
            else
                return false;
        }
        switch (eCompareType)
        {
            case CompareType.ECT_GreatherThen:
                return iFood > iValue;
            case CompareType.ECT_SmallerThen:
                return iFood < iValue;
            case CompareType.ECT_GreaterOrEqualto:
                return iFood >= iValue;
            case CompareType.ECT_SmallerOrEqualto:
                return iFood <= iValue;
            // ECT_NONE and any other unhandled mode also fail the test.
            default:
                return false;
        }
    }
}
