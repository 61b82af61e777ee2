// Stand-in for Rewired (input system): controller maps and their element maps, element assignments with conflict checks, and the XML form maps save to.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Rewired
{
	/// <summary>
	/// The bindings of one controller for one map category and layout. Each binding is an
	/// ActionElementMap linking a controller element (a key with modifiers, a mouse button or axis)
	/// to an action.
	/// </summary>
	public class ControllerMap
	{
		private static int _nextId;
		private readonly List<ActionElementMap> _elementMaps = new List<ActionElementMap>();

		internal ControllerMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId)
		{
			id = ++_nextId;
			this.controllerType = controllerType;
			this.controllerId = controllerId;
			this.categoryId = categoryId;
			this.layoutId = layoutId;
		}

		internal static ControllerMap Create(ControllerType controllerType, int controllerId, int categoryId, int layoutId)
		{
			switch (controllerType)
			{
				case ControllerType.Keyboard: return new KeyboardMap(controllerId, categoryId, layoutId);
				case ControllerType.Mouse: return new MouseMap(controllerId, categoryId, layoutId);
				case ControllerType.Joystick: return new JoystickMap(controllerId, categoryId, layoutId);
				default: return new ControllerMap(controllerType, controllerId, categoryId, layoutId);
			}
		}

		internal static void ResetIds()
		{
			_nextId = 0;
			ActionElementMap.ResetIds();
		}

		public int id { get; private set; }
		public ControllerType controllerType { get; private set; }
		public int controllerId { get; private set; }
		public int categoryId { get; private set; }
		public int layoutId { get; private set; }
		public bool enabled { get; set; } = true;

		public IEnumerable<ActionElementMap> ElementMapsWithAction(int actionId)
		{
			return _elementMaps.Where(m => m.actionId == actionId).ToArray();
		}

		public ActionElementMap[] GetElementMapsWithAction(int actionId)
		{
			return _elementMaps.Where(m => m.actionId == actionId).ToArray();
		}

		public ActionElementMap GetFirstButtonMapWithAction(int actionId)
		{
			return _elementMaps.FirstOrDefault(m => m.actionId == actionId && m.elementType == ControllerElementType.Button);
		}

		public bool ContainsAction(int actionId)
		{
			return _elementMaps.Any(m => m.actionId == actionId);
		}

		public bool DeleteElementMap(int elementMapId)
		{
			return _elementMaps.RemoveAll(m => m.id == elementMapId) > 0;
		}

		public int DeleteElementMapsWithAction(int actionId)
		{
			return _elementMaps.RemoveAll(m => m.actionId == actionId);
		}

		/// <summary>
		/// Changes the element map whose id is assignment.elementMapId, or adds a new one when this
		/// map has no element map with that id.
		/// </summary>
		public bool ReplaceOrCreateElementMap(ElementAssignment assignment)
		{
			ActionElementMap target = _elementMaps.FirstOrDefault(m => m.id == assignment.elementMapId);
			if (target == null)
			{
				target = new ActionElementMap();
				target.controllerMap = this;
				_elementMaps.Add(target);
			}
			target.Set(assignment.actionId, ElementTypeFor(assignment), ElementIdFor(assignment), assignment.axisRange,
				assignment.axisContribution, assignment.invert, controllerType == ControllerType.Keyboard ? assignment.keyboardKey : KeyCode.None,
				controllerType == ControllerType.Keyboard ? assignment.modifierKeyFlags : ModifierKeyFlags.None);
			// This always returns true, without checking the action or the element. Rewired
			// returns false when it cannot replace or create the element map.
			return true;
		}

		/// <summary>
		/// The element maps of other actions that use the same element: the same key with the same
		/// modifiers on a keyboard, or the same element with an overlapping axis range otherwise. The
		/// element map being replaced (check.elementMapId) is not a conflict.
		/// </summary>
		public IEnumerable<ElementAssignmentConflictInfo> ElementAssignmentConflicts(ElementAssignmentConflictCheck conflictCheck)
		{
			List<ElementAssignmentConflictInfo> result = new List<ElementAssignmentConflictInfo>();
			foreach (ActionElementMap m in _elementMaps)
			{
				if (m.id == conflictCheck.elementMapId || m.actionId == conflictCheck.actionId)
				{
					continue;
				}
				bool sameElement;
				if (controllerType == ControllerType.Keyboard)
				{
					sameElement = m.keyCode == conflictCheck.keyboardKey && m.modifierKeyFlags == conflictCheck.modifierKeyFlags;
				}
				else
				{
					sameElement = m.elementIdentifierId == conflictCheck.elementIdentifierId
						&& (m.elementType == ControllerElementType.Button || m.axisRange == AxisRange.Full
							|| conflictCheck.axisRange == AxisRange.Full || m.axisRange == conflictCheck.axisRange);
				}
				if (!sameElement)
				{
					continue;
				}
				InputAction action = ReInput.mapping.GetAction(m.actionId);
				result.Add(new ElementAssignmentConflictInfo(action == null || action.userAssignable, id, m.id, m.actionId,
					m.elementIdentifierId, m.keyCode, m.modifierKeyFlags));
			}
			return result;
		}

		public string ToXmlString()
		{
			XElement root = new XElement("ControllerMap",
				new XAttribute("mapType", GetType().Name),
				new XAttribute("controllerType", controllerType),
				new XAttribute("categoryId", categoryId),
				new XAttribute("layoutId", layoutId),
				new XAttribute("enabled", enabled));
			foreach (ActionElementMap m in _elementMaps)
			{
				root.Add(new XElement("ActionElementMap",
					new XAttribute("actionId", m.actionId),
					new XAttribute("elementType", m.elementType),
					new XAttribute("elementIdentifierId", m.elementIdentifierId),
					new XAttribute("keyCode", m.keyCode),
					new XAttribute("modifierKeyFlags", m.modifierKeyFlags),
					new XAttribute("axisRange", m.axisRange),
					new XAttribute("axisContribution", m.axisContribution),
					new XAttribute("invert", m.invert),
					new XAttribute("enabled", m.enabled)));
			}
			return root.ToString(SaveOptions.DisableFormatting);
		}

		/// <summary>Reads a map written by ToXmlString; null when the text is not such a map of the given type.</summary>
		internal static ControllerMap FromXml(string xml, ControllerType expectedType, int controllerId)
		{
			XElement root;
			try
			{
				root = XElement.Parse(xml);
			}
			catch (System.Xml.XmlException)
			{
				return null;
			}
			ControllerType type;
			if (root.Name.LocalName != "ControllerMap" || !Enum.TryParse((string)root.Attribute("controllerType"), out type) || type != expectedType)
			{
				return null;
			}
			ControllerMap map = Create(type, controllerId, (int?)root.Attribute("categoryId") ?? 0, (int?)root.Attribute("layoutId") ?? 0);
			map.enabled = (bool?)root.Attribute("enabled") ?? true;
			foreach (XElement e in root.Elements("ActionElementMap"))
			{
				ActionElementMap m = new ActionElementMap();
				m.controllerMap = map;
				m.Set((int?)e.Attribute("actionId") ?? -1,
					ParseEnum(e, "elementType", ControllerElementType.Button),
					(int?)e.Attribute("elementIdentifierId") ?? 0,
					ParseEnum(e, "axisRange", AxisRange.Positive),
					ParseEnum(e, "axisContribution", Pole.Positive),
					(bool?)e.Attribute("invert") ?? false,
					ParseEnum(e, "keyCode", KeyCode.None),
					ParseEnum(e, "modifierKeyFlags", ModifierKeyFlags.None));
				m.enabled = (bool?)e.Attribute("enabled") ?? true;
				map._elementMaps.Add(m);
			}
			return map;
		}

		private static T ParseEnum<T>(XElement e, string attribute, T fallback) where T : struct
		{
			T value;
			return Enum.TryParse((string)e.Attribute(attribute), out value) ? value : fallback;
		}

		internal void AddElementMap(ActionElementMap m)
		{
			m.controllerMap = this;
			_elementMaps.Add(m);
		}

		private ControllerElementType ElementTypeFor(ElementAssignment a)
		{
			if (controllerType == ControllerType.Mouse)
			{
				return MouseElements.IsAxis(a.elementIdentifierId) ? ControllerElementType.Axis : ControllerElementType.Button;
			}
			if (controllerType == ControllerType.Keyboard)
			{
				return ControllerElementType.Button;
			}
			return a.type == ElementAssignmentType.JoystickAxis ? ControllerElementType.Axis : ControllerElementType.Button;
		}

		private int ElementIdFor(ElementAssignment a)
		{
			if (controllerType == ControllerType.Keyboard)
			{
				return (int)a.keyboardKey;
			}
			return a.elementIdentifierId;
		}
	}

	public sealed class KeyboardMap : ControllerMap
	{
		internal KeyboardMap(int controllerId, int categoryId, int layoutId) : base(ControllerType.Keyboard, controllerId, categoryId, layoutId) { }
	}

	public sealed class MouseMap : ControllerMap
	{
		internal MouseMap(int controllerId, int categoryId, int layoutId) : base(ControllerType.Mouse, controllerId, categoryId, layoutId) { }
	}

	public sealed class JoystickMap : ControllerMap
	{
		internal JoystickMap(int controllerId, int categoryId, int layoutId) : base(ControllerType.Joystick, controllerId, categoryId, layoutId) { }
	}

	/// <summary>One binding inside a controller map: a controller element driving an action.</summary>
	public sealed class ActionElementMap
	{
		private static int _nextId;

		internal ActionElementMap()
		{
			id = ++_nextId;
		}

		internal static void ResetIds()
		{
			_nextId = 0;
		}

		internal void Set(int actionId, ControllerElementType elementType, int elementIdentifierId, AxisRange axisRange,
			Pole axisContribution, bool invert, KeyCode keyCode, ModifierKeyFlags modifierKeyFlags)
		{
			this.actionId = actionId;
			this.elementType = elementType;
			this.elementIdentifierId = elementIdentifierId;
			this.axisRange = axisRange;
			this.axisContribution = axisContribution;
			this.invert = invert;
			this.keyCode = keyCode;
			this.modifierKeyFlags = modifierKeyFlags;
		}

		public int id { get; private set; }
		public int actionId { get; private set; }
		public ControllerMap controllerMap { get; internal set; }
		public ControllerType controllerType { get { return controllerMap != null ? controllerMap.controllerType : ControllerType.Keyboard; } }
		public ControllerElementType elementType { get; private set; }
		public int elementIdentifierId { get; private set; }
		public AxisRange axisRange { get; private set; }
		public Pole axisContribution { get; private set; }
		public bool invert { get; private set; }
		public KeyCode keyCode { get; private set; }
		public ModifierKeyFlags modifierKeyFlags { get; private set; }
		public bool enabled { get; set; } = true;

		public ModifierKey modifierKey1 { get { return KeyboardElements.NthModifier(modifierKeyFlags, 1); } }
		public ModifierKey modifierKey2 { get { return KeyboardElements.NthModifier(modifierKeyFlags, 2); } }
		public ModifierKey modifierKey3 { get { return KeyboardElements.NthModifier(modifierKeyFlags, 3); } }

		/// <summary>The element's name: a key name ("Q", "Left Shift", "None") or a mouse element name.</summary>
		public string elementIdentifierName
		{
			get
			{
				if (controllerType == ControllerType.Keyboard)
				{
					return KeyboardElements.GetName(keyCode);
				}
				if (controllerType == ControllerType.Mouse)
				{
					return MouseElements.GetName(elementIdentifierId);
				}
				// Every joystick element gives "None" here. Rewired gives the name of the joystick
				// element.
				return "None";
			}
		}

		/// <summary>
		/// This binding's state this frame: its signed value, whether it drives the positive or the
		/// negative side, and whether it is active now, was active on the previous frame, went down
		/// this frame, and is still held at the end of the frame.
		/// </summary>
		internal ElementState Evaluate(float mouseSensitivity, float deadZone)
		{
			ElementState state = new ElementState();
			if (!enabled)
			{
				return state;
			}
			bool negative = (axisContribution == Pole.Negative) != invert;
			state.positive = !negative;
			// Only keyboard and mouse are read. A joystick binding always stays inactive with
			// value 0 in this stub, whereas Rewired reads the joystick.
			switch (controllerType)
			{
				case ControllerType.Keyboard:
					if (keyCode != KeyCode.None)
					{
						state.activeNow = InputSource.Key(keyCode, Phase.Now) && KeyboardElements.ModifiersMatch(keyCode, modifierKeyFlags, Phase.Now);
						state.activePrevious = InputSource.Key(keyCode, Phase.Previous) && KeyboardElements.ModifiersMatch(keyCode, modifierKeyFlags, Phase.Previous);
						state.wentDown = InputSource.KeyDown(keyCode) && KeyboardElements.ModifiersMatch(keyCode, modifierKeyFlags, Phase.Now);
						state.heldAtEnd = InputSource.Key(keyCode, Phase.Held) && KeyboardElements.ModifiersMatch(keyCode, modifierKeyFlags, Phase.Held);
						state.digital = true;
						state.value = state.activeNow ? 1f : 0f;
					}
					break;
				case ControllerType.Mouse:
					if (MouseElements.IsAxis(elementIdentifierId))
					{
						float now = RangePart(InputSource.MouseAxisNow(elementIdentifierId) * mouseSensitivity);
						float previous = RangePart(InputSource.MouseAxisPrev(elementIdentifierId) * mouseSensitivity);
						state.value = Mathf.Abs(now);
						if (axisRange == AxisRange.Full)
						{
							state.value = now;
							state.positive = (now >= 0f) != negative;
							now = Mathf.Abs(now);
							previous = Mathf.Abs(previous);
						}
						state.activeNow = now > deadZone;
						state.activePrevious = previous > deadZone;
						state.wentDown = state.activeNow && !state.activePrevious;
						state.heldAtEnd = state.activeNow;
					}
					else if (elementIdentifierId >= MouseElements.AxisCount && elementIdentifierId < MouseElements.Count)
					{
						int button = MouseElements.ButtonOf(elementIdentifierId);
						state.activeNow = InputSource.MouseButton(button, Phase.Now);
						state.activePrevious = InputSource.MouseButton(button, Phase.Previous);
						state.wentDown = InputSource.MouseButtonDown(button);
						state.heldAtEnd = InputSource.MouseButton(button, Phase.Held);
						state.digital = true;
						state.value = state.activeNow ? 1f : 0f;
					}
					break;
			}
			if (negative)
			{
				state.value = -state.value;
			}
			return state;
		}

		private float RangePart(float raw)
		{
			switch (axisRange)
			{
				case AxisRange.Positive: return Mathf.Max(raw, 0f);
				case AxisRange.Negative: return Mathf.Max(-raw, 0f);
				default: return raw;
			}
		}
	}

	internal struct ElementState
	{
		public float value;
		public bool digital;
		public bool positive;
		public bool activeNow;
		public bool activePrevious;
		public bool wentDown;
		public bool heldAtEnd;
	}

	/// <summary>What to bind: an element of a controller, its key and modifiers, and the action.</summary>
	public struct ElementAssignment
	{
		public ElementAssignmentType type;
		public int elementMapId;
		public int elementIdentifierId;
		public AxisRange axisRange;
		public KeyCode keyboardKey;
		public ModifierKeyFlags modifierKeyFlags;
		public int actionId;
		public Pole axisContribution;
		public bool invert;

		public ElementAssignment(ControllerType controllerType, ControllerElementType elementType, int elementIdentifierId,
			AxisRange axisRange, KeyCode keyboardKey, ModifierKeyFlags modifierKeyFlags, int actionId, Pole axisContribution, bool invert)
			: this(controllerType, elementType, elementIdentifierId, axisRange, keyboardKey, modifierKeyFlags, actionId, axisContribution, invert, -1)
		{
		}

		public ElementAssignment(ControllerType controllerType, ControllerElementType elementType, int elementIdentifierId,
			AxisRange axisRange, KeyCode keyboardKey, ModifierKeyFlags modifierKeyFlags, int actionId, Pole axisContribution, bool invert, int elementMapId)
		{
			switch (controllerType)
			{
				case ControllerType.Keyboard:
					type = ElementAssignmentType.KeyboardKey;
					break;
				case ControllerType.Mouse:
					type = elementType == ControllerElementType.Axis ? ElementAssignmentType.MouseAxis : ElementAssignmentType.MouseButton;
					break;
				default:
					type = elementType == ControllerElementType.Axis ? ElementAssignmentType.JoystickAxis : ElementAssignmentType.JoystickButton;
					break;
			}
			this.elementMapId = elementMapId;
			this.elementIdentifierId = elementIdentifierId;
			this.axisRange = axisRange;
			this.keyboardKey = keyboardKey;
			this.modifierKeyFlags = modifierKeyFlags;
			this.actionId = actionId;
			this.axisContribution = axisContribution;
			this.invert = invert;
		}

		public ElementAssignmentConflictCheck ToElementAssignmentConflictCheck()
		{
			ElementAssignmentConflictCheck check = new ElementAssignmentConflictCheck();
			check.elementAssignmentType = type;
			check.elementMapId = elementMapId;
			check.elementIdentifierId = elementIdentifierId;
			check.axisRange = axisRange;
			check.keyboardKey = keyboardKey;
			check.modifierKeyFlags = modifierKeyFlags;
			check.actionId = actionId;
			check.axisContribution = axisContribution;
			return check;
		}
	}

	public struct ElementAssignmentConflictCheck
	{
		public ElementAssignmentType elementAssignmentType;
		public int elementMapId;
		public int elementIdentifierId;
		public AxisRange axisRange;
		public KeyCode keyboardKey;
		public ModifierKeyFlags modifierKeyFlags;
		public int actionId;
		public Pole axisContribution;
	}

	/// <summary>An existing binding that an assignment would clash with.</summary>
	public struct ElementAssignmentConflictInfo
	{
		internal ElementAssignmentConflictInfo(bool isUserAssignable, int controllerMapId, int elementMapId, int actionId,
			int elementIdentifierId, KeyCode keyboardKey, ModifierKeyFlags modifierKeyFlags)
		{
			this.isUserAssignable = isUserAssignable;
			this.controllerMapId = controllerMapId;
			this.elementMapId = elementMapId;
			this.actionId = actionId;
			this.elementIdentifierId = elementIdentifierId;
			this.keyboardKey = keyboardKey;
			this.modifierKeyFlags = modifierKeyFlags;
		}

		public bool isUserAssignable { get; private set; }
		public int controllerMapId { get; private set; }
		public int elementMapId { get; private set; }
		public int actionId { get; private set; }
		public int elementIdentifierId { get; private set; }
		public KeyCode keyboardKey { get; private set; }
		public ModifierKeyFlags modifierKeyFlags { get; private set; }
	}

	/// <summary>A player's map with what identifies its controller, for saving.</summary>
	public class ControllerMapSaveData
	{
		internal ControllerMapSaveData(ControllerMap map, Controller controller)
		{
			this.map = map;
			controllerType = map.controllerType;
			controllerId = map.controllerId;
			controllerHardwareIdentifier = controller != null ? controller.hardwareIdentifier : string.Empty;
			mapType = map.GetType();
			mapTypeString = mapType.Name;
		}

		public ControllerMap map { get; private set; }
		public ControllerType controllerType { get; private set; }
		public int controllerId { get; private set; }
		public string controllerHardwareIdentifier { get; private set; }
		public Type mapType { get; private set; }
		public string mapTypeString { get; private set; }
	}

	public class KeyboardMapSaveData : ControllerMapSaveData
	{
		internal KeyboardMapSaveData(ControllerMap map, Controller controller) : base(map, controller) { }
	}

	public class MouseMapSaveData : ControllerMapSaveData
	{
		internal MouseMapSaveData(ControllerMap map, Controller controller) : base(map, controller) { }
	}

	public class JoystickMapSaveData : ControllerMapSaveData
	{
		internal JoystickMapSaveData(ControllerMap map, Joystick joystick) : base(map, joystick)
		{
			joystickHardwareTypeGuid = joystick != null ? joystick.hardwareTypeGuid : Guid.Empty;
		}

		public Guid joystickHardwareTypeGuid { get; private set; }
	}
}
