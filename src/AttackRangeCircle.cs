using UnityEngine;
using System;

/// <summary>
/// Projects a range circle under the object; the projector is created disabled and shown only
/// through EnableProjectorForRange.
/// </summary>
public class AttackRangeCircle : MonoBehaviour {			
		
	public Color cCircleRangeColor;	

	private Projector _projector;
    public Texture2D texRangeIndicator;
    protected GameObject oRangeProjector;
    
    public bool bUseRange = true;

    //The Range this circle should display
    public float Range = 5.0f;

    /// <summary>
    /// With a weapon component the circle shows MinimumRange plus the entity radius, e.g. 4 + 1 =
    /// 5; the Range field is used only without a weapon.
    /// </summary>
    public float GetRange() {

        var weapon = GetComponent<EntityWeaponComponent>();
        if(weapon) {
            return weapon.MinimumRange + weapon.oEntity.Radius;
        }

        return Range;
    }

    public virtual void Start()
    {
        // Skips creation when no texture is set or a projector already exists, so a prior
        // Initialize call is not duplicated.
        if (texRangeIndicator && !_projector)
        {
            float range;
            if (bUseRange)
                range = GetRange();
            else
                range = Range;

            //Add the decal for range radius
            oRangeProjector = Utility.AttachCircleRangeMarker(range, this.gameObject, texRangeIndicator, cCircleRangeColor).gameObject;
            oRangeProjector.name = "AttackRangeCircle";
            _projector = oRangeProjector.GetComponent<Projector>();
            _projector.enabled = false;
        }
    }

    /// <summary>
    /// This is used when potraiting this entity. We don't have the range component, so we enter those here
    /// </summary>
    /// <param name="range"></param>
    /// <param name="c"></param>
    /// <param name="tex"></param>
    public void Initialize(float range, Color c, Texture2D tex) {
        this.cCircleRangeColor = c;
        this.Range = range;
        this.texRangeIndicator = tex;
        this.oRangeProjector = Utility.AttachCircleRangeMarker(this.Range, this.gameObject, texRangeIndicator, cCircleRangeColor, false).gameObject;
        oRangeProjector.name = "AttackRangeCircle";
        _projector = oRangeProjector.GetComponent<Projector>();
        _projector.enabled = false;
    }

    /// <summary>
    /// Does nothing until a projector has been created by Start or Initialize.
    /// </summary>
    public void EnableProjectorForRange(bool enable)
    {
        if (_projector)
        {
            _projector.enabled = enable;            
        }
    }
}
