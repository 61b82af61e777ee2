/*
 * Holds building stat modifiers that are either additive offsets around 0 or multipliers around 1,
 * and combines, scales, compares and packs them for network transfer. ResetStatboost sets every
 * stat to the neutral value of the chosen type, and both constructors go through it. The network
 * constructor then overwrites the stats from a NetworkedBuildingStatboost. The operators work on
 * each stat's distance from neutral, and IsUnchanged compares against a freshly reset instance.
 */
using System;
using UnityEngine;

[System.Serializable]
public class BuildingStatBoost
{
	public BuildingStatBoost.EStatboostType eStatboostType;

	public float fMaxHealth;

	public float fHealthRegen;

	public float fEfficiency;
	
	public float fSpeed;
	
	public float fArmor;

	public float fVision;

	public enum EStatboostType
	{
		type_Additive,

		type_Multiplicative
	}

	public BuildingStatBoost(BuildingStatBoost.EStatboostType eType)
	{
		this.ResetStatboost(eType);
	}

	public BuildingStatBoost(NetworkedBuildingStatboost oNSB)
	{
		this.ResetStatboost(oNSB.eStatboostType);
		this.fMaxHealth = oNSB.fMaxHealth;
		this.fHealthRegen = oNSB.fHealthRegen;
		this.fEfficiency = oNSB.fEfficiency;
		this.fSpeed = oNSB.fSpeed;
		this.fArmor = oNSB.fArmor;
		this.fVision = oNSB.fVision;
	}

	public static BuildingStatBoost operator +(BuildingStatBoost sb1, BuildingStatBoost sb2)
	{
		// Neutral is 0 for additive and 1 for multiplicative, so only sb2's offset from neutral
		// gets added.
		float fNeutral = (sb1.eStatboostType != BuildingStatBoost.EStatboostType.type_Additive) ? 1f : 0f;
		// When the two types differ, the mismatch is logged and sb1 is returned unchanged, since
		// offsets around different neutrals cannot be summed.
		if (sb1.eStatboostType != sb2.eStatboostType)
		{
			Debug.LogError("Attempting to add " + sb2.eStatboostType + " to " + sb1.eStatboostType + ", this should not be possible");
			return sb1;
		}
		// sb1 itself is modified and returned, so the left operand changes in place.
		// Multiplicative example: sb1 1.2 plus sb2 1.1 leaves sb1 at 1.3.
		sb1.fMaxHealth += sb2.fMaxHealth - fNeutral;
		sb1.fHealthRegen += sb2.fHealthRegen - fNeutral;
		sb1.fEfficiency += sb2.fEfficiency - fNeutral;
		sb1.fSpeed += sb2.fSpeed - fNeutral;
		sb1.fArmor += sb2.fArmor - fNeutral;
		sb1.fVision += sb2.fVision - fNeutral;
		return sb1;
	}

	public static BuildingStatBoost operator *(BuildingStatBoost sb1, float mult)
	{
		// Scales only the offset from neutral into a new instance and leaves sb1 untouched.
		// Multiplicative 1.2 * 0.5 gives 1 + 0.5 * 0.2 = 1.1, and additive 10 * 0.5 gives 5.
		BuildingStatBoost buildingStatBoost = new BuildingStatBoost(sb1.eStatboostType);
		float fNeutral = (sb1.eStatboostType != BuildingStatBoost.EStatboostType.type_Additive) ? 1f : 0f;
		buildingStatBoost.fMaxHealth = fNeutral + mult * (sb1.fMaxHealth - fNeutral);
		buildingStatBoost.fHealthRegen = fNeutral + mult * (sb1.fHealthRegen - fNeutral);
		buildingStatBoost.fEfficiency = fNeutral + mult * (sb1.fEfficiency - fNeutral);
		buildingStatBoost.fSpeed = fNeutral + mult * (sb1.fSpeed - fNeutral);
		buildingStatBoost.fArmor = fNeutral + mult * (sb1.fArmor - fNeutral);
		buildingStatBoost.fVision = fNeutral + mult * (sb1.fVision - fNeutral);
		return buildingStatBoost;
	}

	public NetworkedBuildingStatboost GetStatboostForRPC()
	{
		return new NetworkedBuildingStatboost
		{
			eStatboostType = this.eStatboostType,
			fMaxHealth = this.fMaxHealth,
			fHealthRegen = this.fHealthRegen,
			fArmor = this.fArmor,
			fSpeed = this.fSpeed,
			fEfficiency = this.fEfficiency,
			fVision = this.fVision
		};
	}

	/// <summary>
	/// Compares the six stats as exact floats and ignores eStatboostType, so an additive and a
	/// multiplicative boost holding the same numbers count as equal.
	/// </summary>
	public bool Equals(BuildingStatBoost sb)
	{
		return this.fMaxHealth == sb.fMaxHealth && this.fHealthRegen == sb.fHealthRegen && this.fEfficiency == sb.fEfficiency && this.fSpeed == sb.fSpeed && this.fArmor == sb.fArmor && this.fVision == sb.fVision;
	}

	public void ResetStatboost(BuildingStatBoost.EStatboostType eType)
	{
		float fNeutral = (eType != BuildingStatBoost.EStatboostType.type_Additive) ? 1f : 0f;
		this.eStatboostType = eType;
		this.fArmor = fNeutral;
		this.fEfficiency = fNeutral;
		this.fHealthRegen = fNeutral;
		this.fMaxHealth = fNeutral;
		this.fSpeed = fNeutral;
		this.fVision = fNeutral;
	}

	/// <summary>
	/// True only when every stat still holds exactly the neutral value for this boost's type.
	/// </summary>
	public bool IsUnchanged()
	{
		BuildingStatBoost def = new BuildingStatBoost(this.eStatboostType);
		return this.Equals(def);
	}
}
