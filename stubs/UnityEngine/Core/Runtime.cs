// Stand-in for UnityEngine (Unity engine): live object registry, lifecycle (Awake/OnEnable/Start/OnDisable/OnDestroy), destroy, parenting.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityStandIn
{
	internal static class Runtime
	{
		static readonly List<GameObject> s_Objects = new List<GameObject>();
		static readonly List<Component> s_PendingStart = new List<Component>();
		static readonly List<(UnityEngine.Object obj, float at)> s_PendingDestroy = new List<(UnityEngine.Object, float)>();
		static readonly List<ScriptableObject> s_Scriptables = new List<ScriptableObject>();

		internal static IEnumerable<GameObject> LiveGameObjects()
		{
			for (int i = 0; i < s_Objects.Count; i++)
			{
				var g = s_Objects[i];
				if (!g.m_Destroyed) yield return g;
			}
		}

		internal static void Register(GameObject go)
		{
			go.m_Registered = true;
			go.m_SceneHandle = SceneList.Active.handle;
			s_Objects.Add(go);
		}
		internal static void RegisterScriptable(ScriptableObject so)
		{
			lock (s_Scriptables) s_Scriptables.Add(so);
		}

		internal static int RootSiblingIndex(Transform t)
		{
			int i = 0;
			foreach (var g in s_Objects)
			{
				if (g.transform == t) return i;
				if (g.transform.m_Parent == null && g.m_SceneHandle == t.gameObject.m_SceneHandle) i++;
			}
			return 0;
		}

		// ---------------- components ----------------

		internal static Component AddComponent(GameObject go, Type type, bool lifecycle)
		{
			if (type == null) throw new ArgumentNullException(nameof(type));
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("AddComponent asking for invalid type " + type.FullName);
				return null;
			}
			if (type == typeof(Transform)) return go.transform;
			if (type == typeof(RectTransform)) return MakeRectTransform(go);
			if (type.IsDefined(typeof(DisallowMultipleComponent), true) && go.GetComponent(type) != null)
			{
				Debug.LogWarning("The component " + type.Name + " can't be added because " + go.name + " already contains the same component.");
				return null;
			}
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req != null && go.GetComponent(req) == null && !req.IsAbstract) AddComponent(go, req, lifecycle);
			var c = (Component)SerialInfo.NewInstance(type);
			c.m_GameObject = go;
			go.m_Components.Add(c);
			if (lifecycle && !go.m_IsAsset && go.activeInHierarchy) ActivateComponent(c);
			return c;
		}

		internal static RectTransform MakeRectTransform(GameObject go)
		{
			if (go.transform is RectTransform r) return r;
			var old = go.transform;
			var rt = new RectTransform();
			rt.m_GameObject = go;
			rt.m_LocalPosition = old.m_LocalPosition;
			rt.m_LocalRotation = old.m_LocalRotation;
			rt.m_LocalScale = old.m_LocalScale;
			rt.m_Parent = old.m_Parent;
			if (old.m_Parent != null)
			{
				int i = old.m_Parent.m_Children.IndexOf(old);
				old.m_Parent.m_Children[i] = rt;
			}
			foreach (var ch in old.m_Children) { ch.m_Parent = rt; rt.m_Children.Add(ch); }
			old.m_Children.Clear();
			go.m_Components[0] = rt;
			old.m_Destroyed = true;
			return rt;
		}

		// ---------------- lifecycle ----------------

		static bool HasMessages(Component c) => !(c is Transform);

		// Awake (once) then OnEnable for one component whose GameObject is active in the hierarchy.
		internal static void ActivateComponent(Component c)
		{
			if (c.m_Destroyed || !HasMessages(c)) return;
			if (!c.lc_Awoken)
			{
				c.lc_Awoken = true;
				Messages.Call(c, "Awake");
				if (c.m_Destroyed || !c.m_GameObject.activeInHierarchy) return;
			}
			if (c.EnabledInternal && !c.lc_EnabledCalled)
			{
				c.lc_EnabledCalled = true;
				Messages.Call(c, "OnEnable");
				QueueStart(c);
			}
		}

		static void QueueStart(Component c)
		{
			if (c.lc_Started || c.lc_StartQueued) return;
			c.lc_StartQueued = true;
			s_PendingStart.Add(c);
		}

		internal static void ActivateTree(GameObject go)
		{
			if (go.m_Destroyed || go.m_IsAsset || !go.activeInHierarchy) return;
			foreach (var c in go.m_Components.ToArray())
			{
				if (!go.activeInHierarchy) return;
				ActivateComponent(c);
			}
			foreach (var ch in go.transform.m_Children.ToArray())
				if (ch.gameObject.m_ActiveSelf) ActivateTree(ch.gameObject);
		}

		static void DeactivateTree(GameObject go)
		{
			foreach (var c in go.m_Components.ToArray())
				if (c.lc_EnabledCalled)
				{
					c.lc_EnabledCalled = false;
					Messages.Call(c, "OnDisable");
				}
			Coroutines.StopAllOf(go);
			foreach (var ch in go.transform.m_Children.ToArray())
				if (ch.gameObject.m_ActiveSelf) DeactivateTree(ch.gameObject);
		}

		internal static void SetActive(GameObject go, bool value)
		{
			if (go.m_ActiveSelf == value) return;
			bool was = go.activeInHierarchy;
			go.m_ActiveSelf = value;
			if (go.m_IsAsset || go.m_Destroyed) return;
			bool now = go.activeInHierarchy;
			if (was == now) return;
			if (now) ActivateTree(go); else DeactivateTree(go);
		}

		internal static void OnEnabledChanged(Behaviour b)
		{
			var go = b.m_GameObject;
			if (go == null || go.m_IsAsset || b.m_Destroyed || !go.activeInHierarchy) return;
			if (b.m_Enabled)
			{
				if (!b.lc_Awoken) { ActivateComponent(b); return; }
				if (!b.lc_EnabledCalled)
				{
					b.lc_EnabledCalled = true;
					Messages.Call(b, "OnEnable");
					QueueStart(b);
				}
			}
			else if (b.lc_EnabledCalled)
			{
				b.lc_EnabledCalled = false;
				Messages.Call(b, "OnDisable");
			}
		}

		internal static void RunStarts()
		{
			int guard = 0;
			while (s_PendingStart.Count > 0 && guard++ < 100)
			{
				var batch = s_PendingStart.ToArray();
				s_PendingStart.Clear();
				foreach (var c in batch)
				{
					c.lc_StartQueued = false;
					if (c.m_Destroyed || c.lc_Started) continue;
					if (!(c is Behaviour b ? b.isActiveAndEnabled : c.m_GameObject.activeInHierarchy)) continue;
					c.lc_Started = true;
					Messages.Call(c, "Start");
				}
			}
		}

		static readonly List<Component> s_Snapshot = new List<Component>();

		// Update / LateUpdate / FixedUpdate for every started, enabled component whose type declares it.
		internal static void Dispatch(string message)
		{
			s_Snapshot.Clear();
			foreach (var go in s_Objects)
			{
				if (go.m_Destroyed || !go.m_ActiveSelf) continue;
				foreach (var c in go.m_Components)
					if (c.lc_Started && c.lc_EnabledCalled) s_Snapshot.Add(c);
			}
			var arr = s_Snapshot.ToArray();
			foreach (var c in arr)
			{
				if (c.m_Destroyed || !c.lc_EnabledCalled || !c.lc_Started) continue;
				var m = Messages.Find(c.GetType(), message, 0);
				if (m == null) continue;
				try { m.Invoke(c, null); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		// A message to every live MonoBehaviour (OnApplicationQuit, OnApplicationFocus...).
		internal static void SendToAll(string message, object arg, bool hasArg)
		{
			foreach (var go in s_Objects.ToArray())
			{
				if (go.m_Destroyed) continue;
				foreach (var c in go.m_Components.ToArray())
					if (c is MonoBehaviour && !c.m_Destroyed && c.lc_Awoken)
					{
						if (hasArg) Messages.Call(c, message, arg); else Messages.Call(c, message);
					}
			}
		}

		// ---------------- destroy ----------------

		internal static void Destroy(UnityEngine.Object obj, float t)
		{
			if (UnityEngine.Object.IsNullOrDestroyed(obj)) return;
			if (obj is Transform tr && !tr.m_Destroyed)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			if ((obj as GameObject ?? (obj as Component)?.m_GameObject)?.m_IsAsset == true)
			{
				Debug.LogError("Destroying assets is not permitted to avoid data loss.");
				return;
			}
			s_PendingDestroy.Add((obj, Time.time + Math.Max(0f, t)));
		}

		internal static void FlushDestroys(bool all)
		{
			if (s_PendingDestroy.Count == 0) return;
			float now = Time.time;
			var due = s_PendingDestroy.Where(p => all || p.at <= now).ToList();
			s_PendingDestroy.RemoveAll(p => all || p.at <= now);
			foreach (var p in due) DestroyImmediate(p.obj);
		}

		internal static void DestroyImmediate(UnityEngine.Object obj)
		{
			if (UnityEngine.Object.IsNullOrDestroyed(obj)) return;
			switch (obj)
			{
				case GameObject go: DestroyGameObject(go); break;
				case Transform tr: Debug.LogError("Destroying the transform component is not permitted."); break;
				case Component c: DestroyComponent(c, true); break;
				case ScriptableObject so:
					Messages.Call(so, "OnDisable");
					Messages.Call(so, "OnDestroy");
					so.m_Destroyed = true;
					lock (s_Scriptables) s_Scriptables.Remove(so);
					Assets.Forget(so);
					break;
				default:
					obj.m_Destroyed = true;
					Assets.Forget(obj);
					break;
			}
		}

		static void DestroyComponent(Component c, bool remove)
		{
			if (c.m_Destroyed) return;
			SendDestroyMessages(c);
			c.m_Destroyed = true;
			if (remove) c.m_GameObject?.m_Components.Remove(c);
		}

		static void SendDestroyMessages(Component c)
		{
			if (c.m_Destroyed || c.lc_DestroySent) return;
			c.lc_DestroySent = true;
			if (c.lc_EnabledCalled)
			{
				c.lc_EnabledCalled = false;
				Messages.Call(c, "OnDisable");
			}
			if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); Invokes.Cancel(mb, null); }
			if (c.lc_Awoken) Messages.Call(c, "OnDestroy");
		}

		static void DestroyGameObject(GameObject go)
		{
			if (go.m_Destroyed) return;
			bool active = go.activeInHierarchy;
			// OnDisable for the whole tree first, then OnDestroy (as Unity does)
			if (active && !go.m_IsAsset) DeactivateTree(go);
			DestroyTree(go);
			var t = go.transform;
			if (t.m_Parent != null) { t.m_Parent.m_Children.Remove(t); t.m_Parent = null; }
		}

		// OnDestroy runs for the whole tree before any of its objects reads as destroyed, as in Unity.
		static void DestroyTree(GameObject go)
		{
			var tree = new List<GameObject>();
			CollectTree(go, tree);
			foreach (var g in tree)
				foreach (var c in g.m_Components.ToArray()) if (!(c is Transform)) SendDestroyMessages(c);
			foreach (var g in tree)
			{
				foreach (var c in g.m_Components) c.m_Destroyed = true;
				g.m_Destroyed = true;
				if (g.m_Registered) { s_Objects.Remove(g); g.m_Registered = false; }
				if (g.m_IsAsset) Assets.Forget(g);
			}
		}

		static void CollectTree(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (var ch in go.transform.m_Children.ToArray()) CollectTree(ch.gameObject, tree);
		}

		internal static void DontDestroyOnLoad(UnityEngine.Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null || go.m_IsAsset) return;
			if (go.transform.m_Parent != null)
			{
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
				return;
			}
			go.m_SceneHandle = SceneList.DontDestroyOnLoadHandle;
		}

		// ---------------- parenting ----------------

		internal static void SetParent(Transform t, Transform p, bool worldPositionStays)
		{
			if (t.m_Parent == p) return;
			if (p != null && p.IsChildOf(t))
			{
				Debug.LogError("Cannot make a GameObject a child of itself.");
				return;
			}
			var go = t.gameObject;
			bool wasActive = go.activeInHierarchy;
			Vector3 wp = t.position; Quaternion wr = t.rotation; Vector3 ws = t.lossyScale;
			int oldScene = t.root.gameObject.m_SceneHandle;
			if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
			t.m_Parent = p;
			if (p != null) p.m_Children.Add(t);
			else go.m_SceneHandle = oldScene;
			if (worldPositionStays)
			{
				t.m_LocalPosition = p == null ? wp : p.InverseTransformPoint(wp);
				t.m_LocalRotation = p == null ? wr : Quaternion.Inverse(p.rotation) * wr;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				t.m_LocalScale = new Vector3(ps.x != 0 ? ws.x / ps.x : 0, ps.y != 0 ? ws.y / ps.y : 0, ps.z != 0 ? ws.z / ps.z : 0);
			}
			t.hasChanged = true;
			// a live object moved under a prefab asset or vice versa is left as is (not supported by Unity either)
			if (go.m_IsAsset) return;
			bool now = go.activeInHierarchy;
			if (wasActive != now) { if (now) ActivateTree(go); else DeactivateTree(go); }
			t.OnTransformChanged();
		}

		// ---------------- find ----------------

		internal static GameObject FindGameObject(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			if (name.Contains("/"))
			{
				bool rooted = name.StartsWith("/");
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string first = slash < 0 ? path : path.Substring(0, slash);
				string rest = slash < 0 ? "" : path.Substring(slash + 1);
				foreach (var g in LiveGameObjects())
				{
					if (g.name != first || !g.activeInHierarchy) continue;
					if (rooted && g.transform.m_Parent != null) continue;
					var found = rest.Length == 0 ? g.transform : g.transform.Find(rest);
					if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
				}
				return null;
			}
			foreach (var g in LiveGameObjects())
				if (g.name == name && g.activeInHierarchy) return g;
			return null;
		}

		internal static IEnumerable<UnityEngine.Object> FindObjectsOfType(Type type, bool includeInactive)
		{
			var result = new List<UnityEngine.Object>();
			if (type == typeof(GameObject) || type == typeof(UnityEngine.Object))
				foreach (var g in LiveGameObjects()) if (includeInactive || g.activeInHierarchy) result.Add(g);
			if (type == typeof(UnityEngine.Object) || typeof(Component).IsAssignableFrom(type) || type.IsInterface)
				foreach (var g in LiveGameObjects())
				{
					if (!includeInactive && !g.activeInHierarchy) continue;
					foreach (var c in g.m_Components)
					{
						if (c.m_Destroyed || !type.IsInstanceOfType(c)) continue;
						result.Add(c);
					}
				}
			if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
			{
				lock (s_Scriptables)
					foreach (var so in s_Scriptables) if (!so.m_Destroyed && type.IsInstanceOfType(so)) result.Add(so);
				foreach (var a in Assets.LoadedNonGameObjects()) if (type.IsInstanceOfType(a) && !result.Contains(a)) result.Add(a);
			}
			return result;
		}

		internal static UnityEngine.Object[] TypedArray(Type type, IEnumerable<UnityEngine.Object> items)
		{
			var list = items.ToList();
			Type el = typeof(UnityEngine.Object).IsAssignableFrom(type) ? type : typeof(UnityEngine.Object);
			var arr = (UnityEngine.Object[])Array.CreateInstance(el, list.Count);
			for (int i = 0; i < list.Count; i++) arr[i] = list[i];
			return arr;
		}

		// ---------------- reset ----------------

		internal static void DestroyAll()
		{
			s_PendingDestroy.Clear();
			// OnDestroy handlers may make new objects: a few passes, then the rest goes without messages
			for (int pass = 0; pass < 3 && s_Objects.Count > 0; pass++)
			{
				foreach (var go in s_Objects.ToArray())
					if (!go.m_Destroyed && go.transform.m_Parent == null) DestroyImmediate(go);
				foreach (var go in s_Objects.ToArray()) if (!go.m_Destroyed) DestroyImmediate(go);
			}
			foreach (var go in s_Objects.ToArray())
			{
				foreach (var c in go.m_Components) c.m_Destroyed = true;
				go.m_Destroyed = true;
				go.m_Registered = false;
			}
			s_Objects.Clear();
			s_PendingDestroy.Clear();
			s_PendingStart.Clear();
			lock (s_Scriptables)
			{
				foreach (var so in s_Scriptables) so.m_Destroyed = true;
				s_Scriptables.Clear();
			}
		}
	}
}
