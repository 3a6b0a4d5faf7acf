using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Boomlagoon.JSON
{
	// A JSON object whose keys keep the order they were first added in
	public class JSONObject : IEnumerable<KeyValuePair<string, JSONValue>>
	{
		private readonly List<string> keys = new List<string>();
		private readonly Dictionary<string, JSONValue> values = new Dictionary<string, JSONValue>();

		// Returns null when the text is not a JSON object
		public static JSONObject Parse(string text)
		{
			JSONValue value = JSONValue.Parse(text);
			return value != null && value.Type == JSONValueType.Object ? value.Obj : null;
		}

		// A key that is missing reads as null; setting a key that is there keeps its place
		public JSONValue this[string key]
		{
			get
			{
				return GetValue(key);
			}
			set
			{
				if (!values.ContainsKey(key))
				{
					keys.Add(key);
				}
				values[key] = value;
			}
		}

		public int Count
		{
			get
			{
				return keys.Count;
			}
		}

		public void Add(string key, JSONValue value)
		{
			this[key] = value;
		}

		public bool ContainsKey(string key)
		{
			return values.ContainsKey(key);
		}

		public JSONValue GetValue(string key)
		{
			JSONValue value;
			return values.TryGetValue(key, out value) ? value : null;
		}

		// 0 when the key is missing or not a number
		public double GetNumber(string key)
		{
			JSONValue value = GetValue(key);
			return value == null ? 0 : value.Number;
		}

		// null when the key is missing or not an object
		public JSONObject GetObject(string key)
		{
			JSONValue value = GetValue(key);
			return value == null ? null : value.Obj;
		}

		public IEnumerator<KeyValuePair<string, JSONValue>> GetEnumerator()
		{
			foreach (string key in keys)
			{
				yield return new KeyValuePair<string, JSONValue>(key, values[key]);
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			Write(builder, -1);
			return builder.ToString();
		}

		// The same JSON, one member a line, indented with tabs
		public string ToTabString()
		{
			StringBuilder builder = new StringBuilder();
			Write(builder, 0);
			return builder.ToString();
		}

		internal void Write(StringBuilder builder, int depth)
		{
			int inner = depth < 0 ? -1 : depth + 1;
			builder.Append('{');
			for (int i = 0; i < keys.Count; i++)
			{
				if (i > 0)
				{
					builder.Append(',');
				}
				JSONValue.WriteLineStart(builder, inner);
				JSONValue.WriteString(keys[i], builder);
				builder.Append(depth < 0 ? ":" : ": ");
				JSONValue.Write(values[keys[i]], builder, inner);
			}
			if (keys.Count > 0)
			{
				JSONValue.WriteLineStart(builder, depth);
			}
			builder.Append('}');
		}
	}
}
