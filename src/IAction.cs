using System.Collections.Generic;

/// <summary>
/// A level action. An action is also a trigger, so it can pass itself on to the actions it sets
/// off.
/// </summary>
public interface IAction : ITrigger
{
    void DoAction(ITrigger trigger, bool instantSequence);

    void Skip();

    List<TripwireError> CheckForErrors();
}
