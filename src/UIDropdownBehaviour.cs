/*
 * Changes the sprite on its Image to show a dropdown as closed, hovered or opened, driven by
 * pointer and navigation events. The opened flag stops hover and exit from replacing the opened
 * look until select or cancel closes it. Opening also fades the image's alpha in from 0.2 to 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIDropdownBehaviour : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, ISubmitHandler, ICancelHandler, ISelectHandler
{
    public Sprite openedSprite;
    public Sprite hoveredSprite;
    public Sprite closedSprite;

    /// <summary>
    /// Changes only when the matching sprite is assigned, so a missing sprite leaves both look and
    /// state unchanged.
    /// </summary>
    bool opened = false;
    Image image;

    // Start is called before the first frame update
    void Start()
    {
        image = GetComponent<Image>();
    }

    public void OnPointerEnter(PointerEventData evd)
    {
        if (!opened)
            SetHoveredSprite();
    }

    public void OnPointerExit(PointerEventData evd)
    {
        if (!opened)
            SetClosedSprite();
    }

    public void OnPointerDown(PointerEventData evd)
    {
        SetOpenedSprite();
    }

    public void OnPointerClick(PointerEventData evd)
    {
        SetOpenedSprite();
    }

    public void OnSubmit(BaseEventData evd)
    {
        SetOpenedSprite();
    }

    public void OnPointerUp(PointerEventData evd)
    {
    }

    /// <summary>
    /// Gaining selection shows the closed look and clears opened.
    /// </summary>
    public void OnSelect(BaseEventData evd)
    {
        SetClosedSprite();
    }
    
    public void OnCancel(BaseEventData evd)
    {
        SetClosedSprite();
    }

    void dropdownValueChanged(int index)
    {

    }

    /// <summary>
    /// Each call starts a new fade coroutine.
    /// </summary>
    void SetOpenedSprite()
    {
        if (openedSprite != null)
        {
            opened = true;
            GetComponent<Image>().sprite = openedSprite;
            StartCoroutine(FadeInSprite(0.15f, 0.2f, 1));
        }
    }

    void SetClosedSprite()
    {
        if (closedSprite != null)
        {
            opened = false;
            GetComponent<Image>().sprite = closedSprite;
        }
    }

    void SetHoveredSprite()
    {
        if (hoveredSprite != null)
        {
            GetComponent<Image>().sprite = hoveredSprite;
        }
    }

    /// <summary>
    /// Raises alpha by 1/duration per second of unscaled time, so it also runs while the game is
    /// paused. From 0.2 to 1 with duration 0.15, the fade lasts 0.8 × 0.15 = 0.12 seconds. If Start
    /// has not yet cached the Image, it exits at once.
    /// </summary>
    IEnumerator FadeInSprite(float duration, float startAlpha, float endAlpha)
    {
        if (image == null)
        {
            yield break;
        }

        Color tempColor = image.color;
        tempColor.a = startAlpha;
        image.color = tempColor;

        while (image.color.a < endAlpha)
        {
            tempColor.a = tempColor.a + (Time.unscaledDeltaTime * (1 / duration));
            if (tempColor.a >= endAlpha)
            {
                tempColor.a = endAlpha;
            }

            image.color = tempColor;
            yield return null;
        }
    }

}
