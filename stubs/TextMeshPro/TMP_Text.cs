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
		Top = 258, Left = 513, Center = 514, Right = 516, Bottom = 1026, Converted = 65535
	}

	[Flags]
	public enum FontStyles { Normal = 0, Highlight = 512 }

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
		[SerializeField] protected float m_lineSpacing;
		[SerializeField] protected Color32 m_outlineColor = Color.black;

		/// <summary>null reads back as "".</summary>
		public virtual string text
		{
			get => m_text;
			set => m_text = value ?? string.Empty;
		}
		public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
		public float lineSpacing { get => m_lineSpacing; set => m_lineSpacing = value; }
		public Color32 outlineColor { get => m_outlineColor; set => m_outlineColor = value; }

		/// <summary>The colour's alpha (as TMP's alpha property).</summary>
		public float alpha
		{
			get => color.a;
			set { var c = color; c.a = value; color = c; }
		}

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
	}

	/// <summary>TextMeshPro text on a UI canvas.</summary>
	public class TextMeshProUGUI : TMP_Text { }
}
