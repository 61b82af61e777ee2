using System;
using UnityEngine;

/// <summary>
/// Holds the configuration for a hp/resource/energy bar relative
/// to an entity that wants to show the bar. 
/// 
/// This is specified for each entity through it's entity data ScriptableObject
/// </summary>
[Serializable]
public class HPBarConfiguration
{
    /// <summary>
    /// Per-entity layout and colour data for a bar; the colour fields apply only where the matching
    /// override flag is set.
    /// </summary>
    [NotNull]
    public GameObject prefab;

    [Header("HP bar override")]
    public bool bOverrideHPColours; //if this is false use default colours. See HealthBarColor

    [Header("Energy bar override")]
    public bool bOverrideEnergyColours; //if this is false use default colours. See HealthBarColor

    [Header("Resource bar override")]
    public bool bOverrideResourceColours; //if this is false use default colours. See HealthBarColor

    /// <summary>
    /// offset is 2D and vWorldSpaceOffset is 3D, so the bar can be shifted both on screen and in
    /// world space.
    /// </summary>
    public Vector2 offset = Vector2.zero;
	public Vector3 vWorldSpaceOffset = Vector3.zero;
    /// <summary>
    /// Scale multipliers; 1.0 keeps the prefab's size.
    /// </summary>
    public float scaleX = 1.0f;
    public float scaleY = 1.0f;

    public Color HPColor = Color.white;
    public Color HPShieldColor = Color.white;
    public Color HPBackgroundColor = Color.white;
    public Color energyBarColor = Color.white;
    public Color energyBarBackgroundColor = Color.white;
    public Color resourceBarColor = Color.white;
    public Color resourceBarBackgroundColor = Color.white;
}
