// Stand-in for UnityEngine (Unity engine): IMGUI (GUI, GUIStyle, GUISkin, Event), Gizmos, Font and TextAnchor/FontStyle - state only, nothing is drawn (OnDrawGizmos is never called; Engine calls OnGUI).
using System;

namespace UnityEngine
{
	public enum TextAnchor { UpperCenter = 1, UpperRight = 2, MiddleCenter = 4 }
	public enum FontStyle { }
	public enum EventType { KeyDown = 4, KeyUp = 5, Repaint = 7 }

	public class Font : Object
	{
		/// <summary>A blank placeholder font (what Resources.Load gives for art without a file).</summary>
		public Font() { }
	}

	[Serializable]
	public class GUIStyleState
	{
		public Texture2D background { get; set; }
		public Color textColor { get; set; } = Color.black;
	}

	[Serializable]
	public class GUIStyle
	{
		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			if (other == null) return;
			name = other.name; font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; wordWrap = other.wordWrap;
			normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
		}

		public string name { get; set; } = "";
		public Font font { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public bool wordWrap { get; set; }
		public GUIStyleState normal { get; set; } = new GUIStyleState();
	}

	public sealed class GUISkin : ScriptableObject
	{
		public GUIStyle box { get; set; } = new GUIStyle { name = "box", alignment = TextAnchor.UpperCenter };
		public GUIStyle label { get; set; } = new GUIStyle { name = "label", wordWrap = true };
		public GUIStyle button { get; set; } = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter };
	}

	/// <summary>IMGUI event: the one that OnGUI is called for (null outside OnGUI).</summary>
	public sealed class Event
	{
		public static Event current { get; set; }
		public EventType type { get; set; }
		public KeyCode keyCode { get; set; }
		public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;
	}

	/// <summary>Immediate-mode GUI: nothing is drawn; controls return their input unchanged (buttons are not pressed).</summary>
	public static class GUI
	{
		public static Color color { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		static GUISkin s_Skin;
		public static GUISkin skin
		{
			get { if (s_Skin == null) s_Skin = ScriptableObject.CreateInstance<GUISkin>(); return s_Skin; }
			set => s_Skin = value;
		}

		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void Box(Rect position, string text, GUIStyle style) { }
		public static bool Button(Rect position, string text) => false;
		public static bool Button(Rect position, string text, GUIStyle style) => false;
		public static string TextField(Rect position, string text) => text;
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) => value;
		public static void DrawTexture(Rect position, Texture image) { }
		/// <summary>The transform of what is drawn (kept; nothing is drawn).</summary>
		public static Matrix4x4 matrix { get; set; } = new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };
	}

	/// <summary>IMGUI helpers: nothing is drawn, so a rotation leaves GUI.matrix as it is.</summary>
	public static class GUIUtility
	{
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { }
	}

	/// <summary>Scene-view drawing helpers: the colour is kept; nothing is drawn.</summary>
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawIcon(Vector3 center, string name) { }
		public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
	}
}
