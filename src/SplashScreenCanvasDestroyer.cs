using static Data;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Removes this object shortly after the first video or main menu scene finishes loading.
/// </summary>
public class SplashScreenCanvasDestroyer : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        SceneManager.sceneLoaded += SceneManager_sceneLoaded;
    }

    private void SceneManager_sceneLoaded(Scene arg0, LoadSceneMode arg1)
    {
        if (arg0.name == LevelSettings.videoScene.sceneName || arg0.name == LevelSettings.mainMenu.sceneName)
        {
            StartCoroutine(DestroySplashscreen());
            // Unsubscribing after the first match means later loads of these scenes do nothing.
            SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
        }
    }

    IEnumerator DestroySplashscreen()
    {
        //need wait to avoid splashscreen flashing on main menu/intro
        yield return new WaitForSecondsRealtime(0.1f);

        GameObject.Destroy(gameObject);
    }
}
