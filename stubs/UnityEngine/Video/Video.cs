// Stand-in for UnityEngine.Video (Unity video): VideoPlayer and VideoClip - play state over frame time and the player's events, no decoding or drawing.
using System.Collections.Generic;

namespace UnityEngine.Video
{
	public enum VideoSource { VideoClip = 0, Url = 1 }

	/// <summary>A clip's timing. A blank clip (placeholder) has length 0.</summary>
	public sealed class VideoClip : Object
	{
		public VideoClip() { }
		public ulong frameCount { get; set; }
		public double frameRate { get; set; } = 30.0;
		public double length => frameRate > 0 ? frameCount / frameRate : 0.0;
	}

	/// <summary>Plays in frame time (unscaled). The stand-in cannot read a URL's media, so a URL or blank clip has length 0:
	/// it ends on the first frame after Play, raising loopPointReached (and, when enabled, frameReady for frame 0).</summary>
	public sealed class VideoPlayer : Behaviour, UnityStandIn.ITicked
	{
		public delegate void EventHandler(VideoPlayer source);
		public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

		public event EventHandler loopPointReached;
		public event FrameReadyEventHandler frameReady;

		[SerializeField] VideoClip m_VideoClip;
		[SerializeField] string m_Url = "";
		[SerializeField] VideoSource m_Source;
		[SerializeField] bool m_PlayOnAwake = true;
		[SerializeField] bool m_Looping;

		[System.NonSerialized] bool m_Playing, m_Paused;
		[System.NonSerialized] double m_Time;
		[System.NonSerialized] long m_Frame = -1;
		readonly Dictionary<ushort, float> m_DirectVolumes = new Dictionary<ushort, float>();
		readonly Dictionary<ushort, AudioSource> m_TargetSources = new Dictionary<ushort, AudioSource>();

		public VideoSource source { get => m_Source; set => m_Source = value; }
		public VideoClip clip { get => m_VideoClip; set => m_VideoClip = value; }
		public string url { get => m_Url; set => m_Url = value ?? ""; }
		public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
		public bool sendFrameReadyEvents { get; set; }
		public float playbackSpeed { get; set; } = 1f;
		public float targetCameraAlpha { get; set; } = 1f;
		public RenderTexture targetTexture { get; set; }
		double frameRate => source == VideoSource.VideoClip && clip != null ? clip.frameRate : 30.0;
		/// <summary>Length in seconds: the clip's, or 0 for a URL (not decoded by the stand-in).</summary>
		public double length => source == VideoSource.VideoClip && clip != null ? clip.length : 0.0;
		public double time { get => m_Time; set { m_Time = value < 0 ? 0 : value; m_Frame = (long)(m_Time * frameRate); } }

		public void SetDirectAudioVolume(ushort trackIndex, float volume) => m_DirectVolumes[trackIndex] = Mathf.Clamp01(volume);
		public void SetTargetAudioSource(ushort trackIndex, AudioSource source) => m_TargetSources[trackIndex] = source;

		/// <summary>Starts from the beginning (or resumes when paused).</summary>
		public void Play()
		{
			if (!m_Paused) { m_Time = 0.0; m_Frame = -1; }
			m_Playing = true;
			m_Paused = false;
			UnityStandIn.MediaTicker.Add(this);
		}
		public void Pause() { if (m_Playing) m_Paused = true; }
		public void Stop()
		{
			m_Playing = false; m_Paused = false;
			m_Time = 0.0; m_Frame = -1;
			UnityStandIn.MediaTicker.Remove(this);
		}

		void OnEnable() { if (m_PlayOnAwake && (m_Source == VideoSource.Url ? m_Url.Length > 0 : m_VideoClip != null)) Play(); }
		void OnDisable() { Stop(); }

		bool UnityStandIn.ITicked.Tick(float scaledDelta, float unscaledDelta)
		{
			if (this == null || !m_Playing) return false;
			if (m_Paused) return true;
			m_Frame++;
			if (sendFrameReadyEvents) frameReady?.Invoke(this, m_Frame);
			m_Time += unscaledDelta * playbackSpeed;
			double len = length;
			if (m_Time < len) return true;
			if (m_Looping)
			{
				m_Time = len > 0 ? m_Time % len : 0.0;
				m_Frame = (long)(m_Time * frameRate);
			}
			else
			{
				m_Playing = false;
				m_Time = len;
			}
			loopPointReached?.Invoke(this);
			return m_Playing;
		}
	}
}
