using UnityEngine;
/// <summary>
/// Wraps an AudioSource in order to be placed in a Pool Collection
/// Handles initialization
/// </summary>
public class AudioSourcePoolItem
{
    // for keeping the Audiosource and accessing
    private AudioSource audioSource;

    // last known/used session (so we can check to see if the source is still being used for the same purpose)
    private AudioSourceSession lastAudioSourceSession;

    // current state of the audioSource: 0 = Fade In, 1 = Normal, 2 = Fade Out, 3 = Off
    public enum State { FADING_IN, FADED_IN, FADING_OUT, FADED_OUT };

    // tracking fade amounts
    private float fadeT;

    /// <summary>
    /// The state and fadeT move together: FADED_IN means fadeT is 1, FADED_OUT means fadeT is 0 and
    /// the source has been stopped.
    /// </summary>
    private State state;

    // track so we dont keep calling transform
    private Transform cachedTransform;

    // flag from audio source to mute itself
    private bool sessionMute;

    // flag to mute itself because of the soundManager wants to make all sound effects not audible
    private bool globalMute;

    // default fade time
    private float fadeTime;

    private SoundDefinition soundDefinition;

    private bool isGlobalPaused;

    private bool isLocalPaused;

    /// <summary>
    /// A value of -1 means not paused. Any value of 0 or more is the playback position saved at
    /// pause, and it is restored on unpause.
    /// </summary>
    private float pauseTime = -1;

    /// <summary>
    /// Takes in the raw AudioSource
    /// </summary>
    /// <param name="audioSource"></param>
    public AudioSourcePoolItem(AudioSource audioSource)
    {
        this.audioSource = audioSource; // keep it
        this.cachedTransform = audioSource.transform;
    }

    // music volume, value between 0 and 1 that we will multiply by the volume of the audio source
    private float MusicVolumeFactor
    {
        get
        {
            // Music, like the other categories, becomes silent when its setting is disabled, or
            // when the application is unfocused and background audio is off.
            if (!SettingsSave.Instance.musicEnabled || (!Master.IsFocussedOnApplication && !SettingsSave.Instance.playAudioInBackground))
                return 0;
            else
                return SettingsSave.Instance.musicVolume;
        }
    }

    private float SoundVolumeFactor
    {
        get
        {
            if (!SettingsSave.Instance.soundEnabled || (!Master.IsFocussedOnApplication && !SettingsSave.Instance.playAudioInBackground))
                return 0;
            else
                return SettingsSave.Instance.effectsVolume;
        }
    }

    private float AmbientVolumeFactor
    {
        get
        {
            if (!SettingsSave.Instance.soundEnabled || (!Master.IsFocussedOnApplication && !SettingsSave.Instance.playAudioInBackground))
                return 0;
            else
                return SettingsSave.Instance.ambientVolume;
        }
    }

    private float VoiceVolumeFactor
    {
        get
        {
            if (!SettingsSave.Instance.soundEnabled || (!Master.IsFocussedOnApplication && !SettingsSave.Instance.playAudioInBackground))
                return 0;
            else
                return SettingsSave.Instance.voiceVolume;
        }
    }

    public bool IsPaused { get { return isLocalPaused || isGlobalPaused; } }

    public void PauseNonMusic(bool pause)
    {
        // Music is exempt, so a global pause leaves it running. soundDefinition is read only after
        // the session check, because it is set by Use.
        if (lastAudioSourceSession != null && soundDefinition.SoundCategory != SoundDefinition.Category.Music)
        {
            if (isGlobalPaused != pause)
            {
                isGlobalPaused = pause;
                UpdatePauseState();
            }
        }
    }

    /// <summary>
    /// A stale session, meaning one superseded by a later Use or cleared by Stop, is ignored.
    /// </summary>
    public void Pause(AudioSourceSession audioSourceSession, bool pause)
    {
        if (audioSourceSession == lastAudioSourceSession && isLocalPaused != pause)
        {
            isLocalPaused = pause;
            UpdatePauseState();
        }
    }

    private void UpdatePauseState()
    {
        if (IsPaused)
        {
            Pause();
        }
        else
        {
            UnPause();
        }
    }

    private void Pause()
    {
        // The pauseTime guard stops a second pause from overwriting the saved position. The source
        // must be playing, so a finished clip is not captured.
        if (lastAudioSourceSession != null && pauseTime < 0 && IsPlaying())//only pause if it indeed has an audiosource and hasn't already been paused
        {
            audioSource.Pause();
            pauseTime = audioSource.time;
        }
    }

    private void UnPause()
    {
        if (pauseTime >= 0)//make sure we are actually paused
        {
            // The time is restored before Play because Play on a paused-then-stopped position
            // would otherwise start from 0.
            audioSource.time = pauseTime;
            audioSource.Play();
            pauseTime = -1;
        }
    }

    /// <summary>
    /// Plays a given sound, acq from Data.SoundData
    /// </summary>
    public AudioSourceSession Use(SoundDefinition soundDefinition, Vector3 pos)
    {
        // A new session object invalidates every handle returned by earlier Uses, since all
        // per-session calls compare by reference.
        lastAudioSourceSession = new AudioSourceSession(this);

        state = State.FADED_IN; // start it full volume
        fadeT = 1;

        sessionMute = false; // start it non-muted

        isGlobalPaused = false;
        isLocalPaused = false;
        pauseTime = -1;

        UpdateMute();

        Move(pos);

        this.soundDefinition = soundDefinition;

        PlaySoundClip(soundDefinition, pos);

        return lastAudioSourceSession;
    }

    private void PlaySoundClip(SoundDefinition soundDefinition, Vector3 pos)
    {
        // Unity ranks 0 highest and 256 lowest (128 default): VERY_HIGH 0 ... MEDIUM 128 ... VERY_LOW 256.
        audioSource.priority = 256 - 64 * (int)soundDefinition.priority;

        audioSource.pitch = soundDefinition.GetRandomPitch();
        audioSource.clip = soundDefinition.audioClip;
        audioSource.loop = soundDefinition.loop;
        audioSource.time = 0;
        // Only SoundFX is positional, audible from 0 to 25 units. All other categories play in 2D.
        audioSource.spatialBlend = soundDefinition.SoundCategory == SoundDefinition.Category.SoundFX ? 1f : 0;

        if (soundDefinition.SoundCategory == SoundDefinition.Category.SoundFX)
        {
            audioSource.minDistance = 0;
            audioSource.maxDistance = 25;
        }

        // Play is still called with a null clip, so the source plays nothing and the item becomes
        // available again.
        if (audioSource.clip == null)
        {
            Debug.LogWarning("Could not play sound for ID: " + soundDefinition.ID + " because the Audio file does not exist");
        }

        UpdateVolumeFactor();

        audioSource.Play();
    }

    public void OnMusicVolumeChanged()
    {
        if(audioSource != null)
        {
            if (audioSource.isPlaying || IsPaused)
            {
                UpdateVolumeFactor();
            }
        }
    }

    public void UpdateVolumeFactor()
    {
        if (audioSource != null && soundDefinition != null)
        {
            // This fallback applies only to categories not listed in the switch, and it ignores
            // the enabled flags.
            float volumeFactor = Master.IsFocussedOnApplication ? SettingsSave.Instance.musicVolume : 0;//default to the music volume, since that is one of the options we can change

            switch (soundDefinition.SoundCategory)
            {
                case SoundDefinition.Category.Music:
                    volumeFactor = MusicVolumeFactor;
                    break;
                case SoundDefinition.Category.SoundFX:
                case SoundDefinition.Category.Sound2D:// 2dSound
                    volumeFactor = SoundVolumeFactor;
                    break;
                case SoundDefinition.Category.Ambient:
                    volumeFactor = AmbientVolumeFactor;
                    break;
                case SoundDefinition.Category.Voice:
                    volumeFactor = VoiceVolumeFactor;
                    break;
                default:
                    break;
            }

            // The final volume is the definition volume times the fade progress times the user
            // setting. For example, 0.5 × 0.4 × 0.8 gives 0.16.
            audioSource.volume = soundDefinition.volumeFactor * fadeT * volumeFactor;
        }
    }

    /// <summary>
    /// Call every frame on an AudioSourcePoolItem in order to process FadeIn and FadeOut
    /// </summary>
    public void UpdateVolume()
    {
        // Paused or stopped sources neither advance their fade nor refresh their volume.
        if (audioSource != null && audioSource.isPlaying)
        {
            UpdateFading();
            UpdateVolumeFactor();
        }
    }
    
    private void UpdateFading()
    {
        if (state == State.FADING_IN)
        {
            // Dividing by fadeTime means a 0.8 s fade at 60 fps adds about 0.021 each frame.
            // FadeIn and FadeOut clamp fadeTime to at least 0.001, so this never divides by zero
            // after either has been called.
            fadeT += Time.deltaTime / fadeTime;

            if (fadeT >= 1)
            {
                ChangeState(State.FADED_IN);
            }
        }
        else if (state == State.FADING_OUT)
        {
            fadeT -= Time.deltaTime / fadeTime;

            if (fadeT <= 0)
            {
                ChangeState(State.FADED_OUT);
            }
        }
    }

    /// <summary>
    /// reajust mute setting based on audiosource session state and global state
    /// </summary>
    private void UpdateMute()
    {
        if (audioSource != null)
        {
            audioSource.mute = sessionMute || globalMute;
        }
    }

    /// <summary>
    /// check for availability
    /// </summary>
    /// <returns></returns>
    public bool IsAvailable()
    {
        // A paused source counts as in use even though isPlaying is false, so the pool will not
        // hand it out again.
        return lastAudioSourceSession == null || (!IsPlaying() && !IsPaused);
    }

    /// <summary>
    /// A session is used when the AudioSource is playing or is still paused
    /// Thus playing and paused imply usage and not being used implies a null session and fresh AudioSourcePoolItems or IsPlaying is false
    /// </summary>
    /// <param name="audioSourceSession"></param>
    /// <returns></returns>
    public bool IsUsed(AudioSourceSession audioSourceSession)
    {
        if (audioSourceSession == lastAudioSourceSession)
        {
            return IsPlaying() || IsPaused;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// check for audio
    /// </summary>
    /// <returns></returns>
    private bool IsPlaying()
    {
        return audioSource != null && audioSource.isPlaying;
    }

    /// <summary>
    /// returns if a session is playing
    /// </summary>
    /// <param name="audioSourceSession"></param>
    /// <returns></returns>
    public bool IsPlaying(AudioSourceSession audioSourceSession)
    {
        return audioSourceSession == lastAudioSourceSession && IsPlaying();
    }

    /// <summary>
    /// fade audio source in given seconds
    /// </summary>
    /// <param name="time"></param>
    public void FadeIn(AudioSourceSession audioSourceSession, float time)
    {
        // The fade starts from silence on every call, even when the source is already at full
        // volume.
        if (audioSourceSession == lastAudioSourceSession)
        {
            fadeT = 0;

            fadeTime = Mathf.Max(0.001f, time);

            ChangeState(State.FADING_IN);
        }
    }

    /// <summary>
    /// Trigger audio fade out only if the fade in is finished
    /// </summary>
    /// <param name="time"></param>
    public void FadeOut(AudioSourceSession audioSourceSession, float time)
    {
        // The fade continues from the current fadeT, so fading out part-way through a fade-in does
        // not jump.
        if (audioSourceSession == lastAudioSourceSession)
        {
            fadeTime = Mathf.Max(0.001f, time);
            ChangeState(State.FADING_OUT);
        }
    }

    public void Stop(AudioSourceSession audioSourceSession)
    {
        if (audioSourceSession == lastAudioSourceSession)
        {
            Stop();
        }
    }

    public void Move(AudioSourceSession audioSourceSession, Vector3 position)
    {
        if (audioSourceSession == lastAudioSourceSession)
        {
            Move(position);
        }
    }

    private void Move(Vector3 position)
    {
        if (cachedTransform != null)
        {
            cachedTransform.position = position;
        }
    }

    /// <summary>
    /// apply mute and update from the game sound manager... global settings
    /// </summary>
    /// <param name="mute"></param>
    public void GlobalMute(bool mute)
    {
        // This applies to the item no matter which session calls it, so it affects any later
        // session too.
        globalMute = mute;
        UpdateMute();
    }

    /// <summary>
    /// stops sounds through the global sound manager rather than per session
    /// </summary>
    public void GlobalStop()
    {
        Stop();
    }

    /// <summary>
    /// stop the audio stuff
    /// </summary>
    private void Stop()
    {
        if (audioSource != null)
        {
            audioSource.Stop();
        }

        isLocalPaused = false;
        isGlobalPaused = false;
        pauseTime = -1;

        // Clearing the session makes the item available and turns all outstanding session handles
        // into no-ops.
        lastAudioSourceSession = null;
    }

    /// <summary>
    /// apply mute to audio source directly per session
    /// </summary>
    /// <param name="mute"></param>
    public void Mute(AudioSourceSession audioSourceSession, bool mute)
    {
        if (audioSourceSession == lastAudioSourceSession)
        {
            sessionMute = mute;
            UpdateMute();
        }
    }

    public void SetVolumeFactor(AudioSourceSession audioSourceSession, float volumeFactor)
    {
        if (audioSourceSession == lastAudioSourceSession)
        {
        }
    }

    private void ChangeState(State newState)
    {
        if (newState == State.FADED_IN)
        {
            fadeT = 1;
        }
        else if (newState == State.FADED_OUT)
        {
            fadeT = 0;
            // Finishing a fade-out stops the source and ends the session.
            Stop();
        }

        state = newState;
    }

    public float GetClipLength()
    {
        if (audioSource != null && audioSource.clip != null)
        {
            return audioSource.clip.length;
        }

        return 0;
    }

    public override string ToString()
    {
        string soundName = string.Empty;
        if (soundDefinition != null)
        {
            // This assumes that a SoundDefinition with a value also has an audioClip.
            soundName = " audioCLip: " + soundDefinition.audioClip.name;
        }
        else
        {
            soundName = "Null SoundDefinition";
        }

        return soundName + " In use " + (lastAudioSourceSession != null);
    }
}
