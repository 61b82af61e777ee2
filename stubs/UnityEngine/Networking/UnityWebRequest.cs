// Stand-in for UnityEngine.Networking (Unity web requests): UnityWebRequest, its async operation, download/upload handlers.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityStandIn;

namespace UnityEngine.Networking
{
	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	public class DownloadHandler : IDisposable
	{
		internal byte[] m_Data;
		internal string m_ContentType;
		internal bool m_Done;
		public string error { get { return null; } }
		public string text { get { return GetText(); } }

		protected virtual byte[] GetData() { return m_Data; }

		protected virtual string GetText()
		{
			byte[] d = GetData();
			if (d == null || d.Length == 0) return "";
			return TextEncoding().GetString(d);
		}

		Encoding TextEncoding()
		{
			string ct = m_ContentType;
			int i = ct != null ? ct.IndexOf("charset=", StringComparison.OrdinalIgnoreCase) : -1;
			if (i >= 0)
			{
				string name = ct.Substring(i + 8).Trim().Trim('"', '\'');
				int end = name.IndexOf(';');
				if (end >= 0) name = name.Substring(0, end);
				try { return Encoding.GetEncoding(name); } catch (ArgumentException) { }
			}
			return new UTF8Encoding(false);
		}

		internal virtual void Receive(byte[] body, string contentType)
		{
			m_Data = body ?? new byte[0];
			m_ContentType = contentType;
			m_Done = true;
			CompleteContent();
		}

		protected virtual void CompleteContent() { }

		public virtual void Dispose() { }
	}

	public sealed class DownloadHandlerBuffer : DownloadHandler
	{
	}

	public class UploadHandler : IDisposable
	{
		internal byte[] m_Data;
		public string contentType { get; set; }
		public byte[] data { get { return m_Data; } }
		/// <summary>
		/// Fixed at 1 here. Unity reports the fraction of the body sent so far.
		/// </summary>
		public float progress { get { return 1f; } }
		public virtual void Dispose() { }
	}

	public sealed class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data)
		{
			m_Data = data;
		}
	}

	/// <summary>
	/// A web request. SendWebRequest starts it and completes it on a later frame: a registered host
	/// (UnityStandIn.Web) answers in-process; a loopback address gets a real HTTP request; any other host
	/// fails as unreachable (ConnectionError), nothing sent.
	/// </summary>
	public class UnityWebRequest : IDisposable
	{
		public enum Result
		{
			InProgress = 0,
			Success = 1,
			ConnectionError = 2,
			ProtocolError = 3
		}

		public const string kHttpVerbGET = "GET";
		public const string kHttpVerbHEAD = "HEAD";
		public const string kHttpVerbPOST = "POST";

		static readonly List<UnityWebRequest> s_Pending = new List<UnityWebRequest>();

		/// <summary>How long a frame waits for a loopback request without its own timeout (seconds).</summary>
		internal const int LoopbackWaitSeconds = 30;

		readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		Dictionary<string, string> m_ResponseHeaders;
		string m_Url;
		string m_Method = kHttpVerbGET;
		Result m_Result = Result.InProgress;
		string m_Error;
		long m_Code;
		bool m_Sent;
		bool m_Done;
		bool m_Disposed;
		int m_SentFrame;
		UnityWebRequestAsyncOperation m_Operation;
		Task<Web.Outcome> m_Task;
		Web.Outcome m_Outcome;
		CancellationTokenSource m_Abort;

		// Hooked when the assembly loads, so the frame events reach this stand-in before any scene runs.
#pragma warning disable CA2255
		[System.Runtime.CompilerServices.ModuleInitializer]
#pragma warning restore CA2255
		internal static void Hook()
		{
			Engine.OnPreUpdate += Poll;
			Engine.OnReset += () =>
			{
				foreach (UnityWebRequest r in s_Pending.ToArray()) r.Abort();
				s_Pending.Clear();
			};
		}

		public UnityWebRequest() { }

		public UnityWebRequest(string url, string method)
		{
			m_Url = url;
			this.method = method;
		}

		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
			: this(url, method)
		{
			this.downloadHandler = downloadHandler;
			this.uploadHandler = uploadHandler;
		}

		#region Factories
		public static UnityWebRequest Get(string uri)
		{
			return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
		}

		public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
		{
			var list = new List<KeyValuePair<string, string>>();
			if (formFields != null) list.AddRange(formFields);
			byte[] body = list.Count == 0 ? null : Encoding.UTF8.GetBytes(SerializeSimpleFormString(list));
			return PostRaw(uri, body, "application/x-www-form-urlencoded");
		}

		static UnityWebRequest PostRaw(string uri, byte[] body, string contentType)
		{
			var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
			if (body != null && body.Length > 0) r.uploadHandler = new UploadHandlerRaw(body) { contentType = contentType };
			r.m_RequestHeaders["Content-Type"] = contentType;
			return r;
		}

		internal static string SerializeSimpleFormString(IEnumerable<KeyValuePair<string, string>> fields)
		{
			var sb = new StringBuilder();
			foreach (var kv in fields)
			{
				if (sb.Length > 0) sb.Append('&');
				sb.Append(EscapeURL(kv.Key)).Append('=').Append(EscapeURL(kv.Value ?? ""));
			}
			return sb.ToString();
		}

		public static string EscapeURL(string s)
		{
			if (s == null) return null;
			return Uri.EscapeDataString(s).Replace("%20", "+");
		}

		#endregion
		#region Properties

		public string method
		{
			get { return m_Method; }
			set
			{
				ThrowIfSent();
				if (string.IsNullOrEmpty(value)) throw new ArgumentException("Cannot set a UnityWebRequest's method to an empty or null string");
				m_Method = value.ToUpperInvariant();
			}
		}

		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public int timeout { get; set; }
		public int redirectLimit { get; set; } = 32;
		public bool disposeDownloadHandlerOnDispose { get; set; } = true;
		public bool disposeUploadHandlerOnDispose { get; set; } = true;

		public bool isDone { get { return m_Done; } }
		public Result result { get { return m_Result; } }
		public string error { get { return m_Error; } }

		[Obsolete("UnityWebRequest.isNetworkError is deprecated. Use (UnityWebRequest.result == UnityWebRequest.Result.ConnectionError) instead.")]
		public bool isNetworkError { get { return m_Result == Result.ConnectionError; } }

		[Obsolete("UnityWebRequest.isHttpError is deprecated. Use (UnityWebRequest.result == UnityWebRequest.Result.ProtocolError) instead.")]
		public bool isHttpError { get { return m_Result == Result.ProtocolError; } }
		#endregion

		#region Headers
		public void SetRequestHeader(string name, string value)
		{
			ThrowIfSent();
			if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
			if (value == null) throw new ArgumentException("Cannot set a Request header with a null");
			m_RequestHeaders[name] = value;
		}
		#endregion

		#region Sending
		void ThrowIfSent()
		{
			if (m_Sent) throw new InvalidOperationException("UnityWebRequest has already been sent and its properties can no longer be altered");
		}

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (m_Disposed) throw new ObjectDisposedException("UnityWebRequest");
			if (m_Sent) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
			m_Sent = true;
			m_SentFrame = Time.frameCount;
			m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
			s_Pending.Add(this);

			Uri target;
			if (string.IsNullOrEmpty(m_Url) || !Uri.TryCreate(m_Url, UriKind.Absolute, out target) || (target.Scheme != "http" && target.Scheme != "https" && target.Scheme != "file"))
			{
				m_Outcome = new Web.Outcome { ConnectionFailed = true, Error = "Malformed URL" };
				return m_Operation;
			}

			byte[] body = uploadHandler != null ? uploadHandler.data : null;
			var headers = new Dictionary<string, string>(m_RequestHeaders, StringComparer.OrdinalIgnoreCase);
			if (uploadHandler != null && !string.IsNullOrEmpty(uploadHandler.contentType) && !headers.ContainsKey("Content-Type"))
				headers["Content-Type"] = uploadHandler.contentType;

			if (target.Scheme == "file")
			{
				try
				{
					m_Outcome = new Web.Outcome { Code = 200, Body = System.IO.File.ReadAllBytes(target.LocalPath) };
				}
				catch (Exception)
				{
					m_Outcome = new Web.Outcome { ConnectionFailed = true, Error = "Cannot connect to destination host" };
				}
				return m_Operation;
			}

			WebHandler handler = Web.Find(target.Host);
			if (handler == null && !target.IsDefaultPort) handler = Web.Find(target.Host + ":" + target.Port);
			if (handler != null)
			{
				// Answered in-process on the next frame.
				string verb = m_Method;
				m_Task = null;
				m_Outcome = null;
				m_InProcess = () => Web.SendInProcess(handler, verb, target, body, headers);
			}
			else if (Web.IsLoopback(target))
			{
				m_Abort = new CancellationTokenSource();
				int limit = redirectLimit;
				m_Task = Task.Run(() => Web.SendLoopback(m_Method, target, body, headers, timeout, limit, m_Abort.Token));
			}
			else
			{
				// No route out of this machine: fail as an unreachable network, without sending anything.
				m_Outcome = new Web.Outcome { ConnectionFailed = true, Error = "Cannot resolve destination host" };
			}
			return m_Operation;
		}

		Func<Web.Outcome> m_InProcess;

		[Obsolete("Use SendWebRequest.")]
		public UnityWebRequestAsyncOperation Send()
		{
			return SendWebRequest();
		}

		public void Abort()
		{
			if (!m_Sent || m_Done) return;
			if (m_Abort != null) m_Abort.Cancel();
			m_InProcess = null;
			m_Task = null;
			Finish(new Web.Outcome { ConnectionFailed = true, Error = "Request aborted" });
		}

		static void Poll()
		{
			if (s_Pending.Count == 0) return;
			int frame = Time.frameCount;
			foreach (UnityWebRequest r in s_Pending.ToArray())
			{
				if (r.m_Done)
				{
					s_Pending.Remove(r);
					continue;
				}
				if (r.m_SentFrame == frame) continue;
				if (r.m_InProcess != null)
				{
					Func<Web.Outcome> run = r.m_InProcess;
					r.m_InProcess = null;
					r.Finish(run());
				}
				else if (r.m_Task != null)
				{
					// Frames are simulated time: wait (bounded) for the real request so that it completes on this
					// frame rather than after an arbitrary number of instant frames.
					if (!r.m_Task.IsCompleted)
					{
						try { r.m_Task.Wait(TimeSpan.FromSeconds(r.timeout > 0 ? r.timeout : LoopbackWaitSeconds)); }
						catch (AggregateException) { }
					}
					if (!r.m_Task.IsCompleted)
					{
						if (r.m_Abort != null) r.m_Abort.Cancel();
						r.m_Task = null;
						r.Finish(new Web.Outcome { ConnectionFailed = true, Error = "Request timeout" });
						s_Pending.Remove(r);
						continue;
					}
					Web.Outcome o = r.m_Task.IsFaulted || r.m_Task.IsCanceled
						? new Web.Outcome { ConnectionFailed = true, Error = "Cannot connect to destination host" }
						: r.m_Task.Result;
					r.m_Task = null;
					r.Finish(o);
				}
				else if (r.m_Outcome != null)
				{
					r.Finish(r.m_Outcome);
				}
				s_Pending.Remove(r);
			}
		}

		void Finish(Web.Outcome o)
		{
			if (m_Done) return;
			m_Outcome = o;
			if (o.ConnectionFailed)
			{
				m_Result = Result.ConnectionError;
				m_Error = o.Error ?? "Cannot connect to destination host";
				m_Code = 0;
				if (downloadHandler != null) downloadHandler.Receive(new byte[0], null);
			}
			else
			{
				m_Code = o.Code;
				m_ResponseHeaders = o.Headers;
				string contentType;
				o.Headers.TryGetValue("Content-Type", out contentType);
				if (downloadHandler != null && m_Method != kHttpVerbHEAD) downloadHandler.Receive(o.Body, contentType);
				if (o.Code >= 400)
				{
					m_Result = Result.ProtocolError;
					m_Error = "HTTP/1.1 " + o.Code + " " + ReasonPhrase(o.Code);
				}
				else
				{
					m_Result = Result.Success;
					m_Error = null;
				}
			}
			m_Done = true;
			if (m_Abort != null)
			{
				m_Abort.Dispose();
				m_Abort = null;
			}
			m_Operation.Complete();
		}

		static string ReasonPhrase(long code)
		{
			string s = ((System.Net.HttpStatusCode)(int)code).ToString();
			if (int.TryParse(s, out _)) return "Error";
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (i > 0 && char.IsUpper(s[i])) sb.Append(' ');
				sb.Append(s[i]);
			}
			return sb.ToString();
		}

		public void Dispose()
		{
			if (m_Disposed) return;
			m_Disposed = true;
			if (m_Sent && !m_Done) Abort();
			if (disposeDownloadHandlerOnDispose && downloadHandler != null) downloadHandler.Dispose();
			if (disposeUploadHandlerOnDispose && uploadHandler != null) uploadHandler.Dispose();
		}
		#endregion
	}
}
