// Stand-in for UnityEngine (Unity engine): RectTransform (anchors, pivot, size; no layout pass).

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public enum Axis { Horizontal = 0, Vertical = 1 }

		/// <summary>
		/// Unity exposes anchorMin and anchorMax; here no property sets them, so anchors stay
		/// centred.
		/// </summary>
		[SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		[SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		[SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);
		[SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		public RectTransform() { }

		RectTransform ParentRect => m_Parent as RectTransform;

		Vector2 AnchorReference()
		{
			var p = ParentRect;
			if (p == null) return Vector2.zero;
			Rect pr = p.rect;
			Vector2 anchor = new Vector2(Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
			return new Vector2(pr.x + pr.width * anchor.x, pr.y + pr.height * anchor.y);
		}
		public Vector2 pivot { get => m_Pivot; set { var ap = anchoredPosition; m_Pivot = value; anchoredPosition = ap; } }
		public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

		public Vector2 anchoredPosition
		{
			get { Vector2 r = AnchorReference(); return new Vector2(m_LocalPosition.x - r.x, m_LocalPosition.y - r.y); }
			set { Vector2 r = AnchorReference(); localPosition = new Vector3(r.x + value.x, r.y + value.y, m_LocalPosition.z); }
		}

		public Rect rect
		{
			get
			{
				Vector2 parentSize = Vector2.zero;
				var p = ParentRect;
				if (p != null) parentSize = p.rect.size;
				Vector2 size = m_SizeDelta + Vector2.Scale(m_AnchorMax - m_AnchorMin, parentSize);
				return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			int i = (int)axis;
			Vector2 parentSize = ParentRect != null ? ParentRect.rect.size : Vector2.zero;
			Vector2 sd = m_SizeDelta;
			sd[i] = size - parentSize[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
			m_SizeDelta = sd;
		}
	}
}
