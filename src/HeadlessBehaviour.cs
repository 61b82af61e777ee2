/*
 * Turns off rendering for a given camera by disabling its Camera component.
 */
using UnityEngine;

public class HeadlessBehaviour : MonoBehaviour 
{
    public void NullifyCamera(Camera camera)
    {
        camera.enabled = false;
    }
}
