/*
 * Declares an empty MonoBehaviour component with no fields or behavior.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Rewired;


public class SelectionWheel : MonoBehaviour
{
}
