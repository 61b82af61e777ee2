/*
 * Provides two empty public methods named for front footstep animation events; calling them has no
 * effect.
 */
using UnityEngine;

public class CatchAnimEvents : MonoBehaviour {

	public void AnimationFootstepFrontLeft()
    {

    }

    public void AnimationFootstepFrontRight()
    {

    }
}
