using Rewired.Integration.UnityUI;
using UnityEngine;

/// <summary>
/// The UI input module on the EventSystem. Besides driving the UI from Rewired it tells the game
/// whether the mouse is over a UI element, so clicks there don't also reach the world.
/// </summary>
public class RewiredStandaloneInputModuleCustom : RewiredStandaloneInputModule
{
	/// <summary>
	/// True while the mouse pointer is over a UI object that the last pointer pass found.
	/// </summary>
	public bool HoveringUI()
	{
		return IsPointerOverGameObject(kMouseLeftId);
	}

	/// <summary>
	/// The UI object under the mouse pointer, or null.
	/// </summary>
	public GameObject GetHoveredObject()
	{
		var pointerData = GetLastPointerEventData(kMouseLeftId);
		return pointerData != null ? pointerData.pointerEnter : null;
	}
}
