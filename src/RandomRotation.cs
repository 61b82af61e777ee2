using UnityEngine;

public class RandomRotation : MonoBehaviour 
{
    public float maxRotPerSecond;

    private Vector3 vRotPerSecond;

	// Use this for initialization
	void Start () 
    {
        // Each axis gets its own speed, from 0 to maxRotPerSecond degrees per second, fixed at
        // Start.
        vRotPerSecond.x = Random.Range(0, maxRotPerSecond);
        vRotPerSecond.y = Random.Range(0, maxRotPerSecond);
        vRotPerSecond.z = Random.Range(0, maxRotPerSecond);
	}
	
	// Update is called once per frame
	void Update () 
    {
        this.transform.Rotate(vRotPerSecond * Time.deltaTime);
	}
}
