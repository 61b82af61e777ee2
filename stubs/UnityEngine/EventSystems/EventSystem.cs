// Stand-in for UnityEngine.EventSystems (Unity UI event system): UIBehaviour, EventSystem (current, selection, raycasts), BaseRaycaster and EventTrigger.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }
		public virtual bool IsActive() => isActiveAndEnabled;
	}

	/// <summary>Routes input to the selected object and the object under the pointer. The first enabled EventSystem is current.</summary>
	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

		static EventSystem()
		{
			UnityStandIn.Engine.OnReset += () => s_EventSystems.Clear();
		}

		[SerializeField] GameObject m_FirstSelected;
		[SerializeField] bool m_sendNavigationEvents = true;
		[SerializeField] int m_DragThreshold = 10;

		[NonSerialized] readonly List<BaseInputModule> m_SystemInputModules = new List<BaseInputModule>();
		[NonSerialized] BaseInputModule m_CurrentInputModule;
		[NonSerialized] GameObject m_CurrentSelected;
		[NonSerialized] bool m_SelectionGuard;
		[NonSerialized] BaseEventData m_DummyData;

		public static EventSystem current
		{
			get
			{
				// This stub drops destroyed systems before taking the first, while Unity returns
				// the first list entry as it stands.
				for (int i = s_EventSystems.Count - 1; i >= 0; i--)
					if (s_EventSystems[i] == null) s_EventSystems.RemoveAt(i);
				return s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
			}
			set
			{
				int index = s_EventSystems.IndexOf(value);
				if (index > 0)
				{
					s_EventSystems.RemoveAt(index);
					s_EventSystems.Insert(0, value);
				}
				else if (index < 0 && value != null)
				{
					Debug.LogError("Failed setting EventSystem.current to unknown EventSystem " + value);
				}
			}
		}

		public bool sendNavigationEvents { get => m_sendNavigationEvents; set => m_sendNavigationEvents = value; }
		public int pixelDragThreshold { get => m_DragThreshold; set => m_DragThreshold = value; }
		public GameObject firstSelectedGameObject { get => m_FirstSelected; set => m_FirstSelected = value; }
		public GameObject currentSelectedGameObject => m_CurrentSelected;
		public bool alreadySelecting => m_SelectionGuard;

		BaseEventData baseEventDataCache => m_DummyData ??= new BaseEventData(this);

		public void UpdateModules()
		{
			GetComponents(m_SystemInputModules);
			for (int i = m_SystemInputModules.Count - 1; i >= 0; i--)
			{
				if (m_SystemInputModules[i] && m_SystemInputModules[i].IsActive()) continue;
				m_SystemInputModules.RemoveAt(i);
			}
		}

		/// <summary>Deselects the old object (IDeselectHandler) and selects the new one (ISelectHandler).</summary>
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (m_SelectionGuard)
			{
				Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
				return;
			}
			m_SelectionGuard = true;
			try
			{
				if (selected == m_CurrentSelected) return;
				ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
				m_CurrentSelected = selected;
				ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
			}
			finally { m_SelectionGuard = false; }
		}

		public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, baseEventDataCache);

		static int RaycastComparer(RaycastResult lhs, RaycastResult rhs)
		{
			// Unity first orders hits from different raycasters by the depth of their event
			// cameras; this stub has no cameras and skips that step.
			if (lhs.module != rhs.module && lhs.module != null && rhs.module != null)
			{
				if (lhs.module.sortOrderPriority != rhs.module.sortOrderPriority) return rhs.module.sortOrderPriority.CompareTo(lhs.module.sortOrderPriority);
				if (lhs.module.renderOrderPriority != rhs.module.renderOrderPriority) return rhs.module.renderOrderPriority.CompareTo(lhs.module.renderOrderPriority);
			}
			if (lhs.sortingLayer != rhs.sortingLayer) return rhs.sortingLayer.CompareTo(lhs.sortingLayer);
			if (lhs.sortingOrder != rhs.sortingOrder) return rhs.sortingOrder.CompareTo(lhs.sortingOrder);
			if (lhs.depth != rhs.depth && lhs.module != null && rhs.module != null && lhs.module.rootRaycaster == rhs.module.rootRaycaster) return rhs.depth.CompareTo(lhs.depth);
			if (lhs.distance != rhs.distance) return lhs.distance.CompareTo(rhs.distance);
			return lhs.index.CompareTo(rhs.index);
		}

		/// <summary>Asks every enabled raycaster (graphic raycasters hit nothing: there is no layout), nearest first.</summary>
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			foreach (var module in RaycasterManager.GetRaycasters())
			{
				if (module == null || !module.IsActive()) continue;
				module.Raycast(eventData, raycastResults);
			}
			raycastResults.Sort(RaycastComparer);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (!s_EventSystems.Contains(this)) s_EventSystems.Add(this);
		}

		protected override void OnDisable()
		{
			if (m_CurrentInputModule != null)
			{
				m_CurrentInputModule.DeactivateModule();
				m_CurrentInputModule = null;
			}
			s_EventSystems.Remove(this);
			base.OnDisable();
		}

		protected override void Start()
		{
			base.Start();
			if (m_FirstSelected != null && m_CurrentSelected == null) SetSelectedGameObject(m_FirstSelected);
		}

		void TickModules()
		{
			foreach (var m in m_SystemInputModules) if (m != null) m.UpdateModule();
		}

		/// <summary>Each frame the current system lets its first active input module process input.</summary>
		protected virtual void Update()
		{
			if (current != this) return;
			UpdateModules();
			TickModules();

			bool changedModule = false;
			foreach (var module in m_SystemInputModules)
			{
				if (module.IsModuleSupported() && module.ShouldActivateModule())
				{
					if (m_CurrentInputModule != module)
					{
						ChangeEventModule(module);
						changedModule = true;
					}
					break;
				}
			}
			if (m_CurrentInputModule == null)
			{
				foreach (var module in m_SystemInputModules)
				{
					if (module.IsModuleSupported())
					{
						ChangeEventModule(module);
						changedModule = true;
						break;
					}
				}
			}
			if (!changedModule && m_CurrentInputModule != null) m_CurrentInputModule.Process();
		}

		void ChangeEventModule(BaseInputModule module)
		{
			if (m_CurrentInputModule == module) return;
			if (m_CurrentInputModule != null) m_CurrentInputModule.DeactivateModule();
			if (module != null) module.ActivateModule();
			m_CurrentInputModule = module;
		}
	}

	public abstract class BaseRaycaster : UIBehaviour
	{
		[NonSerialized] BaseRaycaster m_RootRaycaster;

		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
		public virtual int sortOrderPriority => int.MinValue;
		public virtual int renderOrderPriority => int.MinValue;
		public BaseRaycaster rootRaycaster
		{
			get
			{
				// Once found, the root stays cached in this stub, while Unity clears it when the
				// parent or canvas hierarchy changes.
				if (m_RootRaycaster == null)
				{
					var all = GetComponentsInParent<BaseRaycaster>();
					if (all.Length != 0) m_RootRaycaster = all[all.Length - 1];
				}
				return m_RootRaycaster;
			}
		}

		protected override void OnEnable() { base.OnEnable(); RaycasterManager.AddRaycaster(this); }
		protected override void OnDisable() { RaycasterManager.RemoveRaycasters(this); base.OnDisable(); }
	}

	internal static class RaycasterManager
	{
		static readonly List<BaseRaycaster> s_Raycasters = new List<BaseRaycaster>();
		static RaycasterManager() { UnityStandIn.Engine.OnReset += () => s_Raycasters.Clear(); }
		public static void AddRaycaster(BaseRaycaster baseRaycaster) { if (!s_Raycasters.Contains(baseRaycaster)) s_Raycasters.Add(baseRaycaster); }
		/// <summary>
		/// This stub hands out a copy, so raycasters added or removed during RaycastAll do not
		/// change the loop; Unity returns its live list.
		/// </summary>
		public static List<BaseRaycaster> GetRaycasters() => new List<BaseRaycaster>(s_Raycasters);
		public static void RemoveRaycasters(BaseRaycaster baseRaycaster) => s_Raycasters.Remove(baseRaycaster);
	}

	public enum EventTriggerType
	{
		PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5, Drop = 6, Scroll = 7,
		UpdateSelected = 8, Select = 9, Deselect = 10, Move = 11, InitializePotentialDrag = 12, BeginDrag = 13, EndDrag = 14,
		Submit = 15, Cancel = 16,
	}

	/// <summary>Receives every event system event and invokes the callbacks of the matching entries.</summary>
	public class EventTrigger : MonoBehaviour,
		IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
		IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler, IScrollHandler,
		IUpdateSelectedHandler, ISelectHandler, IDeselectHandler, IMoveHandler, ISubmitHandler, ICancelHandler
	{
		[Serializable]
		public class TriggerEvent : UnityEvent<BaseEventData> { }

		[Serializable]
		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		[SerializeField] List<Entry> m_Delegates;

		public EventTrigger() { }

		public List<Entry> triggers
		{
			get => m_Delegates ??= new List<Entry>();
			set => m_Delegates = value;
		}

		void Execute(EventTriggerType id, BaseEventData eventData)
		{
			foreach (var entry in triggers.ToArray())
				if (entry.eventID == id && entry.callback != null) entry.callback.Invoke(eventData);
		}

		public virtual void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
		public virtual void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);
		public virtual void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);
		public virtual void OnDrop(PointerEventData eventData) => Execute(EventTriggerType.Drop, eventData);
		public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
		public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
		public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
		public virtual void OnSelect(BaseEventData eventData) => Execute(EventTriggerType.Select, eventData);
		public virtual void OnDeselect(BaseEventData eventData) => Execute(EventTriggerType.Deselect, eventData);
		public virtual void OnScroll(PointerEventData eventData) => Execute(EventTriggerType.Scroll, eventData);
		public virtual void OnMove(AxisEventData eventData) => Execute(EventTriggerType.Move, eventData);
		public virtual void OnUpdateSelected(BaseEventData eventData) => Execute(EventTriggerType.UpdateSelected, eventData);
		public virtual void OnInitializePotentialDrag(PointerEventData eventData) => Execute(EventTriggerType.InitializePotentialDrag, eventData);
		public virtual void OnBeginDrag(PointerEventData eventData) => Execute(EventTriggerType.BeginDrag, eventData);
		public virtual void OnEndDrag(PointerEventData eventData) => Execute(EventTriggerType.EndDrag, eventData);
		public virtual void OnSubmit(BaseEventData eventData) => Execute(EventTriggerType.Submit, eventData);
		public virtual void OnCancel(BaseEventData eventData) => Execute(EventTriggerType.Cancel, eventData);
	}
}
