// Stand-in for MiniJSON (the small JSON snippet): Json.Deserialize/Serialize over Newtonsoft.Json, with MiniJSON's value types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Text;
using Newtonsoft.Json;

namespace MiniJSON
{
	public static class Json
	{
		/// <summary>
		/// Parses JSON into Dictionary&lt;string,object&gt;, List&lt;object&gt;, long, double, string, bool or null;
		/// null for null or malformed input.
		/// </summary>
		public static object Deserialize(string json)
		{
			if (json == null) {
				return null;
			}
			try {
				using (JsonTextReader reader = new JsonTextReader(new StringReader(json))) {
					reader.DateParseHandling = DateParseHandling.None;
					reader.FloatParseHandling = FloatParseHandling.Double;
					if (!reader.Read()) {
						return null;
					}
					return ReadValue(reader);
				}
			} catch (JsonException) {
				return null;
			}
		}

		static object ReadValue(JsonReader reader)
		{
			switch (reader.TokenType) {
				case JsonToken.StartObject:
					Dictionary<string, object> obj = new Dictionary<string, object>();
					while (reader.Read() && reader.TokenType != JsonToken.EndObject) {
						string key = (string)reader.Value;
						reader.Read();
						obj[key] = ReadValue(reader);
					}
					return obj;
				case JsonToken.StartArray:
					List<object> list = new List<object>();
					while (reader.Read() && reader.TokenType != JsonToken.EndArray) {
						list.Add(ReadValue(reader));
					}
					return list;
				case JsonToken.Integer:
					// In this stub an integer too big for a long comes back as a double.
					// MiniJSON's own parser reads a number without a dot using Int64.TryParse, so
					// it gives 0 for such a value.
					if (reader.Value is BigInteger) {
						return (double)(BigInteger)reader.Value;
					}
					return Convert.ToInt64(reader.Value, CultureInfo.InvariantCulture);
				case JsonToken.Float:
					return Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
				case JsonToken.String:
				case JsonToken.Boolean:
					return reader.Value;
				case JsonToken.Null:
				case JsonToken.Undefined:
					return null;
				default:
					throw new JsonReaderException("Unexpected token " + reader.TokenType);
			}
		}

		/// <summary>
		/// Writes dictionaries, lists, strings, bools, numbers and null as JSON; any other value as its string.
		/// </summary>
		public static string Serialize(object obj)
		{
			StringBuilder sb = new StringBuilder();
			Write(sb, obj);
			return sb.ToString();
		}

		static void Write(StringBuilder sb, object value)
		{
			if (value == null) {
				sb.Append("null");
			} else if (value is string || value is char) {
				sb.Append(JsonConvert.ToString(value.ToString()));
			} else if (value is bool) {
				sb.Append((bool)value ? "true" : "false");
			} else if (value is IDictionary) {
				IDictionary dict = (IDictionary)value;
				sb.Append('{');
				bool first = true;
				foreach (DictionaryEntry e in dict) {
					if (!first) {
						sb.Append(',');
					}
					first = false;
					sb.Append(JsonConvert.ToString(e.Key.ToString())).Append(':');
					Write(sb, e.Value);
				}
				sb.Append('}');
			} else if (value is IList) {
				sb.Append('[');
				bool first = true;
				foreach (object item in (IList)value) {
					if (!first) {
						sb.Append(',');
					}
					first = false;
					Write(sb, item);
				}
				sb.Append(']');
			} else if (value is float) {
				sb.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
			} else if (value is double) {
				sb.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
			} else if (value is int || value is uint || value is long || value is ulong || value is short
				|| value is ushort || value is byte || value is sbyte || value is decimal) {
				sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
			} else {
				sb.Append(JsonConvert.ToString(value.ToString()));
			}
		}
	}
}
