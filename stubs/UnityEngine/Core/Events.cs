// Stand-in for UnityEngine (Unity engine): UnityEngine.Events (UnityEvent 0-4 args, UnityAction, persistent listeners).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);
	/// <summary>
	/// Unity's UnityEventCallState also has EditorAndRuntime = 1; this stub has only Off and
	/// RuntimeOnly.
	/// </summary>
	public enum UnityEventCallState { Off = 0, RuntimeOnly = 2 }

	// One persistent (serialized) call: target object + method name + optional constant argument.
	[Serializable]
	internal class PersistentCall
	{
		public Object target;
		public string methodName;
		public bool hasArgument;
		public object argument;
		public UnityEventCallState callState = UnityEventCallState.RuntimeOnly;

		public PersistentCall Clone(Func<Object, Object> remap) => new PersistentCall { target = remap(target), methodName = methodName, hasArgument = hasArgument, argument = argument is Object o ? remap(o) : argument, callState = callState };
	}

	[Serializable]
	public abstract class UnityEventBase : ISerializationCallbackReceiver
	{
		internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
		public abstract void RemoveAllListeners();

		internal void AddPersistentCall(Object target, string method, bool hasArg, object arg)
		{
			m_PersistentCalls.Add(new PersistentCall { target = target, methodName = method, hasArgument = hasArg, argument = arg });
		}

		internal abstract Type[] ArgumentTypes { get; }

		protected void InvokePersistent(object[] args)
		{
			foreach (var call in m_PersistentCalls.ToArray())
			{
				if (call.callState == UnityEventCallState.Off) continue;
				if (Object.IsNullOrDestroyed(call.target) || string.IsNullOrEmpty(call.methodName)) continue;
				try { InvokeCall(call, args); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		void InvokeCall(PersistentCall call, object[] args)
		{
			var type = call.target.GetType();
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
			var methods = type.GetMethods(flags).Where(m => m.Name == call.methodName).ToArray();
			// property setters ("enabled", "text"...) as Unity shows them: set_Name
			if (methods.Length == 0) methods = type.GetMethods(flags).Where(m => m.Name == "set_" + call.methodName).ToArray();
			if (methods.Length == 0)
			{
				Debug.LogError("UnityEvent: method '" + call.methodName + "' not found on " + type.FullName);
				return;
			}
			if (call.hasArgument)
			{
				foreach (var m in methods)
				{
					var ps = m.GetParameters();
					if (ps.Length != 1) continue;
					if (!UnityStandIn.ValueConvert.TryConvert(call.argument, ps[0].ParameterType, out object a)) continue;
					m.Invoke(call.target, new[] { a });
					return;
				}
			}
			else
			{
				var argTypes = ArgumentTypes;
				if (argTypes.Length > 0)
					foreach (var m in methods)
					{
						var ps = m.GetParameters();
						if (ps.Length != argTypes.Length) continue;
						bool ok = true;
						for (int i = 0; i < ps.Length; i++) if (!ps[i].ParameterType.IsAssignableFrom(argTypes[i])) ok = false;
						if (!ok) continue;
						m.Invoke(call.target, args);
						return;
					}
				foreach (var m in methods)
					if (m.GetParameters().Length == 0) { m.Invoke(call.target, null); return; }
			}
			Debug.LogError("UnityEvent: no matching overload of '" + call.methodName + "' on " + type.FullName);
		}

		void ISerializationCallbackReceiver.OnBeforeSerialize() { }
		void ISerializationCallbackReceiver.OnAfterDeserialize() { }

		public override string ToString() => base.ToString() + " " + GetType().FullName;
	}

	[Serializable]
	public abstract class UnityEventGeneric<TDelegate> : UnityEventBase where TDelegate : Delegate
	{
		readonly List<TDelegate> m_Calls = new List<TDelegate>();
		protected void Add(TDelegate call) { if (call != null) m_Calls.Add(call); }
		protected void Remove(TDelegate call)
		{
			for (int i = m_Calls.Count - 1; i >= 0; i--)
				if (m_Calls[i].Equals(call)) { m_Calls.RemoveAt(i); }
		}
		public override void RemoveAllListeners() => m_Calls.Clear();
		protected void InvokeAll(object[] args, Action<TDelegate> invoke)
		{
			InvokePersistent(args);
			foreach (var c in m_Calls.ToArray()) invoke(c);
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventGeneric<UnityAction>
	{
		public UnityEvent() { }
		public void AddListener(UnityAction call) => Add(call);
		public void RemoveListener(UnityAction call) => Remove(call);
		internal override Type[] ArgumentTypes => Type.EmptyTypes;
		public void Invoke() => InvokeAll(Array.Empty<object>(), c => c());
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventGeneric<UnityAction<T0>>
	{
		public UnityEvent() { }
		public void AddListener(UnityAction<T0> call) => Add(call);
		public void RemoveListener(UnityAction<T0> call) => Remove(call);
		internal override Type[] ArgumentTypes => new[] { typeof(T0) };
		public void Invoke(T0 arg0) => InvokeAll(new object[] { arg0 }, c => c(arg0));
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventGeneric<UnityAction<T0, T1>>
	{
		public UnityEvent() { }
		public void AddListener(UnityAction<T0, T1> call) => Add(call);
		public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
		internal override Type[] ArgumentTypes => new[] { typeof(T0), typeof(T1) };
		public void Invoke(T0 arg0, T1 arg1) => InvokeAll(new object[] { arg0, arg1 }, c => c(arg0, arg1));
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2> : UnityEventGeneric<UnityAction<T0, T1, T2>>
	{
		public UnityEvent() { }
		public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
		public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
		internal override Type[] ArgumentTypes => new[] { typeof(T0), typeof(T1), typeof(T2) };
		public void Invoke(T0 arg0, T1 arg1, T2 arg2) => InvokeAll(new object[] { arg0, arg1, arg2 }, c => c(arg0, arg1, arg2));
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2, T3> : UnityEventGeneric<UnityAction<T0, T1, T2, T3>>
	{
		public UnityEvent() { }
		/// <summary>
		/// This stub has no AddListener, RemoveListener or Invoke for four arguments, unlike
		/// Unity's UnityEvent&lt;T0, T1, T2, T3&gt;, which has all three.
		/// </summary>
		internal override Type[] ArgumentTypes => new[] { typeof(T0), typeof(T1), typeof(T2), typeof(T3) };
	}
}

namespace UnityEngine
{
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}
}
