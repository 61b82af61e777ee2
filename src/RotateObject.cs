using UnityEngine;

public class RotateObject : MonoBehaviour
{
	public Vector3 vRotationPerSecond;
	
	// Update is called once per frame
	void Update ()
	{
		// Rotates in degrees per second around the local axes, scaled by frame time.
		transform.Rotate(vRotationPerSecond * Time.deltaTime, Space.Self);
	}
}
