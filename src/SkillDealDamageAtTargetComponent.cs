using UnityEngine;

/// <summary>
/// A skill component that deals damage at selected spot
/// </summary>
public class SkillDealDamageAtTargetComponent : BaseSkillComponent {

	private EntityWeaponComponent m_oWeaponComp;
	public EntityWeaponComponent oWeaponComp {
		get{
			if(m_oWeaponComp == null)
			{
				m_oWeaponComp = oSkill.oSkillUser.GetComponent<EntityWeaponComponent>();
			}
			return m_oWeaponComp;
		}
	}

	public EDamageTargetting eDamageTargettingType;
	[System.Serializable]
	public enum EDamageTargetting {
		EDT_CenteredOnCaster = 0,
		EDT_CenteredOnTargetEntity,
		EDT_CenteredOnTargetLocation,
	}

	/// <summary>
	/// Event that is triggered at the end of DealDamage
	/// </summary>
	public EventSkillEvent EventOnDamageDealt = new EventSkillEvent();

	/// <summary>
	/// Does the damage as defined by the entity's weapon, at the target or at the possition that is targetted
	/// </summary>
	public void SkillEventListener_DealDamage()
	{
		// oDamageDesc must be assigned; each case passes the caster's facing as the damage
		// direction.
		switch (eDamageTargettingType) {
			case EDamageTargetting.EDT_CenteredOnCaster:
				oDamageDesc.HandleDamage(oWeaponComp, oSkill.oSkillUser.transform.position, oSkill.oSkillUser.transform.forward);
				break;
			case EDamageTargetting.EDT_CenteredOnTargetEntity:
				if(oSkill.oTargetEntity != null)
				{
					oDamageDesc.HandleDamage(oWeaponComp, oSkill.oTargetEntity, oSkill.oSkillUser.transform.forward);
				}
				break;
			case EDamageTargetting.EDT_CenteredOnTargetLocation:
				// A target location of exactly the world origin counts as unset and does nothing.
				if (oSkill.vTargetLocation != Vector3.zero) {
					oDamageDesc.HandleDamage(oWeaponComp, oSkill.vTargetLocation, oSkill.oSkillUser.transform.forward);
				}
				break;
		}

		// Fires even when a case dealt no damage because its target was missing.
		EventOnDamageDealt.Invoke();
	}

	/// <summary>
	/// our weapon component is used as the source for damage desc objects and attached to every entity
	/// </summary>
	public DamageDesc oDamageDesc;

}
