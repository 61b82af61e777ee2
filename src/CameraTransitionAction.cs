using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves the game camera smoothly to a camera location when the action fires, then gives the
/// camera back to the player looking at that place (or stays there while bKeepCameraAtTarget).
/// While a transition runs, IsActive is set: the player's pause and selection input is ignored and
/// everything counts as visible. Skipping jumps to the end.
/// </summary>
public class CameraTransitionAction : LevelAction
{
	#region INSPECTORSETTINGS
	[Header("Camera transition settings")]
	[Tooltip("Where the camera goes: its position and rotation")]
	public Transform oTargetLocation;
	[Tooltip("Seconds the move takes")]
	public float fDuration = 2f;
	[Tooltip("Keep the camera at the target instead of handing it back to the player")]
	public bool bKeepCameraAtTarget;
	#endregion

	#region STATIC
	/// <summary>
	/// True while any camera transition runs.
	/// </summary>
	public static bool IsActive { get; private set; }

	/// <summary>
	/// The frame the last transition ended in; input is taken again only after it.
	/// </summary>
	public static int ReadyFrameCount { get; private set; }
	#endregion

	private Coroutine _transition;

	#region INTERFACE
	public override void DoAction(ITrigger trigger, bool instantSequence)
	{
		base.DoAction(trigger, instantSequence);
		if (!isServer || GameCamera.Instance == null || oTargetLocation == null)
		{
			return;
		}
		OutputDebugLog("CameraTransitionAction to " + oTargetLocation.name + " in " + fDuration + "s");
		if (_transition != null)
		{
			StopCoroutine(_transition);
		}
		_transition = StartCoroutine(Transition());
	}

	public override List<TripwireError> CheckForErrors()
	{
		List<TripwireError> errors = base.CheckForErrors();
		if (oTargetLocation == null)
		{
			Debug.LogWarning("CameraTransitionAction '" + name + "' has no target location");
		}
		return errors;
	}
	#endregion

	private IEnumerator Transition()
	{
		GameCamera gameCamera = GameCamera.Instance;
		Transform cameraTransform = gameCamera.transform;
		bool wasDisabled = gameCamera.Disabled;
		gameCamera.Disabled = true;
		IsActive = true;
		Vector3 startPosition = cameraTransform.position;
		Quaternion startRotation = cameraTransform.rotation;
		float time = 0f;
		while (time < fDuration && !skipped && oTargetLocation != null)
		{
			time += Time.deltaTime;
			// Smooth start and end.
			float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(time / fDuration));
			cameraTransform.position = Vector3.Lerp(startPosition, oTargetLocation.position, t);
			cameraTransform.rotation = Quaternion.Slerp(startRotation, oTargetLocation.rotation, t);
			yield return null;
		}
		if (oTargetLocation != null)
		{
			cameraTransform.position = oTargetLocation.position;
			cameraTransform.rotation = oTargetLocation.rotation;
		}
		if (!bKeepCameraAtTarget)
		{
			gameCamera.Disabled = wasDisabled;
			// The player's camera looks at the ground point the transition ended on.
			Vector3 forward = cameraTransform.forward;
			Vector3 lookAt = cameraTransform.position;
			if (forward.y < -0.01f)
			{
				lookAt += forward * (cameraTransform.position.y / -forward.y);
			}
			gameCamera.InstantFocusOnTargetLocation(lookAt, true, false, false);
		}
		IsActive = false;
		ReadyFrameCount = Time.frameCount;
		_transition = null;
	}
}
