/*
 * Component that survives scene changes and logs each scene load, with the real time since
 * startup, and each scene unload to the Unity console.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoadLogger : MonoBehaviour
{
    void Awake()
    {
        // Keeping this object alive across loads lets it log later scene changes too.
        DontDestroyOnLoad(gameObject);
        SceneManager.sceneLoaded += SceneManager_sceneLoaded;
        SceneManager.sceneUnloaded += SceneManager_sceneUnloaded;
    }

    private void SceneManager_sceneUnloaded(Scene arg0)
    {
        Debug.Log("SceneManager_sceneUnloaded " + arg0.name);
    }

    private void SceneManager_sceneLoaded(Scene arg0, LoadSceneMode arg1)
    {
        Debug.Log("SceneManager_sceneLoaded " + arg0.name + " " + Time.realtimeSinceStartup);
    }

    void Update()
    {

    }
}
