/*
 * UIWindow subclass whose constructor only calls the base constructor.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConsoleTalentWindow : UIWindow
{
  public ConsoleTalentWindow() : base()
  {
  }
}
