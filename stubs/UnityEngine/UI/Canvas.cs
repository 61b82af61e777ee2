// Stand-in for UnityEngine (Unity UI core): Canvas, CanvasGroup, CanvasRenderer, RenderMode and RectTransformUtility - state and plain geometry, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }
	[Flags] public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }

	public sealed class Canvas : Behaviour
	{
		public delegate void WillRenderCanvases();
		public static event WillRenderCanvases willRenderCanvases;
		public static event WillRenderCanvases preWillRenderCanvases;

		public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
		public Camera worldCamera { get; set; }
		public float planeDistance { get; set; } = 100f;
		public int sortingOrder { get; set; }
		public int sortingLayerID { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public bool overrideSorting { get; set; }
		public bool pixelPerfect { get; set; }
		public float scaleFactor { get; set; } = 1f;
		public float referencePixelsPerUnit { get; set; } = 100f;
		public int targetDisplay { get; set; }
		public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
		public int renderOrder => 0;
		public bool isRootCanvas
		{
			get
			{
				var p = transform != null ? transform.parent : null;
				return p == null || p.GetComponentInParent<Canvas>() == null;
			}
		}
		public Canvas rootCanvas
		{
			get
			{
				Canvas root = this;
				for (var t = transform != null ? transform.parent : null; t != null; t = t.parent)
				{
					var c = t.GetComponent<Canvas>();
					if (c != null) root = c;
				}
				return root;
			}
		}
		public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);

		/// <summary>Stand-in: there is no layout or mesh to update; the canvas callbacks still run.</summary>
		public static void ForceUpdateCanvases()
		{
			preWillRenderCanvases?.Invoke();
			willRenderCanvases?.Invoke();
		}
		public static Material GetDefaultCanvasMaterial() => new Material { name = "Default UI Material" };
	}

	public interface ICanvasRaycastFilter
	{
		bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
	}

	/// <summary>Alpha and interactivity for a UI subtree: Selectables read interactable from their groups.</summary>
	public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
	{
		[SerializeField] float m_Alpha = 1f;
		[SerializeField] bool m_Interactable = true;
		[SerializeField] bool m_BlocksRaycasts = true;
		[SerializeField] bool m_IgnoreParentGroups;

		public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
		public bool interactable { get => m_Interactable; set => m_Interactable = value; }
		public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
		public bool ignoreParentGroups { get => m_IgnoreParentGroups; set => m_IgnoreParentGroups = value; }
		public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => blocksRaycasts;
	}

	/// <summary>The per-graphic draw state: colour, alpha, cull.</summary>
	public sealed class CanvasRenderer : Component
	{
		Color m_Color = Color.white;
		Material m_Material;
		Texture m_Texture;

		public bool cull { get; set; }
		public bool cullTransparentMesh { get; set; }
		public bool hasMoved => false;
		public int absoluteDepth => 0;
		public int materialCount { get; set; } = 1;
		public bool hasPopInstruction { get; set; }

		public void SetColor(Color color) => m_Color = color;
		public Color GetColor() => m_Color;
		public void SetAlpha(float alpha) => m_Color.a = alpha;
		public float GetAlpha() => m_Color.a;
		public float GetInheritedAlpha()
		{
			float a = m_Color.a;
			for (var t = transform; t != null; t = t.parent)
			{
				var g = t.GetComponent<CanvasGroup>();
				if (g != null && g.enabled) { a *= g.alpha; if (g.ignoreParentGroups) break; }
			}
			return a;
		}
		public void SetMaterial(Material material, int index) => m_Material = material;
		public void SetMaterial(Material material, Texture texture) { m_Material = material; m_Texture = texture; }
		public Material GetMaterial() => m_Material;
		public Material GetMaterial(int index) => m_Material;
		public void SetTexture(Texture texture) => m_Texture = texture;
		public void Clear() { }
		public void SetMesh(Mesh mesh) { }
	}

	/// <summary>Screen/rectangle conversions with the Camera stand-in's projection (an overlay canvas uses screen pixels as world units).</summary>
	public static class RectTransformUtility
	{
		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = Vector2.zero;
			if (rect == null) return false;
			if (cam == null)
			{
				var plane0 = new Plane(rect.rotation * Vector3.back, rect.position);
				var ray0 = new Ray(new Vector3(screenPoint.x, screenPoint.y, -1000f), Vector3.forward);
				if (!plane0.Raycast(ray0, out float d0))
				{
					worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
					return true;
				}
				worldPoint = ray0.GetPoint(d0);
				return true;
			}
			var ray = cam.ScreenPointToRay(screenPoint);
			var plane = new Plane(rect.rotation * Vector3.back, rect.position);
			if (!plane.Raycast(ray, out float dist)) return false;
			worldPoint = ray.GetPoint(dist);
			return true;
		}

		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			if (ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world))
			{
				Vector3 l = rect.InverseTransformPoint(world);
				localPoint = new Vector2(l.x, l.y);
				return true;
			}
			return false;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local)) return false;
			return rect.rect.Contains(local);
		}

		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
			Vector3 s = cam.WorldToScreenPoint(worldPoint);
			return new Vector2(s.x, s.y);
		}

		public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
		{
			if (cam != null) return cam.ScreenPointToRay(screenPos);
			return new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward);
		}

		public static Vector2 PixelAdjustPoint(Vector2 point, Transform elementTransform, Canvas canvas) => point;
		public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas) => rectTransform.rect;

		public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
		{
			var rt = child as RectTransform;
			if (rt == null) return new Bounds(Vector3.zero, Vector3.zero);
			var corners = new Vector3[4];
			rt.GetWorldCorners(corners);
			var b = new Bounds(root.InverseTransformPoint(corners[0]), Vector3.zero);
			for (int i = 1; i < 4; i++) b.Encapsulate(root.InverseTransformPoint(corners[i]));
			return b;
		}
		public static Bounds CalculateRelativeRectTransformBounds(Transform trans) => CalculateRelativeRectTransformBounds(trans, trans);

		public static void FlipLayoutOnAxis(RectTransform rect, int axis, bool keepPositioning, bool recursive) { }
		public static void FlipLayoutAxes(RectTransform rect, bool keepPositioning, bool recursive) { }
	}
}
