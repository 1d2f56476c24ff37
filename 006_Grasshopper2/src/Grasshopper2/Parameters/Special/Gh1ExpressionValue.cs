namespace Grasshopper2.Parameters.Special
{
  using System;
  using System.Globalization;
  using System.Numerics;
  using System.Threading;
  using Grasshopper2.Parsing;
  using Grasshopper2.Types;
  using CA = Grasshopper2.Types.Assistant.TypeAssistantServer;
  using CC = Grasshopper2.Types.Conversion.ConversionServer;
  using Notation = Grasshopper2.Parsing.Notation;

  /// <summary>
  /// Reconciles a Grasshopper 1 expression text with the value stored beside it.
  /// </summary>
  internal static class Gh1ExpressionValue
  {
    /// <summary>
    /// Converts a GH1 goo to its script variable and upgrades the result to
    /// the engine's native type. Returns null if the conversion fails.
    /// </summary>
    public static object FromGoo(object goo)
    {
      if (goo == null)
      {
        return null;
      }

      try
      {
        return CC.UpgradeType(((dynamic)goo).ScriptVariable());
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Returns the text to keep and sets value to what it binds to. A null expression counts as
    /// empty, and a non-null GH1 value always wins a disagreement.
    /// </summary>
    public static string Resolve(string expression, object gh1Value, out object value)
    {
      expression = expression ?? String.Empty;

      var sniffed = Sniff(expression);

      // No GH1 value to bind: the text itself is the only truth there is.
      if (gh1Value == null)
      {
        value = sniffed;
        return expression;
      }

      value = gh1Value;

      // The two agree, so the text is kept as it is.
      if (Agree(sniffed, gh1Value))
      {
        return expression;
      }

      // They disagree: the value wins and the text is rewritten from it.
      return Format(gh1Value);
    }

    internal static object Sniff(string text)
    {
      if (String.IsNullOrEmpty(text))
      {
        return null;
      }

      IResult result = Interpret.Sniff(
        Fragments.Create(text, Fragmentation.Default),
        Notation.SingleValue,
        out _,
        CancellationToken.None);

      return result.Success ? result.Value : null;
    }

    /// <summary>
    /// Two nulls agree, and a null never agrees with a non-null.
    /// </summary>
    internal static bool Agree(object a, object b)
    {
      if (a == null || b == null)
      {
        return a == null && b == null;
      }

      // Numbers are compared by value, not by representation.
      if (TryReal(a, out double ak) && TryReal(b, out double bk))
      {
        return ak.Equals(bk);
      }

      // Strings must match exactly, with case and culture ignored.
      if (a is string && b is string)
      {
        return String.Equals((string)a, (string)b, StringComparison.Ordinal);
      }

      return a.Equals(b);
    }

    private static bool TryReal(object value, out double real)
    {
      switch (value)
      {
        case int i: real = i; return true;
        case long l: real = l; return true;
        case double d: real = d; return true;
        case float f: real = f; return true;
        // A BigInteger too large for a double becomes infinity, so two huge values can agree.
        case decimal d: real = (double)d; return true;
        case BigInteger b: real = (double)b; return true;
        default: real = double.NaN; return false;
      }
    }

    /// <summary>
    /// Strings are quoted so the text reads back as a string literal. Other values use the type
    /// assistant, falling back to invariant-culture ToString when it has no format.
    /// </summary>
    internal static string Format(object value)
    {
      if (value is string text)
      {
        return Quote(text);
      }

      var assistant = CA.FindByType(value.GetType());
      var formatted = assistant?.Format(value);

      return String.IsNullOrEmpty(formatted)
        ? Convert.ToString(value, CultureInfo.InvariantCulture)
        : formatted;
    }

    internal static string Quote(string text)
    {
      // Backslashes are escaped before quotes so the backslash added for a quote is not doubled.
      // For example, a"b becomes "a\"b".
      return $"\"{(text ?? String.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"")}\"";
    }
  }
}
