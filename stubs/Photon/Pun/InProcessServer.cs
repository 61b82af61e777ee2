// Stand-in for Photon PUN 2 (Photon Unity Networking): the in-process "server" (room registry, regions, SQL lobby filter).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ExitGames.Client.Photon;
using Photon.Realtime;

namespace Photon.Pun
{
	/// <summary>
	/// The one Photon server of this process: it keeps the rooms (created by the local client or by a
	/// simulated remote client), answers matchmaking and lists rooms for lobbies.
	/// </summary>
	internal static class InProcessServer
	{
		internal static readonly List<Room> Rooms = new List<Room>();

		/// <summary>The regions the name server offers (the cloud's region codes).</summary>
		internal static readonly string[] RegionCodes = { "asia", "au", "cae", "eu", "in", "jp", "kr", "sa", "tr", "uae", "us", "usw", "ussc", "za" };

		internal static void Reset()
		{
			Rooms.Clear();
		}

		/// <summary>A region code without its cluster suffix ("eu/*" → "eu"), lower case; null for none.</summary>
		internal static string NormalizeRegion(string region)
		{
			if (string.IsNullOrEmpty(region)) return null;
			int slash = region.IndexOf('/');
			if (slash >= 0) region = region.Substring(0, slash);
			return region.Trim().ToLowerInvariant();
		}

		internal static bool IsKnownRegion(string region)
		{
			return Array.IndexOf(RegionCodes, NormalizeRegion(region)) >= 0;
		}

		/// <summary>A room created without a region (self-hosted server or a test) is reachable from any region.</summary>
		internal static bool RegionMatches(Room room, string region)
		{
			return room.Region == null || region == null || string.Equals(room.Region, region, StringComparison.OrdinalIgnoreCase);
		}

		internal static Room Find(string name, string region)
		{
			foreach (Room room in Rooms)
			{
				if (room.Name == name && RegionMatches(room, region)) return room;
			}
			return null;
		}

		internal static IEnumerable<Room> InLobby(TypedLobby lobby, string region)
		{
			return Rooms.Where(r => r.Lobby.SameAs(lobby) && RegionMatches(r, region)).OrderBy(r => r.CreationOrder);
		}

		internal static bool IsFull(Room room)
		{
			return room.MaxPlayers > 0 && room.PlayerCount >= room.MaxPlayers;
		}

		/// <summary>Rooms that a random join may enter: open, visible, not full, and matching the expected values.</summary>
		internal static List<Room> RandomCandidates(TypedLobby lobby, string region, Hashtable expected, byte expectedMaxPlayers, string sqlFilter)
		{
			List<Room> result = new List<Room>();
			foreach (Room room in InLobby(lobby, region))
			{
				if (!room.IsOpen || !room.IsVisible || IsFull(room)) continue;
				if (expectedMaxPlayers > 0 && room.MaxPlayers != expectedMaxPlayers) continue;
				if (!MatchesExpected(room, expected)) continue;
				if (!string.IsNullOrEmpty(sqlFilter) && !SqlFilter.Matches(room, sqlFilter)) continue;
				result.Add(room);
			}
			return result;
		}

		/// <summary>Only properties listed for the lobby take part in matchmaking, as on Photon's server.</summary>
		internal static bool MatchesExpected(Room room, Hashtable expected)
		{
			if (expected == null) return true;
			foreach (KeyValuePair<object, object> pair in expected)
			{
				string key = pair.Key as string;
				if (key == null) continue;
				if (Array.IndexOf(room.PropertiesListedInLobby, key) < 0) return false;
				if (!ValuesEqual(room.CustomProperties[key], pair.Value)) return false;
			}
			return true;
		}

		internal static bool ValuesEqual(object a, object b)
		{
			if (a == null || b == null) return a == null && b == null;
			if (a.Equals(b)) return true;
			if (IsNumber(a) && IsNumber(b)) return Convert.ToDouble(a) == Convert.ToDouble(b);
			return false;
		}

		internal static bool IsNumber(object o)
		{
			return o is byte || o is sbyte || o is short || o is ushort || o is int || o is uint || o is long || o is ulong || o is float || o is double;
		}
	}

	/// <summary>
	/// The WHERE clause of a SQL lobby query over the lobby-listed properties (C0..C9): comparisons
	/// (=, &lt;&gt;, !=, &lt;, &gt;, &lt;=, &gt;=, LIKE) combined with AND, OR, NOT and brackets.
	/// </summary>
	internal static class SqlFilter
	{
		private static readonly Regex Token = new Regex(@"\s*(?:(?<str>'(?:[^']|'')*')|(?<num>-?\d+(?:\.\d+)?)|(?<op><>|!=|<=|>=|=|<|>)|(?<par>[()])|(?<word>[A-Za-z_][A-Za-z0-9_]*))", RegexOptions.Compiled);

		internal static bool Matches(Room room, string filter)
		{
			List<string> tokens = new List<string>();
			int pos = 0;
			while (pos < filter.Length)
			{
				if (char.IsWhiteSpace(filter[pos])) { pos++; continue; }
				Match m = Token.Match(filter, pos);
				if (!m.Success || m.Index != pos && filter.Substring(pos, m.Index - pos).Trim().Length > 0)
				{
					throw new FormatException("SQL filter could not be read at: " + filter.Substring(pos));
				}
				tokens.Add(m.Value.Trim());
				pos = m.Index + m.Length;
			}
			int index = 0;
			bool result = ParseOr(room, tokens, ref index);
			if (index != tokens.Count) throw new FormatException("SQL filter has unexpected text: " + string.Join(" ", tokens.Skip(index)));
			return result;
		}

		private static bool Is(List<string> tokens, int index, string word)
		{
			return index < tokens.Count && string.Equals(tokens[index], word, StringComparison.OrdinalIgnoreCase);
		}

		private static bool ParseOr(Room room, List<string> tokens, ref int index)
		{
			bool value = ParseAnd(room, tokens, ref index);
			while (Is(tokens, index, "OR"))
			{
				index++;
				bool right = ParseAnd(room, tokens, ref index);
				value = value || right;
			}
			return value;
		}

		private static bool ParseAnd(Room room, List<string> tokens, ref int index)
		{
			bool value = ParseNot(room, tokens, ref index);
			while (Is(tokens, index, "AND"))
			{
				index++;
				bool right = ParseNot(room, tokens, ref index);
				value = value && right;
			}
			return value;
		}

		private static bool ParseNot(Room room, List<string> tokens, ref int index)
		{
			if (Is(tokens, index, "NOT"))
			{
				index++;
				return !ParseNot(room, tokens, ref index);
			}
			if (Is(tokens, index, "("))
			{
				index++;
				bool inner = ParseOr(room, tokens, ref index);
				if (!Is(tokens, index, ")")) throw new FormatException("SQL filter is missing ')'");
				index++;
				return inner;
			}
			return ParseComparison(room, tokens, ref index);
		}

		private static bool ParseComparison(Room room, List<string> tokens, ref int index)
		{
			if (index + 3 > tokens.Count) throw new FormatException("SQL filter ends too early");
			object left = Operand(room, tokens[index++]);
			string op = tokens[index++].ToUpperInvariant();
			object right = Operand(room, tokens[index++]);
			if (left == null || right == null) return false;
			if (op == "LIKE")
			{
				string pattern = "^" + Regex.Escape(Convert.ToString(right, CultureInfo.InvariantCulture)).Replace("%", ".*").Replace("_", ".") + "$";
				return Regex.IsMatch(Convert.ToString(left, CultureInfo.InvariantCulture), pattern, RegexOptions.IgnoreCase);
			}
			int cmp;
			if (InProcessServer.IsNumber(left) && InProcessServer.IsNumber(right)) cmp = Convert.ToDouble(left).CompareTo(Convert.ToDouble(right));
			else cmp = string.CompareOrdinal(Convert.ToString(left, CultureInfo.InvariantCulture), Convert.ToString(right, CultureInfo.InvariantCulture));
			switch (op)
			{
				case "=": return cmp == 0;
				case "<>":
				case "!=": return cmp != 0;
				case "<": return cmp < 0;
				case ">": return cmp > 0;
				case "<=": return cmp <= 0;
				case ">=": return cmp >= 0;
			}
			throw new FormatException("SQL filter has an unknown operator: " + op);
		}

		private static object Operand(Room room, string token)
		{
			if (token.StartsWith("'")) return token.Substring(1, token.Length - 2).Replace("''", "'");
			double number;
			if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) return number;
			// a property name: only lobby-listed properties are known to the lobby
			if (Array.IndexOf(room.PropertiesListedInLobby, token) < 0) return null;
			return room.CustomProperties[token];
		}
	}
}
