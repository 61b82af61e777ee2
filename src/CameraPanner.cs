using UnityEngine;

/// <summary>
/// Simple implementation to add camera panning to whatever script it is attached to.
/// Typically this goes on the primary camera - set the distance to the farplane for best results.
/// </summary>
public class CameraPanner : MonoBehaviour
{
	public float fHorizontalPannerDistance = 1f; // the horizontal amount the panner will travel (while maintaining the same distance from center)
	public float fVerticalPannerDistance = 1f; // the vertical amount the panner will travel (while maintaining the same distance from center)
	public float fHorizontalPannerSpeed = 1f; // How fast the panner will pan horizontally
	public float fVerticalPannerSpeed = 1f; // How fast the panner will pan vertically

	/// <summary>
	/// Recorded once in Start, so moving the object afterwards has no effect on the sway centre.
	/// </summary>
	protected Vector3 basepos; // the center of the panner

	// Note it is neccessary to randomize the starting points of your panners or else they will always behave the same!
	protected float fHorizontalStartRandomize; // a random amount of starting offset.  Used to randomize the starting points
	protected float fVerticalStartRandomize; // a random amount of starting offset.  Used to randomize the starting points

	// Use this for initialization
	void Start()
	{
		// We use the transform of this game object to determine the center of our panner
		basepos = transform.position;

		// we generate a random number between the bounds of a full circle.
		// this allows us to randomize the starting point of the panner
		// if you don't do this and have multiple panners they will all start in sync.
		fHorizontalStartRandomize = Random.Range( 0, 360 );
		// Mathf.Sin takes radians, so 0 to 360 spans many full periods; it still desynchronises
		// the panners, since Random.Range with int arguments gives whole numbers.
		fVerticalStartRandomize = Random.Range( 0, 360 );
	}
	
	// Update is called once per frame
	void Update()
	{
		// this basic math uses the distance from our basepos to determine the X,Y position of
		// our panner.  Multiplying Time.timey our speed allows us to determine how fast this
		// swaying actually is.  Multiplying our end result by distance determines how far from
		// our basepos we will travel.
		Vector3 vOffsetpos = ((Mathf.Sin( fHorizontalStartRandomize + Time.time * fHorizontalPannerSpeed )) *
						fHorizontalPannerDistance * transform.right) +
		                     ((Mathf.Sin(fVerticalStartRandomize + Time.time * fVerticalPannerSpeed)) *
						fVerticalPannerDistance * transform.up);

		// Each axis swings between -distance and +distance along the object's current right and up
		// vectors.
		transform.position = basepos + vOffsetpos;
	}
}
