// Stand-in for the Boomlagoon JSON library (Boomlagoon.JSON): a JSON object whose keys keep the order
// they were added in; Parse hands the text to System.Text.Json, ToString gives JSON text.
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;

namespace Boomlagoon.JSON
{
	public class JSONObject : IEnumerable<KeyValuePair<string, JSONValue>>
	{
		private readonly List<KeyValuePair<string, JSONValue>> pairs = new List<KeyValuePair<string, JSONValue>>();
		private readonly Dictionary<string, int> index = new Dictionary<string, int>();

		/// <summary>Adds the key, or replaces its value in place if it is there already.</summary>
		public void Add(string key, JSONValue value)
		{
			int i;
			if (index.TryGetValue(key, out i)) {
				pairs[i] = new KeyValuePair<string, JSONValue>(key, value);
			} else {
				index[key] = pairs.Count;
				pairs.Add(new KeyValuePair<string, JSONValue>(key, value));
			}
		}

		public bool ContainsKey(string key)
		{
			return index.ContainsKey(key);
		}

		private JSONValue GetValue(string key)
		{
			int i;
			return index.TryGetValue(key, out i) ? pairs[i].Value : null;
		}

		/// <summary>The string under key; null if the key is missing or holds no string.</summary>
		public string GetString(string key)
		{
			JSONValue value = GetValue(key);
			return value == null ? null : value.Str;
		}

		/// <summary>The number under key; 0 if the key is missing or holds no number.</summary>
		public double GetNumber(string key)
		{
			JSONValue value = GetValue(key);
			return value == null ? 0 : value.Number;
		}

		public JSONObject GetObject(string key)
		{
			JSONValue value = GetValue(key);
			return value == null ? null : value.Obj;
		}

		public JSONArray GetArray(string key)
		{
			JSONValue value = GetValue(key);
			return value == null ? null : value.Array;
		}

		public bool GetBoolean(string key)
		{
			JSONValue value = GetValue(key);
			return value != null && value.Boolean;
		}

		public IEnumerator<KeyValuePair<string, JSONValue>> GetEnumerator()
		{
			return pairs.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>The object in the JSON text; null if the text is no JSON object.</summary>
		public static JSONObject Parse(string text)
		{
			return JSONValue.Parse(text, JsonValueKind.Object, From);
		}

		internal static JSONObject From(JsonElement element)
		{
			var obj = new JSONObject();
			foreach (JsonProperty property in element.EnumerateObject())
				obj.Add(property.Name, JSONValue.From(property.Value));
			return obj;
		}

		public override string ToString()
		{
			return ((JSONValue)this).ToString();
		}

		internal void Write(StringBuilder sb)
		{
			sb.Append('{');
			for (int i = 0; i < pairs.Count; i++) {
				if (i > 0)
					sb.Append(',');
				JSONValue.Write(pairs[i].Key, sb);
				sb.Append(':');
				JSONValue.Write(pairs[i].Value, sb);
			}
			sb.Append('}');
		}
	}
}
