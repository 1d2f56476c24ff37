using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace Grasshopper2
{
  public static partial class Maths
  {
    /// <summary>
    /// Rounds a value to the fewest decimals that keep it within the error, e.g. 7.9999999 with an
    /// error of 1e-6 gives 8.
    /// </summary>
    public static double RoundWithinError(double value, double error)
    {
      for (int decimals = 0; decimals <= 15; decimals++)
      {
        double rounded = Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        if (Math.Abs(rounded - value) <= error)
          return rounded;
      }
      return value;
    }

    /// <summary>
    /// One step of an L-System: every symbol that has a rule is replaced by the rule's text, other
    /// symbols are kept.
    /// </summary>
    public static string LSystemIteration(string system, Dictionary<char, string> rules, CancellationToken token)
    {
      var result = new StringBuilder(system.Length);
      foreach (char symbol in system)
      {
        token.ThrowIfCancellationRequested();
        if (rules.TryGetValue(symbol, out string replacement))
          result.Append(replacement);
        else
          result.Append(symbol);
      }
      return result.ToString();
    }
  }
}
