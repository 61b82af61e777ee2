/*
 * Shows a hint object while the pointer is over a button that is not interactable. The hint is
 * hidden when the pointer leaves or when this component is disabled, so it cannot stay visible.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DissableButtonHoverInfo : UnityEngine.MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public GameObject ShowObject;
    public Button ButtonObject;

    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        if(ButtonObject.interactable == false)
        {
            ShowObject.SetActive(true);
        }
    }

    public void OnPointerExit(PointerEventData pointerEventData)
    {
        ShowObject.SetActive(false);
    }

    private void OnDisable()
    {
        ShowObject.SetActive(false);
    }
}
