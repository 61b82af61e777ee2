/*
 * A shield effect that keeps no value of its own. Both reads and damage go to the shared
 * container, which must be assigned before either is used.
 */
using UnityEngine;

public class EntityEffectExternalDamageAbsorbtionComponent : EntityEffectDamageAbsorbtionComponent
{

	[HideInInspector]public EntityEffectExternalDamageAbsorptionContainerComponent container;
	
	public override float GetShieldValue()
	{
		return container.GetShieldValue();
	}
	
	public override void AbsorbDamage(ref byte fDamageref)
	{
		container.AbsorbDamage(ref fDamageref);
	}
}
