// Stand-in for UnityEngine.AI (Unity navigation): NavMesh queries on an open walkable world (the ground is the terrain), NavMeshHit, NavMeshPath, obstacles and modifier volumes.
using System;

namespace UnityEngine.AI
{
	public enum NavMeshPathStatus
	{
		PathComplete = 0,
		PathInvalid = 2
	}

	public enum NavMeshObstacleShape
	{
		Capsule = 0,
		Box = 1
	}

	public sealed class NavMeshPath
	{
		internal Vector3[] m_Corners = new Vector3[0];
		internal NavMeshPathStatus m_Status = NavMeshPathStatus.PathInvalid;
		public NavMeshPathStatus status { get { return m_Status; } }
	}

	/// <summary>
	/// The whole world is walkable: a point samples to itself on the ground below or above it (the terrain's
	/// surface where a terrain covers it), paths are straight lines and nothing blocks a navmesh raycast.
	/// </summary>
	public static class NavMesh
	{
		public const int AllAreas = -1;
		static readonly float[] s_AreaCosts = new float[32];

		static NavMesh()
		{
			for (int i = 0; i < s_AreaCosts.Length; i++) s_AreaCosts[i] = 1f;
			s_AreaCosts[2] = 2f;
		}

		/// <summary>The ground y at (x, z): the first enabled terrain covering it, else the given y.</summary>
		internal static float GroundY(Vector3 p)
		{
			float y;
			return TryGroundY(p, out y) ? y : p.y;
		}

		internal static bool TryGroundY(Vector3 p, out float y)
		{
			foreach (Terrain t in Terrain.activeTerrains)
			{
				Vector3 o = t.GetPosition();
				Vector3 s = t.terrainData.size;
				if (p.x >= o.x && p.x <= o.x + s.x && p.z >= o.z && p.z <= o.z + s.z)
				{
					y = o.y + t.SampleHeight(p);
					return true;
				}
			}
			y = p.y;
			return false;
		}

		internal static Vector3 OnGround(Vector3 p)
		{
			return new Vector3(p.x, GroundY(p), p.z);
		}

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			if (path == null) throw new ArgumentNullException("path");
			path.m_Corners = new[] { OnGround(sourcePosition), OnGround(targetPosition) };
			path.m_Status = NavMeshPathStatus.PathComplete;
			return true;
		}
	}

	/// <summary>Holds its shape; carving has no effect on the open world.</summary>
	public sealed class NavMeshObstacle : Behaviour
	{
		public NavMeshObstacleShape shape = NavMeshObstacleShape.Box;
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;
		public float radius = 0.5f;
		public float height = 1f;
	}

	/// <summary>A box that marks an area type (NavMeshComponents package); held, not baked.</summary>
	public class NavMeshModifierVolume : MonoBehaviour
	{
		public Vector3 size = new Vector3(4f, 3f, 4f);
		public Vector3 center = new Vector3(0f, 1f, 0f);
		public int area;
	}
}
