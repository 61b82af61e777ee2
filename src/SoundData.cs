using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The sound table, loaded from Resources "Data/SoundData": every SoundDefinition by ID for
/// SoundManager, the queue clicks, and the faction-wide effect sounds that are registered with
/// EffectSoundManager when a match starts.
/// </summary>
[CreateAssetMenu(fileName = "SoundData", menuName = "Data/SoundData", order = 1)]
public class SoundData : ScriptableObject
{
	/// <summary>
	/// Effect sounds of one kind for one faction (FT_None: for every faction), and for one unit type
	/// (ET_None: sounds that belong to no unit, such as victory).
	/// </summary>
	[Serializable]
	public class FactionSoundSet
	{
		public FactionType faction = FactionType.FT_None;
		public UnitEntityType unitType = UnitEntityType.ET_None;
		public SoundDataCollection.SoundType soundType = SoundDataCollection.SoundType.ST_None;
		public AudioClip[] clips = new AudioClip[0];
		public int amountOfSources = 1;
		public float delay = EffectSoundManager.SOUND_DELAY_TIME;
	}

	#region Variables
	[Header("Sounds played by ID")]
	public List<SoundDefinition> soundDefinitions = new List<SoundDefinition>();

	[Header("Construction queue")]
	public AudioClip[] AddQueueAudioClip = new AudioClip[0];
	public AudioClip[] CancelQueueAdioClip = new AudioClip[0];

	[Header("Faction effect sounds")]
	public List<FactionSoundSet> factionSounds = new List<FactionSoundSet>();

	/// <summary>
	/// The faction InitSoundsForFaction was last called with.
	/// </summary>
	public static FactionType CurrentFaction { get; private set; }

	private Dictionary<string, List<SoundDefinition>> _definitionsByID;
	#endregion

	#region Lookup
	/// <summary>
	/// All definitions with this ID, so the caller can pick one at random. With noDuplication the
	/// previously played definition is left out, unless it is the only one.
	/// </summary>
	public SoundDefinition[] GetSoundDefinition(string id, SoundDefinition previous, bool noDuplication)
	{
		if (_definitionsByID == null)
		{
			BuildIndex();
		}
		List<SoundDefinition> found;
		if (id == null || !_definitionsByID.TryGetValue(id, out found))
		{
			return new SoundDefinition[0];
		}
		if (noDuplication && previous != null && found.Count > 1 && found.Contains(previous))
		{
			List<SoundDefinition> others = new List<SoundDefinition>(found);
			others.Remove(previous);
			return others.ToArray();
		}
		return found.ToArray();
	}

	private void BuildIndex()
	{
		_definitionsByID = new Dictionary<string, List<SoundDefinition>>();
		foreach (SoundDefinition definition in soundDefinitions)
		{
			if (definition == null || string.IsNullOrEmpty(definition.ID))
			{
				continue;
			}
			List<SoundDefinition> list;
			if (!_definitionsByID.TryGetValue(definition.ID, out list))
			{
				list = new List<SoundDefinition>();
				_definitionsByID.Add(definition.ID, list);
			}
			list.Add(definition);
		}
	}
	#endregion

	#region Faction sounds
	/// <summary>
	/// Registers the effect sounds of the local player's faction (and those for every faction)
	/// with EffectSoundManager, keyed by that faction.
	/// </summary>
	public static void InitSoundsForFaction(FactionType faction)
	{
		CurrentFaction = faction;
		SoundData data = Data.SoundData;
		if (data == null)
		{
			return;
		}
		foreach (FactionSoundSet set in data.factionSounds)
		{
			if (set == null || set.clips == null || set.clips.Length == 0)
			{
				continue;
			}
			if (set.faction == FactionType.FT_None || (set.faction & faction) != 0)
			{
				EffectSoundManager.AddSoundData(set.clips, set.unitType, BuildingEntityType.ET_None, set.soundType, DinoType.DT_None, PowerType.PT_None, faction, set.amountOfSources, set.delay);
			}
		}
	}
	#endregion
}
