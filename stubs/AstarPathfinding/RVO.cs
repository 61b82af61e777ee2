// Stand-in for A* Pathfinding Project (local avoidance): RVOController settings and the RVOLayer masks; no avoidance is simulated, a locked agent does not move.
using System;
using UnityEngine;

namespace Pathfinding.RVO
{
	[Flags]
	public enum RVOLayer
	{
		DefaultAgent = 1 << 0,
		DefaultObstacle = 1 << 1,
		Layer10 = 1 << 9
	}

	/// <summary>Local-avoidance settings of an agent. A locked agent is held in place (AIPath does not move it).</summary>
	public class RVOController : MonoBehaviour
	{
		public RVOLayer layer = RVOLayer.DefaultAgent;
		public RVOLayer collidesWith = (RVOLayer)(-1);
		public bool locked;
		public float agentTimeHorizon = 2f;
		public float obstacleTimeHorizon = 2f;
		public int maxNeighbours = 10;
	}
}
