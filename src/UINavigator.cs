/*
 * Remembers the last UI object the EventSystem had selected and restores it whenever the selection
 * is empty while an arrow key is held, so keyboard navigation can resume.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UINavigator : MonoBehaviour
{
	public GameObject LastSelectedGameObject { get; private set; }

	private void Update()
	{
		if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject != LastSelectedGameObject)
		{
			LastSelectedGameObject = EventSystem.current.currentSelectedGameObject;
		}
		// GetKey is true on every frame the key is held, so the restore is attempted on each of
		// those frames.
		if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == null && (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.RightArrow)))
		{
			EventSystem.current.SetSelectedGameObject(LastSelectedGameObject);
		}
	}
}
