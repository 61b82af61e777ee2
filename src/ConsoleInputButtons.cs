/*
 * Lists controller button identifiers and holds a static Instance and a TextMeshPro sprite asset.
 * Nothing in this class assigns Instance.
 */
using TMPro;
using UnityEngine;

public class ConsoleInputButtons : MonoBehaviour
{
  public enum ControllerButton
  {
    ActionBottomRow1, ActionBottomRow2, ActionTopRow1, ActionTopRow2,
    Center1, Center2, Center3,
    LeftStickButton, LeftStickButtonPressed,
    DPadUp, DPadRight, DPadDown, DPadLeft, DPad,
    RightStickButton, RightStickButtonPressed,
    LeftShoulder1, LeftShoulder2, RightShoulder1, RightShoulder2
  }

  public static ConsoleInputButtons Instance;

  public TMP_SpriteAsset SpriteAsset;
}
