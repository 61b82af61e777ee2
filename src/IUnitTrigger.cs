/// <summary>
/// A trigger that was set off by a unit, which it hands on to the actions it fires.
/// </summary>
public interface IUnitTrigger : ITrigger
{
    Entity_Unit TriggeringUnit { get; }
}
