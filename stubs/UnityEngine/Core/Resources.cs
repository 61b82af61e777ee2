// Stand-in for UnityEngine (Unity engine): Resources (Load, LoadAll, LoadAsync, FindObjectsOfTypeAll, unload).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
	public sealed class Resources
	{
		static readonly List<ResourceRequest> s_Pending = new List<ResourceRequest>();

		internal static void Reset() => s_Pending.Clear();

		// Completes async loads one frame after they were asked for.
		internal static void Step()
		{
			if (s_Pending.Count == 0) return;
			foreach (var r in s_Pending.ToArray())
			{
				s_Pending.Remove(r);
				_ = r.asset;
				r.Complete();
			}
		}

		public static Object Load(string path) => Assets.Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => Assets.Load(path, typeof(T)) as T;
		public static Object Load(string path, Type systemTypeInstance) => Assets.Load(path, systemTypeInstance);
		public static T[] LoadAll<T>(string path) where T : Object => Assets.LoadAll(path, typeof(T)).Cast<T>().ToArray();
		public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			var r = new ResourceRequest { m_Path = path, m_Type = type };
			// Unity's progress follows the load; here it is fixed at 0.5 until completed.
			r.m_Progress = 0.5f;
			s_Pending.Add(r);
			return r;
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			var list = new List<Object>(Runtime.FindObjectsOfType(type, true));
			foreach (var a in Assets.LoadedAll())
			{
				if (a is GameObject g)
				{
					if (type.IsInstanceOfType(g)) list.Add(g);
					if (typeof(Component).IsAssignableFrom(type) || type.IsInterface)
						foreach (var c in g.InChildren(type, true)) list.Add(c);
				}
				else if (type.IsInstanceOfType(a) && !list.Contains(a)) list.Add(a);
			}
			return Runtime.TypedArray(type, list);
		}
		public static T[] FindObjectsOfTypeAll<T>() where T : Object => FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();
	}
}
