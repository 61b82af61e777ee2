// Stand-in for UnityEngine (Unity animation): the per-frame tick of live Animators/Animations and animation-event dispatch to the GameObject's scripts.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace UnityStandIn
{
	internal static class AnimatorRuntime
	{
		static readonly List<Animator> s_Animators = new List<Animator>();
		static readonly List<Animation> s_Legacy = new List<Animation>();
		static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
		static readonly MethodInfo s_None = typeof(AnimatorRuntime).GetMethod("Tick", BindingFlags.NonPublic | BindingFlags.Static);

		// Hooked when the assembly loads, so the frame events reach this stand-in before any scene runs.
#pragma warning disable CA2255
		[System.Runtime.CompilerServices.ModuleInitializer]
#pragma warning restore CA2255
		internal static void Hook()
		{
			Engine.OnPreUpdate += Tick;
			Engine.OnReset += () =>
			{
				s_Animators.Clear();
				s_Legacy.Clear();
			};
		}

		public static void Register(Animator a) { s_Animators.Add(a); }
		public static void RegisterLegacy(Animation a) { s_Legacy.Add(a); }

		static void Tick()
		{
			s_Animators.RemoveAll(a => a == null);
			s_Legacy.RemoveAll(a => a == null);
			foreach (Animator a in s_Animators.ToArray())
			{
				if (a == null || !SceneLive.Active(a)) continue;
				float dt = a.updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
				try
				{
					a.Tick(dt * a.speed);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			foreach (Animation a in s_Legacy.ToArray())
			{
				if (a == null || !SceneLive.Active(a)) continue;
				try
				{
					a.Tick(Time.deltaTime);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		/// <summary>
		/// Fires the events whose time lies in [prev, now) of the played time (each loop of a looping state), and
		/// those at the very end when a non-looping state reaches it.
		/// </summary>
		public static void FireEvents(GameObject go, IList<AnimationEvent> events, Animator animator, float prev, float now, float len, bool loops, AnimatorStateInfo info, AnimationClip clip)
		{
			if (events == null || events.Count == 0 || now <= prev) return;
			var due = new List<AnimationEvent>();
			if (loops && len > 0f)
			{
				int k0 = Mathf.FloorToInt(prev / len), k1 = Mathf.FloorToInt(now / len);
				for (int k = k0; k <= k1; k++)
					foreach (AnimationEvent e in events)
					{
						if (e == null) continue;
						float t = k * len + Mathf.Clamp(e.time, 0f, len);
						if (t >= prev && t < now) due.Add(e);
					}
			}
			else
			{
				foreach (AnimationEvent e in events)
				{
					if (e == null) continue;
					float t = e.time;
					if ((t >= prev && t < now) || (now >= len && t >= len && t <= now + 1e-6f && prev < now && t >= prev))
						due.Add(e);
				}
			}
			foreach (AnimationEvent e in due)
			{
				if (go == null || (animator != null && animator == null)) return;
				e.m_StateInfo = info;
				e.m_Clip = clip;
				Send(go, e, clip);
			}
		}

		static void Send(GameObject go, AnimationEvent e, AnimationClip clip)
		{
			if (string.IsNullOrEmpty(e.functionName)) return;
			bool received = false;
			foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
			{
				if (mb == null) continue;
				MethodInfo m = Find(mb.GetType(), e.functionName);
				if (m == null) continue;
				received = true;
				object[] args;
				if (!Arguments(m, e, out args))
				{
					Debug.LogError("Failed to call function " + e.functionName + " of class " + mb.GetType().Name + ": its parameter type is not supported by animation events.");
					continue;
				}
				try
				{
					m.Invoke(mb, args);
				}
				catch (TargetInvocationException ex)
				{
					Debug.LogException(ex.InnerException ?? ex);
				}
			}
			if (!received && e.messageOptions == SendMessageOptions.RequireReceiver)
				Debug.LogError("AnimationEvent '" + e.functionName + "' on animation '" + (clip != null ? clip.name : "state") + "' has no receiver! Are you missing a component?");
		}

		static bool Arguments(MethodInfo m, AnimationEvent e, out object[] args)
		{
			ParameterInfo[] ps = m.GetParameters();
			args = null;
			if (ps.Length == 0) return true;
			Type p = ps[0].ParameterType;
			object value;
			if (p == typeof(AnimationEvent)) value = e;
			else if (p == typeof(string)) value = e.stringParameter ?? "";
			else if (p == typeof(float)) value = e.floatParameter;
			else if (p == typeof(double)) value = (double)e.floatParameter;
			else if (p == typeof(int)) value = e.intParameter;
			else if (p == typeof(bool)) value = e.intParameter != 0;
			else if (p.IsEnum)
			{
				object parsed;
				if (!string.IsNullOrEmpty(e.stringParameter) && Enum.TryParse(p, e.stringParameter, false, out parsed)) value = parsed;
				else value = Enum.ToObject(p, e.intParameter);
			}
			else if (typeof(UnityEngine.Object).IsAssignableFrom(p))
				value = p.IsInstanceOfType(e.objectReferenceParameter) ? e.objectReferenceParameter : null;
			else return false;
			args = new[] { value };
			return true;
		}

		/// <summary>The most-derived method of that name taking at most one parameter, any visibility.</summary>
		static MethodInfo Find(Type type, string name)
		{
			var key = (type, name);
			MethodInfo found;
			if (s_Methods.TryGetValue(key, out found)) return found == s_None ? null : found;
			found = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters)
					{
						found = m;
						break;
					}
				}
				if (found != null) break;
			}
			s_Methods[key] = found ?? s_None;
			return found;
		}
	}
}
