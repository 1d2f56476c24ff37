// Stand-in for the host scripting core (Rhino.Runtime.Code): a step of an expression: a member name or a sequence index.

namespace Rhino.Runtime.Code.Execution;

public sealed class ExecExpressionToken
{
  public ExecExpressionToken(ExecExpressionTokenKind kind, string text)
  {
    Kind = kind;
    Text = text;
  }

  public ExecExpressionTokenKind Kind { get; }
  public string Text { get; }

  public override string ToString() => Text;
}
