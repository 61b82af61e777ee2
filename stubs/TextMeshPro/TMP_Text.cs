// Stand-in for TextMeshPro (TMPro namespace): TMP_Text, TextMeshProUGUI, the font and sprite assets and the text enums - text state kept, nothing is meshed or drawn.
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

	/// <summary>Base of the TextMeshPro assets. These are art: Resources.Load gives a blank named placeholder when there is no file.</summary>
	public abstract class TMP_Asset : UnityEngine.Object
	{
		public Material material;
	}

	public class TMP_FontAsset : TMP_Asset
	{
		public TMP_FontAsset() { }
	}

	public class TMP_SpriteAsset : TMP_Asset
	{
		public TMP_SpriteAsset() { }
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
		[SerializeField] protected Color32 m_outlineColor = Color.black;
		[SerializeField] protected int m_maxVisibleCharacters = 99999;

		/// <summary>null reads back as "".</summary>
		public virtual string text
		{
			get => m_text;
			set => m_text = value ?? string.Empty;
		}
		public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
		public float fontSize { get => m_fontSize; set => m_fontSize = value; }
		public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
		public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
		public bool enableWordWrapping { get => m_enableWordWrapping; set => m_enableWordWrapping = value; }
		public bool richText { get => m_isRichText; set => m_isRichText = value; }
		public float lineSpacing { get => m_lineSpacing; set => m_lineSpacing = value; }
		public Color32 outlineColor { get => m_outlineColor; set => m_outlineColor = value; }
		public int maxVisibleCharacters { get => m_maxVisibleCharacters; set => m_maxVisibleCharacters = value; }

		/// <summary>The colour's alpha (as TMP's alpha property).</summary>
		public float alpha
		{
			get => color.a;
			set { var c = color; c.a = value; color = c; }
		}

		public void SetText(string sourceText) => text = sourceText;
		public void SetText(string sourceText, float arg0) => text = Format(sourceText, arg0);
		public void SetText(string sourceText, float arg0, float arg1) => text = Format(sourceText, arg0, arg1);
		public void SetText(string sourceText, float arg0, float arg1, float arg2) => text = Format(sourceText, arg0, arg1, arg2);
		public void SetText(StringBuilder sourceText) => text = sourceText?.ToString() ?? "";

		/// <summary>TMP's number placeholders: {n} (the number as written) and {n:d} (d decimals).</summary>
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
						string[] parts = source.Substring(i + 1, close - i - 1).Split(':');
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
		public virtual void ForceMeshUpdate() { }
	}

	/// <summary>TextMeshPro text on a UI canvas.</summary>
	public class TextMeshProUGUI : TMP_Text { }
}
