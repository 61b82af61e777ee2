/*
 * Component that receives select and deselect events for a UI element and carries a text code, a
 * target object and a label.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class ShowOnSelect : MonoBehaviour, ISelectHandler, IDeselectHandler {
    public string TextCode;
    public GameObject ObjectToShow;
    public TextMeshProUGUI TextOnObject;


    public void OnDeselect(BaseEventData eventData) {
    }

    public void OnSelect(BaseEventData eventData) {
    }
}
