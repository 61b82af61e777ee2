// Stand-in for UnityEngine.UI (Unity UI): Graphic, MaskableGraphic, Image, RawImage and Text - state kept, nothing is drawn.
using System;
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>A UI element's colour, material and raycast flag. Cross-fades tween the CanvasRenderer's colour over frame time.</summary>
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		static Material s_DefaultUI;

		[SerializeField] protected Material m_Material;
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;

		[NonSerialized] CanvasRenderer m_CanvasRenderer;
		[NonSerialized] Coroutine m_Tween;

		public static Material defaultGraphicMaterial => s_DefaultUI ??= new Material { name = "Default UI Material" };

		public virtual Color color { get => m_Color; set => m_Color = value; }
		public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
		public RectTransform rectTransform => transform as RectTransform;
		public Canvas canvas => GetComponentInParent<Canvas>();
		public CanvasRenderer canvasRenderer
		{
			get
			{
				if (m_CanvasRenderer == null)
				{
					m_CanvasRenderer = GetComponent<CanvasRenderer>();
					if (m_CanvasRenderer == null) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
				}
				return m_CanvasRenderer;
			}
		}
		public virtual Material material { get => m_Material != null ? m_Material : defaultGraphicMaterial; set => m_Material = value; }
		public virtual Texture mainTexture => null;

		protected override void OnEnable()
		{
			base.OnEnable();
			_ = canvasRenderer;
		}

		protected override void OnDisable()
		{
			m_Tween = null;
			base.OnDisable();
		}

		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
		/// <summary>Tweens the CanvasRenderer colour to targetColor over duration seconds (at once when inactive or duration is 0).</summary>
		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
		{
			if (canvasRenderer == null || (!useRGB && !useAlpha)) return;
			Color from = canvasRenderer.GetColor();
			Color to = new Color(useRGB ? targetColor.r : from.r, useRGB ? targetColor.g : from.g, useRGB ? targetColor.b : from.b, useAlpha ? targetColor.a : from.a);
			StopTween();
			if (from.Equals(to)) return;
			if (duration <= 0f || !isActiveAndEnabled)
			{
				canvasRenderer.SetColor(to);
				return;
			}
			m_Tween = StartCoroutine(Fade(from, to, duration, ignoreTimeScale));
		}

		/// <summary>Tweens the CanvasRenderer alpha.</summary>
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			var c = canvasRenderer.GetColor();
			CrossFadeColor(new Color(c.r, c.g, c.b, alpha), duration, ignoreTimeScale, true, false);
		}

		void StopTween()
		{
			if (m_Tween != null) { StopCoroutine(m_Tween); m_Tween = null; }
		}

		IEnumerator Fade(Color from, Color to, float duration, bool ignoreTimeScale)
		{
			float elapsed = 0f;
			while (elapsed < duration)
			{
				elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
				canvasRenderer.SetColor(Color.Lerp(from, to, Mathf.Clamp01(elapsed / duration)));
				if (elapsed < duration) yield return null;
			}
			canvasRenderer.SetColor(to);
			m_Tween = null;
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
		[SerializeField] bool m_Maskable = true;
		public bool maskable { get => m_Maskable; set => m_Maskable = value; }
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
		public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }

		[SerializeField] Sprite m_Sprite;
		[SerializeField] Type m_Type = Type.Simple;
		[SerializeField] bool m_PreserveAspect;
		[SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
		[SerializeField, Range(0, 1)] float m_FillAmount = 1f;
		[SerializeField] bool m_FillClockwise = true;
		[SerializeField] int m_FillOrigin;
		Sprite m_OverrideSprite;

		public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
		/// <summary>A sprite shown instead of sprite (selectable sprite swaps); reads back the active sprite.</summary>
		public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; set => m_OverrideSprite = value; }
		public Type type { get => m_Type; set => m_Type = value; }
		public bool preserveAspect { get => m_PreserveAspect; set => m_PreserveAspect = value; }
		public FillMethod fillMethod { get => m_FillMethod; set { m_FillMethod = value; m_FillOrigin = 0; } }
		/// <summary>0..1 (clamped).</summary>
		public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
		public bool fillClockwise { get => m_FillClockwise; set => m_FillClockwise = value; }
		public int fillOrigin { get => m_FillOrigin; set => m_FillOrigin = value; }
		public override Texture mainTexture => overrideSprite != null ? overrideSprite.texture : null;
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;
		[SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

		public Texture texture { get => m_Texture; set => m_Texture = value; }
		public Rect uvRect { get => m_UVRect; set => m_UVRect = value; }
		public override Texture mainTexture => m_Texture;
	}

	[Serializable]
	public class FontData
	{
		[SerializeField] Font m_Font;
		[SerializeField] int m_FontSize = 14;
		[SerializeField] FontStyle m_FontStyle;
		[SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
		[SerializeField] bool m_RichText = true;
		[SerializeField] float m_LineSpacing = 1f;

		public static FontData defaultFontData => new FontData();
		public Font font { get => m_Font; set => m_Font = value; }
		public int fontSize { get => m_FontSize; set => m_FontSize = value; }
		public FontStyle fontStyle { get => m_FontStyle; set => m_FontStyle = value; }
		public TextAnchor alignment { get => m_Alignment; set => m_Alignment = value; }
		public bool richText { get => m_RichText; set => m_RichText = value; }
		public float lineSpacing { get => m_LineSpacing; set => m_LineSpacing = value; }
	}

	/// <summary>A text label: the string and its font settings.</summary>
	public class Text : MaskableGraphic
	{
		[SerializeField] FontData m_FontData = FontData.defaultFontData;
		[SerializeField] protected string m_Text = string.Empty;

		/// <summary>null reads back as "".</summary>
		public virtual string text
		{
			get => m_Text;
			set => m_Text = value ?? string.Empty;
		}
		public Font font { get => m_FontData.font; set => m_FontData.font = value; }
		public int fontSize { get => m_FontData.fontSize; set => m_FontData.fontSize = value; }
		public FontStyle fontStyle { get => m_FontData.fontStyle; set => m_FontData.fontStyle = value; }
		public TextAnchor alignment { get => m_FontData.alignment; set => m_FontData.alignment = value; }
		public bool supportRichText { get => m_FontData.richText; set => m_FontData.richText = value; }
		public float lineSpacing { get => m_FontData.lineSpacing; set => m_FontData.lineSpacing = value; }
	}
}
