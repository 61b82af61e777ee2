// Stand-in for UnityEngine.UI (Unity UI): layout components as setting holders (no layout is computed), CanvasScaler, GraphicRaycaster, Shadow/Outline.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>Base of the layout groups: children keep the positions they are given.</summary>
	public abstract class LayoutGroup : UIBehaviour
	{
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	/// <summary>Layout overrides of one element (unset values are -1), kept for readers; nothing is arranged.</summary>
	public class LayoutElement : UIBehaviour
	{
		/// <summary>No layout pass: nothing to calculate.</summary>
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
	}

	/// <summary>Scaling settings of a canvas (kept; nothing is scaled).</summary>
	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : UIBehaviour
	{
		[SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800, 600);
		public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }
	}

	/// <summary>Raycasts against graphics: with no layout there are no screen rectangles, so it hits nothing.</summary>
	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : BaseRaycaster
	{
		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
	}

	public abstract class BaseMeshEffect : UIBehaviour { }

	public class Shadow : BaseMeshEffect
	{
		[SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
		[SerializeField] Vector2 m_EffectDistance = new Vector2(1f, -1f);

		public Color effectColor { get => m_EffectColor; set => m_EffectColor = value; }
		/// <summary>Each axis clamped to ±600, as Unity's.</summary>
		public Vector2 effectDistance
		{
			get => m_EffectDistance;
			set => m_EffectDistance = new Vector2(Mathf.Clamp(value.x, -600f, 600f), Mathf.Clamp(value.y, -600f, 600f));
		}
	}

	public class Outline : Shadow { }
}
