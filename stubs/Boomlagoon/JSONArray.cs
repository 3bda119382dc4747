// Stand-in for the Boomlagoon JSON library (Boomlagoon.JSON): a JSON array; Parse hands the text to
// System.Text.Json, ToString gives JSON text.
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;

namespace Boomlagoon.JSON
{
	public class JSONArray : IEnumerable<JSONValue>
	{
		private readonly List<JSONValue> values = new List<JSONValue>();

		public void Add(JSONValue value)
		{
			values.Add(value);
		}

		public JSONValue this[int index]
		{
			get { return values[index]; }
		}

		public int Length
		{
			get { return values.Count; }
		}

		public void Clear()
		{
			values.Clear();
		}

		/// <summary>Removes the value at index.</summary>
		public void Remove(int index)
		{
			values.RemoveAt(index);
		}

		public IEnumerator<JSONValue> GetEnumerator()
		{
			return values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>The array in the JSON text; null if the text is no JSON array.</summary>
		public static JSONArray Parse(string text)
		{
			return JSONValue.Parse(text, JsonValueKind.Array, From);
		}

		internal static JSONArray From(JsonElement element)
		{
			var array = new JSONArray();
			foreach (JsonElement item in element.EnumerateArray())
				array.Add(JSONValue.From(item));
			return array;
		}

		public override string ToString()
		{
			return ((JSONValue)this).ToString();
		}

		internal void Write(StringBuilder sb)
		{
			sb.Append('[');
			for (int i = 0; i < values.Count; i++) {
				if (i > 0)
					sb.Append(',');
				JSONValue.Write(values[i], sb);
			}
			sb.Append(']');
		}
	}
}
