// Stand-in for UnityEngine (Unity engine): internal per-frame clock that advances playing audio, video and particle systems.
using System;
using System.Collections.Generic;

namespace UnityStandIn
{
	/// <summary>Things that advance with the frame loop without being MonoBehaviours (AudioSource, VideoPlayer, ParticleSystem).</summary>
	internal interface ITicked
	{
		/// <summary>Advances by the frame's time; returns false when it no longer needs ticking.</summary>
		bool Tick(float scaledDelta, float unscaledDelta);
	}

	internal static class MediaTicker
	{
		static readonly List<ITicked> s_Items = new List<ITicked>();
		static readonly HashSet<ITicked> s_Set = new HashSet<ITicked>();

		static MediaTicker()
		{
			Engine.OnPreUpdate += TickAll;
			Engine.OnReset += () => { s_Items.Clear(); s_Set.Clear(); };
		}

		internal static void Add(ITicked item)
		{
			if (s_Set.Add(item)) s_Items.Add(item);
		}

		internal static void Remove(ITicked item)
		{
			if (s_Set.Remove(item)) s_Items.Remove(item);
		}

		static void TickAll()
		{
			if (s_Items.Count == 0) return;
			float dt = UnityEngine.Time.deltaTime, udt = UnityEngine.Time.unscaledDeltaTime;
			foreach (var item in s_Items.ToArray())
			{
				bool keep;
				try { keep = item.Tick(dt, udt); }
				catch (Exception e) { UnityEngine.Debug.LogException(e); keep = false; }
				if (!keep) Remove(item);
			}
		}
	}
}
