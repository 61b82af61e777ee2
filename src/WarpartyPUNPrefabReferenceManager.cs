/*
 * Maps a prefab GameObject to its resource path by matching the object's name against a dictionary
 * built lazily from the serialized list; once the dictionary holds entries it is not rebuilt, so
 * list changes after that are not seen.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class WarpartyPUNPrefabReferenceManager : MonoBehaviour
{
    public Dictionary<string, PUNPrefabReference> dicPathObjectPUNReferences = new Dictionary<string, PUNPrefabReference>();


    [SerializeField]
    public List<PUNPrefabReference> listPathObjectPUNReferences = new List<PUNPrefabReference>();


    [System.Serializable]
    public struct PUNPrefabReference
    {
        public string resourcePath;
        public string objectName;
        public GameObject prefab;
    }

    public string GetPathForObject(GameObject objectReference)
    {
        if (dicPathObjectPUNReferences.Count <= 0)
        {
            RecompileDictionary();
        }

        // Lookup is by name only, so an object whose name differs from any objectName, such as a
        // clone's, yields string.Empty.
        if (objectReference != null && dicPathObjectPUNReferences.ContainsKey(objectReference.name))
        {
            return dicPathObjectPUNReferences[objectReference.name].resourcePath;
        }
        return string.Empty;
    }

    private void RecompileDictionary()
    {
        dicPathObjectPUNReferences.Clear();
        foreach (PUNPrefabReference prefabReference in listPathObjectPUNReferences)
        {
            // Duplicate objectName entries overwrite earlier ones; the last in the list wins.
            dicPathObjectPUNReferences[prefabReference.objectName] = prefabReference;
        }
    }
}
