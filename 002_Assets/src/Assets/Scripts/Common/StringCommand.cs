using System.Collections.Generic;
using System.Text;

// Fits text to the width of a text box. Widths count a half-width character (ASCII and the like) as 1 and any other
// (Chinese, Japanese, Korean, full-width) as 2; a limit is a number of full-width characters. LimitMultiLine is also
// called on a string (str.LimitMultiLine(18)).
public static class StringCommand
{
	/// <summary>The width of the text.</summary>
	public static int GetLimit(string str)
	{
		int width = 0;
		foreach (char c in str) width += Width(c);
		return width;
	}

	/// <summary>The number of lines of the text.</summary>
	public static int GetLine(string str)
	{
		return string.IsNullOrEmpty(str) ? 0 : str.Split('\n').Length;
	}

	/// <summary>The text broken into lines of at most limit full-width characters, the first maxLine of them (0: all).</summary>
	public static string LimitMultiLine(this string str, int limit, int maxLine = 0)
	{
		List<string> lines = LimitMultiLineArray(str, limit);
		if (maxLine > 0 && lines.Count > maxLine) lines.RemoveRange(maxLine, lines.Count - maxLine);
		return string.Join("\n", lines.ToArray());
	}

	public static List<string> LimitMultiLineArray(string str, int limit)
	{
		var lines = new List<string>();
		var line = new StringBuilder();
		int width = 0;
		int space = 0, spaceWidth = 0;	// the line's last space (0: none) and the width up to it
		int run = 0, runWidth = 0;	// where the line's last half-width run after a full-width character starts (a number in Chinese; 0: none) and the width before it
		bool tag = false;	// inside a rich-text tag (<color=...>, </color>): no width, no break
		foreach (char c in str ?? string.Empty)
		{
			tag |= c == '<';
			if (c == '\n' || (!tag && width + Width(c) > limit * 2 && line.Length > 0 && "。，、！？".IndexOf(c) < 0))	// no line starts with a closing mark: it stays on the line before
			{
				bool word = space > 0 && c != '\n' && c != ' ';	// a line of words breaks at its last space, one with none (Chinese) at the limit
				bool whole = !word && run > 0 && c != '\n' && c != ' ' && Width(c) == 1;	// but not inside a number: it goes whole to the next line
				lines.Add(line.ToString(0, word ? space : whole ? run : line.Length));
				line.Remove(0, word ? space + 1 : whole ? run : line.Length);
				width = word ? width - spaceWidth : whole ? width - runWidth : 0;
				space = run = 0;
				if (c == '\n' || c == ' ') continue;
			}
			line.Append(c);
			if (!tag) width += Width(c);
			if (!tag && c == ' ') { space = line.Length - 1; spaceWidth = width; }
			if (!tag && Width(c) == 2) run = 0; else if (!tag && run == 0 && line.Length > 1 && Width(line[line.Length - 2]) == 2) { run = line.Length - 1; runWidth = width - 1; }
			tag &= c != '>';
		}
		lines.Add(line.ToString());
		return lines;
	}

	/// <summary>The text cut to limit full-width characters, ending with "..." (if dot) when it was cut.</summary>
	public static string Limit(string str, int limit, bool dot = true)
	{
		if (GetLimit(str) <= limit * 2) return str;
		var cut = new StringBuilder();
		int width = dot ? 3 : 0;
		foreach (char c in str)
		{
			if (width + Width(c) > limit * 2) break;
			cut.Append(c);
			width += Width(c);
		}
		return dot ? cut + "..." : cut.ToString();
	}

	static int Width(char c)
	{
		return c < 0x2E80 || (c >= 0xFF61 && c <= 0xFFDC) ? 1 : 2;
	}
}
