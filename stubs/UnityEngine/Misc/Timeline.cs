// Stand-in for UnityEngine.Timeline (Unity Timeline package): tracks holding clips of playable assets, and the track attributes.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class TrackClipTypeAttribute : Attribute
	{
		public readonly Type inspectedType;
		public readonly bool allowAutoCreate;
		public TrackClipTypeAttribute(Type clipClass) : this(clipClass, true) { }
		public TrackClipTypeAttribute(Type clipClass, bool allowAutoCreate) { inspectedType = clipClass; this.allowAutoCreate = allowAutoCreate; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class TrackBindingTypeAttribute : Attribute
	{
		public readonly Type type;
		public TrackBindingTypeAttribute(Type type) { this.type = type; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class TrackColorAttribute : Attribute
	{
		public Color color { get; private set; }
		public TrackColorAttribute(float r, float g, float b) { color = new Color(r, g, b); }
	}

	/// <summary>A clip on a track: its asset and its place in time.</summary>
	[Serializable]
	public class TimelineClip
	{
		public Object asset;
		public string displayName = "";
		public double start;
		public double duration = 5d;
		public double end { get { return start + duration; } }
		[NonSerialized] internal TrackAsset m_Parent;
	}

	/// <summary>A track: its clips (data files list them in "m_Clips"); the mixer is a plain playable with one input per clip.</summary>
	[Serializable]
	public abstract class TrackAsset : PlayableAsset
	{
		[SerializeField] List<TimelineClip> m_Clips = new List<TimelineClip>();

		public IEnumerable<TimelineClip> GetClips()
		{
			if (m_Clips == null) m_Clips = new List<TimelineClip>();
			foreach (TimelineClip c in m_Clips) if (c != null) c.m_Parent = this;
			return m_Clips.ToArray();
		}

		public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
		{
			return Playable.Create(graph, inputCount);
		}
	}
}
