// Stand-in for the host scripting core (Rhino.Runtime.Code): the trace of an error raised while a code ran.
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Execution;

public sealed class ExecuteTrace : IEnumerable<ExecuteTraceLine>
{
  static readonly System.Text.RegularExpressions.Regex s_pyLine =
    new System.Text.RegularExpressions.Regex(@"^\s*File ""(?<file>.+?)"", line (?<line>\d+)");

  public ExecuteTrace(CodeReference reference, IEnumerable<ExecuteTraceLine> lines)
  {
    Reference = reference;
    Lines = lines.ToArray();
  }

  /// <summary>The trace of an error raised without one: no lines, the empty reference.</summary>
  public static ExecuteTrace Empty { get; } = new ExecuteTrace(CodeReference.Empty, Array.Empty<ExecuteTraceLine>());

  public CodeReference Reference { get; }
  public ExecuteTraceLine[] Lines { get; }
  public int Count => Lines.Length;

  /// <summary>Reads a python traceback; the last frame in the code's file becomes the trace's reference.</summary>
  public static bool TryParsePythonTrace(Code code, BuildKind buildKind, string formatted, out ExecuteTrace trace)
  {
    trace = null;
    var lines = new List<ExecuteTraceLine>();
    CodeReference reference = null;
    foreach (var line in formatted.ToLines(false).Where(l => l.Length > 0))
    {
      var match = s_pyLine.Match(line);
      if (match.Success && match.Groups["file"].Value.ToUri() is { } uri && int.TryParse(match.Groups["line"].Value, out var number))
      {
        var position = code.Text.Transformers.ConvertPosition(buildKind, new TextPosition(number));
        var codeRef = new CodeReference(uri, position);
        if (uri.Equals(code.Uri)) reference = codeRef;
        lines.Add(ExecuteTraceLine.FromSourceLink(line, line.Trim(), codeRef, false));
      }
      else
        lines.Add(ExecuteTraceLine.FromText(line));
    }
    if (reference is null) return false;
    trace = new ExecuteTrace(reference, lines);
    return true;
  }

  public IEnumerator<ExecuteTraceLine> GetEnumerator() => ((IEnumerable<ExecuteTraceLine>)Lines).GetEnumerator();
  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

  public override string ToString() => string.Join(Environment.NewLine, Lines.Select(l => l.Text));
}
