/*
 * Tracks two flags from UI events and exposes them for polling: whether the object was clicked,
 * which only SetInputText clears, and whether the event system currently has it selected.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SavedGameToggle : MonoBehaviour, IPointerClickHandler, ISelectHandler, IDeselectHandler
{
    private bool _inputText;
    private bool _isSelected;

    public void OnPointerClick(PointerEventData eventData)
    {
        _inputText = true;
    }

    public bool GetInputText()
    {
        return _inputText;
    }

    public void SetInputText(bool inputText)
    {
        _inputText = inputText;
    }

    public void OnSelect(BaseEventData eventData)
    {
        _isSelected = true;
    }

    public void OnDeselect(BaseEventData eventData)
    {
        _isSelected = false;
    }

    public bool IsSelected()
    {
        return _isSelected;
    }
}
