// Stand-in for UnityEngine (Unity engine): Bounds, Ray, Plane and LayerMask.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Bounds : IEquatable<Bounds>
	{
		[SerializeField] Vector3 m_Center;
		[SerializeField] Vector3 m_Extents;

		public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

		public Vector3 center { get => m_Center; set => m_Center = value; }
		public Vector3 size { get => m_Extents * 2f; set => m_Extents = value * 0.5f; }
		public Vector3 min { get => m_Center - m_Extents; set => SetMinMax(value, max); }
		public Vector3 max { get => m_Center + m_Extents; set => SetMinMax(min, value); }

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			m_Extents = (max - min) * 0.5f;
			m_Center = min + m_Extents;
		}
		public bool Equals(Bounds o) => m_Center.Equals(o.m_Center) && m_Extents.Equals(o.m_Extents);
		public override bool Equals(object o) => o is Bounds b && Equals(b);
		public override int GetHashCode() => m_Center.GetHashCode() ^ (m_Extents.GetHashCode() << 2);
		public override string ToString() => "Center: " + m_Center + ", Extents: " + m_Extents;
	}

	public struct Ray
	{
		Vector3 m_Origin;
		Vector3 m_Direction;
		public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }
		public Vector3 origin { get => m_Origin; set => m_Origin = value; }
		public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }
		public Vector3 GetPoint(float distance) => m_Origin + m_Direction * distance;
		public override string ToString() => "Origin: " + m_Origin + ", Dir: " + m_Direction;
	}

	public struct Plane
	{
		Vector3 m_Normal;
		float m_Distance;
		public Plane(Vector3 inNormal, Vector3 inPoint) { m_Normal = inNormal.normalized; m_Distance = -Vector3.Dot(m_Normal, inPoint); }
		public float distance { get => m_Distance; set => m_Distance = value; }
		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, m_Normal);
			float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
			if (Math.Abs(vdot) < 1e-8f) { enter = 0f; return false; }
			enter = ndot / vdot;
			return enter > 0f;
		}
	}

	[Serializable]
	public struct LayerMask
	{
		[SerializeField] int m_Mask;

		public int value { get => m_Mask; set => m_Mask = value; }
		public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

		static readonly string[] builtin = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
		static string[] names;

		// Layer names: Unity's built-in ones plus the project's, from ContentRoot/Scenes/BuildSettings.json "layers".
		internal static string[] Names
		{
			get
			{
				if (names != null) return names;
				var n = new string[32];
				Array.Copy(builtin, n, builtin.Length);
				foreach (var kv in UnityStandIn.ProjectSettings.Layers)
					if (kv.Value >= 0 && kv.Value < 32) n[kv.Value] = kv.Key;
				names = n;
				return n;
			}
		}
		internal static void ClearCache() { names = null; }
		public static int NameToLayer(string layerName)
		{
			var n = Names;
			for (int i = 0; i < 32; i++) if (n[i] == layerName) return i;
			return -1;
		}
		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (var name in layerNames)
			{
				int l = NameToLayer(name);
				if (l != -1) mask |= 1 << l;
			}
			return mask;
		}
	}
}
