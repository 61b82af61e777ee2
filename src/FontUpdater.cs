/*
 * Keeps UI text fonts in step with the current language. Static state holds one Font and one
 * TextMeshPro font asset per supported language, all loaded together from Resources on first need.
 * It also holds the interface pair chosen for the current language. ChangeFonts picks that pair
 * and stamps lastFontChange. Each instance compares that shared stamp with its own lastFontUpdate
 * every frame and reapplies the font to its Text or TextMeshProUGUI when it is stale. Separately,
 * an instance can draw a language-name label in that language's own font.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FontUpdater : MonoBehaviour
{
    /// <summary>
    /// Languages listed here never get the default-font overrides below, even while the default
    /// font is the interface font.
    /// </summary>
    public List<LanguageCode> overRideExceptionLanguageCodes = new List<LanguageCode>();

    public Font defaultFontOverride;

    public TMP_FontAsset defaultFontOverrideAsset;

    public bool disableFontUpdater;

    /// <summary>
    /// Keys must equal the label's text exactly. Text that matches no key gets the default font.
    /// </summary>
    public Dictionary<string, LanguageCode> languageChoices = new Dictionary<string, LanguageCode>
    {
        { "русский", LanguageCode.RU },
        { "Polski", LanguageCode.PL },
        { "Türk", LanguageCode.TR },
        { "한국어", LanguageCode.KR },
        { "中文", LanguageCode.CN },
        { "日本語", LanguageCode.JP }
    };

    public Text LanguageText;

    public bool ForceOwnLanguage;

    private static Font interfaceFont;

    private static TMP_FontAsset interfaceFontAsset;

    private static Font subtitleFont;

    /// <summary>
    /// Set after the sibling text components have been looked up once, so GetComponent runs only on
    /// the first SetFont.
    /// </summary>
    private bool cached;

    private Text text;

    private TextMeshProUGUI textMeshPro;

    private static Font defaultFont;

    private static TMP_FontAsset defaultFontAsset;

    private static Font koreanFont;

    private static TMP_FontAsset koreanFontAsset;

    private static Font japaneseFont;

    private static TMP_FontAsset japaneseFontAsset;

    private static Font russianFont;

    private static TMP_FontAsset russianFontAsset;

    private static Font chineseFont;

    private static TMP_FontAsset chineseFontAsset;

    private static Font polishFont;

    private static TMP_FontAsset polishFontAsset;

    private static Font turkishFont;

    private static TMP_FontAsset turkishFontAsset;

    /// <summary>
    /// Per-instance time of the last SetFont in unscaled time. It starts at 0, so any ChangeFonts
    /// call after startup marks a new instance as stale.
    /// </summary>
    private float lastFontUpdate;

    private static float lastFontChange;

    private LanguageCode _lastLanguageValue;

    public static void ChangeFonts()
    {
        // A null defaultFont means nothing has been loaded yet. If it stays null after loading,
        // every later call loads all the files again.
        if (defaultFont == null)
        {
            LoadFontFiles();
        }
        // lastFontChange moves only when the chosen font or asset actually differs, so repeated
        // calls for the same language do not make every instance reapply its font.
        if (interfaceFont != GetFontForCode(Language.CurrentLanguage()) || interfaceFontAsset != GetFontAssetForCode(Language.CurrentLanguage()))
        {
            lastFontChange = Time.unscaledTime;
            interfaceFont = GetFontForCode(Language.CurrentLanguage());
            interfaceFontAsset = GetFontAssetForCode(Language.CurrentLanguage());
        }
    }

    public static Font GetFontForCode(LanguageCode code)
    {
        if (defaultFont == null)
        {
            LoadFontFiles();
        }
        // Any code not listed here gets the default font.
        switch (code)
        {
            case LanguageCode.KR:
                return koreanFont;
            case LanguageCode.JP:
                return japaneseFont;
            case LanguageCode.CN:
                return chineseFont;
            case LanguageCode.RU:
                return russianFont;
            case LanguageCode.TR:
                return turkishFont;
            case LanguageCode.PL:
                return polishFont;
            default:
                return defaultFont;
        }
    }

    public static TMP_FontAsset GetFontAssetForCode(LanguageCode code)
    {
        if (defaultFont == null)
        {
            LoadFontFiles();
        }
        switch (code)
        {
            case LanguageCode.KR:
                return koreanFontAsset;
            case LanguageCode.JP:
                return japaneseFontAsset;
            case LanguageCode.CN:
                return chineseFontAsset;
            case LanguageCode.RU:
                return russianFontAsset;
            case LanguageCode.TR:
                return turkishFontAsset;
            case LanguageCode.PL:
                return polishFontAsset;
            default:
                return defaultFontAsset;
        }
    }

    private static void LoadFontFiles()
    {
        defaultFont = ResourceLoadHelper.Load<Font>("Fonts/Anton-Regular");
        defaultFontAsset = ResourceLoadHelper.Load<TMP_FontAsset>("Fonts/Anton-Regular-SDF");
        koreanFont = ResourceLoadHelper.Load<Font>("Fonts/NotoSansKR-Regular");
        koreanFontAsset = ResourceLoadHelper.Load<TMP_FontAsset>("Fonts/NotoSansKR-Regular SDF");
        japaneseFont = ResourceLoadHelper.Load<Font>("Fonts/NotoSansJP-Regular");
        japaneseFontAsset = ResourceLoadHelper.Load<TMP_FontAsset>("Fonts/NotoSansJP-Regular SDF");
        chineseFont = ResourceLoadHelper.Load<Font>("Fonts/NotoSansCJKsc-Regular");
        chineseFontAsset = ResourceLoadHelper.Load<TMP_FontAsset>("Fonts/NotoSansCJKsc-Regular SDF");
        russianFont = ResourceLoadHelper.Load<Font>("Fonts/FiraSansExtraCondensed-Light");
        russianFontAsset = ResourceLoadHelper.Load<TMP_FontAsset>("Fonts/FiraSansExtraCondensed-Light SDF");
        // Turkish and Polish share one Font but use separate TextMeshPro assets.
        turkishFont = ResourceLoadHelper.Load<Font>("Fonts/NotoSans");
        turkishFontAsset = ResourceLoadHelper.Load<TMP_FontAsset>("Fonts/NotoSans_SDF_TR");
        polishFont = ResourceLoadHelper.Load<Font>("Fonts/NotoSans");
        polishFontAsset = ResourceLoadHelper.Load<TMP_FontAsset>("Fonts/NotoSans_SDF_PL");
    }

    private void OnEnable()
    {
        // During the first second after startup, enabling applies no font. Update's timestamp
        // check applies it later, once ChangeFonts has run.
        if (Time.realtimeSinceStartup < 1f)
        {
            return;
        }
        ChangeFonts();
        SetFont();
    }

    private void Update()
    {
        if (lastFontUpdate < lastFontChange)
        {
            SetFont();
        }
        // This runs every frame, whether or not disableFontUpdater is set.
        ForceTextToOwnLanguage();
    }

    public void SetFont()
    {
        if (disableFontUpdater)
        {
            return;
        }
        // The stamp is taken before the component checks, so an object with neither text component
        // is not retried until the next font change.
        lastFontUpdate = Time.unscaledTime;
        if (!cached)
        {
            cached = true;
            text = GetComponent<Text>();
            textMeshPro = GetComponent<TextMeshProUGUI>();
        }
        // A Text component takes precedence, and TextMeshProUGUI is used only when there is no
        // Text.
        if (text != null)
        {
            // The override replaces the interface font only while the default font is active and
            // the current language is not an exception. With Korean selected, for example,
            // interfaceFont is the Korean font, so the override is ignored.
            if (interfaceFont == defaultFont && defaultFontOverride != null && !overRideExceptionLanguageCodes.Contains(Language.CurrentLanguage()))
            {
                text.font = defaultFontOverride;
            }
            else
            {
                text.font = interfaceFont;
            }
        }
        else if (textMeshPro != null)
        {
            if (interfaceFontAsset == defaultFontAsset && defaultFontOverrideAsset != null && !overRideExceptionLanguageCodes.Contains(Language.CurrentLanguage()))
            {
                textMeshPro.font = defaultFontOverrideAsset;
            }
            else
            {
                textMeshPro.font = interfaceFontAsset;
            }
        }
        else
        {
            Debug.Log("could not set font for " + base.gameObject.name);
        }
    }

    public void ForceTextToOwnLanguage()
    {
        if (!ForceOwnLanguage)
        {
            return;
        }
        if (LanguageText == null)
        {
            return;
        }
        // For unknown text, the label is reset to the default font only when that font has been
        // loaded.
        if (!languageChoices.ContainsKey(LanguageText.text))
        {
            if (defaultFont != null && (LanguageText.font == null || LanguageText.font != defaultFont))
            {
                LanguageText.font = defaultFont;
            }
            return;
        }
        LanguageCode lanugageCode = languageChoices[LanguageText.text];
        if (defaultFont == null)
        {
            LoadFontFiles();
        }
        // _lastLanguageValue starts at the enum's default value and is not reset when leaving the
        // dictionary, so the label's current font is compared as well before skipping.
        if (_lastLanguageValue == lanugageCode && LanguageText.font == GetFontForCode(lanugageCode))
        {
            return;
        }
        // This switch gives each language the same font that GetFontForCode would return for it.
        switch (lanugageCode)
        {
            case LanguageCode.KR:
                LanguageText.font = koreanFont;
                break;
            case LanguageCode.JP:
                LanguageText.font = japaneseFont;
                break;
            case LanguageCode.CN:
                LanguageText.font = chineseFont;
                break;
            case LanguageCode.RU:
                LanguageText.font = russianFont;
                break;
            case LanguageCode.TR:
                LanguageText.font = turkishFont;
                break;
            case LanguageCode.PL:
                LanguageText.font = polishFont;
                break;
            default:
                LanguageText.font = defaultFont;
                break;
        }
        // Remembered so that later frames skip the assignment while both the language and the
        // label's font stay unchanged.
        _lastLanguageValue = lanugageCode;
    }
}
