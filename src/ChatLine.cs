/*
 * Fades a chat line out and then destroys its GameObject. The coroutine waits t seconds, then
 * lowers the CanvasGroup alpha by deltaTime times speed each frame until it reaches zero; with
 * speed 1 the fade takes about one second.
 */
using System.Collections;
using UnityEngine;

public class ChatLine : MonoBehaviour
{
  private CanvasGroup canvas;
  public void FadeOutAndDestroy(float t, float speed)
  {
    canvas = GetComponent<CanvasGroup>();
    StartCoroutine(Fade(t, speed));
  }

  private IEnumerator Fade(float t, float speed)
  {
    WaitForSeconds CoroutineDelay = new WaitForSeconds(t);
    yield return CoroutineDelay;
    // With no CanvasGroup on the object the loop is skipped, and the line is destroyed right after
    // the delay.
    while (canvas != null && canvas.alpha > 0)
    {
      canvas.alpha -= Time.deltaTime * speed;
      yield return null;
    }

    Destroy(gameObject);
  }
}
