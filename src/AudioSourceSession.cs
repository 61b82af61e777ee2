using UnityEngine;

/// <summary>
/// A handle to one use of a pooled item. Calls through it take effect only while it is still the
/// item's current session.
/// </summary>
public class AudioSourceSession
{
    // audio source pool
    private AudioSourcePoolItem audioSourcePoolItem;

    /// <summary>
    /// Takes in an AudioSourcePoolItem
    /// </summary>
    /// <param name="audioSourcePoolItem"></param>
    public AudioSourceSession(AudioSourcePoolItem audioSourcePoolItem)
    {
        this.audioSourcePoolItem = audioSourcePoolItem;
    }

    public void Pause(bool pauseState)
    {
        audioSourcePoolItem.Pause(this, pauseState);
    }

    public void Stop()
    {
        audioSourcePoolItem.Stop(this);
    }

    /// <summary>
    /// A Session is done if the polling object used to create the session is done
    /// This should be spoken for, but perhaps checks can be done on an as-needed basis
    /// </summary>
    /// <returns></returns>
    public bool IsDonePlaying()
    {
        // This reports done once the item has been reused for another sound or has stopped, and
        // stays false while the item is paused.
        return !audioSourcePoolItem.IsUsed(this);
    }

    public bool IsDone()
    {
        return !audioSourcePoolItem.IsUsed(this);
    }

    /// <summary>
    /// fade audio source in the given number of seconds for the calling session
    /// </summary>
    /// <param name="time"></param>
    public void FadeIn(float time)
    {
        // The fade is ignored if the pool item has since been given to another session.
        audioSourcePoolItem.FadeIn(this, time);
    }

    /// <summary>
    /// Will fade out and kill the source the per the given number of seconds for the calling session
    /// </summary>
    /// <param name="time"></param>
    public void FadeOut(float time)
    {
        audioSourcePoolItem.FadeOut(this, time);
    }

    public void Move(Vector3 position)
    {
        audioSourcePoolItem.Move(this, position);
    }

    public void SetVolumeFactor(float volumeFactor)
    {
        audioSourcePoolItem.SetVolumeFactor(this, volumeFactor);
    }

    /// <summary>
    /// mutes or unmutes the calling session
    /// </summary>
    /// <param name="mute"></param>
    public void Mute(bool mute)
    {
        audioSourcePoolItem.Mute(this, mute);
    }

    /// <summary>
    /// Applies the state of the global mute to the audio source for this session
    /// </summary>
    /// <param name="mute"></param>
    public void GlobalMute(bool mute)
    {
        // Unlike the other calls, this is not tied to the session. It sets the mute flag on the
        // underlying pool item directly.
        audioSourcePoolItem.GlobalMute(mute);
    }

    public float GetCLipLength()
    {
        return audioSourcePoolItem.GetClipLength();
    }
}
