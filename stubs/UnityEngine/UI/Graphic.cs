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
		[SerializeField] Color m_Color = Color.white;

		[NonSerialized] CanvasRenderer m_CanvasRenderer;
		[NonSerialized] Coroutine m_Tween;

		public virtual Color color { get => m_Color; set => m_Color = value; }
		public RectTransform rectTransform => transform as RectTransform;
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
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple = 0 }

		[SerializeField] Sprite m_Sprite;
		[SerializeField] Type m_Type = Type.Simple;
		[SerializeField, Range(0, 1)] float m_FillAmount = 1f;
		Sprite m_OverrideSprite;

		public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
		/// <summary>A sprite shown instead of sprite (selectable sprite swaps); reads back the active sprite.</summary>
		public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; set => m_OverrideSprite = value; }
		public Type type { get => m_Type; set => m_Type = value; }
		/// <summary>0..1 (clamped).</summary>
		public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;

		public Texture texture { get => m_Texture; set => m_Texture = value; }
	}

	[Serializable]
	public class FontData
	{
		[SerializeField] Font m_Font;

		public static FontData defaultFontData => new FontData();
		public Font font { get => m_Font; set => m_Font = value; }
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
	}
}
