/*
 * Keeps a client-side list of sound collections, each keyed by six values: unit type, building
 * type, sound type, dino type, power type and faction. Callers register clips for a key once with
 * AddSoundData and later play or stop them by passing the same six values. The list lives on a
 * singleton that is found or created on first use. On a non-client instance the singleton is null,
 * so every static method returns early. PlaySound applies a per-unit cooldown to voice-like lines,
 * picks the matching collection and plays a random clip, scaled by the settings volume that
 * GetSoundVolume picks for that sound type.
 */
using System.Collections.Generic;
using UnityEngine;

public class EffectSoundManager : MonoBehaviour
{
    /// <summary>
    /// Backing field for Instance; the setter can replace it directly without any checks.
    /// </summary>
    private static EffectSoundManager _Instance = null;

    /// <summary>
    /// Seconds that must pass after any clip of a unit type starts before a voice-like line for
    /// that unit type can play again, unless the caller passes ignoreCooldown.
    /// </summary>
    private const float TIME_BETWEEN_UNIT_SPECIFIC_SOUNDS = 5f;
    /// <summary>
    /// Default delay handed to each new SoundDataCollection when AddSoundData is called without
    /// one.
    /// </summary>
    public const float SOUND_DELAY_TIME = 0.2f;
    public const float MAX_DISTANCE_FROM_CAMERA = 75f;

    public static EffectSoundManager Instance
    {
        get
        {
            // On a non-client instance this returns null, so callers' `!Instance` checks bail out
            // and no SoundManager GameObject is created.
            if (!WarpartyNetworkBehaviour.isClient)
                return null;

            if (_Instance == null)
            {
                // An existing scene instance is reused before a new object named "SoundManager" is
                // built.
                _Instance = FindObjectOfType<EffectSoundManager>();
                if (_Instance == null)
                {
                    GameObject go = new GameObject();
                    go.name = "SoundManager";
                    _Instance = go.AddComponent<EffectSoundManager>();
                }
            }
            return _Instance;
        }
        set
        {
            _Instance = value;
        }
    }


    /// <summary>
    /// Holds at most one entry per six-key combination, because AddSoundData skips keys already
    /// present.
    /// </summary>
    private List<SoundDataCollection> _soundData = new List<SoundDataCollection>();

    public static void StopAllSounds()
    {
        // Unity's bool conversion is false both for null and for a destroyed component.
        if (!Instance)
            return;

        foreach (SoundDataCollection dataCollection in Instance._soundData)
        {
            foreach (AudioSourceData dt in dataCollection.AudioSources)
            {
                dt.Source.Stop();
            }
        }
    }


    public static void DestroyAllSounds()
    {
        if (!Instance)
            return;

        // Both loops run backwards so RemoveAt never shifts an index that is still to be visited.
        // The collection is stopped before each of its sources is destroyed. A collection with no
        // sources skips the inner loop and is only removed from the list.
        for (int i = Instance._soundData.Count - 1; i >= 0; i--)
        {
            for (int j = Instance._soundData[i].AudioSources.Count - 1; j >= 0; j--)
            {
                Instance._soundData[i].StopAllSoundsOfType();
                Destroy(Instance._soundData[i].AudioSources[j].Source.gameObject);
                Instance._soundData[i].AudioSources.RemoveAt(j);
            }
            Instance._soundData.RemoveAt(i);
        }

        // Replaces the list, which is now empty, with a fresh instance.
        Instance._soundData = new List<SoundDataCollection>();
    }

    public static bool HasSoundData(UnitEntityType unitEntityType, BuildingEntityType buildingEntityType, SoundDataCollection.SoundType soundType, DinoType dinoType, PowerType powerType, FactionType chieftainType)
    {
        if (!Instance)
            return false;

        foreach (SoundDataCollection dataCollection in Instance._soundData)
        {
            // A collection matches only when all six keys are equal.
            if (dataCollection.UnitEntityType == unitEntityType && dataCollection.BuildingEntityType == buildingEntityType && dataCollection.EntitySoundType == soundType && dataCollection.EntityDinoType == dinoType && dataCollection.EntityPowerType == powerType && dataCollection.FactionType == chieftainType)
                return true;
        }
        return false;
    }

    public static void AddSoundData(AudioClip[] clips, UnitEntityType unitEntityType, BuildingEntityType buildingEntityType, SoundDataCollection.SoundType soundType, DinoType dinoType, PowerType powerType, FactionType chieftainType, int amountOfSources, float Delay = SOUND_DELAY_TIME)
    {
        if (!Instance)
            return;

        // A repeated registration is ignored, so the first clips, source count and delay for a key
        // are kept. For example, calling twice with the same keys but 3 and then 5 sources keeps
        // the 3-source collection.
        if (!HasSoundData(unitEntityType, buildingEntityType, soundType, dinoType, powerType, chieftainType))
            Instance._soundData.Add(new SoundDataCollection(clips, amountOfSources, unitEntityType, buildingEntityType, soundType, dinoType, powerType, chieftainType, Delay));
    }

    /// <summary>
    /// Lists the sound types that count as voice lines for the cooldown in PlaySound.
    /// ST_BuildCommand is not in this list, although GetSoundVolume plays it at voice volume.
    /// </summary>
    private static bool ShouldCheckForOtherLines(SoundDataCollection.SoundType soundType)
    {
        return soundType == SoundDataCollection.SoundType.ST_AttackCommand ||
               soundType == SoundDataCollection.SoundType.ST_MoveCommand ||
               soundType == SoundDataCollection.SoundType.ST_Select ||
               soundType == SoundDataCollection.SoundType.ST_GatherFoodCommand ||
               soundType == SoundDataCollection.SoundType.ST_GatherCrystalCommand ||
               soundType == SoundDataCollection.SoundType.ST_PopulationMaxSound ||
               soundType == SoundDataCollection.SoundType.ST_CannotBuild ||
               soundType == SoundDataCollection.SoundType.ST_MaxAmountBuild ||
               soundType == SoundDataCollection.SoundType.ST_NotEnoughResources ||
               soundType == SoundDataCollection.SoundType.ST_AttackCommand ||
               soundType == SoundDataCollection.SoundType.ST_Spawn;
    }


    /// <summary>
    /// Maps a sound type to one of three settings volumes: voice for command and notification
    /// lines, ambient for walking sounds, and effects for everything else.
    /// </summary>
    public static float GetSoundVolume(SoundDataCollection.SoundType soundType)
    {
        if (soundType == SoundDataCollection.SoundType.ST_AttackCommand ||
            soundType == SoundDataCollection.SoundType.ST_MoveCommand ||
            soundType == SoundDataCollection.SoundType.ST_Select ||
            soundType == SoundDataCollection.SoundType.ST_GatherFoodCommand ||
            soundType == SoundDataCollection.SoundType.ST_GatherCrystalCommand ||
            soundType == SoundDataCollection.SoundType.ST_PopulationMaxSound ||
            soundType == SoundDataCollection.SoundType.ST_CannotBuild ||
            soundType == SoundDataCollection.SoundType.ST_MaxAmountBuild ||
            soundType == SoundDataCollection.SoundType.ST_NotEnoughResources ||
            soundType == SoundDataCollection.SoundType.ST_AttackCommand ||
            soundType == SoundDataCollection.SoundType.ST_Spawn ||
            soundType == SoundDataCollection.SoundType.ST_BuildCommand)
        {
            return SettingsSave.Instance.voiceVolume;
        }
        if (soundType == SoundDataCollection.SoundType.ST_Normal2WalkingSound ||
            soundType == SoundDataCollection.SoundType.ST_Normal4WalkingSound ||
            soundType == SoundDataCollection.SoundType.ST_SpiritWalkingSound ||
            soundType == SoundDataCollection.SoundType.ST_HeavyWalkingSound ||
            soundType == SoundDataCollection.SoundType.ST_LightWalkingSound)
        {
            return SettingsSave.Instance.ambientVolume;
        }

        return SettingsSave.Instance.effectsVolume;
    }

    public static void PlaySound(UnitEntityType unitEntityType, BuildingEntityType buildingEntityType, SoundDataCollection.SoundType soundType, DinoType dinoType, PowerType powerType, FactionType chieftainType, bool is3DSound = false, Vector3 pos = default, bool randomPitch = false, bool hasSpecialSelectSound = false, float volume = 1.0f, float DistanceMultiply = 1.0f, bool ignoreCooldown = false)
    {
        if (!Instance)
            return;

        // No sound starts while the loading window is visible.
        if (WindowManager.Instance.IsLoadingWindowVisible)
            return;

        // If sound is disabled or the application is not focused, the request is dropped silently.
        if (SettingsSave.Instance.soundEnabled && Master.IsFocussedOnApplication)
        {
            SoundDataCollection retval = null;
        
            foreach (SoundDataCollection dataCollection in Instance._soundData)
            {
                // The cooldown check looks at every collection with the same unit type, not only
                // the one that would play, and a hit returns from the whole method. Example: a
                // select line for a unit type starts at Time.time 9. A move command for that unit
                // type at 12 gives 12 - 9 = 3 < 5, so nothing plays.
                if ((!ignoreCooldown && ShouldCheckForOtherLines(soundType)) &&
                    dataCollection.UnitEntityType == unitEntityType)
                {
                    if ((Time.time - dataCollection.MostRecentStartTime() < TIME_BETWEEN_UNIT_SPECIFIC_SOUNDS) ||
                        dataCollection.IsPlayingVoiceLine())
                        return;
                }

                // At most one collection can match, because AddSoundData rejects duplicate keys.
                if (dataCollection.UnitEntityType == unitEntityType && dataCollection.BuildingEntityType == buildingEntityType && dataCollection.EntityDinoType == dinoType && dataCollection.EntitySoundType == soundType && dataCollection.EntityPowerType == powerType && dataCollection.FactionType == chieftainType)
                    retval = dataCollection;
            }

            if (retval != null)
            {
                // The final volume is the category volume times the caller's volume, for example
                // 0.8 × 0.5 = 0.4. The pitch is random in the range 0.6 to 1.4 only when asked.
                // The loop flag is true only for ST_LoopingSounds, and the special-select flag
                // only for ST_Select.
                retval.PlayRandomSoundClip(GetSoundVolume(soundType) * volume,
                                           is3DSound,
                                           pos,
                                           (randomPitch ? Random.Range(0.6f, 1.4f) : 1.0f),
                                           soundType == SoundDataCollection.SoundType.ST_LoopingSounds,
                                           soundType == SoundDataCollection.SoundType.ST_Select && hasSpecialSelectSound,
                                           DistanceMultiply);
            }
        }    
    }

    public static void StopSound(UnitEntityType unitEntityType, BuildingEntityType buildingEntityType, SoundDataCollection.SoundType soundType, DinoType dinoType, PowerType powerType, FactionType chieftainType, bool is3DSound, Vector3 pos, bool randomPitch = false, float volume = 1.0f)
    {
        if (!Instance)
            return;

        if (WindowManager.Instance.IsLoadingWindowVisible)
            return;

        // Stops one sound of the first matching collection, then returns.
        foreach (SoundDataCollection dataCollection in Instance._soundData)
        {
            if (dataCollection.UnitEntityType == unitEntityType && dataCollection.BuildingEntityType == buildingEntityType && dataCollection.EntityDinoType == dinoType && dataCollection.EntitySoundType == soundType && dataCollection.EntityPowerType == powerType && dataCollection.FactionType == chieftainType)
            {
                dataCollection.StopOneSoundOfType();
                return;
            }
        }
    }
}
