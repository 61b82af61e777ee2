// Stand-in for UnityEngine.UI (Unity UI): Slider, Scrollbar and ScrollRect - values clamped and stepped, value events raised; no layout or dragging geometry.
using System;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	/// <summary>A value between minValue and maxValue (rounded when wholeNumbers); setting value raises onValueChanged.</summary>
	public class Slider : Selectable
	{
		public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }

		[Serializable]
		public class SliderEvent : UnityEvent<float> { }
		[SerializeField] Direction m_Direction = Direction.LeftToRight;
		[SerializeField] float m_MinValue = 0f;
		[SerializeField] float m_MaxValue = 1f;
		[SerializeField] bool m_WholeNumbers;
		[SerializeField] protected float m_Value;
		[SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

		protected Slider() { }
		public Direction direction { get => m_Direction; set => m_Direction = value; }
		public float minValue { get => m_MinValue; set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value); } }
		public float maxValue { get => m_MaxValue; set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value); } }
		public bool wholeNumbers { get => m_WholeNumbers; set { if (m_WholeNumbers == value) return; m_WholeNumbers = value; Set(m_Value); } }
		public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

		public virtual float value
		{
			get => wholeNumbers ? Mathf.Round(m_Value) : m_Value;
			set => Set(value);
		}

		float stepSize => wholeNumbers ? 1f : (maxValue - minValue) * 0.1f;

		float ClampValue(float input)
		{
			float newValue = Mathf.Clamp(input, minValue, maxValue);
			if (wholeNumbers) newValue = Mathf.Round(newValue);
			return newValue;
		}

		protected virtual void Set(float input, bool sendCallback = true)
		{
			float newValue = ClampValue(input);
			if (m_Value == newValue) return;
			m_Value = newValue;
			if (sendCallback) m_OnValueChanged.Invoke(newValue);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			Set(m_Value, false);
		}

		bool reverseValue => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
		bool horizontal => m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft;

		/// <summary>Arrow keys step the value along the slider's axis (a tenth of the range, or 1 for whole numbers).</summary>
		public override void OnMove(AxisEventData eventData)
		{
			if (!IsActive() || !IsInteractable())
			{
				base.OnMove(eventData);
				return;
			}
			switch (eventData.moveDir)
			{
				case MoveDirection.Left:
					if (horizontal && FindSelectableOnLeft() == null) Set(reverseValue ? value + stepSize : value - stepSize);
					else base.OnMove(eventData);
					break;
				case MoveDirection.Right:
					if (horizontal && FindSelectableOnRight() == null) Set(reverseValue ? value - stepSize : value + stepSize);
					else base.OnMove(eventData);
					break;
				case MoveDirection.Up:
					if (!horizontal && FindSelectableOnUp() == null) Set(reverseValue ? value - stepSize : value + stepSize);
					else base.OnMove(eventData);
					break;
				case MoveDirection.Down:
					if (!horizontal && FindSelectableOnDown() == null) Set(reverseValue ? value + stepSize : value - stepSize);
					else base.OnMove(eventData);
					break;
			}
		}

		public override Selectable FindSelectableOnLeft() => navigation.mode == Navigation.Mode.Automatic && horizontal ? null : base.FindSelectableOnLeft();
		public override Selectable FindSelectableOnRight() => navigation.mode == Navigation.Mode.Automatic && horizontal ? null : base.FindSelectableOnRight();
		public override Selectable FindSelectableOnUp() => navigation.mode == Navigation.Mode.Automatic && !horizontal ? null : base.FindSelectableOnUp();
		public override Selectable FindSelectableOnDown() => navigation.mode == Navigation.Mode.Automatic && !horizontal ? null : base.FindSelectableOnDown();
	}

	/// <summary>A 0..1 value (snapped to numberOfSteps when above 1) with a handle size; setting value raises onValueChanged.</summary>
	public class Scrollbar : Selectable
	{
		public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }

		[Serializable]
		public class ScrollEvent : UnityEvent<float> { }
		[SerializeField] Direction m_Direction = Direction.LeftToRight;
		[SerializeField, Range(0f, 1f)] float m_Value;
		[SerializeField, Range(0f, 1f)] float m_Size = 0.2f;
		[SerializeField, Range(0, 11)] int m_NumberOfSteps = 0;
		[SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();

		protected Scrollbar() { }
		public float size { get => m_Size; set => m_Size = Mathf.Clamp01(value); }
		public ScrollEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

		public float value
		{
			get
			{
				float val = m_Value;
				if (m_NumberOfSteps > 1) val = Mathf.Round(val * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
				return val;
			}
			set => Set(value);
		}

		public virtual void SetValueWithoutNotify(float input) => Set(input, false);

		void Set(float input, bool sendCallback = true)
		{
			float currentValue = m_Value;
			m_Value = Mathf.Clamp01(input);
			if (currentValue == value) return;
			if (sendCallback) m_OnValueChanged.Invoke(value);
		}

		float stepSize => m_NumberOfSteps > 1 ? 1f / (m_NumberOfSteps - 1) : 0.1f;
		bool axisIsVertical => m_Direction == Direction.BottomToTop || m_Direction == Direction.TopToBottom;
		bool reverseValue => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;

		public override void OnMove(AxisEventData eventData)
		{
			if (!IsActive() || !IsInteractable()) { base.OnMove(eventData); return; }
			switch (eventData.moveDir)
			{
				case MoveDirection.Left:
					if (!axisIsVertical && FindSelectableOnLeft() == null) Set(Mathf.Clamp01(reverseValue ? value + stepSize : value - stepSize));
					else base.OnMove(eventData);
					break;
				case MoveDirection.Right:
					if (!axisIsVertical && FindSelectableOnRight() == null) Set(Mathf.Clamp01(reverseValue ? value - stepSize : value + stepSize));
					else base.OnMove(eventData);
					break;
				case MoveDirection.Up:
					if (axisIsVertical && FindSelectableOnUp() == null) Set(Mathf.Clamp01(reverseValue ? value - stepSize : value + stepSize));
					else base.OnMove(eventData);
					break;
				case MoveDirection.Down:
					if (axisIsVertical && FindSelectableOnDown() == null) Set(Mathf.Clamp01(reverseValue ? value + stepSize : value - stepSize));
					else base.OnMove(eventData);
					break;
			}
		}
	}

	/// <summary>Scroll state as normalized positions (0..1; 1 = top for vertical). Setting them, the scroll wheel or the
	/// linked scrollbars raise onValueChanged. There is no layout, so content is not moved.</summary>
	public class ScrollRect : UIBehaviour, IScrollHandler
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] RectTransform m_Content;
		[SerializeField] bool m_Horizontal = true;
		[SerializeField] bool m_Vertical = true;
		[SerializeField] float m_ScrollSensitivity = 1.0f;
		[SerializeField] Scrollbar m_HorizontalScrollbar;
		[SerializeField] Scrollbar m_VerticalScrollbar;
		[SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		Vector2 m_Normalized = new Vector2(0f, 1f);

		protected ScrollRect() { }

		public RectTransform content { get => m_Content; set => m_Content = value; }
		public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
		public bool vertical { get => m_Vertical; set => m_Vertical = value; }
		public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

		public Vector2 normalizedPosition
		{
			get => m_Normalized;
			set => SetNormalized(new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y)));
		}
		public float horizontalNormalizedPosition { get => m_Normalized.x; set => SetNormalizedPosition(value, 0); }
		public float verticalNormalizedPosition { get => m_Normalized.y; set => SetNormalizedPosition(value, 1); }

		void SetHorizontalNormalizedPosition(float value) => SetNormalizedPosition(value, 0);
		void SetVerticalNormalizedPosition(float value) => SetNormalizedPosition(value, 1);

		protected virtual void SetNormalizedPosition(float value, int axis)
		{
			var n = m_Normalized;
			n[axis] = Mathf.Clamp01(value);
			SetNormalized(n);
		}

		void SetNormalized(Vector2 n)
		{
			if (n == m_Normalized) return;
			m_Normalized = n;
			SyncScrollbars();
			// Here the event fires at once inside the setter; Unity raises onValueChanged from
			// LateUpdate, after it sees that the content has moved.
			m_OnValueChanged.Invoke(m_Normalized);
		}

		void SyncScrollbars()
		{
			if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.SetValueWithoutNotify(m_Normalized.x);
			if (m_VerticalScrollbar != null) m_VerticalScrollbar.SetValueWithoutNotify(m_Normalized.y);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.onValueChanged.AddListener(SetHorizontalNormalizedPosition);
			if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
		}

		protected override void OnDisable()
		{
			if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
			if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
			base.OnDisable();
		}

		public override bool IsActive() => base.IsActive() && m_Content != null;

		/// <summary>A wheel step moves a tenth of the range (times scrollSensitivity); up scrolls toward the top.</summary>
		public virtual void OnScroll(PointerEventData data)
		{
			if (!IsActive()) return;
			Vector2 delta = data.scrollDelta;
			delta.y *= -1;
			if (vertical && !horizontal)
			{
				if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x;
				delta.x = 0;
			}
			if (horizontal && !vertical)
			{
				if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y;
				delta.y = 0;
			}
			var n = m_Normalized;
			// Here a wheel step adds a tenth of the normalized range per unit of delta, times
			// scrollSensitivity. Unity instead shifts the content's anchored position by delta
			// times scrollSensitivity, so its step depends on the content size.
			if (horizontal) n.x = Mathf.Clamp01(n.x + delta.x * m_ScrollSensitivity * 0.1f);
			if (vertical) n.y = Mathf.Clamp01(n.y - delta.y * m_ScrollSensitivity * 0.1f);
			SetNormalized(n);
		}
	}
}
