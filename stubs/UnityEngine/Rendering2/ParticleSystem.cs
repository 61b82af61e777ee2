// Stand-in for UnityEngine (Unity engine): ParticleSystem play state and module settings (no particles are simulated or drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
	public enum ParticleSystemCurveMode { Constant = 0 }
	public enum ParticleSystemGradientMode { Color = 0, Gradient = 1 }

	/// <summary>The renderer of a particle system (code tells it apart from mesh renderers by type).</summary>
	public sealed class ParticleSystemRenderer : Renderer { }

	/// <summary>Play state and settings. A non-looping system stops emitting after its duration and stops playing
	/// when its last particles (start lifetime) have run out, in frame time.</summary>
	public sealed class ParticleSystem : Component, UnityStandIn.ITicked
	{
		[Serializable]
		public struct MinMaxCurve
		{
			public ParticleSystemCurveMode mode;
			public float constantMin;
			public float constantMax;

			public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; }

			public float constant { get => constantMax; set { constantMax = value; constantMin = value; } }
			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}

		[Serializable]
		public struct MinMaxGradient
		{
			public ParticleSystemGradientMode mode;
			public Color colorMin;
			public Color colorMax;
			public Gradient gradientMax;

			public MinMaxGradient(Color color) { mode = ParticleSystemGradientMode.Color; colorMin = colorMax = color; gradientMax = new Gradient(); }
			public MinMaxGradient(Gradient gradient) { mode = ParticleSystemGradientMode.Gradient; colorMin = colorMax = Color.white; gradientMax = gradient ?? new Gradient(); }

			public Color color { get => colorMax; set => colorMax = value; }
			public Gradient gradient { get => gradientMax ??= new Gradient(); set => gradientMax = value; }
			public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
			public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
		}

		/// <summary>Module views write straight through to their particle system, as Unity's do.</summary>
		public struct MainModule
		{
			readonly ParticleSystem m_PS;
			internal MainModule(ParticleSystem ps) { m_PS = ps; }
			public float duration { get => m_PS.m_Duration; set { if (m_PS.isPlaying) throw new InvalidOperationException("Setting the duration while the system is playing is not supported."); m_PS.m_Duration = Mathf.Max(0.05f, value); } }
			public bool loop { get => m_PS.m_Loop; set => m_PS.m_Loop = value; }
			public MinMaxCurve startLifetime { get => m_PS.m_StartLifetime; set => m_PS.m_StartLifetime = value; }
			public MinMaxGradient startColor { get => m_PS.m_StartColor; set => m_PS.m_StartColor = value; }
			public bool playOnAwake { get => m_PS.m_PlayOnAwake; set => m_PS.m_PlayOnAwake = value; }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem m_PS;
			internal EmissionModule(ParticleSystem ps) { m_PS = ps; }
			public bool enabled { get => m_PS.m_EmissionEnabled; set => m_PS.m_EmissionEnabled = value; }
		}

		public struct ColorOverLifetimeModule
		{
			readonly ParticleSystem m_PS;
			internal ColorOverLifetimeModule(ParticleSystem ps) { m_PS = ps; }
			public bool enabled { get => m_PS.m_ColorOverLifetimeEnabled; set => m_PS.m_ColorOverLifetimeEnabled = value; }
			public MinMaxGradient color { get => m_PS.m_ColorOverLifetime; set => m_PS.m_ColorOverLifetime = value; }
		}

		[SerializeField] internal float m_Duration = 5f;
		[SerializeField] internal bool m_Loop = true;
		[SerializeField] internal MinMaxCurve m_StartLifetime = 5f;
		[SerializeField] internal MinMaxGradient m_StartColor = Color.white;
		[SerializeField] internal bool m_PlayOnAwake = true;
		[SerializeField] internal bool m_EmissionEnabled = true;
		[SerializeField] internal bool m_ColorOverLifetimeEnabled;
		[SerializeField] internal MinMaxGradient m_ColorOverLifetime = new Gradient();

		[NonSerialized] bool m_Playing, m_Paused, m_Emitting;
		[NonSerialized] float m_Time, m_AliveFor;

		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);
		public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

		public bool isPlaying => m_Playing && !m_Paused;
		public bool isStopped => !m_Playing && !m_Paused;
		/// <summary>Playback position in seconds within the duration.</summary>
		public float time { get => m_Time; set => m_Time = Mathf.Max(0f, value); }

		IEnumerable<ParticleSystem> Targets(bool withChildren)
		{
			if (!withChildren || gameObject == null) { yield return this; yield break; }
			foreach (var ps in gameObject.GetComponentsInChildren<ParticleSystem>(true)) yield return ps;
		}

		void OnEnable() { if (m_PlayOnAwake && !m_Playing) Play(false); }
		void OnDisable() { Finish(); }

		public void Play() => Play(true);
		public void Play(bool withChildren)
		{
			foreach (var ps in Targets(withChildren))
			{
				ps.m_AliveFor = 0f;
				ps.m_Playing = true; ps.m_Paused = false; ps.m_Emitting = true;
				UnityStandIn.MediaTicker.Add(ps);
			}
		}
		public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
		public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
		/// <summary>StopEmitting lets the live particles run out (start lifetime); StopEmittingAndClear stops at once.</summary>
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
			foreach (var ps in Targets(withChildren))
			{
				ps.m_Emitting = false;
				ps.m_Paused = false;
				ps.m_Time = 0f;
				if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear || !ps.m_Playing) ps.Finish();
				else ps.m_AliveFor = 0f;
			}
		}
		public void Pause() => Pause(true);
		public void Pause(bool withChildren) { foreach (var ps in Targets(withChildren)) if (ps.m_Playing) ps.m_Paused = true; }
		/// <summary>Removes the live particles: a stopped-emitting system finishes at once.</summary>
		public void Clear() => Clear(true);
		public void Clear(bool withChildren) { foreach (var ps in Targets(withChildren)) if (!ps.m_Emitting) ps.Finish(); }

		void Finish()
		{
			m_Playing = false; m_Paused = false; m_Emitting = false;
			UnityStandIn.MediaTicker.Remove(this);
		}

		bool UnityStandIn.ITicked.Tick(float scaledDelta, float unscaledDelta)
		{
			if (this == null || !m_Playing) return false;
			if (m_Paused) return true;
			if (m_Emitting)
			{
				// Always scaled time: the stub has no main.useUnscaledTime, so a system here never
				// runs on unscaled time as Unity's can.
				m_Time += scaledDelta;
				if (m_Time >= m_Duration)
				{
					if (m_Loop) m_Time %= m_Duration;
					else { m_Time = m_Duration; m_Emitting = false; m_AliveFor = 0f; }
				}
				return true;
			}
			m_AliveFor += scaledDelta;
			if (m_AliveFor >= m_StartLifetime.constantMax) { Finish(); return false; }
			return true;
		}
	}
}
