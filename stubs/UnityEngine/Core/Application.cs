// Stand-in for UnityEngine (Unity engine): Application (paths, version, platform, quit, log events).
using System;
using System.IO;
using UnityStandIn;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, Switch = 32
	}

	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;
		public static event Action quitting;
		public static event Func<bool> wantsToQuit;
		public static event Action<bool> focusChanged;

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}
		internal static bool RaiseWantsToQuit()
		{
			if (wantsToQuit == null) return true;
			foreach (Func<bool> f in wantsToQuit.GetInvocationList()) if (!f()) return false;
			return true;
		}
		internal static void RaiseQuitting() => quitting?.Invoke();
		internal static void RaiseFocus(bool f) => focusChanged?.Invoke(f);

		public static string persistentDataPath
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
				if (string.IsNullOrEmpty(p))
				{
					string baseDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
					if (string.IsNullOrEmpty(baseDir)) baseDir = Path.Combine(Path.GetTempPath(), "UnityStandIn");
					p = Path.Combine(baseDir, Safe(companyName), Safe(productName));
				}
				try { Directory.CreateDirectory(p); } catch (Exception) { }
				return p.Replace('\\', '/');
			}
		}
		static string Safe(string s)
		{
			foreach (char c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '_');
			return string.IsNullOrEmpty(s) ? "_" : s;
		}
		// The player's data folder: the content root (it holds Resources/ and Scenes/ as <game>_Data does).
		public static string dataPath => (Engine.ContentRoot ?? AppContext.BaseDirectory).Replace('\\', '/').TrimEnd('/');
		public static string streamingAssetsPath => dataPath + "/StreamingAssets";

		public static string version => ProjectSettings.Version;
		public static string productName => ProjectSettings.ProductName;
		public static string companyName => ProjectSettings.CompanyName;
		/// <summary>
		/// This stub always reports WindowsPlayer, whatever the host, unlike Unity, which reports
		/// the platform it runs on.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
		public static bool isEditor => false;
		public static bool isFocused { get; internal set; } = true;
		public static int targetFrameRate { get; set; } = -1;

		internal static readonly System.Collections.Generic.List<string> s_OpenedUrls = new System.Collections.Generic.List<string>();

		public static void Quit() => Engine.RequestQuit(0);

		public static bool CanStreamedLevelBeLoaded(string levelName) => SceneManagement.SceneList.Exists(levelName);
	}
}
