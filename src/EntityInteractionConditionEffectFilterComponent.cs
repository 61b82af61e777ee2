/*
 * Tests a source entity against a list of effects, matching each one by its name through
 * GetEffectByName. The chosen mode needs all of the effects, at least one of them, or none of them
 * to be present. With an empty list or only null entries, "all" and "none" pass while "one or
 * more" fails.
 */
using UnityEngine;
using System.Collections.Generic;

public class EntityInteractionConditionEffectFilterComponent : EntityInteractionConditionComponent
{
    public EFilterCondition eFilterCondition;

    public List<EntityEffect> aEffectsToTestFor = new List<EntityEffect>();

    public enum EFilterCondition
    {
        EFC_AffectedByAll,
        EFC_AffectedByOneOrMore,
        EFC_AffectedByNone,
    };

    public override bool TestCondition(BaseEntity source)
    {
        switch (this.eFilterCondition)
        {
            case EFilterCondition.EFC_AffectedByAll:
                foreach(EntityEffect cEffect in aEffectsToTestFor)
                {
                    // Null slots in the list are skipped, so they neither pass nor fail the test.
                    if (cEffect == null)
                        continue;

                    if (source.GetEffectByName(cEffect.sName) == null)
                        return false;
                }
                return true;

            case EFilterCondition.EFC_AffectedByOneOrMore:
                foreach (EntityEffect cEffect in aEffectsToTestFor)
                {
                    if (cEffect == null)
                        continue;

                    if (source.GetEffectByName(cEffect.sName) != null)
                        return true;
                }
                return false;

            case EFilterCondition.EFC_AffectedByNone:
                foreach (EntityEffect cEffect in aEffectsToTestFor)
                {
                    if (cEffect == null)
                        continue;

                    if (source.GetEffectByName(cEffect.sName) != null)
                        return false;
                }
                return true;

            // Any value outside the three modes falls back to the base test, which returns false.
            default:
                return base.TestCondition(source);
        }
    }
}
