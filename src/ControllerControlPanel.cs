/*
 * A window type that adds nothing to UIWindow's own behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class ControllerControlPanel : UIWindow
{


}
