// Stand-in for UnityEngine (Unity UI core): Canvas, CanvasGroup, CanvasRenderer, RenderMode and RectTransformUtility - state and plain geometry, nothing is drawn.
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
	}

	/// <summary>Alpha and interactivity for a UI subtree: Selectables read interactable from their groups.</summary>
	public sealed class CanvasGroup : Behaviour
	{
		[SerializeField] float m_Alpha = 1f;
		[SerializeField] bool m_Interactable = true;
		[SerializeField] bool m_IgnoreParentGroups;

		/// <summary>0..1 (clamped).</summary>
		public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
		public bool interactable { get => m_Interactable; set => m_Interactable = value; }
		public bool ignoreParentGroups { get => m_IgnoreParentGroups; set => m_IgnoreParentGroups = value; }
	}

	/// <summary>The per-graphic draw state: colour and alpha.</summary>
	public sealed class CanvasRenderer : Component
	{
		Color m_Color = Color.white;

		public void SetColor(Color color) => m_Color = color;
		public Color GetColor() => m_Color;
		public void SetAlpha(float alpha) => m_Color.a = alpha;
	}

	/// <summary>Screen/rectangle conversions with the Camera stand-in's projection (an overlay canvas, cam null, uses screen pixels as world units).</summary>
	public static class RectTransformUtility
	{
		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = Vector3.zero;
			if (rect == null) return false;
			Ray ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, -1000f), Vector3.forward);
			var plane = new Plane(rect.rotation * Vector3.back, rect.position);
			if (!plane.Raycast(ray, out float dist))
			{
				if (cam != null) return false;
				worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
				return true;
			}
			worldPoint = ray.GetPoint(dist);
			return true;
		}

		/// <summary>The screen point in the rectangle's local space (its plane hit by the camera ray).</summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world)) return false;
			Vector3 l = rect.InverseTransformPoint(world);
			localPoint = new Vector2(l.x, l.y);
			return true;
		}
	}
}
