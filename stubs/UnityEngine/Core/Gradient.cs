// Stand-in for UnityEngine (Unity engine): Gradient with colour and alpha keys.
using System;

namespace UnityEngine
{
	public enum GradientMode { Blend = 0, Fixed = 1 }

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

		public GradientColorKey[] colorKeys { get => (GradientColorKey[])m_ColorKeys.Clone(); set => m_ColorKeys = Sorted(value); }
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

		public Color Evaluate(float time)
		{
			Color c = Color.white;
			if (m_ColorKeys.Length > 0)
			{
				c = m_ColorKeys[m_ColorKeys.Length - 1].color;
				if (time <= m_ColorKeys[0].time) c = m_ColorKeys[0].color;
				else
					for (int i = 0; i < m_ColorKeys.Length - 1; i++)
					{
						var a = m_ColorKeys[i]; var b = m_ColorKeys[i + 1];
						if (time >= a.time && time <= b.time)
						{
							if (mode == GradientMode.Fixed) { c = b.color; break; }
							float t = b.time > a.time ? (time - a.time) / (b.time - a.time) : 0f;
							c = Color.LerpUnclamped(a.color, b.color, t);
							break;
						}
					}
			}
			float alpha = 1f;
			if (m_AlphaKeys.Length > 0)
			{
				alpha = m_AlphaKeys[m_AlphaKeys.Length - 1].alpha;
				if (time <= m_AlphaKeys[0].time) alpha = m_AlphaKeys[0].alpha;
				else
					for (int i = 0; i < m_AlphaKeys.Length - 1; i++)
					{
						var a = m_AlphaKeys[i]; var b = m_AlphaKeys[i + 1];
						if (time >= a.time && time <= b.time)
						{
							if (mode == GradientMode.Fixed) { alpha = b.alpha; break; }
							float t = b.time > a.time ? (time - a.time) / (b.time - a.time) : 0f;
							alpha = Mathf.LerpUnclamped(a.alpha, b.alpha, t);
							break;
						}
					}
			}
			c.a = alpha;
			return c;
		}

		public bool Equals(Gradient other) => ReferenceEquals(this, other);
	}
}
