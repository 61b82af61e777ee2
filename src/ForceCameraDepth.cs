/*
 * Turns on depth texture rendering for this object's camera, if it has one.
 */
using UnityEngine;

public class ForceCameraDepth : MonoBehaviour {

	// Use this for initialization
	void Start () {
        var cam = GetComponent<Camera>();
        if (cam)
            cam.depthTextureMode = DepthTextureMode.Depth;

    }
}
