/*
An entity light generator that generates a light source that moves around the entity. Should generally only be used for environmental details like torches, not units or other scriptable objects.
*/
using UnityEngine;

public class EntityLightSourceComponent : BaseEntityComponent
{
    [SerializationTagAttribute("EntityLightSourceComponent")]
    public bool rotateAroundParent = false;   // Move the light source around the parent entity?

    [SerializationTagAttribute("EntityLightSourceComponent")]
    public float dayIntensity = 0f;           // The daytime light intensity
    [SerializationTagAttribute("EntityLightSourceComponent")]
    public float nightIntensity = 2.19f;      // The nightime light intensity
    [SerializationTagAttribute("EntityLightSourceComponent")]
    [Header("Unit spawn settings")]
    public float verticalOffset = 2.68f;      // Vertical offset of the light source from the parent entity
    [SerializationTagAttribute("EntityLightSourceComponent")]
    public float range = 20.0f;            // Range of the light

    [SerializationTagAttribute("EntityLightSourceComponent")]
    public bool shadowsEnabled = false;

    public Color nightColor = new Color(1f, 0.972549f, 0.75686276f, 1f); // Color of the light at night
    public Color dayColor = new Color(1f, 1f, 1f, 1f);    // Color of the light during the day

    [SerializationTagAttribute("EntityLightSourceComponent")]
    public float rotationRadius = 2f;       // Radius of the x axis in the ellipsis.
    [SerializationTagAttribute("EntityLightSourceComponent")]
    public float rotationSpeed = 20f;

    private GameObject lightSource;         // The gameObject holding the light component
    private Light lightObject;              // The Light component itself

    protected float fPrevTransitionValue;

    public override void ClientPostOwnershipInit()
    {
        base.ClientPostOwnershipInit();
        // Lights are only built on clients, so the server has no light object.
        lightSource = new GameObject("LightSource");
        // A rotating light is not parented; FixedUpdate places it in world space every physics
        // step.
        if (!rotateAroundParent)
        {
            lightSource.transform.SetParent(this.transform);
            lightSource.transform.localPosition = new Vector3(0, verticalOffset, 0);
        }

        lightObject = lightSource.AddComponent(typeof(Light)) as Light;
        lightObject.type = LightType.Point;
        lightObject.range = range;
        lightObject.color = dayColor;
        lightObject.intensity = dayIntensity;
        lightObject.shadows = (shadowsEnabled) ? LightShadows.Soft : LightShadows.None;
    }

    private void Update()
    {
        if (lightObject != null)
        {
            // A transition value of 0 gives the day settings and 1 gives the night settings.
            lightObject.color = Utility.slerpColor(dayColor, nightColor, oEntity.MapManager.fDayNightTransitionValue); // Color is NOT linear interpolated because it causes 'white ghosting' between the two colors, so we use the spherical linear interpolation function
            lightObject.intensity = Mathf.Lerp(dayIntensity, nightIntensity, oEntity.MapManager.fDayNightTransitionValue);
            fPrevTransitionValue = oEntity.MapManager.fDayNightTransitionValue;
        }
    }
    private void FixedUpdate() 
     {
        // Revolve around oEntity (if rotating)
        if (lightSource != null && oEntity.HasInitMapManager && rotateAroundParent)
        {
            lightSource.transform.position =   this.transform.position + 
                new Vector3(0, verticalOffset, 0) + 
                Quaternion.AngleAxis((Time.fixedTime * rotationSpeed) % 360, Vector3.up) *
                (Vector3.forward * rotationRadius); 
        }
    }

    public override void OnNetworkDestroy()
    {
        base.OnNetworkDestroy();
        if (lightSource != null)
        {
            Destroy(lightSource);
        }
    }
}
