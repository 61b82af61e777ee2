using UnityEngine;

/// <summary>
/// The real-time-strategy camera. It looks down at a target point on the ground from a distance
/// set by the zoom (closer is also flatter), and moves that point by the arrow keys, by the mouse
/// at the screen border, by dragging with the middle mouse button, through the minimap, by
/// focusing on a location, or by following the selected units. Others may take the camera over
/// while it is Disabled (dialogs, cutscenes); the normal view comes back when it is enabled again.
/// A free fly mode (SwitchCamera) is there for testing.
/// </summary>
public class GameCamera : MonoBehaviour
{
	public enum EScrollType
	{
		EST_None,
		EST_Up,
		EST_Down,
		EST_Left,
		EST_Right,
		EST_UpLeft,
		EST_UpRight,
		EST_DownLeft,
		EST_DownRight
	}

	#region Variables
	public static GameCamera Instance;

	private static Camera _mainCamera;

	[Header("Zoom")]
	[Tooltip("Distance to the target point when zoomed in fully")]
	public float fMinZoomDistance = 18f;
	[Tooltip("Distance to the target point when zoomed out fully")]
	public float fMaxZoomDistance = 45f;
	[Tooltip("Look-down angle when zoomed in fully")]
	public float fMinZoomPitch = 45f;
	[Tooltip("Look-down angle when zoomed out fully")]
	public float fMaxZoomPitch = 60f;
	[Tooltip("Distance change per scroll wheel step")]
	public float fZoomStep = 3f;
	[Tooltip("How fast the distance follows the wanted zoom, per second")]
	public float fZoomSmoothing = 10f;
	[Tooltip("Zoom at start, 0 = fully in, 1 = fully out")]
	[Range(0f, 1f)]
	public float fStartZoomPercentage = 0.5f;

	[Header("Panning")]
	[Tooltip("Heading of the camera around the vertical axis")]
	public float fYaw = 0f;
	[Tooltip("Ground units per second at full zoom out; scaled by the panning speed setting")]
	public float fPanSpeed = 60f;
	[Tooltip("Width in pixels of the screen border that scrolls the camera")]
	public float fBorderSize = 8f;
	public bool bEdgeScrolling = true;
	[Tooltip("Ground units per dragged pixel; scaled by the drag scroll speed setting")]
	public float fDragSpeed = 0.1f;

	[Header("Map bounds (used when there is no terrain)")]
	public Vector2 vMapMin = new Vector2(-500f, -500f);
	public Vector2 vMapMax = new Vector2(500f, 500f);

	[Header("Focus")]
	[Tooltip("How fast the target point follows the followed units, per second")]
	public float fFollowSmoothing = 8f;

	[Header("Minimap")]
	[SerializeField]
	private MinimapHandler m_oMinimapHandler;

	[Header("Fly camera")]
	[SerializeField]
	private float fFlySpeed = 30f;
	[SerializeField]
	private float fFlyLookSpeed = 3f;

	[Header("Depth of field (debug)")]
	public bool DoFEnabled;
	public bool manualDoFDistance;
	public float dofFocalDistance = 30f;
	public float dofAperture = 1f;
	public float dofFocalLength = 50f;

	[HideInInspector]
	public EScrollType eScrollType = EScrollType.EST_None;
	[HideInInspector]
	public bool bInsideBorderTriggerAreas;
	[HideInInspector]
	public bool bCameraIsFollowingUnits;

	private Vector3 _vTargetPosition;
	private float _fCurrentDistance;
	private float _fWantedDistance;
	private bool _bFlyMode;
	private float _fFlyPitch;
	private float _fFlyYaw;

	private float _fShakeIntensity;
	private float _fShakeDuration;
	private float _fShakeTimeLeft;
	private Vector3 _vShakeOffset;

	private Vector3 _vStartMousePosition;
	private bool _bMouseMoved;
	private Vector3 _vLastDragMousePosition;

	private bool _bDisabledBeforeCutscene;
	private bool _bInCutscene;

	public const float DEFAULT_SHAKE_DURATION = 0.5f;
	#endregion

	#region Properties
	/// <summary>
	/// The camera that renders the game: the one on this object or below it, else the scene's main
	/// camera (in the menu there is no GameCamera).
	/// </summary>
	public static Camera MainCamera
	{
		get
		{
			if (_mainCamera == null)
			{
				if (Instance != null)
				{
					_mainCamera = Instance.GetComponentInChildren<Camera>();
				}
				if (_mainCamera == null)
				{
					return Camera.main;
				}
			}
			return _mainCamera;
		}
		set
		{
			_mainCamera = value;
		}
	}

	/// <summary>
	/// While set, input no longer moves the camera and the camera no longer places itself, so other
	/// code may move the transform.
	/// </summary>
	public bool Disabled { get; set; }

	/// <summary>
	/// While set (a chat or text field has the keyboard), the keys no longer pan the camera.
	/// </summary>
	public bool LockCamera { get; set; }

	/// <summary>
	/// Whether the camera was focused on a location since the level started.
	/// </summary>
	public bool HasFocused { get; private set; }

	public MinimapHandler oMinimapHandler
	{
		get
		{
			if (m_oMinimapHandler == null)
			{
				m_oMinimapHandler = FindObjectOfType<MinimapHandler>();
			}
			return m_oMinimapHandler;
		}
		set
		{
			m_oMinimapHandler = value;
		}
	}

	/// <summary>
	/// 0 when zoomed in fully, 1 when zoomed out fully.
	/// </summary>
	public float CurrentZoomPercentage
	{
		get
		{
			float range = fMaxZoomDistance - fMinZoomDistance;
			return range <= 0f ? 0f : Mathf.Clamp01((_fCurrentDistance - fMinZoomDistance) / range);
		}
	}

	/// <summary>
	/// The direction the camera faces, flattened onto the ground (length 1).
	/// </summary>
	public Vector3 vFlatFrontFacingVector
	{
		get { return Quaternion.Euler(0f, fYaw, 0f) * Vector3.forward; }
	}

	public Vector3 vFlatRightVector
	{
		get { return Quaternion.Euler(0f, fYaw, 0f) * Vector3.right; }
	}
	#endregion

	#region Unity
	void Awake()
	{
		Instance = this;
		_mainCamera = GetComponentInChildren<Camera>();
		_fWantedDistance = _fCurrentDistance = Mathf.Lerp(fMinZoomDistance, fMaxZoomDistance, fStartZoomPercentage);
		// The ground point the camera looks at from where it was placed in the scene (straight
		// below it when it does not look down). Without terrain the ground is at height 0.
		Vector3 position = transform.position;
		float ground = Terrain.activeTerrain != null ? GroundHeight(position) : 0f;
		Vector3 forward = transform.forward;
		Vector3 target = forward.y < -0.01f && position.y > ground ? position + forward * ((position.y - ground) / -forward.y) : new Vector3(position.x, ground, position.z);
		SetTarget(target);
		if (Terrain.activeTerrain == null)
		{
			_vTargetPosition.y = ground;
		}
		_vStartMousePosition = Input.mousePosition;
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
			_mainCamera = null;
		}
	}

	void Update()
	{
		if (!_bMouseMoved && Input.mousePosition != _vStartMousePosition)
		{
			_bMouseMoved = true;
		}
		if (Disabled)
		{
			bInsideBorderTriggerAreas = false;
			eScrollType = EScrollType.EST_None;
			return;
		}
		if (_bFlyMode)
		{
			UpdateFlyCamera();
			return;
		}
		float deltaTime = Time.unscaledDeltaTime;
		Vector2 pan = Vector2.zero;
		if (!LockCamera)
		{
			pan += KeyboardPanDirection();
		}
		pan += EdgeScrollDirection();
		if (pan != Vector2.zero)
		{
			Pan(pan.normalized * PanSpeed() * deltaTime);
		}
		HandleDragPan();
		HandleZoom();
		if (bCameraIsFollowingUnits)
		{
			FollowSelectedUnits(deltaTime);
		}
	}

	void LateUpdate()
	{
		UpdateShake(Time.unscaledDeltaTime);
		if (Disabled || _bFlyMode)
		{
			return;
		}
		_fCurrentDistance = Mathf.Lerp(_fCurrentDistance, _fWantedDistance, Mathf.Clamp01(fZoomSmoothing * Time.unscaledDeltaTime));
		if (Mathf.Abs(_fCurrentDistance - _fWantedDistance) < 0.01f)
		{
			_fCurrentDistance = _fWantedDistance;
		}
		PlaceCamera();
	}
	#endregion

	#region Placement
	/// <summary>
	/// Puts the camera at the zoom distance from the target point, looking at it.
	/// </summary>
	private void PlaceCamera()
	{
		Quaternion rotation = Quaternion.Euler(CurrentPitch(), fYaw, 0f);
		transform.rotation = rotation;
		transform.position = _vTargetPosition - rotation * Vector3.forward * _fCurrentDistance + _vShakeOffset;
	}

	private float CurrentPitch()
	{
		return Mathf.Lerp(fMinZoomPitch, fMaxZoomPitch, CurrentZoomPercentage);
	}

	/// <summary>
	/// The ground point the camera looks at, whatever the zoom.
	/// </summary>
	public Vector3 GetTargetPositionWithoutZoom()
	{
		return _vTargetPosition;
	}

	private float PanSpeed()
	{
		float setting = SettingsSave.Instance != null ? SettingsSave.Instance.cameraPanningSpeed : 1f;
		// Closer views pan slower, so the picture moves at about the same speed on screen.
		return fPanSpeed * setting * Mathf.Lerp(0.5f, 1f, CurrentZoomPercentage);
	}

	/// <summary>
	/// Moves the target point by this many ground units, right (x) and forward (y) as the camera
	/// faces. Manual moves end following the units.
	/// </summary>
	private void Pan(Vector2 amount)
	{
		Vector3 move = vFlatRightVector * amount.x + vFlatFrontFacingVector * amount.y;
		SetTarget(_vTargetPosition + move);
		bCameraIsFollowingUnits = false;
	}

	private void SetTarget(Vector3 position)
	{
		_vTargetPosition = ClampToMap(position);
		_vTargetPosition.y = GroundHeight(_vTargetPosition);
	}

	private Vector3 ClampToMap(Vector3 position)
	{
		Vector2 min = vMapMin;
		Vector2 max = vMapMax;
		Terrain terrain = Terrain.activeTerrain;
		if (terrain != null && terrain.terrainData != null)
		{
			Vector3 origin = terrain.GetPosition();
			min = new Vector2(origin.x, origin.z);
			max = min + new Vector2(terrain.terrainData.size.x, terrain.terrainData.size.z);
		}
		position.x = Mathf.Clamp(position.x, min.x, max.x);
		position.z = Mathf.Clamp(position.z, min.y, max.y);
		return position;
	}

	private float GroundHeight(Vector3 position)
	{
		Terrain terrain = Terrain.activeTerrain;
		if (terrain != null)
		{
			return terrain.SampleHeight(position) + terrain.GetPosition().y;
		}
		return position.y;
	}
	#endregion

	#region Input
	private Vector2 KeyboardPanDirection()
	{
		Vector2 direction = Vector2.zero;
		if (Input.GetKey(KeyCode.UpArrow)) direction.y += 1f;
		if (Input.GetKey(KeyCode.DownArrow)) direction.y -= 1f;
		if (Input.GetKey(KeyCode.RightArrow)) direction.x += 1f;
		if (Input.GetKey(KeyCode.LeftArrow)) direction.x -= 1f;
		return direction;
	}

	/// <summary>
	/// The scroll direction for the mouse at the screen border, also kept in eScrollType and
	/// bInsideBorderTriggerAreas for the scroll cursors. Nothing scrolls before the mouse has been
	/// moved, or while it is on the minimap.
	/// </summary>
	private Vector2 EdgeScrollDirection()
	{
		bInsideBorderTriggerAreas = false;
		eScrollType = EScrollType.EST_None;
		if (!bEdgeScrolling || !_bMouseMoved || (m_oMinimapHandler != null && m_oMinimapHandler.bMouseIsOnMap))
		{
			return Vector2.zero;
		}
		Vector3 mouse = Input.mousePosition;
		if (mouse.x < 0f || mouse.y < 0f || mouse.x > Screen.width || mouse.y > Screen.height)
		{
			return Vector2.zero;
		}
		Vector2 direction = Vector2.zero;
		if (mouse.x <= fBorderSize) direction.x = -1f;
		else if (mouse.x >= Screen.width - fBorderSize) direction.x = 1f;
		if (mouse.y <= fBorderSize) direction.y = -1f;
		else if (mouse.y >= Screen.height - fBorderSize) direction.y = 1f;
		if (direction == Vector2.zero)
		{
			return direction;
		}
		bInsideBorderTriggerAreas = true;
		if (direction.y > 0f)
		{
			eScrollType = direction.x < 0f ? EScrollType.EST_UpLeft : direction.x > 0f ? EScrollType.EST_UpRight : EScrollType.EST_Up;
		}
		else if (direction.y < 0f)
		{
			eScrollType = direction.x < 0f ? EScrollType.EST_DownLeft : direction.x > 0f ? EScrollType.EST_DownRight : EScrollType.EST_Down;
		}
		else
		{
			eScrollType = direction.x < 0f ? EScrollType.EST_Left : EScrollType.EST_Right;
		}
		return direction;
	}

	/// <summary>
	/// Dragging with the middle mouse button pulls the ground along with the mouse.
	/// </summary>
	private void HandleDragPan()
	{
		if (Input.GetMouseButtonDown(2))
		{
			_vLastDragMousePosition = Input.mousePosition;
		}
		if (!Input.GetMouseButton(2))
		{
			return;
		}
		Vector3 delta = Input.mousePosition - _vLastDragMousePosition;
		_vLastDragMousePosition = Input.mousePosition;
		if (delta.sqrMagnitude > 0f)
		{
			float setting = SettingsSave.Instance != null ? SettingsSave.Instance.cameraDragScrollSpeed : 1f;
			Pan(new Vector2(-delta.x, -delta.y) * fDragSpeed * setting);
		}
	}

	private void HandleZoom()
	{
		float scroll = Input.mouseScrollDelta.y;
		if (scroll == 0f || IsPointerOverUI())
		{
			return;
		}
		_fWantedDistance = Mathf.Clamp(_fWantedDistance - scroll * fZoomStep, fMinZoomDistance, fMaxZoomDistance);
	}

	private bool IsPointerOverUI()
	{
		return GameState.master != null && GameState.master.RewiredStandaloneinputModule != null && GameState.master.RewiredStandaloneinputModule.HoveringUI();
	}
	#endregion

	#region Focus and follow
	/// <summary>
	/// Jumps to look at a location at once. stopFollowing ends following the units;
	/// isTargetPosition says the location already is a camera target point (a saved camera
	/// location), else the ground height under it is used; resetZoom returns to the start zoom.
	/// </summary>
	public void InstantFocusOnTargetLocation(Vector3 targetLocation, bool stopFollowing = true, bool isTargetPosition = false, bool resetZoom = false)
	{
		if (isTargetPosition)
		{
			_vTargetPosition = ClampToMap(targetLocation);
		}
		else
		{
			SetTarget(targetLocation);
		}
		if (stopFollowing)
		{
			bCameraIsFollowingUnits = false;
		}
		if (resetZoom)
		{
			_fWantedDistance = _fCurrentDistance = Mathf.Lerp(fMinZoomDistance, fMaxZoomDistance, fStartZoomPercentage);
		}
		HasFocused = true;
		if (!Disabled && !_bFlyMode)
		{
			PlaceCamera();
		}
	}

	/// <summary>
	/// Moves the view to a point picked on the minimap; the same as focusing, keeping the zoom.
	/// </summary>
	public void SetPositionViaMinimap(Vector3 worldPosition, bool stopFollowing, bool instant)
	{
		InstantFocusOnTargetLocation(worldPosition, stopFollowing, false, false);
	}

	/// <summary>
	/// The average position of the local player's selected units, or the current target point
	/// when nothing is selected.
	/// </summary>
	public Vector3 AveragedPosition()
	{
		Vector3 sum = Vector3.zero;
		int count = 0;
		if (WarpartyPlayer.Local != null)
		{
			foreach (BaseEntity entity in WarpartyPlayer.Local.oSelected)
			{
				if (entity != null)
				{
					sum += entity.transform.position;
					count++;
				}
			}
		}
		return count > 0 ? sum / count : _vTargetPosition;
	}

	public void StartFollowingUnits(bool follow)
	{
		bCameraIsFollowingUnits = follow;
	}

	public void ToggleFollowUnits()
	{
		StartFollowingUnits(!bCameraIsFollowingUnits);
	}

	private void FollowSelectedUnits(float deltaTime)
	{
		if (WarpartyPlayer.Local == null || WarpartyPlayer.Local.oSelected.Count == 0)
		{
			bCameraIsFollowingUnits = false;
			return;
		}
		Vector3 target = AveragedPosition();
		SetTarget(Vector3.Lerp(_vTargetPosition, target, Mathf.Clamp01(fFollowSmoothing * deltaTime)));
	}
	#endregion

	#region Cutscenes
	/// <summary>
	/// Hands the camera to a cutscene; EnableAfterCutscene gives it back as it was.
	/// </summary>
	public void DisableBeforeCutscene()
	{
		if (_bInCutscene)
		{
			return;
		}
		_bInCutscene = true;
		_bDisabledBeforeCutscene = Disabled;
		Disabled = true;
		bCameraIsFollowingUnits = false;
	}

	public void EnableAfterCutscene()
	{
		if (!_bInCutscene)
		{
			return;
		}
		_bInCutscene = false;
		Disabled = _bDisabledBeforeCutscene;
		if (!Disabled && !_bFlyMode)
		{
			PlaceCamera();
		}
	}
	#endregion

	#region Shake
	/// <summary>
	/// Shakes the view by up to intensity units, fading out over duration seconds (0 or less:
	/// DEFAULT_SHAKE_DURATION). A stronger shake replaces a weaker one.
	/// </summary>
	public void Shake(float intensity, float duration)
	{
		if (duration <= 0f)
		{
			duration = DEFAULT_SHAKE_DURATION;
		}
		if (_fShakeTimeLeft > 0f && _fShakeIntensity * (_fShakeTimeLeft / _fShakeDuration) > intensity)
		{
			return;
		}
		_fShakeIntensity = intensity;
		_fShakeDuration = duration;
		_fShakeTimeLeft = duration;
	}

	private void UpdateShake(float deltaTime)
	{
		if (_fShakeTimeLeft <= 0f)
		{
			_vShakeOffset = Vector3.zero;
			return;
		}
		_fShakeTimeLeft = Mathf.Max(0f, _fShakeTimeLeft - deltaTime);
		_vShakeOffset = Random.insideUnitSphere * _fShakeIntensity * (_fShakeTimeLeft / _fShakeDuration);
	}
	#endregion

	#region Fly camera
	/// <summary>
	/// Switches between the normal view and the free fly camera (arrow keys move, the right mouse
	/// button looks around, Page Up/Down rise and sink). Leaving fly mode returns to the normal view.
	/// </summary>
	public void SwitchCamera()
	{
		_bFlyMode = !_bFlyMode;
		if (_bFlyMode)
		{
			Vector3 angles = transform.rotation.eulerAngles;
			_fFlyPitch = angles.x;
			_fFlyYaw = angles.y;
			bCameraIsFollowingUnits = false;
		}
		else
		{
			PlaceCamera();
		}
	}

	public float GetFlySpeed()
	{
		return fFlySpeed;
	}

	public void SetFlySpeed(float speed)
	{
		fFlySpeed = Mathf.Max(0f, speed);
	}

	private void UpdateFlyCamera()
	{
		float deltaTime = Time.unscaledDeltaTime;
		if (Input.GetMouseButton(1))
		{
			_fFlyYaw += Input.GetAxis("Mouse X") * fFlyLookSpeed;
			_fFlyPitch = Mathf.Clamp(_fFlyPitch - Input.GetAxis("Mouse Y") * fFlyLookSpeed, -89f, 89f);
		}
		transform.rotation = Quaternion.Euler(_fFlyPitch, _fFlyYaw, 0f);
		Vector2 direction = KeyboardPanDirection();
		Vector3 move = transform.forward * direction.y + transform.right * direction.x;
		if (Input.GetKey(KeyCode.PageUp)) move += Vector3.up;
		if (Input.GetKey(KeyCode.PageDown)) move -= Vector3.up;
		transform.position += move * fFlySpeed * deltaTime;
	}
	#endregion
}
