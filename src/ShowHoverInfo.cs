/*
 * Shows a faction info object while the pointer is over this element and hides it when the pointer
 * leaves, but only when this component's faction state differs from the profile's current one.
 * When Dissabled is set, the faction image switches to its disabled sprite on enter and back to
 * the enabled sprite on exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShowHoverInfo : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler {
    public GameObject FactionInfo;
    public PlayerProfileData.FactionState FactionStateInfo = PlayerProfileData.FactionState.Nothing;

    public bool Dissabled = false;
    public Sprite DissabledVersion;
    public Sprite EnabledVersion;
    public Image FactionImage; 

    public void OnPointerEnter(PointerEventData pointerEventData) {
        // With no FactionImage assigned, only the info object is toggled.
        if (FactionStateInfo != PlayerProfileData.Instance.CurrentFactionState) {
            FactionInfo.SetActive(true);
            if (Dissabled) {
              if(FactionImage)  FactionImage.sprite = DissabledVersion;
            }
        }
    }

    public void OnPointerExit(PointerEventData pointerEventData) {
        if (FactionStateInfo != PlayerProfileData.Instance.CurrentFactionState) {
            FactionInfo.SetActive(false);
            if (Dissabled) {
                if (FactionImage) FactionImage.sprite = EnabledVersion;
            }
        }
    }

    public void OnSelect(BaseEventData eventData) {
    }

    public void OnDeselect(BaseEventData data) {
    }
}
