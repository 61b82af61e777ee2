/*
 * Wraps network instantiation so callers can pass a prefab reference instead of a resource path.
 * The reference overloads log an error and return null for a null prefab. Otherwise they look up
 * the prefab's registered path through the prefab reference manager and spawn through
 * PhotonNetwork.Instantiate; an empty path logs an error and returns null. Overloads without a
 * position spawn at the origin with no rotation, and the string overload passes its path straight
 * to Photon.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public static class WarpartyPUNUtility
{
    public static T PUNInstantiate<T>(T objectReference, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null) where T : Component
    {
        if (objectReference == null)
        {
            Debug.LogError("We tried to instantiate a null object");
            return null;
        }

        string path = WarpartyPUNManager.PrefabReferenceManager.GetPathForObject(objectReference.gameObject);

        if (path != string.Empty)
        {
            // GetComponent<T> returns null when the spawned instance has no T, so callers can
            // receive null even after a successful spawn.
            return PhotonNetwork.Instantiate(path, position, rotation, group, data).GetComponent<T>();
        }
        Debug.LogError("We tried to spawn an object that has no path registered in the prefabs, make sure to reregister all objects before running the game");
        return null;
    }

    public static T PUNInstantiate<T>(T objectReference, byte group = 0, object[] data = null) where T : Component
    {
        return PUNInstantiate(objectReference, Vector3.zero, Quaternion.identity, group, data);
    }

    public static GameObject PUNInstantiate(GameObject objectReference, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
    {
        if (objectReference == null)
        {
            Debug.LogError("We tried to instantiate a null object");
            return null;
        }

        string path = WarpartyPUNManager.PrefabReferenceManager.GetPathForObject(objectReference);
        if (path != string.Empty)
        {
            return PhotonNetwork.Instantiate(path, position, rotation, group, data).gameObject;
        }
        Debug.LogError("We tried to spawn an object that has no path registered in the prefabs, make sure to reregister all objects before running the game");
        return null;
    }

    /// <summary>
    /// Picked when the argument is a GameObject; a component argument binds to the generic
    /// overloads above.
    /// </summary>
    public static GameObject PUNInstantiate(GameObject objectReference, byte group = 0, object[] data = null)
    {
        return PUNInstantiate(objectReference, Vector3.zero, Quaternion.identity, group, data);
    }

    public static GameObject PUNInstantiate(string prefabPath, byte group = 0, object[] data = null)
    {
        return PhotonNetwork.Instantiate(prefabPath, Vector3.zero, Quaternion.identity, group, data);
    }
}
