// Stand-in for UnityEngine (Unity engine): which fields Unity serializes, and the values its serializer never leaves null (used by JsonUtility, Instantiate and the data loader).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace UnityStandIn
{
	internal static class SerialInfo
	{
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly ConcurrentDictionary<(Type, bool), FieldInfo[]> s_Fields = new ConcurrentDictionary<(Type, bool), FieldInfo[]>();
		static readonly ConcurrentDictionary<Type, bool> s_Serializable = new ConcurrentDictionary<Type, bool>();
		internal static readonly Assembly StubAssembly = typeof(SerialInfo).Assembly;

		internal static bool IsStubType(Type t) => t.Assembly == StubAssembly;

		/// Fields copied/serialized for a type, base classes first. Stops at Component/Object/ScriptableObject.
		/// For stand-in types (this assembly) every instance field of a serializable kind counts;
		/// for game types Unity's rule: public or [SerializeField], not [NonSerialized], not readonly.
		internal static FieldInfo[] Fields(Type type, bool forJsonUtility = false) => s_Fields.GetOrAdd((type, forJsonUtility), k => Compute(k.Item1, k.Item2));

		static FieldInfo[] Compute(Type type, bool json)
		{
			var chain = new List<Type>();
			for (var t = type; t != null && t != typeof(object) && t != typeof(UnityEngine.Object) && t != typeof(Component) && t != typeof(Transform) && t != typeof(ValueType); t = t.BaseType)
			{
				if (json && (t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(ScriptableObject))) break;
				chain.Add(t);
			}
			chain.Reverse();
			var list = new List<FieldInfo>();
			foreach (var t in chain)
				foreach (var f in t.GetFields(Declared))
				{
					if (f.IsStatic || f.IsLiteral) continue;
					if (f.IsNotSerialized) continue;
					if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					bool stub = IsStubType(t) && !json;
					if (!stub)
					{
						if (f.IsInitOnly) continue;
						if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true) && !f.IsDefined(typeof(SerializeReference), true)) continue;
						if (f.Name.Contains("k__BackingField") && !f.IsDefined(typeof(SerializeField), true)) continue;
					}
					else if (f.Name.Contains("k__BackingField") && f.DeclaringType.GetProperty(f.Name.Substring(1, f.Name.IndexOf('>') - 1), Declared)?.GetCustomAttribute<NonSerializedAttribute>() != null) continue;
					if (!IsSerializableType(f.FieldType, stub)) continue;
					list.Add(f);
				}
			return list.ToArray();
		}

		internal static Type ElementType(Type t)
		{
			if (t.IsArray && t.GetArrayRank() == 1) return t.GetElementType();
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
			return null;
		}

		// The array or List<T> of type t (element type el) holding items in order.
		internal static object MakeCollection(Type t, Type el, System.Collections.Generic.List<object> items)
		{
			if (t.IsArray)
			{
				var arr = Array.CreateInstance(el, items.Count);
				for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
				return arr;
			}
			var list = (System.Collections.IList)Activator.CreateInstance(t);
			foreach (var x in items) list.Add(x);
			return list;
		}

		internal static bool IsSerializableType(Type t, bool relaxed)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
			if (typeof(UnityEngine.Object).IsAssignableFrom(t)) return true;
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t == typeof(IntPtr)) return false;
			var el = ElementType(t);
			if (el != null) return ElementType(el) == null && IsSerializableType(el, relaxed);
			if (t.IsArray) return false;
			if (t.IsInterface || t.IsAbstract && !typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(t)) return false;
			if (t.IsGenericTypeDefinition) return false;
			if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
			// stand-in fields of any struct type are copied by value; classes only when [Serializable], as Unity does
			if (relaxed && t.IsValueType) return true;
			return s_Serializable.GetOrAdd(t, x => x.IsSerializable || x.IsDefined(typeof(SerializableAttribute), false));
		}

		// Field lookup by name for the data loader: any visibility, most-derived first, also FormerlySerializedAs names.
		static readonly ConcurrentDictionary<(Type, string), FieldInfo> s_ByName = new ConcurrentDictionary<(Type, string), FieldInfo>();
		internal static FieldInfo FindField(Type type, string name) => s_ByName.GetOrAdd((type, name), k =>
		{
			for (var t = k.Item1; t != null && t != typeof(object); t = t.BaseType)
			{
				var f = t.GetField(k.Item2, Declared);
				if (f != null && !f.IsStatic) return f;
			}
			for (var t = k.Item1; t != null && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(Declared))
					foreach (var a in f.GetCustomAttributes<UnityEngine.Serialization.FormerlySerializedAsAttribute>())
						if (a.oldName == k.Item2) return f;
			// stand-in types: m_Name / _name conventions for a public property name
			return null;
		});

		/// Unity's serializer keeps no null in a serialized field of a list, array, string or [Serializable] plain
		/// class or struct type: what the data does not give comes back as an empty list/array, "" and a new
		/// instance whose own serialized fields are filled the same way. Applied to loaded components and
		/// ScriptableObjects (and their copies) before Awake. Unity's rule for the fields (public or [SerializeField],
		/// not [NonSerialized], not [SerializeReference], which may hold null); UnityEngine.Object references stay
		/// null. Nesting stops at Unity's serialization depth limit (10), which also ends composition cycles.
		internal const int DepthLimit = 10;

		internal static void FillDefaults(object target, int depth = 0)
		{
			if (target == null || depth > DepthLimit) return;
			foreach (var f in Fields(target.GetType(), true))
			{
				if (f.IsDefined(typeof(SerializeReference), true)) continue;
				object v = f.GetValue(target);
				object n = Fill(v, f.FieldType, depth);
				if (!ReferenceEquals(n, v) || f.FieldType.IsValueType && n != null) f.SetValue(target, n);
			}
		}

		static readonly ConcurrentDictionary<Type, bool> s_NeedsFill = new ConcurrentDictionary<Type, bool>();

		// Whether a value of this type may hold something that Fill changes (a string, list, array or plain object).
		static bool NeedsFill(Type t) => s_NeedsFill.GetOrAdd(t, x =>
		{
			if (x == typeof(string)) return true;
			if (x.IsPrimitive || x.IsEnum || x == typeof(decimal) || typeof(UnityEngine.Object).IsAssignableFrom(x)) return false;
			if (ElementType(x) != null) return true;
			if (x.IsValueType)
			{
				if (IsStubType(x) || !IsSerializableType(x, false)) return false;
				return Fields(x, true).Any(f => NeedsFill(f.FieldType));   // a struct cannot hold itself by value
			}
			return IsSerializableType(x, false) && !x.IsAbstract;
		});

		static object Fill(object v, Type t, int depth)
		{
			if (!NeedsFill(t)) return v;
			if (t == typeof(string)) return v ?? "";
			var el = ElementType(t);
			if (el != null)
			{
				if (!IsSerializableType(t, false)) return v;
				if (v == null) v = t.IsArray ? Array.CreateInstance(el, 0) : Activator.CreateInstance(t);
				if (NeedsFill(el))
				{
					var list = (IList)v;
					for (int i = 0; i < list.Count; i++)
					{
						object item = list[i];
						object n = Fill(item, el, depth + 1);
						if (!ReferenceEquals(n, item) || el.IsValueType) list[i] = n;
					}
				}
				return v;
			}
			if (depth >= DepthLimit) return v;
			if (v == null)
			{
				if (t.IsValueType) v = Activator.CreateInstance(t);
				else
				{
					try { v = NewInstance(t); }
					catch (Exception) { return null; }
				}
			}
			else if (v.GetType() != t && !IsSerializableType(v.GetType(), false)) return v;
			FillDefaults(v, depth + 1);   // a struct arrives boxed here and is written back by the caller
			return v;
		}

		internal static object NewInstance(Type t)
		{
			if (t.IsValueType) return Activator.CreateInstance(t);
			try { return Activator.CreateInstance(t, true); }
			catch (MissingMethodException) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
		}
	}
}
