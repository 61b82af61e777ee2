// Stand-in for Rewired (input system): keyboard, mouse and joystick controllers, their elements and polling results, read from the UnityEngine.Input stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Rewired
{
	public abstract class Controller
	{
		public int id { get; internal set; }
		public ControllerType type { get; internal set; }
		public string name { get; internal set; }
		public string hardwareIdentifier { get; internal set; }

		/// <summary>The name of this controller's map type ("KeyboardMap", "MouseMap", "JoystickMap").</summary>
		public abstract string mapTypeString { get; }

		internal abstract IEnumerable<ControllerPollingInfo> ElementsActive(bool downThisFrameOnly);

		internal abstract bool AnyButton();

		internal abstract bool AnyButtonDown();
	}

	public sealed class Keyboard : Controller
	{
		internal Keyboard()
		{
			id = 0;
			type = ControllerType.Keyboard;
			name = "Keyboard";
			hardwareIdentifier = "Keyboard";
		}

		public override string mapTypeString { get { return "KeyboardMap"; } }

		public bool GetKeyDown(KeyCode keyCode)
		{
			return InputSource.KeyDown(keyCode);
		}

		/// <summary>Every keyboard key held (or tapped) this frame, in key-code order.</summary>
		public IEnumerable<ControllerPollingInfo> PollForAllKeys()
		{
			return ElementsActive(false);
		}

		internal override IEnumerable<ControllerPollingInfo> ElementsActive(bool downThisFrameOnly)
		{
			List<ControllerPollingInfo> result = new List<ControllerPollingInfo>();
			foreach (KeyCode key in KeyboardElements.AllKeys)
			{
				if (downThisFrameOnly ? !InputSource.KeyDown(key) : !InputSource.Key(key, Phase.Now))
				{
					continue;
				}
				result.Add(PollingInfoFor(key));
			}
			return result;
		}

		internal ControllerPollingInfo PollingInfoFor(KeyCode key)
		{
			return new ControllerPollingInfo(true, id, name, ControllerType.Keyboard, ControllerElementType.Button,
				KeyboardElements.IndexOf(key), (int)key, KeyboardElements.GetName(key), key, Pole.Positive);
		}

		internal override bool AnyButton()
		{
			return KeyboardElements.AllKeys.Any(k => InputSource.Key(k, Phase.Now));
		}

		internal override bool AnyButtonDown()
		{
			return KeyboardElements.AllKeys.Any(InputSource.KeyDown);
		}

		public static bool IsModifierKey(KeyCode keyCode)
		{
			return KeyCodeToModifierKeyFlags(keyCode) != ModifierKeyFlags.None;
		}

		public static ModifierKeyFlags KeyCodeToModifierKeyFlags(KeyCode keyCode)
		{
			switch (keyCode)
			{
				case KeyCode.LeftControl:
				case KeyCode.RightControl:
					return ModifierKeyFlags.Control;
				case KeyCode.LeftAlt:
				case KeyCode.RightAlt:
					return ModifierKeyFlags.Alt;
				case KeyCode.LeftShift:
				case KeyCode.RightShift:
					return ModifierKeyFlags.Shift;
				case KeyCode.LeftCommand:
				case KeyCode.RightCommand:
					return ModifierKeyFlags.Command;
				default:
					return ModifierKeyFlags.None;
			}
		}

		/// <summary>The set flags joined with " + ", e.g. "Control + Shift"; "None" when no flag is set.</summary>
		public static string ModifierKeyFlagsToString(ModifierKeyFlags flags)
		{
			StringBuilder sb = new StringBuilder();
			foreach (ModifierKey key in KeyboardElements.ModifierOrder)
			{
				if ((flags & KeyboardElements.FlagOf(key)) != 0)
				{
					if (sb.Length > 0)
					{
						sb.Append(" + ");
					}
					sb.Append(key.ToString());
				}
			}
			return sb.Length > 0 ? sb.ToString() : ModifierKey.None.ToString();
		}
	}

	public sealed class Mouse : Controller
	{
		internal Mouse()
		{
			id = 0;
			type = ControllerType.Mouse;
			name = "Mouse";
			hardwareIdentifier = "Mouse";
		}

		public override string mapTypeString { get { return "MouseMap"; } }

		internal override IEnumerable<ControllerPollingInfo> ElementsActive(bool downThisFrameOnly)
		{
			List<ControllerPollingInfo> result = new List<ControllerPollingInfo>();
			for (int i = 0; i < MouseElements.Count; i++)
			{
				if (MouseElements.IsAxis(i))
				{
					float now = InputSource.MouseAxisNow(i);
					if (now == 0f || (downThisFrameOnly && InputSource.MouseAxisPrev(i) != 0f))
					{
						continue;
					}
					result.Add(new ControllerPollingInfo(true, id, name, ControllerType.Mouse, ControllerElementType.Axis,
						i, i, MouseElements.GetName(i), KeyCode.None, now > 0f ? Pole.Positive : Pole.Negative));
				}
				else
				{
					int button = MouseElements.ButtonOf(i);
					if (downThisFrameOnly ? !InputSource.MouseButtonDown(button) : !InputSource.MouseButton(button, Phase.Now))
					{
						continue;
					}
					result.Add(new ControllerPollingInfo(true, id, name, ControllerType.Mouse, ControllerElementType.Button,
						i, i, MouseElements.GetName(i), KeyCode.None, Pole.Positive));
				}
			}
			return result;
		}

		internal override bool AnyButton()
		{
			for (int b = 0; b < MouseElements.ButtonCount; b++)
			{
				if (InputSource.MouseButton(b, Phase.Now))
				{
					return true;
				}
			}
			return false;
		}

		internal override bool AnyButtonDown()
		{
			for (int b = 0; b < MouseElements.ButtonCount; b++)
			{
				if (InputSource.MouseButtonDown(b))
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>No joystick is ever connected here; the type exists for the maps and casts that name it.</summary>
	public sealed class Joystick : Controller
	{
		public Guid hardwareTypeGuid { get; internal set; }

		public override string mapTypeString { get { return "JoystickMap"; } }

		internal override IEnumerable<ControllerPollingInfo> ElementsActive(bool downThisFrameOnly)
		{
			return Enumerable.Empty<ControllerPollingInfo>();
		}

		internal override bool AnyButton()
		{
			return false;
		}

		internal override bool AnyButtonDown()
		{
			return false;
		}
	}

	/// <summary>The result of polling a controller for an element.</summary>
	public struct ControllerPollingInfo
	{
		internal ControllerPollingInfo(bool success, int controllerId, string controllerName, ControllerType controllerType,
			ControllerElementType elementType, int elementIndex, int elementIdentifierId, string elementIdentifierName,
			KeyCode keyboardKey, Pole axisPole)
		{
			this.success = success;
			this.controllerId = controllerId;
			this.controllerName = controllerName;
			this.controllerType = controllerType;
			this.elementType = elementType;
			this.elementIndex = elementIndex;
			this.elementIdentifierId = elementIdentifierId;
			this.elementIdentifierName = elementIdentifierName;
			this.keyboardKey = keyboardKey;
			this.axisPole = axisPole;
		}

		public bool success { get; private set; }
		public int controllerId { get; private set; }
		public string controllerName { get; private set; }
		public ControllerType controllerType { get; private set; }
		public ControllerElementType elementType { get; private set; }
		public int elementIndex { get; private set; }
		public int elementIdentifierId { get; private set; }
		public string elementIdentifierName { get; private set; }
		public KeyCode keyboardKey { get; private set; }
		public Pole axisPole { get; private set; }
	}

	/// <summary>The keyboard's elements: every KeyCode that is not a mouse or joystick code.</summary>
	internal static class KeyboardElements
	{
		public static readonly ModifierKey[] ModifierOrder = { ModifierKey.Control, ModifierKey.Alt, ModifierKey.Shift, ModifierKey.Command };

		private static KeyCode[] _allKeys;
		private static Dictionary<KeyCode, int> _index;

		public static KeyCode[] AllKeys
		{
			get
			{
				if (_allKeys == null)
				{
					_allKeys = Enum.GetValues(typeof(KeyCode)).Cast<KeyCode>()
						.Where(k => k != KeyCode.None)
						.Where(k => !k.ToString().StartsWith("Mouse", StringComparison.Ordinal) && !k.ToString().StartsWith("Joystick", StringComparison.Ordinal))
						.Distinct()
						.OrderBy(k => (int)k)
						.ToArray();
					_index = new Dictionary<KeyCode, int>();
					for (int i = 0; i < _allKeys.Length; i++)
					{
						_index[_allKeys[i]] = i;
					}
				}
				return _allKeys;
			}
		}

		private static KeyCode[] _modifierKeyCodes;

		public static KeyCode[] ModifierKeyCodes
		{
			get
			{
				if (_modifierKeyCodes == null)
				{
					_modifierKeyCodes = AllKeys.Where(Keyboard.IsModifierKey).ToArray();
				}
				return _modifierKeyCodes;
			}
		}

		public static int IndexOf(KeyCode key)
		{
			KeyCode[] keys = AllKeys;
			int i;
			return _index.TryGetValue(key, out i) ? i : -1;
		}

		public static ModifierKeyFlags FlagOf(ModifierKey key)
		{
			switch (key)
			{
				case ModifierKey.Control: return ModifierKeyFlags.Control;
				case ModifierKey.Alt: return ModifierKeyFlags.Alt;
				case ModifierKey.Shift: return ModifierKeyFlags.Shift;
				case ModifierKey.Command: return ModifierKeyFlags.Command;
				default: return ModifierKeyFlags.None;
			}
		}

		/// <summary>The n-th set modifier (1-based) in the order Control, Alt, Shift, Command.</summary>
		public static ModifierKey NthModifier(ModifierKeyFlags flags, int n)
		{
			foreach (ModifierKey key in ModifierOrder)
			{
				if ((flags & FlagOf(key)) != 0 && --n == 0)
				{
					return key;
				}
			}
			return ModifierKey.None;
		}

		/// <summary>The modifier groups (Control, Alt, Shift, Command) with a key held in the given phase.</summary>
		public static ModifierKeyFlags HeldFlags(Phase phase)
		{
			ModifierKeyFlags held = ModifierKeyFlags.None;
			foreach (KeyCode k in ModifierKeyCodes)
			{
				if (InputSource.Key(k, phase))
				{
					held |= Keyboard.KeyCodeToModifierKeyFlags(k);
				}
			}
			return held;
		}

		/// <summary>
		/// Whether the held modifiers fit a binding: a binding of an ordinary key needs exactly its
		/// modifiers (so "1" does not fire while Ctrl+1 is pressed); a binding of a modifier key itself
		/// needs at least its modifiers.
		/// </summary>
		public static bool ModifiersMatch(KeyCode key, ModifierKeyFlags flags, Phase phase)
		{
			ModifierKeyFlags held = HeldFlags(phase);
			if (Keyboard.IsModifierKey(key))
			{
				return (held & flags) == flags;
			}
			return held == flags;
		}

		/// <summary>
		/// A readable element name: "Alpha1" gives "1", "LeftShift" gives "Left Shift", "Keypad5"
		/// gives "Keypad 5", "None" stays "None".
		/// </summary>
		public static string GetName(KeyCode key)
		{
			string raw = key.ToString();
			if (raw.StartsWith("Alpha", StringComparison.Ordinal) && raw.Length == 6 && char.IsDigit(raw[5]))
			{
				return raw.Substring(5);
			}
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < raw.Length; i++)
			{
				char c = raw[i];
				if (i > 0 && ((char.IsUpper(c) && !char.IsUpper(raw[i - 1])) || (char.IsDigit(c) && !char.IsDigit(raw[i - 1]))))
				{
					sb.Append(' ');
				}
				sb.Append(c);
			}
			return sb.ToString();
		}
	}

	/// <summary>
	/// The mouse's elements by index (= element identifier id): the three axes, then the buttons
	/// Mouse0 to Mouse6.
	/// </summary>
	internal static class MouseElements
	{
		private static readonly string[] Names =
		{
			"Mouse Horizontal", "Mouse Vertical", "Mouse Wheel",
			"Left Mouse Button", "Right Mouse Button", "Mouse Button 3", "Mouse Button 4",
			"Mouse Button 5", "Mouse Button 6", "Mouse Button 7"
		};

		public const int AxisCount = 3;
		public const int ButtonCount = 7;

		public static int Count { get { return Names.Length; } }

		public static bool IsAxis(int index)
		{
			return index >= 0 && index < AxisCount;
		}

		public static int ButtonOf(int index)
		{
			return index - AxisCount;
		}

		public static string GetName(int index)
		{
			return index >= 0 && index < Names.Length ? Names[index] : "None";
		}

		public static int IndexOf(string name)
		{
			return Array.IndexOf(Names, name);
		}

		public static string UnityAxisName(int index)
		{
			switch (index)
			{
				case 0: return "Mouse X";
				case 1: return "Mouse Y";
				default: return "Mouse ScrollWheel";
			}
		}
	}

	internal enum Phase
	{
		/// <summary>Active at some point of this frame (held now, or pressed and released this frame).</summary>
		Now,
		/// <summary>Active at the end of the previous frame.</summary>
		Previous,
		/// <summary>Still held at the end of this frame.</summary>
		Held
	}

	/// <summary>
	/// Reads device state from the UnityEngine.Input stand-in. A key's state on the previous frame
	/// comes from Input's edges (held and not pressed this frame, or released this frame); the
	/// mouse axes of the previous frame are kept at the start of each frame.
	/// </summary>
	internal static class InputSource
	{
		private static readonly float[] _prevAxes = new float[MouseElements.AxisCount];
		private static readonly float[] _lastAxes = new float[MouseElements.AxisCount];

		public static bool Key(KeyCode key, Phase phase)
		{
			switch (phase)
			{
				case Phase.Now: return Input.GetKey(key) || Input.GetKeyDown(key);
				case Phase.Previous: return (Input.GetKey(key) || Input.GetKeyUp(key)) && !Input.GetKeyDown(key);
				default: return Input.GetKey(key);
			}
		}

		public static bool KeyDown(KeyCode key)
		{
			return Input.GetKeyDown(key);
		}

		public static bool MouseButton(int button, Phase phase)
		{
			switch (phase)
			{
				case Phase.Now: return Input.GetMouseButton(button) || Input.GetMouseButtonDown(button);
				case Phase.Previous: return (Input.GetMouseButton(button) || Input.GetMouseButtonUp(button)) && !Input.GetMouseButtonDown(button);
				default: return Input.GetMouseButton(button);
			}
		}

		public static bool MouseButtonDown(int button)
		{
			return Input.GetMouseButtonDown(button);
		}

		public static float MouseAxisNow(int index)
		{
			return Input.GetAxis(MouseElements.UnityAxisName(index));
		}

		public static float MouseAxisPrev(int index)
		{
			return _prevAxes[index];
		}

		/// <summary>Called before each frame's updates: this frame's axes become the next frame's previous values.</summary>
		internal static void BeginFrame()
		{
			for (int i = 0; i < _prevAxes.Length; i++)
			{
				_prevAxes[i] = _lastAxes[i];
				_lastAxes[i] = MouseAxisNow(i);
			}
		}

		internal static void Clear()
		{
			Array.Clear(_prevAxes, 0, _prevAxes.Length);
			Array.Clear(_lastAxes, 0, _lastAxes.Length);
		}
	}
}
