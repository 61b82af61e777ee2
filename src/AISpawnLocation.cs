/*
 * Holds one AI build-grid cell: its world position, its validity and a bitmask of building types
 * designated there.
 */
using System;
using UnityEngine;

[Serializable]
public class AISpawnLocation : MonoBehaviour
{
    #region Fields
    [BitMask(typeof(ActionTypeBuilding))]
    [SerializeField] public ActionTypeBuilding BuildingType = default(ActionTypeBuilding);

    [SerializeField] public Vector3 Location = Vector3.zero;
    [SerializeField] public AIGeneralBuildLocations.PointValidity PointValidity = AIGeneralBuildLocations.PointValidity.PV_Valid;
    #endregion
    /// <summary>
    /// GenerateGrid creates cells through AddComponent and sets these fields afterwards, so grid
    /// cells do not get their values from this constructor.
    /// </summary>
    public AISpawnLocation(Vector3 location, AIGeneralBuildLocations.PointValidity validity = AIGeneralBuildLocations.PointValidity.PV_Valid)
    {
        Location = location;
        PointValidity = validity;
    }
}
