/*
 * Finds the number under a character position in a string and produces copies of the string with
 * that number stepped up or down. Find splits the text into prefix, infix and suffix around the
 * run of numeric characters containing the index. It then parses the infix and picks a step size
 * from the place of the indexed character relative to the decimal point. Begin records a pointer
 * position, Continue turns horizontal distance from it into whole steps, and Yank rebuilds the
 * string.
 */
using Eto.Drawing;
using System;
using System.Globalization;
using System.Linq;

namespace Grasshopper2.UI
{
  internal class Yanker
  {
    public static Yanker Find(string text, int index)
    {
      static bool IsNumeric(char γ)
      {
        if (γ >= '0' && γ <= '9') return true;
        if (γ == '.') return true;
        if (γ == '-') return true;
        if (γ == '+') return true;
        return false;
      }

      if (string.IsNullOrWhiteSpace(text))
        return null;

      if (index < 0 || index >= text.Length)
        return null;

      if (!IsNumeric(text[index]))
        return null;

      // locate the outermost numeric segments
      int left = index - 1;
      // If this runs past the start, left ends at -1 and is clamped to 0 below.
      for (; left >= 0; --left)
        if (!IsNumeric(text[left]))
        {
          ++left;
          break;
        }

      int right = index + 1;
      for (; right < text.Length; ++right)
        if (!IsNumeric(text[right]))
          break;

      left = Math.Max(left, 0);
      right = Math.Min(right, text.Length);
      string prefix = text.Substring(0, left);
      string suffix = text.Substring(right);

      string infix = text.Substring(left, right - left);
      // A sign anywhere but the first character rejects the run, for example "3-4".
      if (infix.IndexOf('-', 1) > 0)
        return null;
      if (infix.IndexOf('+', 1) > 0)
        return null;
      if (!decimal.TryParse(infix, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out decimal number))
        return null;

      // count decimals 
      int decimalIndex = infix.IndexOf('.');
      if (decimalIndex >= 0)
      {
        // A second '.' also rejects the run.
        int seconds = infix.IndexOf('.', decimalIndex + 1);
        if (seconds > decimalIndex)
          return null;
      }
      else
        decimalIndex = infix.Length;

      // This is the indexed character's position relative to the decimal point. In "123.45", '2'
      // gives -2 (step 10), '3' or '.' gives step 1, and '5' gives 2 (step 0.01). Places beyond
      // these are capped at 1000 and 0.00001.
      int increments = index - left - decimalIndex;
      decimal increment;
      if (increments <= 0)
      {
        increment = 1;
        if (increments == -2)
          increment = 10;
        else if (increments == -3)
          increment = 100;
        else if (increments <= -4)
          increment = 1000;
      }
      else if (increments == 1)
        increment = 0.1m;
      else if (increments == 2)
        increment = 0.01m;
      else if (increments == 3)
        increment = 0.001m;
      else if (increments == 4)
        increment = 0.0001m;
      else
        increment = 0.00001m;

      // A leading sign is remembered so that positive results keep a '+'.
      bool explicitSign = infix[0] == '+' || infix[0] == '-';
      return new Yanker(prefix, suffix, infix, number, increment, explicitSign);
    }
    private Yanker(string prefix, string suffix, string infix, decimal number, decimal increment, bool explicitSign)
    {
      Prefix = prefix ?? string.Empty;
      Suffix = suffix ?? string.Empty;
      Infix = infix ?? throw new ArgumentNullException(nameof(infix));
      Number = number;
      Increment = increment;
      ExplicitSign = explicitSign;
    }

    public string Prefix { get; }
    public string Suffix { get; }
    public string Infix { get; }
    public decimal Number { get; }
    public decimal Increment { get; }
    public bool ExplicitSign { get; }

    /// <summary>
    /// Compares everything except ExplicitSign.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj is Yanker other)
      {
        if (!string.Equals(Prefix, other.Prefix, StringComparison.Ordinal))
          return false;

        if (!string.Equals(Suffix, other.Suffix, StringComparison.Ordinal))
          return false;

        if (!string.Equals(Infix, other.Infix, StringComparison.Ordinal))
          return false;

        if (Number != other.Number)
          return false;

        if (Increment != other.Increment)
          return false;

        return true;
      }
      return false;
    }
    public override int GetHashCode()
    {
      return Prefix.GetHashCode() ^ Infix.GetHashCode() ^ Suffix.GetHashCode() ^ Number.GetHashCode() ^ Increment.GetHashCode();
    }

    public void Begin(PointF point)
    {
      _anchor = point;
    }
    /// <summary>
    /// Each 5 units of horizontal travel from the anchor is one step, truncated toward zero, so +12
    /// gives 2 and -7 gives -1.
    /// </summary>
    public string Continue(PointF point)
    {
      int steps = (int)((point.X - _anchor.X) / 5);

      return Yank(steps);
    }
    public string Yank(int steps)
    {
      // Zero steps return the text as written, so "1.50" keeps its form.
      if (steps == 0)
        return Prefix + Infix + Suffix;

      // Number 1.50 with Increment 0.01 and 3 steps gives 1.53. For "+2" with Increment 1, -3
      // steps give "-1" with no plus.
      var n = Number + steps * Increment;

      var infix = n.ToString(NumberFormatInfo.InvariantInfo);
      if (ExplicitSign && n >= 0)
        infix = "+" + infix;

      return Prefix + infix + Suffix;
    }

    private PointF _anchor;

    /// <summary>
    /// Matches when both refer to the same object or both are null. Otherwise it compares Increment
    /// and the three strings, but not Number or ExplicitSign.
    /// </summary>
    public static bool StaticEquals(Yanker a, Yanker b)
    {
      if (a == b)
        return true;

      if (a == null || b == null)
        return false;

      return
        a.Increment == b.Increment
          && a.Prefix == b.Prefix
          && a.Infix == b.Infix
          && a.Suffix == b.Suffix;
    }
  }
}
