using System;

/// <summary>
/// Marks a field or property that is written to and read from the entity settings file, under the
/// settings block named ClassTag.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public class SerializationTagAttribute : Attribute
{
    public string ClassTag { get; private set; }

    public SerializationTagAttribute(string classTag)
    {
        ClassTag = classTag;
    }
}
