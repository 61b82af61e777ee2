/*
 * Floating damage, critical-damage and healing numbers drawn on the UI, kept in a static pool of
 * reusable label objects. GetFreeDamageLabel hands out an inactive pooled label or instantiates a
 * new one, and the caller then calls Init to set its text, colours and world anchor. Each frame,
 * Update projects the anchor to the screen, drifts, shrinks and fades the label, and deactivates
 * it when its lifetime runs out, which returns it to the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DamageLabel : MonoBehaviour
{
    public float lifeTimer { get; private set; }
    /// <summary>
    /// Shared by all labels. An inactive entry is free for reuse, and an entry whose object has
    /// been destroyed is pruned while searching.
    /// </summary>
    private static List<DamageLabel> _pool = new List<DamageLabel>();
    private Text text;
    private Outline outline;
    private float startLifeTime;
    private Vector3 startScale;
    private Vector3 moveDelta;
    private Vector3 worldPosition;
    private static GameObject LabelPrefab;
    /// <summary>
    /// Half-width, in world units, of the random sideways jitter applied to the anchor.
    /// </summary>
    private float horizontalOffsetMargin = 0.5f;

    public enum Type
    {
        Damage,
        CritDamage,
        Healing
    }

    public void Init(Type type, string message, GameObject holder)
    {
        text = GetComponent<Text>();
        // Alpha is restored because a reused label was faded towards zero at the end of its
        // previous life.
        text.canvasRenderer.SetAlpha(1f);
        text.text = message;
        outline = GetComponent<Outline>();

        if (holder != null)
            worldPosition = holder.transform.position + new Vector3(UnityEngine.Random.Range(-horizontalOffsetMargin, horizontalOffsetMargin), 0f, 0f);

        moveDelta = Vector3.zero;
        lifeTimer = Data.UISettings.damageLabelLifeTime;
        startLifeTime = lifeTimer;
        // GetFreeDamageLabel has just set the scale to 0.6, so startScale is normally (0.6, 0.6,
        // 1).
        startScale = text.rectTransform.localScale;

        switch (type)
        {
            case Type.Damage:
                {
                    text.color = Data.UISettings.damageLabelColor;
                    outline.effectColor = Data.UISettings.damageLabelOutlineColor;
                    break;
                }
            case Type.CritDamage:
                {
                    text.color = Data.UISettings.critDamageLabelColor;
                    outline.effectColor = Data.UISettings.critDamageLabelOutlineColor;
                    break;
                }
            case Type.Healing:
                {
                    text.color = Data.UISettings.healingLabelColor;
                    outline.effectColor = Data.UISettings.healingLabelOutlineColor;
                    break;
                }
        }

        Vector3 screenTransformed = GameCamera.MainCamera.WorldToScreenPoint(worldPosition);
        // Raises the label above its anchor by 60 pixels, scaled by screen size and zoom. For
        // example, a scale of 1 and a zoom of 0.5 give 60 × 1.25 = 75 pixels.
        Vector3 offset = new Vector3(0, 60 * UIManager.Instance.ScreenScalePercentage() * (1 + GameCamera.Instance.CurrentZoomPercentage / 2), 0);
        Vector3 pos = screenTransformed + offset;

        text.rectTransform.position = pos;
    }

    private void Update()
    {
        // If the UI manager or camera is gone, the label is simply deactivated without drawing.
        if (UIManager.Instance == null || GameCamera.Instance == null)
        {
            moveDelta = Vector3.zero;
            gameObject.SetActive(false);
            return;
        }

        // The position is recomputed each frame so the label stays over its world point while the
        // camera moves.
        Vector3 screenTransformed = GameCamera.MainCamera.WorldToScreenPoint(worldPosition);
        Vector3 offset = new Vector3(0, 60 * UIManager.Instance.ScreenScalePercentage() * (1 + GameCamera.Instance.CurrentZoomPercentage / 2), 0);
        Vector3 setPos = screenTransformed + offset; ;

        if (lifeTimer > 0 && UIManager.Instance != null && GameCamera.Instance != null)
        {
            lifeTimer -= Time.deltaTime;

            // During the last 0.1 s alpha equals ten times the remaining time. For example, 0.05 s
            // left gives alpha 0.5.
            if (lifeTimer < 0.1f)
            {
                Color col = text.canvasRenderer.GetColor();
                col.a = lifeTimer * 10f;
                text.canvasRenderer.SetColor(col);
            }

            // The scale factor runs from 1 down to 0.75 as the timer drains. At half the lifetime
            // it is 0.875, so a 0.6 start scale becomes 0.525.
            text.rectTransform.localScale = startScale * Mathf.Lerp(0.75f, 1, (lifeTimer / startLifeTime));

            moveDelta += Data.UISettings.damageLabelTranslationDirection * Time.deltaTime * Data.UISettings.damageLabelTranslationSpeed;
            text.rectTransform.position = setPos + moveDelta;
        }
        else
        {
            // Resetting the timer and offset here leaves the label ready for its next use.
            // Deactivating it is what marks it free in the pool.
            text.rectTransform.position = setPos;
            lifeTimer = Data.UISettings.damageLabelLifeTime;
            moveDelta = Vector3.zero;
            gameObject.SetActive(false);
        }
    }

    public static DamageLabel GetFreeDamageLabel()
    {
        if (!LabelPrefab)
        {
            LabelPrefab = (GameObject)Resources.Load("Prefabs/UI/DamageLabel");
        }

        for (int i = 0; i < _pool.Count; i++)
        {
            DamageLabel l = _pool[i];

            // Unity's equality check treats destroyed objects as null. Decrementing i after the
            // removal keeps the next entry from being skipped.
            if (l == null)
            {
                _pool.RemoveAt(i); i--;
            }
            else if (!l.gameObject.activeSelf)
            {
                // The reused label gets the same starting scale as a fresh one.
                l.transform.localScale = new Vector3(0.6f, 0.6f, 1);
                l.gameObject.SetActive(true);
                return l;
            }
        }

        // New labels are parented under the UI's damage-label root and added to the pool active.
        DamageLabel dl = (DamageLabel)Instantiate(LabelPrefab, UIManager.Instance.DamageLabelsRoot).GetComponent(typeof(DamageLabel));
        dl.transform.localScale = new Vector3(0.6f, 0.6f, 1);

        RectTransformExtensions.SetLeftTopPosition(dl.GetComponent<RectTransform>(), GameCamera.MainCamera.WorldToScreenPoint(dl.transform.position));
        _pool.Add(dl);
        return dl;
    }
}
