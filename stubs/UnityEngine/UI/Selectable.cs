// Stand-in for UnityEngine.UI (Unity UI): Selectable (interactable, navigation, selection and pointer state, colour/sprite transitions), Navigation, ColorBlock, SpriteState and Button.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	[Serializable]
	public struct Navigation : IEquatable<Navigation>
	{
		[Flags]
		public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

		[SerializeField] Mode m_Mode;
		[SerializeField] bool m_WrapAround;
		[SerializeField] Selectable m_SelectOnUp;
		[SerializeField] Selectable m_SelectOnDown;
		[SerializeField] Selectable m_SelectOnLeft;
		[SerializeField] Selectable m_SelectOnRight;

		public Mode mode { get => m_Mode; set => m_Mode = value; }
		public bool wrapAround { get => m_WrapAround; set => m_WrapAround = value; }
		public Selectable selectOnUp { get => m_SelectOnUp; set => m_SelectOnUp = value; }
		public Selectable selectOnDown { get => m_SelectOnDown; set => m_SelectOnDown = value; }
		public Selectable selectOnLeft { get => m_SelectOnLeft; set => m_SelectOnLeft = value; }
		public Selectable selectOnRight { get => m_SelectOnRight; set => m_SelectOnRight = value; }

		public static Navigation defaultNavigation => new Navigation { m_Mode = Mode.Automatic, m_WrapAround = false };

		public bool Equals(Navigation other) => mode == other.mode && selectOnUp == other.selectOnUp && selectOnDown == other.selectOnDown && selectOnLeft == other.selectOnLeft && selectOnRight == other.selectOnRight;
		public override bool Equals(object obj) => obj is Navigation n && Equals(n);
		public override int GetHashCode() => (int)mode;
	}

	[Serializable]
	public struct ColorBlock : IEquatable<ColorBlock>
	{
		[SerializeField] Color m_NormalColor;
		[SerializeField] Color m_HighlightedColor;
		[SerializeField] Color m_PressedColor;
		[SerializeField] Color m_SelectedColor;
		[SerializeField] Color m_DisabledColor;
		[SerializeField, Range(1, 5)] float m_ColorMultiplier;
		[SerializeField] float m_FadeDuration;

		public Color normalColor { get => m_NormalColor; set => m_NormalColor = value; }
		public Color highlightedColor { get => m_HighlightedColor; set => m_HighlightedColor = value; }
		public Color pressedColor { get => m_PressedColor; set => m_PressedColor = value; }
		public Color selectedColor { get => m_SelectedColor; set => m_SelectedColor = value; }
		public Color disabledColor { get => m_DisabledColor; set => m_DisabledColor = value; }
		public float colorMultiplier { get => m_ColorMultiplier; set => m_ColorMultiplier = value; }
		public float fadeDuration { get => m_FadeDuration; set => m_FadeDuration = value; }

		public static ColorBlock defaultColorBlock => new ColorBlock
		{
			m_NormalColor = new Color32(255, 255, 255, 255),
			m_HighlightedColor = new Color32(245, 245, 245, 255),
			m_PressedColor = new Color32(200, 200, 200, 255),
			m_SelectedColor = new Color32(245, 245, 245, 255),
			m_DisabledColor = new Color32(200, 200, 200, 128),
			m_ColorMultiplier = 1f,
			m_FadeDuration = 0.1f,
		};

		public bool Equals(ColorBlock other) => normalColor == other.normalColor && highlightedColor == other.highlightedColor && pressedColor == other.pressedColor && selectedColor == other.selectedColor && disabledColor == other.disabledColor && colorMultiplier == other.colorMultiplier && fadeDuration == other.fadeDuration;
		public override bool Equals(object obj) => obj is ColorBlock c && Equals(c);
		public override int GetHashCode() => normalColor.GetHashCode();
	}

	[Serializable]
	public struct SpriteState : IEquatable<SpriteState>
	{
		[SerializeField] Sprite m_HighlightedSprite;
		[SerializeField] Sprite m_PressedSprite;
		[SerializeField] Sprite m_SelectedSprite;
		[SerializeField] Sprite m_DisabledSprite;

		public Sprite highlightedSprite { get => m_HighlightedSprite; set => m_HighlightedSprite = value; }
		public Sprite pressedSprite { get => m_PressedSprite; set => m_PressedSprite = value; }
		public Sprite selectedSprite { get => m_SelectedSprite; set => m_SelectedSprite = value; }
		public Sprite disabledSprite { get => m_DisabledSprite; set => m_DisabledSprite = value; }

		public bool Equals(SpriteState other) => highlightedSprite == other.highlightedSprite && pressedSprite == other.pressedSprite && selectedSprite == other.selectedSprite && disabledSprite == other.disabledSprite;
		public override bool Equals(object obj) => obj is SpriteState s && Equals(s);
		public override int GetHashCode() => 0;
	}

	/// <summary>Base of the interactive controls: interactable (also through parent CanvasGroups), navigation between selectables,
	/// selection through the EventSystem, pointer state and the colour-tint / sprite-swap transitions.</summary>
	public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		/// <summary>
		/// Unity also has Animation (3), which sets Animator triggers per state; this stub lacks
		/// it, so DoStateTransition only tints or swaps sprites.
		/// </summary>
		public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2 }
		protected enum SelectionState { Normal = 0, Highlighted = 1, Pressed = 2, Selected = 3, Disabled = 4 }

		static readonly List<Selectable> s_Selectables = new List<Selectable>();

		[SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
		[SerializeField] Transition m_Transition = Transition.ColorTint;
		[SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
		[SerializeField] SpriteState m_SpriteState;
		[SerializeField] bool m_Interactable = true;
		[SerializeField] Graphic m_TargetGraphic;

		[NonSerialized] bool m_EnableCalled;
		[NonSerialized] bool m_PointerInside, m_PointerDown, m_HasSelection;

		public Navigation navigation { get => m_Navigation; set { m_Navigation = value; OnSetProperty(); } }
		public Transition transition { get => m_Transition; set { m_Transition = value; OnSetProperty(); } }
		public ColorBlock colors { get => m_Colors; set { m_Colors = value; OnSetProperty(); } }
		public SpriteState spriteState { get => m_SpriteState; set { m_SpriteState = value; OnSetProperty(); } }
		public Graphic targetGraphic { get => m_TargetGraphic; set { m_TargetGraphic = value; OnSetProperty(); } }
		public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }

		/// <summary>Turning it off deselects this object if it was selected.</summary>
		public bool interactable
		{
			get => m_Interactable;
			set
			{
				if (m_Interactable == value) return;
				m_Interactable = value;
				if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
					EventSystem.current.SetSelectedGameObject(null);
				OnSetProperty();
			}
		}

		protected bool isPointerInside { get => m_PointerInside; set => m_PointerInside = value; }
		protected bool isPointerDown { get => m_PointerDown; set => m_PointerDown = value; }
		protected bool hasSelection { get => m_HasSelection; set => m_HasSelection = value; }

		protected Selectable() { }

		/// <summary>Interactable, and every CanvasGroup above (up to one that ignores its parents) allows interaction.</summary>
		public virtual bool IsInteractable() => m_Interactable && GroupsAllowInteraction();

		bool GroupsAllowInteraction()
		{
			for (var t = transform; t != null; t = t.parent)
			{
				foreach (var g in t.GetComponents<CanvasGroup>())
				{
					if (g.enabled && !g.interactable) return false;
					if (g.ignoreParentGroups) return true;
				}
			}
			return true;
		}

		protected override void Awake()
		{
			if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
		}

		protected override void OnEnable()
		{
			if (m_EnableCalled) return;
			base.OnEnable();
			if (!s_Selectables.Contains(this)) s_Selectables.Add(this);
			if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) hasSelection = true;
			isPointerDown = false;
			DoStateTransition(currentSelectionState, true);
			m_EnableCalled = true;
		}

		void OnSetProperty() => DoStateTransition(currentSelectionState, false);

		protected override void OnDisable()
		{
			if (!m_EnableCalled) return;
			s_Selectables.Remove(this);
			InstantClearState();
			base.OnDisable();
			m_EnableCalled = false;
		}

		protected SelectionState currentSelectionState
		{
			get
			{
				if (!IsInteractable()) return SelectionState.Disabled;
				if (isPointerDown) return SelectionState.Pressed;
				if (hasSelection) return SelectionState.Selected;
				if (isPointerInside) return SelectionState.Highlighted;
				return SelectionState.Normal;
			}
		}

		protected virtual void InstantClearState()
		{
			isPointerInside = false;
			isPointerDown = false;
			hasSelection = false;
			switch (m_Transition)
			{
				case Transition.ColorTint: StartColorTween(Color.white, true); break;
				case Transition.SpriteSwap: DoSpriteSwap(null); break;
			}
		}

		protected virtual void DoStateTransition(SelectionState state, bool instant)
		{
			if (!gameObject.activeInHierarchy) return;
			Color tintColor;
			Sprite transitionSprite;
			switch (state)
			{
				case SelectionState.Normal: tintColor = m_Colors.normalColor; transitionSprite = null; break;
				case SelectionState.Highlighted: tintColor = m_Colors.highlightedColor; transitionSprite = m_SpriteState.highlightedSprite; break;
				case SelectionState.Pressed: tintColor = m_Colors.pressedColor; transitionSprite = m_SpriteState.pressedSprite; break;
				case SelectionState.Selected: tintColor = m_Colors.selectedColor; transitionSprite = m_SpriteState.selectedSprite; break;
				case SelectionState.Disabled: tintColor = m_Colors.disabledColor; transitionSprite = m_SpriteState.disabledSprite; break;
				default: tintColor = Color.black; transitionSprite = null; break;
			}
			switch (m_Transition)
			{
				case Transition.ColorTint: StartColorTween(tintColor * m_Colors.colorMultiplier, instant); break;
				case Transition.SpriteSwap: DoSpriteSwap(transitionSprite); break;
			}
		}

		void StartColorTween(Color targetColor, bool instant)
		{
			if (m_TargetGraphic == null) return;
			m_TargetGraphic.CrossFadeColor(targetColor, instant ? 0f : m_Colors.fadeDuration, true, true);
		}

		void DoSpriteSwap(Sprite newSprite)
		{
			if (image == null) return;
			image.overrideSprite = newSprite;
		}

		#region navigation
		/// <summary>The nearest interactable selectable in a direction (by the objects' positions; no rectangles without layout).</summary>
		public Selectable FindSelectable(Vector3 dir)
		{
			dir = dir.normalized;
			Vector3 pos = transform.position;
			float maxScore = Mathf.NegativeInfinity;
			float maxFurthestScore = Mathf.NegativeInfinity;
			bool wantsWrapAround = navigation.wrapAround && (m_Navigation.mode == Navigation.Mode.Vertical || m_Navigation.mode == Navigation.Mode.Horizontal);
			Selectable bestPick = null, bestFurthestPick = null;
			foreach (var sel in s_Selectables)
			{
				if (sel == this || sel == null) continue;
				if (!sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) continue;
				Vector3 myVector = sel.transform.position - pos;
				float dot = Vector3.Dot(dir, myVector);
				if (wantsWrapAround && dot < 0)
				{
					float furthest = -dot * myVector.sqrMagnitude;
					if (furthest > maxFurthestScore) { maxFurthestScore = furthest; bestFurthestPick = sel; }
					continue;
				}
				if (dot <= 0) continue;
				float score = dot / myVector.sqrMagnitude;
				if (score > maxScore) { maxScore = score; bestPick = sel; }
			}
			if (wantsWrapAround && bestPick == null) return bestFurthestPick;
			return bestPick;
		}

		public virtual Selectable FindSelectableOnLeft()
		{
			if (m_Navigation.mode == Navigation.Mode.Explicit) return m_Navigation.selectOnLeft;
			if ((m_Navigation.mode & Navigation.Mode.Horizontal) != 0) return FindSelectable(transform.rotation * Vector3.left);
			return null;
		}
		public virtual Selectable FindSelectableOnRight()
		{
			if (m_Navigation.mode == Navigation.Mode.Explicit) return m_Navigation.selectOnRight;
			if ((m_Navigation.mode & Navigation.Mode.Horizontal) != 0) return FindSelectable(transform.rotation * Vector3.right);
			return null;
		}
		public virtual Selectable FindSelectableOnUp()
		{
			if (m_Navigation.mode == Navigation.Mode.Explicit) return m_Navigation.selectOnUp;
			if ((m_Navigation.mode & Navigation.Mode.Vertical) != 0) return FindSelectable(transform.rotation * Vector3.up);
			return null;
		}
		public virtual Selectable FindSelectableOnDown()
		{
			if (m_Navigation.mode == Navigation.Mode.Explicit) return m_Navigation.selectOnDown;
			if ((m_Navigation.mode & Navigation.Mode.Vertical) != 0) return FindSelectable(transform.rotation * Vector3.down);
			return null;
		}

		void Navigate(AxisEventData eventData, Selectable sel)
		{
			if (sel != null && sel.IsActive()) eventData.selectedObject = sel.gameObject;
		}

		public virtual void OnMove(AxisEventData eventData)
		{
			switch (eventData.moveDir)
			{
				case MoveDirection.Right: Navigate(eventData, FindSelectableOnRight()); break;
				case MoveDirection.Up: Navigate(eventData, FindSelectableOnUp()); break;
				case MoveDirection.Left: Navigate(eventData, FindSelectableOnLeft()); break;
				case MoveDirection.Down: Navigate(eventData, FindSelectableOnDown()); break;
			}
		}

		#endregion

		void EvaluateAndTransitionToSelectionState()
		{
			if (!IsActive() || !IsInteractable()) return;
			DoStateTransition(currentSelectionState, false);
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
			isPointerDown = true;
			EvaluateAndTransitionToSelectionState();
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			isPointerDown = false;
			EvaluateAndTransitionToSelectionState();
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			isPointerInside = true;
			EvaluateAndTransitionToSelectionState();
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
			isPointerInside = false;
			EvaluateAndTransitionToSelectionState();
		}

		public virtual void OnSelect(BaseEventData eventData)
		{
			hasSelection = true;
			EvaluateAndTransitionToSelectionState();
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
			hasSelection = false;
			EvaluateAndTransitionToSelectionState();
		}

		/// <summary>Makes this the EventSystem's selected object.</summary>
		public virtual void Select()
		{
			if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
			EventSystem.current.SetSelectedGameObject(gameObject);
		}
	}

	/// <summary>Raises onClick when clicked with the left button or submitted while interactable and active.</summary>
	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		protected Button() { }

		public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

		void Press()
		{
			if (!IsActive() || !IsInteractable()) return;
			m_OnClick.Invoke();
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			Press();
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			Press();
			if (!IsActive() || !IsInteractable()) return;
			DoStateTransition(SelectionState.Pressed, false);
			StartCoroutine(OnFinishSubmit());
		}

		IEnumerator OnFinishSubmit()
		{
			float fadeTime = colors.fadeDuration;
			float elapsedTime = 0f;
			while (elapsedTime < fadeTime)
			{
				elapsedTime += Time.unscaledDeltaTime;
				yield return null;
			}
			DoStateTransition(currentSelectionState, false);
		}
	}
}
