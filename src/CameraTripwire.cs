/*
 * Fires a level action when the game camera comes within CameraHitRange of this object, measured
 * on the X-Z plane so height is ignored. With oneShot off, it fires again on every frame the
 * camera stays in range.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraTripwire : BaseTripwire, IComponentTrigger, ITrigger
{
	public LevelAction levelAction;
	private bool triggered = false;
	public float CameraHitRange = 10f;

	public bool oneShot = true;
	private void Update() 
	{
		if (GameCamera.Instance != null)
		{
			Vector3 tripwirePosition = transform.position;
			Vector2 tripwireFlatPosition = new Vector2(tripwirePosition.x, transform.position.z);

			Vector3 cameraPos = GameCamera.Instance.transform.position;
			Vector2 camGridPos =  new Vector2(cameraPos.x, GameCamera.Instance.transform.position.z);
			
			// Compares squared distances: with range 10 the bound is 100, so a camera offset of
			// (6, 8) gives exactly 100 and does not fire.
			if ((camGridPos - tripwireFlatPosition).sqrMagnitude < Mathf.Pow(CameraHitRange, 2))
			{
				OnTripwire();
			}
		}
	}

	void OnTripwire()
	{
		if (triggered && oneShot) return;
		if (levelAction != null)
		{
			if (enableDebugLogs)
			{
				Debug.Log("OnTripwire Camera");
			}
			// triggered is set only when an action exists, so a missing action leaves a one-shot
			// tripwire armed.
			triggered = true;
			levelAction.DoAction(this, false);
		}
	}

	#region IComponentTrigger
	public Component TriggeringComponent
	{
		get { return this; }
	}
	#endregion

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
