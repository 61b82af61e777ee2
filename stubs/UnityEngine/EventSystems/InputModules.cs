// Stand-in for UnityEngine.EventSystems (Unity UI event system): BaseInput, BaseInputModule, PointerInputModule and StandaloneInputModule driven by the Input stand-in.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.EventSystems
{
	/// <summary>The input that modules read; by default the UnityEngine.Input stand-in.</summary>
	public class BaseInput : UIBehaviour
	{
		public virtual bool mousePresent => Input.mousePresent;
		public virtual bool GetMouseButtonDown(int button) => Input.GetMouseButtonDown(button);
		public virtual bool GetMouseButtonUp(int button) => Input.GetMouseButtonUp(button);
		public virtual Vector2 mousePosition => Input.mousePosition;
		public virtual Vector2 mouseScrollDelta => Input.mouseScrollDelta;
		public virtual float GetAxisRaw(string axisName) => Input.GetAxisRaw(axisName);
		public virtual bool GetButtonDown(string buttonName) => Input.GetButtonDown(buttonName);
	}

	[RequireComponent(typeof(EventSystem))]
	public abstract class BaseInputModule : UIBehaviour
	{
		[NonSerialized] protected List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();
		[NonSerialized] AxisEventData m_AxisEventData;
		[NonSerialized] EventSystem m_EventSystem;
		[NonSerialized] BaseEventData m_BaseEventData;
		[NonSerialized] protected BaseInput m_InputOverride;
		[NonSerialized] BaseInput m_DefaultInput;

		public BaseInput input
		{
			get
			{
				if (m_InputOverride != null) return m_InputOverride;
				if (m_DefaultInput == null)
				{
					foreach (var bi in GetComponents<BaseInput>())
					{
						if (bi != null && bi.GetType() == typeof(BaseInput)) { m_DefaultInput = bi; break; }
					}
					if (m_DefaultInput == null) m_DefaultInput = gameObject.AddComponent<BaseInput>();
				}
				return m_DefaultInput;
			}
		}

		protected EventSystem eventSystem => m_EventSystem;

		protected override void OnEnable()
		{
			base.OnEnable();
			m_EventSystem = GetComponent<EventSystem>();
			if (m_EventSystem != null) m_EventSystem.UpdateModules();
		}

		protected override void OnDisable()
		{
			if (m_EventSystem != null) m_EventSystem.UpdateModules();
			base.OnDisable();
		}

		public abstract void Process();

		protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
		{
			foreach (var c in candidates) if (c.gameObject != null) return c;
			return new RaycastResult();
		}
		protected static MoveDirection DetermineMoveDirection(float x, float y, float deadZone)
		{
			if (new Vector2(x, y).sqrMagnitude < deadZone * deadZone) return MoveDirection.None;
			if (Mathf.Abs(x) > Mathf.Abs(y)) return x > 0 ? MoveDirection.Right : MoveDirection.Left;
			return y > 0 ? MoveDirection.Up : MoveDirection.Down;
		}

		protected static GameObject FindCommonRoot(GameObject g1, GameObject g2)
		{
			if (g1 == null || g2 == null) return null;
			for (var t1 = g1.transform; t1 != null; t1 = t1.parent)
				for (var t2 = g2.transform; t2 != null; t2 = t2.parent)
					if (t1 == t2) return t1.gameObject;
			return null;
		}

		/// <summary>Sends exit to the objects the pointer left and enter to the ones it now hovers (up to their common parent).</summary>
		protected void HandlePointerExitAndEnter(PointerEventData currentPointerData, GameObject newEnterTarget)
		{
			if (newEnterTarget == null || currentPointerData.pointerEnter == null)
			{
				foreach (var h in currentPointerData.hovered.ToArray()) ExecuteEvents.Execute(h, currentPointerData, ExecuteEvents.pointerExitHandler);
				currentPointerData.hovered.Clear();
				if (newEnterTarget == null)
				{
					currentPointerData.pointerEnter = null;
					return;
				}
			}
			if (currentPointerData.pointerEnter == newEnterTarget && newEnterTarget) return;

			GameObject commonRoot = FindCommonRoot(currentPointerData.pointerEnter, newEnterTarget);
			if (currentPointerData.pointerEnter != null)
			{
				for (var t = currentPointerData.pointerEnter.transform; t != null; t = t.parent)
				{
					if (commonRoot != null && commonRoot.transform == t) break;
					ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerExitHandler);
					currentPointerData.hovered.Remove(t.gameObject);
				}
			}
			currentPointerData.pointerEnter = newEnterTarget;
			if (newEnterTarget != null)
			{
				for (var t = newEnterTarget.transform; t != null && t.gameObject != commonRoot; t = t.parent)
				{
					ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerEnterHandler);
					currentPointerData.hovered.Add(t.gameObject);
				}
			}
		}

		protected virtual AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
		{
			m_AxisEventData ??= new AxisEventData(eventSystem);
			m_AxisEventData.Reset();
			m_AxisEventData.moveVector = new Vector2(x, y);
			m_AxisEventData.moveDir = DetermineMoveDirection(x, y, moveDeadZone);
			return m_AxisEventData;
		}

		protected virtual BaseEventData GetBaseEventData()
		{
			m_BaseEventData ??= new BaseEventData(eventSystem);
			m_BaseEventData.Reset();
			return m_BaseEventData;
		}

		public virtual bool IsPointerOverGameObject(int pointerId) => false;
		public virtual bool ShouldActivateModule() => enabled && gameObject.activeInHierarchy;
		public virtual void DeactivateModule() { }
		public virtual void ActivateModule() { }
		public virtual void UpdateModule() { }
		public virtual bool IsModuleSupported() => true;
	}

	public abstract class PointerInputModule : BaseInputModule
	{
		public const int kMouseLeftId = -1;
		public const int kMouseRightId = -2;
		public const int kMouseMiddleId = -3;

		[NonSerialized] protected Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();

		protected bool GetPointerData(int id, out PointerEventData data, bool create)
		{
			if (!m_PointerData.TryGetValue(id, out data) && create)
			{
				data = new PointerEventData(eventSystem) { pointerId = id };
				m_PointerData.Add(id, data);
				return true;
			}
			return false;
		}

		protected void CopyFromTo(PointerEventData from, PointerEventData to)
		{
			to.position = from.position;
			to.delta = from.delta;
			to.scrollDelta = from.scrollDelta;
			to.pointerCurrentRaycast = from.pointerCurrentRaycast;
			to.pointerEnter = from.pointerEnter;
		}

		protected PointerEventData.FramePressState StateForMouseButton(int buttonId)
		{
			bool pressed = input.GetMouseButtonDown(buttonId);
			bool released = input.GetMouseButtonUp(buttonId);
			if (pressed && released) return PointerEventData.FramePressState.PressedAndReleased;
			if (pressed) return PointerEventData.FramePressState.Pressed;
			if (released) return PointerEventData.FramePressState.Released;
			return PointerEventData.FramePressState.NotChanged;
		}

		protected class ButtonState
		{
			public PointerEventData.InputButton button { get; set; }
			public MouseButtonEventData eventData { get; set; }
		}

		protected class MouseState
		{
			readonly List<ButtonState> m_TrackedButtons = new List<ButtonState>();
			public ButtonState GetButtonState(PointerEventData.InputButton button)
			{
				foreach (var b in m_TrackedButtons) if (b.button == button) return b;
				var tracked = new ButtonState { button = button, eventData = new MouseButtonEventData() };
				m_TrackedButtons.Add(tracked);
				return tracked;
			}
			public void SetButtonState(PointerEventData.InputButton button, PointerEventData.FramePressState stateForMouseButton, PointerEventData data)
			{
				var toModify = GetButtonState(button);
				toModify.eventData.buttonState = stateForMouseButton;
				toModify.eventData.buttonData = data;
			}
		}

		public class MouseButtonEventData
		{
			public PointerEventData.FramePressState buttonState;
			public PointerEventData buttonData;
			public bool PressedThisFrame() => buttonState == PointerEventData.FramePressState.Pressed || buttonState == PointerEventData.FramePressState.PressedAndReleased;
			public bool ReleasedThisFrame() => buttonState == PointerEventData.FramePressState.Released || buttonState == PointerEventData.FramePressState.PressedAndReleased;
		}

		[NonSerialized] readonly MouseState m_MouseState = new MouseState();

		/// <summary>The mouse's pointer data for this frame: position, delta, scroll and what the raycasts hit.</summary>
		protected virtual MouseState GetMousePointerEventData(int id)
		{
			bool created = GetPointerData(kMouseLeftId, out var leftData, true);
			leftData.Reset();
			if (created) leftData.position = input.mousePosition;
			// The mouse position is always read here; Unity reports (-1, -1) with a zero delta
			// while the cursor is locked.
			Vector2 pos = input.mousePosition;
			leftData.delta = pos - leftData.position;
			leftData.position = pos;
			leftData.scrollDelta = input.mouseScrollDelta;
			leftData.button = PointerEventData.InputButton.Left;
			eventSystem.RaycastAll(leftData, m_RaycastResultCache);
			leftData.pointerCurrentRaycast = FindFirstRaycast(m_RaycastResultCache);
			m_RaycastResultCache.Clear();

			GetPointerData(kMouseRightId, out var rightData, true);
			rightData.Reset();
			CopyFromTo(leftData, rightData);
			rightData.button = PointerEventData.InputButton.Right;

			GetPointerData(kMouseMiddleId, out var middleData, true);
			middleData.Reset();
			CopyFromTo(leftData, middleData);
			middleData.button = PointerEventData.InputButton.Middle;

			m_MouseState.SetButtonState(PointerEventData.InputButton.Left, StateForMouseButton(0), leftData);
			m_MouseState.SetButtonState(PointerEventData.InputButton.Right, StateForMouseButton(1), rightData);
			m_MouseState.SetButtonState(PointerEventData.InputButton.Middle, StateForMouseButton(2), middleData);
			return m_MouseState;
		}

		protected PointerEventData GetLastPointerEventData(int id)
		{
			GetPointerData(id, out var data, false);
			return data;
		}

		static bool ShouldStartDrag(Vector2 pressPos, Vector2 currentPos, float threshold, bool useDragThreshold)
		{
			if (!useDragThreshold) return true;
			return (pressPos - currentPos).sqrMagnitude >= threshold * threshold;
		}

		protected virtual void ProcessMove(PointerEventData pointerEvent)
		{
			// The raycast target is always used; Unity passes null while the cursor is locked, so
			// no enter events fire then.
			var targetGO = pointerEvent.pointerCurrentRaycast.gameObject;
			HandlePointerExitAndEnter(pointerEvent, targetGO);
		}

		protected virtual void ProcessDrag(PointerEventData pointerEvent)
		{
			// There is no cursor-lock check in this stub; Unity also skips dragging while the
			// cursor is locked.
			if (!pointerEvent.IsPointerMoving() || pointerEvent.pointerDrag == null) return;
			if (!pointerEvent.dragging && ShouldStartDrag(pointerEvent.pressPosition, pointerEvent.position, eventSystem.pixelDragThreshold, pointerEvent.useDragThreshold))
			{
				ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.beginDragHandler);
				pointerEvent.dragging = true;
			}
			if (pointerEvent.dragging)
			{
				if (pointerEvent.pointerPress != pointerEvent.pointerDrag)
				{
					ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerUpHandler);
					pointerEvent.eligibleForClick = false;
					pointerEvent.pointerPress = null;
					pointerEvent.rawPointerPress = null;
				}
				ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.dragHandler);
			}
		}

		/// <summary>True when the pointer's last pass entered a UI object.</summary>
		public override bool IsPointerOverGameObject(int pointerId)
		{
			var lastPointer = GetLastPointerEventData(pointerId);
			return lastPointer != null && lastPointer.pointerEnter != null;
		}

		protected void ClearSelection()
		{
			var baseEventData = GetBaseEventData();
			foreach (var pointer in m_PointerData.Values) HandlePointerExitAndEnter(pointer, null);
			m_PointerData.Clear();
			eventSystem.SetSelectedGameObject(null, baseEventData);
		}

		protected void DeselectIfSelectionChanged(GameObject currentOverGo, BaseEventData pointerEvent)
		{
			var selectHandlerGO = ExecuteEvents.GetEventHandler<ISelectHandler>(currentOverGo);
			if (selectHandlerGO != eventSystem.currentSelectedGameObject) eventSystem.SetSelectedGameObject(null, pointerEvent);
		}

		public override string ToString()
		{
			var sb = new StringBuilder("<b>Pointer Input Module of type: </b>" + GetType());
			foreach (var pointer in m_PointerData) sb.AppendLine("<B>Pointer:</b> " + pointer.Key).AppendLine(pointer.Value.ToString());
			return sb.ToString();
		}
	}

	/// <summary>Mouse and keyboard: press/release/click, enter/exit, drag and scroll on what the pointer is over;
	/// Submit/Cancel and arrow navigation go to the selected object.</summary>
	public class StandaloneInputModule : PointerInputModule
	{
		[NonSerialized] float m_PrevActionTime;
		[NonSerialized] Vector2 m_LastMoveVector;
		[NonSerialized] int m_ConsecutiveMoveCount;
		[NonSerialized] Vector2 m_LastMousePosition;
		[NonSerialized] Vector2 m_MousePosition;
		[NonSerialized] GameObject m_CurrentFocusedGameObject;

		[SerializeField] string m_HorizontalAxis = "Horizontal";
		[SerializeField] string m_VerticalAxis = "Vertical";
		[SerializeField] string m_SubmitButton = "Submit";
		[SerializeField] string m_CancelButton = "Cancel";
		[SerializeField] float m_InputActionsPerSecond = 10;
		[SerializeField] float m_RepeatDelay = 0.5f;
		[SerializeField] bool m_ForceModuleActive;
		public string horizontalAxis { get => m_HorizontalAxis; set => m_HorizontalAxis = value; }
		public string verticalAxis { get => m_VerticalAxis; set => m_VerticalAxis = value; }
		public string submitButton { get => m_SubmitButton; set => m_SubmitButton = value; }
		public string cancelButton { get => m_CancelButton; set => m_CancelButton = value; }

		public override void UpdateModule()
		{
			// The positions are always recorded here; Unity's module returns early when the event
			// system has lost focus and events should be ignored without focus.
			m_LastMousePosition = m_MousePosition;
			m_MousePosition = input.mousePosition;
		}

		public override bool ShouldActivateModule()
		{
			if (!base.ShouldActivateModule()) return false;
			bool shouldActivate = m_ForceModuleActive;
			shouldActivate |= input.GetButtonDown(m_SubmitButton);
			shouldActivate |= input.GetButtonDown(m_CancelButton);
			shouldActivate |= !Mathf.Approximately(input.GetAxisRaw(m_HorizontalAxis), 0f);
			shouldActivate |= !Mathf.Approximately(input.GetAxisRaw(m_VerticalAxis), 0f);
			shouldActivate |= (m_MousePosition - m_LastMousePosition).sqrMagnitude > 0f;
			shouldActivate |= input.GetMouseButtonDown(0);
			// Touches never activate the module in this stub; Unity's module also activates
			// whenever touchCount is above zero.
			return shouldActivate;
		}

		public override void ActivateModule()
		{
			base.ActivateModule();
			m_MousePosition = input.mousePosition;
			m_LastMousePosition = input.mousePosition;
			var toSelect = eventSystem.currentSelectedGameObject;
			if (toSelect == null) toSelect = eventSystem.firstSelectedGameObject;
			eventSystem.SetSelectedGameObject(toSelect, GetBaseEventData());
		}

		public override void DeactivateModule()
		{
			base.DeactivateModule();
			ClearSelection();
		}

		public override void Process()
		{
			// No focus check runs here; Unity's module processes nothing while the event system is
			// unfocused and events should be ignored without focus.
			bool usedEvent = SendUpdateEventToSelectedObject();
			if (eventSystem.sendNavigationEvents)
			{
				if (!usedEvent) usedEvent |= SendMoveEventToSelectedObject();
				if (!usedEvent) SendSubmitEventToSelectedObject();
			}
			// Only the mouse is processed in this stub; Unity's module handles touches first and
			// reads the mouse only when no touch was processed.
			if (input.mousePresent) ProcessMouseEvent();
		}

		protected bool SendSubmitEventToSelectedObject()
		{
			if (eventSystem.currentSelectedGameObject == null) return false;
			var data = GetBaseEventData();
			if (input.GetButtonDown(m_SubmitButton)) ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.submitHandler);
			if (input.GetButtonDown(m_CancelButton)) ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.cancelHandler);
			return data.used;
		}

		Vector2 GetRawMoveVector()
		{
			var move = new Vector2(input.GetAxisRaw(m_HorizontalAxis), input.GetAxisRaw(m_VerticalAxis));
			if (input.GetButtonDown(m_HorizontalAxis))
			{
				if (move.x < 0) move.x = -1f;
				if (move.x > 0) move.x = 1f;
			}
			if (input.GetButtonDown(m_VerticalAxis))
			{
				if (move.y < 0) move.y = -1f;
				if (move.y > 0) move.y = 1f;
			}
			return move;
		}

		/// <summary>A move event on the frame a direction is pressed, then repeated after repeatDelay at inputActionsPerSecond (unscaled time).</summary>
		protected bool SendMoveEventToSelectedObject()
		{
			float time = Time.unscaledTime;
			Vector2 movement = GetRawMoveVector();
			if (Mathf.Approximately(movement.x, 0f) && Mathf.Approximately(movement.y, 0f))
			{
				m_ConsecutiveMoveCount = 0;
				return false;
			}
			bool similarDir = Vector2.Dot(movement, m_LastMoveVector) > 0;
			if (similarDir && m_ConsecutiveMoveCount == 1)
			{
				if (time <= m_PrevActionTime + m_RepeatDelay) return false;
			}
			else if (similarDir && time <= m_PrevActionTime + 1f / m_InputActionsPerSecond) return false;

			var axisEventData = GetAxisEventData(movement.x, movement.y, 0.6f);
			if (axisEventData.moveDir != MoveDirection.None)
			{
				ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, axisEventData, ExecuteEvents.moveHandler);
				if (!similarDir) m_ConsecutiveMoveCount = 0;
				m_ConsecutiveMoveCount++;
				m_PrevActionTime = time;
				m_LastMoveVector = movement;
			}
			else
			{
				m_ConsecutiveMoveCount = 0;
			}
			return axisEventData.used;
		}

		protected void ProcessMouseEvent() => ProcessMouseEvent(0);

		protected void ProcessMouseEvent(int id)
		{
			var mouseData = GetMousePointerEventData(id);
			var leftButtonData = mouseData.GetButtonState(PointerEventData.InputButton.Left).eventData;
			m_CurrentFocusedGameObject = leftButtonData.buttonData.pointerCurrentRaycast.gameObject;

			ProcessMousePress(leftButtonData);
			ProcessMove(leftButtonData.buttonData);
			ProcessDrag(leftButtonData.buttonData);

			ProcessMousePress(mouseData.GetButtonState(PointerEventData.InputButton.Right).eventData);
			ProcessDrag(mouseData.GetButtonState(PointerEventData.InputButton.Right).eventData.buttonData);
			ProcessMousePress(mouseData.GetButtonState(PointerEventData.InputButton.Middle).eventData);
			ProcessDrag(mouseData.GetButtonState(PointerEventData.InputButton.Middle).eventData.buttonData);

			if (!Mathf.Approximately(leftButtonData.buttonData.scrollDelta.sqrMagnitude, 0f))
			{
				var scrollHandler = ExecuteEvents.GetEventHandler<IScrollHandler>(leftButtonData.buttonData.pointerCurrentRaycast.gameObject);
				ExecuteEvents.ExecuteHierarchy(scrollHandler, leftButtonData.buttonData, ExecuteEvents.scrollHandler);
			}
		}

		protected bool SendUpdateEventToSelectedObject()
		{
			if (eventSystem.currentSelectedGameObject == null) return false;
			var data = GetBaseEventData();
			ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.updateSelectedHandler);
			return data.used;
		}

		/// <summary>Press: pointer down (selection changes); release: pointer up, then click if released over the pressed object.</summary>
		protected void ProcessMousePress(MouseButtonEventData data)
		{
			var pointerEvent = data.buttonData;
			var currentOverGo = pointerEvent.pointerCurrentRaycast.gameObject;

			if (data.PressedThisFrame())
			{
				pointerEvent.eligibleForClick = true;
				pointerEvent.delta = Vector2.zero;
				pointerEvent.dragging = false;
				pointerEvent.useDragThreshold = true;
				pointerEvent.pressPosition = pointerEvent.position;
				pointerEvent.pointerPressRaycast = pointerEvent.pointerCurrentRaycast;

				DeselectIfSelectionChanged(currentOverGo, pointerEvent);

				var newPressed = ExecuteEvents.ExecuteHierarchy(currentOverGo, pointerEvent, ExecuteEvents.pointerDownHandler);
				if (newPressed == null) newPressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);

				float time = Time.unscaledTime;
				if (newPressed == pointerEvent.lastPress)
				{
					float diffTime = time - pointerEvent.clickTime;
					if (diffTime < 0.3f) ++pointerEvent.clickCount;
					else pointerEvent.clickCount = 1;
				}
				else
				{
					pointerEvent.clickCount = 1;
				}
				pointerEvent.clickTime = time;

				pointerEvent.pointerPress = newPressed;
				pointerEvent.rawPointerPress = currentOverGo;

				pointerEvent.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(currentOverGo);
				if (pointerEvent.pointerDrag != null) ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.initializePotentialDrag);
			}

			if (data.ReleasedThisFrame())
			{
				ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerUpHandler);
				var pointerUpHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);
				if (pointerEvent.pointerPress == pointerUpHandler && pointerEvent.eligibleForClick)
				{
					ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerClickHandler);
				}
				else if (pointerEvent.pointerDrag != null && pointerEvent.dragging)
				{
					ExecuteEvents.ExecuteHierarchy(currentOverGo, pointerEvent, ExecuteEvents.dropHandler);
				}

				pointerEvent.eligibleForClick = false;
				pointerEvent.pointerPress = null;
				pointerEvent.rawPointerPress = null;

				if (pointerEvent.pointerDrag != null && pointerEvent.dragging)
					ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.endDragHandler);

				pointerEvent.dragging = false;
				pointerEvent.pointerDrag = null;

				if (currentOverGo != pointerEvent.pointerEnter)
				{
					HandlePointerExitAndEnter(pointerEvent, null);
					HandlePointerExitAndEnter(pointerEvent, currentOverGo);
				}
			}
		}
	}
}
