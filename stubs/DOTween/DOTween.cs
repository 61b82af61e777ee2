// Stand-in for DOTween (tweening): DOTween.To, Tween/Tweener with ease, delay, loops and callbacks, run on the frame loop (src imports DG.Tweening but calls nothing yet; this is the plain core).

using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);
	public delegate void TweenCallback();

	public enum Ease
	{
		Unset = 0,
		InQuad = 5,
		OutQuad = 6,
		InOutQuad = 7
	}

	public enum LoopType
	{
		Restart = 0,
		Yoyo = 1
	}

	/// <summary>
	/// Runs every active tween each frame (before the behaviours' Update), on scaled time unless a
	/// tween is set to independent update.
	/// </summary>
	public static class DOTween
	{
		private static readonly List<Tween> _tweens = new List<Tween>();
		private static bool _hooked;

		public static Ease defaultEaseType = Ease.OutQuad;

		/// <summary>A tween that moves a float from its current value to endValue over duration seconds.</summary>
		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			Tweener t = new Tweener(getter, setter, endValue, duration);
			Add(t);
			return t;
		}

		/// <summary>Kills the tweens whose target is targetOrId; returns how many.</summary>
		public static int Kill(object targetOrId, bool complete = false)
		{
			int count = 0;
			foreach (Tween t in _tweens.ToArray())
			{
				if (t.active && Equals(t.target, targetOrId))
				{
					t.Kill(complete);
					count++;
				}
			}
			return count;
		}

		private static void Add(Tween t)
		{
			if (!_hooked)
			{
				_hooked = true;
				UnityStandIn.Engine.OnPreUpdate += Update;
				UnityStandIn.Engine.OnReset += () => _tweens.Clear();
			}
			_tweens.Add(t);
		}

		private static void Update()
		{
			foreach (Tween t in _tweens.ToArray())
			{
				if (t.active)
				{
					t.Advance(t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
				}
			}
			_tweens.RemoveAll(t => !t.active);
		}

		internal static float Evaluate(Ease ease, float x)
		{
			switch (ease == Ease.Unset ? defaultEaseType : ease)
			{
				case Ease.InQuad: return x * x;
				case Ease.OutQuad: return 1f - (1f - x) * (1f - x);
				case Ease.InOutQuad: return x < 0.5f ? 2f * x * x : 1f - 2f * (1f - x) * (1f - x);
				default: return x;
			}
		}
	}

	public abstract class Tween
	{
		public object target;
		public bool isIndependentUpdate;
		public TweenCallback onComplete;

		internal bool active = true;
		internal float delay;
		internal float duration;
		internal int loops = 1;
		internal LoopType loopType;
		internal Ease ease = Ease.Unset;
		private float _elapsed;
		private int _completedLoops;
		private bool _started;

		/// <summary>Stops the tween; with complete, it first jumps to its end value and runs onComplete.</summary>
		public void Kill(bool complete = false)
		{
			if (!active)
			{
				return;
			}
			if (complete)
			{
				Apply(1f, false);
				if (onComplete != null)
				{
					onComplete();
				}
			}
			active = false;
		}

		internal void Advance(float deltaTime)
		{
			if (delay > 0f)
			{
				delay -= deltaTime;
				if (delay > 0f)
				{
					return;
				}
				deltaTime = -delay;
				delay = 0f;
			}
			if (!_started)
			{
				_started = true;
				Begin();
			}
			_elapsed += deltaTime;
			while (active)
			{
				bool backwards = loopType == LoopType.Yoyo && (_completedLoops % 2) == 1;
				if (duration > 0f && _elapsed < duration)
				{
					Apply(_elapsed / duration, backwards);
					return;
				}
				Apply(1f, backwards);
				_completedLoops++;
				_elapsed = duration > 0f ? _elapsed - duration : 0f;
				if (loops >= 0 && _completedLoops >= loops)
				{
					active = false;
					if (onComplete != null)
					{
						onComplete();
					}
					return;
				}
				if (duration <= 0f)
				{
					return;
				}
			}
		}

		private void Apply(float x, bool backwards)
		{
			float eased = DOTween.Evaluate(ease, backwards ? 1f - x : x);
			Set(eased);
		}

		internal abstract void Begin();

		internal abstract void Set(float easedPosition);
	}

	/// <summary>A tween of one float value between its start (read when the tween begins) and its end.</summary>
	public sealed class Tweener : Tween
	{
		private readonly DOGetter<float> _getter;
		private readonly DOSetter<float> _setter;
		private readonly float _end;
		private float _start;

		internal Tweener(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			_getter = getter;
			_setter = setter;
			_end = endValue;
			this.duration = duration;
		}

		internal override void Begin()
		{
			_start = _getter();
		}

		internal override void Set(float easedPosition)
		{
			_setter(_start + (_end - _start) * easedPosition);
		}
	}
}
