// Stand-in for UnityEngine (Unity engine): Time, driven by the simulated frame loop.
namespace UnityEngine
{
	public class Time
	{
		internal static float s_Time, s_UnscaledTime, s_DeltaTime, s_UnscaledDeltaTime, s_FixedTime, s_Realtime, s_LevelLoadTime, s_FixedUnscaledTime;
		internal static int s_FrameCount;
		internal static bool s_InFixedStep;
		static float s_TimeScale = 1f;
		static float s_FixedDeltaTime = 0.02f;

		internal static void ResetAll()
		{
			s_Time = s_UnscaledTime = s_DeltaTime = s_UnscaledDeltaTime = s_FixedTime = s_Realtime = s_LevelLoadTime = s_FixedUnscaledTime = 0f;
			s_FrameCount = 0;
			s_InFixedStep = false;
			s_TimeScale = 1f;
			s_FixedDeltaTime = 0.02f;
			maximumDeltaTime = 0.3333333f;
			captureFramerate = 0;
		}

		public static float time => s_InFixedStep ? s_FixedTime : s_Time;
		public static float unscaledTime => s_UnscaledTime;
		public static float deltaTime => s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime;
		public static float unscaledDeltaTime => s_UnscaledDeltaTime;
		public static float fixedTime => s_FixedTime;
		public static float fixedDeltaTime { get => s_FixedDeltaTime; set => s_FixedDeltaTime = value > 0.0001f ? value : 0.0001f; }
		public static float timeScale
		{
			get => s_TimeScale;
			set
			{
				if (value < 0f || float.IsNaN(value)) { Debug.LogError("Time.timeScale is out of range. The value must be greater than or equal to 0."); return; }
				s_TimeScale = value;
			}
		}
		/// <summary>
		/// Advanced only by the simulated frame loop, unlike Unity, where it follows the real
		/// clock.
		/// </summary>
		public static float realtimeSinceStartup => s_Realtime;
		public static int frameCount => s_FrameCount;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static int captureFramerate { get; set; }
	}
}
