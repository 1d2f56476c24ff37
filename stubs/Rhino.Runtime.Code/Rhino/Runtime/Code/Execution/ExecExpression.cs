// Stand-in for the host scripting core (Rhino.Runtime.Code): the expression that gives a variable of a traced run.

namespace Rhino.Runtime.Code.Execution;

public sealed class ExecExpression : IEquatable<ExecExpression>
{
  ExecExpression(string text) { Text = text; }

  public static ExecExpression Empty { get; } = new ExecExpression(string.Empty);

  public static ExecExpression FromMember(string name) => new ExecExpression(name);

  public string Text { get; }
  public string ExpressionString => Text;

  /// <summary>The steps the expression walks through, e.g. "a.b[0]" gives a, b and [0] (a sequence item).</summary>
  public ExecExpressionToken[] Tokens
    => string.IsNullOrEmpty(Text) ? Array.Empty<ExecExpressionToken>()
     : System.Text.RegularExpressions.Regex.Matches(Text, @"\[[^\]]*\]|[^.\[]+")
        .Cast<System.Text.RegularExpressions.Match>()
        .Select(m => new ExecExpressionToken(m.Value.StartsWith("[") ? ExecExpressionTokenKind.Sequence : ExecExpressionTokenKind.Member, m.Value))
        .ToArray();

  /// <summary>The expression of a member of this expression's value.</summary>
  public ExecExpression EvalGet(string member) => new ExecExpression(Text + "." + member);

  public bool Equals(ExecExpression other) => other is not null && other.Text == Text;
  public override bool Equals(object obj) => Equals(obj as ExecExpression);
  public override int GetHashCode() => Text.GetHashCode();
  public override string ToString() => Text;
}
