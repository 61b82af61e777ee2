using System.Collections.Generic;
using UnityEngine;
// you want to avoid playing the same sound twice in a row or otherwise silliness

/// <summary>
/// Plays audio clips and allow interruptions with fade-in
/// also allows for a certain number of audio source objects to spawn at the start
/// </summary>
public class SoundManager
{
    // Static singleton property
    private static SoundManager soundManager;

    // default fade time
    private const float DEFAULT_FADE_TIME = 0.8f;

    // how many audio sources to start with
    private const int INITIAL_AUDIO_SOURCES = 15;

    /// <summary>
    /// A minimum distance this large keeps pooled sources at full volume unless PlaySoundClip
    /// overrides the distances, as it does for SoundFX.
    /// </summary>
    public const float MIN_SOUND_DISTANCE = 99999f;

    public const float DEFAULT_MAX_SOUND_DISTANCE = 100000f;

    // what we are parenting all the audio objects to
    private GameObject audioSourceParent;

    /// <summary>
    /// This is passed to the lookup so the same definition can be skipped when duplicates are
    /// disallowed. It is set even when the lookup returned nothing.
    /// </summary>
    public static SoundDefinition PreviouslyPlayedSound;

    // keep track of our audio source pool items
    private List<AudioSourcePoolItem> poolItems = new List<AudioSourcePoolItem>(INITIAL_AUDIO_SOURCES);

    // keep track of access to SoundNetworkLayer mono
    public SoundNetworkLayer SoundNetworkLayer { get; private set; }

    // Must be private Constructor so no one can build it besides me
    private SoundManager()
    {
    }

    /// <summary>
    /// public static accessor
    /// </summary>
    public static SoundManager Instance
    {
        get
        {
            if (soundManager == null)
            {
                soundManager = new SoundManager();
            }
            return soundManager;
        }
    }

    public void Initialize()
    {
        audioSourceParent = new GameObject("AudioSources");
        // The pool outlives scene loads, so sessions stay valid across them.
        GameObject.DontDestroyOnLoad(audioSourceParent);

        for (int i = 0; i < INITIAL_AUDIO_SOURCES; i++)
        {
            NewAudioSource();
        }
    }

    public void PauseNonMusic(bool pause)
    {
        for (int i = 0; i < poolItems.Count; i++)
        {
            poolItems[i].PauseNonMusic(pause);
        }
    }

    public void Update()
    {
        for (int i = 0; i < poolItems.Count; i++)
        {
            // get the current poolItem
            AudioSourcePoolItem poolItem = poolItems[i];
            // perform an update function on the poolItem to handle fading in
            poolItem.UpdateVolume();
        }
    }

    public void OnMusicVolumeChanged()
    {
        for (int i = 0; i < poolItems.Count; i++)
        {
            poolItems[i].OnMusicVolumeChanged();
        }
    }

    public void StopAllSounds()
    {
        // go thru all the audio pool items and tells them to stop!!
        for (int i = 0; i < poolItems.Count; i++)
        {
            // get the current poolItem
            AudioSourcePoolItem poolItem = poolItems[i];
            //we want stops
            poolItem.GlobalStop();
        }
    }

    /// <summary>
    /// Creates a new AudioSourcePoolItem with an actual audiosource for that item
    /// </summary>
    /// <returns></returns>
    private AudioSourcePoolItem NewAudioSource()
    {
        // The name is numbered from the pool count before Add, so the items are AudioSource1,
        // AudioSource2, and so on.
        AudioSource audioSource = (AudioSource)new GameObject("AudioSource" + (poolItems.Count + 1)).AddComponent(typeof(AudioSource));
        
        audioSource.transform.parent = audioSourceParent.transform;

        audioSource.rolloffMode = AudioRolloffMode.Linear;
        audioSource.minDistance = MIN_SOUND_DISTANCE;//"minimum distance for full volume"/"don't distance attenuate under this distance
        audioSource.maxDistance = DEFAULT_MAX_SOUND_DISTANCE;//"maximum distance for zero volume"/"full attenuation by this distance"

        AudioSourcePoolItem poolItem = new AudioSourcePoolItem(audioSource);

        poolItems.Add(poolItem);

        return poolItem;
    }

    /// <summary>
    /// finds the next available AudioSourcePoolItem in the pool, and makes a new one if none are available
    /// </summary>
    /// <returns></returns>
    private AudioSourcePoolItem GetAvailablePoolItem()
    {
        // loop through all the pool players
        for (int i = 0; i < poolItems.Count; i++)
        {
            // get the current player
            AudioSourcePoolItem poolItem = poolItems[i];

            // check to see if this audioSource is available, if it is ... use it
            if (poolItem.IsAvailable())
            {
                // This returns the first free item. Items are never removed, so the pool only
                // grows beyond 15.
                return poolItem;
            }
        }

        // else generate a new one
        return NewAudioSource();
    }

    public AudioSourceSession PlaySound(string soundID, Vector3 position, bool localOnly, bool noAudioDuplication = true)
    {
        SoundDefinition[] soundDefinition = Data.SoundData.GetSoundDefinition(soundID, PreviouslyPlayedSound, noAudioDuplication);

        SoundDefinition soundByID = null;
        if(soundDefinition.Length > 0)
        {
            soundByID = soundDefinition[UnityEngine.Random.Range(0, soundDefinition.Length)];
        }
        

        // MainMenuMusic does not update the previously played sound, so it never blocks repeats of
        // other sounds.
        if(soundID != "MainMenuMusic")
            PreviouslyPlayedSound = soundByID;

        // might update logging in the future
        if (soundByID != null)
        {
            // Only local playback returns a session. Networked requests return null, so callers
            // cannot fade or stop them.
            if (localOnly)
            {
                AudioSourcePoolItem poolItem = GetAvailablePoolItem();
                return poolItem.Use(soundByID, position);
            }
            else
            {
                if (SoundNetworkLayer == null)
                {
                    // A failed lookup is retried on every networked call until a SoundNetworkLayer
                    // exists.
                    SoundNetworkLayer = GameObject.FindObjectOfType<SoundNetworkLayer>();
                    if (SoundNetworkLayer == null)
                    {
                        Debug.LogWarning("SoundNetworkLayer not found for a Networked game; required for networked games");
                    }
                }
                
                if (SoundNetworkLayer != null)
                    SoundNetworkLayer.PlaySoundClip(soundID, position);
            }
        }
        else
        {
            Debug.Log("PlaySound missing ID " + soundID);
        }

        return null;
    }

    public void MuteAllSoundEffects(bool mute)
    {
        // loop through all the pool players
        for (int i = 0; i < poolItems.Count; i++)
        {
            // get the current player
            AudioSourcePoolItem poolItem = poolItems[i];

            poolItem.GlobalMute(mute);
        }
    }

    private float GetPitch(bool isRandom)
    {
        if(isRandom)
        {
            // Special Pitch stuff
            return UnityEngine.Random.Range(0.9f, 1.1f);

        }
        else
            return 1;
    }
}
