/*
 * Holds character stat modifiers, filtered by unit, building and chieftain bitmasks, as either
 * additive offsets around 0 or multipliers around 1. ResetStatboost clears the masks and puts
 * every stat at the neutral value of the chosen type. Both constructors run it, and the network
 * one then copies the stats from a NetworkedStatboost. The operators combine and scale each stat's
 * distance from neutral, Equals and IsUnchanged compare only stat values, and GetStatboostForRPC
 * packs the stats and type for sending without the three masks.
 */
using System;
using UnityEngine;

[System.Serializable]
public class StatBoost
{
	[BitMask(typeof(UnitEntityType))]
	public UnitEntityType UnitType;

	[BitMask(typeof(BuildingEntityType))]
	public BuildingEntityType BuildingType;
	
	[BitMask(typeof(FactionType))]
	public FactionType ChieftainType;

	/// <summary>
	/// Chooses the neutral value that every operator and reset uses: 0 for additive, 1 for
	/// multiplicative.
	/// </summary>
	public StatBoost.EStatboostType eStatboostType;

	public float fAttackSpeed;

	public float fAttackDamage;

	public float fAttackRange;
	
	public float fMovementSpeed;
	
	public float fMaxHealth;
	
	public float fHealthRegen;

	public float fExperience;

	public float fArmor;
	
	public float fMaxEnergy;

	public float fEnergyRegen;

	public float fInteractionSpeed;

	public float fInteractionEffectiveness;

	public float fCritChance;

	public float fCritDamage;

	public float fMaxResources;
	
	public float fCostReduction;

	public float fCooldownReduction;

	public float fVisionRange;

	public enum EStatboostType
	{
		type_Additive,

		type_Multiplicative
	}

	/// <summary>
	/// Starts with every stat neutral and all three masks cleared.
	/// </summary>
	public StatBoost(StatBoost.EStatboostType eType)
	{
		this.ResetStatboost(eType);
	}

	public StatBoost(NetworkedStatboost oNSB)
	{
		// The reset clears the masks. They are not copied afterwards, so a boost built from
		// network data has no unit, building or chieftain filter.
		this.ResetStatboost(oNSB.eStatboostType);
		this.fAttackSpeed = oNSB.fAttackSpeed;
		this.fAttackDamage = oNSB.fAttackDamage;
		this.fAttackRange = oNSB.fAttackRange;
		this.fMovementSpeed = oNSB.fMovementSpeed;
		this.fMaxHealth = oNSB.fMaxHealth;
		this.fHealthRegen = oNSB.fHealthRegen;
		this.fExperience = oNSB.fExperience;
		this.fArmor = oNSB.fArmor;
		this.fMaxEnergy = oNSB.fMaxEnergy;
		this.fEnergyRegen = oNSB.fEnergyRegen;
		this.fInteractionSpeed = oNSB.fInteractionSpeed;
		this.fInteractionEffectiveness = oNSB.fInteractionEffectiveness;
		this.fCritChance = oNSB.fCritChance;
		this.fCritDamage = oNSB.fCritDamage;
		this.fMaxResources = oNSB.fMaxResources;
		this.fCostReduction = oNSB.fCostReduction;
		this.fCooldownReduction = oNSB.fCooldownReduction;
		this.fVisionRange = oNSB.fVisionRange;
		this.eStatboostType = oNSB.eStatboostType;
	}

	public bool IsUnchanged()
	{
		// Masks are ignored here, because Equals compares only the stats.
		StatBoost oSB = new StatBoost(this.eStatboostType);
		return this.Equals(oSB);
	}

	/// <summary>
	/// Stacks sb2 onto a copy of sb1 by adding sb2's offset from neutral, leaving sb1 untouched.
	/// Multiplicative example: 1.2 + 1.3 gives 1.2 + 0.3 = 1.5, so stacked percentages add rather
	/// than compound.
	/// </summary>
	public static StatBoost operator +(StatBoost sb1, StatBoost sb2)
	{
		float fNeutral = (sb1.eStatboostType != StatBoost.EStatboostType.type_Additive) ? 1f : 0f;
		// When the types differ, the error is logged and sb1 itself is returned rather than a
		// copy.
		if (sb1.eStatboostType != sb2.eStatboostType)
		{
			Debug.LogError("Attempting to add " + sb2.eStatboostType + " to " + sb1.eStatboostType + ", this should not be possible");
			return sb1;
		}
		// result is a copy of sb1 with its type masks, so sb1 itself is not changed.
		StatBoost result = (StatBoost)sb1.MemberwiseClone();
		// MemberwiseClone is shallow, but every field of this class is an enum or a float, so the
		// copy shares nothing with sb1.
		result.fAttackSpeed = sb1.fAttackSpeed + (sb2.fAttackSpeed - fNeutral);
		result.fAttackDamage = sb1.fAttackDamage + (sb2.fAttackDamage - fNeutral);
		result.fMovementSpeed = sb1.fMovementSpeed + (sb2.fMovementSpeed - fNeutral);
		result.fMaxHealth = sb1.fMaxHealth + (sb2.fMaxHealth - fNeutral);
		result.fHealthRegen = sb1.fHealthRegen + (sb2.fHealthRegen - fNeutral);
		result.fArmor = sb1.fArmor + (sb2.fArmor - fNeutral);
		result.fExperience = sb1.fExperience + (sb2.fExperience - fNeutral);
		result.fEnergyRegen = sb1.fEnergyRegen + (sb2.fEnergyRegen - fNeutral);
		result.fMaxEnergy = sb1.fMaxEnergy + (sb2.fMaxEnergy - fNeutral);
		result.fInteractionEffectiveness = sb1.fInteractionEffectiveness + (sb2.fInteractionEffectiveness - fNeutral);
		result.fInteractionSpeed = sb1.fInteractionSpeed + (sb2.fInteractionSpeed - fNeutral);
		result.fCritDamage = sb1.fCritDamage + (sb2.fCritDamage - fNeutral);
		result.fCritChance = sb1.fCritChance + (sb2.fCritChance - fNeutral);
		result.fAttackRange = sb1.fAttackRange + (sb2.fAttackRange - fNeutral);
		result.fMaxResources = sb1.fMaxResources + (sb2.fMaxResources - fNeutral);
		result.fCostReduction = sb1.fCostReduction + (sb2.fCostReduction - fNeutral);
		result.fCooldownReduction = sb1.fCooldownReduction + (sb2.fCooldownReduction - fNeutral);
		result.fVisionRange = sb1.fVisionRange + (sb2.fVisionRange - fNeutral);
		return result;
	}

	/// <summary>
	/// Scales each stat's offset from neutral into a new boost. Multiplicative 1.4 * 0.5 gives 1.2,
	/// additive 6 * 0.5 gives 3, and a mult of 0 yields a fully neutral boost. The new boost's
	/// masks are cleared rather than copied from sb1.
	/// </summary>
	public static StatBoost operator *(StatBoost sb1, float mult)
	{
		StatBoost statBoost = new StatBoost(sb1.eStatboostType);
		float fNeutral = (sb1.eStatboostType != StatBoost.EStatboostType.type_Additive) ? 1f : 0f;
		statBoost.fAttackSpeed = fNeutral + mult * (sb1.fAttackSpeed - fNeutral);
		statBoost.fAttackDamage = fNeutral + mult * (sb1.fAttackDamage - fNeutral);
		statBoost.fMovementSpeed = fNeutral + mult * (sb1.fMovementSpeed - fNeutral);
		statBoost.fMaxHealth = fNeutral + mult * (sb1.fMaxHealth - fNeutral);
		statBoost.fHealthRegen = fNeutral + mult * (sb1.fHealthRegen - fNeutral);
		statBoost.fArmor = fNeutral + mult * (sb1.fArmor - fNeutral);
		statBoost.fExperience = fNeutral + mult * (sb1.fExperience - fNeutral);
		statBoost.fEnergyRegen = fNeutral + mult * (sb1.fEnergyRegen - fNeutral);
		statBoost.fMaxEnergy = fNeutral + mult * (sb1.fMaxEnergy - fNeutral);
		statBoost.fInteractionEffectiveness = fNeutral + mult * (sb1.fInteractionEffectiveness - fNeutral);
		statBoost.fInteractionSpeed = fNeutral + mult * (sb1.fInteractionSpeed - fNeutral);
		statBoost.fCritDamage = fNeutral + mult * (sb1.fCritDamage - fNeutral);
		statBoost.fCritChance = fNeutral + mult * (sb1.fCritChance - fNeutral);
		statBoost.fAttackRange = fNeutral + mult * (sb1.fAttackRange - fNeutral);
		statBoost.fMaxResources = fNeutral + mult * (sb1.fMaxResources - fNeutral);
		statBoost.fCostReduction = fNeutral + mult * (sb1.fCostReduction - fNeutral);
		statBoost.fCooldownReduction = fNeutral + mult * (sb1.fCooldownReduction - fNeutral);
		statBoost.fVisionRange = fNeutral + mult * (sb1.fVisionRange - fNeutral);
		return statBoost;
	}

	public bool Equals(StatBoost sb)
	{
		// Compares all eighteen stats as exact floats and ignores the type and the masks. A stat
		// reached by arithmetic must land exactly on neutral for IsUnchanged to report true.
		return this.fAttackDamage == sb.fAttackDamage && this.fAttackSpeed == sb.fAttackSpeed && this.fMovementSpeed == sb.fMovementSpeed && this.fMaxHealth == sb.fMaxHealth && this.fHealthRegen == sb.fHealthRegen && this.fExperience == sb.fExperience && this.fArmor == sb.fArmor && this.fMaxEnergy == sb.fMaxEnergy && this.fEnergyRegen == sb.fEnergyRegen && this.fInteractionSpeed == sb.fInteractionSpeed && this.fInteractionEffectiveness == sb.fInteractionEffectiveness && this.fCritChance == sb.fCritChance && this.fCritDamage == sb.fCritDamage && this.fAttackRange == sb.fAttackRange && this.fMaxResources == sb.fMaxResources && this.fVisionRange == sb.fVisionRange && this.fCooldownReduction == sb.fCooldownReduction && this.fCostReduction == sb.fCostReduction;
	}

	public void ResetStatboost(StatBoost.EStatboostType eType)
	{
		// Resetting also clears the unit, building and chieftain masks, which removes any filter
		// the boost carried.
		float fNeutral = (eType != StatBoost.EStatboostType.type_Additive) ? 1f : 0f;
		this.UnitType = UnitEntityType.ET_None;
		this.BuildingType = BuildingEntityType.ET_None;
		this.ChieftainType = FactionType.FT_None;
		this.eStatboostType = eType;
		this.fAttackSpeed = fNeutral;
		this.fAttackDamage = fNeutral;
		this.fMovementSpeed = fNeutral;
		this.fMaxHealth = fNeutral;
		this.fHealthRegen = fNeutral;
		this.fExperience = fNeutral;
		this.fArmor = fNeutral;
		this.fMaxEnergy = fNeutral;
		this.fEnergyRegen = fNeutral;
		this.fInteractionSpeed = fNeutral;
		this.fInteractionEffectiveness = fNeutral;
		this.fCritChance = fNeutral;
		this.fCritDamage = fNeutral;
		this.fAttackRange = fNeutral;
		this.fMaxResources = fNeutral;
		this.fVisionRange = fNeutral;
		this.fCooldownReduction = fNeutral;
		this.fCostReduction = fNeutral;
	}

	public NetworkedStatboost GetStatboostForRPC()
	{
		// Carries the eighteen stats and the type. The three masks are not included, so a boost
		// rebuilt from this struct has cleared masks.
		return new NetworkedStatboost
		{
			fAttackSpeed = this.fAttackSpeed,
			fAttackDamage = this.fAttackDamage,
			fAttackRange = this.fAttackRange,
			fMovementSpeed = this.fMovementSpeed,
			fMaxHealth = this.fMaxHealth,
			fHealthRegen = this.fHealthRegen,
			fExperience = this.fExperience,
			fArmor = this.fArmor,
			fMaxEnergy = this.fMaxEnergy,
			fEnergyRegen = this.fEnergyRegen,
			fInteractionSpeed = this.fInteractionSpeed,
			fInteractionEffectiveness = this.fInteractionEffectiveness,
			fCritChance = this.fCritChance,
			fCritDamage = this.fCritDamage,
			fMaxResources = this.fMaxResources,
			fCostReduction = this.fCostReduction,
			fCooldownReduction = this.fCooldownReduction,
			fVisionRange = this.fVisionRange,
			eStatboostType = this.eStatboostType
		};
	}
}
