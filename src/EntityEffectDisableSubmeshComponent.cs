/*
 * Declares an effect component type that adds no members to its base.
 */
using UnityEngine;

public class EntityEffectDisableSubmeshComponent : EntityEffectComponent
{

}
