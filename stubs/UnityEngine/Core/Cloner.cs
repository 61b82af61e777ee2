// Stand-in for UnityEngine (Unity engine): Instantiate as a deep copy that remaps references inside the copied hierarchy.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;

namespace UnityStandIn
{
	internal static class Cloner
	{
		internal static UnityEngine.Object Instantiate(UnityEngine.Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
		{
			if (UnityEngine.Object.IsNullOrDestroyed(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			switch (original)
			{
				case GameObject go:
					return CloneGameObject(go, parent, worldPositionStays, position, rotation, null);
				case Component c:
				{
					var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
					CloneGameObject(c.gameObject, parent, worldPositionStays, position, rotation, map);
					return (UnityEngine.Object)map[c];
				}
				case ScriptableObject so:
				{
					var clone = (ScriptableObject)SerialInfo.NewInstance(so.GetType());
					var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [so] = clone };
					CopyFields(so, clone, map);
					SerialInfo.FillDefaults(clone);
					clone.name = so.name + "(Clone)";
					Runtime.RegisterScriptable(clone);
					Messages.Call(clone, "Awake");
					Messages.Call(clone, "OnEnable");
					return clone;
				}
				default:
				{
					var clone = original.ShallowCloneInternal();
					var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [original] = clone };
					CopyFields(original, clone, map);
					clone.name = original.name + "(Clone)";
					return clone;
				}
			}
		}

		static GameObject CloneGameObject(GameObject src, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation, Dictionary<object, object> map)
		{
			map ??= new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<(Component src, Component dst)>();
			Vector3 srcWorldPos = src.transform.position;
			Quaternion srcWorldRot = src.transform.rotation;
			Vector3 srcWorldScale = src.transform.lossyScale;
			var root = Shell(src, map, pairs);
			root.name = src.name + "(Clone)";
			var t = root.transform;
			if (parent != null)
			{
				t.m_Parent = parent;
				parent.m_Children.Add(t);
				if (parent.gameObject.m_IsAsset) root.m_IsAsset = true;
			}
			if (position.HasValue)
			{
				t.position = position.Value;
				t.rotation = rotation ?? Quaternion.identity;
			}
			else if (parent == null)
			{
				// a copy made without a parent keeps the original's place in the world
				t.m_LocalPosition = srcWorldPos;
				t.m_LocalRotation = srcWorldRot;
			}
			else if (worldPositionStays)
			{
				t.position = srcWorldPos;
				t.rotation = srcWorldRot;
				Vector3 ps = parent.lossyScale;
				t.m_LocalScale = new Vector3(ps.x != 0 ? srcWorldScale.x / ps.x : 0, ps.y != 0 ? srcWorldScale.y / ps.y : 0, ps.z != 0 ? srcWorldScale.z / ps.z : 0);
			}
			foreach (var (s, d) in pairs) CopyFields(s, d, map);
			// the copy goes through the serializer in Unity: no null list, array, string or plain object in it
			foreach (var (_, d) in pairs) if (!(d is Transform)) SerialInfo.FillDefaults(d);
			if (!root.m_IsAsset && root.activeInHierarchy) Runtime.ActivateTree(root);
			return root;
		}

		// Makes the copy's GameObjects and empty components (no messages yet).
		static GameObject Shell(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
		{
			bool rect = src.transform is RectTransform;
			var go = new GameObject(src.name, false, rect ? new[] { typeof(RectTransform) } : null);
			go.m_ActiveSelf = src.m_ActiveSelf;
			go.tag = src.tag;
			go.layer = src.layer;
			go.isStatic = src.isStatic;
			go.hideFlags = src.hideFlags;
			map[src] = go;
			var st = src.transform; var dt = go.transform;
			map[st] = dt;
			dt.m_LocalPosition = st.m_LocalPosition;
			dt.m_LocalRotation = st.m_LocalRotation;
			dt.m_LocalScale = st.m_LocalScale;
			if (rect) pairs.Add((st, dt));
			foreach (var c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				var copy = (Component)SerialInfo.NewInstance(c.GetType());
				copy.m_GameObject = go;
				copy.hideFlags = c.hideFlags;
				go.m_Components.Add(copy);
				map[c] = copy;
				pairs.Add((c, copy));
			}
			foreach (var ch in st.m_Children)
			{
				if (ch.gameObject.m_Destroyed) continue;
				var cgo = Shell(ch.gameObject, map, pairs);
				cgo.transform.m_Parent = dt;
				dt.m_Children.Add(cgo.transform);
			}
			return go;
		}

		internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			foreach (var f in SerialInfo.Fields(src.GetType()))
			{
				object v = f.GetValue(src);
				f.SetValue(dst, CopyValue(v, map, 0));
			}
		}

		static readonly ConcurrentDictionary<Type, bool> s_PlainStruct = new ConcurrentDictionary<Type, bool>();
		static bool IsPlainStruct(Type t) => s_PlainStruct.GetOrAdd(t, x =>
		{
			foreach (var f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum && !(f.FieldType.IsValueType && IsPlainStruct(f.FieldType))) return false;
			return true;
		});

		internal static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null) return null;
			var t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
			if (v is UnityEngine.Object o) return map.TryGetValue(o, out var m) ? m : o;
			// cycles of plain objects go through the map below; this only stops runaway nesting, and keeps the
			// value (shared) rather than turning a non-null value into null in the copy
			if (depth > 64) return v;
			if (v is UnityEventBase ev)
			{
				var copy = (UnityEventBase)SerialInfo.NewInstance(t);
				foreach (var f in SerialInfo.Fields(t))
					if (f.DeclaringType != typeof(UnityEventBase)) f.SetValue(copy, CopyValue(f.GetValue(ev), map, depth + 1));
				copy.m_PersistentCalls = new List<PersistentCall>();
				foreach (var pc in ev.m_PersistentCalls)
					copy.m_PersistentCalls.Add(pc.Clone(x => x != null && map.TryGetValue(x, out var r) ? (UnityEngine.Object)r : x));
				return copy;
			}
			if (t.IsArray)
			{
				var a = (Array)v;
				var na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var l = (IList)v;
				var nl = (IList)Activator.CreateInstance(t, l.Count);
				foreach (var item in l) nl.Add(CopyValue(item, map, depth + 1));
				return nl;
			}
			if (t.IsValueType)
			{
				if (IsPlainStruct(t)) return v;
				object box = RuntimeHelpers.GetObjectValue(v);
				foreach (var f in SerialInfo.Fields(t)) f.SetValue(box, CopyValue(f.GetValue(v), map, depth + 1));
				return box;
			}
			if (!SerialInfo.IsSerializableType(t, true)) return v;
			if (map.TryGetValue(v, out var done)) return done;   // cycles and shared plain objects
			object n;
			try { n = SerialInfo.NewInstance(t); }
			catch (Exception) { return v; }
			map[v] = n;
			foreach (var f in SerialInfo.Fields(t)) f.SetValue(n, CopyValue(f.GetValue(v), map, depth + 1));
			return n;
		}
	}
}
