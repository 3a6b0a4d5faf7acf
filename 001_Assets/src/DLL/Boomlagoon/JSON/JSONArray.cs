/*
 * Holds JSON values in order, read by index or by enumeration, and writes them back out as JSON
 * text. ToString writes the array on one line through Write, which takes the depth used for nested
 * output.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Boomlagoon.JSON
{
	public class JSONArray : IEnumerable<JSONValue>
	{
		private readonly List<JSONValue> values = new List<JSONValue>();

		public JSONValue this[int index]
		{
			get
			{
				return values[index];
			}
		}

		public int Length
		{
			get
			{
				return values.Count;
			}
		}

		public void Add(JSONValue value)
		{
			values.Add(value);
		}

		public IEnumerator<JSONValue> GetEnumerator()
		{
			return values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		// The array as one line of JSON (what AS_Client.AddFieldJSON posts)
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			Write(builder, -1);
			return builder.ToString();
		}

		internal void Write(StringBuilder builder, int depth)
		{
			// A depth below 0 means compact output and is passed unchanged to the elements; a
			// depth of 0 or more gives each element one level deeper.
			int inner = depth < 0 ? -1 : depth + 1;
			builder.Append('[');
			for (int i = 0; i < values.Count; i++)
			{
				if (i > 0)
				{
					builder.Append(',');
				}
				JSONValue.WriteLineStart(builder, inner);
				JSONValue.Write(values[i], builder, inner);
			}
			// An empty array writes [] with no line start between the brackets.
			if (values.Count > 0)
			{
				JSONValue.WriteLineStart(builder, depth);
			}
			builder.Append(']');
		}
	}
}
