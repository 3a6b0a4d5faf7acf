/*
 * Tests the Boomlagoon JSON reader and writer with plain inputs and assertions. The first two
 * tests parse text and read values back by key, index and type. The third feeds a list of
 * malformed or non-object texts that must each give null. The last builds an object in code,
 * writes it as compact and as tab-indented text, and parses both back, under a culture that writes
 * decimals with a comma.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Boomlagoon.JSON;
using Xunit;

namespace Tests
{
	public class JsonTests
	{
		[Fact]
		public void ParsesNestedObjectsArraysNumbersAndLiterals()
		{
			// Whitespace, including CR, LF and tab, surrounds the object, so the parser must skip
			// it at both ends; the numbers cover a sign, a fraction and each exponent form (e, E,
			// e+, E-).
			JSONObject obj = JSONObject.Parse(" \r\n\t{ \"result\" : 1, \"player\": {\"name\": \"Maltese\", \"gold\": -250, \"rate\": 0.75,"
				+ " \"big\": 1.5e3, \"small\": -2E-2, \"zero\": 0, \"exp\": 4e+2},"
				+ " \"party\": [[1, 2], [], {\"slot\": 3}], \"vip\": true, \"banned\": false, \"guild\": null, \"empty\": {} }\n");

			Assert.NotNull(obj);
			// Keys must enumerate in the order the text gives them, not in hash order.
			Assert.Equal(new[] { "result", "player", "party", "vip", "banned", "guild", "empty" }, obj.Select(pair => pair.Key));
			Assert.Equal(1, obj.GetNumber("result"));
			JSONObject player = obj.GetObject("player");
			Assert.Equal("Maltese", player.GetValue("name").Str);
			Assert.Equal(-250, player.GetNumber("gold"));
			Assert.Equal(0.75, player.GetNumber("rate"));
			// 1.5e3 must parse to exactly 1500 and -2E-2 to the same double as the C# literal
			// -0.02, since Assert.Equal compares doubles exactly here.
			Assert.Equal(1500, player.GetNumber("big"));
			Assert.Equal(-0.02, player.GetNumber("small"));
			Assert.Equal(0, player.GetNumber("zero"));
			Assert.Equal(400, player.GetNumber("exp"));

			JSONArray party = obj["party"].Array;
			Assert.Equal(3, party.Length);
			Assert.Equal(new double[] { 1, 2 }, party[0].Array.Select(v => v.Number));
			Assert.Equal(0, party[1].Array.Length);
			Assert.Equal(JSONValueType.Object, party[2].Type);
			Assert.Equal(3, party[2].Obj.GetNumber("slot"));

			Assert.Equal(JSONValueType.Boolean, obj["vip"].Type);
			Assert.True(obj["vip"].Boolean);
			Assert.False(obj["banned"].Boolean);
			// guild is present with a Null-typed value, unlike "missing", for which GetValue and
			// GetObject give null.
			Assert.True(obj.ContainsKey("guild"));
			Assert.Equal(JSONValueType.Null, obj["guild"].Type);
			Assert.Equal(0, obj.GetObject("empty").Count);
			Assert.Null(obj.GetValue("missing"));
			Assert.Null(obj.GetObject("missing"));
		}

		[Fact]
		public void ParsesStringEscapesAndUnicodeSequences()
		{
			// C# doubles each backslash, so the JSON holds \" \\ \/ and the control escapes, a
			// surrogate pair that must join into one code point, mixed-case hex digits, and a key
			// written as an escape that is read back as "k".
			JSONObject obj = JSONObject.Parse("{\"s\": \"q\\\" b\\\\ s\\/ \\b\\f\\n\\r\\t\", \"u\": \"\\u00e9\\u4E2D\\ud83d\\ude00\", \"\\u006b\": \"\"}");

			Assert.Equal("q\" b\\ s/ \b\f\n\r\t", obj["s"].Str);
			Assert.Equal("\u00e9\u4e2d\U0001F600", obj["u"].Str);
			Assert.Equal("", obj["k"].Str);
		}

		[Fact]
		public void TextThatIsNotAJsonObjectGivesNull()
		{
			// Each entry must give null: null and blank input, valid JSON that is not an object,
			// truncated or unbalanced text, a trailing comma or trailing text, unquoted or
			// single-quoted keys, numbers outside the JSON grammar (leading zero, bare dot,
			// missing digits, plus sign), misspelled literals and bad escapes.
			string[] notObjects =
			{
				null, "", "   ", "not json", "[1, 2]", "\"text\"", "42", "true",
				"{", "{\"a\": 1", "{\"a\" 1}", "{\"a\": 1,}", "{a: 1}", "{'a': 1}", "{\"a\": [1, 2}", "{\"a\": 1} trailing",
				"{\"a\": 01}", "{\"a\": 1.}", "{\"a\": .5}", "{\"a\": -}", "{\"a\": 1e}", "{\"a\": +1}",
				"{\"a\": tru}", "{\"a\": nul}", "{\"a\": \"unterminated}", "{\"a\": \"\\x\"}", "{\"a\": \"\\u12G4\"}",
			};
			foreach (string text in notObjects)
			{
				// Assert.True with a message names the input that parsed, which Assert.Null would
				// not show.
				Assert.True(JSONObject.Parse(text) == null, "parsed: " + text);
			}
		}

		[Fact]
		public void ToStringParsesBackToTheSameValues()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// de-DE writes 1.5 as "1,5", so the contains checks and the round trip show that
			// numbers are written and read without the thread culture; finally restores the
			// culture for other tests on this thread.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				JSONArray slots = new JSONArray();
				slots.Add(3);
				slots.Add(-0.125);
				slots.Add(new JSONObject());
				JSONObject inner = new JSONObject();
				inner.Add("list", slots);
				inner.Add("empty", new JSONArray());
				JSONObject obj = new JSONObject
				{
					{ "z", "line\n\"quoted\" back\\slash \t tab \u0001 \u00e9 \U0001F600" },
					{ "int", 3 },
					{ "float", 1.5f },
					{ "double", 0.1 },
					{ "huge", 1e300 },
					{ "uid", 9007199254740991UL },
					{ "flag", true },
					{ "off", false },
					{ "inner", inner },
				};
				obj["int"] = 7;	// replacing keeps the key's place
				// A null string is stored as a JSON null; it comes back below with the Null type
				// rather than as a missing key.
				obj["none"] = (string)null;

				string text = obj.ToString();
				// Compact text has no space after a colon; the comma after 7 shows that "int"
				// stayed between "z" and "float" rather than moving to the end.
				Assert.Contains("\"int\":7,", text);
				Assert.Contains("\"float\":1.5,", text);
				// The integer 3 is written without a fraction, -0.125 with a dot, and the empty
				// object as {}.
				Assert.Contains("[3,-0.125,{}]", text);

				// Both the compact and the tab-indented text must parse to an object whose compact
				// form equals the first text, so the indentation is the only difference between
				// them.
				foreach (string written in new[] { text, obj.ToTabString() })
				{
					JSONObject back = JSONObject.Parse(written);
					Assert.NotNull(back);
					Assert.Equal(text, back.ToString());
					Assert.Equal(obj.Select(pair => pair.Key), back.Select(pair => pair.Key));
					Assert.Equal(obj["z"].Str, back["z"].Str);
					Assert.Equal(7, back.GetNumber("int"));
					Assert.Equal(0.1, back.GetNumber("double"));
					Assert.Equal(1e300, back.GetNumber("huge"));
					// The ulong comes back as a double; 9007199254740991 is 2^53 - 1, so a double
					// holds it exactly.
					Assert.Equal(9007199254740991.0, back.GetNumber("uid"));
					Assert.True(back["flag"].Boolean);
					Assert.Equal(JSONValueType.Null, back["none"].Type);
					Assert.Equal(-0.125, back.GetObject("inner")["list"].Array[1].Number);
				}
				// Indented output puts a newline and a tab before each key and a space after the
				// colon.
				Assert.StartsWith("{\n\t\"z\": ", obj.ToTabString());
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}
	}
}
