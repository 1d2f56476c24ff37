// Stand-in for the host scripting core (Rhino.Runtime.Code): text helpers (lines, positions and indices).

namespace Rhino.Runtime.Code.Text;

public static class TextExtensions
{
  static readonly string[] s_newLines = { "\r\n", "\n", "\r" };

  /// <summary>The lines of the text as they are (without their line endings); the empty lines too when
  /// <paramref name="keepNewLine"/>, else only the lines with text.</summary>
  public static string[] ToLines(this string text, bool keepNewLine = false)
    => text.ToLinesLazy(false, false).Where(line => keepNewLine || line.Length > 0).ToArray();

  /// <summary>The positions of the non-overlapping occurrences of <paramref name="value"/> in the text, first to last
  /// (case-insensitive when <paramref name="ignoreCase"/>).</summary>
  public static IEnumerable<int> IndicesOf(this string text, string value, bool ignoreCase)
  {
    if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(value)) yield break;
    var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
    for (int i = text.IndexOf(value, comparison); i >= 0; i = text.IndexOf(value, i + value.Length, comparison))
      yield return i;
  }

  /// <summary>Whether the text holds <paramref name="value"/>, ignoring case.</summary>
  public static bool ContainsIgnoreCase(this string text, string value) => text is not null && value is not null && text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;

  /// <summary>The text without the line endings at its end.</summary>
  public static string TrimEndNewLine(this string text) => text?.TrimEnd('\r', '\n');

  /// <summary>The first line of the text (all of it when it has one line).</summary>
  public static string FirstLine(this string text) => text.ToLinesLazy(false, false).FirstOrDefault() ?? string.Empty;

  public static IEnumerable<string> ToLinesLazy(this string text, bool trimStart, bool trimEnd)
  {
    using var reader = new StringReader(text ?? string.Empty);
    string line;
    while ((line = reader.ReadLine()) is not null)
    {
      if (trimStart) line = line.TrimStart();
      if (trimEnd) line = line.TrimEnd();
      yield return line;
    }
  }

  /// <summary>The lines of the text; with <paramref name="preserveNewlines"/> each line keeps its line ending.</summary>
  public static IEnumerable<string> ToLinesLazy(this string text, bool preserveNewlines)
  {
    if (!preserveNewlines)
    {
      foreach (var line in text.ToLinesLazy(false, false))
        yield return line;
      yield break;
    }
    text ??= string.Empty;
    int start = 0;
    for (int i = 0; i < text.Length; i++)
    {
      if (text[i] == '\n' || (text[i] == '\r' && (i + 1 >= text.Length || text[i + 1] != '\n')))
      {
        yield return text.Substring(start, i + 1 - start);
        start = i + 1;
      }
    }
    if (start < text.Length)
      yield return text.Substring(start);
  }

  /// <summary>The text of the line at <paramref name="position"/> (without its line ending).</summary>
  public static bool TryGetLine(this string text, TextPosition position, out string line)
  {
    line = null;
    if (text is null || position.LineNumber < 1) return false;
    var lines = text.ToLines(true);
    if (position.LineNumber > lines.Length) return false;
    line = lines[position.LineNumber - 1];
    return true;
  }

  /// <summary>The line ending the text uses ("\r\n" or "\n").</summary>
  public static string GetLineEnding(this string text) => (text ?? string.Empty).Contains("\r\n") ? "\r\n" : "\n";

  /// <summary>The indentation the text uses: the leading white space of its first indented line (four spaces when none is).</summary>
  public static string GetIndentation(this string text)
  {
    foreach (var line in text.ToLinesLazy(false, true))
    {
      var indent = line.Substring(0, line.Length - line.TrimStart().Length);
      if (indent.Length > 0 && indent.Length < line.Length)
        return indent;
    }
    return "    ";
  }

  /// <summary>The namespaces C# code imports with plain <c>using</c> directives (not aliases or static imports).</summary>
  public static IEnumerable<string> GetImportedNamespaces(this string text)
    => System.Text.RegularExpressions.Regex.Matches(text ?? string.Empty, @"^\s*(?:global\s+)?using\s+(?!static\b)([\w\.]+)\s*;", System.Text.RegularExpressions.RegexOptions.Multiline)
      .Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value).Distinct().ToArray();

  public static bool TryGetCharacter(this string text, int index, out char character)
  {
    var found = text is not null && index >= 0 && index < text.Length;
    character = found ? text[index] : default;
    return found;
  }

  /// <summary>The line and column of a character index.</summary>
  public static bool TryGetPosition(this string text, int index, out TextPosition position)
  {
    position = TextPosition.None;
    if (text is null || index < 0 || index > text.Length) return false;
    int line = 1, column = 1;
    for (int i = 0; i < index; i++)
    {
      if (text[i] == '\n') { line++; column = 1; }
      else column++;
    }
    position = new TextPosition(line, column);
    return true;
  }

  /// <summary>The character index of a line and column.</summary>
  public static bool TryGetIndex(this string text, TextPosition position, out int index)
  {
    index = -1;
    if (text is null || position.LineNumber < 1 || position.ColumnNumber < 1) return false;
    int line = 1, i = 0;
    while (line < position.LineNumber)
    {
      i = text.IndexOf('\n', i);
      if (i < 0) return false;
      i++;
      line++;
    }
    index = i + position.ColumnNumber - 1;
    return index <= text.Length;
  }

  /// <summary>The text as a regular expression; false when it does not parse.</summary>
  public static bool TryToRegex(this string text, out System.Text.RegularExpressions.Regex regex)
  {
    regex = null;
    if (text is null) return false;
    try
    {
      regex = new System.Text.RegularExpressions.Regex(text);
      return true;
    }
    catch (ArgumentException)
    {
      return false;
    }
  }
}
