/*
 * Component holding slider and selectable references; its Update is empty.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ConsoleMoveScrolBar : MonoBehaviour
{
  public Slider SliderUI;
  public Selectable ButtonSelected;

  private void Update()
  {
  }
}
