// Stand-in for A* Pathfinding Project (path finding): AIPath, the movement script that follows its Seeker's path in a straight line at maxSpeed each frame.
using UnityEngine;
using Pathfinding.RVO;

namespace Pathfinding
{
	/// <summary>
	/// Follows the latest path that its Seeker completes, moving toward each point in turn at maxSpeed
	/// and turning to face the way it moves. It stops within endReachedDistance of the end, and does
	/// not move while canMove is off or its RVOController is locked. Setting destination (with
	/// canSearch on) asks the Seeker for a path there.
	/// </summary>
	public class AIPath : MonoBehaviour
	{
		public float maxSpeed = 1f;
		public bool canMove = true;
		public bool canSearch = true;
		public bool enableRotation = true;
		public float endReachedDistance = 0.2f;

		private Seeker _seeker;
		private RVOController _rvo;
		private Path _path;
		private int _waypoint;
		private Vector3 _destination = Vector3.positiveInfinity;
		private bool _searchRequested;

		public bool reachedEndOfPath { get; private set; }

		/// <summary>Where the agent is going: the last destination set, or the end of the path it follows.</summary>
		public Vector3 destination
		{
			get { return _destination; }
			set
			{
				_destination = value;
				_searchRequested = canSearch && !float.IsPositiveInfinity(value.x);
			}
		}

		private void Awake()
		{
			_seeker = GetComponent<Seeker>();
			_rvo = GetComponent<RVOController>();
		}

		private void OnEnable()
		{
			if (_seeker == null)
			{
				_seeker = GetComponent<Seeker>();
			}
			if (_seeker != null)
			{
				_seeker.pathCallback -= OnPathComplete;
				_seeker.pathCallback += OnPathComplete;
			}
		}

		private void OnDisable()
		{
			if (_seeker != null)
			{
				_seeker.pathCallback -= OnPathComplete;
			}
		}

		/// <summary>Asks the Seeker for a path from here to destination.</summary>
		private void SearchPath()
		{
			_searchRequested = false;
			if (_seeker != null && !float.IsPositiveInfinity(_destination.x))
			{
				_seeker.StartPath(transform.position, _destination);
			}
		}

		private void OnPathComplete(Path p)
		{
			if (p.error || p.vectorPath.Count == 0)
			{
				return;
			}
			_path = p;
			// The first point is where the agent stood when it asked; it goes on from where it is
			// now rather than stepping back there.
			_waypoint = p.vectorPath.Count > 1 ? 1 : 0;
			reachedEndOfPath = false;
			_destination = p.vectorPath[p.vectorPath.Count - 1];
		}

		private void Update()
		{
			if (_searchRequested)
			{
				SearchPath();
			}
			if (_rvo == null)
			{
				_rvo = GetComponent<RVOController>();
			}
			if (_path == null || !canMove || (_rvo != null && _rvo.locked) || reachedEndOfPath)
			{
				return;
			}
			Vector3 position = transform.position;
			Vector3 end = _path.vectorPath[_path.vectorPath.Count - 1];
			if (Vector3.Distance(position, end) <= endReachedDistance)
			{
				reachedEndOfPath = true;
				return;
			}
			float step = maxSpeed * Time.deltaTime;
			Vector3 start = position;
			while (step > 0f && _waypoint < _path.vectorPath.Count)
			{
				Vector3 target = _path.vectorPath[_waypoint];
				float distance = Vector3.Distance(position, target);
				if (distance <= step)
				{
					position = target;
					step -= distance;
					_waypoint++;
				}
				else
				{
					position = Vector3.MoveTowards(position, target, step);
					step = 0f;
				}
			}
			transform.position = position;
			Vector3 moved = position - start;
			Vector3 flat = new Vector3(moved.x, 0f, moved.z);
			if (enableRotation && flat.sqrMagnitude > 1e-8f)
			{
				transform.rotation = Quaternion.LookRotation(flat);
			}
			if (_waypoint >= _path.vectorPath.Count || Vector3.Distance(position, end) <= endReachedDistance)
			{
				reachedEndOfPath = true;
			}
		}
	}
}
