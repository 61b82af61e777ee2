using UnityEngine;

/// <summary>
/// One pooled audio source of a SoundDataCollection and the time it was last started, so the
/// collection can reuse the source that has played the longest.
/// </summary>
public class AudioSourceData
{
	public AudioSource Source;

	public float startTime;
}
