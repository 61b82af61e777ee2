// Stand-in for UnityEngine (Unity engine): the engine loop that the host and tests drive (UnityStandIn.Engine).
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityStandIn
{
	public static class Engine
	{
		/// Folder holding Resources/ and Scenes/ (default: the program's folder).
		public static string ContentRoot = AppContext.BaseDirectory;
		/// Fixed simulated seconds per frame (Time.deltaTime = FrameTime * Time.timeScale).
		public static float FrameTime = 1f / 30f;
		/// What Environment.GetCommandLineArgs should show the game (Run sets it).
		public static string[] CommandLineArgs = Environment.GetCommandLineArgs();

		public static event Action OnPreUpdate;
		public static event Action OnFixedStep;
		public static event Action OnPostLateUpdate;
		public static event Action OnReset;

		static bool s_Quit;
		static int s_ExitCode;
		static float s_FixedAccumulator;
		static bool s_InFrame;
		static bool s_FocusPending;

		public static bool QuitRequested => s_Quit;

		internal static void RequestQuit(int exitCode)
		{
			if (s_Quit) return;
			if (!Application.RaiseWantsToQuit()) return;
			s_Quit = true;
			Debug.Log("Application.Quit: the game asked to quit (exit code " + exitCode + ").");
			s_ExitCode = exitCode;
		}

		/// Host: loads the first scene and runs frames until Application.Quit (or maxFrames); returns the exit code.
		public static int Run(string firstScene, string[] args, int maxFrames = -1)
		{
			Reset();
			string exe = Environment.GetCommandLineArgs().FirstOrDefault() ?? "game";
			CommandLineArgs = new[] { exe }.Concat(args ?? new string[0]).ToArray();
			LoadFirst(firstScene);
			int frames = 0;
			while (!s_Quit && (maxFrames < 0 || frames < maxFrames))
			{
				Frame();
				frames++;
			}
			Shutdown();
			return s_ExitCode;
		}

		/// Tests: Reset, then load the scene (single) without looping.
		public static void Boot(string firstScene)
		{
			Reset();
			LoadFirst(firstScene);
		}

		static void LoadFirst(string scene)
		{
			if (!string.IsNullOrEmpty(scene)) SceneList.LoadNow(scene, LoadSceneMode.Single);
			Application.isFocused = true;
			s_FocusPending = true;
		}

		/// Runs N frames (stops early if the game asked to quit).
		public static void Step(int frames = 1)
		{
			for (int i = 0; i < frames && !s_Quit; i++) Frame();
		}

		/// Runs frames until cond() holds or maxFrames have run; returns cond().
		public static bool StepUntil(Func<bool> cond, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (cond()) return true;
				if (s_Quit) break;
				Frame();
			}
			return cond();
		}

		static void Hook(Action a)
		{
			if (a == null) return;
			foreach (Action d in a.GetInvocationList())
			{
				try { d(); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		/// One frame, in Unity's order.
		static void Frame()
		{
			if (s_InFrame) throw new InvalidOperationException("Engine.Step called from inside a frame");
			s_InFrame = true;
			try
			{
				float dt = FrameTime * Time.timeScale;
				Time.s_FrameCount++;
				Time.s_UnscaledDeltaTime = FrameTime;
				Time.s_DeltaTime = dt;
				Time.s_Time += dt;
				Time.s_UnscaledTime += FrameTime;
				Time.s_Realtime += FrameTime;

				Runtime.RunStarts();
				if (s_FocusPending)
				{
					// the initial frame tells every object that the player has focus
					s_FocusPending = false;
					Runtime.SendToAll("OnApplicationFocus", true, true);
					Application.RaiseFocus(true);
				}

				s_FixedAccumulator += dt;
				float fdt = Time.fixedDeltaTime;
				int steps = 0;
				while (s_FixedAccumulator >= fdt - 1e-6f && steps < 8)
				{
					s_FixedAccumulator -= fdt;
					Time.s_FixedTime += fdt;
					Time.s_FixedUnscaledTime += fdt;
					Time.s_InFixedStep = true;
					try
					{
						Hook(OnFixedStep);
						Runtime.Dispatch("FixedUpdate");
						Coroutines.Tick(3);
					}
					finally { Time.s_InFixedStep = false; }
					steps++;
				}
				if (steps == 8) s_FixedAccumulator = 0f;

				Hook(OnPreUpdate);
				Runtime.RunStarts();
				foreach (KeyCode key in InputState.down.ToArray()) OnGui(EventType.KeyDown, key);
				foreach (KeyCode key in InputState.up.ToArray()) OnGui(EventType.KeyUp, key);
				Runtime.Dispatch("Update");
				Invokes.Tick();
				Coroutines.Tick(0);
				Runtime.Dispatch("LateUpdate");
				OnGui(EventType.Repaint, KeyCode.None);
				Hook(OnPostLateUpdate);
				Coroutines.Tick(2);
				Runtime.FlushDestroys(false);
				SceneList.Step();
				Resources.Step();
			}
			finally { s_InFrame = false; }
		}

		/// IMGUI: OnGUI on every active, enabled behaviour with Event.current holding the event; the frame's key events
		/// go out before Update (mouse and joystick buttons are no key events), the repaint after LateUpdate.
		static void OnGui(EventType type, KeyCode key)
		{
			if (key >= KeyCode.Mouse0) return;
			Event.current = new Event { type = type, keyCode = key };
			Runtime.Dispatch("OnGUI");
			Event.current = null;
		}

		static void Shutdown()
		{
			Runtime.SendToAll("OnApplicationQuit", null, false);
			try { Application.RaiseQuitting(); } catch (Exception e) { Debug.LogException(e); }
			PlayerPrefs.SaveIfLoaded();
			Runtime.DestroyAll();
		}

		/// Destroys every object, clears scenes, loaded assets, time, PlayerPrefs cache and the other stand-ins' state (OnReset).
		public static void Reset()
		{
			s_InFrame = false;
			Runtime.DestroyAll();
			Coroutines.Reset();
			Invokes.Reset();
			Assets.Reset();
			SceneList.Reset();
			Resources.Reset();
			Time.ResetAll();
			PlayerPrefs.ResetCache();
			ProjectSettings.Reset();
			lock (Application.s_OpenedUrls) Application.s_OpenedUrls.Clear();
			s_Quit = false;
			s_ExitCode = 0;
			s_FixedAccumulator = 0f;
			s_FocusPending = false;
			Hook(OnReset);
		}
	}
}
