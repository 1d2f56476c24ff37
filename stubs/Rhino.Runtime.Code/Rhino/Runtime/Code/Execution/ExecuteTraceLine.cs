// Stand-in for the host scripting core (Rhino.Runtime.Code): a line of an execution trace (stack trace).

namespace Rhino.Runtime.Code.Execution;

public sealed class ExecuteTraceLine
{
  ExecuteTraceLine(ExecuteTraceLineKind kind, string text, CodeReference reference, bool isSystem)
  {
    Kind = kind;
    Text = text;
    Reference = reference;
    IsSystem = isSystem;
  }

  public static ExecuteTraceLine FromException(string text, string errorType, string message) => new ExecuteTraceLine(ExecuteTraceLineKind.Exception, text, null, false);
  public static ExecuteTraceLine FromSourceLink(string text, string frame, CodeReference reference, bool isSystem) => new ExecuteTraceLine(ExecuteTraceLineKind.Path, text, reference, isSystem);
  public static ExecuteTraceLine FromText(string text) => new ExecuteTraceLine(ExecuteTraceLineKind.Text, text, null, false);

  public ExecuteTraceLineKind Kind { get; }
  public string Text { get; }
  public CodeReference Reference { get; }
  public bool IsSystem { get; }

  public bool TryGetReference(out CodeReference reference)
  {
    reference = Reference;
    return reference is not null;
  }

  public override string ToString() => Text;
}
