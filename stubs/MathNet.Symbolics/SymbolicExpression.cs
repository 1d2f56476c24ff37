// Stand-in for MathNet.Symbolics: an expression read from infix text, evaluated against values of
// its symbols.
using System.Collections.Generic;

namespace MathNet.Symbolics
{
  public sealed class SymbolicExpression
  {
    private SymbolicExpression(Expression expression)
    {
      Expression = expression;
    }

    public Expression Expression { get; }

    /// <summary>Reads infix text; throws when the text is not an expression.</summary>
    public static SymbolicExpression Parse(string infix) => new SymbolicExpression(Infix.ParseOrThrow(infix));

    /// <summary>Evaluates the expression; throws when it holds a symbol the dictionary lacks.</summary>
    public FloatingPoint Evaluate(IDictionary<string, FloatingPoint> symbols) => new FloatingPoint(Expression.Evaluate(symbols));
  }
}
