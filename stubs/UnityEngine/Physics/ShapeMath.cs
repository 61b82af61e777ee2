// Stand-in for UnityEngine (Unity physics): the geometry behind the queries (ray/sphere sweeps against boxes, spheres, capsules; closest points).
using System;
using UnityEngine;

namespace UnityStandIn
{
	/// <summary>
	/// A collider's shape in world space (an oriented box, or a capsule: a sphere has both ends equal), with its
	/// bounds, and the transform chain and settings it was computed from.
	/// </summary>
	internal sealed class WorldShape
	{
		public bool IsBox;
		public Vector3 C, He, A, B;
		public Quaternion R, InvR;
		public float Rad;
		public Bounds Bounds;

		Transform[] m_Chain = new Transform[4];
		Vector3[] m_P = new Vector3[4];
		Quaternion[] m_Q = new Quaternion[4];
		Vector3[] m_S = new Vector3[4];
		int m_Depth = -1;
		Vector4 m_P0, m_P1;

		public bool IsCurrent(Transform t, Vector4 p0, Vector4 p1)
		{
			if (m_Depth < 0 || !Same(p0, m_P0) || !Same(p1, m_P1)) return false;
			int i = 0;
			for (; t != null; t = t.m_Parent, i++)
			{
				if (i >= m_Depth || !ReferenceEquals(m_Chain[i], t)) return false;
				if (!Same(t.m_LocalPosition, m_P[i]) || !Same(t.m_LocalRotation, m_Q[i]) || !Same(t.m_LocalScale, m_S[i])) return false;
			}
			return i == m_Depth;
		}

		static bool Same(Vector3 a, Vector3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
		static bool Same(Vector4 a, Vector4 b) { return a.x == b.x && a.y == b.y && a.z == b.z && a.w == b.w; }
		static bool Same(Quaternion a, Quaternion b) { return a.x == b.x && a.y == b.y && a.z == b.z && a.w == b.w; }

		public void Stamp(Transform t, Vector4 p0, Vector4 p1)
		{
			m_P0 = p0;
			m_P1 = p1;
			int i = 0;
			for (; t != null; t = t.m_Parent, i++)
			{
				if (i >= m_Chain.Length)
				{
					Array.Resize(ref m_Chain, i * 2);
					Array.Resize(ref m_P, i * 2);
					Array.Resize(ref m_Q, i * 2);
					Array.Resize(ref m_S, i * 2);
				}
				m_Chain[i] = t;
				m_P[i] = t.m_LocalPosition;
				m_Q[i] = t.m_LocalRotation;
				m_S[i] = t.m_LocalScale;
			}
			for (int k = i; k < m_Depth; k++) m_Chain[k] = null;
			m_Depth = i;
		}

		public void SetBox(Vector3 center, Quaternion rotation, Vector3 he)
		{
			IsBox = true;
			C = center;
			R = rotation;
			InvR = Quaternion.Inverse(rotation);
			He = he;
			Bounds = ShapeMath.OrientedBoxBounds(center, rotation, he);
		}

		public void SetCapsule(Vector3 a, Vector3 b, float r)
		{
			IsBox = false;
			A = a;
			B = b;
			Rad = r;
			C = (a + b) * 0.5f;
			Bounds = ShapeMath.CapsuleBounds(a, b, r);
		}

		public bool Cast(Vector3 origin, Vector3 dir, float max, float radius, out float dist, out Vector3 normal, out bool inside)
		{
			if (!ShapeMath.RayHitsBounds(origin, dir, max, radius, Bounds))
			{
				dist = 0f;
				normal = Vector3.zero;
				inside = false;
				return false;
			}
			if (IsBox) return ShapeMath.CastBox(origin, dir, max, radius, C, R, InvR, He, out dist, out normal, out inside);
			if (A == B) return ShapeMath.CastSphere(origin, dir, max, A, Rad + radius, out dist, out normal, out inside);
			return ShapeMath.CastCapsule(origin, dir, max, A, B, Rad + radius, out dist, out normal, out inside);
		}

		public Vector3 ClosestPoint(Vector3 p)
		{
			if (IsBox) return ShapeMath.ClosestPointOnBox(p, C, R, InvR, He);
			return ShapeMath.ClosestPointOnCapsule(p, A, B, Rad);
		}
	}

	internal static class ShapeMath
	{
		public static Vector3 Abs(Vector3 v)
		{
			return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
		}

		public static bool Overlaps(Bounds a, Bounds b)
		{
			Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
			return amin.x <= bmax.x && amax.x >= bmin.x
				&& amin.y <= bmax.y && amax.y >= bmin.y
				&& amin.z <= bmax.z && amax.z >= bmin.z;
		}

		public static Bounds OrientedBoxBounds(Vector3 center, Quaternion rotation, Vector3 he)
		{
			Vector3 ax = rotation * new Vector3(he.x, 0f, 0f);
			Vector3 ay = rotation * new Vector3(0f, he.y, 0f);
			Vector3 az = rotation * new Vector3(0f, 0f, he.z);
			Vector3 ext = Abs(ax) + Abs(ay) + Abs(az);
			return new Bounds(center, ext * 2f);
		}

		public static Vector3 ClosestPointOnBox(Vector3 p, Vector3 center, Quaternion rotation, Vector3 he)
		{
			return ClosestPointOnBox(p, center, rotation, Quaternion.Inverse(rotation), he);
		}

		public static Vector3 ClosestPointOnBox(Vector3 p, Vector3 center, Quaternion rotation, Quaternion inv, Vector3 he)
		{
			Vector3 l = inv * (p - center);
			l.x = Mathf.Clamp(l.x, -he.x, he.x);
			l.y = Mathf.Clamp(l.y, -he.y, he.y);
			l.z = Mathf.Clamp(l.z, -he.z, he.z);
			return center + rotation * l;
		}

		public static Vector3 ClosestPointOnSegment(Vector3 p, Vector3 a, Vector3 b)
		{
			Vector3 ab = b - a;
			float dd = Vector3.Dot(ab, ab);
			if (dd < 1e-12f) return a;
			float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / dd);
			return a + ab * t;
		}

		/// <summary>Point of the capsule (segment a-b, radius r) nearest p; p itself when inside.</summary>
		public static Vector3 ClosestPointOnCapsule(Vector3 p, Vector3 a, Vector3 b, float r)
		{
			Vector3 s = ClosestPointOnSegment(p, a, b);
			Vector3 d = p - s;
			float len = d.magnitude;
			if (len <= r) return p;
			return s + d * (r / len);
		}

		public static void CapsuleSegment(Transform t, Vector3 center, float radius, float height, int direction, out Vector3 a, out Vector3 b, out float r)
		{
			int axis = direction < 0 || direction > 2 ? 1 : direction;
			Vector3 s = Abs(t.lossyScale);
			float sAxis = s[axis];
			float sOther = axis == 0 ? Mathf.Max(s.y, s.z) : axis == 1 ? Mathf.Max(s.x, s.z) : Mathf.Max(s.x, s.y);
			r = Mathf.Abs(radius) * sOther;
			float half = Mathf.Max(0f, Mathf.Abs(height) * 0.5f * sAxis - r);
			Vector3 local = Vector3.zero;
			local[axis] = 1f;
			Vector3 worldAxis = t.rotation * local;
			Vector3 c = t.TransformPoint(center);
			a = c + worldAxis * half;
			b = c - worldAxis * half;
		}

		public static Bounds CapsuleBounds(Vector3 a, Vector3 b, float r)
		{
			Vector3 min = Vector3.Min(a, b) - Vector3.one * r;
			Vector3 max = Vector3.Max(a, b) + Vector3.one * r;
			return new Bounds((min + max) * 0.5f, max - min);
		}

		/// <summary>Sweeps a sphere of radius castRadius (0 = ray) against an oriented box, approximated as the box grown by the radius.</summary>
		/// <summary>Slab test of the ray (or a sphere of castRadius swept along it) against an axis-aligned box.</summary>
		public static bool RayHitsBounds(Vector3 origin, Vector3 dir, float max, float castRadius, Bounds b)
		{
			Vector3 mn = b.min, mx = b.max;
			float tmin = 0f, tmax = max;
			for (int i = 0; i < 3; i++)
			{
				float o = origin[i], d = dir[i], lo = mn[i] - castRadius, hi = mx[i] + castRadius;
				if (d > -1e-9f && d < 1e-9f)
				{
					if (o < lo || o > hi) return false;
					continue;
				}
				float inv = 1f / d;
				float t1 = (lo - o) * inv, t2 = (hi - o) * inv;
				if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
				if (t1 > tmin) tmin = t1;
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			return true;
		}

		/// <summary>
		/// A swept sphere is tested against the box grown by the radius on each axis, so near edges
		/// and corners it can hit earlier than in Unity, which sweeps against the rounded shape.
		/// </summary>
		public static bool CastBox(Vector3 origin, Vector3 dir, float max, float castRadius, Vector3 center, Quaternion rotation, Quaternion inv, Vector3 he, out float dist, out Vector3 normal, out bool inside)
		{
			dist = 0f;
			normal = Vector3.zero;
			inside = false;
			Vector3 o = inv * (origin - center);
			Vector3 d = inv * dir;
			Vector3 e = he + Vector3.one * castRadius;
			if (Mathf.Abs(o.x) <= e.x && Mathf.Abs(o.y) <= e.y && Mathf.Abs(o.z) <= e.z)
			{
				// A sphere sweep starting near a corner may not truly overlap: check the real distance.
				if (castRadius <= 0f || (ClosestPointOnBox(origin, center, rotation, inv, he) - origin).sqrMagnitude <= castRadius * castRadius)
				{
					inside = true;
					return true;
				}
			}
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int hitAxis = -1;
			float hitSign = 0f;
			for (int i = 0; i < 3; i++)
			{
				float oi = o[i], di = d[i], ei = e[i];
				if (Mathf.Abs(di) < 1e-9f)
				{
					if (oi < -ei || oi > ei) return false;
					continue;
				}
				float t1 = (-ei - oi) / di;
				float t2 = (ei - oi) / di;
				float sign = -1f;
				if (t1 > t2)
				{
					float tmp = t1; t1 = t2; t2 = tmp;
					sign = 1f;
				}
				if (t1 > tmin)
				{
					tmin = t1;
					hitAxis = i;
					hitSign = sign;
				}
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			if (hitAxis < 0 || tmin < 0f || tmin > max) return false;
			dist = tmin;
			Vector3 n = Vector3.zero;
			n[hitAxis] = hitSign;
			normal = rotation * n;
			return true;
		}

		public static bool CastSphere(Vector3 origin, Vector3 dir, float max, Vector3 c, float r, out float dist, out Vector3 normal, out bool inside)
		{
			dist = 0f;
			normal = Vector3.zero;
			inside = false;
			Vector3 m = origin - c;
			float cc = Vector3.Dot(m, m) - r * r;
			if (cc <= 0f)
			{
				inside = true;
				return true;
			}
			float b = Vector3.Dot(m, dir);
			if (b > 0f) return false;
			float disc = b * b - cc;
			if (disc < 0f) return false;
			float t = -b - Mathf.Sqrt(disc);
			if (t < 0f) t = 0f;
			if (t > max) return false;
			dist = t;
			Vector3 p = origin + dir * t;
			normal = r > 1e-9f ? (p - c) / r : -dir;
			return true;
		}

		public static bool CastCapsule(Vector3 origin, Vector3 dir, float max, Vector3 a, Vector3 b, float r, out float dist, out Vector3 normal, out bool inside)
		{
			dist = 0f;
			normal = Vector3.zero;
			inside = false;
			if ((origin - ClosestPointOnSegment(origin, a, b)).sqrMagnitude <= r * r)
			{
				inside = true;
				return true;
			}
			float best = float.PositiveInfinity;
			Vector3 bestN = Vector3.zero;
			float t;
			Vector3 n;
			bool ins;
			if (CastSphere(origin, dir, max, a, r, out t, out n, out ins) && !ins && t < best) { best = t; bestN = n; }
			if (CastSphere(origin, dir, max, b, r, out t, out n, out ins) && !ins && t < best) { best = t; bestN = n; }

			// Body: the infinite cylinder around a-b, limited to the segment.
			Vector3 ab = b - a;
			float dd = Vector3.Dot(ab, ab);
			if (dd > 1e-12f)
			{
				Vector3 mo = origin - a;
				float nd = Vector3.Dot(dir, ab);
				float md = Vector3.Dot(mo, ab);
				float qa = dd - nd * nd;
				float qb = dd * Vector3.Dot(mo, dir) - nd * md;
				float qc = dd * (Vector3.Dot(mo, mo) - r * r) - md * md;
				if (Mathf.Abs(qa) > 1e-9f)
				{
					float disc = qb * qb - qa * qc;
					if (disc >= 0f)
					{
						float tc = (-qb - Mathf.Sqrt(disc)) / qa;
						float s = md + tc * nd;
						if (tc >= 0f && tc <= max && s >= 0f && s <= dd && tc < best)
						{
							best = tc;
							Vector3 p = origin + dir * tc;
							Vector3 axisPoint = a + ab * (s / dd);
							bestN = (p - axisPoint).normalized;
						}
					}
				}
			}
			if (float.IsPositiveInfinity(best)) return false;
			dist = best;
			normal = bestN;
			return true;
		}
	}
}
