/*
 * Base movement component whose move, speed, teleport and clear methods are empty virtual hooks
 * for subclasses to override; the unit reference is fetched lazily on first access through oUnit.
 */
using UnityEngine;

public class EntityMoveBehaviour : BaseEntityComponent
{
	private Entity_Unit m_Unit;

	protected bool m_HasMoveCommand = false;

	public Entity_Unit oUnit
	{
		get
		{
			if (!_initialized)
			{
				Initialize();
			}
			return m_Unit;
		}
	}

	public bool bHasMoveCommand => m_HasMoveCommand;

	protected bool bIsFeared;

	protected override void Initialize()
	{
		m_Unit = GetComponent<Entity_Unit>();
		base.Initialize();
	}

	public virtual void HandleMoveCommand(Vector3 moveTarget)
	{
	}

	public virtual void HandleMoveCommand(GameObject moveTarget)
	{
	}

	public virtual void SetSpeed(float newSpeed)
	{
	}

	public virtual void Teleport(Vector3 vTeleportTarget)
	{
	}

	public virtual void ClearMoveCommands(bool isAttack = false)
	{
	}
}
