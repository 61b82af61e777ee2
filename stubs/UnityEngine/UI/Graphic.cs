// Stand-in for UnityEngine.UI (Unity UI): Graphic, MaskableGraphic, Image, RawImage, Text and the canvas/layout interfaces - state kept, nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

	public interface ICanvasElement
	{
		void Rebuild(CanvasUpdate executing);
		Transform transform { get; }
		void LayoutComplete();
		void GraphicUpdateComplete();
		bool IsDestroyed();
	}

	public interface IMaskable { void RecalculateMasking(); }
	public interface IClippable
	{
		GameObject gameObject { get; }
		void RecalculateClipping();
		RectTransform rectTransform { get; }
		void Cull(Rect clipRect, bool validRect);
		void SetClipRect(Rect value, bool validRect);
	}
	public interface IMaterialModifier { Material GetModifiedMaterial(Material baseMaterial); }

	/// <summary>A UI element's colour, material and raycast flag. Cross-fades tween the CanvasRenderer's colour over frame time.</summary>
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour, ICanvasElement
	{
		static Material s_DefaultUI;
		protected static Material s_WhiteTexture;

		[SerializeField] protected Material m_Material;
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;
		[SerializeField] Vector4 m_RaycastPadding;

		CanvasRenderer m_CanvasRenderer;
		Coroutine m_Tween;

		public static Material defaultGraphicMaterial => s_DefaultUI ??= Canvas.GetDefaultCanvasMaterial();

		public virtual Color color { get => m_Color; set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
		public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
		public Vector4 raycastPadding { get => m_RaycastPadding; set => m_RaycastPadding = value; }
		public int depth => -1;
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
		public virtual Material defaultMaterial => defaultGraphicMaterial;
		public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set { if (m_Material == value) return; m_Material = value; SetMaterialDirty(); } }
		public virtual Material materialForRendering => material;
		public virtual Texture mainTexture => null;

		public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
		public virtual void SetLayoutDirty() { }
		public virtual void SetVerticesDirty() { }
		public virtual void SetMaterialDirty() { }
		public virtual void Rebuild(CanvasUpdate update) { }
		public virtual void LayoutComplete() { }
		public virtual void GraphicUpdateComplete() { }
		public virtual void SetNativeSize() { }
		public virtual bool Raycast(Vector2 sp, Camera eventCamera) => isActiveAndEnabled && raycastTarget;
		public Vector2 PixelAdjustPoint(Vector2 point) => point;
		public Rect GetPixelAdjustedRect() => rectTransform != null ? rectTransform.rect : new Rect();
		public void RegisterDirtyLayoutCallback(UnityAction action) { }
		public void UnregisterDirtyLayoutCallback(UnityAction action) { }
		public void RegisterDirtyVerticesCallback(UnityAction action) { }
		public void UnregisterDirtyVerticesCallback(UnityAction action) { }
		public void RegisterDirtyMaterialCallback(UnityAction action) { }
		public void UnregisterDirtyMaterialCallback(UnityAction action) { }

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
		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
		{
			if (canvasRenderer == null || (!useRGB && !useAlpha)) return;
			Color from = canvasRenderer.GetColor();
			if (from.Equals(targetColor)) { StopTween(); return; }
			Color to = new Color(useRGB ? targetColor.r : from.r, useRGB ? targetColor.g : from.g, useRGB ? targetColor.b : from.b, useAlpha ? targetColor.a : from.a);
			StopTween();
			if (duration <= 0f || !isActiveAndEnabled)
			{
				canvasRenderer.SetColor(to);
				return;
			}
			m_Tween = StartCoroutine(Fade(from, to, duration, ignoreTimeScale));
		}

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

	public abstract class MaskableGraphic : Graphic, IClippable, IMaskable, IMaterialModifier
	{
		[Serializable] public class CullStateChangedEvent : UnityEvent<bool> { }

		[SerializeField] bool m_Maskable = true;
		[SerializeField] CullStateChangedEvent m_OnCullStateChanged = new CullStateChangedEvent();

		public bool maskable { get => m_Maskable; set => m_Maskable = value; }
		public bool isMaskingGraphic { get; set; }
		public CullStateChangedEvent onCullStateChanged { get => m_OnCullStateChanged; set => m_OnCullStateChanged = value; }
		public virtual Material GetModifiedMaterial(Material baseMaterial) => baseMaterial;
		public virtual void Cull(Rect clipRect, bool validRect) { }
		public virtual void SetClipRect(Rect clipRect, bool validRect) { }
		public virtual void SetClipSoftness(Vector2 clipSoftness) { }
		public virtual void RecalculateClipping() { }
		public virtual void RecalculateMasking() { }
	}

	public interface ILayoutElement
	{
		void CalculateLayoutInputHorizontal();
		void CalculateLayoutInputVertical();
		float minWidth { get; }
		float preferredWidth { get; }
		float flexibleWidth { get; }
		float minHeight { get; }
		float preferredHeight { get; }
		float flexibleHeight { get; }
		int layoutPriority { get; }
	}
	public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
	public interface ILayoutGroup : ILayoutController { }
	public interface ILayoutSelfController : ILayoutController { }
	public interface ILayoutIgnorer { bool ignoreLayout { get; } }

	public class Image : MaskableGraphic, ILayoutElement, ICanvasRaycastFilter
	{
		public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
		public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }
		public enum OriginHorizontal { Left = 0, Right = 1 }
		public enum OriginVertical { Bottom = 0, Top = 1 }
		public enum Origin90 { BottomLeft = 0, TopLeft = 1, TopRight = 2, BottomRight = 3 }
		public enum Origin180 { Bottom = 0, Left = 1, Top = 2, Right = 3 }
		public enum Origin360 { Bottom = 0, Right = 1, Top = 2, Left = 3 }

		[SerializeField] Sprite m_Sprite;
		[SerializeField] Type m_Type = Type.Simple;
		[SerializeField] bool m_PreserveAspect;
		[SerializeField] bool m_FillCenter = true;
		[SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
		[SerializeField, Range(0, 1)] float m_FillAmount = 1f;
		[SerializeField] bool m_FillClockwise = true;
		[SerializeField] int m_FillOrigin;
		[SerializeField] bool m_UseSpriteMesh;
		[SerializeField] float m_PixelsPerUnitMultiplier = 1f;
		Sprite m_OverrideSprite;

		public Sprite sprite { get => m_Sprite; set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
		public Sprite overrideSprite { get => activeSprite; set => m_OverrideSprite = value; }
		Sprite activeSprite => m_OverrideSprite != null ? m_OverrideSprite : sprite;
		public Type type { get => m_Type; set => m_Type = value; }
		public bool preserveAspect { get => m_PreserveAspect; set => m_PreserveAspect = value; }
		public bool fillCenter { get => m_FillCenter; set => m_FillCenter = value; }
		public FillMethod fillMethod { get => m_FillMethod; set { m_FillMethod = value; m_FillOrigin = 0; } }
		public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
		public bool fillClockwise { get => m_FillClockwise; set => m_FillClockwise = value; }
		public int fillOrigin { get => m_FillOrigin; set => m_FillOrigin = value; }
		public bool useSpriteMesh { get => m_UseSpriteMesh; set => m_UseSpriteMesh = value; }
		public float pixelsPerUnitMultiplier { get => m_PixelsPerUnitMultiplier; set => m_PixelsPerUnitMultiplier = Mathf.Max(0.01f, value); }
		public float alphaHitTestMinimumThreshold { get; set; }
		public bool hasBorder => activeSprite != null && activeSprite.border.sqrMagnitude > 0f;
		public float pixelsPerUnit => activeSprite != null ? activeSprite.pixelsPerUnit / 100f : 1f;
		public override Texture mainTexture => activeSprite != null ? activeSprite.texture : null;

		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth => 0f;
		public virtual float preferredWidth => activeSprite != null ? activeSprite.rect.width / pixelsPerUnit : 0f;
		public virtual float flexibleWidth => -1f;
		public virtual float minHeight => 0f;
		public virtual float preferredHeight => activeSprite != null ? activeSprite.rect.height / pixelsPerUnit : 0f;
		public virtual float flexibleHeight => -1f;
		public virtual int layoutPriority => 0;
		public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) => true;

		public override void SetNativeSize()
		{
			if (activeSprite == null || rectTransform == null) return;
			rectTransform.anchorMax = rectTransform.anchorMin;
			rectTransform.sizeDelta = new Vector2(preferredWidth, preferredHeight);
		}
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;
		[SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

		public Texture texture { get => m_Texture; set { if (m_Texture == value) return; m_Texture = value; SetMaterialDirty(); } }
		public Rect uvRect { get => m_UVRect; set => m_UVRect = value; }
		public override Texture mainTexture => m_Texture;

		public override void SetNativeSize()
		{
			if (m_Texture == null || rectTransform == null) return;
			rectTransform.anchorMax = rectTransform.anchorMin;
			rectTransform.sizeDelta = new Vector2(m_Texture.width * uvRect.width, m_Texture.height * uvRect.height);
		}
	}

	[Serializable]
	public class FontData
	{
		[SerializeField] Font m_Font;
		[SerializeField] int m_FontSize = 14;
		[SerializeField] FontStyle m_FontStyle;
		[SerializeField] bool m_BestFit;
		[SerializeField] int m_MinSize = 10;
		[SerializeField] int m_MaxSize = 40;
		[SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
		[SerializeField] bool m_AlignByGeometry;
		[SerializeField] bool m_RichText = true;
		[SerializeField] HorizontalWrapMode m_HorizontalOverflow;
		[SerializeField] VerticalWrapMode m_VerticalOverflow;
		[SerializeField] float m_LineSpacing = 1f;

		public static FontData defaultFontData => new FontData();
		public Font font { get => m_Font; set => m_Font = value; }
		public int fontSize { get => m_FontSize; set => m_FontSize = value; }
		public FontStyle fontStyle { get => m_FontStyle; set => m_FontStyle = value; }
		public bool bestFit { get => m_BestFit; set => m_BestFit = value; }
		public int minSize { get => m_MinSize; set => m_MinSize = value; }
		public int maxSize { get => m_MaxSize; set => m_MaxSize = value; }
		public TextAnchor alignment { get => m_Alignment; set => m_Alignment = value; }
		public bool alignByGeometry { get => m_AlignByGeometry; set => m_AlignByGeometry = value; }
		public bool richText { get => m_RichText; set => m_RichText = value; }
		public HorizontalWrapMode horizontalOverflow { get => m_HorizontalOverflow; set => m_HorizontalOverflow = value; }
		public VerticalWrapMode verticalOverflow { get => m_VerticalOverflow; set => m_VerticalOverflow = value; }
		public float lineSpacing { get => m_LineSpacing; set => m_LineSpacing = value; }
	}

	/// <summary>A text label: the string and font settings. Preferred sizes are estimates (half an em per character).</summary>
	public class Text : MaskableGraphic, ILayoutElement
	{
		[SerializeField] FontData m_FontData = FontData.defaultFontData;
		[SerializeField] protected string m_Text = string.Empty;

		public virtual string text
		{
			get => m_Text;
			set
			{
				if (string.IsNullOrEmpty(value)) { if (string.IsNullOrEmpty(m_Text)) return; m_Text = ""; SetVerticesDirty(); }
				else if (m_Text != value) { m_Text = value; SetVerticesDirty(); SetLayoutDirty(); }
			}
		}
		public Font font { get => m_FontData.font; set => m_FontData.font = value; }
		public int fontSize { get => m_FontData.fontSize; set => m_FontData.fontSize = value; }
		public FontStyle fontStyle { get => m_FontData.fontStyle; set => m_FontData.fontStyle = value; }
		public TextAnchor alignment { get => m_FontData.alignment; set => m_FontData.alignment = value; }
		public bool alignByGeometry { get => m_FontData.alignByGeometry; set => m_FontData.alignByGeometry = value; }
		public bool supportRichText { get => m_FontData.richText; set => m_FontData.richText = value; }
		public bool resizeTextForBestFit { get => m_FontData.bestFit; set => m_FontData.bestFit = value; }
		public int resizeTextMinSize { get => m_FontData.minSize; set => m_FontData.minSize = value; }
		public int resizeTextMaxSize { get => m_FontData.maxSize; set => m_FontData.maxSize = value; }
		public HorizontalWrapMode horizontalOverflow { get => m_FontData.horizontalOverflow; set => m_FontData.horizontalOverflow = value; }
		public VerticalWrapMode verticalOverflow { get => m_FontData.verticalOverflow; set => m_FontData.verticalOverflow = value; }
		public float lineSpacing { get => m_FontData.lineSpacing; set => m_FontData.lineSpacing = value; }
		public float pixelsPerUnit => 1f;
		public override Texture mainTexture => null;

		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth => 0f;
		public virtual float preferredWidth => TextMetrics.Width(m_Text, fontSize, supportRichText);
		public virtual float flexibleWidth => -1f;
		public virtual float minHeight => 0f;
		public virtual float preferredHeight => TextMetrics.Lines(m_Text) * fontSize * 1.15f * lineSpacing;
		public virtual float flexibleHeight => -1f;
		public virtual int layoutPriority => 0;
		public void FontTextureChanged() { }
	}

	/// <summary>Plain text-size estimates (no font rasteriser): half an em per visible character.</summary>
	internal static class TextMetrics
	{
		internal static string StripTags(string s)
		{
			if (string.IsNullOrEmpty(s) || s.IndexOf('<') < 0) return s ?? "";
			var sb = new System.Text.StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '<')
				{
					int close = s.IndexOf('>', i + 1);
					if (close > i) { i = close; continue; }
				}
				sb.Append(s[i]);
			}
			return sb.ToString();
		}

		internal static float Width(string text, float fontSize, bool richText)
		{
			string t = richText ? StripTags(text) : (text ?? "");
			int longest = 0;
			foreach (var line in t.Split('\n')) longest = Math.Max(longest, line.Length);
			return longest * fontSize * 0.5f;
		}

		internal static int Lines(string text) => string.IsNullOrEmpty(text) ? 1 : text.Split('\n').Length;
	}
}
