/*
 * A progress bar that floats above an entity on screen. UpdateTimer stores the fill fraction, and
 * each Update repositions the bar over the entity and applies that fill. Init must run before the
 * first Update, because Update reads the entity's transform.
 */
using UnityEngine;
using UnityEngine.UI;

public class FoodResourceBar : MonoBehaviour
{
    [HideInInspector]
    public bool cleanUpNow;
    public Image iConstrutionBar;
    public Image iProgressBar;
    private float fCurrentProgressTimer;
    private RectTransform rectTransform;
    private Vector3 targetLocation;
    private BaseEntity eBaseEntity;


    private void Awake()
    {
        iProgressBar.fillAmount = 1.0f;
        rectTransform = transform.GetComponent<RectTransform>();
    }

    public void Init(BaseEntity baseEntity, Vector3 pos)
    {
        eBaseEntity = baseEntity;
        targetLocation = pos;
    }

    public void UpdateTimer(float currentProgress, float maxConstructionTime)
    {
        // The result is clamped to 0..1. For example, 3 of 10 seconds gives a fill of 0.3, and any
        // overshoot gives 1.
        float calcTimer = Mathf.Clamp01(currentProgress / maxConstructionTime);
        fCurrentProgressTimer = calcTimer;
    }

    private void Update()
    {
        Vector3 sd = eBaseEntity.transform.position;
        // The bar is anchored 3 world units above the entity's position.
        sd.y += 3;
        Vector3 screenpttransformed = GameCamera.MainCamera.WorldToScreenPoint(sd);
        Vector2 screenpttransformed2 = GameCamera.MainCamera.WorldToViewportPoint(sd);
        Vector2 newscreenpttransformed2 = screenpttransformed2 - new Vector2(0.5f, 0.5f);
        // Adds a small horizontal push away from the screen centre, 20 × (viewport x − 0.5): +10
        // pixels at the right edge, −10 at the left. The vertical term is the screen scale
        // multiplied by (1 + zoom/2).
        Vector3 newoffset = new Vector3(20f * newscreenpttransformed2.x, UIManager.Instance.ScreenScalePercentage() * (1 + GameCamera.Instance.CurrentZoomPercentage / 2), 0);
        targetLocation = screenpttransformed + newoffset;

        // Truncating to whole numbers places the bar on whole pixels, with the int cast rounding
        // towards zero.
        var TargetX = (float)(int)targetLocation.x;
        var TargetY = (float)(int)targetLocation.y;
        var TargetZ = (float)(int)targetLocation.z;

        rectTransform.position = new Vector3(TargetX, TargetY, TargetZ);
        iProgressBar.fillAmount = fCurrentProgressTimer;
    }

    public void CleanUp()
    {
        // Only raises the flag; the bar is neither hidden nor destroyed here.
        cleanUpNow = true;
    }

}
