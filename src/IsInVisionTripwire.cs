/*
 * On the server, checks every interval seconds whether Utility.IsPointVisibleForLocalPlayer
 * reports this position as visible. It fires one action when the position becomes visible and
 * another when it stops being visible. fRadius is only drawn as a gizmo.
 */
using UnityEngine;

public class IsInVisionTripwire : BaseTripwire, ITrigger
{
	public float interval = 0.2f;

	public float fRadius;

	public LevelAction levelActionOnVisible;
	public LevelAction levelActionOnNotVisible;

	float timer;
	/// <summary>
	/// Starts false, so a point already visible fires the visible action at the first check, and
	/// one hidden from the start fires nothing.
	/// </summary>
	bool bIsCurrentlyVisible;
	
	private void Update()
	{
		if (isServer)
		{
			timer += Time.deltaTime;
			if (timer >= interval)
			{
				// Subtracting keeps the overshoot, so the checks stay on a steady interval.
				timer -= interval;
				
				if(Utility.IsPointVisibleForLocalPlayer(transform.position,0)!=bIsCurrentlyVisible)
				{
					bIsCurrentlyVisible = !bIsCurrentlyVisible; 

					if (bIsCurrentlyVisible == false && levelActionOnNotVisible != null)
					{
						levelActionOnNotVisible.DoAction(this, false);
					}
					if (bIsCurrentlyVisible && levelActionOnVisible != null)
					{
						levelActionOnVisible.DoAction(this, false);
					}
					
					if (enableDebugLogs)
					{
						Debug.Log("Checking vision has succeeded");
					}
				}
			}
		}
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.green;
		Gizmos.DrawWireSphere(transform.position, fRadius);
		Gizmos.DrawIcon(transform.position, "VisionTripwire_Icon", true);
	}
}
