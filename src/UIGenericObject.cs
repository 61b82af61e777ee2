/*
 * Draws immediate-mode GUI bars for an entity's values. DrawBar draws one clamped value bar, and
 * DrawHealthBar draws health and shield side by side on one shared scale. Each bar has a grey
 * background box, a colored fill and, optionally, a "value / max" label. InitStyles builds the
 * styles once, each with a solid-color texture from MakeTex; it reads GUI.skin, which Unity allows
 * only during GUI calls such as OnGUI.
 */
using UnityEngine;

public class UIGenericObject : MonoBehaviour
{
    private GUIStyle _resourceStyle;
    private GUIStyle _backStyle;
    private GUIStyle _healthStyle;
    private GUIStyle _labelStyle;
    private GUIStyle _energyStyle;
    private GUIStyle _experienceStyle;
    private GUIStyle _shieldStyle;
    
    private BaseEntity _entity;

    private float _barWidth = 50f;
    /// <summary>
    /// Negative, so a number label starts 12 pixels inside the bar's right end.
    /// </summary>
    private float _barSpacing = -12f;
    private float _barheight = 2f;

    /// <summary>
    /// Evaluated once when the component is created, so later changes to the render type are not
    /// seen; LevelGameState.Instance must already exist then.
    /// </summary>
    private bool _drawnumbers = LevelGameState.Instance.UiRenderType == LevelGameState.UIRenderType.RT_All;

    private void DrawBar(Vector2 screenpos, float height, float width, float value, float maxValue,  Color color, GUIStyle style, GUIStyle backgroundStyle)
    {
        // The fill fraction is clamped to 0..1, so a value above its maximum still fills only the
        // full width.
        float _sizeMultiplier = Mathf.Clamp01(value / maxValue);

        GUI.color = Color.grey;
        GUI.backgroundColor = Color.grey;
        GUI.Box(new Rect(screenpos.x, screenpos.y, width, height), ".", backgroundStyle);

        GUI.color = color;
        GUI.backgroundColor = color;

        // The fill is drawn only when fraction × _barWidth (50) reaches 1, that is, at 2% or more.
        // For example, value 30 of 60 gives 0.5, so a fill half the given width.
        if(_sizeMultiplier * _barWidth >= 1)
        {
            GUI.Box(new Rect(screenpos.x, screenpos.y, _sizeMultiplier * width, height), string.Empty, style);
        }
        if(_drawnumbers)
            GUI.Label(new Rect(screenpos.x + width + _barSpacing, screenpos.y - 8f, 150f, 25f), value + " / " + maxValue);

    }

    private void DrawHealthBar(Vector2 screenpos, float height, float width, EntityHealthComponent ohealthcomp, Color healthcolor, Color shieldColor, GUIStyle Healthstyle, GUIStyle _shieldStyle, GUIStyle backgroundStyle)
    {
        // Health plus shield can exceed max health; the scale then grows so that both still fit in
        // the bar. For example, 80 health, 40 shield and max 100 give a scale of 120, a health
        // fill of 0.667 and a shield fill of 0.333.
        float _maxBarScale = Mathf.Max(ohealthcomp.GetHealth() + ohealthcomp.GetShieldValue(), ohealthcomp.GetMaxHealth());

        float _sizeMultiplierHealth = Mathf.Clamp01(ohealthcomp.GetHealth() /_maxBarScale);
        float _sizeMultiplierShield = Mathf.Clamp01(ohealthcomp.GetShieldValue() /_maxBarScale);

        GUI.color = Color.grey;
        GUI.backgroundColor = Color.grey;
        GUI.Box(new Rect(screenpos.x, screenpos.y, width, height), ".", backgroundStyle);

        GUI.color = healthcolor;
        GUI.backgroundColor = healthcolor;

        if (_sizeMultiplierHealth * _barWidth >= 1)
        {
            GUI.Box(new Rect(screenpos.x, screenpos.y, _sizeMultiplierHealth * width, height), string.Empty, _healthStyle);
        }

        GUI.color = shieldColor;
        GUI.backgroundColor = shieldColor;

        if (_sizeMultiplierShield * _barWidth >= 1)
        {
            // The shield fill starts where the health fill ends.
            GUI.Box(new Rect(screenpos.x + _sizeMultiplierHealth * width, screenpos.y, _sizeMultiplierShield * width, height), string.Empty, _shieldStyle);
        }

        if (_drawnumbers)
            GUI.Label(new Rect(screenpos.x + width + _barSpacing, screenpos.y - 8f, 150f, 25f), ohealthcomp.GetHealth() + " + " + ohealthcomp.GetShieldValue() + " / " + ohealthcomp.GetMaxHealth());

    }

    private void InitStyles()
    {
        if (_resourceStyle == null)
        {
            _resourceStyle = new GUIStyle(GUI.skin.box);
            _resourceStyle.normal.background = MakeTex(2, 2, new Color(1f, 0f, 0f, 1f));
        }
        if (_backStyle == null)
        {
            _backStyle = new GUIStyle(GUI.skin.box);
            _backStyle.normal.background = MakeTex(2, 2, new Color(0.0f, 0.0f, 0.0f, 1f));
        }
        if (_healthStyle == null)
        {
            _healthStyle = new GUIStyle(GUI.skin.box);
            _healthStyle.normal.background = MakeTex(2, 2, new Color(0.0f, 1f, 0.0f, 1f));
        }
        if(_labelStyle == null)
        {
            _labelStyle = new GUIStyle(GUI.skin.label);
            // With _barheight 2 this gives a font size of 1.
            _labelStyle.fontSize = (int)_barheight - 1;
        }
        if (_energyStyle == null)
        {
            _energyStyle = new GUIStyle(GUI.skin.box);
            _energyStyle.normal.background = MakeTex(2, 2, new Color(1f, 1f, 0f, 1f));
        }
        if (_experienceStyle == null)
        {
            _experienceStyle = new GUIStyle(GUI.skin.box);
            _experienceStyle.normal.background = MakeTex(2, 2, new Color(0f, 1f, 1f, 1f));
        }
        if (_shieldStyle == null)
        {
            _shieldStyle = new GUIStyle(GUI.skin.box);
            _shieldStyle.normal.background = MakeTex(2, 2, Color.cyan);
        }
    }
    /// <summary>
    /// Builds a texture of one solid color; a 2×2 texture has 4 pixels, all set to col.
    /// </summary>
    private Texture2D MakeTex(int width, int height, Color col)
    {
        Color[] pix = new Color[width * height];
        for (int i = 0; i < pix.Length; ++i)
        {
            pix[i] = col;
        }
        Texture2D result = new Texture2D(width, height);
        result.SetPixels(pix);
        result.Apply();
        return result;
    }

}
