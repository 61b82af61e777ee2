// Stand-in for A* Pathfinding Project (path finding): Path/ABPath (a straight line from start to end), the completion states and the path callback delegate.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public delegate void OnPathDelegate(Path p);

	public enum PathCompleteState
	{
		Error = 1,
		Complete = 2
	}

	/// <summary>A calculated path: the points to walk through, in order.</summary>
	public class Path
	{
		public List<Vector3> vectorPath = new List<Vector3>();
		public OnPathDelegate callback;

		public PathCompleteState CompleteState { get; internal set; }
		public bool error { get { return CompleteState == PathCompleteState.Error; } }
		public string errorLog { get; internal set; } = string.Empty;

		internal virtual void Calculate()
		{
			CompleteState = PathCompleteState.Complete;
		}
	}

	/// <summary>A path from one point to another. Without a navigation graph it is the straight line between them.</summary>
	public class ABPath : Path
	{
		public Vector3 startPoint;
		public Vector3 endPoint;
		public Vector3 originalStartPoint;
		public Vector3 originalEndPoint;

		public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null)
		{
			ABPath p = new ABPath();
			p.originalStartPoint = start;
			p.originalEndPoint = end;
			p.startPoint = start;
			p.endPoint = end;
			p.callback = callback;
			return p;
		}

		internal override void Calculate()
		{
			vectorPath.Clear();
			vectorPath.Add(startPoint);
			vectorPath.Add(endPoint);
			CompleteState = PathCompleteState.Complete;
		}
	}
}
