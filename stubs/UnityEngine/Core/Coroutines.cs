// Stand-in for UnityEngine (Unity engine): coroutines, yield instructions, AsyncOperation and Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_WaitUntil = -1f;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting
		{
			get
			{
				if (m_WaitUntil < 0f) m_WaitUntil = Time.realtimeSinceStartup + waitTime;
				bool wait = Time.realtimeSinceStartup < m_WaitUntil;
				if (!wait) m_WaitUntil = -1f;
				return wait;
			}
		}
		public override void Reset() { m_WaitUntil = -1f; }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting => !m_Predicate();
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting => m_Predicate();
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_Owner;
		internal readonly IEnumerator m_Root;
		internal readonly string m_MethodName;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal bool m_Done;
		// what the coroutine waits for
		internal int m_WaitKind;          // 0 next frame, 1 seconds, 2 end of frame, 3 fixed update, 4 coroutine, 5 async op
		internal float m_WaitUntil;
		internal Coroutine m_WaitCoroutine;
		internal AsyncOperation m_WaitOp;
		internal int m_ResumeFrame;

		internal Coroutine(MonoBehaviour owner, IEnumerator root, string methodName)
		{
			m_Owner = owner;
			m_Root = root;
			m_MethodName = methodName;
			m_Stack.Push(root);
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		internal float m_Progress;
		internal bool m_IsDone;
		bool m_AllowActivation = true;
		Action<AsyncOperation> m_Completed;

		public bool isDone => m_IsDone;
		public float progress => m_IsDone ? 1f : m_Progress;
		public int priority { get; set; }
		public bool allowSceneActivation { get => m_AllowActivation; set => m_AllowActivation = value; }

		internal void Complete()
		{
			if (m_IsDone) return;
			m_IsDone = true;
			m_Progress = 1f;
			var c = m_Completed;
			m_Completed = null;
			try { c?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal string m_Path;
		internal Type m_Type;
		internal Object m_Asset;
		internal bool m_Loaded;
		public Object asset
		{
			get
			{
				if (!m_Loaded) { m_Asset = Resources.Load(m_Path, m_Type); m_Loaded = true; }
				return m_Asset;
			}
		}
	}
}

namespace UnityStandIn
{
	using UnityEngine;

	internal static class Coroutines
	{
		static readonly List<Coroutine> s_Running = new List<Coroutine>();

		internal static void Reset() => s_Running.Clear();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (Object.IsNullOrDestroyed(owner)) return null;
			if (owner.m_GameObject == null)
			{
				Debug.LogError("Coroutine couldn't be started: the MonoBehaviour '" + owner.GetType().Name + "' is not on a GameObject (made with new?).");
				return null;
			}
			if (!owner.m_GameObject.m_IsAsset && !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(owner, routine, methodName);
			s_Running.Add(co);
			Advance(co);
			return co;
		}

		// Runs the coroutine until it waits or finishes.
		static void Advance(Coroutine co)
		{
			while (!co.m_Done)
			{
				if (co.m_Stack.Count == 0) { Finish(co); ResumeWaiters(co); return; }
				var top = co.m_Stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(co);
					return;
				}
				if (co.m_Done) return;
				if (!moved)
				{
					co.m_Stack.Pop();
					continue;
				}
				object y = top.Current;
				co.m_WaitCoroutine = null;
				co.m_WaitOp = null;
				switch (y)
				{
					case null:
						co.m_WaitKind = 0; co.m_ResumeFrame = Time.frameCount + 1; return;
					case WaitForSeconds w:
						co.m_WaitKind = 1; co.m_WaitUntil = Time.time + w.m_Seconds; co.m_ResumeFrame = Time.frameCount + 1; return;
					case WaitForEndOfFrame _:
						co.m_WaitKind = 2; return;
					case WaitForFixedUpdate _:
						co.m_WaitKind = 3; return;
					case Coroutine c:
						if (c.m_Done) continue;
						co.m_WaitKind = 4; co.m_WaitCoroutine = c; return;
					case AsyncOperation op:
						if (op.isDone) continue;
						co.m_WaitKind = 5; co.m_WaitOp = op; return;
					case IEnumerator nested:
						co.m_Stack.Push(nested);
						continue;
					default:
						co.m_WaitKind = 0; co.m_ResumeFrame = Time.frameCount + 1; return;
				}
			}
		}

		// A coroutine that waits for one that just ended goes on at once, as Unity's does.
		static void ResumeWaiters(Coroutine done)
		{
			foreach (var w in s_Running.ToArray())
				if (!w.m_Done && w.m_WaitKind == 4 && w.m_WaitCoroutine == done && OwnerAlive(w)) Advance(w);
		}

		static void Finish(Coroutine co)
		{
			co.m_Done = true;
			co.m_Stack.Clear();
			s_Running.Remove(co);
		}

		static bool OwnerAlive(Coroutine co)
		{
			var o = co.m_Owner;
			return !Object.IsNullOrDestroyed(o) && o.m_GameObject != null && (o.m_GameObject.m_IsAsset || o.m_GameObject.activeInHierarchy);
		}

		// kind: 0 = after Update (null, seconds, coroutine, async), 2 = end of frame, 3 = after FixedUpdate
		internal static void Tick(int phase)
		{
			if (s_Running.Count == 0) return;
			foreach (var co in s_Running.ToArray())
			{
				if (co.m_Done) continue;
				if (!OwnerAlive(co)) { Finish(co); continue; }
				bool resume;
				switch (co.m_WaitKind)
				{
					case 0: resume = phase == 0 && Time.frameCount >= co.m_ResumeFrame; break;
					case 1: resume = phase == 0 && Time.frameCount >= co.m_ResumeFrame && Time.time >= co.m_WaitUntil; break;
					case 2: resume = phase == 2; break;
					case 3: resume = phase == 3; break;
					case 4: resume = phase == 0 && (co.m_WaitCoroutine == null || co.m_WaitCoroutine.m_Done); break;
					case 5: resume = phase == 0 && (co.m_WaitOp == null || co.m_WaitOp.isDone); break;
					default: resume = phase == 0; break;
				}
				if (resume) Advance(co);
			}
		}

		internal static void Stop(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (var co in s_Running.ToArray())
				if (co.m_Owner == (object)owner && (co.m_Root == routine || co.m_Stack.Contains(routine))) Finish(co);
		}
		internal static void Stop(MonoBehaviour owner, Coroutine routine)
		{
			// The owner is ignored, so any MonoBehaviour can stop this coroutine here; Unity stops
			// a Coroutine only when it is asked through the MonoBehaviour that started it.
			if (routine != null && s_Running.Contains(routine)) Finish(routine);
		}
		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (var co in s_Running.ToArray())
				if (co.m_Owner == (object)owner) Finish(co);
		}
		internal static void StopAllOf(GameObject go)
		{
			foreach (var co in s_Running.ToArray())
				if (co.m_Owner != null && co.m_Owner.m_GameObject == go) Finish(co);
		}
	}

	// Invoke / InvokeRepeating timers (scaled time), run with the coroutines after Update.
	internal static class Invokes
	{
		class Entry
		{
			public MonoBehaviour owner;
			public string method;
			public float at;
			public float repeat;
		}

		static readonly List<Entry> s_Entries = new List<Entry>();

		internal static void Reset() => s_Entries.Clear();

		internal static void Add(MonoBehaviour owner, string method, float time, float repeat)
		{
			// A rate of 0 is refused here too, and the error is only logged. Unity's
			// InvokeRepeating throws for rates up to 0.00001 but lets 0 through as a single call.
			if (repeat >= 0f && repeat <= 0.00001f)
			{
				Debug.LogError("Invoke repeat rate has to be larger than 0.00001F");
				return;
			}
			s_Entries.Add(new Entry { owner = owner, method = method, at = Time.time + Math.Max(0f, time), repeat = repeat });
		}

		internal static void Cancel(MonoBehaviour owner, string method)
		{
			s_Entries.RemoveAll(e => e.owner == (object)owner && (method == null || e.method == method));
		}

		internal static void Tick()
		{
			if (s_Entries.Count == 0) return;
			float now = Time.time;
			foreach (var e in s_Entries.ToArray())
			{
				if (!s_Entries.Contains(e)) continue;
				if (Object.IsNullOrDestroyed(e.owner)) { s_Entries.Remove(e); continue; }
				if (now < e.at) continue;
				if (e.repeat >= 0f) e.at += Math.Max(e.repeat, 0.00001f);
				else s_Entries.Remove(e);
				Messages.CallNamed(e.owner, e.method);
			}
		}
	}
}
