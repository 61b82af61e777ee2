using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class SliderScrollBar : MonoBehaviour
{
    private Slider _slider;
    private Navigation.Mode _sliderNavigation = Navigation.Mode.Vertical;

    //This scroll ref is set in unity
    public ScrollRect linkedScrollRect;

    void Start()
    {
        _slider = GetComponent<Slider>();
        if (!_slider)
        {
            Destroy(this);
            return;
        }

        // Any navigation mode other than Horizontal is treated as vertical.
        _sliderNavigation = _slider.navigation.mode == Navigation.Mode.Horizontal ? Navigation.Mode.Horizontal : Navigation.Mode.Vertical;

        //Listening, when something changes slider change slider value
        _slider.onValueChanged.AddListener(ChangeValueFromSlider);

        //Listening, when something changes linkedscroll, change value of slider
        if (linkedScrollRect)
        {
            linkedScrollRect.onValueChanged.AddListener(ChangeValueFromScrollRect);
        }
        else
        {
            Destroy(this);
            return;
        }

        //Destroying this script when we have not vertical slider but vertical setting
        //Or when we have not horizontal slider and horizontal settings
        if ((!linkedScrollRect.vertical && _sliderNavigation == Navigation.Mode.Vertical)
            || (!linkedScrollRect.horizontal && _sliderNavigation == Navigation.Mode.Horizontal))
        {
            Destroy(this);
        }
        // Through the slider listener, this also moves the ScrollRect to normalized 1: the top, or
        // the right edge when horizontal.
        _slider.value = 1f;
    }

    /// <summary>
    /// Change the slider automatically when the scroll rect moves
    /// </summary>
    /// <param name="value"></param>
    private void ChangeValueFromScrollRect(Vector2 value)
    {
        // The two listeners feed each other. Slider changes move the ScrollRect, and ScrollRect
        // changes set the slider.
        _slider.value = _sliderNavigation == Navigation.Mode.Horizontal ? value.x : value.y;
    }

    /// <summary>
    /// Change the scroll rect when the slider moves
    /// </summary>
    /// <param name="value"></param>
    private void ChangeValueFromSlider(float value)
    {
        if (_sliderNavigation == Navigation.Mode.Horizontal)
        {
            linkedScrollRect.horizontalNormalizedPosition = value;
        }
        else
        {
            linkedScrollRect.verticalNormalizedPosition = value;
        }
    }

    /// <summary>
    /// Editor defaults. A 0 to 1 range matches ScrollRect normalized positions, and bottom-to-top
    /// puts value 1 at the top, matching vertical scrolling.
    /// </summary>
    private void Reset()
    {
        Slider slider = GetComponent<Slider>();
        if (slider)
        {
            slider.transition = Selectable.Transition.None;
            slider.direction = Slider.Direction.BottomToTop;
            slider.minValue = 0;
            slider.maxValue = 1;
        }
    }
}
