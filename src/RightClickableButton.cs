/*
 * A UI Button that fires its onClick for right clicks as well as left clicks. Clicks are ignored
 * while the button is inactive or not interactable, and other mouse buttons do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RightClickableButton : Button
{
    public RightClickableButton()
    {
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        if (!IsActive() || !IsInteractable())
            return;
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            onClick.Invoke();
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            onClick.Invoke();
        }
    }
}
