/*
 * Declares an empty subclass of UIWindow that adds nothing to it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SelectionWheelWindow : UIWindow
{
}
