// Stand-in for A* Pathfinding Project (path finding): Seeker, the component that requests paths; a request completes at the start of the next frame.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	/// <summary>
	/// Requests paths for its GameObject. A new request replaces one still pending (whose callback
	/// then never runs). When a path completes, its own callback runs, then pathCallback (which the
	/// AIPath on the same GameObject listens to).
	/// </summary>
	public class Seeker : MonoBehaviour
	{
		private static readonly List<Seeker> _pending = new List<Seeker>();
		private static bool _hooked;

		public OnPathDelegate pathCallback;

		private Path _pendingPath;

		public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback = null)
		{
			Path p = ABPath.Construct(start, end, callback);
			Hook();
			CancelPending();
			_pendingPath = p;
			if (!_pending.Contains(this))
			{
				_pending.Add(this);
			}
			return p;
		}

		/// <summary>Drops the pending request, if any; the path being followed stays.</summary>
		public void CancelCurrentPathRequest(bool pool = true)
		{
			CancelPending();
			_pending.Remove(this);
		}

		private void CancelPending()
		{
			if (_pendingPath != null)
			{
				_pendingPath.CompleteState = PathCompleteState.Error;
				_pendingPath.errorLog = "Canceled path because a new one was requested or the request was canceled.";
				_pendingPath = null;
			}
		}

		private void OnDestroy()
		{
			CancelCurrentPathRequest();
		}

		private static void Hook()
		{
			if (_hooked)
			{
				return;
			}
			_hooked = true;
			UnityStandIn.Engine.OnPreUpdate += CompletePending;
			UnityStandIn.Engine.OnReset += () => _pending.Clear();
		}

		private static void CompletePending()
		{
			if (_pending.Count == 0)
			{
				return;
			}
			Seeker[] seekers = _pending.ToArray();
			_pending.Clear();
			foreach (Seeker seeker in seekers)
			{
				if (seeker == null || seeker._pendingPath == null)
				{
					continue;
				}
				Path p = seeker._pendingPath;
				seeker._pendingPath = null;
				p.Calculate();
				if (p.callback != null)
				{
					p.callback(p);
				}
				if (seeker.pathCallback != null)
				{
					seeker.pathCallback(p);
				}
			}
		}
	}

	/// <summary>Path smoothing modifier; a straight path needs no smoothing, so it leaves paths as they are.</summary>
	public class SimpleSmoothModifier : MonoBehaviour
	{
	}

	/// <summary>Path simplification modifier; a straight path is already simplest, so it leaves paths as they are.</summary>
	public class RaycastModifier : MonoBehaviour
	{
	}
}
