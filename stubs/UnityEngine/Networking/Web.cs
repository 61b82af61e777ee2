// Stand-in for UnityEngine.Networking (Unity web requests): UnityStandIn.Web — in-process hosts, real loopback HTTP, every other host unreachable.
using System;
using System.Collections.Generic;

using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityStandIn
{
	/// <summary>Answers one request to a registered host, in-process.</summary>
	public delegate WebResponse WebHandler(string method, Uri uri, byte[] body, IDictionary<string, string> headers);

	public class WebResponse
	{
		public long Code;
		public byte[] Body;
		public string ContentType;
	}

	/// <summary>
	/// Where a UnityWebRequest goes: a host registered here is answered by its handler in-process; a loopback
	/// address (localhost, 127.x.x.x, [::1]) gets a real HTTP request; any other host fails as an unreachable
	/// network does, and nothing is sent. Registrations survive Engine.Reset; Clear removes them.
	/// </summary>
	public static class Web
	{
		static readonly Dictionary<string, WebHandler> s_Hosts = new Dictionary<string, WebHandler>(StringComparer.OrdinalIgnoreCase);
		static readonly object s_Lock = new object();
		static HttpClient s_Client;

		public static void Register(string host, WebHandler handler)
		{
			if (string.IsNullOrEmpty(host)) throw new ArgumentException("host");
			lock (s_Lock)
			{
				if (handler == null) s_Hosts.Remove(host);
				else s_Hosts[host] = handler;
			}
		}

		public static void Clear()
		{
			lock (s_Lock) s_Hosts.Clear();
		}

		internal static WebHandler Find(string host)
		{
			lock (s_Lock)
			{
				WebHandler h;
				return host != null && s_Hosts.TryGetValue(host, out h) ? h : null;
			}
		}

		internal static bool IsLoopback(Uri uri)
		{
			if (uri.IsLoopback) return true;
			string host = uri.Host.Trim('[', ']');
			if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)) return true;
			IPAddress ip;
			return IPAddress.TryParse(host, out ip) && IPAddress.IsLoopback(ip);
		}

		static HttpClient Client
		{
			get
			{
				lock (s_Lock)
				{
					if (s_Client == null)
					{
						var handler = new HttpClientHandler { UseProxy = false, AllowAutoRedirect = false };
						s_Client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
					}
					return s_Client;
				}
			}
		}

		internal sealed class Outcome
		{
			public bool ConnectionFailed;
			public string Error;
			public long Code;
			public byte[] Body = new byte[0];
			public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// A real HTTP request to a loopback address (run on the thread pool). Redirects are followed only while
		/// they stay on loopback; one that leads elsewhere fails as unreachable.
		/// </summary>
		internal static async Task<Outcome> SendLoopback(string method, Uri uri, byte[] body, IDictionary<string, string> headers, int timeoutSeconds, int redirectLimit, CancellationToken abort)
		{
			var outcome = new Outcome();
			using (var cts = CancellationTokenSource.CreateLinkedTokenSource(abort))
			{
				if (timeoutSeconds > 0) cts.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
				try
				{
					for (int hop = 0; ; hop++)
					{
						using (var request = new HttpRequestMessage(new HttpMethod(method), uri))
						{
							string contentType = null;
							foreach (var kv in headers)
							{
								if (string.Equals(kv.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) { contentType = kv.Value; continue; }
								request.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
							}
							if (body != null)
							{
								request.Content = new ByteArrayContent(body);
								if (contentType != null) request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
							}
							using (HttpResponseMessage response = await Client.SendAsync(request, cts.Token).ConfigureAwait(false))
							{
								int code = (int)response.StatusCode;
								Uri location = response.Headers.Location;
								if (code >= 300 && code < 400 && location != null && hop < redirectLimit)
								{
									Uri next = location.IsAbsoluteUri ? location : new Uri(uri, location);
									if (!IsLoopback(next))
									{
										outcome.ConnectionFailed = true;
										outcome.Error = "Cannot resolve destination host";
										return outcome;
									}
									if (code == 303 || ((code == 301 || code == 302) && method == "POST"))
									{
										method = "GET";
										body = null;
									}
									uri = next;
									continue;
								}
								outcome.Code = code;
								outcome.Body = await response.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
								foreach (var h in response.Headers) outcome.Headers[h.Key] = string.Join(", ", h.Value);
								foreach (var h in response.Content.Headers) outcome.Headers[h.Key] = string.Join(", ", h.Value);
								return outcome;
							}
						}
					}
				}
				catch (OperationCanceledException)
				{
					outcome.ConnectionFailed = true;
					outcome.Error = abort.IsCancellationRequested ? "Request aborted" : "Request timeout";
				}
				catch (HttpRequestException e)
				{
					outcome.ConnectionFailed = true;
					outcome.Error = e.InnerException is System.Net.Sockets.SocketException ? "Cannot connect to destination host" : "Cannot connect to destination host: " + e.Message;
				}
				catch (Exception e)
				{
					outcome.ConnectionFailed = true;
					outcome.Error = "Cannot connect to destination host: " + e.Message;
				}
			}
			return outcome;
		}

		/// <summary>An in-process answer from a registered host's handler.</summary>
		internal static Outcome SendInProcess(WebHandler handler, string method, Uri uri, byte[] body, IDictionary<string, string> headers)
		{
			var outcome = new Outcome();
			WebResponse response;
			try
			{
				response = handler(method, uri, body, new Dictionary<string, string>(headers, StringComparer.OrdinalIgnoreCase));
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogException(e);
				outcome.Code = 500;
				outcome.Body = System.Text.Encoding.UTF8.GetBytes(e.Message);
				return outcome;
			}
			if (response == null)
			{
				outcome.ConnectionFailed = true;
				outcome.Error = "Cannot connect to destination host";
				return outcome;
			}
			outcome.Code = response.Code;
			outcome.Body = response.Body ?? new byte[0];
			if (!string.IsNullOrEmpty(response.ContentType)) outcome.Headers["Content-Type"] = response.ContentType;
			outcome.Headers["Content-Length"] = outcome.Body.Length.ToString();
			return outcome;
		}
	}
}
