// Stand-in for UnityEngine (Unity engine): Screen (size and mode kept in the PlayerPrefs file), Resolution, Cursor, QualitySettings, SystemInfo and ScreenCapture as settable state (no window).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, Windowed = 3 }
	public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
	public enum CursorMode { Auto = 0 }

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }

		public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
	}

	public static class Screen
	{
		static int s_Width = 1920, s_Height = 1080;
		static FullScreenMode s_Mode = FullScreenMode.FullScreenWindow;
		static bool s_Loaded;

		// A standalone player keeps the last size and mode in its preferences under these keys and starts with them.
		const string WidthKey = "Screenmanager Resolution Width", HeightKey = "Screenmanager Resolution Height", ModeKey = "Screenmanager Fullscreen mode";

		static void Load()
		{
			if (s_Loaded) return;
			s_Loaded = true;
			int w = PlayerPrefs.GetInt(WidthKey, 0), h = PlayerPrefs.GetInt(HeightKey, 0);
			if (w > 0 && h > 0) { s_Width = w; s_Height = h; }
			int m = PlayerPrefs.GetInt(ModeKey, -1);
			if (Enum.IsDefined(typeof(FullScreenMode), m)) s_Mode = (FullScreenMode)m;
		}

		static readonly Resolution[] s_Resolutions = Make(
			800, 600, 1024, 768, 1280, 720, 1280, 800, 1280, 1024, 1366, 768, 1440, 900, 1600, 900, 1680, 1050, 1920, 1080);

		static Resolution[] Make(params int[] sizes)
		{
			var list = new Resolution[sizes.Length / 2];
			for (int i = 0; i < list.Length; i++) list[i] = new Resolution { width = sizes[i * 2], height = sizes[i * 2 + 1], refreshRate = 60 };
			return list;
		}

		static Screen()
		{
			UnityStandIn.Engine.OnReset += () =>
			{
				s_Width = 1920; s_Height = 1080; s_Mode = FullScreenMode.FullScreenWindow; s_Loaded = false;
			};
		}

		public static int width { get { Load(); return s_Width; } }
		public static int height { get { Load(); return s_Height; } }

		/// <summary>The supported resolutions, smallest first (a plain list of common sizes up to the 1920x1080 desktop).</summary>
		public static Resolution[] resolutions => (Resolution[])s_Resolutions.Clone();
		/// <summary>The display's mode: the set size in exclusive full screen, else the 1920x1080 desktop (as Unity reports the desktop in windowed modes).</summary>
		public static Resolution currentResolution => Mode == FullScreenMode.ExclusiveFullScreen
			? new Resolution { width = s_Width, height = s_Height, refreshRate = 60 }
			: new Resolution { width = 1920, height = 1080, refreshRate = 60 };
		static FullScreenMode Mode { get { Load(); return s_Mode; } }

		/// <summary>Sets the size and mode and keeps them in the player's preferences file, so the next start uses them.</summary>
		public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate = 0)
		{
			if (width <= 0 || height <= 0) return;
			s_Loaded = true;
			s_Width = width;
			s_Height = height;
			s_Mode = fullscreenMode;
			PlayerPrefs.SetIntsAndKeep((WidthKey, width), (HeightKey, height), (ModeKey, (int)fullscreenMode));
		}
	}

	public static class Cursor
	{
		static Cursor()
		{
			UnityStandIn.Engine.OnReset += () => { visible = true; lockState = CursorLockMode.None; texture = null; hotspot = Vector2.zero; };
		}

		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }

		/// <summary>The last cursor image set (stand-in: kept, nothing is drawn).</summary>
		public static Texture2D texture { get; private set; }
		public static Vector2 hotspot { get; private set; }
		public static CursorMode cursorMode { get; private set; }

		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
		{
			Cursor.texture = texture;
			Cursor.hotspot = hotspot;
			Cursor.cursorMode = cursorMode;
		}
	}

	public static class QualitySettings
	{
		static readonly string[] s_Names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
		static int s_Level = 5;

		static QualitySettings()
		{
			UnityStandIn.Engine.OnReset += () =>
			{
				s_Level = 5; vSyncCount = 1; antiAliasing = 0;
			};
		}

		public static int GetQualityLevel() => s_Level;
		public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			if (index < 0 || index >= s_Names.Length) return;
			s_Level = index;
		}
		public static int vSyncCount { get; set; } = 1;
		public static int antiAliasing { get; set; }
	}

	/// <summary>Fixed plain values describing a modest desktop machine; processorCount is the real one.</summary>
	public static class SystemInfo
	{
		public static int systemMemorySize => 8192;
		public static int graphicsMemorySize => 2048;
		public static int processorCount => Environment.ProcessorCount;
		public static int processorFrequency => 2400;
		public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
	}

	public static class ScreenCapture
	{
		/// <summary>Stand-in: nothing is drawn, so the requests are only recorded.</summary>
		public static readonly List<string> Requested = new List<string>();
		public static void CaptureScreenshot(string filename, int superSize) { Requested.Add(filename); }
	}
}
