/*
 * Component whose Start and Update methods have no body.
 */
using UnityEngine;

public class WarpartyFX : MonoBehaviour {
	void Start () {
		
	}
	
	void Update () {
		
	}
}
