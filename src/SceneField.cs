/*
 * Serializable scene reference that exposes only its stored name. It converts implicitly to that
 * string, and IsSet reports whether a non-empty name is stored.
 */
using UnityEngine;

/// <summary>
/// Simple Wrapper Class for Serialized Scenes
/// </summary>
[System.Serializable]
public class SceneField
{
    [SerializeField]
    private Object sceneAsset;
    [SerializeField]
    private string sceneName = string.Empty;

    public string SceneName
    {
        get
        {
            return sceneName;
        }
    }

    public static implicit operator string(SceneField sceneField)
    {
        return sceneField.SceneName;
    }

    public bool IsSet()
    {
        return !string.IsNullOrEmpty(sceneName);
    }
}
