using System.Text;
using System.Xml;

/// <summary>
/// A list of stats that GenericStatboost can combine. Offsets have the neutral value 0 and factors
/// the neutral value 1; fOffset is that neutral value.
/// </summary>
public interface IStatboost<T>
{
    /// <summary>
    /// Sets every stat to fValue.
    /// </summary>
    void InitByValue(float fValue);

    /// <summary>
    /// Merges two lists that share the neutral value fOffset.
    /// </summary>
    T Add(T oValue, float fOffset);

    /// <summary>
    /// Scales every stat's distance from the neutral value fOffset by fValue.
    /// </summary>
    T Multiply(float fValue, float fOffset);

    /// <summary>
    /// Multiplies stat by stat.
    /// </summary>
    T Multiply(T fValue);

    /// <summary>
    /// Writes the stats as attributes of the current element.
    /// </summary>
    XmlWriter ParseStatlist(XmlWriter writer);

    /// <summary>
    /// Writes the stats as CSV lines at the given indent, padded to colums columns.
    /// </summary>
    void SerializeStatList(int indent, StringBuilder csv, int colums);
}
