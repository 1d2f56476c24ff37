// Stand-in for the older node editor's SDK: rewrites typed expressions into the plain syntax the
// parser reads (mathematical signs become operators).
using System.Text;

namespace Grasshopper.Kernel.Expressions
{
  public static class GH_ExpressionSyntaxWriter
  {
    public static string RewriteAll(string expression)
    {
      if (expression is null)
        return null;
      return new StringBuilder(expression.Trim())
        .Replace('×', '*').Replace('·', '*').Replace('÷', '/').Replace('−', '-')
        .Replace("≤", "<=").Replace("≥", ">=").Replace("≠", "!=")
        .Replace("²", "^2").Replace("³", "^3").Replace("π", "Pi")
        .ToString();
    }

    public static string RewriteForEvaluator(string expression) => RewriteAll(expression);
  }
}
