/*
 * Spawns the scene's map entity spawners, either all at once or in two coroutine passes split by
 * whether the spawned prefab is a berry bush or crystal resource. The coroutines spawn in batches
 * and yield on a Photon flush after each batch. Both coroutines share one static counter, and each
 * resets it before its final flush. Shrine protectors are set after spawning in
 * SpawnAllMapEntities and SpawnAllNonResources.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MapEntityCollector : MonoBehaviour
{
    [SerializeField]
    private MapEntitySpawner[] _mapEntities;

    /// <summary>
    /// The check uses &gt;, so a flush happens on every sixth spawn: counts 1 to 5 pass, and the
    /// sixth spawn makes the count 6, which is above 5 and resets it to 0.
    /// </summary>
    const int RESOURCES_SPAWNED_PER_BATCH = 5;
    const float BATCH_INTERVAL = 0.5f;
    /// <summary>
    /// Static, so all collectors and both coroutines advance the same count.
    /// </summary>
    static int resourceSpawnIntervalCounter = 0;

    public void SpawnAllMapEntities()
    {
        FindAllMapEntities();
        foreach (MapEntitySpawner mapEntity in _mapEntities)
        {
            mapEntity.DoSpawn();
        }
        ShrineCaptureLogic[] shrines = FindObjectsOfType<ShrineCaptureLogic>();
        foreach (ShrineCaptureLogic shrine in shrines)
        {
            shrine.SetShrineProtectors();
        }
    }
    /// <summary>
    /// Doesn't search the scene, so _mapEntities must already be filled by serialization or an
    /// earlier FindAllMapEntities call. The closing flush sends the last partial batch.
    /// </summary>
    public IEnumerator SpawnAllResources()
    {
        foreach (MapEntitySpawner mapEntity in _mapEntities)
        {
            if (mapEntity.IsResource())
            {
                mapEntity.DoSpawn();
                resourceSpawnIntervalCounter++;
                if (resourceSpawnIntervalCounter > RESOURCES_SPAWNED_PER_BATCH)
                {
                    resourceSpawnIntervalCounter = 0;
                    yield return WarpartyPUNManager.FlushPhoton(BATCH_INTERVAL);
                }
            }
        }
        resourceSpawnIntervalCounter = 0;
        yield return WarpartyPUNManager.FlushPhoton(BATCH_INTERVAL);
    }

    public IEnumerator SpawnAllNonResources()
    {
        foreach (MapEntitySpawner mapEntity in _mapEntities)
        {
            if (!mapEntity.IsResource())
            {
                mapEntity.DoSpawn();
                resourceSpawnIntervalCounter++;
                if (resourceSpawnIntervalCounter > RESOURCES_SPAWNED_PER_BATCH)
                {
                    resourceSpawnIntervalCounter = 0;
                    yield return WarpartyPUNManager.FlushPhoton(BATCH_INTERVAL);
                }
            }
        }

        // Runs after the spawn loop, so shrine protectors are set once the non-resource entities
        // exist; null entries are skipped.
        ShrineCaptureLogic[] shrines = FindObjectsOfType<ShrineCaptureLogic>();
        foreach (ShrineCaptureLogic shrine in shrines)
        {
            if (shrine == null)
                continue;
            shrine.SetShrineProtectors();
        }

        resourceSpawnIntervalCounter = 0;
        yield return WarpartyPUNManager.FlushPhoton(BATCH_INTERVAL);
    }

    public void FindAllMapEntities()
    {
        // Replaces the serialized array with every active MapEntitySpawner in the loaded scenes.
        _mapEntities = FindObjectsOfType<MapEntitySpawner>();
    }
}
