/*
 * Window whose constructor calls Open, which does nothing here. Close only deactivates the
 * ConsoleButtonsOverlay menu and does not call base.Close.
 */
using UnityEngine;

public class ConsoleMainMenuOverlayWindow : UIWindow
{
  public ConsoleMainMenuOverlayWindow(string backText = "", string row2 = "", ConsoleInputButtons.ControllerButton buttonRow2 = ConsoleInputButtons.ControllerButton.ActionBottomRow2, string row3 = "", ConsoleInputButtons.ControllerButton buttonRow3 = ConsoleInputButtons.ControllerButton.ActionBottomRow2)
  {
    Open();
  }

  public override void Open()
  {
  }

  public override void Close()
  {
    UIManager.Instance.ActivateMenu("ConsoleButtonsOverlay", false);
  }
}
