/*
 * On each server update, applies its weapon's auto-attack damage at its own position, when it has
 * a weapon, and then calls CleanupEntity.
 */
using UnityEngine;

public class DamageTrigger : BaseEntity
{
	protected override void ServerSideUpdate()
	{
		base.ServerSideUpdate();

        EntityWeaponComponent weaponComponent = WeaponComponent;

        if (weaponComponent != null)
        {
            weaponComponent.GetAutoAttackDesc().HandleDamage(weaponComponent, transform.position, new Vector3());
        }

		CleanupEntity(null);
	}
}
