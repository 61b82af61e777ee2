// Stand-in for TextMeshPro (TMPro namespace): TMP_Text, TextMeshProUGUI, TextMeshPro, font and sprite assets and the text enums - text state kept, nothing is meshed or drawn.
using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public enum TextAlignmentOptions
	{
		TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264, TopFlush = 272, TopGeoAligned = 288,
		Left = 513, Center = 514, Right = 516, Justified = 520, Flush = 528, CenterGeoAligned = 544,
		BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032, BottomFlush = 1040, BottomGeoAligned = 1056,
		BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052, BaselineJustified = 2056, BaselineFlush = 2064, BaselineGeoAligned = 2080,
		MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100, MidlineJustified = 4104, MidlineFlush = 4112, MidlineGeoAligned = 4128,
		CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196, CaplineJustified = 8200, CaplineFlush = 8208, CaplineGeoAligned = 8224,
		Converted = 65535,
	}

	[Flags]
	public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }

	public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }

	/// <summary>Base of the TextMeshPro assets. These are art: Resources.Load gives a blank named placeholder when there is no file.</summary>
	public abstract class TMP_Asset : UnityEngine.Object
	{
		public int hashCode;
		public Material material;
		public int materialHashCode;
	}

	public class TMP_FontAsset : TMP_Asset
	{
		public TMP_FontAsset() { }
		public TMP_FontAsset fallbackFontAssets;
		public System.Collections.Generic.List<TMP_FontAsset> fallbackFontAssetTable = new System.Collections.Generic.List<TMP_FontAsset>();
		public Texture2D atlas;
		public bool HasCharacter(char character) => true;
		public bool HasCharacters(string text) => true;
	}

	public class TMP_SpriteAsset : TMP_Asset
	{
		public TMP_SpriteAsset() { }
		public Texture spriteSheet;
		public System.Collections.Generic.List<TMP_SpriteAsset> fallbackSpriteAssets = new System.Collections.Generic.List<TMP_SpriteAsset>();
	}

	/// <summary>Text and its settings. SetText with numbers fills TMP's "{0}" / "{0:2}" (2 decimals) placeholders.</summary>
	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField] protected string m_text = string.Empty;
		[SerializeField] protected TMP_FontAsset m_fontAsset;
		[SerializeField] protected float m_fontSize = 36f;
		[SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
		[SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
		[SerializeField] protected bool m_enableWordWrapping = true;
		[SerializeField] protected bool m_isRichText = true;
		[SerializeField] protected float m_lineSpacing;
		[SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
		[SerializeField] protected bool m_enableAutoSizing;
		[SerializeField] protected float m_fontSizeMin = 18f;
		[SerializeField] protected float m_fontSizeMax = 72f;
		[SerializeField] protected Color32 m_faceColor = Color.white;
		[SerializeField] protected Color32 m_outlineColor = Color.black;
		[SerializeField] protected float m_outlineWidth;
		[SerializeField] protected TMP_SpriteAsset m_spriteAsset;
		[SerializeField] protected int m_maxVisibleCharacters = 99999;
		[SerializeField] protected Vector4 m_margin;

		public virtual string text
		{
			get => m_text;
			set { if (m_text == value) return; m_text = value ?? string.Empty; havePropertiesChanged = true; SetVerticesDirty(); }
		}
		public TMP_FontAsset font { get => m_fontAsset; set { m_fontAsset = value; havePropertiesChanged = true; } }
		public virtual Material fontSharedMaterial { get => m_fontAsset != null ? m_fontAsset.material : null; set { } }
		public float fontSize { get => m_fontSize; set { m_fontSize = value; havePropertiesChanged = true; } }
		public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
		public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
		public bool enableWordWrapping { get => m_enableWordWrapping; set => m_enableWordWrapping = value; }
		public bool richText { get => m_isRichText; set => m_isRichText = value; }
		public float lineSpacing { get => m_lineSpacing; set => m_lineSpacing = value; }
		public TextOverflowModes overflowMode { get => m_overflowMode; set => m_overflowMode = value; }
		public bool enableAutoSizing { get => m_enableAutoSizing; set => m_enableAutoSizing = value; }
		public float fontSizeMin { get => m_fontSizeMin; set => m_fontSizeMin = value; }
		public float fontSizeMax { get => m_fontSizeMax; set => m_fontSizeMax = value; }
		public Color32 faceColor { get => m_faceColor; set => m_faceColor = value; }
		public Color32 outlineColor { get => m_outlineColor; set => m_outlineColor = value; }
		public float outlineWidth { get => m_outlineWidth; set => m_outlineWidth = value; }
		public TMP_SpriteAsset spriteAsset { get => m_spriteAsset; set => m_spriteAsset = value; }
		public int maxVisibleCharacters { get => m_maxVisibleCharacters; set => m_maxVisibleCharacters = value; }
		public Vector4 margin { get => m_margin; set => m_margin = value; }
		public bool havePropertiesChanged { get; set; }
		public bool isTextOverflowing => false;
		public bool parseCtrlCharacters { get; set; } = true;

		/// <summary>The colour's alpha (as TMP's alpha property).</summary>
		public float alpha
		{
			get => color.a;
			set { var c = color; c.a = value; color = c; }
		}

		public void SetText(string sourceText) => text = sourceText;
		public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;
		public void SetText(string sourceText, float arg0) => text = Format(sourceText, arg0, 0f, 0f, 0f, 0f, 0f, 0f, 0f);
		public void SetText(string sourceText, float arg0, float arg1) => text = Format(sourceText, arg0, arg1, 0f, 0f, 0f, 0f, 0f, 0f);
		public void SetText(string sourceText, float arg0, float arg1, float arg2) => text = Format(sourceText, arg0, arg1, arg2, 0f, 0f, 0f, 0f, 0f);
		public void SetText(string sourceText, float arg0, float arg1, float arg2, float arg3) => text = Format(sourceText, arg0, arg1, arg2, arg3, 0f, 0f, 0f, 0f);
		public void SetText(StringBuilder sourceText) => text = sourceText?.ToString() ?? "";
		public void SetText(char[] sourceText) => text = sourceText != null ? new string(sourceText) : "";
		public void SetText(char[] sourceText, int start, int length) => text = sourceText != null ? new string(sourceText, start, length) : "";
		public void SetCharArray(char[] sourceText) => SetText(sourceText);
		public void SetCharArray(char[] sourceText, int start, int length) => SetText(sourceText, start, length);

		/// <summary>TMP's number placeholders: {n} (integer part when whole, else as written) and {n:d} (d decimals).</summary>
		static string Format(string source, params float[] args)
		{
			if (string.IsNullOrEmpty(source)) return "";
			var sb = new StringBuilder(source.Length + 16);
			for (int i = 0; i < source.Length; i++)
			{
				char c = source[i];
				if (c == '{' && i + 2 < source.Length && char.IsDigit(source[i + 1]))
				{
					int close = source.IndexOf('}', i + 1);
					if (close > 0)
					{
						string inner = source.Substring(i + 1, close - i - 1);
						string[] parts = inner.Split(':');
						if (int.TryParse(parts[0], out int index) && index >= 0 && index < args.Length)
						{
							float v = args[index];
							if (parts.Length > 1 && int.TryParse(parts[1], out int decimals))
								sb.Append(v.ToString("F" + Mathf.Clamp(decimals, 0, 9), CultureInfo.InvariantCulture));
							else
								sb.Append(v.ToString(CultureInfo.InvariantCulture));
							i = close;
							continue;
						}
					}
				}
				sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>Stand-in: no mesh is generated.</summary>
		public virtual void ForceMeshUpdate() { havePropertiesChanged = false; }
		public virtual void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing = false) { havePropertiesChanged = false; }
		public virtual void UpdateMeshPadding() { }
		public string GetParsedText() => m_isRichText ? TextMetrics.StripTags(m_text) : m_text;

		public float preferredWidth => TextMetrics.Width(m_text, m_fontSize, m_isRichText);
		public float preferredHeight => TextMetrics.Lines(m_text) * m_fontSize * 1.2f;
		public float renderedWidth => preferredWidth;
		public float renderedHeight => preferredHeight;
		public Vector2 GetPreferredValues() => new Vector2(preferredWidth, preferredHeight);
		public Vector2 GetPreferredValues(string text) => new Vector2(TextMetrics.Width(text, m_fontSize, m_isRichText), TextMetrics.Lines(text) * m_fontSize * 1.2f);
		public Vector2 GetPreferredValues(float width, float height) => GetPreferredValues();
		public Vector2 GetRenderedValues() => GetPreferredValues();
	}

	/// <summary>TextMeshPro text on a UI canvas.</summary>
	public class TextMeshProUGUI : TMP_Text
	{
		public override Material materialForRendering => fontSharedMaterial != null ? fontSharedMaterial : base.materialForRendering;
	}

	/// <summary>TextMeshPro text in the world (mesh renderer).</summary>
	[RequireComponent(typeof(MeshRenderer))]
	public class TextMeshPro : TMP_Text
	{
		public Renderer renderer => GetComponent<Renderer>();
		public int sortingOrder { get => renderer != null ? renderer.sortingOrder : 0; set { if (renderer != null) renderer.sortingOrder = value; } }
	}
}
