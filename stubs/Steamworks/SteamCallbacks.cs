// Stand-in for Steamworks.NET (Steam platform API): Callback<T>, CallResult<T> and the queue that SteamAPI.RunCallbacks empties.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	/// <summary>
	/// A registered handler for every posted T (like Steam's callbacks). Registrations belong to
	/// whoever holds the object; they stay until Dispose.
	/// </summary>
	public sealed class Callback<T> : IDisposable, ISteamCallbackTarget where T : struct
	{
		public delegate void DispatchDelegate(T param);

		private DispatchDelegate m_Func;
		private bool m_bRegistered;

		public static Callback<T> Create(DispatchDelegate func)
		{
			return new Callback<T>(func);
		}

		public Callback(DispatchDelegate func)
		{
			if (func == null)
				throw new Exception("Callback function must not be null.");
			Register(func);
		}

		private void Register(DispatchDelegate func)
		{
			if (m_bRegistered)
				Unregister();
			m_Func = func;
			SteamCallbackQueue.RegisterCallback(typeof(T), this);
			m_bRegistered = true;
		}

		private void Unregister()
		{
			SteamCallbackQueue.UnregisterCallback(typeof(T), this);
			m_bRegistered = false;
		}

		public void Dispose()
		{
			Unregister();
		}

		void ISteamCallbackTarget.Dispatch(object data)
		{
			T param = (T)data;
			DispatchDelegate func = m_Func;
			if (func != null)
				func(param);
		}
	}

	/// <summary>
	/// Receives the result of one asynchronous Steam call (the SteamAPICall_t given to Set).
	/// </summary>
	public sealed class CallResult<T> : IDisposable, ISteamCallResultTarget where T : struct
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		private APIDispatchDelegate m_Func;
		private SteamAPICall_t m_hAPICall = SteamAPICall_t.Invalid;

		public static CallResult<T> Create(APIDispatchDelegate func = null)
		{
			return new CallResult<T>(func);
		}

		public CallResult(APIDispatchDelegate func = null)
		{
			m_Func = func;
		}

		/// <summary>Binds this object to a call; a later Set replaces the earlier call.</summary>
		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
		{
			if (func != null)
				m_Func = func;
			if (m_Func == null)
				throw new Exception("CallResult function was null, you must either set it in the CallResult Constructor or via Set()");
			if (m_hAPICall != SteamAPICall_t.Invalid)
				SteamCallbackQueue.UnregisterCallResult(m_hAPICall, this);
			m_hAPICall = hAPICall;
			if (hAPICall != SteamAPICall_t.Invalid)
				SteamCallbackQueue.RegisterCallResult(hAPICall, this);
		}

		private void Cancel()
		{
			if (m_hAPICall != SteamAPICall_t.Invalid)
				SteamCallbackQueue.UnregisterCallResult(m_hAPICall, this);
			m_hAPICall = SteamAPICall_t.Invalid;
		}

		public void Dispose()
		{
			Cancel();
		}

		void ISteamCallResultTarget.Complete(SteamAPICall_t call, object data)
		{
			if (call != m_hAPICall)
				return;
			m_hAPICall = SteamAPICall_t.Invalid;
			APIDispatchDelegate func = m_Func;
			// Every call completes in-process, so there is never an IO failure.
			if (func != null)
				func((T)data, false);
		}
	}

	internal interface ISteamCallbackTarget
	{
		void Dispatch(object data);
	}

	internal interface ISteamCallResultTarget
	{
		void Complete(SteamAPICall_t call, object data);
	}

	/// <summary>
	/// Posted callbacks and finished calls wait here until the next SteamAPI.RunCallbacks, so they
	/// always arrive on a later frame than the call that caused them, as with Steam.
	/// </summary>
	internal static class SteamCallbackQueue
	{
		private struct Pending
		{
			public SteamAPICall_t Call;     // Invalid: a plain callback
			public object Data;             // the boxed struct
			public bool Broadcast;          // also handed to Callback<T> handlers
		}

		private static readonly object s_lock = new object();
		private static readonly Dictionary<Type, List<object>> s_callbacks = new Dictionary<Type, List<object>>();
		private static readonly Dictionary<ulong, List<object>> s_callResults = new Dictionary<ulong, List<object>>();
		private static List<Pending> s_queue = new List<Pending>();
		private static ulong s_nextCall = 1;

		internal static void RegisterCallback(Type t, object cb)
		{
			lock (s_lock)
			{
				List<object> list;
				if (!s_callbacks.TryGetValue(t, out list))
					s_callbacks[t] = list = new List<object>();
				if (!list.Contains(cb))
					list.Add(cb);
			}
		}

		internal static void UnregisterCallback(Type t, object cb)
		{
			lock (s_lock)
			{
				List<object> list;
				if (s_callbacks.TryGetValue(t, out list))
					list.Remove(cb);
			}
		}

		internal static void RegisterCallResult(SteamAPICall_t call, object cr)
		{
			lock (s_lock)
			{
				List<object> list;
				if (!s_callResults.TryGetValue(call.m_SteamAPICall, out list))
					s_callResults[call.m_SteamAPICall] = list = new List<object>();
				if (!list.Contains(cr))
					list.Add(cr);
			}
		}

		internal static void UnregisterCallResult(SteamAPICall_t call, object cr)
		{
			lock (s_lock)
			{
				List<object> list;
				if (s_callResults.TryGetValue(call.m_SteamAPICall, out list))
				{
					list.Remove(cr);
					if (list.Count == 0)
						s_callResults.Remove(call.m_SteamAPICall);
				}
			}
		}

		/// <summary>A new handle for an asynchronous call.</summary>
		internal static SteamAPICall_t NewCall()
		{
			lock (s_lock)
				return new SteamAPICall_t(s_nextCall++);
		}

		/// <summary>Queues a plain callback for every registered Callback&lt;T&gt;.</summary>
		internal static void Post<T>(T data) where T : struct
		{
			lock (s_lock)
				s_queue.Add(new Pending { Call = SteamAPICall_t.Invalid, Data = data, Broadcast = true });
		}

		/// <summary>Queues the result of a call; broadcast also hands it to Callback&lt;T&gt; handlers.</summary>
		internal static void Complete<T>(SteamAPICall_t call, T data, bool broadcast) where T : struct
		{
			lock (s_lock)
				s_queue.Add(new Pending { Call = call, Data = data, Broadcast = broadcast });
		}

		/// <summary>Delivers everything queued before this call; what handlers post waits for the next run.</summary>
		internal static void Run()
		{
			List<Pending> batch;
			lock (s_lock)
			{
				if (s_queue.Count == 0)
					return;
				batch = s_queue;
				s_queue = new List<Pending>();
			}

			foreach (Pending p in batch)
			{
				if (p.Call != SteamAPICall_t.Invalid)
				{
					object[] targets;
					lock (s_lock)
					{
						List<object> list;
						if (s_callResults.TryGetValue(p.Call.m_SteamAPICall, out list))
						{
							targets = list.ToArray();
							s_callResults.Remove(p.Call.m_SteamAPICall);
						}
						else
							targets = new object[0];
					}
					foreach (object target in targets)
						Deliver(() => ((ISteamCallResultTarget)target).Complete(p.Call, p.Data));
				}

				// The stats are readable from the moment their arrival is announced.
				if (p.Data is UserStatsReceived_t)
				{
					UserStatsReceived_t r = (UserStatsReceived_t)p.Data;
					if (r.m_eResult == EResult.k_EResultOK && r.m_steamIDUser.m_SteamID == SteamState.LocalId)
						SteamState.StatsReceived = true;
				}

				if (p.Broadcast)
				{
					object[] targets;
					lock (s_lock)
					{
						List<object> list;
						targets = s_callbacks.TryGetValue(p.Data.GetType(), out list) ? list.ToArray() : new object[0];
					}
					foreach (object target in targets)
						Deliver(() => ((ISteamCallbackTarget)target).Dispatch(p.Data));
				}
			}
		}

		/// <summary>Drops queued deliveries and pending call results (Callback&lt;T&gt; registrations stay with their owners).</summary>
		internal static void Clear()
		{
			lock (s_lock)
			{
				s_queue.Clear();
				s_callResults.Clear();
			}
		}

		private static void Deliver(Action a)
		{
			try
			{
				a();
			}
			catch (Exception e)
			{
				// Steamworks.NET catches handler exceptions and logs them; the other callbacks still run.
				UnityEngine.Debug.LogError(e.ToString());
			}
		}

	}
}
