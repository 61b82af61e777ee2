/*
 * Runs a static close-up dialog. On first use it finds the player and focus-dialog UI roots,
 * creates a render texture sized from the face image, creates a camera that renders into that
 * texture, and caches the name and text fields. ShowDialog fills in the localized unit name and
 * the caller's text, then calls FocusUnit. FocusUnit hides the player UI, shows the dialog and
 * attaches the camera to the unit, and Disable reverses this. Each entry point initializes again
 * when the camera or the dialog root has been destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnitCloseUpCamera : MonoBehaviour
{
    private static Camera _focusCamera;
    public static bool IsActive = false;
    private static Transform _playerUI;
    private static Transform _focusDialogUI;
    private static RawImage _faceImage;
    private static RenderTexture _renderTexture;
    private static Text _nameText;
    private static Text _textText;
    private static bool _initialized = false;

    private static void Initialize()
    {
        _playerUI = UIManager.Instance.FindWindowRoot("PlayerUI");
        _focusDialogUI = UIManager.Instance.FindWindowRoot("FocusDialogUI");
        _faceImage = _focusDialogUI.Find("Face").GetComponent<RawImage>();
        // The third argument of 0 gives the texture no depth buffer. The size is truncated to
        // whole pixels.
        _renderTexture = new RenderTexture((int)_faceImage.rectTransform.GetWidth(), (int)_faceImage.rectTransform.GetHeight(), 0);
        _faceImage.texture = _renderTexture;
        _focusCamera = new GameObject("FocusCamera").AddComponent<Camera>();
        _focusCamera.fieldOfView = 65f;
        _focusCamera.depth = -1;
        // With a target texture set, the camera draws only into the face image and not to the
        // screen.
        _focusCamera.targetTexture = _renderTexture;
        _focusCamera.cullingMask = (1 << LayerMask.NameToLayer("Default")) | (1 << LayerMask.NameToLayer("Entity")) | (1 << LayerMask.NameToLayer("Terrain"));
        Transform textBackground = _focusDialogUI.Find("TextBackground");
        _nameText = textBackground.Find("Name").GetComponent<Text>();
        _textText = textBackground.Find("Text").GetComponent<Text>();
        _initialized = true;
    }

    public static void ShowDialog(BaseEntity unit, string text)
    {
        if (!_initialized || _focusCamera == null || _focusDialogUI == null)
        {
            Initialize();
        }
        string nameLocalizationKey;
        string descriptionLocalozationKey;
        Sprite localizationIcon;
        // Only the name key is used. The description key and the icon are discarded.
        Data.BuildOrderDisplayData.GetLocalizationAndIcon(unit.FactionType, unit.UnitEntityType, unit.BuildingEntityType, ActionTypeResearch.AT_None, out nameLocalizationKey, out descriptionLocalozationKey, out localizationIcon);
        _nameText.text = Language.Get(nameLocalizationKey);
        _textText.text = text;
        FocusUnit(unit);
    }

    public static void FocusUnit(BaseEntity unit)
    {
        if (!_initialized || _focusCamera == null || _focusDialogUI == null)
        {
            Initialize();
        }
        _playerUI.gameObject.SetActive(false);
        _focusDialogUI.gameObject.SetActive(true);
        _focusCamera.gameObject.SetActive(true);
        // Parenting makes the camera follow the unit as it moves. If the unit is destroyed, the
        // camera goes with it and the next call initializes again.
        _focusCamera.transform.SetParent(unit.transform);
        IsActive = true;
        Vector3 unitPosition = unit.GetTopPosition();
        // Places the camera one unit along the unit's forward from its top point and 0.1 below it.
        // It looks at a point 0.3 below the top, so the view faces the unit's front.
        _focusCamera.transform.position = unitPosition + unit.transform.forward - 0.1f * Vector3.up;
        _focusCamera.transform.LookAt(unitPosition - 0.3f * Vector3.up);
    }

    public static void Disable()
    {
        if (!_initialized || _focusCamera == null || _focusDialogUI == null)
        {
            Initialize();
        }
        _playerUI.gameObject.SetActive(true);
        _focusDialogUI.gameObject.SetActive(false);
        _focusCamera.gameObject.SetActive(false);
        // Unparenting means that destroying the unit later does not take the camera with it.
        _focusCamera.transform.SetParent(null);
        IsActive = false;
    }
}
