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
		public float stoppingDistance;
		public bool updatePosition = true;
		public bool updateRotation = true;
		public float radius = 0.5f;
		public float height = 2f;
		public int areaMask = NavMesh.AllAreas;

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

		public NavMeshPath path
		{
			get
			{
				var copy = new NavMeshPath();
				// The only corners given are the agent's position and the destination, unlike
				// Unity, which gives every corner of the path it computed.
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

		/// <summary>
		/// Adds the offset as it is, unlike Unity, which keeps the agent on the NavMesh.
		/// </summary>
		public void Move(Vector3 offset)
		{
			transform.position = transform.position + offset;
		}

		[Obsolete("Set isStopped to true instead.")]
		public void Stop() { isStopped = true; }

		[Obsolete("Set isStopped to false instead.")]
		public void Resume() { isStopped = false; }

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
