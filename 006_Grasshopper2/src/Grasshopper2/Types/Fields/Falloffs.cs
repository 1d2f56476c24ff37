using Grasshopper2.Parsing;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using System;
using System.Globalization;

namespace Grasshopper2.Types.Fields;

internal static class Falloffs
{
  #region Notation (emit)

  /// Returns a notation string for the falloff, or null if unrecognised.
  internal static string Notation(Function falloff)
  {
    // A null falloff has no notation.
    if (falloff == null) return null;
    // Reciprocal and decay falloffs get dedicated notation; any other function
    // falls back to its own notation.
    var text = falloff switch
    {
      ReciprocalFunction r => ReciprocalNotation(r),
      DecayFunction d => DecayNotation(d),
      _ => falloff.Notation
    };

    if (string.IsNullOrWhiteSpace(text)) return null;

    // Spaces are removed before the parse check, so the text that is checked is the same text that
    // is returned.
    text = text.Replace(" ", string.Empty);

    // Only return notation that parses back.
    return Parse(Fragments.Create(text, Fragmentation.Default)).Success ? text : null;
  }

  internal static Result<Function> Parse(Fragments view)
    => Interpret.Function(view) is var function && function.Success ? function
    : Interpret.Number(view) is var number && number.Success
    ? number.WithValue<Function>(new ConstantFunction(number.Value))
    : function;

  // Emitted as 1/(x - B)^P + C.
  private static string ReciprocalNotation(ReciprocalFunction function)
  {
    var offset = function.B;
    var drop = function.C;
    var power = function.P;
    if (double.IsNaN(offset)) return null;

    var baseTerm = OffsetTerm(offset);
    string denom;
    // Powers 2 and 3 use superscript characters, and any other power uses ^.
    if (power == 1)
    {
      denom = baseTerm;
    }
    else if (power == 2)
    {
      denom = baseTerm + "²";
    }
    else if (power == 3)
    {
      denom = baseTerm + "³";
    }
    else
    {
      denom = baseTerm + "^" + Num(power);
    }

    var notation = "1/" + denom;
    // A zero drop adds no constant term.
    if (drop > 0) notation += "+" + Num(drop);
    if (drop < 0) notation += "-" + Num(-drop);
    return notation;
  }

  // Emitted as Y0·0.5^((x - X0) / T). A positive X0 is not supported.
  private static string DecayNotation(DecayFunction function)
  {
    var start = function.X0;
    var scale = function.Y0;
    var halfLife = function.HalfLife;
    // Positive starts are rejected; OffsetTerm would produce "(x-…)" in that case.
    if (start > 0) return null;

    var baseTerm = OffsetTerm(start);
    // A half-life of 1 needs no divisor.
    var halfLifeTerm = halfLife == 1 ? baseTerm : baseTerm + "/" + Num(halfLife);
    var result = "0.5^(" + halfLifeTerm + ")";
    if (scale != 1) result = Num(scale) + "·" + result;
    return result;
  }

  private static string OffsetTerm(double offset)
  {
    // Example: offset −2 gives "(x+2)" and offset 3 gives "(x-3)".
    if (offset == 0) return "x";
    if (offset < 0) return "(x+" + Num(-offset) + ")";
    return "(x-" + Num(offset) + ")";
  }

  // Round-trip-safe numeric literal. "R" emits the shortest string that round-trips back to the
  // same double.
  private static string Num(double value) => value.ToString("R", CultureInfo.InvariantCulture);

  #endregion
}
