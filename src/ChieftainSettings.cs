/*
 * Holds per-asset chieftain setup: the primary unit prefab, HUD portrait, constructable buildings,
 * base warparty size with its starting units, and a tracking range.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Chieftain Settings", menuName = "Data/Chieftain Settings", order = 1)]
public class ChieftainSettings : ScriptableObject {

    [Header("Spawnables for the player"), NotNull, Tooltip("The Unit to use as the primary chieftain unit")]
    public Entity_PlayerUnit oPrimaryUnitPrefab;    

    [Header("UI settings")]    
    public Sprite oChieftainHudPortrait;
    /// <summary>
    /// The buildings listed here are the ones offered to the chieftain's player, stored as
    /// rebuildable components.
    /// </summary>
    public List<EntityRebuildableComponent> aConstructableBuildings = new List<EntityRebuildableComponent>();

    [Header("Warparty settings")]
    public int iBaseWarpartySize = 8;
    public List<FactoryItem> aBaseAvailableUnits = new List<FactoryItem>();

    [Header("Tracking settings")]
    public float fTrackingRange = 35;
}
