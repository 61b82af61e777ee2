using UnityEngine;

/// <summary>
/// Both Unity messages have empty bodies, so this component adds no behaviour.
/// </summary>
public class Optimize : MonoBehaviour {

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
