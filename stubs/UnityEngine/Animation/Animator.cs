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
		public bool applyRootMotion;
		public AnimatorCullingMode cullingMode = AnimatorCullingMode.AlwaysAnimate;
		public AnimatorUpdateMode updateMode = AnimatorUpdateMode.Normal;
		public Avatar avatar;
		public bool keepAnimatorControllerStateOnDisable;
		public bool fireEvents = true;
		public bool logWarnings = true;
		public bool stabilizeFeet;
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

		public void Rebind()
		{
			m_Layers = null;
			m_Built = null;
			foreach (Param p in m_ParamOrder)
			{
				if (p.Type == AnimatorControllerParameterType.Trigger) p.B = false;
			}
			EnsureBuilt();
		}

		public bool isInitialized { get { return m_Controller != null; } }
		public bool hasBoundPlayables { get { return m_Controller != null; } }
		public bool isHuman { get { return false; } }
		public bool hasRootMotion { get { return false; } }
		public bool isOptimizable { get { return false; } }
		public float humanScale { get { return 1f; } }
		public bool hasTransformHierarchy { get { return true; } }
		public float playbackTime { get { return 0f; } }
		public Vector3 deltaPosition { get { return Vector3.zero; } }
		public Quaternion deltaRotation { get { return Quaternion.identity; } }
		public Vector3 rootPosition { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rootRotation { get { return transform.rotation; } set { transform.rotation = value; } }
		public Vector3 velocity { get { return Vector3.zero; } }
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

		Param ForSet(string name, AnimatorControllerParameterType type)
		{
			EnsureBuilt();
			if (name == null) return null;
			return GetOrAdd(name, type);
		}

		Param ForSet(int id, AnimatorControllerParameterType type)
		{
			// A hash names no string: only known parameters can be set by id.
			Param p = Find(id);
			if (p == null && logWarnings && m_Controller != null) Debug.LogWarning("Parameter '" + id + "' does not exist.");
			return p;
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

		public int parameterCount { get { EnsureBuilt(); return m_ParamOrder.Count; } }

		public AnimatorControllerParameter GetParameter(int index)
		{
			AnimatorControllerParameter[] ps = parameters;
			if (index < 0 || index >= ps.Length) throw new IndexOutOfRangeException("Index must be between 0 and " + ps.Length);
			return ps[index];
		}

		public void SetBool(string name, bool value) { Param p = ForSet(name, AnimatorControllerParameterType.Bool); if (p != null) p.B = value; }
		public void SetBool(int id, bool value) { Param p = ForSet(id, AnimatorControllerParameterType.Bool); if (p != null) p.B = value; }
		public bool GetBool(string name) { Param p = Find(StringToHash(name)); return p != null && p.B; }
		public bool GetBool(int id) { Param p = Find(id); return p != null && p.B; }

		public void SetInteger(string name, int value) { Param p = ForSet(name, AnimatorControllerParameterType.Int); if (p != null) { p.I = value; p.F = value; } }
		public void SetInteger(int id, int value) { Param p = ForSet(id, AnimatorControllerParameterType.Int); if (p != null) { p.I = value; p.F = value; } }
		public int GetInteger(string name) { Param p = Find(StringToHash(name)); return p != null ? p.I : 0; }
		public int GetInteger(int id) { Param p = Find(id); return p != null ? p.I : 0; }

		public void SetFloat(string name, float value) { Param p = ForSet(name, AnimatorControllerParameterType.Float); if (p != null) { p.F = value; p.I = (int)value; } }
		public void SetFloat(int id, float value) { Param p = ForSet(id, AnimatorControllerParameterType.Float); if (p != null) { p.F = value; p.I = (int)value; } }
		public float GetFloat(string name) { Param p = Find(StringToHash(name)); return p != null ? p.F : 0f; }
		public float GetFloat(int id) { Param p = Find(id); return p != null ? p.F : 0f; }

		/// <summary>Damped set: moves the value toward the target as a critically damped step over dampTime.</summary>
		public void SetFloat(string name, float value, float dampTime, float deltaTime)
		{
			float current = GetFloat(name);
			SetFloat(name, Damp(current, value, dampTime, deltaTime));
		}

		public void SetFloat(int id, float value, float dampTime, float deltaTime)
		{
			float current = GetFloat(id);
			SetFloat(id, Damp(current, value, dampTime, deltaTime));
		}

		static float Damp(float current, float target, float dampTime, float dt)
		{
			if (dampTime <= 0f || dt <= 0f) return target;
			return Mathf.Lerp(current, target, Mathf.Clamp01(dt / (dampTime + dt)));
		}

		public void SetTrigger(string name) { Param p = ForSet(name, AnimatorControllerParameterType.Trigger); if (p != null) p.B = true; }
		public void SetTrigger(int id) { Param p = ForSet(id, AnimatorControllerParameterType.Trigger); if (p != null) p.B = true; }
		public void ResetTrigger(string name) { Param p = Find(StringToHash(name)); if (p != null) p.B = false; }
		public void ResetTrigger(int id) { Param p = Find(id); if (p != null) p.B = false; }

		public bool IsParameterControlledByCurve(string name) { return false; }
		public bool IsParameterControlledByCurve(int id) { return false; }
		#endregion

		#region Layers
		public int layerCount { get { EnsureBuilt(); return m_Layers.Count; } }

		public string GetLayerName(int layerIndex)
		{
			EnsureBuilt();
			return layerIndex >= 0 && layerIndex < m_Layers.Count ? m_Layers[layerIndex].Name : null;
		}

		public int GetLayerIndex(string layerName)
		{
			EnsureBuilt();
			for (int i = 0; i < m_Layers.Count; i++)
				if (m_Layers[i].Name == layerName) return i;
			return -1;
		}

		public float GetLayerWeight(int layerIndex)
		{
			EnsureBuilt();
			if (layerIndex == 0 && m_Layers.Count > 0) return 1f;
			return layerIndex >= 0 && layerIndex < m_Layers.Count ? m_Layers[layerIndex].Weight : 0f;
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

		public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = float.NegativeInfinity)
		{
			PlayState(layer, float.NegativeInfinity, l => FindState(stateName, l), stateName);
			if (!float.IsNegativeInfinity(fixedTime)) SetFixedTime(layer, fixedTime);
		}

		public void PlayInFixedTime(int stateNameHash, int layer = -1, float fixedTime = float.NegativeInfinity)
		{
			PlayState(layer, float.NegativeInfinity, l => FindState(stateNameHash, l), stateNameHash.ToString());
			if (!float.IsNegativeInfinity(fixedTime)) SetFixedTime(layer, fixedTime);
		}

		public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity, float normalizedTransitionTime = 0f)
		{
			Play(stateName, layer, normalizedTimeOffset);
		}

		public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity, float normalizedTransitionTime = 0f)
		{
			Play(stateHashName, layer, normalizedTimeOffset);
		}

		public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f, float normalizedTransitionTime = 0f)
		{
			PlayInFixedTime(stateName, layer, fixedTimeOffset);
		}

		public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f, float normalizedTransitionTime = 0f)
		{
			PlayInFixedTime(stateHashName, layer, fixedTimeOffset);
		}

		void SetFixedTime(int layer, float seconds)
		{
			foreach (LayerRun run in m_Layers)
				if (layer < 0 || m_Layers.IndexOf(run) == layer) run.Time = seconds;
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

		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo();
		}

		public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex)
		{
			return new AnimatorTransitionInfo();
		}

		public bool IsInTransition(int layerIndex)
		{
			return false;
		}

		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			EnsureBuilt();
			LayerRun run = layerIndex >= 0 && layerIndex < m_Layers.Count ? m_Layers[layerIndex] : null;
			if (run == null || run.State == null) return new AnimatorClipInfo[0];
			AnimationClip clip = m_Controller.ResolveClip(run.State.clip);
			if (clip == null) return new AnimatorClipInfo[0];
			return new[] { new AnimatorClipInfo { m_Clip = clip, m_Weight = 1f } };
		}

		public int GetCurrentAnimatorClipInfoCount(int layerIndex)
		{
			return GetCurrentAnimatorClipInfo(layerIndex).Length;
		}

		public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex)
		{
			return new AnimatorClipInfo[0];
		}

		public bool HasState(int layerIndex, int stateID)
		{
			EnsureBuilt();
			return layerIndex >= 0 && layerIndex < m_Layers.Count && FindState(stateID, layerIndex) != null;
		}
		#endregion

		#region Evaluation
		/// <summary>Advances the animator by deltaTime (scaled by speed), as Unity's manual update does.</summary>
		public void Update(float deltaTime)
		{
			Tick(deltaTime * speed);
		}

		public void StopPlayback() { }
		public void StartPlayback() { }
		public void StartRecording(int frameCount) { }
		public void StopRecording() { }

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
