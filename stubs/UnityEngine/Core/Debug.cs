// Stand-in for UnityEngine (Unity engine): Debug logging (standard output + Application.logMessageReceived) and Logger.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public interface ILogHandler
	{
		void LogFormat(LogType logType, Object context, string format, params object[] args);
		void LogException(Exception exception, Object context);
	}

	public interface ILogger : ILogHandler
	{
	}

	class DebugLogHandler : ILogHandler
	{
		public void LogFormat(LogType logType, Object context, string format, params object[] args)
		{
			string msg = args == null || args.Length == 0 ? format : string.Format(format, args);
			Debug.Write(logType, msg, null);
		}
		public void LogException(Exception exception, Object context) => Debug.Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.ToString());
	}

	public class Logger : ILogger
	{
		public Logger(ILogHandler logHandler) { this.logHandler = logHandler; logEnabled = true; filterLogType = LogType.Log; }
		public ILogHandler logHandler { get; set; }
		public bool logEnabled { get; set; }
		public LogType filterLogType { get; set; }
		public bool IsLogTypeAllowed(LogType logType)
		{
			if (!logEnabled) return false;
			if (logType == LogType.Exception) return true;
			return filterLogType == LogType.Exception || logType <= filterLogType;
		}
		static string S(object m) => m == null ? "Null" : m.ToString();
		public void Log(LogType logType, object message) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, "{0}", S(message)); }
		public void LogException(Exception exception) => LogException(exception, null);
		public void LogException(Exception exception, Object context) { if (logEnabled) logHandler.LogException(exception, context); }
		public void LogFormat(LogType logType, Object context, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, format, args); }
	}

	public class Debug
	{
		static readonly object s_Lock = new object();
		static readonly Logger s_Logger = new Logger(new DebugLogHandler());

		internal static void Write(LogType type, string message, string stackTrace)
		{
			if (stackTrace == null)
				stackTrace = type == LogType.Log ? "" : new StackTrace(2, false).ToString();
			lock (s_Lock)
			{
				string prefix = type switch
				{
					LogType.Warning => "[Warning] ",
					LogType.Error => "[Error] ",
					LogType.Assert => "[Assert] ",
					LogType.Exception => "[Exception] ",
					_ => ""
				};
				Console.Out.WriteLine(prefix + message);
				if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace)) Console.Out.WriteLine(stackTrace);
			}
			try { Application.RaiseLog(message, stackTrace, type); }
			catch (Exception e) { Console.Out.WriteLine("[Exception] in log callback: " + e); }
		}

		public static void Log(object message) => s_Logger.Log(LogType.Log, message);
		/// <summary>
		/// Here and in the LogWarning and LogError overloads below, the context object is dropped;
		/// Unity hands it to the log handler with the message.
		/// </summary>
		public static void Log(object message, Object context) => s_Logger.Log(LogType.Log, message);
		public static void LogWarning(object message) => s_Logger.Log(LogType.Warning, message);
		public static void LogWarning(object message, Object context) => s_Logger.Log(LogType.Warning, message);
		public static void LogError(object message) => s_Logger.Log(LogType.Error, message);
		public static void LogError(object message, Object context) => s_Logger.Log(LogType.Error, message);
		public static void LogException(Exception exception) => s_Logger.LogException(exception);
	}
}
