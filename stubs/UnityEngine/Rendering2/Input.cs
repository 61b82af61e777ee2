// Stand-in for UnityEngine (Unity engine): Input (keyboard, mouse, axes, typed text) read from a simulated state, and UnityStandIn.InputSim that drives it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		public static bool GetKey(KeyCode key) => UnityStandIn.InputState.held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => UnityStandIn.InputState.down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => UnityStandIn.InputState.up.Contains(key);

		public static bool GetMouseButton(int button) => GetKey(UnityStandIn.InputState.MouseKey(button));
		public static bool GetMouseButtonDown(int button) => GetKeyDown(UnityStandIn.InputState.MouseKey(button));
		public static bool GetMouseButtonUp(int button) => GetKeyUp(UnityStandIn.InputState.MouseKey(button));

		public static Vector3 mousePosition => UnityStandIn.InputState.mousePosition;
		public static Vector2 mouseScrollDelta => UnityStandIn.InputState.scrollDelta;
		/// <summary>
		/// Always true here, whatever devices exist; in Unity this reports whether a mouse is
		/// present.
		/// </summary>
		public static bool mousePresent => true;

		/// <summary>
		/// No smoothing: unlike Unity's GetAxis, a held arrow gives the full 1 in the first frame,
		/// with no ramp up or fall back.
		/// </summary>
		public static float GetAxis(string axisName) => UnityStandIn.InputState.Axis(axisName);
		public static float GetAxisRaw(string axisName)
		{
			float v = UnityStandIn.InputState.Axis(axisName);
			// Every axis, mouse and InputSim axes included, is reduced to its sign; Unity's
			// GetAxisRaw passes mouse deltas through unchanged.
			return v > 0f ? 1f : v < 0f ? -1f : 0f;
		}
		public static bool GetButtonDown(string buttonName) => UnityStandIn.InputState.Button(buttonName, UnityStandIn.InputState.down);
		public static bool anyKeyDown => UnityStandIn.InputState.down.Count > 0;
		public static string inputString => UnityStandIn.InputState.inputString;

		public static bool simulateMouseWithTouches { get; set; } = true;
	}
}

namespace UnityStandIn
{
	using UnityEngine;

	/// <summary>The simulated device state that UnityEngine.Input reads. Down/Up flags and typed text last one frame.</summary>
	internal static class InputState
	{
		internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
		internal static Vector3 mousePosition;
		internal static Vector3 lastFrameMousePosition;
		internal static Vector2 scrollDelta;
		internal static string inputString = "";

		static InputState()
		{
			Engine.OnPostLateUpdate += EndFrame;
			Engine.OnReset += Clear;
		}

		internal static void Init() { }

		static void EndFrame()
		{
			down.Clear();
			up.Clear();
			inputString = "";
			scrollDelta = Vector2.zero;
			lastFrameMousePosition = mousePosition;
		}

		internal static void Clear()
		{
			held.Clear(); down.Clear(); up.Clear(); axes.Clear();
			mousePosition = Vector3.zero; lastFrameMousePosition = Vector3.zero; scrollDelta = Vector2.zero;
			inputString = "";
		}

		internal static KeyCode MouseKey(int button) => button >= 0 && button <= 6 ? KeyCode.Mouse0 + button : KeyCode.None;

		static readonly Dictionary<string, KeyCode> names = new Dictionary<string, KeyCode>(StringComparer.OrdinalIgnoreCase)
		{
			{ "space", KeyCode.Space }, { "return", KeyCode.Return }, { "enter", KeyCode.KeypadEnter }, { "escape", KeyCode.Escape },
			{ "backspace", KeyCode.Backspace }, { "tab", KeyCode.Tab }, { "delete", KeyCode.Delete }, { "insert", KeyCode.Insert },
			{ "home", KeyCode.Home }, { "end", KeyCode.End }, { "page up", KeyCode.PageUp }, { "page down", KeyCode.PageDown },
			{ "up", KeyCode.UpArrow }, { "down", KeyCode.DownArrow }, { "left", KeyCode.LeftArrow }, { "right", KeyCode.RightArrow },
			{ "left shift", KeyCode.LeftShift }, { "right shift", KeyCode.RightShift }, { "left ctrl", KeyCode.LeftControl },
			{ "right ctrl", KeyCode.RightControl }, { "left alt", KeyCode.LeftAlt }, { "right alt", KeyCode.RightAlt },
			{ "left cmd", KeyCode.LeftCommand }, { "right cmd", KeyCode.RightCommand }, { "caps lock", KeyCode.CapsLock },
			{ "numlock", KeyCode.Numlock }, { "scroll lock", KeyCode.ScrollLock }, { "alt gr", KeyCode.AltGr },
			{ "[+]", KeyCode.KeypadPlus }, { "[-]", KeyCode.KeypadMinus }, { "[*]", KeyCode.KeypadMultiply }, { "[/]", KeyCode.KeypadDivide },
			{ "[.]", KeyCode.KeypadPeriod }, { "equals", KeyCode.KeypadEquals }, { "-", KeyCode.Minus }, { "=", KeyCode.Equals },
			{ ",", KeyCode.Comma }, { ".", KeyCode.Period }, { "/", KeyCode.Slash }, { ";", KeyCode.Semicolon }, { "'", KeyCode.Quote },
			{ "[", KeyCode.LeftBracket }, { "]", KeyCode.RightBracket }, { "\\", KeyCode.Backslash }, { "`", KeyCode.BackQuote },
		};

		static bool Any(HashSet<KeyCode> set, params KeyCode[] keys)
		{
			foreach (var k in keys) if (set.Contains(k)) return true;
			return false;
		}

		/// <summary>Default input-manager axes: an axis set by InputSim wins; else Horizontal/Vertical from the arrows and WASD, Mouse X/Y from the mouse movement, Mouse ScrollWheel from the wheel.</summary>
		internal static float Axis(string axisName)
		{
			if (axes.TryGetValue(axisName, out float v)) return v;
			switch (axisName)
			{
				case "Horizontal":
					return (Any(held, KeyCode.RightArrow, KeyCode.D) ? 1f : 0f) - (Any(held, KeyCode.LeftArrow, KeyCode.A) ? 1f : 0f);
				case "Vertical":
					return (Any(held, KeyCode.UpArrow, KeyCode.W) ? 1f : 0f) - (Any(held, KeyCode.DownArrow, KeyCode.S) ? 1f : 0f);
				case "Mouse X":
					return (mousePosition.x - lastFrameMousePosition.x) * 0.1f;
				case "Mouse Y":
					return (mousePosition.y - lastFrameMousePosition.y) * 0.1f;
				case "Mouse ScrollWheel":
					return scrollDelta.y * 0.1f;
				default:
					// An axis name that is not defined gives 0 here; Unity throws an
					// ArgumentException for it.
					return 0f;
			}
		}

		/// <summary>Default input-manager buttons.</summary>
		internal static bool Button(string buttonName, HashSet<KeyCode> set)
		{
			switch (buttonName)
			{
				case "Submit": return Any(set, KeyCode.Return, KeyCode.KeypadEnter, KeyCode.JoystickButton0);
				case "Cancel": return Any(set, KeyCode.Escape, KeyCode.JoystickButton1);
				case "Fire1": return Any(set, KeyCode.LeftControl, KeyCode.Mouse0, KeyCode.JoystickButton0);
				case "Fire2": return Any(set, KeyCode.LeftAlt, KeyCode.Mouse1, KeyCode.JoystickButton1);
				case "Fire3": return Any(set, KeyCode.LeftShift, KeyCode.Mouse2, KeyCode.JoystickButton2);
				case "Jump": return Any(set, KeyCode.Space, KeyCode.JoystickButton3);
				case "Horizontal": return Any(set, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.A, KeyCode.D);
				case "Vertical": return Any(set, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.W, KeyCode.S);
				default:
					if (axes.TryGetValue(buttonName, out float v)) return v != 0f && set == held;
					// An unknown button name gives false here; Unity throws an ArgumentException
					// for it.
					return false;
			}
		}
	}

	/// <summary>Stand-in-only control of the simulated input device (tests drive the game through it).
	/// Press/Release and clicks set the Down/Up flags for the current frame; they clear after LateUpdate.</summary>
	public static class InputSim
	{
		public static void Press(KeyCode key)
		{
			if (InputState.held.Add(key)) InputState.down.Add(key);
		}

		public static void Release(KeyCode key)
		{
			if (InputState.held.Remove(key)) InputState.up.Add(key);
		}

		/// <summary>Press and release in the same frame (GetKeyDown and GetKeyUp both true for that frame).</summary>
		public static void Tap(KeyCode key)
		{
			InputState.Init();
			InputState.down.Add(key);
			InputState.up.Add(key);
			InputState.held.Remove(key);
		}

		public static void SetMousePosition(Vector3 position) { InputState.Init(); InputState.mousePosition = new Vector3(position.x, position.y, 0f); }
		public static void SetMousePosition(float x, float y) => SetMousePosition(new Vector3(x, y, 0f));

		public static void PressMouse(int button) => Press(InputState.MouseKey(button));
		public static void ReleaseMouse(int button) => Release(InputState.MouseKey(button));

		/// <summary>A full click this frame: button down and up together.</summary>
		public static void ClickMouse(int button) => Tap(InputState.MouseKey(button));

		/// <summary>Click at a screen position.</summary>
		public static void ClickMouse(int button, Vector3 position)
		{
			SetMousePosition(position);
			ClickMouse(button);
		}

		public static void Scroll(float y) { InputState.Init(); InputState.scrollDelta = new Vector2(0f, y); }

		/// <summary>Sets a named axis (GetAxis returns it until ClearAxis).</summary>
		public static void SetAxis(string axisName, float value) { InputState.Init(); InputState.axes[axisName] = value; }
		public static void ClearAxis(string axisName) => InputState.axes.Remove(axisName);

		/// <summary>Text typed this frame (Input.inputString): '\b' is backspace, '\n' or '\r' is return.</summary>
		public static void Type(string text) { InputState.Init(); InputState.inputString += text; }

		/// <summary>Clears every simulated device state.</summary>
		public static void Reset() => InputState.Clear();
	}
}
