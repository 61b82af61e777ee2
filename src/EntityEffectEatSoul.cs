/*
 * An entity effect whose KillEffect only defers to the base, so it ends exactly like EntityEffect.
 */
using UnityEngine;

public class EntityEffectEatSoul : EntityEffect
{
  public override void KillEffect()
  {
    base.KillEffect();
  }
}
