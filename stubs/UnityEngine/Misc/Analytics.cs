// Stand-in for UnityEngine.Analytics (Unity Analytics): custom events kept in memory (nothing is sent), readable through Analytics.SentEvents.
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult
	{
		Ok = 0,
		AnalyticsDisabled = 2,
		TooManyItems = 3
	}

	/// <summary>One recorded custom event: its name and a copy of its parameters.</summary>
	public sealed class AnalyticsEventRecord
	{
		public string Name;
		public Dictionary<string, object> Data;
		public float Time;
	}

	public static class Analytics
	{
		const int MaxParameters = 10;
		static readonly List<AnalyticsEventRecord> s_Sent = new List<AnalyticsEventRecord>();

		public static bool enabled { get; set; } = true;

		/// <summary>Every event recorded since the last Engine.Reset (or ClearSentEvents), oldest first.</summary>
		public static IReadOnlyList<AnalyticsEventRecord> SentEvents { get { return s_Sent; } }

		public static void ClearSentEvents() { s_Sent.Clear(); }

		// Hooked when the assembly loads, so the frame events reach this stand-in before any scene runs.
#pragma warning disable CA2255
		[System.Runtime.CompilerServices.ModuleInitializer]
#pragma warning restore CA2255
		internal static void Hook()
		{
			Engine.OnReset += ClearSentEvents;
		}

		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			if (string.IsNullOrEmpty(customEventName)) throw new ArgumentException("Cannot set custom event name to an empty or null string");
			if (!enabled) return AnalyticsResult.AnalyticsDisabled;
			if (eventData != null && eventData.Count > MaxParameters) return AnalyticsResult.TooManyItems;
			s_Sent.Add(new AnalyticsEventRecord
			{
				Name = customEventName,
				Data = eventData != null ? new Dictionary<string, object>(eventData) : new Dictionary<string, object>(),
				Time = UnityEngine.Time.realtimeSinceStartup
			});
			return AnalyticsResult.Ok;
		}
	}

	public static class AnalyticsEvent
	{
		public static AnalyticsResult Custom(string eventName, IDictionary<string, object> eventData = null)
		{
			return Analytics.CustomEvent(eventName, eventData);
		}
	}

	public static class PerformanceReporting
	{
		public static bool enabled { get; set; }
	}
}
