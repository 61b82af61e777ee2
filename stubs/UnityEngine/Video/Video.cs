// Stand-in for UnityEngine.Video (Unity video): VideoPlayer and VideoClip - play state over frame time and the player's events, no decoding or drawing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
	public enum VideoSource { VideoClip = 0, Url = 1 }
	public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }
	public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2, APIOnly = 3 }
	public enum VideoAspectRatio { NoScaling = 0, FitVertically = 1, FitHorizontally = 2, FitInside = 3, FitOutside = 4, Stretch = 5 }
	public enum VideoTimeSource { AudioDSPTimeSource = 0, GameTimeSource = 1 }

	/// <summary>A clip's timing. A blank clip (placeholder) has length 0.</summary>
	public sealed class VideoClip : Object
	{
		public VideoClip() { }
		public string originalPath { get; set; } = "";
		public ulong frameCount { get; set; }
		public double frameRate { get; set; } = 30.0;
		public double length => frameRate > 0 ? frameCount / frameRate : 0.0;
		public uint width { get; set; }
		public uint height { get; set; }
		public ushort audioTrackCount { get; set; }
	}

	/// <summary>Plays in frame time (unscaled). The stand-in cannot read a URL's media, so a URL or blank clip has length 0:
	/// it ends on the first frame after Play, raising loopPointReached (and, when enabled, frameReady for frame 0).</summary>
	public sealed class VideoPlayer : Behaviour, UnityStandIn.ITicked
	{
		public delegate void EventHandler(VideoPlayer source);
		public delegate void ErrorEventHandler(VideoPlayer source, string message);
		public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);
		public delegate void TimeEventHandler(VideoPlayer source, double seconds);

		public event EventHandler prepareCompleted;
		public event EventHandler loopPointReached;
		public event EventHandler started;
		public event EventHandler frameDropped;
		public event ErrorEventHandler errorReceived;
		public event EventHandler seekCompleted;
		public event TimeEventHandler clockResyncOccurred;
		public event FrameReadyEventHandler frameReady;

		[SerializeField] VideoClip m_VideoClip;
		[SerializeField] string m_Url = "";
		[SerializeField] VideoSource m_Source;
		[SerializeField] bool m_PlayOnAwake = true;
		[SerializeField] bool m_Looping;

		bool m_Playing, m_Paused, m_Prepared, m_StartedRaised;
		double m_Time;
		long m_Frame = -1;
		readonly Dictionary<ushort, float> m_DirectVolumes = new Dictionary<ushort, float>();
		readonly Dictionary<ushort, AudioSource> m_TargetSources = new Dictionary<ushort, AudioSource>();
		readonly Dictionary<ushort, bool> m_TrackEnabled = new Dictionary<ushort, bool>();

		public VideoSource source { get => m_Source; set => m_Source = value; }
		public VideoClip clip { get => m_VideoClip; set { m_VideoClip = value; m_Prepared = false; } }
		public string url { get => m_Url; set { m_Url = value ?? ""; m_Prepared = false; } }
		public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
		public bool isLooping { get => m_Looping; set => m_Looping = value; }
		public bool waitForFirstFrame { get; set; } = true;
		public bool skipOnDrop { get; set; } = true;
		public bool sendFrameReadyEvents { get; set; }
		public float playbackSpeed { get; set; } = 1f;
		public VideoRenderMode renderMode { get; set; } = VideoRenderMode.CameraFarPlane;
		public Camera targetCamera { get; set; }
		public float targetCameraAlpha { get; set; } = 1f;
		public RenderTexture targetTexture { get; set; }
		public Renderer targetMaterialRenderer { get; set; }
		public string targetMaterialProperty { get; set; } = "_MainTex";
		public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitHorizontally;
		public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
		public VideoTimeSource timeSource { get; set; } = VideoTimeSource.GameTimeSource;
		public ushort controlledAudioTrackCount { get; set; } = 1;
		public Texture texture => null;

		public bool isPlaying => m_Playing && !m_Paused;
		public bool isPaused => m_Paused;
		public bool isPrepared => m_Prepared;
		public bool canSetTime => true;
		public bool canStep => true;
		public double frameRate => source == VideoSource.VideoClip && clip != null ? clip.frameRate : 30.0;
		public ulong frameCount => source == VideoSource.VideoClip && clip != null ? clip.frameCount : 0UL;
		/// <summary>Length in seconds: the clip's, or 0 for a URL (not decoded by the stand-in).</summary>
		public double length => source == VideoSource.VideoClip && clip != null ? clip.length : 0.0;
		public double time { get => m_Time; set { m_Time = Math.Max(0.0, value); m_Frame = (long)(m_Time * frameRate); } }
		public long frame { get => m_Frame; set => time = value / frameRate; }

		public void SetDirectAudioVolume(ushort trackIndex, float volume) => m_DirectVolumes[trackIndex] = Mathf.Clamp01(volume);
		public float GetDirectAudioVolume(ushort trackIndex) => m_DirectVolumes.TryGetValue(trackIndex, out var v) ? v : 1f;
		public void SetDirectAudioMute(ushort trackIndex, bool mute) { }
		public void SetTargetAudioSource(ushort trackIndex, AudioSource source) => m_TargetSources[trackIndex] = source;
		public AudioSource GetTargetAudioSource(ushort trackIndex) => m_TargetSources.TryGetValue(trackIndex, out var s) ? s : null;
		public void EnableAudioTrack(ushort trackIndex, bool enabled) => m_TrackEnabled[trackIndex] = enabled;
		public bool IsAudioTrackEnabled(ushort trackIndex) => !m_TrackEnabled.TryGetValue(trackIndex, out var e) || e;

		public void Prepare()
		{
			if (m_Prepared) return;
			m_Prepared = true;
			prepareCompleted?.Invoke(this);
		}

		public void Play()
		{
			if (!m_Prepared) Prepare();
			if (!m_Paused) { m_Time = 0.0; m_Frame = -1; m_StartedRaised = false; }
			m_Playing = true;
			m_Paused = false;
			UnityStandIn.MediaTicker.Add(this);
		}
		public void Pause() { if (m_Playing) m_Paused = true; }
		public void Stop()
		{
			m_Playing = false; m_Paused = false; m_Prepared = false;
			m_Time = 0.0; m_Frame = -1;
			UnityStandIn.MediaTicker.Remove(this);
		}
		void OnEnable() { if (m_PlayOnAwake && (m_Source == VideoSource.Url ? m_Url.Length > 0 : m_VideoClip != null)) Play(); }
		void OnDisable() { Stop(); }

		public void StepForward() { m_Frame++; m_Time = m_Frame / frameRate; }

		bool UnityStandIn.ITicked.Tick(float scaledDelta, float unscaledDelta)
		{
			if (this == null || !m_Playing) return false;
			if (m_Paused) return true;
			if (!m_StartedRaised) { m_StartedRaised = true; started?.Invoke(this); }
			m_Frame++;
			if (sendFrameReadyEvents) frameReady?.Invoke(this, m_Frame);
			m_Time += unscaledDelta * playbackSpeed;
			double len = length;
			if (m_Time >= len)
			{
				if (m_Looping)
				{
					m_Time = len > 0 ? m_Time % len : 0.0;
					m_Frame = (long)(m_Time * frameRate);
					loopPointReached?.Invoke(this);
					return m_Playing;
				}
				m_Playing = false;
				m_Time = len;
				loopPointReached?.Invoke(this);
				return m_Playing;
			}
			return true;
		}
	}
}
