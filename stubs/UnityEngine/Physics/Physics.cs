// Stand-in for UnityEngine (Unity physics): Physics queries (ray, sphere cast, overlap) against the colliders' shapes, RaycastHit.
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
	public enum QueryTriggerInteraction
	{
		UseGlobal = 0,
		Collide = 2
	}

	public struct RaycastHit
	{
		internal Collider m_Collider;
		internal Vector3 m_Point;
		internal Vector3 m_Normal;
		internal float m_Distance;

		public Vector3 point { get { return m_Point; } set { m_Point = value; } }
		public float distance { get { return m_Distance; } set { m_Distance = value; } }
		public Collider collider { get { return m_Collider; } }
	}

	/// <summary>
	/// Scene queries answered from the live colliders' shapes (box, sphere, capsule, terrain plane, mesh as its box).
	/// No simulation: nothing falls or bounces.
	/// </summary>
	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;
		public static bool queriesHitTriggers = true;

		/// <summary>
		/// Stand-in setting: Unity only reports trigger contacts when one side has a Rigidbody. The game's
		/// units move by transform, so by default any trigger/collider pair counts (terrain excepted).
		/// Set true for Unity's strict rule.
		/// </summary>
		public static bool requireRigidbodyForTriggers = false;

		const float Far = 1e7f;

		#region Raycast

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit hit;
			return Raycast(origin, direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Nearest(Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false, false), out hitInfo);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false, false).ToArray();
		}
		#endregion

		#region SphereCast
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			// As in Unity, SphereCast does not report colliders that the sphere overlaps at its start.
			return Nearest(Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, false, true), out hitInfo);
		}

		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			// As in Unity, colliders overlapping the sphere at its start are reported with distance 0,
			// point zero and the normal opposite to the sweep.
			return Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, true, true).ToArray();
		}

		public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
		}

		#endregion
		#region Overlap

		public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int mask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Fill(OverlapBoxList(center, halfExtents, orientation, mask, queryTriggerInteraction), results);
		}

		#endregion
		#region Collision filters
		#endregion

		#region Internals
		static bool Accepts(Collider c, int layerMask, bool hitTriggers)
		{
			if ((object)c == null || c.m_Destroyed || !c.m_Enabled) return false;
			if (c.isTrigger && !hitTriggers) return false;
			GameObject go = c.m_GameObject;
			if ((object)go == null || ((1 << go.layer) & layerMask) == 0) return false;
			return PhysicsWorld.IsLive(c);
		}

		static bool HitTriggers(QueryTriggerInteraction qti)
		{
			return qti == QueryTriggerInteraction.Collide || (qti == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
		}

		static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction qti, bool reportStartOverlaps, bool sphere)
		{
			var hits = new List<RaycastHit>();
			float len = direction.magnitude;
			if (len < 1e-12f || float.IsNaN(len)) return hits;
			Vector3 dir = direction / len;
			float max = (float.IsInfinity(maxDistance) || float.IsNaN(maxDistance) || maxDistance > Far) ? Far : maxDistance;
			if (max < 0f) return hits;
			if (radius < 0f) radius = 0f;

			bool triggers = HitTriggers(qti);
			List<Collider> all = PhysicsWorld.All;
			for (int i = 0; i < all.Count; i++)
			{
				Collider c = all[i];
				if (!Accepts(c, layerMask, triggers)) continue;
				float dist;
				Vector3 normal;
				bool inside;
				if (!c.CastShape(origin, dir, max, radius, out dist, out normal, out inside))
					continue;
				if (inside)
				{
					if (!reportStartOverlaps) continue;
					hits.Add(new RaycastHit { m_Collider = c, m_Distance = 0f, m_Point = Vector3.zero, m_Normal = -dir });
					continue;
				}
				Vector3 center = origin + dir * dist;
				hits.Add(new RaycastHit { m_Collider = c, m_Distance = dist, m_Point = center - normal * radius, m_Normal = normal });
			}
			hits.Sort((a, b) => a.m_Distance.CompareTo(b.m_Distance));
			return hits;
		}

		static bool Nearest(List<RaycastHit> hits, out RaycastHit hit)
		{
			if (hits.Count == 0)
			{
				hit = default(RaycastHit);
				return false;
			}
			hit = hits[0];
			return true;
		}

		static int Fill<T>(List<T> list, T[] results)
		{
			if (results == null) return 0;
			int n = Math.Min(list.Count, results.Length);
			for (int i = 0; i < n; i++) results[i] = list[i];
			return n;
		}

		static List<Collider> OverlapBoxList(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction qti)
		{
			var list = new List<Collider>();
			Vector3 he = new Vector3(Mathf.Abs(halfExtents.x), Mathf.Abs(halfExtents.y), Mathf.Abs(halfExtents.z));
			Bounds query = ShapeMath.OrientedBoxBounds(center, orientation, he);
			bool triggers = HitTriggers(qti);
			List<Collider> all = PhysicsWorld.All;
			for (int i = 0; i < all.Count; i++)
			{
				Collider c = all[i];
				if (!Accepts(c, layerMask, triggers)) continue;
				if (!ShapeMath.Overlaps(query, c.bounds)) continue;
				if (c.ShapeIsBoxLike)
				{
					list.Add(c);
					continue;
				}
				// Round shapes: the shape's point nearest the box centre must lie in the box.
				Vector3 p = c.ClosestPointOnShape(center);
				Vector3 q = ShapeMath.ClosestPointOnBox(p, center, orientation, he);
				if ((p - q).sqrMagnitude <= 1e-6f)
					list.Add(c);
			}
			return list;
		}
		#endregion
	}
}
