using UnityEngine;

/// <summary>
/// Light that can change between day and night values; Start stores its original values to blend
/// from.
/// </summary>
[RequireComponent(typeof(Light))]
public class CycleLight : MonoBehaviour
{
    [Header("Night light settings")]
    
    [Tooltip("The color of the light during the night")]
    public Color cNightLightColor; // The value of the color of this light during the night.

    [Tooltip("The intensity of the light during the night")]
    public float fNightLightIntensity; //The value of the intensity of this light at night
    public bool bRotate = false;
    protected float fOriginalIntensity;
	protected Color cOriginalColor;
	protected float fPrevTransitionValue = 0.0f;
	protected Quaternion startrotation;
	protected Quaternion targetrotation;

	private Light m_oLight;
    public Light oLight
    {
        get
        {
            if (m_oLight == null)
            {
                m_oLight = GetComponent<Light>();
            }
            return m_oLight;
        }
	}

	private LocalGameSettings WarpartySettings
	{
		get { return Data.LocalGameSettings; }
	}

	// Use this for initialization
	void Start()
    {
		fOriginalIntensity = oLight.intensity;
		cOriginalColor = oLight.color;
		startrotation = transform.rotation;
		// The target rotation is a half turn around Y from the starting rotation.
		targetrotation = Quaternion.Euler(startrotation.eulerAngles + new Vector3(0, 180, 0));
    }
}
