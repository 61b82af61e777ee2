// Stand-in for UnityEngine (Unity animation): AnimationClip, AnimationEvent, AnimatorControllerParameter, AnimatorStateInfo, legacy Animation.
using System;
using System.Collections;

using UnityStandIn;

namespace UnityEngine
{
	public enum AnimatorControllerParameterType
	{
		Float = 1,
		Int = 3,
		Bool = 4,
		Trigger = 9
	}

	public enum AnimatorUpdateMode
	{
		Normal = 0,
		UnscaledTime = 2
	}

	/// <summary>A parameter of a controller: name, type and default. Data files list these in the controller.</summary>
	[Serializable]
	public class AnimatorControllerParameter
	{
		public string name = "";
		public AnimatorControllerParameterType type = AnimatorControllerParameterType.Float;
		public float defaultFloat;
		public int defaultInt;
		public bool defaultBool;

		public override bool Equals(object o)
		{
			var p = o as AnimatorControllerParameter;
			return p != null && p.name == name && p.type == type && p.defaultFloat == defaultFloat && p.defaultInt == defaultInt && p.defaultBool == defaultBool;
		}

		public override int GetHashCode()
		{
			return (name ?? "").GetHashCode();
		}
	}

	/// <summary>
	/// An animation event: at <see cref="time"/> seconds into the clip or state, <see cref="functionName"/> is called on the
	/// GameObject's scripts with the parameter its signature takes.
	/// </summary>
	[Serializable]
	public sealed class AnimationEvent
	{
		public float time;
		public string functionName = "";
		public string stringParameter = "";
		public float floatParameter;
		public int intParameter;
		public Object objectReferenceParameter;
		public SendMessageOptions messageOptions = SendMessageOptions.RequireReceiver;

		[NonSerialized] internal AnimatorStateInfo m_StateInfo;
		[NonSerialized] internal AnimationClip m_Clip;
	}

	public class Motion : Object
	{
		public virtual bool isLooping { get { return false; } }
	}

	/// <summary>A clip: its length, looping and events. Data files: {"length": 1.2, "loop": true, "events": [...]}.</summary>
	public class AnimationClip : Motion
	{
		public float length = 1f;
		public bool loop;
		public WrapMode wrapMode = WrapMode.Default;
		public AnimationEvent[] events = new AnimationEvent[0];

		public override bool isLooping { get { return loop || wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong; } }
	}

	public struct AnimatorStateInfo
	{
		internal int m_FullPath;
		internal int m_ShortName;
		internal int m_Tag;
		internal float m_NormalizedTime;
		internal float m_Length;
		internal float m_Speed;
		internal float m_SpeedMultiplier;
		internal bool m_Loop;
		public int shortNameHash { get { return m_ShortName; } }
		public float normalizedTime { get { return m_NormalizedTime; } }
		public float length { get { return m_Length; } }
		public bool loop { get { return m_Loop; } }

		public bool IsName(string name)
		{
			int h = Animator.StringToHash(name);
			return (h == m_FullPath || h == m_ShortName) && (m_FullPath != 0 || m_ShortName != 0);
		}
	}

	/// <summary>
	/// Legacy Animation component: holds clips by name; Play starts one, which runs for its length (looping clips
	/// until stopped), firing its events on the GameObject's scripts.
	/// </summary>
	public class Animation : Behaviour, IEnumerable
	{
		public AnimationClip clip;
		public AnimationClip[] clips = new AnimationClip[0];
		public bool playAutomatically = true;
		public WrapMode wrapMode = WrapMode.Default;

		[NonSerialized] AnimationClip m_Playing;
		[NonSerialized] float m_Time;
		[NonSerialized] bool m_Started;

		public Animation()
		{
			AnimatorRuntime.RegisterLegacy(this);
		}

		public void Stop()
		{
			m_Playing = null;
			m_Time = 0f;
		}

		public IEnumerator GetEnumerator()
		{
			return (clips ?? new AnimationClip[0]).GetEnumerator();
		}

		void Start(AnimationClip c)
		{
			m_Playing = c;
			m_Time = 0f;
		}

		internal void Tick(float dt)
		{
			if (!m_Started)
			{
				m_Started = true;
				if (playAutomatically && clip != null && m_Playing == null) Start(clip);
			}
			if (m_Playing == null) return;
			AnimationClip c = m_Playing;
			float len = Mathf.Max(c.length, 0f);
			float prev = m_Time;
			m_Time += dt;
			bool loops = c.isLooping || wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong;
			AnimatorRuntime.FireEvents(gameObject, c.events, null, prev, m_Time, len, loops, default(AnimatorStateInfo), c);
			if (!loops && m_Time >= len && m_Playing == c) Stop();
		}
	}
}
