// Stand-in for UnityEngine.UI (Unity UI): layout components as setting holders (no layout is computed), LayoutRebuilder/LayoutUtility, CanvasScaler, GraphicRaycaster, Mask, Shadow/Outline.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
	{
		[SerializeField] protected RectOffset m_Padding = new RectOffset();
		[SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

		public RectOffset padding { get => m_Padding; set => m_Padding = value; }
		public TextAnchor childAlignment { get => m_ChildAlignment; set => m_ChildAlignment = value; }
		protected RectTransform rectTransform => transform as RectTransform;

		/// <summary>The active child RectTransforms that do not ignore layout.</summary>
		protected List<RectTransform> rectChildren
		{
			get
			{
				var list = new List<RectTransform>();
				for (int i = 0; i < transform.childCount; i++)
				{
					var rt = transform.GetChild(i) as RectTransform;
					if (rt == null || !rt.gameObject.activeInHierarchy) continue;
					var ignorer = rt.GetComponent<ILayoutIgnorer>();
					if (ignorer != null && ignorer.ignoreLayout) continue;
					list.Add(rt);
				}
				return list;
			}
		}

		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth => m_Padding.horizontal;
		public virtual float preferredWidth => m_Padding.horizontal;
		public virtual float flexibleWidth => -1f;
		public virtual float minHeight => m_Padding.vertical;
		public virtual float preferredHeight => m_Padding.vertical;
		public virtual float flexibleHeight => -1f;
		public virtual int layoutPriority => 0;
		public virtual void SetLayoutHorizontal() { }
		public virtual void SetLayoutVertical() { }
		protected void SetDirty() { }
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField] protected float m_Spacing;
		[SerializeField] protected bool m_ChildForceExpandWidth = true;
		[SerializeField] protected bool m_ChildForceExpandHeight = true;
		[SerializeField] protected bool m_ChildControlWidth = true;
		[SerializeField] protected bool m_ChildControlHeight = true;
		[SerializeField] protected bool m_ChildScaleWidth;
		[SerializeField] protected bool m_ChildScaleHeight;
		[SerializeField] protected bool m_ReverseArrangement;

		public float spacing { get => m_Spacing; set => m_Spacing = value; }
		public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set => m_ChildForceExpandWidth = value; }
		public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set => m_ChildForceExpandHeight = value; }
		public bool childControlWidth { get => m_ChildControlWidth; set => m_ChildControlWidth = value; }
		public bool childControlHeight { get => m_ChildControlHeight; set => m_ChildControlHeight = value; }
		public bool childScaleWidth { get => m_ChildScaleWidth; set => m_ChildScaleWidth = value; }
		public bool childScaleHeight { get => m_ChildScaleHeight; set => m_ChildScaleHeight = value; }
		public bool reverseArrangement { get => m_ReverseArrangement; set => m_ReverseArrangement = value; }
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { protected HorizontalLayoutGroup() { } }
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { protected VerticalLayoutGroup() { } }

	public class GridLayoutGroup : LayoutGroup
	{
		public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
		public enum Axis { Horizontal = 0, Vertical = 1 }
		public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

		[SerializeField] protected Corner m_StartCorner = Corner.UpperLeft;
		[SerializeField] protected Axis m_StartAxis = Axis.Horizontal;
		[SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
		[SerializeField] protected Vector2 m_Spacing = Vector2.zero;
		[SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
		[SerializeField] protected int m_ConstraintCount = 2;

		protected GridLayoutGroup() { }
		public Corner startCorner { get => m_StartCorner; set => m_StartCorner = value; }
		public Axis startAxis { get => m_StartAxis; set => m_StartAxis = value; }
		public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
		public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }
		public Constraint constraint { get => m_Constraint; set => m_Constraint = value; }
		public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = Mathf.Max(1, value); }
	}

	/// <summary>Layout overrides of one element (unset values are -1), kept for readers; nothing is arranged.</summary>
	public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
	{
		[SerializeField] bool m_IgnoreLayout;
		[SerializeField] float m_MinWidth = -1;
		[SerializeField] float m_MinHeight = -1;
		[SerializeField] float m_PreferredWidth = -1;
		[SerializeField] float m_PreferredHeight = -1;
		[SerializeField] float m_FlexibleWidth = -1;
		[SerializeField] float m_FlexibleHeight = -1;
		[SerializeField] int m_LayoutPriority = 1;

		protected LayoutElement() { }

		public virtual bool ignoreLayout { get => m_IgnoreLayout; set => m_IgnoreLayout = value; }
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth { get => m_MinWidth; set => m_MinWidth = value; }
		public virtual float minHeight { get => m_MinHeight; set => m_MinHeight = value; }
		public virtual float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
		public virtual float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
		public virtual float flexibleWidth { get => m_FlexibleWidth; set => m_FlexibleWidth = value; }
		public virtual float flexibleHeight { get => m_FlexibleHeight; set => m_FlexibleHeight = value; }
		public virtual int layoutPriority { get => m_LayoutPriority; set => m_LayoutPriority = value; }
	}

	public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
	{
		public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }
		[SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
		[SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;
		protected ContentSizeFitter() { }
		public FitMode horizontalFit { get => m_HorizontalFit; set => m_HorizontalFit = value; }
		public FitMode verticalFit { get => m_VerticalFit; set => m_VerticalFit = value; }
		public virtual void SetLayoutHorizontal() { }
		public virtual void SetLayoutVertical() { }
	}

	public class AspectRatioFitter : UIBehaviour, ILayoutSelfController
	{
		public enum AspectMode { None = 0, WidthControlsHeight = 1, HeightControlsWidth = 2, FitInParent = 3, EnvelopeParent = 4 }
		[SerializeField] AspectMode m_AspectMode = AspectMode.None;
		[SerializeField] float m_AspectRatio = 1;
		public AspectMode aspectMode { get => m_AspectMode; set => m_AspectMode = value; }
		public float aspectRatio { get => m_AspectRatio; set => m_AspectRatio = value; }
		public virtual void SetLayoutHorizontal() { }
		public virtual void SetLayoutVertical() { }
	}

	/// <summary>No layout is computed by the stand-in: rebuild requests are accepted and do nothing.</summary>
	public class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
		public static void MarkLayoutForRebuild(RectTransform rect) { }
	}

	/// <summary>Layout properties of an element: the highest-priority ILayoutElement's value (as Unity's), without computing layout.</summary>
	public static class LayoutUtility
	{
		public static float GetMinSize(RectTransform rect, int axis) => axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect);
		public static float GetPreferredSize(RectTransform rect, int axis) => axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);
		public static float GetFlexibleSize(RectTransform rect, int axis) => axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect);
		public static float GetMinWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.minWidth, 0);
		public static float GetPreferredWidth(RectTransform rect) => Mathf.Max(GetLayoutProperty(rect, e => e.minWidth, 0), GetLayoutProperty(rect, e => e.preferredWidth, 0));
		public static float GetFlexibleWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleWidth, 0);
		public static float GetMinHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.minHeight, 0);
		public static float GetPreferredHeight(RectTransform rect) => Mathf.Max(GetLayoutProperty(rect, e => e.minHeight, 0), GetLayoutProperty(rect, e => e.preferredHeight, 0));
		public static float GetFlexibleHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleHeight, 0);

		public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue) => GetLayoutProperty(rect, property, defaultValue, out _);
		public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue, out ILayoutElement source)
		{
			source = null;
			if (rect == null) return 0;
			float min = defaultValue;
			int maxPriority = int.MinValue;
			foreach (var c in rect.GetComponents<Component>())
			{
				if (!(c is ILayoutElement layoutComp)) continue;
				if (c is Behaviour b && !b.isActiveAndEnabled) continue;
				int priority = layoutComp.layoutPriority;
				if (priority < maxPriority) continue;
				float prop = property(layoutComp);
				if (prop < 0) continue;
				if (priority > maxPriority) { min = prop; maxPriority = priority; source = layoutComp; }
				else if (prop > min) { min = prop; source = layoutComp; }
			}
			return min;
		}
	}

	/// <summary>Scaling settings of a canvas; scaleFactor follows Screen size for ScaleWithScreenSize.</summary>
	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : UIBehaviour
	{
		public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }
		public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
		public enum Unit { Centimeters = 0, Millimeters = 1, Inches = 2, Points = 3, Picas = 4 }

		[SerializeField] ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
		[SerializeField] protected float m_ReferencePixelsPerUnit = 100;
		[SerializeField] protected float m_ScaleFactor = 1;
		[SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800, 600);
		[SerializeField] protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
		[SerializeField, Range(0, 1)] protected float m_MatchWidthOrHeight = 0;
		[SerializeField] protected Unit m_PhysicalUnit = Unit.Points;
		[SerializeField] protected float m_FallbackScreenDPI = 96;
		[SerializeField] protected float m_DefaultSpriteDPI = 96;
		[SerializeField] protected float m_DynamicPixelsPerUnit = 1;

		protected CanvasScaler() { }

		public ScaleMode uiScaleMode { get => m_UiScaleMode; set => m_UiScaleMode = value; }
		public float referencePixelsPerUnit { get => m_ReferencePixelsPerUnit; set => m_ReferencePixelsPerUnit = value; }
		public float scaleFactor { get => m_ScaleFactor; set => m_ScaleFactor = Mathf.Max(0.01f, value); }
		public Vector2 referenceResolution
		{
			get => m_ReferenceResolution;
			set
			{
				m_ReferenceResolution = value;
				if (m_ReferenceResolution.x > -1e-05f && m_ReferenceResolution.x < 1e-05f) m_ReferenceResolution.x = 1e-05f * Mathf.Sign(m_ReferenceResolution.x);
				if (m_ReferenceResolution.y > -1e-05f && m_ReferenceResolution.y < 1e-05f) m_ReferenceResolution.y = 1e-05f * Mathf.Sign(m_ReferenceResolution.y);
			}
		}
		public ScreenMatchMode screenMatchMode { get => m_ScreenMatchMode; set => m_ScreenMatchMode = value; }
		public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set => m_MatchWidthOrHeight = value; }
		public Unit physicalUnit { get => m_PhysicalUnit; set => m_PhysicalUnit = value; }
		public float fallbackScreenDPI { get => m_FallbackScreenDPI; set => m_FallbackScreenDPI = value; }
		public float defaultSpriteDPI { get => m_DefaultSpriteDPI; set => m_DefaultSpriteDPI = Mathf.Max(1, value); }
		public float dynamicPixelsPerUnit { get => m_DynamicPixelsPerUnit; set => m_DynamicPixelsPerUnit = value; }

		/// <summary>The factor the canvas would get for the current Screen size.</summary>
		public float ComputedScaleFactor
		{
			get
			{
				switch (m_UiScaleMode)
				{
					case ScaleMode.ScaleWithScreenSize:
						var screenSize = new Vector2(Screen.width, Screen.height);
						switch (m_ScreenMatchMode)
						{
							case ScreenMatchMode.MatchWidthOrHeight:
								float logWidth = Mathf.Log(screenSize.x / m_ReferenceResolution.x, 2);
								float logHeight = Mathf.Log(screenSize.y / m_ReferenceResolution.y, 2);
								return Mathf.Pow(2, Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight));
							case ScreenMatchMode.Expand:
								return Mathf.Min(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
							default:
								return Mathf.Max(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
						}
					case ScaleMode.ConstantPhysicalSize:
						return Screen.dpi / m_DefaultSpriteDPI;
					default:
						return m_ScaleFactor;
				}
			}
		}

		protected virtual void Update()
		{
			var canvas = GetComponent<Canvas>();
			if (canvas != null && canvas.isRootCanvas && canvas.renderMode != RenderMode.WorldSpace) canvas.scaleFactor = ComputedScaleFactor;
		}
	}

	/// <summary>Raycasts against graphics: with no layout there are no screen rectangles, so it hits nothing
	/// (tests point at UI objects through UnityStandIn.InputSim.SetPointerOver).</summary>
	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : BaseRaycaster
	{
		public enum BlockingObjects { None = 0, TwoD = 1, ThreeD = 2, All = 3 }

		[SerializeField] bool m_IgnoreReversedGraphics = true;
		[SerializeField] BlockingObjects m_BlockingObjects = BlockingObjects.None;
		[SerializeField] protected LayerMask m_BlockingMask = -1;

		protected GraphicRaycaster() { }

		public bool ignoreReversedGraphics { get => m_IgnoreReversedGraphics; set => m_IgnoreReversedGraphics = value; }
		public BlockingObjects blockingObjects { get => m_BlockingObjects; set => m_BlockingObjects = value; }
		public LayerMask blockingMask { get => m_BlockingMask; set => m_BlockingMask = value; }

		public override int sortOrderPriority
		{
			get
			{
				var canvas = GetComponent<Canvas>();
				return canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.sortingOrder : base.sortOrderPriority;
			}
		}
		public override int renderOrderPriority
		{
			get
			{
				var canvas = GetComponent<Canvas>();
				return canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.rootCanvas.renderOrder : base.renderOrderPriority;
			}
		}

		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }

		public override Camera eventCamera
		{
			get
			{
				var canvas = GetComponent<Canvas>();
				if (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay || (canvas.renderMode == RenderMode.ScreenSpaceCamera && canvas.worldCamera == null)) return null;
				return canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
			}
		}
	}

	public class Mask : UIBehaviour
	{
		[SerializeField] bool m_ShowMaskGraphic = true;
		public bool showMaskGraphic { get => m_ShowMaskGraphic; set => m_ShowMaskGraphic = value; }
		public Graphic graphic => GetComponent<Graphic>();
		public RectTransform rectTransform => transform as RectTransform;
		public virtual bool MaskEnabled() => IsActive() && graphic != null;
	}

	public class RectMask2D : UIBehaviour
	{
		public Vector4 padding { get; set; }
		public Vector2Int softness { get; set; }
		public RectTransform rectTransform => transform as RectTransform;
	}

	public abstract class BaseMeshEffect : UIBehaviour
	{
		Graphic m_Graphic;
		protected Graphic graphic => m_Graphic ??= GetComponent<Graphic>();
	}

	public class Shadow : BaseMeshEffect
	{
		[SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
		[SerializeField] Vector2 m_EffectDistance = new Vector2(1f, -1f);
		[SerializeField] bool m_UseGraphicAlpha = true;

		protected Shadow() { }
		public Color effectColor { get => m_EffectColor; set => m_EffectColor = value; }
		public Vector2 effectDistance
		{
			get => m_EffectDistance;
			set
			{
				const float kMaxEffectDistance = 600f;
				value.x = Mathf.Clamp(value.x, -kMaxEffectDistance, kMaxEffectDistance);
				value.y = Mathf.Clamp(value.y, -kMaxEffectDistance, kMaxEffectDistance);
				m_EffectDistance = value;
			}
		}
		public bool useGraphicAlpha { get => m_UseGraphicAlpha; set => m_UseGraphicAlpha = value; }
	}

	public class Outline : Shadow { protected Outline() { } }
	public class PositionAsUV1 : BaseMeshEffect { protected PositionAsUV1() { } }
}
