/*
 * Holds camera tuning values as an asset: follow offset, smoothing and height limit, the minimap
 * view rectangle, screen-edge scroll triggers and speed, and zoom behaviour.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "CameraSettings", menuName = "Data/CameraSettings", order = 1)]
public class CameraSettings : ScriptableObject {
	[Header("Camera settings")]
	public Vector3 vCamPosOffset = new Vector3(0,10,-8);
	/// <summary>
	/// Range only limits the inspector slider; values assigned from code are not clamped to 0 to 1.
	/// </summary>
	[Range(0f, 1f)]
	public float fSmoothTime = 0.1f;
	public float fMaxHeight = 20.0f;

	public float fCamRectangleHeightOffset;
	public Material oCameraRectangleRendererMaterial;
	[Header("Camera minimap settings")]
	public float fLineWidth = 2.0f;

	[Header("Camera control settings")]
	public float fCameraMoveTriggerSizeHorizontal = 0.005f;
	public float fCameraMoveTriggerSizeVertical = 0.01f;
	public float fBorderDeltaMoveSpeed = 40f;

	[Header("Zoom settings")]
	public float fZoomSpeed = 0.15f;
	public float fCurveStrength = 1.7f;
}
