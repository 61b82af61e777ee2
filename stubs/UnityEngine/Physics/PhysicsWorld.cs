// Stand-in for UnityEngine (Unity physics): the live collider registry, collision filters and the per-fixed-step trigger pass (OnTriggerEnter/Stay/Exit).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace UnityStandIn
{
	/// <summary>
	/// Keeps every collider and rigidbody created; answers which are live (in a scene, active, enabled).
	/// Each fixed step it finds the pairs whose world bounds overlap where at least one side is a trigger,
	/// and sends OnTriggerEnter/OnTriggerStay/OnTriggerExit(Collider) to both GameObjects' MonoBehaviours.
	/// </summary>
	/// <summary>Whether an object takes part in the running game: active, and not part of a prefab asset.</summary>
	internal static class SceneLive
	{
		public static bool Active(GameObject go)
		{
			if ((object)go == null) return false;
			for (Transform t = go.transform; t != null; t = t.m_Parent)
			{
				GameObject g = t.m_GameObject;
				if ((object)g == null || !g.m_ActiveSelf || g.m_Destroyed || g.m_IsAsset) return false;
			}
			return true;
		}

		public static bool Active(Behaviour b)
		{
			return (object)b != null && !b.m_Destroyed && b.m_Enabled && Active(b.m_GameObject);
		}
	}

	internal static class PhysicsWorld
	{
		static readonly List<Collider> s_Colliders = new List<Collider>();
		static readonly List<Rigidbody> s_Bodies = new List<Rigidbody>();
		static readonly HashSet<long> s_IgnoredPairs = new HashSet<long>();
		static readonly int[] s_LayerIgnore = new int[32];
		static Dictionary<long, Pair> s_Contacts = new Dictionary<long, Pair>();
		static Dictionary<long, Pair> s_NextContacts = new Dictionary<long, Pair>();
		static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

		struct Pair
		{
			public Collider A;
			public Collider B;
		}

		struct Entry
		{
			public Collider C;
			public Bounds B;
			public float MinX, MaxX;
			public Rigidbody Body;
			public bool BodyKnown;
		}

		// Hooked when the assembly loads, so the frame events reach this stand-in before any scene runs.
#pragma warning disable CA2255
		[System.Runtime.CompilerServices.ModuleInitializer]
#pragma warning restore CA2255
		internal static void Hook()
		{
			Engine.OnFixedStep += FixedStep;
			Engine.OnReset += Reset;
		}

		public static void Register(Collider c)
		{
			s_Colliders.Add(c);
		}

		public static void RegisterBody(Rigidbody b)
		{
			s_Bodies.Add(b);
		}

		static void Reset()
		{
			s_Colliders.Clear();
			s_Bodies.Clear();
			s_IgnoredPairs.Clear();
			Array.Clear(s_LayerIgnore, 0, s_LayerIgnore.Length);
			s_Contacts.Clear();
			s_NextContacts.Clear();
			Terrain.ResetAll();
		}

		/// <summary>True when the collider exists, is enabled and its GameObject is active in a scene.</summary>
		public static bool IsLive(Collider c)
		{
			if ((object)c == null || c.m_Destroyed || !c.m_Enabled) return false;
			return SceneLive.Active(c.m_GameObject);
		}

		/// <summary>The registered colliders, for queries that run no callbacks (destroyed ones may be in it).</summary>
		public static List<Collider> All { get { return s_Colliders; } }

		static void Prune()
		{
			s_Colliders.RemoveAll(c => (object)c == null || c.m_Destroyed);
		}

		#region Filters
		static long Key(Collider a, Collider b)
		{
			long x = a.GetInstanceID(), y = b.GetInstanceID();
			if (x > y) { long t = x; x = y; y = t; }
			return (x << 32) ^ (y & 0xffffffffL);
		}

		public static bool IsLayerIgnored(int l1, int l2)
		{
			return (s_LayerIgnore[l1 & 31] & (1 << (l2 & 31))) != 0;
		}
		#endregion

		#region Fixed step
		static void FixedStep()
		{
			float dt = Time.fixedDeltaTime;
			s_Bodies.RemoveAll(b => b == null);
			foreach (Rigidbody body in s_Bodies.ToArray())
			{
				if (body != null && SceneLive.Active(body.gameObject))
					body.Integrate(dt);
			}
			UpdateTriggers();
		}

		static Entry[] s_Entries = new Entry[64];

		static void UpdateTriggers()
		{
			Prune();
			bool anyTrigger = false;
			foreach (Collider c in s_Colliders)
			{
				if (c.isTrigger && IsLive(c))
				{
					anyTrigger = true;
					break;
				}
			}

			s_NextContacts.Clear();
			if (anyTrigger)
			{
				int n = 0;
				foreach (Collider c in s_Colliders)
				{
					if (!IsLive(c)) continue;
					if (n == s_Entries.Length) Array.Resize(ref s_Entries, n * 2);
					Bounds b = c.bounds;
					s_Entries[n++] = new Entry { C = c, B = b, MinX = b.min.x, MaxX = b.max.x };
				}
				Array.Sort(s_Entries, 0, n, EntryComparer.Instance);
				for (int i = 0; i < n; i++)
				{
					float maxX = s_Entries[i].MaxX;
					for (int j = i + 1; j < n; j++)
					{
						if (s_Entries[j].MinX > maxX) break;
						if (!s_Entries[i].C.isTrigger && !s_Entries[j].C.isTrigger) continue;
						if (!ShapeMath.Overlaps(s_Entries[i].B, s_Entries[j].B)) continue;
						if (!Eligible(ref s_Entries[i], ref s_Entries[j])) continue;
						s_NextContacts[Key(s_Entries[i].C, s_Entries[j].C)] = new Pair { A = s_Entries[i].C, B = s_Entries[j].C };
					}
				}
				Array.Clear(s_Entries, 0, n);
			}

			// Swap before dispatching so callbacks that query contacts see this step's state.
			var previous = s_Contacts;
			s_Contacts = s_NextContacts;
			s_NextContacts = previous;

			var enter = new List<Pair>();
			var stay = new List<Pair>();
			var exit = new List<Pair>();
			foreach (var kv in s_Contacts)
			{
				if (previous.ContainsKey(kv.Key)) stay.Add(kv.Value);
				else enter.Add(kv.Value);
			}
			foreach (var kv in previous)
			{
				if (s_Contacts.ContainsKey(kv.Key)) continue;
				// As in Unity: a collider that was disabled, deactivated or destroyed while inside sends no exit.
				if (IsLive(kv.Value.A) && IsLive(kv.Value.B)) exit.Add(kv.Value);
			}
			previous.Clear();

			foreach (Pair p in enter) Dispatch("OnTriggerEnter", p);
			foreach (Pair p in stay) Dispatch("OnTriggerStay", p);
			foreach (Pair p in exit) Dispatch("OnTriggerExit", p);
		}

		sealed class EntryComparer : IComparer<Entry>
		{
			public static readonly EntryComparer Instance = new EntryComparer();
			public int Compare(Entry p, Entry q) { return p.MinX.CompareTo(q.MinX); }
		}

		static Rigidbody Body(ref Entry e)
		{
			if (!e.BodyKnown)
			{
				e.Body = e.C.attachedRigidbody;
				e.BodyKnown = true;
			}
			return e.Body;
		}

		static bool Eligible(ref Entry a, ref Entry b)
		{
			GameObject ga = a.C.m_GameObject, gb = b.C.m_GameObject;
			if (IsLayerIgnored(ga.layer, gb.layer)) return false;
			if (s_IgnoredPairs.Count > 0 && s_IgnoredPairs.Contains(Key(a.C, b.C))) return false;
			Rigidbody ba = Body(ref a), bb = Body(ref b);
			if (ga == gb && ba == null && bb == null) return false;
			if (ba != null && ba == bb) return false;
			bool hasBody = ba != null || bb != null;
			if (Physics.requireRigidbodyForTriggers) return hasBody;
			// Lenient rule: terrain only meets triggers through a rigidbody (otherwise every trigger on the
			// ground would stay in contact with it).
			if ((a.C is TerrainCollider || b.C is TerrainCollider) && !hasBody) return false;
			return true;
		}

		static void Dispatch(string message, Pair p)
		{
			SendTo(p.A, message, p.B);
			SendTo(p.B, message, p.A);
		}

		static void SendTo(Collider self, string message, Collider other)
		{
			if (self == null) return;
			GameObject go = self.gameObject;
			Send(go, message, other);
			Rigidbody body = self.attachedRigidbody;
			if (body != null && body.gameObject != go) Send(body.gameObject, message, other);
		}

		/// <summary>Calls the most-derived method of that name (no parameter or one Collider) on every MonoBehaviour of the object, enabled or not, as Unity does for physics messages.</summary>
		internal static void Send(GameObject go, string message, object arg)
		{
			if (!SceneLive.Active(go)) return;
			foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
			{
				if (mb == null) continue;
				MethodInfo m = Find(mb.GetType(), message, arg != null ? arg.GetType() : null);
				if (m == null) continue;
				try
				{
					m.Invoke(mb, m.GetParameters().Length == 0 ? null : new object[] { arg });
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException ?? e);
				}
			}
		}

		static MethodInfo Find(Type type, string name, Type argType)
		{
			var key = (type, name);
			MethodInfo found;
			if (s_Methods.TryGetValue(key, out found)) return found;
			found = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0 || (ps.Length == 1 && (argType == null || ps[0].ParameterType.IsAssignableFrom(argType))))
					{
						found = m;
						break;
					}
				}
				if (found != null) break;
			}
			s_Methods[key] = found;
			return found;
		}
		#endregion
	}
}
