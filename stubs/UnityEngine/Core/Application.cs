// Stand-in for UnityEngine (Unity engine): Application (paths, version, platform, quit, log events).
using System;
using System.IO;
using UnityStandIn;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
		WindowsEditor = 7, IPhonePlayer = 8, XBOX360 = 10, PS3 = 9, Android = 11, NaCl = 12, FlashPlayer = 15,
		LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, MetroPlayerX86 = 18, WSAPlayerX86 = 18, MetroPlayerX64 = 19,
		WSAPlayerX64 = 19, MetroPlayerARM = 20, WSAPlayerARM = 20, WP8Player = 21, BlackBerryPlayer = 22, TizenPlayer = 23,
		PSP2 = 24, PS4 = 25, PSM = 26, XboxOne = 27, SamsungTVPlayer = 28, WiiU = 30, tvOS = 31, Switch = 32, Lumin = 33,
		Stadia = 34, CloudRendering = 35, PS5 = 38
	}

	public enum SystemLanguage
	{
		Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8,
		Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17,
		Hugarian = 18, Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24,
		Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31,
		Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39,
		ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
	}

	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

	public enum ApplicationInstallMode { Unknown = 0, Store = 1, DeveloperBuild = 2, Adhoc = 3, Enterprise = 4, Editor = 5 }

	public class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;
		public static event Action quitting;
		public static event Func<bool> wantsToQuit;
		public static event Action<bool> focusChanged;
		public static event Action lowMemory;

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
		public static string temporaryCachePath
		{
			get
			{
				string p = Path.Combine(Path.GetTempPath(), Safe(companyName), Safe(productName));
				try { Directory.CreateDirectory(p); } catch (Exception) { }
				return p.Replace('\\', '/');
			}
		}
		public static string consoleLogPath => "";

		public static string version => ProjectSettings.Version;
		public static string productName => ProjectSettings.ProductName;
		public static string companyName => ProjectSettings.CompanyName;
		public static string identifier => "com." + companyName + "." + productName;
		public static string unityVersion => "2019.4.40f1";
		public static string buildGUID => "00000000000000000000000000000000";
		public static string cloudProjectId => "";
		public static string absoluteURL => "";
		public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static bool isMobilePlatform => false;
		public static bool isConsolePlatform => false;
		public static bool isBatchMode => true;
		public static bool isFocused { get; internal set; } = true;
		public static bool genuine => true;
		public static bool genuineCheckAvailable => false;
		public static ApplicationInstallMode installMode => ApplicationInstallMode.Unknown;
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
		public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
		public static SystemLanguage systemLanguage => SystemLanguage.English;
		[Obsolete] public static int levelCount => SceneManagement.SceneManager.sceneCountInBuildSettings;
		[Obsolete] public static string loadedLevelName => SceneManagement.SceneManager.GetActiveScene().name;
		[Obsolete] public static int loadedLevel => SceneManagement.SceneManager.GetActiveScene().buildIndex;

		internal static readonly System.Collections.Generic.List<string> s_OpenedUrls = new System.Collections.Generic.List<string>();
		public static void OpenURL(string url)
		{
			lock (s_OpenedUrls) s_OpenedUrls.Add(url);
			Debug.Log("[Application.OpenURL] " + url);
		}

		public static void Quit() => Engine.RequestQuit(0);
		public static void Unload() => Engine.RequestQuit(0);

		public static bool CanStreamedLevelBeLoaded(string levelName) => SceneManagement.SceneList.Exists(levelName);
		public static bool CanStreamedLevelBeLoaded(int levelIndex) => levelIndex >= 0 && levelIndex < SceneManagement.SceneManager.sceneCountInBuildSettings;
		public static bool HasProLicense() => true;
		public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback cb) => false;
		public static StackTraceLogType GetStackTraceLogType(LogType logType) => StackTraceLogType.ScriptOnly;
		public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { }
	}

	public enum StackTraceLogType { None = 0, ScriptOnly = 1, Full = 2 }
}
