using MyBox;
using System;
using UnityEngine;

/// <summary>
///  Data wrapper corresponding to audio stuff for naming, priority etc
/// </summary>
[Serializable]
public class SoundDefinition
{
    public enum Category { Music, Voice, SoundFX, Ambient, Sound2D };

    public enum SoundPriority { VERY_LOW, LOW, MEDIUM, HIGH, VERY_HIGH }

    public string ID;

    [NotNull]
    public AudioClip audioClip;

    public bool loop;

    public Category SoundCategory = Category.SoundFX;

    [Range(0, 1)]
    public float volumeFactor = 1f;

    /// <summary>
    /// The x value is the minimum pitch and y is the maximum. The default (1, 1) always gives a
    /// pitch of 1.
    /// </summary>
    public Vector2 pitchLimits = Vector2.one;

    public SoundPriority priority = SoundPriority.MEDIUM;

    public float GetRandomPitch()
    {
        // can randomize for a bit of variety, heartbeat makes me worried about randomized pitch. we have plenty of sound clips for variety
        return UnityEngine.Random.Range(pitchLimits.x, pitchLimits.y);
    }
}
