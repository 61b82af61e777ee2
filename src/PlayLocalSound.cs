/*
 * Carries a serialized sound ID that can be set per object.
 */
using UnityEngine;

public class PlayLocalSound : MonoBehaviour
{
    public string soundID = string.Empty;


    private void Start()
    {
    }
}
