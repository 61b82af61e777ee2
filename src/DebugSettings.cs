/*
 * Inspector toggles for debug labels on entities and for console notifications, loaded by Data
 * from Data/DebugSettings, with every toggle on by default.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DebugSettings", menuName = "Data/DebugSettings", order = 1)]
public class DebugSettings : ScriptableObject
{

    [Header("Entity GUI")]
    public bool healthValuesVisible = true;
    public bool ownerNetIDVisible = true;

    [Header("Console Notifications")]
    public bool playerConnectionNotifications = true;
    public bool sceneManagementNotifications = true;
    public bool showEntitySpawnAndDestroyNotifications = true;
}
