// Stand-in for the Boomlagoon JSON library (Boomlagoon.JSON): one JSON value (string, number as double,
// object, array, boolean or null), made from C# values by implicit conversion.
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Boomlagoon.JSON
{
	public class JSONValue
	{
		public JSONValueType Type { get; private set; }
		public string Str { get; private set; }
		public double Number { get; private set; }
		public JSONObject Obj { get; private set; }
		public JSONArray Array { get; private set; }
		public bool Boolean { get; private set; }

		public static implicit operator JSONValue(string str)
		{
			return str == null ? new JSONValue { Type = JSONValueType.Null } : new JSONValue { Type = JSONValueType.String, Str = str };
		}

		public static implicit operator JSONValue(double number)
		{
			return new JSONValue { Type = JSONValueType.Number, Number = number };
		}

		public static implicit operator JSONValue(bool? boolean)
		{
			return boolean == null ? new JSONValue { Type = JSONValueType.Null } : new JSONValue { Type = JSONValueType.Boolean, Boolean = boolean.Value };
		}

		public static implicit operator JSONValue(JSONObject obj)
		{
			return obj == null ? new JSONValue { Type = JSONValueType.Null } : new JSONValue { Type = JSONValueType.Object, Obj = obj };
		}

		public static implicit operator JSONValue(JSONArray array)
		{
			return array == null ? new JSONValue { Type = JSONValueType.Null } : new JSONValue { Type = JSONValueType.Array, Array = array };
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			Write(this, sb);
			return sb.ToString();
		}

		internal static void Write(JSONValue value, StringBuilder sb)
		{
			if (value == null) {
				sb.Append("null");
				return;
			}
			switch (value.Type) {
			case JSONValueType.String:
				sb.Append('"').Append(JsonEncodedText.Encode(value.Str, JavaScriptEncoder.UnsafeRelaxedJsonEscaping).ToString()).Append('"');
				break;
			case JSONValueType.Number:
				sb.Append(value.Number.ToString("R", CultureInfo.InvariantCulture));
				break;
			case JSONValueType.Object:
				value.Obj.Write(sb);
				break;
			case JSONValueType.Array:
				value.Array.Write(sb);
				break;
			case JSONValueType.Boolean:
				sb.Append(value.Boolean ? "true" : "false");
				break;
			default:
				sb.Append("null");
				break;
			}
		}

		/// <summary>The JSON text's root, made by from if it is of that kind; else (or for bad text) null.</summary>
		internal static T Parse<T>(string text, JsonValueKind kind, System.Func<JsonElement, T> from) where T : class
		{
			if (text == null)
				return null;
			try {
				using (JsonDocument doc = JsonDocument.Parse(text)) {
					return doc.RootElement.ValueKind == kind ? from(doc.RootElement) : null;
				}
			} catch (JsonException) {
				return null;
			}
		}

		internal static JSONValue From(JsonElement element)
		{
			switch (element.ValueKind) {
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				return element.GetDouble();
			case JsonValueKind.Object:
				return JSONObject.From(element);
			case JsonValueKind.Array:
				return JSONArray.From(element);
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return new JSONValue { Type = JSONValueType.Null };
			}
		}
	}
}
