using UnityEngine;

/// <summary>
/// A trigger that lives on a scene object; level actions register with it to show their icons
/// there.
/// </summary>
public interface IComponentTrigger : ITrigger
{
    Component TriggeringComponent { get; }
}
