/*
 * Clicks the attached button when its hot-key action is pressed, but only if the button is active
 * and a ray from the mouse hits something on the raycast layers.
 */
using UnityEngine;
using UnityEngine.UI;

public class GenericHotKeyButton : MonoBehaviour
{
	private Button button;
	public string hotKeyAction = string.Empty;

	void Start()
	{
		button = GetComponent<Button>();
	}

	void Update()
	{
		if(InputController.Instance.GetButtonDown(hotKeyAction))
		{
			OnHotKeyPressed();
		}
	}

	private void OnHotKeyPressed() {
		RaycastHit info;
		Ray ray = GameCamera.MainCamera.ScreenPointToRay(Input.mousePosition);
		if (button != null && button.isActiveAndEnabled && Physics.Raycast(ray, out info, Data.LocalGameSettings.fRayCastDistance, Utility.RayCastIgnoreFogOfWar))
		{
			button.onClick.Invoke();
		}
	}
}
