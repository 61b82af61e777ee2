/*
 * Holds three entity stats as a value type and combines them field by field: additive and scaled
 * stacking around an offset, per-field products, equality, and output to XML attributes or
 * indented CSV rows.
 */
using System.Globalization;
using System.Text;
using System.Xml;
using UnityEngine;

[System.Serializable]
public struct EntityStatList : IStatboost<EntityStatList>
{
    public float VisionRange;

    public float MovementSpeed;

    public float PowerGenerationSpeed;

    public EntityStatList(float fValue)
    {
        this.VisionRange = fValue;
        this.MovementSpeed = fValue;
        this.PowerGenerationSpeed = fValue;
    }

    /// <summary>
    /// Sets every field like the constructor does; called on a copy of the struct, it changes only
    /// that copy.
    /// </summary>
    public void InitByValue(float fValue)
    {
        this.VisionRange = fValue;
        this.MovementSpeed = fValue;
        this.PowerGenerationSpeed = fValue;
    }

    public static bool operator ==(EntityStatList sl1, EntityStatList sl2)
    {
        return sl1.VisionRange == sl2.VisionRange && sl1.MovementSpeed == sl2.MovementSpeed && sl1.PowerGenerationSpeed == sl2.PowerGenerationSpeed;
    }
    public static bool operator !=(EntityStatList sl1, EntityStatList sl2)
    {
        return sl1.VisionRange != sl2.VisionRange || sl1.MovementSpeed != sl2.MovementSpeed || sl1.PowerGenerationSpeed != sl2.PowerGenerationSpeed;
    }
    public override bool Equals(object obj)
    {
        // The type check runs before the cast, so any other boxed type returns false instead of
        // throwing.
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }

        return (EntityStatList)obj == this;
    }
    public override int GetHashCode()
    {
        return 0;
    }

    /// <summary>
    /// Sums each field and removes one offset, so values stored around a neutral offset stack: with
    /// offset 1, 1.2 and 1.1 give 1.3.
    /// </summary>
    public EntityStatList Add(EntityStatList oValue, float fOffset)
    {
        return new EntityStatList { VisionRange = VisionRange + oValue.VisionRange - fOffset, MovementSpeed = MovementSpeed + oValue.MovementSpeed - fOffset, PowerGenerationSpeed = PowerGenerationSpeed + oValue.PowerGenerationSpeed - fOffset};
    }

    /// <summary>
    /// Scales each field's distance from the offset: offset 1, factor 2 and a stat of 1.2 give 1 +
    /// 2 × 0.2 = 1.4; factor 0 returns the offset itself.
    /// </summary>
    public EntityStatList Multiply(float fValue, float fOffset)
    {
        return  new EntityStatList {
            VisionRange = fOffset + fValue * (VisionRange - fOffset),
            MovementSpeed = fOffset + fValue * (MovementSpeed - fOffset),
            PowerGenerationSpeed = fOffset + fValue * (PowerGenerationSpeed - fOffset)
        };               }

    /// <summary>
    /// Multiplies matching fields, e.g. 2 × 0.5 gives 1 for that stat.
    /// </summary>
    public EntityStatList Multiply(EntityStatList fValue)
    {
        return new EntityStatList { VisionRange = VisionRange * fValue.VisionRange, MovementSpeed = MovementSpeed * fValue.MovementSpeed, PowerGenerationSpeed = PowerGenerationSpeed * fValue.PowerGenerationSpeed};
    }

    /// <summary>
    /// Adds three attributes to the element the writer currently has open, and returns the same
    /// writer so calls can chain.
    /// </summary>
    public XmlWriter ParseStatlist(XmlWriter writer)
    {
        // The invariant culture keeps the decimal separator the same on every machine.
        writer.WriteAttributeString("fMovementSpeed", MovementSpeed.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("fVisionRange", VisionRange.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("fPowerGenerationSpeed", PowerGenerationSpeed.ToString(CultureInfo.InvariantCulture));
        return writer;
    }

    public void SerializeStatList(int indent, StringBuilder csv, int colums)
    {
        // Writes a header row with the type name at the given indent, then one name,value row per
        // stat one level deeper.
        csv.AppendLine(Utility.CreateCSVLine(indent, this.GetType().ToString(), colums));
        csv.AppendLine(Utility.CreateCSVLine(indent + 1, "fMovementSpeed," + MovementSpeed.ToString(CultureInfo.InvariantCulture), colums));
        csv.AppendLine(Utility.CreateCSVLine(indent + 1, "fVisionRange," + VisionRange.ToString(CultureInfo.InvariantCulture), colums));
        csv.AppendLine(Utility.CreateCSVLine(indent + 1, "fPowerGenerationSpeed," + PowerGenerationSpeed.ToString(CultureInfo.InvariantCulture), colums));
    }
}
