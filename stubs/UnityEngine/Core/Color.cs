// Stand-in for UnityEngine (Unity engine): Color and Color32 value types.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Color : IEquatable<Color>
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) : this(r, g, b, 1f) { }

		public float this[int index]
		{
			get { switch (index) { case 0: return r; case 1: return g; case 2: return b; case 3: return a; default: throw new IndexOutOfRangeException("Invalid Color index(" + index + ")!"); } }
			set { switch (index) { case 0: r = value; break; case 1: g = value; break; case 2: b = value; break; case 3: a = value; break; default: throw new IndexOutOfRangeException("Invalid Color index(" + index + ")!"); } }
		}

		public static Color red => new Color(1f, 0f, 0f, 1f);
		public static Color green => new Color(0f, 1f, 0f, 1f);
		public static Color blue => new Color(0f, 0f, 1f, 1f);
		public static Color white => new Color(1f, 1f, 1f, 1f);
		public static Color black => new Color(0f, 0f, 0f, 1f);
		public static Color yellow => new Color(1f, 0.921568632f, 0.0156862754f, 1f);
		public static Color cyan => new Color(0f, 1f, 1f, 1f);
		public static Color magenta => new Color(1f, 0f, 1f, 1f);
		public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1f);
		public static Color grey => new Color(0.5f, 0.5f, 0.5f, 1f);
		public static Color clear => new Color(0f, 0f, 0f, 0f);

		public static Color Lerp(Color a, Color b, float t) { t = Mathf.Clamp01(t); return LerpUnclamped(a, b, t); }
		public static Color LerpUnclamped(Color a, Color b, float t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);

		public static Color operator +(Color a, Color b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
		public static Color operator -(Color a, Color b) => new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a);
		public static Color operator *(Color a, Color b) => new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);
		public static Color operator *(Color a, float b) => new Color(a.r * b, a.g * b, a.b * b, a.a * b);
		public static Color operator *(float b, Color a) => new Color(a.r * b, a.g * b, a.b * b, a.a * b);
		public static Color operator /(Color a, float b) => new Color(a.r / b, a.g / b, a.b / b, a.a / b);
		public static bool operator ==(Color lhs, Color rhs) => (Vector4)lhs == (Vector4)rhs;
		public static bool operator !=(Color lhs, Color rhs) => !(lhs == rhs);
		public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);

		public bool Equals(Color o) => r == o.r && g == o.g && b == o.b && a == o.a;
		public override bool Equals(object other) => other is Color c && Equals(c);
		public override int GetHashCode() => ((Vector4)this).GetHashCode();
		public override string ToString()
		{
			var c = CultureInfo.InvariantCulture;
			return "RGBA(" + r.ToString("F3", c) + ", " + g.ToString("F3", c) + ", " + b.ToString("F3", c) + ", " + a.ToString("F3", c) + ")";
		}
	}

	[Serializable]
	public struct Color32 : IEquatable<Color32>
	{
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

		static byte ToByte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);
		public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
		public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
		public bool Equals(Color32 o) => r == o.r && g == o.g && b == o.b && a == o.a;
		public override bool Equals(object o) => o is Color32 c && Equals(c);
		public override int GetHashCode() => r | (g << 8) | (b << 16) | (a << 24);
		public override string ToString() => "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")";
	}

	public static class ColorUtility
	{
		public static string ToHtmlStringRGBA(Color color)
		{
			Color32 c = color;
			return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2") + c.a.ToString("X2");
		}
		/// <summary>
		/// Only the names below are known here, each mapped to this struct's own static color.
		/// Unity's list is longer (orange, purple, navy and more) and uses the HTML values, so
		/// "green" there parses to #008000, not to Color.green.
		/// </summary>
		public static bool TryParseHtmlString(string htmlString, out Color color)
		{
			color = new Color(1f, 1f, 1f, 1f);
			if (string.IsNullOrEmpty(htmlString)) return false;
			string s = htmlString.Trim();
			if (s.StartsWith("#")) s = s.Substring(1);
			else
			{
				switch (s.ToLowerInvariant())
				{
					case "red": color = Color.red; return true;
					case "green": color = Color.green; return true;
					case "blue": color = Color.blue; return true;
					case "white": color = Color.white; return true;
					case "black": color = Color.black; return true;
					case "yellow": color = Color.yellow; return true;
					case "cyan": color = Color.cyan; return true;
					case "magenta": color = Color.magenta; return true;
					case "grey": case "gray": color = Color.gray; return true;
					case "clear": color = Color.clear; return true;
				}
				return false;
			}
			if (s.Length == 3 || s.Length == 4)
			{
				string e = "";
				foreach (char ch in s) e += new string(ch, 2);
				s = e;
			}
			if (s.Length != 6 && s.Length != 8) return false;
			if (!uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v)) return false;
			if (s.Length == 6) v = (v << 8) | 0xFF;
			color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
			return true;
		}
	}
}
