// Stand-in for UnityEngine.UI (Unity UI): layout components as setting holders (no layout is computed), LayoutRebuilder, CanvasScaler, GraphicRaycaster, Shadow/Outline.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>Base of the layout groups: holds its settings; children keep the positions they are given.</summary>
	public abstract class LayoutGroup : UIBehaviour
	{
		[SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
		public TextAnchor childAlignment { get => m_ChildAlignment; set => m_ChildAlignment = value; }
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField] protected float m_Spacing;
		public float spacing { get => m_Spacing; set => m_Spacing = value; }
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	/// <summary>Layout overrides of one element (unset values are -1), kept for readers; nothing is arranged.</summary>
	public class LayoutElement : UIBehaviour
	{
		[SerializeField] bool m_IgnoreLayout;
		[SerializeField] float m_MinWidth = -1;
		[SerializeField] float m_MinHeight = -1;
		[SerializeField] float m_PreferredWidth = -1;
		[SerializeField] float m_PreferredHeight = -1;

		public virtual bool ignoreLayout { get => m_IgnoreLayout; set => m_IgnoreLayout = value; }
		public virtual float minWidth { get => m_MinWidth; set => m_MinWidth = value; }
		public virtual float minHeight { get => m_MinHeight; set => m_MinHeight = value; }
		public virtual float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
		public virtual float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
		/// <summary>No layout pass: nothing to calculate.</summary>
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
	}

	/// <summary>No layout is computed by the stand-in: rebuild requests are accepted and do nothing.</summary>
	public class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
		public static void MarkLayoutForRebuild(RectTransform rect) { }
	}

	/// <summary>Scaling settings of a canvas (kept; nothing is scaled).</summary>
	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : UIBehaviour
	{
		public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }
		public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

		[SerializeField] ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
		[SerializeField] protected float m_ScaleFactor = 1;
		[SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800, 600);
		[SerializeField] protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
		[SerializeField, Range(0, 1)] protected float m_MatchWidthOrHeight = 0;

		public ScaleMode uiScaleMode { get => m_UiScaleMode; set => m_UiScaleMode = value; }
		public float scaleFactor { get => m_ScaleFactor; set => m_ScaleFactor = Mathf.Max(0.01f, value); }
		public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }
		public ScreenMatchMode screenMatchMode { get => m_ScreenMatchMode; set => m_ScreenMatchMode = value; }
		public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set => m_MatchWidthOrHeight = value; }
	}

	/// <summary>Raycasts against graphics: with no layout there are no screen rectangles, so it hits nothing
	/// (tests point at UI objects through UnityStandIn.InputSim.SetPointerOver).</summary>
	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : BaseRaycaster
	{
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

	public abstract class BaseMeshEffect : UIBehaviour { }

	public class Shadow : BaseMeshEffect
	{
		[SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
		[SerializeField] Vector2 m_EffectDistance = new Vector2(1f, -1f);
		[SerializeField] bool m_UseGraphicAlpha = true;

		public Color effectColor { get => m_EffectColor; set => m_EffectColor = value; }
		/// <summary>Each axis clamped to ±600, as Unity's.</summary>
		public Vector2 effectDistance
		{
			get => m_EffectDistance;
			set => m_EffectDistance = new Vector2(Mathf.Clamp(value.x, -600f, 600f), Mathf.Clamp(value.y, -600f, 600f));
		}
		public bool useGraphicAlpha { get => m_UseGraphicAlpha; set => m_UseGraphicAlpha = value; }
	}

	public class Outline : Shadow { }
}
