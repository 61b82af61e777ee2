// Stand-in for UnityEngine (Unity engine): AudioSource, AudioClip, AudioListener and the UnityEngine.Audio namespace - play state kept over frame time, no sound output.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AudioRolloffMode { Linear = 1 }

	/// <summary>Clip data: a length (samples / frequency). A blank clip (placeholder) has length 0.</summary>
	public sealed class AudioClip : Object
	{
		/// <summary>A blank placeholder clip (what Resources.Load gives for art without a file): length 0.</summary>
		public AudioClip() { }

		public int samples { get; private set; }
		public int frequency { get; private set; } = 44100;
		public float length => frequency > 0 ? (float)samples / frequency : 0f;
	}

	public sealed class AudioListener : Behaviour
	{
		static float s_Volume = 1f;
		/// <summary>Pauses the playback clock of every AudioSource.</summary>
		public static bool pause { get; set; }

		static AudioListener()
		{
			UnityStandIn.Engine.OnReset += () => { s_Volume = 1f; pause = false; };
		}
	}

	/// <summary>Play state over frame time (unscaled, times pitch): a playing non-looping clip stops after its length
	/// (a blank clip on the next frame); one-shots count as playing until their clip's length has passed.</summary>
	public sealed class AudioSource : Behaviour, UnityStandIn.ITicked
	{
		[SerializeField] AudioClip m_audioClip;
		[SerializeField] bool m_PlayOnAwake = true;
		[SerializeField] float m_Volume = 1f;
		[SerializeField] float m_Pitch = 1f;
		[SerializeField] bool m_Loop;
		[SerializeField] bool m_Mute;

		[NonSerialized] bool m_Playing, m_Paused;
		[NonSerialized] float m_Time;
		[NonSerialized] readonly List<float> m_OneShotsLeft = new List<float>();

		public AudioClip clip { get => m_audioClip; set { if (m_audioClip != value) { m_audioClip = value; m_Time = 0f; } } }
		/// <summary>0..1 (clamped).</summary>
		public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
		/// <summary>-3..3 (clamped).</summary>
		public float pitch { get => m_Pitch; set => m_Pitch = Mathf.Clamp(value, -3f, 3f); }
		public bool loop { get => m_Loop; set => m_Loop = value; }
		public bool mute { get => m_Mute; set => m_Mute = value; }
		public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
		public int priority { get; set; } = 128;
		public float spatialBlend { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public AudioRolloffMode rolloffMode { get; set; }
		public float spread { get; set; }
		public float dopplerLevel { get; set; } = 1f;

		/// <summary>True while the clip (or a one-shot) is playing and not paused.</summary>
		public bool isPlaying => !m_Paused && (m_Playing || m_OneShotsLeft.Count > 0);
		/// <summary>Playback position in seconds (0..clip length).</summary>
		public float time
		{
			get => m_Time;
			set => m_Time = Mathf.Clamp(value, 0f, clip != null ? clip.length : 0f);
		}

		/// <summary>Plays the clip from time (restarts if already playing, resumes if paused).</summary>
		public void Play()
		{
			if (clip == null) return;
			if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
			if (m_Playing && !m_Paused) m_Time = 0f;
			m_Playing = true;
			m_Paused = false;
			UnityStandIn.AudioLog.Record(this, clip, false);
			UnityStandIn.MediaTicker.Add(this);
		}
		public void Stop()
		{
			m_Playing = false;
			m_Paused = false;
			m_Time = 0f;
			m_OneShotsLeft.Clear();
		}
		public void Pause() { if (isPlaying) m_Paused = true; }

		public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null) return;
			if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
			m_OneShotsLeft.Add(clip.length);
			UnityStandIn.AudioLog.Record(this, clip, true);
			UnityStandIn.MediaTicker.Add(this);
		}

		/// <summary>Plays the clip on a new object at position, destroyed once the clip has played.</summary>
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
			var go = new GameObject("One shot audio");
			go.transform.position = position;
			var source = go.AddComponent<AudioSource>();
			source.clip = clip;
			source.volume = volume;
			source.Play();
			Destroy(go, clip.length);
		}

		void OnEnable() { if (m_PlayOnAwake && clip != null) Play(); }
		void OnDisable() { Stop(); }

		bool UnityStandIn.ITicked.Tick(float scaledDelta, float unscaledDelta)
		{
			if (this == null) return false;
			if (!m_Playing && m_OneShotsLeft.Count == 0) return false;
			if (m_Paused || AudioListener.pause) return true;
			float dt = unscaledDelta * Mathf.Abs(m_Pitch);
			for (int i = m_OneShotsLeft.Count - 1; i >= 0; i--)
			{
				m_OneShotsLeft[i] -= dt;
				if (m_OneShotsLeft[i] <= 0f) m_OneShotsLeft.RemoveAt(i);
			}
			if (m_Playing)
			{
				float len = clip != null ? clip.length : 0f;
				m_Time += dt;
				if (m_Time >= len)
				{
					if (m_Loop && len > 0f) m_Time %= len;
					else if (!m_Loop) { m_Playing = false; m_Time = 0f; }
					else m_Time = 0f;
				}
			}
			return m_Playing || m_OneShotsLeft.Count > 0;
		}
	}
}

namespace UnityEngine.Audio
{
	/// <summary>A mixer output (src imports this namespace without using its members).</summary>
	public class AudioMixerGroup : Object { }
}

namespace UnityStandIn
{
	/// <summary>Stand-in-only record of what the game asked to play (tests read it; nothing is heard).</summary>
	public static class AudioLog
	{
		public struct Entry
		{
			public string Source;
			public string Clip;
			public bool OneShot;
			public int Frame;
		}

		public static readonly List<Entry> Played = new List<Entry>();

		static AudioLog()
		{
			Engine.OnReset += () => Played.Clear();
		}

		internal static void Record(UnityEngine.AudioSource source, UnityEngine.AudioClip clip, bool oneShot)
		{
			if (Played.Count > 10000) Played.RemoveRange(0, 5000);
			Played.Add(new Entry { Source = source.gameObject != null ? source.gameObject.name : "", Clip = clip.name, OneShot = oneShot, Frame = UnityEngine.Time.frameCount });
		}
	}
}
