// Stand-in for UnityEngine (Unity engine): UnityEngine.SceneManagement (scenes from ContentRoot/Scenes/<name>.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityStandIn;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	[Serializable]
	public struct Scene : IEquatable<Scene>
	{
		[SerializeField] int m_Handle;
		internal Scene(int handle) { m_Handle = handle; }
		internal SceneData Data => SceneList.Get(m_Handle);
		public bool IsValid() => Data != null && Data.valid;
		public string name { get => Data?.name; set { if (Data != null) Data.name = value; } }
		public string path => Data?.path;
		public int buildIndex => Data?.buildIndex ?? -1;
		public bool isLoaded => Data?.loaded ?? false;
		/// <summary>
		/// A scene without data gives an empty array here, while Unity throws an ArgumentException
		/// when the scene is not loaded.
		/// </summary>
		public GameObject[] GetRootGameObjects() => Data == null ? new GameObject[0] : Data.Roots().ToArray();

		public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
		public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;
		public bool Equals(Scene other) => m_Handle == other.m_Handle;
		public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
		public override int GetHashCode() => m_Handle;
	}

	internal class SceneData
	{
		public int handle;
		public string name;
		public string path;
		public int buildIndex = -1;
		public bool loaded;
		public bool valid = true;
		public IEnumerable<GameObject> Roots() => Runtime.LiveGameObjects().Where(g => g.transform.m_Parent == null && g.m_SceneHandle == handle);
	}

	// The loaded scenes, the build list and pending loads.
	internal static class SceneList
	{
		internal const int DontDestroyOnLoadHandle = -1;
		static int s_NextHandle = 1;
		internal static readonly List<SceneData> s_Loaded = new List<SceneData>();
		static readonly Dictionary<int, SceneData> s_Known = new Dictionary<int, SceneData>();
		static readonly SceneData s_Ddol = new SceneData { handle = DontDestroyOnLoadHandle, name = "DontDestroyOnLoad", buildIndex = -1, loaded = true };
		internal static SceneData s_Active;
		static bool s_InSingleLoad;
		internal static readonly List<PendingLoad> s_Pending = new List<PendingLoad>();

		internal class PendingLoad
		{
			public string name;
			public LoadSceneMode mode;
			public AsyncOperation op;
			public int frames;
			public SceneData unloadTarget;
		}

		internal static SceneData Get(int handle)
		{
			if (handle == DontDestroyOnLoadHandle) return s_Ddol;
			foreach (var s in s_Loaded) if (s.handle == handle) return s;
			return s_Known.TryGetValue(handle, out var k) ? k : null;
		}

		internal static void Reset()
		{
			s_Loaded.Clear();
			s_Known.Clear();
			s_Pending.Clear();
			s_Active = null;
			s_Build = null;
		}

		static string[] s_Build;
		internal static string[] BuildList
		{
			get
			{
				if (s_Build != null) return s_Build;
				if (ProjectSettings.Scenes.Length > 0) return s_Build = ProjectSettings.Scenes;
				string dir = Path.Combine(Engine.ContentRoot ?? AppContext.BaseDirectory, "Scenes");
				s_Build = Directory.Exists(dir)
					? Directory.GetFiles(dir, "*.json").Select(Path.GetFileNameWithoutExtension).Where(n => n != ProjectSettings.FileBaseName).OrderBy(n => n, StringComparer.Ordinal).ToArray()
					: new string[0];
				return s_Build;
			}
		}

		internal static string NameOf(string nameOrPath)
		{
			string n = nameOrPath.Replace('\\', '/');
			int slash = n.LastIndexOf('/');
			if (slash >= 0) n = n.Substring(slash + 1);
			if (n.EndsWith(".unity")) n = n.Substring(0, n.Length - 6);
			return n;
		}

		internal static bool Exists(string name)
		{
			name = NameOf(name);
			return BuildList.Contains(name) || File.Exists(ScenePath(name));
		}

		internal static string ScenePath(string name) => Path.Combine(Engine.ContentRoot ?? AppContext.BaseDirectory, "Scenes", name + ".json");

		// Active scene for new objects; an empty "default" scene is made when none is loaded.
		internal static SceneData Active
		{
			get
			{
				if (s_Active == null)
				{
					if (s_Loaded.Count == 0) s_Loaded.Add(new SceneData { handle = s_NextHandle++, name = "", path = "", loaded = true });
					s_Active = s_Loaded[0];
				}
				return s_Active;
			}
		}

		internal static void SetActive(SceneData s)
		{
			var old = s_Active;
			s_Active = s;
			if (old != s) SceneManager.RaiseActiveChanged(old == null ? default : new Scene(old.handle), new Scene(s.handle));
		}

		// Loads a scene now: unloads others (single), builds its objects (Awake/OnEnable), raises sceneLoaded.
		internal static SceneData LoadNow(string name, LoadSceneMode mode)
		{
			name = NameOf(name);
			var prevActive = s_Active;
			if (mode == LoadSceneMode.Single)
			{
				s_InSingleLoad = true;
				try { foreach (var s in s_Loaded.ToArray()) Unload(s); }
				finally { s_InSingleLoad = false; }
				Time.s_LevelLoadTime = Time.s_Time;
			}
			// The path is always Assets/Scenes/<name>.unity, wherever the layout file lies; in
			// Unity it is the scene's real asset path.
			var data = new SceneData { handle = s_NextHandle++, name = name, path = "Assets/Scenes/" + name + ".unity", buildIndex = Array.IndexOf(BuildList, name) };
			s_Loaded.Add(data);
			if (mode == LoadSceneMode.Single || s_Active == null)
			{
				s_Active = data;
				if (prevActive != data) SceneManager.RaiseActiveChanged(prevActive == null ? default : new Scene(prevActive.handle), new Scene(data.handle));
			}
			string file = ScenePath(name);
			if (File.Exists(file)) Assets.LoadSceneFile(file, data.handle);
			else Debug.LogWarning("Scene '" + name + "' has no layout file (" + file + "); it loads empty.");
			data.loaded = true;
			SceneManager.RaiseLoaded(new Scene(data.handle), mode);
			return data;
		}

		internal static void Unload(SceneData s)
		{
			if (!s_Loaded.Contains(s)) return;
			foreach (var go in s.Roots().ToArray()) Runtime.DestroyImmediate(go);
			s.loaded = false;
			s_Loaded.Remove(s);
			s_Known[s.handle] = s;
			if (s_Active == s)
			{
				s_Active = s_Loaded.FirstOrDefault();
				if (s_Active != null && !s_InSingleLoad) SceneManager.RaiseActiveChanged(new Scene(s.handle), new Scene(s_Active.handle));
			}
			SceneManager.RaiseUnloaded(new Scene(s.handle));
			s.valid = false;
		}

		// Called once per frame by the engine loop: advances async loads.
		internal static void Step()
		{
			if (s_Pending.Count == 0) return;
			foreach (var p in s_Pending.ToArray())
			{
				p.frames++;
				if (p.unloadTarget != null)
				{
					Unload(p.unloadTarget);
					s_Pending.Remove(p);
					p.op.Complete();
					continue;
				}
				if (p.op == null)
				{
					// synchronous LoadScene: completes at the end of the frame it was asked in
					s_Pending.Remove(p);
					LoadNow(p.name, p.mode);
					continue;
				}
				if (p.op.m_Progress < 0.9f)
				{
					// Progress rises a fixed 0.3 per frame up to 0.9 (0.3, 0.6, 0.9) whatever the
					// scene's size; in Unity it follows the real load.
					p.op.m_Progress = Math.Min(0.9f, p.op.m_Progress + 0.3f);
					continue;
				}
				if (!p.op.allowSceneActivation) continue;
				s_Pending.Remove(p);
				LoadNow(p.name, p.mode);
				p.op.Complete();
			}
		}
	}

	public class SceneManager
	{
		public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;
		public static event UnityEngine.Events.UnityAction<Scene, Scene> activeSceneChanged;

		internal static void RaiseLoaded(Scene s, LoadSceneMode m) => Guard(() => sceneLoaded?.Invoke(s, m));
		internal static void RaiseUnloaded(Scene s) => Guard(() => sceneUnloaded?.Invoke(s));
		internal static void RaiseActiveChanged(Scene a, Scene b) => Guard(() => activeSceneChanged?.Invoke(a, b));
		static void Guard(Action a)
		{
			try { a(); } catch (Exception e) { Debug.LogException(e); }
		}

		public static int sceneCount => SceneList.s_Loaded.Count;

		public static Scene GetActiveScene() => new Scene(SceneList.Active.handle);
		public static bool SetActiveScene(Scene scene)
		{
			var d = scene.Data;
			if (d == null || !d.loaded || d.handle == SceneList.DontDestroyOnLoadHandle) return false;
			SceneList.SetActive(d);
			return true;
		}
		public static Scene GetSceneAt(int index)
		{
			if (index < 0 || index >= SceneList.s_Loaded.Count) throw new ArgumentException("Invalid index");
			return new Scene(SceneList.s_Loaded[index].handle);
		}
		public static Scene GetSceneByName(string name)
		{
			string n = SceneList.NameOf(name);
			foreach (var s in SceneList.s_Loaded) if (s.name == n || s.path == name) return new Scene(s.handle);
			return default;
		}
		public static Scene GetSceneByBuildIndex(int buildIndex)
		{
			foreach (var s in SceneList.s_Loaded) if (s.buildIndex == buildIndex) return new Scene(s.handle);
			return default;
		}
		[Obsolete] public static Scene[] GetAllScenes() => SceneList.s_Loaded.Select(s => new Scene(s.handle)).ToArray();

		static string NameFromIndex(int index)
		{
			var list = SceneList.BuildList;
			if (index < 0 || index >= list.Length)
			{
				Debug.LogError("Scene with build index: " + index + " couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			return list[index];
		}
		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			SceneList.s_Pending.Add(new SceneList.PendingLoad { name = sceneName, mode = mode });
		}
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			var op = new AsyncOperation();
			SceneList.s_Pending.Add(new SceneList.PendingLoad { name = sceneName, mode = mode, op = op });
			return op;
		}
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
		{
			var n = NameFromIndex(sceneBuildIndex);
			return n == null ? null : LoadSceneAsync(n, mode);
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			var d = scene.Data;
			if (d == null || !d.loaded || d.handle == SceneList.DontDestroyOnLoadHandle) { Debug.LogError("Scene to unload is invalid"); return null; }
			if (SceneList.s_Loaded.Count(s => s.loaded) <= 1) { Debug.LogWarning("Unloading the last loaded scene is not supported."); return null; }
			var op = new AsyncOperation();
			SceneList.s_Pending.Add(new SceneList.PendingLoad { name = d.name, unloadTarget = d, op = op });
			return op;
		}
		[Obsolete] public static bool UnloadScene(string sceneName) { var s = GetSceneByName(sceneName); if (!s.IsValid()) return false; SceneList.Unload(s.Data); return true; }
		[Obsolete] public static bool UnloadScene(Scene scene) { if (!scene.IsValid()) return false; SceneList.Unload(scene.Data); return true; }
	}
}
