using System;

/// <summary>
/// Marks a field that must be assigned; MelbeTia.NotNull.NotNullChecker reports the ones left null.
/// </summary>
[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
public class NotNullAttribute : Attribute
{
}
