// Stand-in for MathNet.Symbolics: the elementary functions an expression may call.
using System;
using System.Collections.Generic;

namespace MathNet.Symbolics
{
  public sealed class Function
  {
    /// <summary>
    /// The library also knows sec, csc, cot and more; names missing from this table give null here.
    /// </summary>
    private static readonly Dictionary<string, Func<double, double>> Known = new Dictionary<string, Func<double, double>>
    {
      { "abs", Math.Abs }, { "sin", Math.Sin }, { "cos", Math.Cos }, { "tan", Math.Tan },
      { "asin", Math.Asin }, { "acos", Math.Acos }, { "atan", Math.Atan },
      { "sinh", Math.Sinh }, { "cosh", Math.Cosh }, { "tanh", Math.Tanh },
      { "sqrt", Math.Sqrt }, { "exp", Math.Exp }, { "ln", Math.Log }, { "lg", Math.Log10 }
    };

    private readonly Func<double, double> _apply;

    private Function(string name, Func<double, double> apply)
    {
      Name = name;
      _apply = apply;
    }

    internal static Function Find(string name) =>
      Known.TryGetValue(name.ToLowerInvariant(), out var apply) ? new Function(name.ToLowerInvariant(), apply) : null;

    internal string Name { get; }
    public bool IsAbs => Name == "abs";
    public bool IsSin => Name == "sin";
    public bool IsCos => Name == "cos";

    internal double Apply(double x) => _apply(x);
  }
}
