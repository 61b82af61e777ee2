// Stand-in for UnityEngine.AI (Unity navigation): NavMeshAgent, moved straight toward its destination at its speed each frame.
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine.AI
{
	/// <summary>
	/// Each frame (before Update) an enabled agent with a path moves toward its destination at its speed and,
	/// with updateRotation, turns toward the move direction at angularSpeed. It stops at stoppingDistance.
	/// </summary>
	public sealed class NavMeshAgent : Behaviour
	{
		static readonly List<NavMeshAgent> s_Agents = new List<NavMeshAgent>();

		public float speed = 3.5f;
		public float angularSpeed = 120f;
		public float acceleration = 8f;
		public float stoppingDistance;
		public bool autoBraking = true;
		public bool autoRepath = true;
		public bool autoTraverseOffMeshLink = true;
		public bool updatePosition = true;
		public bool updateRotation = true;
		public bool updateUpAxis = true;
		public float radius = 0.5f;
		public float height = 2f;
		public float baseOffset;
		public int avoidancePriority = 50;
		public ObstacleAvoidanceType obstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
		public int areaMask = NavMesh.AllAreas;
		public int agentTypeID;

		[NonSerialized] NavMeshPath m_Path = new NavMeshPath();
		[NonSerialized] Vector3 m_Destination;
		[NonSerialized] bool m_HasPath;
		[NonSerialized] bool m_Stopped;
		[NonSerialized] Vector3 m_Velocity;
		[NonSerialized] Vector3 m_NextPosition;
		[NonSerialized] bool m_NextPositionSet;

		// Hooked when the assembly loads, so the frame events reach this stand-in before any scene runs.
#pragma warning disable CA2255
		[System.Runtime.CompilerServices.ModuleInitializer]
#pragma warning restore CA2255
		internal static void Hook()
		{
			Engine.OnPreUpdate += TickAll;
			Engine.OnReset += () => s_Agents.Clear();
		}

		public NavMeshAgent()
		{
			s_Agents.Add(this);
		}

		bool Live { get { return SceneLive.Active(this); } }

		public bool isOnNavMesh { get { return Live; } }
		public bool isOnOffMeshLink { get { return false; } }
		public bool pathPending { get { return false; } }
		public bool hasPath { get { return m_HasPath; } }
		public bool isPathStale { get { return false; } }
		public NavMeshPathStatus pathStatus { get { return m_HasPath ? m_Path.status : NavMeshPathStatus.PathInvalid; } }

		public bool isStopped
		{
			get { return m_Stopped; }
			set
			{
				RequireOnNavMesh("isStopped");
				m_Stopped = value;
				if (value) m_Velocity = Vector3.zero;
			}
		}

		public Vector3 destination
		{
			get { return m_HasPath ? m_Destination : transform.position; }
			set { SetDestination(value); }
		}

		public Vector3 velocity
		{
			get { return m_Velocity; }
			set { m_Velocity = value; }
		}

		public Vector3 desiredVelocity
		{
			get
			{
				if (!m_HasPath || m_Stopped) return Vector3.zero;
				Vector3 d = m_Destination - transform.position;
				d.y = 0f;
				if (d.magnitude <= stoppingDistance || d.magnitude < 1e-5f) return Vector3.zero;
				return d.normalized * speed;
			}
		}

		public Vector3 steeringTarget { get { return m_HasPath ? m_Destination : transform.position; } }

		public Vector3 nextPosition
		{
			get { return m_NextPositionSet ? m_NextPosition : transform.position; }
			set
			{
				m_NextPosition = value;
				m_NextPositionSet = true;
			}
		}

		public float remainingDistance
		{
			get
			{
				if (!m_HasPath) return 0f;
				Vector3 d = m_Destination - transform.position;
				d.y = 0f;
				return d.magnitude;
			}
		}

		public NavMeshPath path
		{
			get
			{
				var copy = new NavMeshPath();
				copy.m_Corners = m_HasPath ? new[] { transform.position, m_Destination } : new Vector3[0];
				copy.m_Status = m_HasPath ? m_Path.status : NavMeshPathStatus.PathInvalid;
				return copy;
			}
			set { SetPath(value); }
		}

		void RequireOnNavMesh(string what)
		{
			if (!Live)
				Debug.LogError("\"" + what + "\" can only be called on an active agent that has been placed on a NavMesh.");
		}

		public bool SetDestination(Vector3 target)
		{
			if (!Live)
			{
				RequireOnNavMesh("SetDestination");
				return false;
			}
			NavMesh.CalculatePath(transform.position, target, areaMask, m_Path);
			m_Destination = NavMesh.OnGround(target);
			m_HasPath = true;
			return true;
		}

		public bool SetPath(NavMeshPath newPath)
		{
			if (newPath == null || newPath.m_Corners.Length == 0 || !Live) return false;
			m_Path.m_Corners = (Vector3[])newPath.m_Corners.Clone();
			m_Path.m_Status = newPath.m_Status;
			m_Destination = newPath.m_Corners[newPath.m_Corners.Length - 1];
			m_HasPath = true;
			return true;
		}

		public bool CalculatePath(Vector3 targetPosition, NavMeshPath newPath)
		{
			return NavMesh.CalculatePath(transform.position, targetPosition, areaMask, newPath);
		}

		public void ResetPath()
		{
			m_HasPath = false;
			m_Path.ClearCorners();
			m_Velocity = Vector3.zero;
		}

		public bool Warp(Vector3 newPosition)
		{
			transform.position = NavMesh.OnGround(newPosition);
			m_NextPositionSet = false;
			ResetPath();
			return true;
		}

		public void Move(Vector3 offset)
		{
			transform.position = transform.position + offset;
		}

		[Obsolete("Set isStopped to true instead.")]
		public void Stop() { isStopped = true; }

		[Obsolete("Set isStopped to false instead.")]
		public void Resume() { isStopped = false; }

		public bool SamplePathPosition(int areaMask, float maxDistance, out NavMeshHit hit)
		{
			Vector3 p = transform.position;
			if (m_HasPath)
			{
				Vector3 d = m_Destination - p;
				p += d.normalized * Mathf.Min(maxDistance, d.magnitude);
			}
			hit = new NavMeshHit { position = p, normal = Vector3.up, distance = Vector3.Distance(p, transform.position), mask = 1, hit = false };
			return false;
		}

		public bool Raycast(Vector3 targetPosition, out NavMeshHit hit)
		{
			return NavMesh.Raycast(transform.position, targetPosition, out hit, areaMask);
		}

		static void TickAll()
		{
			s_Agents.RemoveAll(a => a == null);
			float dt = Time.deltaTime;
			foreach (NavMeshAgent a in s_Agents.ToArray())
			{
				if (a != null && a.Live) a.Tick(dt);
			}
		}

		void Tick(float dt)
		{
			if (!m_HasPath || m_Stopped || dt <= 0f)
			{
				m_Velocity = Vector3.zero;
				return;
			}
			Vector3 pos = transform.position;
			Vector3 to = m_Destination - pos;
			Vector3 flat = new Vector3(to.x, 0f, to.z);
			float dist = flat.magnitude;
			if (dist <= stoppingDistance || dist < 1e-4f)
			{
				m_Velocity = Vector3.zero;
				return;
			}
			float travel = Mathf.Min(speed * dt, dist - stoppingDistance);
			Vector3 dir = flat / dist;
			Vector3 next = pos + dir * travel;
			float ground;
			next.y = NavMesh.TryGroundY(next, out ground) ? ground : Mathf.Lerp(pos.y, m_Destination.y, travel / dist);
			m_Velocity = dir * (travel / dt);
			m_NextPosition = next;
			m_NextPositionSet = !updatePosition;
			if (updatePosition) transform.position = next;
			if (updateRotation && dir != Vector3.zero)
			{
				Quaternion want = Quaternion.LookRotation(dir, Vector3.up);
				transform.rotation = Quaternion.RotateTowards(transform.rotation, want, angularSpeed * dt);
			}
		}
	}
}
