/*
 * Spawns a player's starting base from a list of sub-markers. CreateBase walks the list in order
 * and spawns every non-villager marker, but spawns villager markers only up to the start villager
 * count. Build order registering on the owner is switched off while the spawning runs.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SettlementSpawnMarker : MonoBehaviour
{
    [Header("Spawnmarker collection")]
    public List<SettlementSubSpawnMarker> aSettlementSpawnTargets;
    [HideInInspector]
    public WarpartyPlayer oOwner;
    public int TeamId = -1;

    private int _startVillagerAmount = 2;

    public int StartVillagerAmount
    {
        get
        {
            return _startVillagerAmount;
        }
        set
        {
            _startVillagerAmount = value;
        }
    }

    public void CreateBase(WarpartyPlayer owner)
    {
		this.oOwner = owner;
        int VillagerCounter = 0;
        owner.ChangeAllowBuildOrderRegistering(false);
        foreach (SettlementSubSpawnMarker marker in this.aSettlementSpawnTargets)
        {
            if (marker != null)
            {
                if (marker.IsVillager)
                {
                    // Villagers are counted in list order, so with the default of 2 only the first
                    // two villager markers spawn and any later ones are skipped.
                    if (VillagerCounter < this._startVillagerAmount)
                    {
                        marker.DoSpawn(this.oOwner);
                        VillagerCounter++;
                    }
                }
                else
                {
                    marker.DoSpawn(this.oOwner);
                }
            }
        }
        owner.ChangeAllowBuildOrderRegistering(true);
    }

    private void CreateNewSpawnMarker(int index)
    {
        GameObject newMarkerObject = new GameObject("SettlementSubSpawnMarker" + index);
        newMarkerObject.transform.SetParent(this.transform);
        float randomDegree = UnityEngine.Random.Range(0.0f, 360.0f);
        // Places the new marker at a random angle on a circle of radius 3 around this object. For
        // example, 90 degrees gives local position (3, 0, 0).
        newMarkerObject.transform.localPosition = new Vector3(Mathf.Sin(Mathf.Deg2Rad * randomDegree), 0.0f, Mathf.Cos(Mathf.Deg2Rad * randomDegree)) * 3.0f;
        // This assigns into an existing slot, so index must already be within the list's range.
        aSettlementSpawnTargets[index] = newMarkerObject.AddComponent<SettlementSubSpawnMarker>();
    }
}
