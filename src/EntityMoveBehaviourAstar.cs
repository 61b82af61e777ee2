/*
 * Drives server-side pathfinding movement for a unit with the A* Pathfinding Project's AIPath,
 * Seeker and RVOController; on clients, Initialize destroys those components and this one. A move
 * command stores either a target location or a target object, and SetMoveToLocation or
 * SetMoveToObject starts a Seeker path to it. Each frame on the server, Update tears down dead
 * units, rescues units that fell below the terrain and switches villager avoidance. Every
 * _refreshFrameInterval frames it also checks for crowding and asks for a new path. Speed
 * modifiers are shared by identifier, live while any source holds them, and are folded in priority
 * order into AIPath.maxSpeed.
 */
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using Pathfinding.RVO;
using UnityEngine;
using UnityEngine.Networking;

[NetworkSettings(channel = 5)]
public class EntityMoveBehaviourAstar : EntityMoveBehaviour
{
	public struct MoveSpeedModifierDescription
	{
		public enum ModifierType
		{
			SET,
			MULTIPLY,
			ADD
		}

		public string modIdentifier;

		public ModifierType modType;

		public float modValue;

		public float modPriority;
	}

	public class MovementSpeedModifierContainer
	{
		public MoveSpeedModifierDescription moveSpeedModifierDescription;

		public List<GameObject> sources = new List<GameObject>();
	}

	/// <summary>
	/// Frames between crowding checks and path refreshes in Update.
	/// </summary>
	private int _refreshFrameInterval = 20;

	/// <summary>
	/// Vector3.zero means there is no location target; it is also zeroed while following an object.
	/// </summary>
	public Vector3 CurrentMovingToLocation = Vector3.zero;

	[Header("minimap rendering")]
	protected LineRenderer oPathrenderer;

	public Color cLineColor = Color.white;

	/// <summary>
	/// RVO tuning applied to the controller in Start on the server.
	/// </summary>
	public const float AGENT_TIME_HORIZON_OVERRIDE = 2f;

	public const float OBSTACLE_TIME_HORIZON_OVERRIDE = 2f;

	public const int MAX_NEIGHBOURS_OVERRIDE = 10;

	private bool _isVillagerGathering = false;

	private bool _isClearingMoveCommands = false;

	/// <summary>
	/// Each container holds one modifier identifier and the sources currently applying it.
	/// </summary>
	protected List<MovementSpeedModifierContainer> activeMovespeedModifiers = new List<MovementSpeedModifierContainer>();

	/// <summary>
	/// The collidesWith mask as configured at Start; UpdateIdleAvoidance, ResetCollider and the
	/// villager branch of Update restore it.
	/// </summary>
	private RVOLayer _originalRvoCollider;

	public GameObject CurrentMovingToObject;

	/// <summary>
	/// The last commanded object or position. HandleMoveCommand compares against these to ignore
	/// repeats, and ShouldClearPosition uses them as the goal.
	/// </summary>
	private GameObject _lastMoveToTarget;

	private Vector3 _lastMovedToPosition;

	private const float _farCheckDistance = 8f;

	private const float _maxDistanceFromTargetBeforeStop = 15f;

	private int _refreshFrameCounter = 0;

	/// <summary>
	/// Targets last sent to the Seeker; UpdatePath asks for a new path only while they still match
	/// the current target.
	/// </summary>
	private GameObject _previouslySearchedTarget;

	private Vector3 _previouslySearchedLocation = Vector3.zero;

	private Entity_Unit _EntityUnit;

	/// <summary>
	/// Smallest goal distance seen in crowded checks since the last move command; reset to MaxValue
	/// by each new command.
	/// </summary>
	private float _closestDistanceToTarget = float.MaxValue;

	/// <summary>
	/// Terrain height cached in Initialize; Update treats a unit more than 10 units below it as
	/// fallen through.
	/// </summary>
	private float _terrainHeight;

	private AIPath _AiPath;

	private Seeker _seeker;

	private RVOController _rvoController;

	/// <summary>
	/// Set after the first back-off step in ShouldClearPosition; the next crowded check without
	/// progress clears movement instead.
	/// </summary>
	private bool _resetPosition;

	/// <summary>
	/// Set by an attack clear; it stops the periodic crowding checks and path refreshes until a new
	/// move command arrives.
	/// </summary>
	private bool _isAttackClear;

	/// <summary>
	/// An identifier already present only gains the source and keeps its first description, with no
	/// speed change; a new identifier is appended and the speed recomputed.
	/// </summary>
	public void AddMoveSpeedModifier(GameObject source, MoveSpeedModifierDescription description)
	{
		int num = activeMovespeedModifiers.FindIndex((MovementSpeedModifierContainer desc) => desc.moveSpeedModifierDescription.modIdentifier == description.modIdentifier);
		if (num >= 0)
		{
			if (!activeMovespeedModifiers[num].sources.Contains(source))
			{
				activeMovespeedModifiers[num].sources.Add(source);
			}
			return;
		}
		List<MovementSpeedModifierContainer> list = activeMovespeedModifiers;
		MovementSpeedModifierContainer movementSpeedModifierContainer = new MovementSpeedModifierContainer();
		movementSpeedModifierContainer.moveSpeedModifierDescription = description;
		list.Add(movementSpeedModifierContainer);
		if (activeMovespeedModifiers[activeMovespeedModifiers.Count - 1].sources == null)
		{
			activeMovespeedModifiers[activeMovespeedModifiers.Count - 1].sources = new List<GameObject>();
		}
		if (!activeMovespeedModifiers[activeMovespeedModifiers.Count - 1].sources.Contains(source))
		{
			activeMovespeedModifiers[activeMovespeedModifiers.Count - 1].sources.Add(source);
		}
		SetSpeed(RecalculateSpeed());
	}

	/// <summary>
	/// The modifier stays while any source remains; speed is recomputed only when the last source
	/// goes.
	/// </summary>
	public void RemoveMoveSpeedModifier(GameObject source, MoveSpeedModifierDescription description)
	{
		int num = activeMovespeedModifiers.FindIndex((MovementSpeedModifierContainer desc) => desc.moveSpeedModifierDescription.modIdentifier == description.modIdentifier);
		if (num >= 0)
		{
			if (activeMovespeedModifiers[num].sources.Contains(source))
			{
				activeMovespeedModifiers[num].sources.Remove(source);
			}
			if (activeMovespeedModifiers[num].sources.Count <= 0)
			{
				activeMovespeedModifiers.RemoveAt(num);
				SetSpeed(RecalculateSpeed());
			}
		}
	}

	/// <summary>
	/// Starts from oEntity.MovementSpeed and applies modifiers in ascending priority with a stable
	/// sort, so a SET discards every lower-priority effect. Example: base 4, MULTIPLY 0.5 at
	/// priority 1 and ADD 1 at priority 2 give 3; adding SET 2 at priority 0 gives 2 × 0.5 + 1 = 2.
	/// </summary>
	public float RecalculateSpeed()
	{
		IOrderedEnumerable<MovementSpeedModifierContainer> orderedEnumerable = Enumerable.OrderBy(activeMovespeedModifiers, (MovementSpeedModifierContainer desc) => desc.moveSpeedModifierDescription.modPriority);
		float num = oEntity.MovementSpeed;
		foreach (MovementSpeedModifierContainer item in orderedEnumerable)
		{
			switch (item.moveSpeedModifierDescription.modType)
			{
			case MoveSpeedModifierDescription.ModifierType.SET:
				num = item.moveSpeedModifierDescription.modValue;
				break;
			case MoveSpeedModifierDescription.ModifierType.MULTIPLY:
				num *= item.moveSpeedModifierDescription.modValue;
				break;
			case MoveSpeedModifierDescription.ModifierType.ADD:
				num += item.moveSpeedModifierDescription.modValue;
				break;
			}
		}
		return num;
	}

	/// <summary>
	/// These lazy getters run Initialize on first access; off the server they return null because
	/// the fields are only assigned on the server.
	/// </summary>
	public AIPath AiPath
	{
		get
		{
			if (!_initialized)
			{
				Initialize();
			}
			return _AiPath;
		}
	}

	public Seeker PathSeeker
	{
		get
		{
			if (!_initialized)
			{
				Initialize();
			}
			return _seeker;
		}
	}

	public RVOController RvoController
	{
		get
		{
			if (!_initialized)
			{
				Initialize();
			}
			return _rvoController;
		}
	}

	protected override void Initialize()
	{
		base.Initialize();
		if (GameState.Instance != null && GameState.Instance.MapManager != null)
		{
			_terrainHeight = GameState.Instance.MapManager.Terrain.GetPosition().y;
		}
		if (WarpartyNetworkBehaviour.isServer)
		{
			_AiPath = GetComponent<AIPath>();
			_rvoController = GetComponent<RVOController>();
			_seeker = GetComponent<Seeker>();
		}
		else
		{
			// Clients never path: the pathfinding components and this behaviour are destroyed.
			UnityEngine.Object.Destroy(GetComponent<AIPath>());
			UnityEngine.Object.Destroy(GetComponent<RVOController>());
			UnityEngine.Object.Destroy(GetComponent<SimpleSmoothModifier>());
			UnityEngine.Object.Destroy(GetComponent<RaycastModifier>());
			UnityEngine.Object.Destroy(GetComponent<Seeker>());
			UnityEngine.Object.Destroy(this);
		}
	}

	protected override void Start()
	{
		base.Start();
		if (WarpartyNetworkBehaviour.isServer)
		{
			// Records the RVO collision mask before any code changes it, and starts with the
			// current position as the destination.
			_originalRvoCollider = RvoController.collidesWith;
			CurrentMovingToLocation = base.transform.position;
			_rvoController.agentTimeHorizon = AGENT_TIME_HORIZON_OVERRIDE;
			_rvoController.obstacleTimeHorizon = OBSTACLE_TIME_HORIZON_OVERRIDE;
			_rvoController.maxNeighbours = MAX_NEIGHBOURS_OVERRIDE;
		}
		if (oEntity != null)
		{
			_EntityUnit = oEntity.GetUnitEntity();
		}
	}

	public void SetClearMoveCommands(bool isCLearing)
	{
		// Changes are ignored once the entity is dead.
		if (_isClearingMoveCommands != isCLearing && !oEntity.AnimatorHandler.IsDead)
		{
			_isClearingMoveCommands = isCLearing;
		}
	}

	public void SetMoveToLocation(Vector3 location)
	{
		// An unchanged location sends no new path request; setting a location drops any object
		// target.
		if (!oEntity.AnimatorHandler.IsDead && !(CurrentMovingToLocation == location))
		{
			CurrentMovingToLocation = location;
			CurrentMovingToObject = null;
			_previouslySearchedLocation = CurrentMovingToLocation;
			PathSeeker.StartPath(base.transform.position, CurrentMovingToLocation);
		}
	}

	public void SetMoveToObject(GameObject obj)
	{
		// A null object, an unchanged object or a dead entity is ignored; setting an object zeroes
		// the location, so only one target is active.
		if ((bool)obj && !(CurrentMovingToObject == obj) && !oEntity.AnimatorHandler.IsDead)
		{
			CurrentMovingToObject = obj;
			CurrentMovingToLocation = Vector3.zero;
			_previouslySearchedTarget = CurrentMovingToObject;
			PathSeeker.StartPath(base.transform.position, CurrentMovingToObject.transform.position);
		}
	}

	public void SetVillagerGathering(bool isGathering)
	{
		// Turning gathering on for an AI-owned entity skips the dead check; any other change is
		// ignored while the entity is dead.
		if (!(isGathering == _isVillagerGathering))
		{
			if (oEntity.GetOwner().GetComponent<AIPlayer>() != null && !_isVillagerGathering)
			{
				_isVillagerGathering = true;
			}
			else if (!oEntity.AnimatorHandler.IsDead)
			{
				_isVillagerGathering = isGathering;
			}
		}
	}

	public override void SetSpeed(float newSpeed)
	{
		if (!WarpartyNetworkBehaviour.isServer)
		{
			Debug.LogWarning("Attempted to call SetSpeed on a non-master client");
		}
		else if ((bool)AiPath)
		{
			AiPath.maxSpeed = newSpeed;
		}
	}

	/// <summary>
	/// Asks for new paths from the current position, so each refresh picks up where an object
	/// target has moved to.
	/// </summary>
	private void UpdatePath()
	{
		if (CurrentMovingToObject != null && _previouslySearchedTarget == CurrentMovingToObject)
		{
			PathSeeker.StartPath(base.transform.position, CurrentMovingToObject.transform.position);
		}
		if (CurrentMovingToLocation != Vector3.zero && _previouslySearchedLocation == CurrentMovingToLocation)
		{
			PathSeeker.StartPath(base.transform.position, CurrentMovingToLocation);
		}
	}

	/// <summary>
	/// When avoiding, the original RVO mask is restored; otherwise collisions are limited to static
	/// obstacles, so the unit passes through other agents.
	/// </summary>
	private void UpdateIdleAvoidance(bool avoiding)
	{
		if (avoiding)
		{
			RvoController.collidesWith = _originalRvoCollider;
			if (!WarpartyNetworkBehaviour.isServer)
			{
				RvoController.locked = true;
			}
		}
		else
		{
			RvoController.collidesWith = RVOLayer.DefaultObstacle;
			if (!WarpartyNetworkBehaviour.isServer)
			{
				RvoController.locked = false;
			}
		}
	}

	private void Update()
	{
		if (!WarpartyNetworkBehaviour.isServer || !(oEntity != null))
		{
			return;
		}
		if (_EntityUnit == null)
		{
			_EntityUnit = oEntity.GetUnitEntity();
		}
		// A dead unit that is not being upgraded stops, then removes its pathfinding components
		// and this behaviour.
		if (_EntityUnit != null && _EntityUnit.AnimatorHandler.IsDead && !_EntityUnit.IsBeingUpgraded)
		{
			ClearMoveCommands();
			UnityEngine.Object.Destroy(GetComponent<AIPath>());
			UnityEngine.Object.Destroy(GetComponent<RVOController>());
			UnityEngine.Object.Destroy(GetComponent<SimpleSmoothModifier>());
			UnityEngine.Object.Destroy(GetComponent<RaycastModifier>());
			UnityEngine.Object.Destroy(GetComponent<Seeker>());
			UnityEngine.Object.Destroy(this);
			return;
		}
		// No active target: there is nothing to track this frame.
		if (CurrentMovingToLocation == Vector3.zero && CurrentMovingToObject == null)
		{
			return;
		}
		// A unit more than 10 units below the cached terrain height is recovered by a ray cast
		// down from 5000 above onto terrain only. If that misses, the unit is placed near the
		// owner's spawn point.
		if (base.transform.position.y < _terrainHeight - 10f)
		{
			Ray ray = new Ray(base.transform.position + new Vector3(0f, 5000f, 0f), Vector3.down);
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit, 8000f, Utility.RayCastOnlyTerrain))
			{
				base.transform.position = Utility.GetNearestValidPosition(hit.point);
			}
			else if ((bool)GetOwner() && (bool)GetOwner().oSpawnpoint)
			{
				base.transform.position = Utility.GetNearestValidPosition(GetOwner().oSpawnpoint.transform.position);
			}
		}
		if (oEntity.UnitEntityType == UnitEntityType.ET_Villager)
		{
			// Villagers collide with agents and obstacles while gathering. While clearing, they
			// pass through agents until within 0.4 of the stop point, then cancel pathing and
			// restore normal avoidance. Otherwise the original mask applies.
			if (_isVillagerGathering)
			{
				RvoController.collidesWith = RVOLayer.DefaultAgent | RVOLayer.DefaultObstacle;
			}
			else if (_isClearingMoveCommands)
			{
				if (Vector3.Distance(CurrentMovingToLocation, base.transform.position) < 0.4f)
				{
					PathSeeker.CancelCurrentPathRequest(true);
					UpdateIdleAvoidance(true);
				}
				else
				{
					UpdateIdleAvoidance(false);
				}
			}
			else
			{
				RvoController.collidesWith = _originalRvoCollider;
			}
		}
		_refreshFrameCounter++;
		// Every 20 frames by default, once loading has finished, checks for crowding and refreshes
		// the path, unless an attack clear is in effect.
		if (!_isAttackClear && WarpartyPUNGameSettingsManager.Instance.FinishedLoading && _refreshFrameCounter >= _refreshFrameInterval)
		{
			ShouldClearPosition();
			UpdatePath();
			_refreshFrameCounter = 0;
		}
	}

	public bool IsAtTargetDestination()
	{
		// An object target takes precedence; both cases use a 0.1 unit tolerance.
		if ((bool)CurrentMovingToObject)
		{
			return Vector3.Distance(CurrentMovingToObject.transform.position, base.transform.position) < 0.1f;
		}
		return Vector3.Distance(CurrentMovingToLocation, base.transform.position) < 0.1f;
	}

	/// <summary>
	/// Detects a crowd between the unit and its last commanded goal. It sums the radii of entities
	/// along the ray plus 2, and if that reaches the goal distance the goal counts as blocked.
	/// Example: with the goal 3 away and two units of radius 0.5 in line, 2 + 1 = 3, so the goal is
	/// blocked.
	/// </summary>
	private void ShouldClearPosition()
	{
		Vector3 vector = ((!(_lastMoveToTarget != null)) ? _lastMovedToPosition : _lastMoveToTarget.transform.position);
		float num = Vector3.Distance(vector, base.transform.position);
		Vector3 normalized = (vector - base.transform.position).normalized;
		float num2 = 2f;
		// Cast from 1 unit above the unit toward the goal, limited to the goal distance.
		RaycastHit[] array = Physics.RaycastAll(base.transform.position + Vector3.up, normalized, num);
		for (int i = 0; i < array.Length; i++)
		{
			RaycastHit raycastHit = array[i];
			BaseEntity component = raycastHit.collider.GetComponent<BaseEntity>();
			if ((bool)component)
			{
				num2 += component.Radius;
				// Any hit entity without AI behaviour ends the check with no changes.
				if (!component.HasAIBehaviour)
				{
					return;
				}
			}
		}
		if (num2 >= num)
		{
			// No progress past the closest recorded distance locks the RVO agent. The first time,
			// the unit steps 1 unit back from the goal; the next time, it clears movement.
			if (_closestDistanceToTarget < num)
			{
				RvoController.locked = true;
				if (_resetPosition)
				{
					ClearMoveCommands();
				}
				else
				{
					_resetPosition = true;
					HandleMoveCommand(base.transform.position + normalized * -1f);
				}
			}
			if (num < _closestDistanceToTarget)
			{
				_closestDistanceToTarget = num;
			}
		}
	}

	public override void HandleMoveCommand(Vector3 moveTarget)
	{
		if (!WarpartyNetworkBehaviour.isServer)
		{
			Debug.LogWarning("Attempted to call HandleMoveCommand on a non-master client");
			return;
		}
		if (!WarpartyPUNGameSettingsManager.Instance.FinishedLoading)
		{
			return;
		}
		// Repeating the last position does nothing, so calls made every tick don't reset progress
		// tracking.
		if (!(_lastMovedToPosition == moveTarget))
		{
			_isAttackClear = false;
			RvoController.locked = false;
			_closestDistanceToTarget = float.MaxValue;
			_lastMovedToPosition = moveTarget;
			_lastMoveToTarget = null;
			SetMoveToLocation(moveTarget);
			SetClearMoveCommands(false);
		}
	}

	public override void HandleMoveCommand(GameObject moveTarget)
	{
		if (!WarpartyNetworkBehaviour.isServer)
		{
			Debug.LogWarning("Attempted to call HandleMoveCommand on a non-master client");
			return;
		}
		if (!WarpartyPUNGameSettingsManager.Instance.FinishedLoading)
		{
			return;
		}
		// Keyed by object: the same object again is ignored.
		if (!(_lastMoveToTarget == moveTarget))
		{
			_isAttackClear = false;
			RvoController.locked = false;
			_closestDistanceToTarget = float.MaxValue;
			_lastMovedToPosition = Vector3.zero;
			_lastMoveToTarget = moveTarget;
			SetMoveToObject(moveTarget);
			SetClearMoveCommands(false);
		}
	}

	public override void ClearMoveCommands(bool isAttack = false)
	{
		if (!WarpartyNetworkBehaviour.isServer)
		{
			Debug.LogWarning("Attempted to call ClearMoveCommands on a non-master client");
			return;
		}
		// Ignored while already clearing. Stopping means targeting the current position, and an
		// attack clear skips the warparty notification.
		if ((bool)oEntity && !_isClearingMoveCommands)
		{
			_isAttackClear = isAttack;
			EntityAiBehaviourWarparty warpartyBehaviour = oEntity.WarpartyBehaviour;
			if ((bool)warpartyBehaviour && !isAttack)
			{
				warpartyBehaviour.ClearedMoveCommand();
			}
			_lastMovedToPosition = base.transform.position;
			_lastMoveToTarget = null;
			SetMoveToLocation(base.transform.position);
			SetClearMoveCommands(true);
		}
	}

	public override void Teleport(Vector3 vTeleportTarget)
	{
		// Marks the unit as clearing, moves it and paths to the new spot, which also becomes the
		// warparty's sentry position.
		SetClearMoveCommands(true);
		m_HasMoveCommand = false;
		base.transform.position = vTeleportTarget;
		SetMoveToLocation(vTeleportTarget);
		EntityAiBehaviourWarparty warpartyBehaviour = oEntity.WarpartyBehaviour;
		if ((bool)warpartyBehaviour)
		{
			warpartyBehaviour.vSentryPosition = base.transform.position;
		}
	}

	/// <summary>
	/// Puts the agent on the given layer and makes it collide only with that layer; ResetCollider
	/// restores the default layer and the original mask.
	/// </summary>
	public void SetCollidesWith(RVOLayer layer)
	{
		RvoController.layer = layer;
		RvoController.collidesWith = layer;
	}

	public void ResetCollider()
	{
		RvoController.layer = RVOLayer.DefaultAgent;
		RvoController.collidesWith = _originalRvoCollider;
	}
}
