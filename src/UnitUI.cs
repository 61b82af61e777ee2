/*
 * Declares UnitUI, a MonoBehaviour with no fields or methods.
 */
using UnityEngine;

public class UnitUI : MonoBehaviour
{
}
