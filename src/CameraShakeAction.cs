using UnityEngine;

/// <summary>
/// Shakes the game camera once with the set intensity when the action fires.
/// </summary>
public class CameraShakeAction : LevelAction
{
	#region INSPECTORSETTINGS
	[Header("Camera shake settings")]
	//The shaking intensity of the camera for the sequence
	[Range(0.0f, 3.0f)]
	[Tooltip("Shaking intensity")]
	public float intensity = 1f;
	#endregion

	#region INTERFACE

	public override void DoAction (ITrigger trigger, bool instantSequence)
	{
		base.DoAction (trigger, instantSequence);

		GameCamera cam = GameCamera.Instance;
		//Start shaking the camera
		if(cam != null)
		{

			OutputDebugLog("CameraShakeAction intensity: " + intensity);
			// The second argument is passed as 0; what that means is up to GameCamera.Shake.
			GameCamera.Instance.Shake(intensity, 0f);
		}
	}

	#endregion

}
