// Stand-in for UnityEngine (Unity engine): JsonUtility (public and [SerializeField] fields, as Unity's serializer).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using UnityStandIn;

namespace UnityEngine
{
	public static class JsonUtility
	{
		/// <summary>
		/// Unity also offers ToJson(object) and FromJsonOverwrite; this stub has only the
		/// two-argument ToJson and FromJson.
		/// </summary>
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			var t = obj.GetType();
			if (t.IsPrimitive || t == typeof(string) || t.IsArray || t.IsEnum) return "{}";
			using var ms = new MemoryStream();
			using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				WriteObject(w, obj, 0);
			return Encoding.UTF8.GetString(ms.ToArray());
		}

		static void WriteObject(Utf8JsonWriter w, object obj, int depth)
		{
			w.WriteStartObject();
			if (obj != null && depth < 10)
				foreach (var f in SerialInfo.Fields(obj.GetType(), true))
				{
					w.WritePropertyName(f.Name);
					WriteValue(w, f.FieldType, f.GetValue(obj), depth);
				}
			w.WriteEndObject();
		}

		static void WriteValue(Utf8JsonWriter w, Type t, object v, int depth)
		{
			if (t == typeof(string)) { w.WriteStringValue((string)v ?? ""); return; }
			if (t == typeof(bool)) { w.WriteBooleanValue((bool)v); return; }
			if (t.IsEnum) { w.WriteNumberValue(Convert.ToInt64(v)); return; }
			if (t == typeof(float)) { w.WriteNumberValue((float)v); return; }
			if (t == typeof(double)) { w.WriteNumberValue((double)v); return; }
			if (t == typeof(decimal)) { w.WriteNumberValue((decimal)v); return; }
			if (t == typeof(char)) { w.WriteNumberValue((char)v); return; }
			if (t == typeof(ulong)) { w.WriteNumberValue((ulong)v); return; }
			if (t.IsPrimitive) { w.WriteNumberValue(Convert.ToInt64(v)); return; }
			if (typeof(Object).IsAssignableFrom(t))
			{
				w.WriteStartObject();
				w.WriteNumber("instanceID", Object.IsNullOrDestroyed((Object)v) ? 0 : ((Object)v).GetInstanceID());
				w.WriteEndObject();
				return;
			}
			var el = SerialInfo.ElementType(t);
			if (el != null)
			{
				w.WriteStartArray();
				if (v != null) foreach (var item in (IEnumerable)v) WriteValue(w, el, item, depth + 1);
				w.WriteEndArray();
				return;
			}
			if (v == null && !t.IsValueType) v = SafeNew(t);
			WriteObject(w, v, depth + 1);
		}

		static object SafeNew(Type t)
		{
			try { return SerialInfo.NewInstance(t); } catch (Exception) { return null; }
		}

		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			if (type == null) throw new ArgumentNullException(nameof(type));
			if (type.IsAbstract || typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			object obj = SerialInfo.NewInstance(type);
			using var doc = Parse(json);
			return ReadInto(obj, doc.RootElement, 0);
		}

		static JsonDocument Parse(string json)
		{
			try { return JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }); }
			catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
		}

		static object ReadInto(object obj, JsonElement e, int depth)
		{
			if (e.ValueKind != JsonValueKind.Object || depth > 10) return obj;
			var fields = SerialInfo.Fields(obj.GetType(), true);
			foreach (var p in e.EnumerateObject())
			{
				FieldInfo f = null;
				foreach (var x in fields) if (x.Name == p.Name) { f = x; break; }
				if (f == null) continue;
				if (typeof(Object).IsAssignableFrom(f.FieldType)) continue;
				object cur = f.GetValue(obj);
				f.SetValue(obj, ReadValue(f.FieldType, p.Value, cur, depth));
			}
			return obj;
		}

		static object ReadValue(Type t, JsonElement e, object current, int depth)
		{
			try
			{
				if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.ValueKind == JsonValueKind.Null ? null : e.GetRawText();
				if (t == typeof(bool)) return e.ValueKind == JsonValueKind.True || (e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0);
				if (t.IsEnum)
				{
					if (e.ValueKind == JsonValueKind.String) return Enum.Parse(t, e.GetString(), true);
					return Enum.ToObject(t, e.GetInt64());
				}
				if (t.IsPrimitive || t == typeof(decimal))
				{
					if (e.ValueKind == JsonValueKind.String) return Convert.ChangeType(e.GetString(), t, CultureInfo.InvariantCulture);
					if (t == typeof(float)) return (float)e.GetDouble();
					if (t == typeof(double)) return e.GetDouble();
					if (t == typeof(decimal)) return e.GetDecimal();
					if (t == typeof(ulong)) return e.GetUInt64();
					if (e.TryGetInt64(out long l)) return Convert.ChangeType(l, t, CultureInfo.InvariantCulture);
					return Convert.ChangeType(Math.Round(e.GetDouble()), t, CultureInfo.InvariantCulture);
				}
				var el = SerialInfo.ElementType(t);
				if (el != null)
				{
					if (e.ValueKind != JsonValueKind.Array) return current;
					var items = new List<object>();
					foreach (var x in e.EnumerateArray()) items.Add(ReadValue(el, x, el.IsValueType ? Activator.CreateInstance(el) : null, depth + 1));
					return SerialInfo.MakeCollection(t, el, items);
				}
				if (e.ValueKind != JsonValueKind.Object) return current;
				object target = current ?? SerialInfo.NewInstance(t);
				return ReadInto(target, e, depth + 1);
			}
			catch (Exception ex) when (ex is FormatException || ex is InvalidOperationException || ex is OverflowException || ex is ArgumentException)
			{
				return current;
			}
		}
	}
}
