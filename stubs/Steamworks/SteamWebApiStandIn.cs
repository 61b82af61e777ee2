// Stand-in for Steamworks.NET (Steam platform API): the Steam web API it goes with (ISteamLeaderboards, ISteamUserAuth), answered in-process from the stand-in's leaderboards and tickets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using UnityStandIn;

namespace Steamworks
{
	/// <summary>
	/// Registered with UnityStandIn.Web for every host in SteamSim.WebApiHosts, so UnityWebRequest
	/// calls to them are answered here: FindOrCreateLeaderboard, GetLeaderboardEntries,
	/// SetLeaderboardScore (the same leaderboards SteamUserStats uses) and AuthenticateUserTicket
	/// (tickets from SteamUser.GetAuthSessionTicket). No network, no real server.
	/// </summary>
	internal static class SteamWebApiStandIn
	{
		internal static void Register()
		{
			foreach (string host in SteamSim.WebApiHosts ?? new string[0])
			{
				try
				{
					Web.Register(host, Handle);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("[Steam stand-in] could not register web host " + host + ": " + e.Message);
				}
			}
		}

		internal static WebResponse Handle(string method, Uri uri, byte[] body, IDictionary<string, string> headers)
		{
			try
			{
				Dictionary<string, byte[]> p = ParseParameters(uri, method, body);
				string path = uri.AbsolutePath.TrimEnd('/');
				string[] parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length < 2)
					return Text(404, "Not Found");
				string iface = parts[0];
				string call = parts[1];

				if (!p.ContainsKey("key") || Str(p, "key").Length == 0)
					return Text(403, "Forbidden: a key is required");

				lock (SteamState.Sync)
				{
					SteamState.EnsureLoaded();
					if (Is(iface, "ISteamLeaderboards") && Is(call, "FindOrCreateLeaderboard"))
						return RequireMethod(method, "POST") ?? FindOrCreate(p);
					if (Is(iface, "ISteamLeaderboards") && Is(call, "GetLeaderboardEntries"))
						return RequireMethod(method, "GET") ?? GetEntries(p);
					if (Is(iface, "ISteamLeaderboards") && Is(call, "SetLeaderboardScore"))
						return RequireMethod(method, "POST") ?? SetScore(p);
					if (Is(iface, "ISteamUserAuth") && Is(call, "AuthenticateUserTicket"))
						return RequireMethod(method, "GET") ?? AuthenticateUserTicket(p);
				}
				return Text(404, "Not Found");
			}
			catch (Exception e)
			{
				return Text(500, "Internal Server Error: " + e.Message);
			}
		}

		#region calls

		private static WebResponse FindOrCreate(Dictionary<string, byte[]> p)
		{
			string name = Str(p, "name");
			if (name.Length == 0)
				return Text(400, "Bad Request: name is required");
			SteamState.Board b = SteamState.FindBoard(name);
			if (b == null)
			{
				string create = Str(p, "createifnotfound");
				if (create == "0" || string.Equals(create, "false", StringComparison.OrdinalIgnoreCase))
					return Json(200, new Dictionary<string, object> { ["result"] = new Dictionary<string, object> { ["result"] = (int)EResult.k_EResultFileNotFound } });
				b = SteamState.CreateBoard(name, SteamState.ParseSort(NullIfEmpty(Str(p, "sortmethod"))), SteamState.ParseDisplay(NullIfEmpty(Str(p, "displaytype"))));
				SteamState.SaveFile();
			}
			return Json(200, new Dictionary<string, object>
			{
				["result"] = new Dictionary<string, object>
				{
					["result"] = (int)EResult.k_EResultOK,
					["leaderboard"] = BoardJson(b)
				}
			});
		}

		private static WebResponse GetEntries(Dictionary<string, byte[]> p)
		{
			SteamState.Board b = BoardFromParam(p);
			if (b == null)
				return Text(400, "Bad Request: unknown leaderboardid");
			int start = Int(p, "rangestart", 0);
			int end = Int(p, "rangeend", 0);
			ulong steamId = ULong(p, "steamid", 0);
			string request = Str(p, "datarequest");
			List<SteamState.Entry> ranked = b.Ranked();
			List<SteamState.Entry> picked;

			if (Is(request, "RequestAroundUser") || request == "1")
			{
				int own = b.RankOf(steamId);
				picked = own == 0 ? new List<SteamState.Entry>() : Range(ranked, own + start, own + end);
			}
			else if (Is(request, "RequestFriends") || request == "2")
			{
				HashSet<ulong> friends = new HashSet<ulong> { steamId };
				if (steamId == SteamState.LocalId)
					friends.UnionWith(SteamState.FriendOrder);
				picked = ranked.Where(e => friends.Contains(e.SteamId)).ToList();
			}
			else if (request.Length == 0 || Is(request, "RequestGlobal") || request == "0")
				picked = Range(ranked, start, end);
			else
				return Text(400, "Bad Request: unknown datarequest");

			return Json(200, new Dictionary<string, object>
			{
				["leaderboardEntryInformation"] = new Dictionary<string, object>
				{
					["appID"] = SteamSim.AppId,
					["leaderboardID"] = b.Id.ToString(),
					["totalLeaderBoardEntryCount"] = b.Entries.Count,
					["leaderboardEntries"] = picked.Select(e => new Dictionary<string, object>
					{
						["steamID"] = e.SteamId,
						["score"] = e.Score,
						["rank"] = ranked.IndexOf(e) + 1,
						["ugcid"] = -1,
						["detailData"] = DetailsToHex(e.Details)
					}).ToList()
				}
			});
		}

		private static WebResponse SetScore(Dictionary<string, byte[]> p)
		{
			SteamState.Board b = BoardFromParam(p);
			if (b == null)
				return Text(400, "Bad Request: unknown leaderboardid");
			ulong steamId = ULong(p, "steamid", 0);
			int score;
			if (steamId == 0 || !int.TryParse(Str(p, "score"), out score))
				return Text(400, "Bad Request: steamid and score are required");
			string method = Str(p, "scoremethod");
			bool keepBest = !Is(method, "ForceUpdate");
			byte[] raw;
			int[] details = p.TryGetValue("details", out raw) ? BytesToDetails(raw) : new int[0];

			SteamState.UploadResult r = SteamState.SetScore(b, steamId, score, details, keepBest);
			return Json(200, new Dictionary<string, object>
			{
				["result"] = new Dictionary<string, object>
				{
					["result"] = (int)EResult.k_EResultOK,
					["leaderboard_entry_count"] = b.Entries.Count,
					["score_changed"] = r.Changed,
					["global_rank_previous"] = r.RankPrevious,
					["global_rank_new"] = r.RankNew
				}
			});
		}

		private static WebResponse AuthenticateUserTicket(Dictionary<string, byte[]> p)
		{
			string ticket = Str(p, "ticket");
			if (ticket.Length == 0)
				return Text(400, "Bad Request: ticket is required");
			ulong owner;
			if (!SteamState.TicketOwners.TryGetValue(ticket, out owner))
			{
				return Json(200, new Dictionary<string, object>
				{
					["response"] = new Dictionary<string, object>
					{
						["error"] = new Dictionary<string, object> { ["errorcode"] = 101, ["errordesc"] = "Invalid ticket" }
					}
				});
			}
			return Json(200, new Dictionary<string, object>
			{
				["response"] = new Dictionary<string, object>
				{
					["params"] = new Dictionary<string, object>
					{
						["result"] = "OK",
						["steamid"] = owner,
						["ownersteamid"] = owner.ToString(),
						["vacbanned"] = false,
						["publisherbanned"] = false
					}
				}
			});
		}

		#endregion

		#region helpers

		private static Dictionary<string, object> BoardJson(SteamState.Board b)
		{
			return new Dictionary<string, object>
			{
				["leaderBoardID"] = b.Id.ToString(),
				["leaderboardName"] = b.Name,
				["leaderBoardEntries"] = b.Entries.Count,
				["leaderBoardSortMethod"] = SteamState.SortName(b.Sort),
				["leaderBoardDisplayType"] = SteamState.DisplayName(b.Display),
				["onlytrustedwrites"] = false,
				["onlyfriendsreads"] = false
			};
		}

		private static SteamState.Board BoardFromParam(Dictionary<string, byte[]> p)
		{
			ulong id = ULong(p, "leaderboardid", 0);
			return id == 0 ? null : SteamState.BoardByHandle(id);
		}

		/// <summary>Ranks first..last (1-based, inclusive), clipped to the board.</summary>
		private static List<SteamState.Entry> Range(List<SteamState.Entry> ranked, int first, int last)
		{
			first = Math.Max(1, first);
			last = Math.Min(ranked.Count, last);
			return last >= first ? ranked.GetRange(first - 1, last - first + 1) : new List<SteamState.Entry>();
		}

		/// <summary>Detail ints as the web API shows them: their little-endian bytes in hex.</summary>
		private static string DetailsToHex(int[] details)
		{
			StringBuilder sb = new StringBuilder();
			foreach (int d in details ?? new int[0])
				foreach (byte x in BitConverter.GetBytes(d))
					sb.Append(x.ToString("x2"));
			return sb.ToString();
		}

		/// <summary>Detail bytes as ints (little-endian, the last one padded with zeros).</summary>
		private static int[] BytesToDetails(byte[] raw)
		{
			int count = Math.Min(64, (raw.Length + 3) / 4);
			int[] result = new int[count];
			for (int i = 0; i < count; i++)
			{
				byte[] four = new byte[4];
				Array.Copy(raw, i * 4, four, 0, Math.Min(4, raw.Length - i * 4));
				result[i] = BitConverter.ToInt32(four, 0);
			}
			return result;
		}

		private static WebResponse RequireMethod(string method, string wanted)
		{
			return string.Equals(method, wanted, StringComparison.OrdinalIgnoreCase) ? null : Text(405, "Method Not Allowed");
		}

		private static bool Is(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		private static string NullIfEmpty(string s)
		{
			return string.IsNullOrEmpty(s) ? null : s;
		}

		private static string Str(Dictionary<string, byte[]> p, string key)
		{
			byte[] v;
			return p.TryGetValue(key, out v) ? Encoding.UTF8.GetString(v) : string.Empty;
		}

		private static int Int(Dictionary<string, byte[]> p, string key, int def)
		{
			int v;
			return int.TryParse(Str(p, key), out v) ? v : def;
		}

		private static ulong ULong(Dictionary<string, byte[]> p, string key, ulong def)
		{
			ulong v;
			return ulong.TryParse(Str(p, key), out v) ? v : def;
		}

		/// <summary>The query string, plus a form-encoded body; values are percent-decoded to raw bytes.</summary>
		private static Dictionary<string, byte[]> ParseParameters(Uri uri, string method, byte[] body)
		{
			Dictionary<string, byte[]> p = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
			ParseForm(uri.Query.TrimStart('?'), p);
			if (body != null && body.Length > 0)
				ParseForm(Encoding.Latin1.GetString(body), p);
			return p;
		}

		private static void ParseForm(string s, Dictionary<string, byte[]> p)
		{
			if (string.IsNullOrEmpty(s))
				return;
			foreach (string pair in s.Split('&'))
			{
				if (pair.Length == 0)
					continue;
				int eq = pair.IndexOf('=');
				string k = eq < 0 ? pair : pair.Substring(0, eq);
				string v = eq < 0 ? string.Empty : pair.Substring(eq + 1);
				p[Encoding.UTF8.GetString(Decode(k))] = Decode(v);
			}
		}

		private static byte[] Decode(string s)
		{
			List<byte> bytes = new List<byte>(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '%' && i + 2 < s.Length && IsHex(s[i + 1]) && IsHex(s[i + 2]))
				{
					bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16));
					i += 2;
				}
				else if (c == '+')
					bytes.Add((byte)' ');
				else if (c < 0x100)
					bytes.Add((byte)c);
				else
					bytes.AddRange(Encoding.UTF8.GetBytes(c.ToString()));
			}
			return bytes.ToArray();
		}

		private static bool IsHex(char c)
		{
			return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
		}

		private static WebResponse Json(long code, object value)
		{
			return new WebResponse { Code = code, Body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(value)), ContentType = "application/json; charset=utf-8" };
		}

		private static WebResponse Text(long code, string text)
		{
			return new WebResponse { Code = code, Body = Encoding.UTF8.GetBytes(text), ContentType = "text/plain; charset=utf-8" };
		}

		#endregion
	}
}
