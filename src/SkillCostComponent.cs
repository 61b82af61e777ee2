using UnityEngine;

/// <summary>
/// This component handles the actual cost of using a skill (ignoring the cost of elements and effects in the skill, like how the SkillChargeUpComponent
/// increases damage when charged). This is not the input for the skill, that should be done in SkillTargetComponent.
/// </summary>
public class SkillCostComponent : BaseSkillComponent {

	/// <summary>
	/// The energy/stamina cost for activating this skill
	/// </summary>
	[Header("Cost")]
	[Tooltip("The energy/stamina cost to activate this skill")]
	public float iEnergyCost;

	/// <summary>
	/// the resource cost for this skill, will verify that the unit has enought resource before allowing the cast and then substract the resources when the cast ends
	/// </summary>
	[Tooltip("The resource cost to activate this skill, the resources are pulled from the unit's own resources")]
	public int iResourceCost;

	/// <summary>
	/// the required HP cost for this skill, will verify that the unit has enough HP before allowing the cast and then substract the HP when the cast ends
	/// </summary>
	[Tooltip("The resource cost to activate this skill, the resources are pulled from the unit's own resources")]
	public int iHealthCost;

	/// <summary>
	/// How long after the end of the cast does the user have to wait to cast this skill again (the user will have the cooldown effect for this amount of seconds,
	/// which will prevent them from using other skills while the effect is active, if it is a negative effect, this includes debuffs, so keep that in mind
	/// when creating cooldown effects)
	/// </summary>
	[Tooltip("How long does this skill need to recharge and be available for use again")]
	public float fCooldown = 10f;

	/// <summary>
	/// (WIP - This will not currently work) 
	/// Whether to substract the energy cost once per second
	/// </summary>
	[Tooltip("(WIP - Toggleable skills not implemented yet) How much energy is consumed per second while this skill is active")]
	public float fEnergyUpkeep;
	/// <summary>
	/// (WIP - This will not currently work) 
	/// Whether to substract the resource cost once per second
	/// </summary>
	[Tooltip("(WIP - Toggleable skills not implemented yet) How many resources are consumed per second while this skill is active")]
	public float fResourceUpkeep;
	/// <summary>
	/// (WIP - This will not currently work) 
	/// Whether to substract the health cost once per second
	/// </summary>
	[Tooltip("(WIP - Toggleable skills not implemented yet) How many resources are consumed per second while this skill is active")]
	public float fHealthUpkeep;


	[Header("Other")]
	public float fUpkeepCalculationInterval = 0.5f;


	protected float m_fCooldownRemaining;
	/// <summary>
	/// The remainin time on the cooldown since the last time the skill was cast
	/// </summary>
	public float fCooldownRemaining { get {return m_fCooldownRemaining;} }

	/// <summary>
	/// caches the resource and health components should they be necessary
	/// </summary>
	protected EntityStorageComponent m_resourceStorageComponent;
	protected EntityStorageComponent resourceStorageComponent { get {
			if(m_resourceStorageComponent == null)
			{
				m_resourceStorageComponent = oSkill.oSkillUser.GetComponent<EntityStorageComponent>();
			}
			return m_resourceStorageComponent;
		} }

	protected EntityHealthComponent m_healthComponent;
	protected EntityHealthComponent healthComponent
	{
		get
		{
			if (m_healthComponent == null)
			{
				m_healthComponent = oSkill.oSkillUser.GetComponent<EntityHealthComponent>();
			}
			return m_healthComponent;
		}
	}

	void Update()
	{
		if(isServer)
		{
			// True when the time crosses a multiple of the interval this frame; with 0.5, going
			// from 1.48 to 1.52 wraps 0.48 to 0.02 and ticks once.
			if (oSkill.bIsActive && Time.time % fUpkeepCalculationInterval < (Time.time - Time.deltaTime) % fUpkeepCalculationInterval)
			{
				if(fResourceUpkeep != 0)
				{
					// The cast truncates toward zero: an upkeep of 3 at 0.5 gives -1.5, which
					// becomes -1 per tick.
					resourceStorageComponent.ChangeResourceAmount((int)(-fResourceUpkeep * fUpkeepCalculationInterval));
				}
				if (fHealthUpkeep != 0)
				{
					healthComponent.ChangeHealth(-fHealthUpkeep * fUpkeepCalculationInterval, oSkill.oSkillUser, EDamageType.DT_Passive);
				}
			}

			// Counts down only on the host and can end slightly below zero.
			if (m_fCooldownRemaining > 0)
			{
				m_fCooldownRemaining -= Time.deltaTime;
			}
		}
	}

	/// <summary>
	/// Checks whether the resource (if we even need any) and the cooldown (first, as it is generally the smaller check) condition are satisfied to cast this skill again
	/// </summary>
	public override bool CanCast()
	{
		// Cooldown and costs are tracked on the host, so this answer is only meaningful there.
		if(m_fCooldownRemaining > 0)
		{
			return false;
		}
		if(iResourceCost > 0)
		{
			// A missing storage component blocks the cast rather than letting it through for free.
			if(resourceStorageComponent == null || resourceStorageComponent.GetCurrentResource() < iResourceCost)
			{
				return false;
			}
		}
		if(iHealthCost > 0)
		{
			if(healthComponent == null || healthComponent.GetHealth() < iHealthCost)
			{
				return false;
			}
		}
		return base.CanCast();
	}

	/// <summary>
	/// Uses the cooldown to set the cooldown of the skill component
	/// </summary>
	public void SkillEventListener_StartCooldown()
	{
		// Not started automatically; this listener must be wired to a skill event.
		m_fCooldownRemaining = fCooldown;
	}

	/// <summary>
	/// Substracts the costs of this skill
	/// </summary>
	public void SkillEventListener_SubstractCosts()
	{
		if (iHealthCost > 0)
		{
			// Unlike CanCast, this does not check for a missing component before use.
			healthComponent.ChangeHealth(-iHealthCost, oSkill.oSkillUser, EDamageType.DT_Passive);
		}
		if (iResourceCost > 0) {
			resourceStorageComponent.ChangeResourceAmount(-iResourceCost);
		}
	}
}
