// Stand-in for UnityEngine (Unity animation): Animator — parameters, a plain state machine from its controller, animation events sent to the GameObject's scripts.
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
	/// <summary>
	/// Keeps parameters (bool, int, float, trigger) by name and hash. With a controller it plays states: each
	/// frame (before Update) the current state's time advances by deltaTime * speed; events whose time is passed
	/// call their function on the GameObject's scripts; transitions follow the parameters (see
	/// RuntimeAnimatorController). No controller: parameters only. No blending: a change of state is instant.
	/// </summary>
	public class Animator : Behaviour
	{
		public float speed = 1f;
		public AnimatorUpdateMode updateMode = AnimatorUpdateMode.Normal;
		public bool fireEvents = true;
		public bool logWarnings = true;
		[SerializeField] RuntimeAnimatorController m_Controller;

		sealed class Param
		{
			public string Name;
			public AnimatorControllerParameterType Type;
			public float F;
			public int I;
			public bool B;
		}

		sealed class LayerRun
		{
			public string Name;
			public float Weight;
			public RuntimeAnimatorController.State State;
			public float Time;
			public bool Entered;
		}

		[NonSerialized] readonly Dictionary<int, Param> m_Params = new Dictionary<int, Param>();
		[NonSerialized] readonly List<Param> m_ParamOrder = new List<Param>();
		[NonSerialized] List<LayerRun> m_Layers;
		[NonSerialized] RuntimeAnimatorController m_Built;

		public Animator()
		{
			AnimatorRuntime.Register(this);
		}

		#region Hashing
		static readonly uint[] s_Crc = BuildCrc();

		static uint[] BuildCrc()
		{
			var table = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				table[n] = c;
			}
			return table;
		}

		/// <summary>The CRC-32 of the name's UTF-8 bytes, as an int.</summary>
		public static int StringToHash(string name)
		{
			if (name == null) name = "";
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
				crc = s_Crc[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return unchecked((int)(crc ^ 0xFFFFFFFFu));
		}
		#endregion

		#region Controller
		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set
			{
				if (ReferenceEquals(m_Controller, value)) return;
				m_Controller = value;
				Rebuild();
			}
		}

		RuntimeAnimatorController Definition
		{
			get { return m_Controller != null ? m_Controller.Definition : null; }
		}

		void EnsureBuilt()
		{
			if (m_Layers == null || !ReferenceEquals(m_Built, m_Controller)) Rebuild();
		}

		void Rebuild()
		{
			m_Built = m_Controller;
			// Parameters set by code survive a controller change; the controller's own ones take its defaults.
			RuntimeAnimatorController def = Definition;
			if (def != null)
			{
				foreach (AnimatorControllerParameter p in def.Parameters)
				{
					if (p == null || string.IsNullOrEmpty(p.name)) continue;
					Param q = GetOrAdd(p.name, p.type);
					q.Type = p.type;
					q.F = p.defaultFloat;
					q.I = p.defaultInt;
					q.B = p.defaultBool;
				}
			}
			m_Layers = new List<LayerRun>();
			if (def != null)
			{
				foreach (RuntimeAnimatorController.Layer l in def.Layers)
					m_Layers.Add(new LayerRun { Name = l.name, Weight = m_Layers.Count == 0 ? 1f : l.defaultWeight });
			}
		}
		#endregion

		#region Parameters
		Param GetOrAdd(string name, AnimatorControllerParameterType type)
		{
			int h = StringToHash(name);
			Param p;
			if (!m_Params.TryGetValue(h, out p))
			{
				p = new Param { Name = name, Type = type };
				m_Params[h] = p;
				m_ParamOrder.Add(p);
			}
			return p;
		}

		Param Find(int id)
		{
			EnsureBuilt();
			Param p;
			return m_Params.TryGetValue(id, out p) ? p : null;
		}

		/// <summary>
		/// Setting a name the controller lacks adds it as a new parameter here, unlike Unity, which
		/// warns that the parameter does not exist and stores nothing.
		/// </summary>
		Param ForSet(string name, AnimatorControllerParameterType type)
		{
			EnsureBuilt();
			if (name == null) return null;
			return GetOrAdd(name, type);
		}

		public AnimatorControllerParameter[] parameters
		{
			get
			{
				EnsureBuilt();
				var list = new List<AnimatorControllerParameter>();
				foreach (Param p in m_ParamOrder)
				{
					RuntimeAnimatorController def = Definition;
					AnimatorControllerParameter d = null;
					if (def != null)
						foreach (AnimatorControllerParameter q in def.Parameters)
							if (q != null && q.name == p.Name) d = q;
					list.Add(new AnimatorControllerParameter
					{
						name = p.Name,
						type = p.Type,
						defaultFloat = d != null ? d.defaultFloat : 0f,
						defaultInt = d != null ? d.defaultInt : 0,
						defaultBool = d != null && d.defaultBool
					});
				}
				return list.ToArray();
			}
		}

		public void SetBool(string name, bool value) { Param p = ForSet(name, AnimatorControllerParameterType.Bool); if (p != null) p.B = value; }
		public bool GetBool(string name) { Param p = Find(StringToHash(name)); return p != null && p.B; }

		public void SetInteger(string name, int value) { Param p = ForSet(name, AnimatorControllerParameterType.Int); if (p != null) { p.I = value; p.F = value; } }

		public void SetFloat(string name, float value) { Param p = ForSet(name, AnimatorControllerParameterType.Float); if (p != null) { p.F = value; p.I = (int)value; } }

		public void SetTrigger(string name) { Param p = ForSet(name, AnimatorControllerParameterType.Trigger); if (p != null) p.B = true; }
		public void ResetTrigger(string name) { Param p = Find(StringToHash(name)); if (p != null) p.B = false; }

		#endregion
		#region Layers

		public int GetLayerIndex(string layerName)
		{
			EnsureBuilt();
			for (int i = 0; i < m_Layers.Count; i++)
				if (m_Layers[i].Name == layerName) return i;
			return -1;
		}

		public void SetLayerWeight(int layerIndex, float weight)
		{
			EnsureBuilt();
			if (layerIndex >= 0 && layerIndex < m_Layers.Count) m_Layers[layerIndex].Weight = weight;
		}
		#endregion

		#region States
		static string FullPath(string layer, RuntimeAnimatorController.State s)
		{
			return layer + "." + s.name;
		}

		float Length(RuntimeAnimatorController.State s)
		{
			if (s.length >= 0f) return s.length;
			AnimationClip clip = m_Controller != null ? m_Controller.ResolveClip(s.clip) : s.clip;
			return clip != null ? Mathf.Max(0f, clip.length) : 1f;
		}

		bool Loops(RuntimeAnimatorController.State s)
		{
			if (s.loop) return true;
			AnimationClip clip = m_Controller != null ? m_Controller.ResolveClip(s.clip) : s.clip;
			return s.length < 0f && clip != null && clip.isLooping;
		}

		RuntimeAnimatorController.State FindState(string name, int layer)
		{
			RuntimeAnimatorController def = Definition;
			if (def == null || string.IsNullOrEmpty(name)) return null;
			foreach (RuntimeAnimatorController.State s in def.States)
			{
				if (s == null || s.layer != layer) continue;
				if (s.name == name || FullPath(m_Layers[layer].Name, s) == name) return s;
			}
			return null;
		}

		RuntimeAnimatorController.State FindState(int hash, int layer)
		{
			RuntimeAnimatorController def = Definition;
			if (def == null) return null;
			foreach (RuntimeAnimatorController.State s in def.States)
			{
				if (s == null || s.layer != layer) continue;
				if (StringToHash(s.name) == hash || StringToHash(FullPath(m_Layers[layer].Name, s)) == hash) return s;
			}
			return null;
		}

		RuntimeAnimatorController.State DefaultState(int layer)
		{
			RuntimeAnimatorController def = Definition;
			if (def == null) return null;
			string name = def.Layers[layer].defaultState;
			if (string.IsNullOrEmpty(name) && layer == 0) name = def.defaultState;
			RuntimeAnimatorController.State s = FindState(name, layer);
			if (s != null) return s;
			foreach (RuntimeAnimatorController.State t in def.States)
				if (t != null && t.layer == layer) return t;
			return null;
		}

		void Enter(LayerRun run, RuntimeAnimatorController.State s, float normalizedTime)
		{
			run.State = s;
			run.Time = s != null ? normalizedTime * Length(s) : 0f;
			run.Entered = true;
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			PlayState(layer, normalizedTime, l => FindState(stateName, l), stateName);
		}

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			PlayState(layer, normalizedTime, l => FindState(stateNameHash, l), stateNameHash.ToString());
		}

		void PlayState(int layer, float normalizedTime, Func<int, RuntimeAnimatorController.State> find, string what)
		{
			EnsureBuilt();
			if (Definition == null)
			{
				if (logWarnings) Debug.LogWarning("Animator is not playing an AnimatorController");
				return;
			}
			int from = layer < 0 ? 0 : layer, to = layer < 0 ? m_Layers.Count - 1 : layer;
			for (int l = from; l <= to && l < m_Layers.Count; l++)
			{
				RuntimeAnimatorController.State s = find(l);
				if (s == null) continue;
				LayerRun run = m_Layers[l];
				if (float.IsNegativeInfinity(normalizedTime))
				{
					if (run.State != s) Enter(run, s, 0f);
				}
				else Enter(run, s, normalizedTime);
				return;
			}
			if (logWarnings) Debug.LogWarning("Animator.GotoState: State could not be found (" + what + ")");
		}

		AnimatorStateInfo Info(LayerRun run)
		{
			var info = new AnimatorStateInfo();
			if (run == null || run.State == null) return info;
			RuntimeAnimatorController.State s = run.State;
			float len = Length(s);
			info.m_ShortName = StringToHash(s.name);
			info.m_FullPath = StringToHash(FullPath(run.Name, s));
			info.m_Tag = string.IsNullOrEmpty(s.tag) ? 0 : StringToHash(s.tag);
			info.m_Length = len;
			info.m_Loop = Loops(s);
			info.m_Speed = s.speed;
			info.m_SpeedMultiplier = SpeedMultiplier(s);
			info.m_NormalizedTime = len > 0f ? run.Time / len : 1f;
			return info;
		}

		float SpeedMultiplier(RuntimeAnimatorController.State s)
		{
			if (string.IsNullOrEmpty(s.speedParameter)) return 1f;
			Param p = Find(StringToHash(s.speedParameter));
			return p != null ? p.F : 1f;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			EnsureBuilt();
			LayerRun run = layerIndex >= 0 && layerIndex < m_Layers.Count ? m_Layers[layerIndex] : null;
			if (run != null && !run.Entered) Enter(run, DefaultState(layerIndex), 0f);
			return Info(run);
		}
		#endregion

		#region Evaluation
		/// <summary>Advances the animator by deltaTime (scaled by speed), as Unity's manual update does.</summary>
		public void Update(float deltaTime)
		{
			Tick(deltaTime * speed);
		}

		internal void Tick(float dt)
		{
			EnsureBuilt();
			if (Definition == null) return;
			for (int l = 0; l < m_Layers.Count; l++)
			{
				if (this == null || !enabled) return;
				LayerRun run = m_Layers[l];
				if (!run.Entered) Enter(run, DefaultState(l), 0f);
				if (run.State == null) continue;
				Transitions(l, run, false);
				RuntimeAnimatorController.State s = run.State;
				float len = Length(s);
				bool loops = Loops(s);
				float prev = run.Time;
				float step = dt * s.speed * SpeedMultiplier(s);
				float now = prev + step;
				if (!loops && len >= 0f) now = Mathf.Min(now, Mathf.Max(len, prev));
				run.Time = now;
				if (fireEvents && step > 0f)
				{
					AnimationClip clip = m_Controller.ResolveClip(s.clip);
					AnimatorStateInfo info = Info(run);
					AnimatorRuntime.FireEvents(gameObject, s.events, this, prev, now, len, loops, info, clip);
					if (clip != null && clip.events != null && clip.events.Length > 0)
						AnimatorRuntime.FireEvents(gameObject, clip.events, this, prev, now, len, loops, info, clip);
				}
				if (this == null || run.State != s) continue;
				Transitions(l, run, true);
			}
		}

		bool Holds(RuntimeAnimatorController.Transition t, out List<Param> triggers)
		{
			triggers = null;
			bool any = false;
			if (!string.IsNullOrEmpty(t.condition))
			{
				any = true;
				if (!Holds(t.condition, t.mode, t.threshold, ref triggers)) return false;
			}
			if (t.conditions != null)
			{
				foreach (RuntimeAnimatorController.Condition c in t.conditions)
				{
					if (c == null || string.IsNullOrEmpty(c.parameter)) continue;
					any = true;
					if (!Holds(c.parameter, c.mode, c.threshold, ref triggers)) return false;
				}
			}
			return any;
		}

		bool Holds(string name, RuntimeAnimatorController.ConditionMode mode, float threshold, ref List<Param> triggers)
		{
			Param p = Find(StringToHash(name));
			if (p == null) return false;
			bool result;
			switch (p.Type)
			{
				case AnimatorControllerParameterType.Bool:
				case AnimatorControllerParameterType.Trigger:
					result = mode == RuntimeAnimatorController.ConditionMode.IfNot ? !p.B : p.B;
					if (result && p.Type == AnimatorControllerParameterType.Trigger && mode != RuntimeAnimatorController.ConditionMode.IfNot)
					{
						if (triggers == null) triggers = new List<Param>();
						triggers.Add(p);
					}
					return result;
				case AnimatorControllerParameterType.Int:
					switch (mode)
					{
						case RuntimeAnimatorController.ConditionMode.Greater: return p.I > threshold;
						case RuntimeAnimatorController.ConditionMode.Less: return p.I < threshold;
						case RuntimeAnimatorController.ConditionMode.Equals: return p.I == (int)threshold;
						case RuntimeAnimatorController.ConditionMode.NotEqual: return p.I != (int)threshold;
						case RuntimeAnimatorController.ConditionMode.IfNot: return p.I == 0;
						default: return p.I != 0;
					}
				default:
					switch (mode)
					{
						case RuntimeAnimatorController.ConditionMode.Greater: return p.F > threshold;
						case RuntimeAnimatorController.ConditionMode.Less: return p.F < threshold;
						case RuntimeAnimatorController.ConditionMode.Equals: return p.F == threshold;
						case RuntimeAnimatorController.ConditionMode.NotEqual: return p.F != threshold;
						case RuntimeAnimatorController.ConditionMode.IfNot: return p.F == 0f;
						default: return p.F != 0f;
					}
			}
		}

		/// <summary>Takes the first transition that holds: any-state ones first, then the state's own.</summary>
		void Transitions(int layer, LayerRun run, bool afterAdvance)
		{
			RuntimeAnimatorController def = Definition;
			RuntimeAnimatorController.State s = run.State;
			float len = Length(s);
			float norm = len > 0f ? run.Time / len : 1f;
			bool loops = Loops(s);

			foreach (RuntimeAnimatorController.Transition t in def.AnyState)
			{
				if (t == null) continue;
				RuntimeAnimatorController.State target = FindState(t.to, layer);
				if (target == null) continue;
				if (target == s && !t.canTransitionToSelf) continue;
				if (Try(t, run, target, norm, loops, true)) return;
			}
			if (s.transitions == null) return;
			foreach (RuntimeAnimatorController.Transition t in s.transitions)
			{
				if (t == null) continue;
				RuntimeAnimatorController.State target = FindState(t.to, layer);
				if (target == null) continue;
				if (Try(t, run, target, norm, loops, false)) return;
			}
		}

		bool Try(RuntimeAnimatorController.Transition t, LayerRun run, RuntimeAnimatorController.State target, float norm, bool loops, bool anyState)
		{
			List<Param> triggers;
			bool hasConditions = Holds(t, out triggers);
			bool noConditions = string.IsNullOrEmpty(t.condition) && (t.conditions == null || t.conditions.TrueForAll(c => c == null || string.IsNullOrEmpty(c.parameter)));
			if (!hasConditions && !noConditions) return false;
			bool exitTime = t.hasExitTime || noConditions;
			if (exitTime)
			{
				if (anyState && noConditions) return false;
				float at = t.hasExitTime ? t.exitTime : 1f;
				// A looping state passes an exit time below 1 once per loop.
				float n = loops && at < 1f ? norm - Mathf.Floor(norm) : norm;
				if (n < at) return false;
			}
			if (triggers != null)
				foreach (Param p in triggers) p.B = false;
			Enter(run, target, Mathf.Clamp01(t.offset));
			return true;
		}
		#endregion
	}
}
