// Stand-in for UnityEngine (Unity engine): AudioSource, AudioClip, AudioListener and the UnityEngine.Audio mixer types - play state kept over frame time, no sound output.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }
	public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }
	public enum AudioClipLoadType { DecompressOnLoad = 0, CompressedInMemory = 1, Streaming = 2 }
	public enum AudioVelocityUpdateMode { Auto = 0, Fixed = 1, Dynamic = 2 }

	/// <summary>Clip data: a length (samples / frequency). A blank clip has length 0.</summary>
	public sealed class AudioClip : Object
	{
		float[] m_Data = Array.Empty<float>();

		/// <summary>A blank placeholder clip (what Resources.Load gives for art without a file): length 0.</summary>
		public AudioClip() { }

		public int samples { get; private set; }
		public int channels { get; private set; } = 1;
		public int frequency { get; private set; } = 44100;
		public float length => frequency > 0 ? (float)samples / frequency : 0f;
		public bool loadInBackground => false;
		public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
		public AudioClipLoadType loadType => AudioClipLoadType.DecompressOnLoad;
		public bool preloadAudioData => true;
		public bool ambisonic => false;

		public bool LoadAudioData() => true;
		public bool UnloadAudioData() => true;

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			if (channels <= 0) throw new ArgumentException("Number of channels must be greater than zero.");
			if (frequency <= 0) throw new ArgumentException("Frequency must be greater than zero.");
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, m_Data = new float[Math.Max(0, lengthSamples) * channels] };
		}
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream) => Create(name, lengthSamples, channels, frequency, stream);

		public bool GetData(float[] data, int offsetSamples)
		{
			int start = offsetSamples * channels;
			for (int i = 0; i < data.Length; i++) data[i] = start + i < m_Data.Length ? m_Data[start + i] : 0f;
			return true;
		}
		public bool SetData(float[] data, int offsetSamples)
		{
			int start = offsetSamples * channels;
			for (int i = 0; i < data.Length && start + i < m_Data.Length; i++) m_Data[start + i] = data[i];
			return true;
		}
	}

	public class AudioBehaviour : Behaviour { }

	public sealed class AudioListener : AudioBehaviour
	{
		static float s_Volume = 1f;
		/// <summary>Master volume (0..1).</summary>
		public static float volume { get => s_Volume; set => s_Volume = Mathf.Clamp01(value); }
		/// <summary>Pauses every AudioSource that does not ignore listener pause.</summary>
		public static bool pause { get; set; }
		public AudioVelocityUpdateMode velocityUpdateMode { get; set; }

		static AudioListener()
		{
			UnityStandIn.Engine.OnReset += () => { s_Volume = 1f; pause = false; };
		}
	}

	/// <summary>Play state over frame time: a playing non-looping clip stops after its length (blank clips: next frame).</summary>
	public sealed class AudioSource : AudioBehaviour, UnityStandIn.ITicked
	{
		[SerializeField] AudioClip m_audioClip;
		[SerializeField] bool m_PlayOnAwake = true;
		[SerializeField] float m_Volume = 1f;
		[SerializeField] float m_Pitch = 1f;
		[SerializeField] bool m_Loop;
		[SerializeField] bool m_Mute;

		bool m_Playing, m_Paused;
		float m_Time;
		float m_DelayLeft;
		readonly List<float> m_OneShotsLeft = new List<float>();

		public AudioClip clip { get => m_audioClip; set { if (m_audioClip != value) { m_audioClip = value; m_Time = 0f; } } }
		public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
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
		public float panStereo { get; set; }
		public float reverbZoneMix { get; set; } = 1f;
		public bool bypassEffects { get; set; }
		public bool bypassListenerEffects { get; set; }
		public bool bypassReverbZones { get; set; }
		public bool ignoreListenerPause { get; set; }
		public bool ignoreListenerVolume { get; set; }
		public bool spatialize { get; set; }
		public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

		/// <summary>True while the clip (or a one-shot) is playing and not paused.</summary>
		public bool isPlaying => !m_Paused && (m_Playing || m_OneShotsLeft.Count > 0);
		/// <summary>Playback position in seconds.</summary>
		public float time
		{
			get => m_Time;
			set => m_Time = Mathf.Clamp(value, 0f, clip != null ? clip.length : 0f);
		}
		public int timeSamples
		{
			get => clip != null ? (int)(m_Time * clip.frequency) : 0;
			set => time = clip != null && clip.frequency > 0 ? (float)value / clip.frequency : 0f;
		}

		public void Play()
		{
			if (clip == null) return;
			if (m_Playing && !m_Paused) m_Time = 0f;
			m_Playing = true;
			m_Paused = false;
			m_DelayLeft = 0f;
			UnityStandIn.AudioLog.Record(this, clip, false);
			UnityStandIn.MediaTicker.Add(this);
		}
		public void Play(ulong delay) => PlayDelayed(clip != null && clip.frequency > 0 ? (float)delay / clip.frequency : 0f);
		public void PlayDelayed(float delay)
		{
			Play();
			m_DelayLeft = Mathf.Max(0f, delay);
		}
		public void PlayScheduled(double time) => PlayDelayed(0f);
		public void Stop()
		{
			m_Playing = false;
			m_Paused = false;
			m_Time = 0f;
			m_OneShotsLeft.Clear();
		}
		public void Pause() { if (isPlaying) m_Paused = true; }
		public void UnPause() { m_Paused = false; }

		public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null) return;
			m_OneShotsLeft.Add(clip.length);
			UnityStandIn.AudioLog.Record(this, clip, true);
			UnityStandIn.MediaTicker.Add(this);
		}

		/// <summary>As Unity: a temporary "One shot audio" object plays the clip and is destroyed after the clip's length.</summary>
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => PlayClipAtPoint(clip, position, 1f);
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
			if (clip == null) return;
			var go = new GameObject("One shot audio");
			go.transform.position = position;
			var source = go.AddComponent<AudioSource>();
			source.clip = clip;
			source.spatialBlend = 1f;
			source.volume = volume;
			source.Play();
			Object.Destroy(go, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
		}

		void OnEnable() { if (m_PlayOnAwake && clip != null) Play(); }
		void OnDisable() { Stop(); }

		public void SetScheduledStartTime(double time) { }
		public void SetScheduledEndTime(double time) { }
		public void GetOutputData(float[] samples, int channel) { Array.Clear(samples, 0, samples.Length); }
		public void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Array.Clear(samples, 0, samples.Length); }

		bool UnityStandIn.ITicked.Tick(float scaledDelta, float unscaledDelta)
		{
			if (this == null) return false;
			if (!m_Playing && m_OneShotsLeft.Count == 0) return false;
			if (m_Paused || (AudioListener.pause && !ignoreListenerPause)) return true;
			float dt = unscaledDelta * Mathf.Abs(m_Pitch);
			for (int i = m_OneShotsLeft.Count - 1; i >= 0; i--)
			{
				m_OneShotsLeft[i] -= dt;
				if (m_OneShotsLeft[i] <= 0f) m_OneShotsLeft.RemoveAt(i);
			}
			if (m_Playing)
			{
				if (m_DelayLeft > 0f) { m_DelayLeft -= unscaledDelta; return true; }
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

	public enum FFTWindow { Rectangular = 0, Triangle = 1, Hamming = 2, Hanning = 3, Blackman = 4, BlackmanHarris = 5 }
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> m_Params = new Dictionary<string, float>();
		public AudioMixerGroup outputAudioMixerGroup { get; set; }
		public AudioMixer() { }
		/// <summary>Exposed parameters are created when first set.</summary>
		public bool SetFloat(string name, float value) { m_Params[name] = value; return true; }
		public bool GetFloat(string name, out float value) => m_Params.TryGetValue(name, out value);
		public bool ClearFloat(string name) => m_Params.Remove(name);
		public AudioMixerGroup[] FindMatchingGroups(string subPath) => Array.Empty<AudioMixerGroup>();
		public AudioMixerSnapshot FindSnapshot(string name) => new AudioMixerSnapshot { name = name, audioMixer = this };
		public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach) { }
	}

	public class AudioMixerGroup : Object
	{
		public AudioMixer audioMixer { get; set; }
	}

	public class AudioMixerSnapshot : Object
	{
		public AudioMixer audioMixer { get; set; }
		public void TransitionTo(float timeToReach) { }
	}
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
