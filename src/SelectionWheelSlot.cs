/*
 * Declares another empty MonoBehaviour component with no fields or behavior.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SelectionWheelSlot : MonoBehaviour
{
}
