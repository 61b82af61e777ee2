/*
 * Empty receiver for an animation event called AnimationActionNotify.
 */
using UnityEngine;

public class AnimationNotifyCatcher : MonoBehaviour {

	void AnimationActionNotify () {
		
	}
}
