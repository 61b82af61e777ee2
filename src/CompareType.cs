/// <summary>
/// How a value is compared with a configured amount (current value on the left).
/// ECT_NONE never passes.
/// </summary>
public enum CompareType
{
    ECT_NONE,
    ECT_GreatherThen,
    ECT_SmallerThen,
    ECT_GreaterOrEqualto,
    ECT_SmallerOrEqualto,
}
