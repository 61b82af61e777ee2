/*
 * Declares protected handlers that animation events can call by name: action notifications, trail
 * start and end, clearing trails, and left and right footsteps.
 */
using UnityEngine;

public class AnimationEventCatcher : MonoBehaviour
{
	protected void AnimationActionNotify(string type)
	{
	}

	protected void AnimationStartTrail(Object trailObject)
	{
	}
	
	protected void AnimationEndTrail(Object trailObject)
	{
	}

	protected void ClearAnimationTrails()
	{
	}

	protected void AnimationFootstepLeft()
	{
	}

	protected void AnimationFootstepRight()
	{
	}
}
