using UnityEngine;

/// <summary>
/// Has no members, so instances carry no state or behaviour.
/// </summary>
public class DialogManager 
{
}
