/*
 * Stores inspector values for a layout switch, left padding and a scale factor; its own Start is
 * empty.
 */
using UnityEngine;

public class SwitchUIScaler : MonoBehaviour
{
    [Header("Custom CODE")]
    public bool ChangeVerticalLayoutGroup = false;
    public int LeftPadding;

    public float ScaleAmount = 1.2f;

    void Start()
    {
    }
}
