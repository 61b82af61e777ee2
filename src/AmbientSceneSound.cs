/*
 * Plays randomly chosen ambient clips from an AudioSource on this object: either one looping clip
 * started in Start, or one-shot clips at random intervals. Update runs only after the game
 * settings manager reports loading finished. It schedules the next one-shot and keeps the source
 * volume in step with the ambient volume setting. PlaySound configures the source and starts it
 * silent, and Update raises the volume on a later frame.
 */
using UnityEngine;

[System.Serializable]
public class AmbientSceneSound : MonoBehaviour
{
    [SerializeField]
    public AudioClip[] Sounds;

    [HideInInspector]
    public AudioSource ThisSource;

    public Vector2 MinMaxRange = Vector2.zero;

    public Vector2 MinMaxInterval = Vector2.zero;

    public bool LoopSound = false;
    public bool IsGlobalSound = false;

    private AudioClip _currentlyPlaying;

    [Range(0, 1)]
    public float volume = 1;
    private float oldVolume;

    private float _playNextSoundAtTime = 0;

    private void Start()
    {
        // Uses the assigned source, else one already on this object, else adds a new one.
        if(ThisSource == null)
        {
            ThisSource = GetComponent<AudioSource>();
            if(ThisSource == null)
                ThisSource = gameObject.AddComponent<AudioSource>();
        }

        // The first one-shot waits a random time within the interval, e.g. (5, 20) gives 5 to 20
        // seconds.
        _playNextSoundAtTime = Time.time + Random.Range(MinMaxInterval.x, MinMaxInterval.y);
        if (LoopSound)
            PlaySound();
    }

    private void Update()
    {
        if(WarpartyPUNGameSettingsManager.Instance != null && WarpartyPUNGameSettingsManager.Instance.FinishedLoading)
        {
            if(!LoopSound)
            {
                if(_playNextSoundAtTime < Time.time)
                {
                    // The wait adds the length of the previously chosen clip (0 before any):
                    // length 4 and interval (2, 10) give 6 to 10 seconds.
                    _playNextSoundAtTime = Time.time + Random.Range((_currentlyPlaying? _currentlyPlaying.length : 0) + MinMaxInterval.x, MinMaxInterval.y);
                    PlaySound();
                }
            }

            //volume
            if (!WindowManager.Instance.IsLoadingWindowVisible && (Master.IsFocussedOnApplication || SettingsSave.Instance.playAudioInBackground))
            {
                // Volume is reapplied only when the setting differs from oldVolume. PlaySound
                // zeroes the source and clears oldVolume, so the next frame applies the volume.
                if (SettingsSave.Instance != null && oldVolume != SettingsSave.Instance.AmbientVolumeFactor && ThisSource != null)
                {
                    // For example, volume 0.5 and a setting of 0.8 give 0.4.
                    ThisSource.volume = volume * SettingsSave.Instance.AmbientVolumeFactor;
                    oldVolume = ThisSource.volume;
                }
            }
            else
            {
                // While the loading window shows, or the app is unfocused without background
                // audio, the source is silenced.
                oldVolume = 0;
                ThisSource.volume = 0;
            }
        }
    }

    private void PlaySound()
    {
        if (ThisSource != null && SettingsSave.Instance != null && Sounds.Length > 0)
        {
            _currentlyPlaying = Sounds[Random.Range(0, Sounds.Length)];

            ThisSource.loop = LoopSound;
            ThisSource.maxDistance = MinMaxRange.y;
            ThisSource.minDistance = MinMaxRange.x;

            ThisSource.volume = 0;

            ThisSource.clip = _currentlyPlaying;

            // 0 plays the sound in 2D, heard everywhere; 1 plays it in 3D, fading linearly between
            // MinMaxRange.x and MinMaxRange.y.
            ThisSource.spatialBlend = IsGlobalSound ? 0 : 1;

            ThisSource.rolloffMode = AudioRolloffMode.Linear;

            ThisSource.spread = 0;

            ThisSource.dopplerLevel = 0;

            ThisSource.Play();
            // No volume applied yet: Update raises the silent source to the setting's volume.
            oldVolume = -1f;
        }
    }
}
