/*
 * Keeps a progress bar pinned above an entity on screen during construction. Init binds the entity
 * and hides both images, and UpdateTimer stores the clamped completed fraction. Update then places
 * the bar at the entity's projected top position and applies that fraction, hiding the bar when
 * the entity is invisible or off-screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConstructionTimeBar : MonoBehaviour
{
	[HideInInspector]
	public bool cleanUpNow;
    public Image iConstrutionBar;
    public Image iProgressBar;

	private float fCurrentProgressTimer;
	
	public RectTransform RectTransform;
	private BaseEntity oBaseEntity;
	private HPBarConfiguration layoutConfig;
	
	public Vector2 screenspaceoffset = Vector2.zero;
	private Vector3 worldSpaceOffset = Vector3.zero;
	
	void Awake()
	{
		iProgressBar.fillAmount = 0;
		RectTransform = transform.GetComponent<RectTransform>();
	}
	
	public void Init(BaseEntity baseEntity)
	{
		oBaseEntity = baseEntity;
		
		if (iConstrutionBar)
		{
			iConstrutionBar.enabled = false;
		}
		
		if (iProgressBar)
		{
			iProgressBar.enabled = false;
		}
		
		EntityRebuildableComponent _rebuildableEntityComponent = oBaseEntity.RebuildableComponent;		
		// Only rebuildable entities supply a layout config; otherwise the world offset stays zero.
		if (_rebuildableEntityComponent != null)
		{
			layoutConfig = _rebuildableEntityComponent.oBuildingToConstruct.oEntity.UIComponent.oHPConfigToUse;
		}
	}
	
	public void UpdateTimer(float currentProgress, float maxConstructionTime)
	{
		// For example, progress 3 of 12 gives 0.25, and progress past the maximum clamps to 1.
		float _progTimer = Mathf.Clamp01(currentProgress/maxConstructionTime);
		fCurrentProgressTimer = _progTimer;
	}
	
	void Update()
	{
		if (layoutConfig != null)
		{
			worldSpaceOffset = layoutConfig.vWorldSpaceOffset;
		}
		
        Vector3 _screenPos = GameCamera.MainCamera.WorldToScreenPoint(oBaseEntity.GetTopPosition() + worldSpaceOffset);
        // Lowers the bar 6 pixels below the projected point.
        _screenPos.y -= 6.0f;
		if ((!oBaseEntity.bIsVisible)	||
			_screenPos.x < 0			||
			_screenPos.x > Screen.width ||
			_screenPos.y < 0			||
			_screenPos.y > Screen.height)
		{
			SetVisible(false);
			return;
		}
		
		SetVisible(true);
		
		// Casting to int truncates the coordinates toward zero, which keeps the bar on whole
		// pixels.
		RectTransform.position 		= new Vector3((int)_screenPos.x,(int)_screenPos.y,(int)_screenPos.z);
        iProgressBar.fillAmount     = fCurrentProgressTimer;
	}
	
	void SetVisible(bool state)
	{
		iProgressBar.enabled 		= state;		
        iConstrutionBar.enabled     = state;
	}
	
	public void CleanUp()
	{
		cleanUpNow = true;
	}
}
