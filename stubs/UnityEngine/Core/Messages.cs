// Stand-in for UnityEngine (Unity engine): message dispatch by reflection (Awake, Update, SendMessage...), cached per type.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace UnityStandIn
{
	internal static class Messages
	{
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly ConcurrentDictionary<(Type, string, int), MethodInfo> s_Cache = new ConcurrentDictionary<(Type, string, int), MethodInfo>();
		static readonly ConcurrentDictionary<(Type, string), MethodInfo[]> s_Named = new ConcurrentDictionary<(Type, string), MethodInfo[]>();

		/// The most-derived declaration of a message with `argc` parameters (-1: any count), first found walking up.
		internal static MethodInfo Find(Type type, string name, int argc) => s_Cache.GetOrAdd((type, name, argc), k =>
		{
			for (var t = k.Item1; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(UnityEngine.Object) && t != typeof(object); t = t.BaseType)
			{
				foreach (var m in t.GetMethods(Declared))
				{
					if (m.Name != k.Item2 || m.IsGenericMethodDefinition) continue;
					int n = m.GetParameters().Length;
					if (k.Item3 >= 0 && n != k.Item3) continue;
					return m;
				}
			}
			return null;
		});

		static object Invoke(MethodInfo m, object target, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (Exception e) { Debug.LogException(e); }
			return null;
		}

		/// Calls a parameterless message; if it returns IEnumerator on a MonoBehaviour (Start), runs it as a coroutine.
		internal static void Call(object target, string name)
		{
			var m = Find(target.GetType(), name, 0);
			if (m == null) return;
			var r = Invoke(m, target, null);
			if (r is IEnumerator e && target is MonoBehaviour mb) Coroutines.Start(mb, e, null);
		}

		internal static void Call(object target, string name, object arg)
		{
			var m = Find(target.GetType(), name, 1);
			if (m == null) { m = Find(target.GetType(), name, 0); if (m == null) return; Invoke(m, target, null); return; }
			var r = Invoke(m, target, new[] { arg });
			if (r is IEnumerator e && target is MonoBehaviour mb) Coroutines.Start(mb, e, null);
		}

		/// Invoke() by name: a parameterless method anywhere in the hierarchy.
		internal static void CallNamed(MonoBehaviour target, string name)
		{
			var m = Find(target.GetType(), name, 0);
			if (m == null)
			{
				Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + name + " couldn't be called.");
				return;
			}
			var r = Invoke(m, target, null);
			if (r is IEnumerator e) Coroutines.Start(target, e, null);
		}

		internal static IEnumerator InvokeForEnumerator(MonoBehaviour target, string name, object value)
		{
			var m = value != null ? Find(target.GetType(), name, 1) ?? Find(target.GetType(), name, 0) : Find(target.GetType(), name, 0) ?? Find(target.GetType(), name, 1);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + name + "' couldn't be started!");
				return null;
			}
			object[] args = m.GetParameters().Length == 1 ? new[] { value } : null;
			try { return (IEnumerator)m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
		}

		static MethodInfo[] Named(Type type, string name) => s_Named.GetOrAdd((type, name), k =>
		{
			for (var t = k.Item1; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				var ms = t.GetMethods(Declared).Where(m => m.Name == k.Item2 && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition).ToArray();
				if (ms.Length > 0) return ms;
			}
			return new MethodInfo[0];
		});

		static bool SendTo(Component c, string name, object value, bool hasValue)
		{
			var ms = Named(c.GetType(), name);
			if (ms.Length == 0) return false;
			MethodInfo pick = null;
			foreach (var m in ms)
			{
				var ps = m.GetParameters();
				if (hasValue && ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) { pick = m; break; }
			}
			if (pick == null) foreach (var m in ms) if (m.GetParameters().Length == 0) { pick = m; break; }
			if (pick == null && !hasValue) foreach (var m in ms) if (m.GetParameters().Length == 1 && m.GetParameters()[0].HasDefaultValue) { pick = m; break; }
			if (pick == null) foreach (var m in ms) if (m.GetParameters().Length == 1) { pick = m; break; }
			if (pick == null) return false;
			object[] args = pick.GetParameters().Length == 1 ? new[] { ValueConvert.TryConvert(value, pick.GetParameters()[0].ParameterType, out object a) ? a : value } : null;
			var r = Invoke(pick, c, args);
			if (r is IEnumerator e && c is MonoBehaviour mb) Coroutines.Start(mb, e, null);
			return true;
		}

		internal static void Send(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
		{
			bool any = false;
			foreach (var c in go.m_Components.ToArray())
				if (c is MonoBehaviour && !c.m_Destroyed) any |= SendTo(c, name, value, hasValue);
			if (!any && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		internal static void Broadcast(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
		{
			bool any = BroadcastInner(go, name, value, hasValue);
			if (!any && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + name + " has no receiver!");
		}
		static bool BroadcastInner(GameObject go, string name, object value, bool hasValue)
		{
			if (!go.activeInHierarchy) return false;
			bool any = false;
			foreach (var c in go.m_Components.ToArray())
				if (c is MonoBehaviour && !c.m_Destroyed) any |= SendTo(c, name, value, hasValue);
			foreach (var child in go.transform.m_Children.ToArray()) any |= BroadcastInner(child.gameObject, name, value, hasValue);
			return any;
		}
	}
}
