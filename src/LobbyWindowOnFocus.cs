/*
 * Forwards application focus changes to the shared LobbyWindow instance.
 */
using UnityEngine;

public class LobbyWindowOnFocus : MonoBehaviour
{
    void OnApplicationFocus(bool hasFocus)
    {
        LobbyWindow.instance.OnApplicationFocus(hasFocus);
    }
}
