/*
 * Stores and combines stat modifiers for units and buildings. Each stat-list struct holds a few
 * floats and offers the same operations: fill with one value, exact comparison, offset-aware
 * addition and scaling, per-field product, and output as XML attributes or CSV lines.
 * GenericStatboost<T> wraps one list with a boost type and entity filters. It picks a neutral
 * offset of 0 for additive boosts and 1 for any other type, and passes that offset into each
 * arithmetic call. Serializable settings structs hold the raw values per list, and
 * StatboostCollectionBase expands them into a StatboostCollection, which is a dictionary from
 * stat-list type to its wrapped boost.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using UnityEngine;

/// <summary>
/// Four defense floats that act as additive amounts or multiplicative factors, depending on the
/// wrapping GenericStatboost. The struct stores no boost type itself, so callers must pass the
/// neutral offset into Add and Multiply.
/// </summary>
[Serializable]
public struct DefenseStatList : IStatboost<DefenseStatList>
{
    public float HealthRegen;
    public float MaxHealth;
    public float Armor;
    public float AbsorbHealingAmount;

    #region Functionalities

    /// <summary>
    /// Sets every field to one value. 0 gives a neutral additive list and 1 a neutral
    /// multiplicative list, the same values InitByValue sets for ResetStatboost and IsUnchanged.
    /// </summary>
    public DefenseStatList(float fValue)
    {
        HealthRegen = fValue;
        MaxHealth = fValue;
        Armor = fValue;
        AbsorbHealingAmount = fValue;
    }

    /// <summary>
    /// Refills an existing value in place. Because this is a struct, it changes only the variable
    /// it is called on, so calling it on a copy leaves the source untouched.
    /// </summary>
    public void InitByValue(float fValue)
    {
        HealthRegen = fValue;
        MaxHealth = fValue;
        Armor = fValue;
        AbsorbHealingAmount = fValue;
    }

    /// <summary>
    /// Exact float comparison, field by field. Values that differ only by rounding count as
    /// different, and a NaN in any field makes the lists unequal.
    /// </summary>
    public static bool operator ==(DefenseStatList sl1, DefenseStatList sl2)
    {
        return sl1.HealthRegen == sl2.HealthRegen && sl1.MaxHealth == sl2.MaxHealth && sl1.Armor == sl2.Armor && sl1.AbsorbHealingAmount == sl2.AbsorbHealingAmount;
    }
    /// <summary>
    /// Written as the field-wise negation of ==, so the two operators never agree, NaN fields
    /// included (NaN != NaN is true).
    /// </summary>
    public static bool operator !=(DefenseStatList sl1, DefenseStatList sl2)
    {
        return sl1.HealthRegen != sl2.HealthRegen || sl1.MaxHealth != sl2.MaxHealth || sl1.Armor != sl2.Armor || sl1.AbsorbHealingAmount != sl2.AbsorbHealingAmount;
    }

    /// <summary>
    /// Requires the exact same runtime type, then unboxes and defers to ==. IsUnchanged and
    /// GenericStatboost&lt;T&gt;.Equals reach this method through a boxed argument.
    /// </summary>
    public override bool Equals(System.Object obj)
    {
        // If parameter is null return false.
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }

        return (DefenseStatList)obj == this;
    }

    /// <summary>
    /// Every value hashes to 0, so the hash never disagrees with the exact-equality operators.
    /// </summary>
    public override int GetHashCode()
    {
        return 0;
    }

    /// <summary>
    /// Sums field by field and subtracts the neutral offset once, so two boosts combine relative to
    /// neutral. Additive (offset 0): 2 + 3 = 5. Multiplicative (offset 1): 1.2 + 1.3 - 1 = 1.5, so
    /// +20% and +30% give +50% rather than the 1.56 a product would give.
    /// </summary>
    public DefenseStatList Add(DefenseStatList oValue, float fOffset)
    {
        return new DefenseStatList
        {
            HealthRegen = HealthRegen + oValue.HealthRegen - fOffset,
            Armor = Armor + oValue.Armor - fOffset,
            MaxHealth = MaxHealth + oValue.MaxHealth - fOffset,
            AbsorbHealingAmount = AbsorbHealingAmount + oValue.AbsorbHealingAmount - fOffset
        };
    }

    /// <summary>
    /// Scales each field's distance from the neutral offset. With offset 1 and factor 2, 1.2
    /// becomes 1 + 2 * 0.2 = 1.4. With offset 0 it is a plain product, 5 * 2 = 10. A factor of 0
    /// returns every field to the offset.
    /// </summary>
    public DefenseStatList Multiply(float fValue, float fOffset)
    {
        return new DefenseStatList
        {
            HealthRegen = fOffset + fValue * (HealthRegen - fOffset),
            Armor = fOffset + fValue * (Armor - fOffset),
            MaxHealth = fOffset + fValue * (MaxHealth - fOffset),
            AbsorbHealingAmount = fOffset + fValue * (AbsorbHealingAmount - fOffset)
        };
    }

    /// <summary>
    /// Plain per-field product with no offset, so factors 1.2 and 1.5 give 1.8. Unlike the other
    /// Multiply overload, it does not keep values relative to neutral.
    /// </summary>
    public DefenseStatList Multiply(DefenseStatList fValue)
    {
        return new DefenseStatList
        {
            HealthRegen = HealthRegen * fValue.HealthRegen,
            Armor = Armor * fValue.Armor,
            MaxHealth = MaxHealth * fValue.MaxHealth,
            AbsorbHealingAmount = AbsorbHealingAmount * fValue.AbsorbHealingAmount
        };
    }

    /// <summary>
    /// Adds attributes to the element the caller has already opened, so it must be called before
    /// that element's content or end is written. Values use the invariant culture, as the reader
    /// does. This attribute name has no "f" prefix, unlike the other three, and readers must match
    /// it exactly.
    /// </summary>
    public XmlWriter ParseStatlist(XmlWriter writer)
    {
        writer.WriteAttributeString("fHealthRegen", HealthRegen.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("fMaxHealth", MaxHealth.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("fArmor", Armor.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("AbsorbHealingAmount", AbsorbHealingAmount.ToString(CultureInfo.InvariantCulture));

        return writer;
    }

    /// <summary>
    /// Writes one header line with the type name at indent, then one "name,value" line per field at
    /// indent + 1. Values are formatted with the invariant culture, so the decimal separator is
    /// always a point.
    /// </summary>
    public void SerializeStatList(int indent, StringBuilder csv, int colums)
    {
        // The header uses the full type name from Type.ToString, which includes any namespace.
        csv.AppendLine(Utility.CreateCSVLine(indent, typeof(DefenseStatList).ToString(), colums));

        csv.AppendLine(Utility.CreateCSVLine(indent + 1, "fHealthRegen," + HealthRegen.ToString(CultureInfo.InvariantCulture), colums));
        csv.AppendLine(Utility.CreateCSVLine(indent + 1, "fMaxHealth," + MaxHealth.ToString(CultureInfo.InvariantCulture), colums));
        csv.AppendLine(Utility.CreateCSVLine(indent + 1, "fArmor," + Armor.ToString(CultureInfo.InvariantCulture), colums));
        csv.AppendLine(Utility.CreateCSVLine(indent + 1, "AbsorbHealingAmount," + AbsorbHealingAmount.ToString(CultureInfo.InvariantCulture), colums));
    }

    #endregion
}

/// <summary>
/// Five attack floats with the same operations and offset rules as DefenseStatList. A new field
/// takes part in comparison, arithmetic and output only if it is added to ==, !=, Add, both
/// Multiply overloads and both writers.
/// </summary>
[Serializable]
public struct AttackStatList : IStatboost<AttackStatList>
{
    public float Speed;
    public float Damage;
    public float Range;
    public float ArmorPen;
    public float Lifesteal;

    #region Functionalities

    public AttackStatList(float fValue)
    {
        Speed = fValue;
        Damage = fValue;
        Range = fValue;
        ArmorPen = fValue;
        Lifesteal = fValue;
    }

    public void InitByValue(float fValue)
    {
        Speed = fValue;
        Damage = fValue;
        Range = fValue;
        ArmorPen = fValue;
        Lifesteal = fValue;
    }

    public static bool operator ==(AttackStatList sl1, AttackStatList sl2)
    {
        return sl1.Speed == sl2.Speed && sl1.Damage == sl2.Damage && sl1.Range == sl2.Range && sl1.ArmorPen == sl2.ArmorPen && sl1.Lifesteal == sl2.Lifesteal;
    }
    public static bool operator !=(AttackStatList sl1, AttackStatList sl2)
    {
        return sl1.Speed != sl2.Speed || sl1.Damage != sl2.Damage || sl1.Range != sl2.Range || sl1.ArmorPen != sl2.ArmorPen || sl1.Lifesteal != sl2.Lifesteal;
    }

    public override bool Equals(System.Object obj)
    {
        // If parameter is null return false.
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }

        return (AttackStatList)obj == this;
    }

    public override int GetHashCode()
    {
        return 0;
    }

    public AttackStatList Add(AttackStatList oValue, float fOffset)
    {
        return new AttackStatList
        {
            Speed = Speed + oValue.Speed - fOffset,
            Damage = Damage + oValue.Damage - fOffset,
            Range = Range + oValue.Range - fOffset,
            ArmorPen = ArmorPen + oValue.ArmorPen - fOffset,
            Lifesteal = Lifesteal + oValue.Lifesteal - fOffset
        };
    }

    /// <summary>
    /// Same offset rule as the other lists: Speed 1.25 scaled by 2 with offset 1 gives 1 + 2 * 0.25
    /// = 1.5.
    /// </summary>
    public AttackStatList Multiply(float fValue, float fOffset)
    {
        return new AttackStatList
        {
            Speed = fOffset + fValue * (Speed - fOffset),
            Damage = fOffset + fValue * (Damage - fOffset),
            Range = fOffset + fValue * (Range - fOffset),
            ArmorPen = fOffset + fValue * (ArmorPen - fOffset),
            Lifesteal = fOffset + fValue * (Lifesteal - fOffset)
        };
    }

    public AttackStatList Multiply(AttackStatList fValue)
    {
        return new AttackStatList
        {
            Speed = Speed * fValue.Speed,
            Damage = Damage * fValue.Damage,
            Range = Range * fValue.Range,
            ArmorPen = ArmorPen * fValue.ArmorPen,
            Lifesteal = Lifesteal * fValue.Lifesteal
        };
    }

    /// <summary>
    /// Writes into the element that is currently open. The values are formatted with the invariant
    /// culture.
    /// </summary>
    public XmlWriter ParseStatlist(XmlWriter writer)
    {
        // Attribute names are the field names with an f prefix and match the CSV keys that
        // SerializeStatList writes.
        writer.WriteAttributeString("fSpeed", Speed.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("fDamage", Damage.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("fRange", Range.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("fArmorPen", ArmorPen.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("fLifesteal", Lifesteal.ToString(CultureInfo.InvariantCulture));

        return writer;
    }

    public void SerializeStatList(int indent, StringBuilder csv, int colums)
    {
        // Same layout as the other lists: a header at indent, then one name,value line per field
        // at indent + 1.
        csv.AppendLine(Utility.CreateCSVLine(indent, typeof(AttackStatList).ToString(), colums));

        csv.AppendLine(Utility.CreateCSVLine(indent + 1, "fSpeed," + Speed.ToString(CultureInfo.InvariantCulture), colums));
        csv.AppendLine(Utility.CreateCSVLine(indent + 1, "fDamage," + Damage.ToString(CultureInfo.InvariantCulture), colums));
        csv.AppendLine(Utility.CreateCSVLine(indent + 1, "fRange," + Range.ToString(CultureInfo.InvariantCulture), colums));
        csv.AppendLine(Utility.CreateCSVLine(indent + 1, "fArmorPen," + ArmorPen.ToString(CultureInfo.InvariantCulture), colums));
        csv.AppendLine(Utility.CreateCSVLine(indent + 1, "fLifesteal," + Lifesteal.ToString(CultureInfo.InvariantCulture), colums));
    }

    #endregion
}

/// <summary>
/// Six interaction floats. Range here is separate from AttackStatList.Range, yet both write the
/// attribute name fRange, so in XML they are told apart only by the enclosing element that
/// GenericStatboost&lt;T&gt;.ParseStatlist opens.
/// </summary>
[Serializable]
public struct InteractionStatList : IStatboost<InteractionStatList>
{
    public float FoodGatherSpeed;
    public float CrystalGatherSpeed;
    public float Power;
    public float Range;
    public float MaxResources;
    public float GonCatalystEffect;

    #region Functionalities

    public InteractionStatList(float fValue)
    {
        FoodGatherSpeed = fValue;
        CrystalGatherSpeed = fValue;
        Power = fValue;
        Range = fValue;
        MaxResources = fValue;
        GonCatalystEffect = fValue;
    }

    public void InitByValue(float fValue)
    {
        FoodGatherSpeed = fValue;
        CrystalGatherSpeed = fValue;
        Power = fValue;
        Range = fValue;
        MaxResources = fValue;
        GonCatalystEffect = fValue;
    }

    public static bool operator ==(InteractionStatList sl1, InteractionStatList sl2)
    {
        return sl1.FoodGatherSpeed == sl2.FoodGatherSpeed && sl1.CrystalGatherSpeed == sl2.CrystalGatherSpeed && sl1.Power == sl2.Power && sl1.Range == sl2.Range && sl1.MaxResources == sl2.MaxResources && sl1.GonCatalystEffect == sl2.GonCatalystEffect;
    }
    public static bool operator !=(InteractionStatList sl1, InteractionStatList sl2)
    {
        return sl1.FoodGatherSpeed != sl2.FoodGatherSpeed || sl1.CrystalGatherSpeed != sl2.CrystalGatherSpeed || sl1.Power != sl2.Power || sl1.Range != sl2.Range || sl1.MaxResources != sl2.MaxResources || sl1.GonCatalystEffect != sl2.GonCatalystEffect;
    }

    public override bool Equals(System.Object obj)
    {
        // If parameter is null return false.
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }

        return (InteractionStatList)obj == this;
    }

    public override int GetHashCode()
    {
        return 0;
    }

    public InteractionStatList Add(InteractionStatList oValue, float fOffset)
    {
        return new InteractionStatList
        {
            FoodGatherSpeed = FoodGatherSpeed + oValue.FoodGatherSpeed - fOffset,
            CrystalGatherSpeed = CrystalGatherSpeed + oValue.CrystalGatherSpeed - fOffset,
            Power = Power + oValue.Power - fOffset,
            Range = Range + oValue.Range - fOffset,
            MaxResources = MaxResources + oValue.MaxResources - fOffset,
            GonCatalystEffect = GonCatalystEffect + oValue.GonCatalystEffect - fOffset
        };
    }

    public InteractionStatList Multiply(float fValue, float fOffset)
    {
        return new InteractionStatList
        {
            FoodGatherSpeed = fOffset + fValue * (FoodGatherSpeed - fOffset),
            CrystalGatherSpeed = fOffset + fValue * (CrystalGatherSpeed - fOffset),
            Power = fOffset + fValue * (Power - fOffset),
            Range = fOffset + fValue * (Range - fOffset),
            MaxResources = fOffset + fValue * (MaxResources - fOffset),
            GonCatalystEffect = fOffset + fValue * (GonCatalystEffect - fOffset)
        };
    }

    public InteractionStatList Multiply(InteractionStatList fValue)
    {
        return new InteractionStatList
        {
            FoodGatherSpeed = FoodGatherSpeed * fValue.FoodGatherSpeed,
            CrystalGatherSpeed = CrystalGatherSpeed * fValue.CrystalGatherSpeed,
            Power = Power * fValue.Power,
            Range = Range * fValue.Range,
            MaxResources = MaxResources * fValue.MaxResources,
            GonCatalystEffect = GonCatalystEffect * fValue.GonCatalystEffect
        };
    }

    /// <summary>
    /// Writes six attributes into the element that is currently open. XmlWriter rejects attributes
    /// once that element has content, so this must run right after its start tag.
    /// </summary>
    public XmlWriter ParseStatlist(XmlWriter writer)
    {
        writer.WriteAttributeString("fFoodGatherSpeed", FoodGatherSpeed.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("fCrystalGatherSpeed", CrystalGatherSpeed.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("fPower", Power.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("fRange", Range.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("fMaxResources", MaxResources.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("fGonCatalystEffect", GonCatalystEffect.ToString(CultureInfo.InvariantCulture));

        return writer;
    }

    public void SerializeStatList(int indent, StringBuilder csv, int colums)
    {
        csv.AppendLine(Utility.CreateCSVLine(indent, typeof(InteractionStatList).ToString(), colums));

        csv.AppendLine(Utility.CreateCSVLine(indent + 1, "fFoodGatherSpeed," + FoodGatherSpeed.ToString(CultureInfo.InvariantCulture), colums));
        csv.AppendLine(Utility.CreateCSVLine(indent + 1, "fCrystalGatherSpeed," + CrystalGatherSpeed.ToString(CultureInfo.InvariantCulture), colums));
        csv.AppendLine(Utility.CreateCSVLine(indent + 1, "fPower," + Power.ToString(CultureInfo.InvariantCulture), colums));
        csv.AppendLine(Utility.CreateCSVLine(indent + 1, "fRange," + Range.ToString(CultureInfo.InvariantCulture), colums));
        csv.AppendLine(Utility.CreateCSVLine(indent + 1, "fMaxResources," + MaxResources.ToString(CultureInfo.InvariantCulture), colums));
        csv.AppendLine(Utility.CreateCSVLine(indent + 1, "fGonCatalystEffect," + GonCatalystEffect.ToString(CultureInfo.InvariantCulture), colums));
    }

    #endregion
}

/// <summary>
/// Two energy floats using the same offset-aware arithmetic. For a multiplicative MaxEnergy of 1.1
/// scaled by 3, Multiply gives 1 + 3 * 0.1 = 1.3.
/// </summary>
[Serializable]
public struct EnergyStatList : IStatboost<EnergyStatList>
{
    public float MaxEnergy;
    public float EnergyRegen;

    #region Functionalities

    public EnergyStatList(float fValue)
    {
        MaxEnergy = fValue;
        EnergyRegen = fValue;
    }

    public void InitByValue(float fValue)
    {
        MaxEnergy = fValue;
        EnergyRegen = fValue;
    }

    public static bool operator ==(EnergyStatList sl1, EnergyStatList sl2)
    {
        return sl1.MaxEnergy == sl2.MaxEnergy && sl1.EnergyRegen == sl2.EnergyRegen;
    }
    public static bool operator !=(EnergyStatList sl1, EnergyStatList sl2)
    {
        return sl1.MaxEnergy != sl2.MaxEnergy || sl1.EnergyRegen != sl2.EnergyRegen;
    }

    public override bool Equals(System.Object obj)
    {
        // If parameter is null return false.
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }

        return (EnergyStatList)obj == this;
    }

    public override int GetHashCode()
    {
        return 0;
    }

    public EnergyStatList Add(EnergyStatList oValue, float fOffset)
    {
        return new EnergyStatList
        {
            MaxEnergy = MaxEnergy + oValue.MaxEnergy - fOffset,
            EnergyRegen = EnergyRegen + oValue.EnergyRegen - fOffset
        };
    }

    public EnergyStatList Multiply(float fValue, float fOffset)
    {
        return new EnergyStatList
        {
            MaxEnergy = fOffset + fValue * (MaxEnergy - fOffset),
            EnergyRegen = fOffset + fValue * (EnergyRegen - fOffset)
        };
    }

    /// <summary>
    /// Per-field product with no offset: factors 1.2 and 0.5 give 0.6.
    /// </summary>
    public EnergyStatList Multiply(EnergyStatList fValue)
    {
        return new EnergyStatList
        {
            MaxEnergy = MaxEnergy * fValue.MaxEnergy,
            EnergyRegen = EnergyRegen * fValue.EnergyRegen
        };
    }

    public XmlWriter ParseStatlist(XmlWriter writer)
    {
        writer.WriteAttributeString("fMaxEnergy", MaxEnergy.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("fEnergyRegen", EnergyRegen.ToString(CultureInfo.InvariantCulture));

        return writer;
    }

    public void SerializeStatList(int indent, StringBuilder csv, int colums)
    {
        csv.AppendLine(Utility.CreateCSVLine(indent, typeof(EnergyStatList).ToString(), colums));
        csv.AppendLine(Utility.CreateCSVLine(indent + 1, "fMaxEnergy," + MaxEnergy.ToString(CultureInfo.InvariantCulture), colums));
        csv.AppendLine(Utility.CreateCSVLine(indent + 1, "fEnergyRegen," + EnergyRegen.ToString(CultureInfo.InvariantCulture), colums));
    }

    #endregion
}

/// <summary>
/// Two efficiency floats combined like every other list, with no clamping. Additive CostReduction
/// boosts of 0.1 and 0.2 give 0.3 through Add.
/// </summary>
[Serializable]
public struct EfficiencyStatList : IStatboost<EfficiencyStatList>
{
    public float CostReduction;
    public float RechargeSpeed;

    #region Functionalities

    public EfficiencyStatList(float fValue)
    {
        CostReduction = fValue;
        RechargeSpeed = fValue;
    }

    public void InitByValue(float fValue)
    {
        CostReduction = fValue;
        RechargeSpeed = fValue;
    }

    public static bool operator ==(EfficiencyStatList sl1, EfficiencyStatList sl2)
    {
        return sl1.CostReduction == sl2.CostReduction && sl1.RechargeSpeed == sl2.RechargeSpeed;
    }
    public static bool operator !=(EfficiencyStatList sl1, EfficiencyStatList sl2)
    {
        return sl1.CostReduction != sl2.CostReduction || sl1.RechargeSpeed != sl2.RechargeSpeed;
    }

    public override bool Equals(System.Object obj)
    {
        // If parameter is null return false.
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }

        return (EfficiencyStatList)obj == this;
    }

    public override int GetHashCode()
    {
        return 0;
    }

    public EfficiencyStatList Add(EfficiencyStatList oValue, float fOffset)
    {
        return new EfficiencyStatList
        {
            CostReduction = CostReduction + oValue.CostReduction - fOffset,
            RechargeSpeed = RechargeSpeed + oValue.RechargeSpeed - fOffset,
        };
    }

    public EfficiencyStatList Multiply(float fValue, float fOffset)
    {
        return new EfficiencyStatList
        {
            CostReduction = fOffset + fValue * (CostReduction - fOffset),
            RechargeSpeed = fOffset + fValue * (RechargeSpeed - fOffset)
        };
    }

    public EfficiencyStatList Multiply(EfficiencyStatList fValue)
    {
        return new EfficiencyStatList
        {
            CostReduction = CostReduction * fValue.CostReduction,
            RechargeSpeed = RechargeSpeed * fValue.RechargeSpeed
        };
    }

    public XmlWriter ParseStatlist(XmlWriter writer)
    {
        writer.WriteAttributeString("fCostReduction", CostReduction.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("fRechargeSpeed", RechargeSpeed.ToString(CultureInfo.InvariantCulture));

        return writer;
    }

    public void SerializeStatList(int indent, StringBuilder csv, int colums)
    {
        csv.AppendLine(Utility.CreateCSVLine(indent, typeof(EfficiencyStatList).ToString(), colums));
        csv.AppendLine(Utility.CreateCSVLine(indent + 1, "fCostReduction," + CostReduction.ToString(CultureInfo.InvariantCulture), colums));
        csv.AppendLine(Utility.CreateCSVLine(indent + 1, "fRechargeSpeed," + RechargeSpeed.ToString(CultureInfo.InvariantCulture), colums));
    }

    #endregion
}

/// <summary>
/// Non-generic base that lets boosts over different stat lists share one dictionary. Its defaults
/// describe a boost with no stats: stat type object, always unchanged, and no XML or CSV output.
/// </summary>
[Serializable]
public class GenericStatboost
{
    [BitMask(typeof(UnitEntityType))]
    public UnitEntityType UnitEntityType;

    [BitMask(typeof(BuildingEntityType))]
    public BuildingEntityType BuildingEntityType;

    [BitMask(typeof(EDamageableCategory))]
    public EDamageableCategory DamageCategory;

    /// <summary>
    /// Chooses the neutral offset for every operation in GenericStatboost&lt;T&gt;: type_Additive
    /// means 0, and any other value means 1.
    /// </summary>
    public EStatboostType StatboostType;

    public GenericStatboost()
    {
    }

    public virtual Type GetStatType()
    {
        return typeof(object);
    }

    /// <summary>
    /// The base holds no stats, so it reports unchanged.
    /// </summary>
    public virtual bool IsUnchanged()
    {
        return true;
    }

    public virtual XmlWriter ParseStatlist(XmlWriter writer)
    {
        return writer;
    }

    public virtual void SerializeStatboost(int indent, StringBuilder csv, int columns)
    {
    }
}

/// <summary>
/// The constraint asks only for IStatboost&lt;T&gt; and a parameterless constructor; IsUnchanged
/// uses that constructor to build a neutral list.
/// </summary>
[Serializable]
public class GenericStatboost<T> : GenericStatboost where T : IStatboost<T>, new()
{
    /// <summary>
    /// A public field rather than a property, so ResetStatboost's InitByValue call mutates the
    /// stored list, not a copy, when T is a struct.
    /// </summary>
    public T Statlist;

    /// <summary>
    /// Starts neutral, with every stat at 0 for additive boosts and 1 otherwise; the entity filters
    /// stay at their defaults.
    /// </summary>
    public GenericStatboost(EStatboostType eType)
    {
        ResetStatboost(eType);
    }

    /// <summary>
    /// Takes the list as given and leaves the filters at their defaults; both operators build their
    /// results through this constructor.
    /// </summary>
    public GenericStatboost(EStatboostType eType, T newStatlists)
    {
        StatboostType = eType;
        Statlist = newStatlists;
    }

    public GenericStatboost(EStatboostType eType, T newStatlists, UnitEntityType unitType, BuildingEntityType buildingType)
    {
        StatboostType = eType;
        UnitEntityType = unitType;
        BuildingEntityType = buildingType;
        Statlist = newStatlists;
    }

    public GenericStatboost(EStatboostType eType, T newStatlists, UnitEntityType unitType, BuildingEntityType buildingType, EDamageableCategory damageCategory)
    {
        StatboostType = eType;
        UnitEntityType = unitType;
        BuildingEntityType = buildingType;
        DamageCategory = damageCategory;
        Statlist = newStatlists;
    }

    #region Functionalities

    /// <summary>
    /// Choosing 0 for additive and 1 for everything else makes the list an identity for Add and for
    /// the offset-based Multiply.
    /// </summary>
    public void ResetStatboost(EStatboostType eType)
    {
        StatboostType = eType;
        Statlist.InitByValue((StatboostType == EStatboostType.type_Additive) ? 0 : 1);
    }

    /// <summary>
    /// Builds a fresh neutral list with the same 0-or-1 rule and compares exactly. A multiplicative
    /// value that drifts to 1.0000001 through float arithmetic therefore counts as changed.
    /// </summary>
    public override bool IsUnchanged()
    {
        T neutralStat = new T();
        neutralStat.InitByValue((StatboostType == EStatboostType.type_Additive) ? 0 : 1);
        return Statlist.Equals(neutralStat);
    }
    
    /// <summary>
    /// Takes the boost type and the neutral offset from sb1 only, and the result carries neither
    /// operand's filters. Example with type_Additive: Damage 5 plus Damage 3 gives 8.
    /// </summary>
    public static GenericStatboost<T> operator+(GenericStatboost<T> sb1, GenericStatboost<T> sb2)
    {
        return new GenericStatboost<T>(sb1.StatboostType, sb1.Statlist.Add(sb2.Statlist, (sb1.StatboostType == EStatboostType.type_Additive) ? 0 : 1));
    }
    
    /// <summary>
    /// Scales the boost's deviation from neutral: a multiplicative 1.5 times 0.5 yields 1.25, and
    /// times 0 yields the neutral 1. Filters are not copied to the result.
    /// </summary>
    public static GenericStatboost<T> operator*(GenericStatboost<T> sb1, float mult)
    {
        return new GenericStatboost<T>(sb1.StatboostType, sb1.Statlist.Multiply(mult, (sb1.StatboostType == EStatboostType.type_Additive) ? 0 : 1));
    }

    /// <summary>
    /// Compares only the stat values. Boost type and filters are ignored, so two boosts of
    /// different types with equal lists count as equal.
    /// </summary>
    public bool Equals(GenericStatboost<T> sb)
    {
        return sb.Statlist.Equals(Statlist);
    }
    
    #endregion

    #region Serialization

    /// <summary>
    /// Reports T, so code holding only the base type can learn which stat list is wrapped.
    /// </summary>
    public override Type GetStatType()
    {
        return typeof(T);
    }

    /// <summary>
    /// Opens an element named by T's full type name, lets the list write its attributes into it,
    /// then closes it. The attributes must come between these two calls.
    /// </summary>
    public override XmlWriter ParseStatlist(XmlWriter writer)
    {
        writer.WriteStartElement(typeof(T).ToString());
        writer = Statlist.ParseStatlist(writer);
        writer.WriteEndElement();
        return writer;
    }

    /// <summary>
    /// Writes only the stat list; the boost type and filters do not appear in the CSV.
    /// </summary>
    public override void SerializeStatboost(int indent, StringBuilder csv, int columns)
    {
        Statlist.SerializeStatList(indent, csv, columns);
    }

    #endregion
}

/// <summary>
/// Serializable settings for one attack boost. GetFullStatboost builds a new class instance on each
/// call, and the list struct is copied into it, so edits to the result do not flow back here.
/// </summary>
[Serializable]
public struct SGenericStatboostBaseAttack
{
    [BitMask(typeof(UnitEntityType))]
    public UnitEntityType UnitType;

    [BitMask(typeof(BuildingEntityType))]
    public BuildingEntityType buildingType;

    [BitMask(typeof(EDamageableCategory))]
    public EDamageableCategory DamageCategory;
    public EStatboostType StatboostType;
    public AttackStatList Statlist;

    public GenericStatboost<AttackStatList> GetFullStatboost()
    {
        return new GenericStatboost<AttackStatList>(StatboostType, Statlist, UnitType, buildingType);
    }
}

[Serializable]
public struct SGenericStatboostBaseEnergy
{
    [BitMask(typeof(UnitEntityType))]
    public UnitEntityType UnitType;

    [BitMask(typeof(BuildingEntityType))]
    public BuildingEntityType buildingType;

    [BitMask(typeof(EDamageableCategory))]
    public EDamageableCategory DamageCategory;
    public EStatboostType StatboostType;
    public EnergyStatList Statlist;

    public GenericStatboost<EnergyStatList> GetFullStatboost()
    {
        return new GenericStatboost<EnergyStatList>(StatboostType, Statlist, UnitType, buildingType);
    }
}

/// <summary>
/// Same shape as the other settings structs, but for the entity stat list.
/// </summary>
[Serializable]
public struct SGenericStatboostBaseEntity
{
    [BitMask(typeof(UnitEntityType))]
    public UnitEntityType UnitType;

    [BitMask(typeof(BuildingEntityType))]
    public BuildingEntityType buildingType;

    [BitMask(typeof(EDamageableCategory))]
    public EDamageableCategory DamageCategory;
    public EStatboostType StatboostType;
    public EntityStatList Statlist;

    public GenericStatboost<EntityStatList> GetFullStatboost()
    {
        return new GenericStatboost<EntityStatList>(StatboostType, Statlist, UnitType, buildingType);
    }
}

[Serializable]
public struct SGenericStatboostBaseInteraction
{
    [BitMask(typeof(UnitEntityType))]
    public UnitEntityType UnitType;

    [BitMask(typeof(BuildingEntityType))]
    public BuildingEntityType buildingType;

    [BitMask(typeof(EDamageableCategory))]
    public EDamageableCategory DamageCategory;
    public EStatboostType StatboostType;
    public InteractionStatList Statlist;

    public GenericStatboost<InteractionStatList> GetFullStatboost()
    {
        return new GenericStatboost<InteractionStatList>(StatboostType, Statlist, UnitType, buildingType);
    }
}

[Serializable]
public struct SGenericStatboostBaseEfficiency
{
    [BitMask(typeof(UnitEntityType))]
    public UnitEntityType UnitType;

    [BitMask(typeof(BuildingEntityType))]
    public BuildingEntityType buildingType;

    [BitMask(typeof(EDamageableCategory))]
    public EDamageableCategory DamageCategory;
    public EStatboostType StatboostType;
    public EfficiencyStatList Statlist;

    public GenericStatboost<EfficiencyStatList> GetFullStatboost()
    {
        return new GenericStatboost<EfficiencyStatList>(StatboostType, Statlist, UnitType, buildingType);
    }
}

[Serializable]
public struct SGenericStatboostBaseDefense
{
    [BitMask(typeof(UnitEntityType))]
    public UnitEntityType UnitType;

    [BitMask(typeof(BuildingEntityType))]
    public BuildingEntityType buildingType;

    [BitMask(typeof(EDamageableCategory))]
    public EDamageableCategory DamageCategory;
    public EStatboostType StatboostType;
    public DefenseStatList Statlist;

    public GenericStatboost<DefenseStatList> GetFullStatboost()
    {
        return new GenericStatboost<DefenseStatList>(StatboostType, Statlist, UnitType, buildingType);
    }
}

/// <summary>
/// Serializable root of one boost set: an ID string plus one settings struct per stat list,
/// expanded by GetFullCollection.
/// </summary>
[Serializable]
public struct StatboostCollectionBase
{
    //Rules
    public string sUniqueID;

    //Statboosts
    public SGenericStatboostBaseEntity EntityStatboost;
    public SGenericStatboostBaseAttack AttackStatboost;
    public SGenericStatboostBaseInteraction InteractionStatboost;
    public SGenericStatboostBaseEnergy EnergyStatboost;
    public SGenericStatboostBaseEfficiency EfficiencyStatboost;
    public SGenericStatboostBaseDefense DefenseStatboost;

    /// <summary>
    /// Each call builds a new collection with fresh boost objects, so edits to one collection
    /// affect neither another collection nor this struct.
    /// </summary>
    public StatboostCollection GetFullCollection()
    {
        return new StatboostCollection(this);
    }
}

/// <summary>
/// Runtime form of a boost set, keyed by stat-list type so callers can fetch a typed boost with
/// GetStatboost&lt;T&gt;.
/// </summary>
public class StatboostCollection
{
    public Dictionary<Type, GenericStatboost> dicStatboost;

    /// <summary>
    /// Fills exactly six keys, one per stat list; any other T passed to GetStatboost finds no
    /// entry.
    /// </summary>
    public StatboostCollection(StatboostCollectionBase sbcbase)
    {
        dicStatboost = new Dictionary<Type, GenericStatboost>();
        dicStatboost[typeof(EntityStatList)] = sbcbase.EntityStatboost.GetFullStatboost();
        dicStatboost[typeof(AttackStatList)] = sbcbase.AttackStatboost.GetFullStatboost();
        dicStatboost[typeof(InteractionStatList)] = sbcbase.InteractionStatboost.GetFullStatboost();
        dicStatboost[typeof(EnergyStatList)] = sbcbase.EnergyStatboost.GetFullStatboost();
        dicStatboost[typeof(EfficiencyStatList)] = sbcbase.EfficiencyStatboost.GetFullStatboost();
        dicStatboost[typeof(DefenseStatList)] = sbcbase.DefenseStatboost.GetFullStatboost();
    }

    #region Functionalities
    
    /// <summary>
    /// The indexer throws KeyNotFoundException for a type with no entry. The as cast yields null if
    /// the stored value is not a GenericStatboost&lt;T&gt;, which SetStatboost's typed key keeps
    /// from happening.
    /// </summary>
    public GenericStatboost<T> GetStatboost<T>() where T: IStatboost<T>, new()
    {
        return (dicStatboost[typeof(T)] as GenericStatboost<T>);
    }

    /// <summary>
    /// Keys the entry by T itself, so the stored value always matches what GetStatboost&lt;T&gt;
    /// casts to. It replaces any existing boost for that list.
    /// </summary>
    public void SetStatboost<T>(GenericStatboost<T> sb) where T : IStatboost<T>, new()
    {
        dicStatboost[typeof(T)] = sb;
    }

    #endregion
}
