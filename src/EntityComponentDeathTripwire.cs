/*
 * Fires its level action when the BaseEntity on the same GameObject raises its death event. The
 * listener is added in OnStartServer, so only the server-side instance reacts.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BaseEntity))]
public class EntityComponentDeathTripwire : BaseTripwire, ITrigger
{
	public LevelAction levelAction;

	BaseEntity m_oEntity;
	/// <summary>
	/// Looks up the entity once and caches it, repeating the lookup only while the cache is null.
	/// </summary>
	public BaseEntity oEntity
	{
		get
		{
			if (m_oEntity == null)
			{
				m_oEntity = GetComponent<BaseEntity>();
			}
			return m_oEntity;
		}
	}

	public override void OnStartServer()
	{
		base.OnStartServer();

		oEntity.EventOnDeath.AddListener(Trigger);
	}

	private void Trigger(BaseEntity source, BaseEntity killer)
	{
		if (levelAction != null)
		{
			levelAction.DoAction(this, false);
		}
	}

	public override List<TripwireError> CheckForErrors()
	{
		List<TripwireError> buffer = base.CheckForErrors();

		if (levelAction == null)
		{
			buffer.Add(new TripwireError { errorMessage = "levelaction is null", severityLevel = ErrorSeverityLevel.ESL_Message, tripwireErrorTarget = gameObject });
		}

		return buffer;
	}
}
