// Stand-in for UnityEngine (Unity physics): Collider family (box, sphere, capsule, mesh, character controller), Rigidbody.
using System;

using UnityStandIn;

namespace UnityEngine
{
	/// <summary>
	/// A collider's shape in world space, from its transform. The base class (used by MeshCollider) is a unit
	/// box around the transform.
	/// </summary>
	public class Collider : Component
	{
		[SerializeField] internal bool m_Enabled = true;
		public bool isTrigger;

		public Collider()
		{
			PhysicsWorld.Register(this);
		}

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		internal override bool EnabledInternal { get { return m_Enabled; } }

		public Rigidbody attachedRigidbody
		{
			get
			{
				Transform t = transform;
				while (t != null)
				{
					Rigidbody body = t.GetComponent<Rigidbody>();
					if (body != null) return body;
					t = t.parent;
				}
				return null;
			}
		}

		public Bounds bounds
		{
			get { return ComputeBounds(); }
		}

		#region Shape (overridden per collider type)
		[NonSerialized] internal WorldShape m_World;

		/// <summary>The shape in world space, recomputed only when the transform chain or the collider's settings change.</summary>
		internal WorldShape World
		{
			get
			{
				if (m_World == null) m_World = new WorldShape();
				Vector4 p0, p1;
				Settings(out p0, out p1);
				if (!m_World.IsCurrent(transform, p0, p1))
				{
					m_World.Stamp(transform, p0, p1);
					Build(m_World);
				}
				return m_World;
			}
		}

		internal virtual bool ShapeIsBoxLike { get { return true; } }

		/// <summary>The collider's own settings that shape it (compared to see whether the cached shape is current).</summary>
		internal virtual void Settings(out Vector4 a, out Vector4 b)
		{
			a = Vector4.zero;
			b = Vector4.zero;
		}

		/// <summary>Fills the world shape: the base is a unit box around the transform.</summary>
		internal virtual void Build(WorldShape w)
		{
			Transform t = transform;
			w.SetBox(t.position, t.rotation, ShapeMath.Abs(t.lossyScale) * 0.5f);
		}

		internal virtual Bounds ComputeBounds()
		{
			return World.Bounds;
		}

		internal virtual bool CastShape(Vector3 origin, Vector3 dir, float max, float radius, out float dist, out Vector3 normal, out bool inside)
		{
			return World.Cast(origin, dir, max, radius, out dist, out normal, out inside);
		}

		internal virtual Vector3 ClosestPointOnShape(Vector3 p)
		{
			return World.ClosestPoint(p);
		}
		#endregion
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		internal override void Settings(out Vector4 a, out Vector4 b)
		{
			a = new Vector4(center.x, center.y, center.z, 0f);
			b = new Vector4(size.x, size.y, size.z, 0f);
		}

		internal override void Build(WorldShape w)
		{
			Transform t = transform;
			w.SetBox(t.TransformPoint(center), t.rotation, ShapeMath.Abs(Vector3.Scale(size, t.lossyScale)) * 0.5f);
		}
	}

	public class MeshCollider : Collider
	{
	}

	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;

		internal override bool ShapeIsBoxLike { get { return false; } }

		internal override void Settings(out Vector4 a, out Vector4 b)
		{
			a = new Vector4(center.x, center.y, center.z, radius);
			b = Vector4.zero;
		}

		internal override void Build(WorldShape w)
		{
			Transform t = transform;
			Vector3 s = ShapeMath.Abs(t.lossyScale);
			Vector3 c = t.TransformPoint(center);
			w.SetCapsule(c, c, Mathf.Abs(radius) * Mathf.Max(s.x, Mathf.Max(s.y, s.z)));
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		public float height = 2f;
		/// <summary>0 = X, 1 = Y, 2 = Z axis.</summary>
		public int direction = 1;

		internal override bool ShapeIsBoxLike { get { return false; } }

		internal override void Settings(out Vector4 a, out Vector4 b)
		{
			a = new Vector4(center.x, center.y, center.z, radius);
			b = new Vector4(height, direction, 0f, 0f);
		}

		internal override void Build(WorldShape w)
		{
			Vector3 a, b;
			float r;
			ShapeMath.CapsuleSegment(transform, center, radius, height, direction, out a, out b, out r);
			w.SetCapsule(a, b, r);
		}
	}

	public enum CollisionFlags
	{
		None = 0,
		Below = 4
	}

	/// <summary>A capsule standing on Y; Move shifts the transform plainly (no sliding against other colliders).</summary>
	public class CharacterController : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		public float height = 2f;
		public float skinWidth = 0.08f;
		public float minMoveDistance = 0.001f;

		[NonSerialized] Vector3 m_Velocity;
		[NonSerialized] bool m_Grounded;
		public CollisionFlags collisionFlags { get { return m_Grounded ? CollisionFlags.Below : CollisionFlags.None; } }

		public CollisionFlags Move(Vector3 motion)
		{
			if (motion.magnitude < minMoveDistance) return collisionFlags;
			transform.position = transform.position + motion;
			float dt = Time.deltaTime;
			m_Velocity = dt > 0f ? motion / dt : Vector3.zero;
			m_Grounded = motion.y <= 0f && Physics.Raycast(transform.TransformPoint(center), Vector3.down, height * 0.5f + skinWidth + 0.01f);
			return collisionFlags;
		}

		internal override bool ShapeIsBoxLike { get { return false; } }

		internal override void Settings(out Vector4 a, out Vector4 b)
		{
			a = new Vector4(center.x, center.y, center.z, radius);
			b = new Vector4(height, 1f, 0f, 0f);
		}

		internal override void Build(WorldShape w)
		{
			Vector3 a, b;
			float r;
			ShapeMath.CapsuleSegment(transform, center, radius, height, 1, out a, out b, out r);
			w.SetCapsule(a, b, r);
		}
	}

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8
	}

	/// <summary>
	/// Holds a body's state. Forces change the velocity plainly; each fixed step a non-kinematic body moves by its
	/// velocity, without gravity or collision response.
	/// </summary>
	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public float drag;
		public bool isKinematic;
		public RigidbodyConstraints constraints;

		public Rigidbody()
		{
			PhysicsWorld.RegisterBody(this);
		}

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		void ApplyConstraints()
		{
			if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) velocity.x = 0f;
			if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) velocity.y = 0f;
			if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) velocity.z = 0f;
		}

		internal void Integrate(float dt)
		{
			// No collision response exists, so gravity is not applied: a body would sink through the ground.
			if (isKinematic) return;
			if (drag > 0f) velocity *= Mathf.Clamp01(1f - drag * dt);
			ApplyConstraints();
			if (velocity != Vector3.zero) transform.position = transform.position + velocity * dt;
		}
	}
}
