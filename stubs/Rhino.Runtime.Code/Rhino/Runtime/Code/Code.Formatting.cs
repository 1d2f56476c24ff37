// Stand-in for the host scripting core (Rhino.Runtime.Code): formats a code's text as the format options ask (its
// indentation as spaces or tabs, four columns to a tab).
using Rhino.Runtime.Code.Editing;

namespace Rhino.Runtime.Code;

public abstract partial class Code
{
  /// <summary>The code's text formatted as <paramref name="options"/> ask; false when they ask for nothing.</summary>
  public bool TryFormat(FormatOptions options, out string formatted)
  {
    formatted = (string)Text;
    if (options?.IndentWithSpaces is not bool spaces) return false;
    var lines = formatted.ToLinesLazy(true).Select(line =>
    {
      var body = line.TrimStart(' ', '\t');
      var columns = 0;
      foreach (var c in line.Substring(0, line.Length - body.Length))
        columns = c == '\t' ? (columns / 4 + 1) * 4 : columns + 1;
      return (spaces ? new string(' ', columns) : new string('\t', columns / 4) + new string(' ', columns % 4)) + body;
    });
    formatted = string.Concat(lines);
    return true;
  }
}
