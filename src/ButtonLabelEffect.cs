/*
 * Restyles a button's label text and optional outline with colors and sizes from Data.UISettings
 * as the button is hovered, selected, pressed, released, enabled, disabled or given focus. Pointer
 * and selection handlers act only while the Button on the same object is interactable. Moving the
 * pointer away keeps the hover look while the object is still the EventSystem's selection.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[DisallowMultipleComponent]
public class ButtonLabelEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler
{

    public Text buttonLabel;

    /// <summary>
    /// Optional: styling skips it when the label has no Outline component.
    /// </summary>
    private Outline labelOutline;
    private Button button;

    /// <summary>
    /// Finds the Button on this object and, when no label was assigned, the first Text in the
    /// children; the outline is read from the label's object. Every event handler reads
    /// button.interactable, yet a missing Button is only logged here.
    /// </summary>
    public void Awake()
    {
        button = transform.GetComponent<Button>();

        if (button == null)
            Debug.Log("ButtonLabelEffect couldnt reference the button objectcomponent");

        if (!buttonLabel)
            buttonLabel = GetComponentInChildren<Text>();

        if (!labelOutline)
            labelOutline = buttonLabel.transform.GetComponent<Outline>();
    }

    public void OnSelect(BaseEventData eventData)
    {
        if(button.interactable)
        {
            HoverEffect();
        }
           
        
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if(button.interactable)
        {
            NormalEffect();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (button.interactable)
        {
            HoverEffect();
        }
            
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Keeps hover styling while the object is still selected, so keyboard or gamepad focus
        // stays visible after the mouse leaves.
        if (button.interactable && EventSystem.current.currentSelectedGameObject != gameObject)
        {
            NormalEffect();
        }
            
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (button.interactable)
        {
            PressedEffect();
        }
            
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // Release returns to the hover look rather than the normal one.
        if (button.interactable)
        {
            HoverEffect();
        }
            
    }

    private void HoverEffect()
    {
        buttonLabel.color = Data.UISettings.labelHoveredColor;
        if (labelOutline != null)
        {
            labelOutline.effectColor = Data.UISettings.labelOutlineHoveredColor;
            labelOutline.effectDistance = Data.UISettings.labelOutlineHoveredSize;
        }
    }

    private void NormalEffect()
    {
        buttonLabel.color = Data.UISettings.labelNormalColor;
        if (labelOutline != null)
        {
            labelOutline.effectColor = Data.UISettings.labelOutlineNormalColor;
            labelOutline.effectDistance = Data.UISettings.labelOutlineNormalSize;
        }
    }

    private void PressedEffect()
    {
        buttonLabel.color = Data.UISettings.labelPressedColor;
        if (labelOutline != null)
        {
            labelOutline.effectColor = Data.UISettings.labelOutlinePressedColor;
            labelOutline.effectDistance = Data.UISettings.labelOutlinePressedSize;
        }
    }

    /// <summary>
    /// Applies the disabled look regardless of interactable state; unlike OnEnable, both references
    /// are null-checked here.
    /// </summary>
    protected void OnDisable()
    {
        if (buttonLabel != null)
            buttonLabel.color = Data.UISettings.labelDisabledColor;
        if (labelOutline != null)
        {
            labelOutline.effectColor = Data.UISettings.labelOutlineDisabledColor;
            labelOutline.effectDistance = Data.UISettings.labelOutlineDisabledSize;
        }
    }

    /// <summary>
    /// Unity runs Awake before the first OnEnable, so buttonLabel is already resolved when this
    /// resets the normal look.
    /// </summary>
    protected void OnEnable()
    {
        buttonLabel.color = Data.UISettings.labelNormalColor;
        if (labelOutline != null)
        {
            labelOutline.effectColor = Data.UISettings.labelOutlineNormalColor;
            labelOutline.effectDistance = Data.UISettings.labelOutlineNormalSize;
        }
    }
    /// <summary>
    /// Called from outside to show the active look. No event here clears it; the next hover, exit,
    /// select or deselect overwrites it.
    /// </summary>
    public void SetFocus()
    {
        buttonLabel.color = Data.UISettings.labelActiveColor;
        if (labelOutline != null)
        {
            labelOutline.effectColor = Data.UISettings.labelOutlineActiveColor;
            labelOutline.effectDistance = Data.UISettings.labelOutlineActiveSize;
        }
    }
}
