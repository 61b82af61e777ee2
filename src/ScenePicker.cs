/*
 * Component holding one serialized scene path string, set in the inspector.
 */
using UnityEngine;

public class ScenePicker : MonoBehaviour
{
    [SerializeField]
    public string scenePath;
}
