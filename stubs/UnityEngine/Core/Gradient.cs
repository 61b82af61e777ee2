// Stand-in for UnityEngine (Unity engine): Gradient with colour and alpha keys.
using System;

namespace UnityEngine
{
	/// <summary>
	/// GradientMode has no members here, unlike Unity's, which has Blend and Fixed.
	/// </summary>
	public enum GradientMode { }

	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;
		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;
		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	[Serializable]
	public class Gradient : IEquatable<Gradient>
	{
		[SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		[SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
		public GradientMode mode;
		public GradientAlphaKey[] alphaKeys { get => (GradientAlphaKey[])m_AlphaKeys.Clone(); set => m_AlphaKeys = Sorted(value); }

		static GradientColorKey[] Sorted(GradientColorKey[] k)
		{
			var c = (GradientColorKey[])(k ?? new GradientColorKey[0]).Clone();
			Array.Sort(c, (p, q) => p.time.CompareTo(q.time));
			return c;
		}
		static GradientAlphaKey[] Sorted(GradientAlphaKey[] k)
		{
			var c = (GradientAlphaKey[])(k ?? new GradientAlphaKey[0]).Clone();
			Array.Sort(c, (p, q) => p.time.CompareTo(q.time));
			return c;
		}

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			m_ColorKeys = Sorted(colorKeys);
			m_AlphaKeys = Sorted(alphaKeys);
		}

		public bool Equals(Gradient other) => ReferenceEquals(this, other);
	}
}
