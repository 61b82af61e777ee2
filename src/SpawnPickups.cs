/*
 * On Start, spawns a random number of weight-picked prefabs at random navmesh points around this
 * object, then destroys itself so it runs once. Each spawn keeps the prefab's own rotation plus a
 * random yaw.
 */
using Photon.Pun;
using UnityEngine;

public class SpawnPickups : MonoBehaviour
{
    [System.Serializable]
    public struct WeightedSpawnable
    {
        public GameObject oObject;
        public float fWeight;
    }
    public WeightedSpawnable[] aSpawnables;
    public int iMinNumberOfSpawnablesToSpawn;
    public int iMaxNumberOfSpawnablesToSpawn;
    public float fSpawnDistance = 2f;
    public float fNavmeshSampleRadius = 1f;
    public int iMaxAmountOfSamples = 5;

    #region Spawn Pickups
    void Start()
    {
        // The int overload excludes the maximum: 2 and 5 give 2, 3 or 4 spawns.
        int iSpawnablesToSpawn = Random.Range(iMinNumberOfSpawnablesToSpawn, iMaxNumberOfSpawnablesToSpawn);

        for (int i = 0; i < iSpawnablesToSpawn; i++)
        {
            SpawnRandomobject();
        }
            

        Destroy(gameObject);
    }

    void SpawnRandomobject()
    {
        Vector3 spawnPos = Utility.GenerateRandomPointOnNavmesh(transform.position, 0f, fSpawnDistance, 200, 2f);
        GameObject gameObject = PickRandomObject();
        
        if (gameObject != null)
        {
            // if we want to spawn in a random facing
            Quaternion _rRotationOffset = Quaternion.Euler(0f, Random.Range(0, 360), 0f);
            // BaseEntity is checked first, so a prefab with both it and a PhotonView goes through
            // CreateEntity. Other PhotonView prefabs use PUNInstantiate, and the rest a local
            // Instantiate.
            if (gameObject.GetComponent<BaseEntity>() != null)
                Utility.CreateEntity<BaseEntity>(
                    spawnPos, gameObject.transform.rotation * _rRotationOffset, gameObject.GetComponent<BaseEntity>(), null, null, false, true);
            else if (gameObject.GetComponent<PhotonView>())
                WarpartyPUNUtility.PUNInstantiate(gameObject, spawnPos, gameObject.transform.rotation* _rRotationOffset, 0, null);
            else
                GameObject.Instantiate(gameObject, spawnPos, gameObject.transform.rotation * _rRotationOffset);
        }
    }

    GameObject PickRandomObject()
    {
        float totalWeight = 0;
        foreach (WeightedSpawnable Spawnable in aSpawnables)
        {
            totalWeight += Spawnable.fWeight;
        }

        float _randomWeight = Random.Range(0, totalWeight);
        float _weight = 0;
        int _index = 0;

        GameObject _object = null;
        // Walks the entries until the running weight reaches the roll: weights 1 and 3 with a roll
        // of 2.5 pass 1 then 4 and return the second; a roll of 0 skips the loop and returns null.
        while (_weight < _randomWeight)
        {
            _object = aSpawnables[_index].oObject;
            _weight += aSpawnables[_index].fWeight;
            _index++;
        }

        return _object;
    }
    #endregion
}
