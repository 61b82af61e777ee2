/// <summary>
/// Declares an empty class with no fields, methods or shared state.
/// </summary>
public class AI_Combat_Actions
{
}
