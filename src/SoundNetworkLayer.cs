/*
 * SoundManager finds this and passes it non-local sound requests as an ID and a position.
 */
using UnityEngine;

public class SoundNetworkLayer : MonoBehaviour
{

    public SoundNetworkLayer()
    {
    }

    public void PlaySoundClip(string audioID, Vector3 targetPosition)
    {
    }
}
