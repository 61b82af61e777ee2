/*
 * Plays a click sound when its object is clicked and offers PlayClick to other code. The random
 * generator is shared by all instances and created by the first Awake.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ClickSoundHelper : MonoBehaviour, IPointerClickHandler
{
  private static System.Random rnd;

  private void Awake()
  {
    // Create a random seed
    if (rnd == null)
      rnd = new System.Random();
  }

  public void OnPointerClick(PointerEventData eventData)
  {
    PlayClick();
  }

  public static void PlayClick()
  {
    if (SoundManager.Instance != null && GameCamera.MainCamera != null)
    {
      // Next(3) gives 0, 1 or 2; minus one and clamped at zero this becomes 0, 0 or 1, so
      // ClickSound0 plays two times in three and ClickSound1 one time in three. rnd exists only
      // once some ClickSoundHelper has run Awake.
      string number = Mathf.Max(0, rnd.Next(3) - 1).ToString();
      SoundManager.Instance.PlaySound("ClickSound" + number, GameCamera.MainCamera.transform.position, true, false);
    }
  }
}
