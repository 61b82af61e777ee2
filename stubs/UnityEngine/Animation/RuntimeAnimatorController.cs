// Stand-in for UnityEngine (Unity animation): RuntimeAnimatorController as a plain state-machine asset (parameters, layers, states with length, loop, events and transitions), AnimatorOverrideController.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// A controller asset, loaded from Resources JSON. Its plainest form:
	/// <code>
	/// {"type": "UnityEngine.RuntimeAnimatorController", "fields": {
	///   "parameters": [{"name": "TriggerAttack", "type": "Trigger"}, {"name": "FloatSpeed", "type": "Float"}],
	///   "defaultState": "Idle",
	///   "states": [
	///     {"name": "Idle", "length": 1, "loop": true,
	///      "transitions": [{"to": "Attack", "condition": "TriggerAttack", "mode": "If"}]},
	///     {"name": "Attack", "length": 0.8,
	///      "events": [{"time": 0.4, "functionName": "AnimationTrigger"}],
	///      "transitions": [{"to": "Idle", "hasExitTime": true, "exitTime": 1}]}],
	///   "anyStateTransitions": [{"to": "Death", "condition": "TriggerDeath", "mode": "If"}]}}
	/// </code>
	/// A transition fires when all its conditions hold (and, with hasExitTime, once the state's normalised time
	/// reaches exitTime); one without conditions is an exit transition at the state's end. Triggers a transition
	/// uses are consumed. "layers" (name, defaultWeight, defaultState) is optional: one "Base Layer" otherwise;
	/// a state's "layer" is the index of its layer. A state may name a "clip" asset for its length and events.
	/// </summary>
	public class RuntimeAnimatorController : Object
	{
		public enum ConditionMode
		{
			If = 1,
			IfNot = 2,
			Greater = 3,
			Less = 4,
			Equals = 6,
			NotEqual = 7
		}

		[Serializable]
		public class Condition
		{
			public string parameter = "";
			public ConditionMode mode = ConditionMode.If;
			public float threshold;
		}

		[Serializable]
		public class Transition
		{
			public string to = "";
			/// <summary>Single-condition shorthand: the parameter name (with mode and threshold).</summary>
			public string condition = "";
			public ConditionMode mode = ConditionMode.If;
			public float threshold;
			public List<Condition> conditions = new List<Condition>();
			public bool hasExitTime;
			public float exitTime = 1f;
			public bool canTransitionToSelf = true;
			public float offset;
		}

		[Serializable]
		public class State
		{
			public string name = "";
			public int layer;
			public string tag = "";
			public float length = -1f;
			public bool loop;
			public float speed = 1f;
			public string speedParameter = "";
			public AnimationClip clip;
			public List<AnimationEvent> events = new List<AnimationEvent>();
			public List<Transition> transitions = new List<Transition>();
		}

		[Serializable]
		public class Layer
		{
			public string name = "Base Layer";
			public float defaultWeight = 1f;
			public string defaultState = "";
		}

		public List<AnimatorControllerParameter> parameters = new List<AnimatorControllerParameter>();
		public List<Layer> layers = new List<Layer>();
		public string defaultState = "";
		public List<State> states = new List<State>();
		public List<Transition> anyStateTransitions = new List<Transition>();

		public virtual AnimationClip[] animationClips
		{
			get
			{
				var list = new List<AnimationClip>();
				foreach (State s in States)
					if (s.clip != null && !list.Contains(s.clip)) list.Add(s.clip);
				return list.ToArray();
			}
		}

		/// <summary>The controller whose states and parameters drive the Animator (an override controller's base).</summary>
		internal virtual RuntimeAnimatorController Definition { get { return this; } }

		/// <summary>The clip that plays for a state's clip (overrides apply).</summary>
		internal virtual AnimationClip ResolveClip(AnimationClip clip) { return clip; }

		internal IList<State> States { get { return states ?? (states = new List<State>()); } }
		internal IList<AnimatorControllerParameter> Parameters { get { return parameters ?? (parameters = new List<AnimatorControllerParameter>()); } }
		internal IList<Transition> AnyState { get { return anyStateTransitions ?? (anyStateTransitions = new List<Transition>()); } }

		internal IList<Layer> Layers
		{
			get
			{
				if (layers == null) layers = new List<Layer>();
				if (layers.Count == 0) layers.Add(new Layer { name = "Base Layer", defaultWeight = 1f, defaultState = defaultState });
				return layers;
			}
		}
	}

	/// <summary>Plays its base controller's states with clips replaced by name.</summary>
	public class AnimatorOverrideController : RuntimeAnimatorController
	{
		[Serializable]
		public class Override
		{
			public AnimationClip original;
			public AnimationClip replacement;
		}

		[SerializeField] RuntimeAnimatorController m_Controller;
		public List<Override> overrides = new List<Override>();

		public AnimatorOverrideController() { }

		internal override RuntimeAnimatorController Definition
		{
			get { return m_Controller != null ? m_Controller.Definition : this; }
		}

		public AnimationClip this[string name]
		{
			get
			{
				foreach (Override o in overrides)
					if (o.original != null && o.original.name == name) return o.replacement;
				return null;
			}
			set
			{
				AnimationClip original = null;
				if (m_Controller != null)
					foreach (AnimationClip c in m_Controller.animationClips)
						if (c != null && c.name == name) original = c;
				if (original == null) return;
				this[original] = value;
			}
		}

		public AnimationClip this[AnimationClip clip]
		{
			get
			{
				foreach (Override o in overrides)
					if (o.original == clip) return o.replacement;
				return null;
			}
			set
			{
				overrides.RemoveAll(o => o.original == clip);
				if (value != null) overrides.Add(new Override { original = clip, replacement = value });
			}
		}

		public override AnimationClip[] animationClips
		{
			get
			{
				if (m_Controller == null) return new AnimationClip[0];
				AnimationClip[] clips = m_Controller.animationClips;
				for (int i = 0; i < clips.Length; i++) clips[i] = ResolveClip(clips[i]);
				return clips;
			}
		}

		internal override AnimationClip ResolveClip(AnimationClip clip)
		{
			AnimationClip r = clip != null ? this[clip] : null;
			if (r == null && clip != null) r = this[clip.name];
			return r ?? (m_Controller != null ? m_Controller.ResolveClip(clip) : clip);
		}
	}
}
