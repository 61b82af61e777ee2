// Stand-in for UnityEngine (Unity engine): ParticleSystem play state and module settings (no particles are simulated or drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
	public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
	public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }
	public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
	public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }
	public enum ParticleSystemStopAction { None = 0, Disable = 1, Destroy = 2, Callback = 3 }
	public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4, None = 5 }

	/// <summary>A renderer of particles; GetType() distinguishes it from the mesh renderers.</summary>
	public sealed class ParticleSystemRenderer : Renderer
	{
		public ParticleSystemRenderMode renderMode { get; set; }
		public Mesh mesh { get; set; }
		public float lengthScale { get; set; } = 2f;
		public float velocityScale { get; set; }
		public Material trailMaterial { get; set; }
		public float maxParticleSize { get; set; } = 0.5f;
	}

	/// <summary>Play state and settings. A non-looping system stops by itself after duration + start lifetime of frame time.</summary>
	public sealed class ParticleSystem : Component, UnityStandIn.ITicked
	{
		[Serializable]
		public struct MinMaxCurve
		{
			public ParticleSystemCurveMode mode;
			public float constantMin;
			public float constantMax;
			public float curveMultiplier;
			public AnimationCurve curveMin;
			public AnimationCurve curveMax;

			public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; curveMultiplier = 1f; curveMin = curveMax = null; }
			public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1f; curveMin = curveMax = null; }

			public float constant { get => constantMax; set { constantMax = value; constantMin = value; } }
			public AnimationCurve curve { get => curveMax; set => curveMax = value; }
			public float Evaluate(float time) => mode == ParticleSystemCurveMode.TwoConstants ? Mathf.Lerp(constantMin, constantMax, 0.5f) : constantMax;
			public float Evaluate(float time, float lerpFactor) => mode == ParticleSystemCurveMode.TwoConstants ? Mathf.Lerp(constantMin, constantMax, lerpFactor) : constantMax;
			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}

		[Serializable]
		public struct MinMaxGradient
		{
			public ParticleSystemGradientMode mode;
			public Color colorMin;
			public Color colorMax;
			public Gradient gradientMin;
			public Gradient gradientMax;

			public MinMaxGradient(Color color) { mode = ParticleSystemGradientMode.Color; colorMin = colorMax = color; gradientMin = null; gradientMax = new Gradient(); }
			public MinMaxGradient(Gradient gradient) { mode = ParticleSystemGradientMode.Gradient; colorMin = colorMax = Color.white; gradientMin = null; gradientMax = gradient ?? new Gradient(); }
			public MinMaxGradient(Color min, Color max) { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; gradientMin = null; gradientMax = new Gradient(); }

			public Color color { get => colorMax; set => colorMax = value; }
			public Gradient gradient { get => gradientMax ??= new Gradient(); set => gradientMax = value; }
			public Color Evaluate(float time) => mode == ParticleSystemGradientMode.Gradient ? gradient.Evaluate(time) : colorMax;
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
			public bool prewarm { get => m_PS.m_Prewarm; set => m_PS.m_Prewarm = value; }
			public MinMaxCurve startDelay { get => m_PS.m_StartDelay; set => m_PS.m_StartDelay = value; }
			public MinMaxCurve startLifetime { get => m_PS.m_StartLifetime; set => m_PS.m_StartLifetime = value; }
			public MinMaxCurve startSpeed { get => m_PS.m_StartSpeed; set => m_PS.m_StartSpeed = value; }
			public MinMaxCurve startSize { get => m_PS.m_StartSize; set => m_PS.m_StartSize = value; }
			public MinMaxCurve startRotation { get => m_PS.m_StartRotation; set => m_PS.m_StartRotation = value; }
			public MinMaxGradient startColor { get => m_PS.m_StartColor; set => m_PS.m_StartColor = value; }
			public MinMaxCurve gravityModifier { get => m_PS.m_GravityModifier; set => m_PS.m_GravityModifier = value; }
			public float simulationSpeed { get => m_PS.m_SimulationSpeed; set => m_PS.m_SimulationSpeed = value; }
			public ParticleSystemSimulationSpace simulationSpace { get => m_PS.m_SimulationSpace; set => m_PS.m_SimulationSpace = value; }
			public ParticleSystemScalingMode scalingMode { get => m_PS.m_ScalingMode; set => m_PS.m_ScalingMode = value; }
			public bool playOnAwake { get => m_PS.m_PlayOnAwake; set => m_PS.m_PlayOnAwake = value; }
			public int maxParticles { get => m_PS.m_MaxParticles; set => m_PS.m_MaxParticles = value; }
			public ParticleSystemStopAction stopAction { get => m_PS.m_StopAction; set => m_PS.m_StopAction = value; }
			public bool useUnscaledTime { get => m_PS.m_UseUnscaledTime; set => m_PS.m_UseUnscaledTime = value; }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem m_PS;
			internal EmissionModule(ParticleSystem ps) { m_PS = ps; }
			public bool enabled { get => m_PS.m_EmissionEnabled; set => m_PS.m_EmissionEnabled = value; }
			public MinMaxCurve rateOverTime { get => m_PS.m_RateOverTime; set => m_PS.m_RateOverTime = value; }
			public MinMaxCurve rateOverDistance { get => m_PS.m_RateOverDistance; set => m_PS.m_RateOverDistance = value; }
			public float rateOverTimeMultiplier { get => m_PS.m_RateOverTime.constant; set => m_PS.m_RateOverTime.constant = value; }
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
		[SerializeField] internal bool m_Prewarm;
		[SerializeField] internal MinMaxCurve m_StartDelay = 0f;
		[SerializeField] internal MinMaxCurve m_StartLifetime = 5f;
		[SerializeField] internal MinMaxCurve m_StartSpeed = 5f;
		[SerializeField] internal MinMaxCurve m_StartSize = 1f;
		[SerializeField] internal MinMaxCurve m_StartRotation = 0f;
		[SerializeField] internal MinMaxGradient m_StartColor = Color.white;
		[SerializeField] internal MinMaxCurve m_GravityModifier = 0f;
		[SerializeField] internal float m_SimulationSpeed = 1f;
		[SerializeField] internal ParticleSystemSimulationSpace m_SimulationSpace;
		[SerializeField] internal ParticleSystemScalingMode m_ScalingMode = ParticleSystemScalingMode.Local;
		[SerializeField] internal bool m_PlayOnAwake = true;
		[SerializeField] internal int m_MaxParticles = 1000;
		[SerializeField] internal ParticleSystemStopAction m_StopAction;
		[SerializeField] internal bool m_UseUnscaledTime;
		[SerializeField] internal bool m_EmissionEnabled = true;
		[SerializeField] internal MinMaxCurve m_RateOverTime = 10f;
		[SerializeField] internal MinMaxCurve m_RateOverDistance = 0f;
		[SerializeField] internal bool m_ColorOverLifetimeEnabled;
		[SerializeField] internal MinMaxGradient m_ColorOverLifetime = new Gradient();

		bool m_Playing, m_Paused, m_Emitting;
		float m_Time, m_AliveFor;

		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);
		public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

		public bool isPlaying => m_Playing && !m_Paused;
		public bool isPaused => m_Paused;
		public bool isStopped => !m_Playing && !m_Paused;
		public bool isEmitting => m_Playing && m_Emitting && !m_Paused;
		/// <summary>Without simulated particles: the count is the emission rate while emitting.</summary>
		public int particleCount => isEmitting && m_EmissionEnabled ? Mathf.Min(m_MaxParticles, (int)m_RateOverTime.constant) : 0;
		public float time { get => m_Time; set => m_Time = Mathf.Max(0f, value); }
		public float totalTime => m_Time;
		public bool useAutoRandomSeed { get; set; } = true;
		public uint randomSeed { get; set; }

		IEnumerable<ParticleSystem> Targets(bool withChildren)
		{
			if (!withChildren || gameObject == null) { yield return this; yield break; }
			foreach (var ps in gameObject.GetComponentsInChildren<ParticleSystem>(true)) yield return ps;
		}

		void OnEnable() { if (m_PlayOnAwake && !m_Playing) Play(false); }
		void OnDisable() { m_Playing = false; m_Paused = false; m_Emitting = false; UnityStandIn.MediaTicker.Remove(this); }

		public void Play() => Play(true);
		public void Play(bool withChildren)
		{
			foreach (var ps in Targets(withChildren))
			{
				if (!ps.m_Paused) { ps.m_Time = ps.m_Playing ? ps.m_Time : 0f; ps.m_AliveFor = 0f; }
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
				if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear || !ps.m_Playing) ps.Finish();
				else ps.m_AliveFor = 0f;
			}
		}
		public void Pause() => Pause(true);
		public void Pause(bool withChildren) { foreach (var ps in Targets(withChildren)) if (ps.m_Playing) ps.m_Paused = true; }
		public void Clear() => Clear(true);
		public void Clear(bool withChildren) { foreach (var ps in Targets(withChildren)) if (!ps.m_Emitting) ps.Finish(); }
		public void Emit(int count) { }
		public void Simulate(float t) => Simulate(t, true, true);
		public void Simulate(float t, bool withChildren) => Simulate(t, withChildren, true);
		public void Simulate(float t, bool withChildren, bool restart)
		{
			foreach (var ps in Targets(withChildren))
			{
				if (restart) ps.m_Time = 0f;
				ps.m_Time += t;
				ps.m_Paused = true;
				ps.m_Playing = true;
			}
		}
		public bool IsAlive() => IsAlive(true);
		public bool IsAlive(bool withChildren)
		{
			foreach (var ps in Targets(withChildren)) if (ps.m_Playing) return true;
			return false;
		}

		void Finish()
		{
			bool was = m_Playing;
			m_Playing = false; m_Paused = false; m_Emitting = false;
			UnityStandIn.MediaTicker.Remove(this);
			if (was && m_StopAction != ParticleSystemStopAction.None && gameObject != null)
			{
				if (m_StopAction == ParticleSystemStopAction.Disable) gameObject.SetActive(false);
				else if (m_StopAction == ParticleSystemStopAction.Destroy) Object.Destroy(gameObject);
				else if (m_StopAction == ParticleSystemStopAction.Callback) gameObject.SendMessage("OnParticleSystemStopped", SendMessageOptions.DontRequireReceiver);
			}
		}

		bool UnityStandIn.ITicked.Tick(float scaledDelta, float unscaledDelta)
		{
			if (this == null) return false;
			if (!m_Playing) return false;
			if (m_Paused) return true;
			float dt = (m_UseUnscaledTime ? unscaledDelta : scaledDelta) * m_SimulationSpeed;
			if (m_Emitting)
			{
				m_Time += dt;
				if (m_Time >= m_Duration)
				{
					if (m_Loop) m_Time %= m_Duration;
					else { m_Time = m_Duration; m_Emitting = false; m_AliveFor = 0f; }
				}
				return true;
			}
			m_AliveFor += dt;
			if (m_AliveFor >= m_StartLifetime.constantMax) { Finish(); return false; }
			return true;
		}
	}
}
