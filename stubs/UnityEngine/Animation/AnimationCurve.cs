// Stand-in for UnityEngine (Unity animation): AnimationCurve with Hermite interpolation between Keyframes, WrapMode.
using System;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8
	}

	[Serializable]
	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;
	}

	/// <summary>
	/// A curve through its keys: cubic Hermite segments from each key's outTangent to the next key's inTangent
	/// (an infinite tangent holds the value: a step). Outside the keys it clamps, loops or ping-pongs by the wrap modes.
	/// In data files: {"keys": [{"time": 0, "value": 0, "inTangent": 0, "outTangent": 1}, ...]}.
	/// </summary>
	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys = new Keyframe[0];
		public WrapMode preWrapMode = WrapMode.ClampForever;
		public WrapMode postWrapMode = WrapMode.ClampForever;

		public AnimationCurve() { }

		public int length { get { return keys != null ? keys.Length : 0; } }

		void Sort()
		{
			if (keys == null) { keys = new Keyframe[0]; return; }
			for (int i = 1; i < keys.Length; i++)
			{
				if (keys[i].time < keys[i - 1].time)
				{
					Array.Sort(keys, (a, b) => a.time.CompareTo(b.time));
					return;
				}
			}
		}

		public float Evaluate(float time)
		{
			Sort();
			int n = keys.Length;
			if (n == 0) return 0f;
			if (n == 1) return keys[0].value;
			float start = keys[0].time, end = keys[n - 1].time, span = end - start;
			if (time < start) time = Wrap(time, start, span, preWrapMode);
			else if (time > end) time = Wrap(time, start, span, postWrapMode);
			if (time <= start) return keys[0].value;
			if (time >= end) return keys[n - 1].value;

			int lo = 0, hi = n - 1;
			while (hi - lo > 1)
			{
				int mid = (lo + hi) >> 1;
				if (keys[mid].time <= time) lo = mid; else hi = mid;
			}
			return Segment(keys[lo], keys[hi], time);
		}

		static float Wrap(float time, float start, float span, WrapMode mode)
		{
			if (span <= 0f) return start;
			switch (mode)
			{
				case WrapMode.Loop:
					return start + Mathf.Repeat(time - start, span);
				case WrapMode.PingPong:
					return start + Mathf.PingPong(time - start, span);
				default:
					return time;
			}
		}

		static float Segment(Keyframe a, Keyframe b, float time)
		{
			float dt = b.time - a.time;
			if (dt <= 0f) return a.value;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			float t = (time - a.time) / dt;
			float t2 = t * t, t3 = t2 * t;
			float h00 = 2f * t3 - 3f * t2 + 1f;
			float h10 = t3 - 2f * t2 + t;
			float h01 = -2f * t3 + 3f * t2;
			float h11 = t3 - t2;
			return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
		}

		public override bool Equals(object o)
		{
			var other = o as AnimationCurve;
			if (other == null) return false;
			if (ReferenceEquals(this, other)) return true;
			if (other.length != length || other.preWrapMode != preWrapMode || other.postWrapMode != postWrapMode) return false;
			for (int i = 0; i < length; i++)
				if (!keys[i].Equals(other.keys[i])) return false;
			return true;
		}

		public override int GetHashCode()
		{
			return length.GetHashCode();
		}
	}
}
