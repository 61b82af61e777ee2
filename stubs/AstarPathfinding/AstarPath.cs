// Stand-in for A* Pathfinding Project (path finding): AstarPath (the scene's pathfinding object, without graphs), NNConstraint and NNInfo.
using UnityEngine;
using Pathfinding;

/// <summary>
/// The scene's pathfinding object; active is the one that woke last. With no graphs, the nearest
/// walkable point to a position is the position itself.
/// </summary>
public class AstarPath : MonoBehaviour
{
	public static AstarPath active;

	private void Awake()
	{
		active = this;
	}

	private void OnDestroy()
	{
		if (active == this)
		{
			active = null;
		}
	}

	public NNInfo GetNearest(Vector3 position, NNConstraint constraint)
	{
		return new NNInfo(position);
	}
}

namespace Pathfinding
{
	/// <summary>Which nodes a nearest-node query may return.</summary>
	public class NNConstraint
	{
		/// <summary>A new constraint that accepts walkable nodes.</summary>
		public static NNConstraint Default { get { return new NNConstraint(); } }
	}

	/// <summary>The result of a nearest-node query.</summary>
	public struct NNInfo
	{
		public NNInfo(Vector3 position)
		{
			this.position = position;
		}

		public Vector3 position;
	}
}
