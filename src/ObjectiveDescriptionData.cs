/*
 * Defines an objective asset holding display name and description text.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Objectives/Objective", fileName = "ObjectiveDesc", order = 1)]
public class ObjectiveDescriptionData : ScriptableObject
{
    public string sName;

    public string sDescription;
}
