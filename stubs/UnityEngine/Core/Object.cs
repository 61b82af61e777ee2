// Stand-in for UnityEngine (Unity engine): Object base class (identity, destroyed-is-null, Instantiate, Destroy, Find).
using System;

using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
	/// <summary>
	/// Unity's HideFlags has further flags, such as DontSave; only None exists here.
	/// </summary>
	[Flags]
	public enum HideFlags
	{
		None = 0
	}

	/// <summary>
	/// Unity also has DontRequireReceiver; it is absent here.
	/// </summary>
	public enum SendMessageOptions { RequireReceiver = 0 }

	public enum Space { World = 0, Self = 1 }

	/// <summary>
	/// Unity's Cylinder, value 2, is absent here.
	/// </summary>
	public enum PrimitiveType { Sphere = 0, Capsule = 1, Cube = 3, Plane = 4, Quad = 5 }

	public class Object
	{
		static int s_NextId;
		int m_InstanceID;
		string m_Name;
		internal bool m_Destroyed;
		public HideFlags hideFlags { get; set; }

		public Object() { }

		internal int IdInternal
		{
			get
			{
				if (m_InstanceID == 0) m_InstanceID = System.Threading.Interlocked.Decrement(ref s_NextId) * 2;
				return m_InstanceID;
			}
		}

		public virtual string name
		{
			get => m_Name ?? "";
			set => m_Name = value;
		}

		public int GetInstanceID() => IdInternal;

		internal static bool IsNullOrDestroyed(Object o) => (object)o == null || o.m_Destroyed;

		public static implicit operator bool(Object exists) => !IsNullOrDestroyed(exists);

		public static bool operator ==(Object x, Object y)
		{
			bool xn = IsNullOrDestroyed(x), yn = IsNullOrDestroyed(y);
			if (xn || yn) return xn && yn;
			return ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) => !(x == y);

		public override bool Equals(object other)
		{
			if (other is Object o) return this == o;
			if (other == null) return IsNullOrDestroyed(this);
			return false;
		}
		public override int GetHashCode() => IdInternal;

		public override string ToString() => m_Destroyed ? "null" : name + " (" + GetType().FullName + ")";

		internal Object ShallowCloneInternal()
		{
			var c = (Object)MemberwiseClone();
			c.m_InstanceID = 0;
			c.m_Destroyed = false;
			return c;
		}

		// ---- Instantiate ----
		public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, null, null);
		public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, false, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Instantiate(original, null, true, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, null, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, null, true, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, true, position, rotation);

		// ---- Destroy ----
		public static void Destroy(Object obj) => Runtime.Destroy(obj, 0f);
		public static void Destroy(Object obj, float t) => Runtime.Destroy(obj, t);
		public static void DestroyImmediate(Object obj) => Runtime.DestroyImmediate(obj);
		public static void DontDestroyOnLoad(Object target) => Runtime.DontDestroyOnLoad(target);

		// ---- Find ----
		public static T FindObjectOfType<T>() where T : Object => (T)Runtime.FindObjectsOfType(typeof(T), false).FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => Runtime.FindObjectsOfType(typeof(T), false).Cast<T>().ToArray();
		public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Runtime.FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();
		public static Object[] FindObjectsOfType(Type type) => Runtime.TypedArray(type, Runtime.FindObjectsOfType(type, false));
	}
}
