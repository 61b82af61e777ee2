using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UnityEngine.Events;

/// <summary>
/// Async loading of new resources using Resources.LoadAsync
/// To use:
/// ResourceLoadHelper.LoadAsync<Mesh>("Path/To/Resource", (obj) => { this.mesh = obj; });
/// Where "this.mesh = obj;" is executed after the loading is done
/// </summary>
public class ResourceLoadHelper
{
    /// <summary>
    /// Only one asynchronous request runs at a time. Other loads poll each frame until it clears.
    /// </summary>
    private static ResourceRequest currentResourceRequest = null;

    public static T Load<T>(string path) where T : UnityEngine.Object
    {
        return Resources.Load<T>(path);
    }

    public static UnityEngine.Object Load(string path)
    {
        return Resources.Load(path);
    }

    public static void LoadAsync<T>(string path, UnityAction<T> onComplete) where T : UnityEngine.Object
    {
        LevelCoroutineHelper.BeginCoroutine(LoadAsyncEnum<T>(path, onComplete));
    }

    private static IEnumerator LoadAsyncEnum<T>(string path, UnityAction<T> onComplete) where T : UnityEngine.Object
    {
        while (currentResourceRequest != null)
        {
            yield return null;
        }

        currentResourceRequest = Resources.LoadAsync<T>(path);
        while (!currentResourceRequest.isDone)
        {
            yield return null;
        }

        // The callback gets null if nothing loads at the path or the asset is not a T. The slot
        // clears only after the callback returns.
        onComplete(currentResourceRequest.asset as T);
        currentResourceRequest = null;
    }
}
