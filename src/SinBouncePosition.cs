using UnityEngine;

public class SinBouncePosition : MonoBehaviour 
{
    public Vector3 oSineCurveMultipliers = Vector3.zero;
    public float fBounceSpeed = 1.0f;

    private Vector3 BasePos = Vector3.zero;

	// Use this for initialization
	void Start () 
    {
        BasePos = this.transform.position;
	}
	
	// Update is called once per frame
	void Update () 
    {
        // Swings between plus and minus oSineCurveMultipliers around the Start position. The
        // period is 2π / fBounceSpeed, about 6.3 s at speed 1.
        this.transform.position = BasePos + (oSineCurveMultipliers * Mathf.Sin(Time.time * fBounceSpeed));
	}
}
