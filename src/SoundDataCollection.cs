/*
 * Plays one category of sound, selected by the unit, building, sound, dino, power and faction
 * values it holds, from a small pool of AudioSources it creates on demand. PlayRandomSoundClip
 * asks FindNextAvailableAudioSourceData for a source. That method refuses while any source started
 * within the last _delayTime seconds, and otherwise returns a new or idle source. A clip is then
 * chosen while avoiding an immediate repeat, and the source is configured and started. The
 * remaining methods query or stop the pooled sources.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SoundDataCollection
{
    public enum SoundType
    {
        /// <summary>
        /// Each member has an explicit value, so inserting a new member does not renumber existing
        /// ones.
        /// </summary>
        ST_None = 0,
        ST_Select = 1,
        ST_Death = 2,
        ST_Attack = 3,
        ST_BuildingFinished = 4,
        ST_Power = 5,
        ST_UpgradeComplete = 6,
        ST_Spawn = 7,
        ST_Victory = 8,
        ST_Defeat = 9,
        ST_FoodPickup = 10,
        ST_SettlementAttack = 11,
        ST_FlareSound = 12,
        ST_FlareAttackSound = 13,
        ST_FactionAttackSound = 14,
        ST_ShrineLost = 15,
        ST_ShrineCaptured = 16,
        ST_ResearchComplete = 17,
        ST_NotEnoughResources = 18,
        ST_LoopingSounds = 19,
        ST_IncomingMessage = 20,

        ST_AttackCommand = 21,
        ST_MoveCommand = 22,
        ST_GatherFoodCommand = 23,
        ST_GatherCrystalCommand = 24,
        ST_BuildRepairCommand = 25,
        ST_BuildCommand = 26,
        ST_PopulationMaxSound = 27,
        ST_CannotBuild = 28,
        ST_MaxAmountBuild = 29,

        ST_PlaceRallyFlag = 30,
        ST_CancelQueue = 31,
        ST_AddToQueue = 32,

        ST_Normal2WalkingSound = 33,
        ST_Normal4WalkingSound = 34,
        ST_HeavyWalkingSound = 35,
        ST_LightWalkingSound = 36,
        ST_SpiritWalkingSound = 37,
        ST_Ability = 38,
    }
    

    const int MAX_DISTANCE_TO_SOUND = 75; //maxium distance to can hear a sound.

    public List<AudioSourceData> AudioSources = new List<AudioSourceData>();
    AudioClip[] _clips;
    private int _maxAmountOfAudioSources = 3; //maximum number of audio sources used with this sound data.
    /// <summary>
    /// Minimum number of seconds between two starts from this collection;
    /// FindNextAvailableAudioSourceData returns null inside this window.
    /// </summary>
    private float _delayTime = 0.2f;

    //stuff to select the sound
    public UnitEntityType UnitEntityType;
    public BuildingEntityType BuildingEntityType;
    public SoundType EntitySoundType;
    public DinoType EntityDinoType;
    public PowerType EntityPowerType;
    public FactionType FactionType;

    /// <summary>
    /// The value -1 means nothing has played yet, so the first pick never matches it and always
    /// draws.
    /// </summary>
    private int PreviouslyPlayedClip = -1; //keep track of which was last played.

    public SoundDataCollection(AudioClip[] clips, int maxAmountOfAudioSources, UnitEntityType unitEntityType, BuildingEntityType buildingEntityType, SoundType soundType, DinoType dinoType, PowerType powerType, FactionType chieftainType, float delayTime)
    {
        FactionType = chieftainType;
        EntityPowerType = powerType;
        EntityDinoType = dinoType;
        EntitySoundType = soundType;
        _clips = clips;
        _maxAmountOfAudioSources = maxAmountOfAudioSources;
        UnitEntityType = unitEntityType;
        BuildingEntityType = buildingEntityType;
        _delayTime = delayTime;
    }

    public bool IsPlayingVoiceLine()
    {
        // True while any pooled source is playing, whatever its clip.
        foreach(AudioSourceData audioSource in AudioSources)
        {
            if(audioSource != null && audioSource.Source.isPlaying)
            {
                return true;
            }
        }

        return false;
    }

    public void PlayRandomSoundClip(float volume, bool is3DSound = false, Vector3 pos = default, float pitch = 1f, bool loop = false, bool hasSpecialSound = false, float DistanceMultiply = 1f)
    {

        if (_clips == null || _clips.Length <= 0)
            return;

        //Used to prevent one agent getting so many sounds
        AudioSourceData audioSourceData = FindNextAvailableAudioSourceData();

        if (audioSourceData == null)
            return;
       
            // Starting from the previous clip forces at least one draw in the loop below.
            int clip = PreviouslyPlayedClip;

            if (_clips.Length > 1) //there is more than one clip. choose a random clip but not the same one we just played.
            {
                // Up to three draws are made to avoid repeating the last clip. For example, with 4
                // clips and previous clip 2, three draws of 2 in a row still replay clip 2.
                for (int attempt = 0; attempt < 3; attempt++)
                {
                    if (clip == PreviouslyPlayedClip)
                    {
                        if (hasSpecialSound)
                        {
                            // Range(0, 101) yields 0 to 100, so the values 0 to 3 (4 out of 101,
                            // about 4 percent) pick the special last clip.
                            int chance = UnityEngine.Random.Range(0, 101);
                            if (chance <= 3) //chance the special voice line will dominate.
                            {
                                clip = _clips.Length - 1;
                            }
                            else
                            {
                                // The exclusive integer maximum leaves out the last index; with 2
                                // clips this always returns 0.
                                clip = UnityEngine.Random.Range(0, _clips.Length - 1); //last clip is the special sound.
                            }
                        }
                        else
                        {
                            clip = UnityEngine.Random.Range(0, _clips.Length);
                        }
                    }
                    else //this clip was picked!
                    {
                        break;
                    }
                }
            }
            else //only one audio clip
            {
                clip = 0;
            }

            // Recorded even if the chosen clip entry is null and nothing plays.
            PreviouslyPlayedClip = clip;


            if (_clips[clip] != null)
            {
                audioSourceData.Source.loop = loop;
                audioSourceData.Source.transform.position = pos;
                audioSourceData.Source.rolloffMode = AudioRolloffMode.Linear;
                audioSourceData.Source.pitch = pitch;
                audioSourceData.startTime = Time.time;
                // The default reach is 75 units; a DistanceMultiply of 2 gives 150.
                audioSourceData.Source.maxDistance = MAX_DISTANCE_TO_SOUND * DistanceMultiply;

                if (is3DSound)
                    audioSourceData.Source.spatialBlend = 1; //3D sound
                else
                    audioSourceData.Source.spatialBlend = 0; //2D sound

                audioSourceData.Source.clip = _clips[clip];
                audioSourceData.Source.volume = volume;
                audioSourceData.Source.Play();
            }
        
    }

    public void StopAllSoundsOfType()
    {
        foreach(AudioSourceData data in AudioSources)
        {
            // Stops every pooled source, whether it is playing or not.
            data.Source.Stop();
        }
    }

    public void StopOneSoundOfType()
    {
        foreach(AudioSourceData data in AudioSources)
        {
            // Only the first playing source in pool order is stopped.
            if(data.Source.isPlaying)
            {
                data.Source.Stop();
                break;
            }
        }
    }

    public float MostRecentStartTime()
    {

        // Returns 0 when the pool is empty; otherwise returns the latest Time.time recorded at a
        // start.
        float mostRecentTime = 0;

        foreach(AudioSourceData data in AudioSources)
        {
            if(mostRecentTime < data.startTime)
            {
                mostRecentTime = data.startTime;
            }
        }

        return mostRecentTime;
    }

    /// <summary>
    /// Check to see if a sound has finished playing. If it has then return that sound
    /// else then create a new sound. 
    /// </summary>
    public AudioSourceData FindNextAvailableAudioSourceData()
    {
        AudioSourceData closest = null;

        foreach (AudioSourceData data in AudioSources)
        {
            // If any source started less than _delayTime ago (0.2 s by default), no source is
            // handed out at all.
            if (Time.time - data.startTime < _delayTime)
            {
                return null;
            }
        }


        // While the pool is under its limit, a new source is created on every call, even when idle
        // ones exist. That new source is the one returned, because it is last in the list and
        // idle.
        if (AudioSources.Count < _maxAmountOfAudioSources)
        {
            GameObject newGameObject = new GameObject();
            newGameObject.name = "SoundDataCollectionAudioSource";
            AudioSource audioSource = newGameObject.AddComponent<AudioSource>();
            AudioSources.Add(new AudioSourceData { Source = audioSource, startTime = Time.time });
            closest = AudioSources[AudioSources.Count - 1];

        }


        // The last idle source in list order wins. If the pool is full and every source is
        // playing, the result is null.
        foreach (AudioSourceData data in AudioSources)
        {
            if (!data.Source.isPlaying)
            {
                closest = data;
            }          

        }


        return closest;
    }




}
