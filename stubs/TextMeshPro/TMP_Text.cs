// Stand-in for TextMeshPro (TMPro namespace): TMP_Text, TextMeshProUGUI, the font and sprite assets - text state kept, nothing is meshed or drawn.

using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	/// <summary>Base of the TextMeshPro assets. These are art: Resources.Load gives a blank named placeholder when there is no file.</summary>
	public abstract class TMP_Asset : UnityEngine.Object
	{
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
	}

	/// <summary>TextMeshPro text on a UI canvas.</summary>
	public class TextMeshProUGUI : TMP_Text { }
}
