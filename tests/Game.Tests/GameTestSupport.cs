using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

/// <summary>
/// The game's static state as a new process starts it. The tests share one process and
/// Engine.Reset clears only the engine's state, so every static field of the game's own code
/// (singletons, flags, caches, registries, loaded data) is recorded before any test runs and put
/// back by ForgetGameStatics, and the game's listeners on the stand-ins' static events (scene
/// loaded, log messages...) are dropped.
/// </summary>
internal static class GameTestSupport
{
	const BindingFlags Statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
	const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
	static readonly Assembly s_game = typeof(BaseEntity).Assembly;
	static readonly Assembly s_standIns = typeof(UnityEngine.Object).Assembly;

	/// <summary>A static field, its start value, and what that value held at the start (items of a collection, fields of an object).</summary>
	sealed class StartValue { public FieldInfo Field; public object Value; public object Contents; }
	static readonly List<StartValue> s_start = new List<StartValue>();

#pragma warning disable CA2255 // recorded when the test assembly loads, before any test runs the game's code
	[ModuleInitializer]
	internal static void RecordStartValues()
	{
		foreach (Type t in s_game.GetTypes())
		{
			if (t.ContainsGenericParameters || t.IsDefined(typeof(CompilerGeneratedAttribute), false)) continue;
			foreach (FieldInfo f in t.GetFields(Statics))
			{
				if (f.IsLiteral) continue;
				try
				{
					// Data's static constructor loads the data assets; a new process has them not loaded yet.
					object v = t == typeof(Data) ? (f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null) : f.GetValue(null);
					s_start.Add(new StartValue { Field = f, Value = v, Contents = ContentsOf(v) });
				}
				catch (Exception e) when (e is TypeInitializationException || e is NotSupportedException) { }
			}
		}
	}
#pragma warning restore CA2255

	static object ContentsOf(object v)
	{
		if (v is Array a) return a.Clone();
		if (v is IDictionary d) { var entries = new List<DictionaryEntry>(); foreach (DictionaryEntry e in d) entries.Add(e); return entries; }
		if (v is IEnumerable items && !(v is string) && v.GetType().GetMethod("Clear", Type.EmptyTypes) != null)
		{
			var list = new List<object>();
			foreach (object item in items) list.Add(item);
			return list;
		}
		if (v == null || v is Delegate || v is UnityEngine.Object || v is UnityEngine.Events.UnityEventBase || v.GetType().IsValueType) return null;
		if (v.GetType().Assembly != s_game && v.GetType().Assembly != s_standIns) return null;
		var fields = new Dictionary<FieldInfo, object>();
		for (Type t = v.GetType(); t != null && t != typeof(object); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(Members))
				if (!f.IsInitOnly) fields[f] = f.GetValue(v);
		return fields;
	}

	static void Restore(object v, object contents)
	{
		switch (v)
		{
			case Array a: Array.Copy((Array)contents, a, a.Length); break;
			case IDictionary d: d.Clear(); foreach (DictionaryEntry e in (List<DictionaryEntry>)contents) d.Add(e.Key, e.Value); break;
			case UnityEngine.Events.UnityEventBase ev: ev.RemoveAllListeners(); break;
			default:
				if (contents is List<object> items)
				{
					v.GetType().GetMethod("Clear", Type.EmptyTypes).Invoke(v, null);
					MethodInfo add = v.GetType().GetMethod("Add");
					foreach (object item in items) add.Invoke(v, new[] { item });
				}
				else if (contents is Dictionary<FieldInfo, object> fields)
					foreach (KeyValuePair<FieldInfo, object> f in fields) f.Key.SetValue(v, f.Value);
				break;
		}
	}

	/// <summary>Puts every static field of the game's code back to its start value, as a new process has it.</summary>
	public static void ForgetGameStatics()
	{
		foreach (StartValue s in s_start)
		{
			if (!s.Field.IsInitOnly)
			{
				object now = s.Field.GetValue(null);
				if (!ReferenceEquals(now, s.Value)) DisposeSteamCallbacks(now);
				s.Field.SetValue(null, s.Value);
			}
			if (s.Value != null) Restore(s.Value, s.Contents);
		}
		// The game's listeners on the stand-ins' static events (SceneManager.sceneLoaded, Application.logMessageReceived...).
		foreach (Type t in s_standIns.GetTypes())
		{
			if (t.ContainsGenericParameters) continue;
			foreach (FieldInfo f in t.GetFields(Statics))
			{
				if (f.IsLiteral || f.IsInitOnly || !typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
				Delegate d = (Delegate)f.GetValue(null);
				if (d == null) continue;
				foreach (Delegate call in d.GetInvocationList())
					if (call.Method.DeclaringType?.Assembly == s_game) d = Delegate.Remove(d, call);
				f.SetValue(null, d);
			}
		}
	}

	/// <summary>A dropped Steam callback, or those of a dropped singleton (SteamConnect, the profiles), would answer too.</summary>
	static void DisposeSteamCallbacks(object dropped)
	{
		if (dropped is IDisposable callback && dropped.GetType().Namespace == "Steamworks") callback.Dispose();
		if (dropped == null || dropped.GetType().Assembly != s_game) return;
		for (Type t = dropped.GetType(); t != null && t.Assembly == s_game; t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(Members))
				if (f.FieldType.Namespace == "Steamworks" && f.GetValue(dropped) is IDisposable d) d.Dispose();
	}
}
