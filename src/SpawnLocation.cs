/*
 * Adds no behaviour of its own; Start is empty.
 */
using UnityEngine;

public class SpawnLocation : MonoBehaviour {
	void Start () 
	{	
	}
}
