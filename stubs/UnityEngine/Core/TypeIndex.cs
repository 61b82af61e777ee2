// Stand-in for UnityEngine (Unity engine): type lookup by name across loaded assemblies, value conversion, project settings.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json;
using UnityEngine;

namespace UnityStandIn
{
	public static class TypeIndex
	{
		static readonly ConcurrentDictionary<string, Type> s_Cache = new ConcurrentDictionary<string, Type>();
		static bool s_LoadedAll;

		/// A type by full name ("Namespace.Type", "Outer+Nested"; global types have no dot), also by short name when unique.
		public static Type Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			if (s_Cache.TryGetValue(name, out var t)) return t;
			t = Search(name);
			if (t == null && !s_LoadedAll)
			{
				LoadAppAssemblies();
				t = Search(name);
			}
			if (t != null) s_Cache[name] = t;
			return t;
		}

		static Type Search(string name)
		{
			var asms = AppDomain.CurrentDomain.GetAssemblies();
			foreach (var a in asms)
			{
				var t = a.GetType(name, false);
				if (t != null) return t;
			}
			string alt = name.Replace('/', '+');
			if (alt != name)
				foreach (var a in asms) { var t = a.GetType(alt, false); if (t != null) return t; }
			// short name (no namespace) when there is exactly one such type in the game or stand-ins
			if (!name.Contains('.'))
			{
				Type found = null;
				foreach (var a in asms)
				{
					if (a.IsDynamic || a.FullName.StartsWith("System") || a.FullName.StartsWith("Microsoft")) continue;
					Type[] types;
					try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
					foreach (var x in types)
						if (x.Name == name) { if (found != null && found != x) return null; found = x; }
				}
				return found;
			}
			return null;
		}

		// Loads the application's own assemblies (Game.dll...) that nothing has touched yet.
		static void LoadAppAssemblies()
		{
			s_LoadedAll = true;
			try
			{
				var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
				foreach (var f in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
				{
					string n = Path.GetFileNameWithoutExtension(f);
					if (loaded.Contains(n) || n.StartsWith("System.") || n.StartsWith("Microsoft.") || n.StartsWith("xunit") || n.StartsWith("testhost")) continue;
					try { AssemblyLoadContext.Default.LoadFromAssemblyName(AssemblyName.GetAssemblyName(f)); }
					catch (Exception) { }
				}
			}
			catch (Exception) { }
		}
	}

	public static class ValueConvert
	{
		/// Converts a constant (JSON number/string/bool or object) to a parameter/field type.
		public static bool TryConvert(object value, Type to, out object result)
		{
			result = null;
			if (value == null) { result = to.IsValueType ? Activator.CreateInstance(to) : null; return !to.IsValueType || true; }
			if (to.IsInstanceOfType(value)) { result = value; return true; }
			try
			{
				if (to.IsEnum)
				{
					result = value is string s ? Enum.Parse(to, s, true) : Enum.ToObject(to, Convert.ToInt64(value, CultureInfo.InvariantCulture));
					return true;
				}
				if (to == typeof(string)) { result = Convert.ToString(value, CultureInfo.InvariantCulture); return true; }
				if (to.IsPrimitive || to == typeof(decimal))
				{
					result = Convert.ChangeType(value, to, CultureInfo.InvariantCulture);
					return true;
				}
			}
			catch (Exception) { }
			return false;
		}
	}

	/// Project-wide settings the engine reads: ContentRoot/Scenes/BuildSettings.json
	/// {"scenes": [build order], "layers": {"Name": n}, "tags": [...], "version": "1.0", "productName": "...", "companyName": "..."}
	public static class ProjectSettings
	{
		public const string FileBaseName = "BuildSettings";
		static bool s_Loaded;
		static string[] s_Scenes = new string[0];
		static Dictionary<string, int> s_Layers = new Dictionary<string, int>();
		static string s_Version = "1.0", s_Product = "Game", s_Company = "DefaultCompany";

		public static string[] Scenes { get { Load(); return s_Scenes; } }
		public static Dictionary<string, int> Layers { get { Load(); return s_Layers; } }
		public static string Version { get { Load(); return s_Version; } set { Load(); s_Version = value; } }
		public static string ProductName { get { Load(); return s_Product; } set { Load(); s_Product = value; } }
		public static string CompanyName { get { Load(); return s_Company; } set { Load(); s_Company = value; } }

		internal static void Reset()
		{
			s_Loaded = false;
			s_Scenes = new string[0];
			s_Layers = new Dictionary<string, int>();
			s_Version = "1.0"; s_Product = "Game"; s_Company = "DefaultCompany";
			LayerMask.ClearCache();
		}

		static void Load()
		{
			if (s_Loaded) return;
			s_Loaded = true;
			string file = Path.Combine(Engine.ContentRoot ?? AppContext.BaseDirectory, "Scenes", FileBaseName + ".json");
			if (!File.Exists(file)) return;
			try
			{
				using var doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
				var r = doc.RootElement;
				if (r.TryGetProperty("scenes", out var sc)) s_Scenes = sc.EnumerateArray().Select(x => x.GetString()).ToArray();
				if (r.TryGetProperty("layers", out var ly))
				{
					if (ly.ValueKind == JsonValueKind.Object) foreach (var p in ly.EnumerateObject()) s_Layers[p.Name] = p.Value.GetInt32();
					else if (ly.ValueKind == JsonValueKind.Array) { int i = 0; foreach (var x in ly.EnumerateArray()) { if (x.ValueKind == JsonValueKind.String && x.GetString().Length > 0) s_Layers[x.GetString()] = i; i++; } }
				}
				if (r.TryGetProperty("version", out var v)) s_Version = v.GetString();
				if (r.TryGetProperty("productName", out var pn)) s_Product = pn.GetString();
				if (r.TryGetProperty("companyName", out var cn)) s_Company = cn.GetString();
			}
			catch (Exception e)
			{
				Console.Out.WriteLine("[Error] " + file + ": " + e.Message);
			}
		}
	}
}
