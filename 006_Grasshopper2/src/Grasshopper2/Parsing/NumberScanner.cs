/*
 * Recognises one number at a given position in a string and reports how many characters it spans,
 * its double value, an exact BigInteger when the written form allows one, and NumberNotation flags
 * that record how it was written. TryScan does the work: it gathers ASCII digits, an optional
 * decimal part or vulgar fraction, and a scientific suffix into an invariant-culture string and
 * parses that. It then applies an optional '^' or superscript power and an optional named constant
 * as a multiplier. Text starting with '#', numbers written only in superscript, and a bare
 * constant each take their own path. The TryScan helpers that take the position by ref move it
 * only when they succeed, and At turns any lookahead past limit into '\0' instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;
using System.Text;

using Grasshopper2.Types.Numeric;

namespace Grasshopper2.Parsing
{
  internal static class NumberScanner
  {
    #region Static Methods

    /// <summary>
    /// Returns false with a default scan when nothing at index forms a number. On success
    /// scan.Length counts characters from index, so the caller resumes at index + Length. Only
    /// characters before limit are read, so limit can cut a number short of the end of the string.
    /// </summary>
    public static bool TryScan(string text, int index, int limit, bool hexadecimal, out NumberScan scan)
    {
      scan = default;

      if (index < 0 || index >= limit)
      {
        return (false);
      }

      // With hexadecimal off, a leading '#' is rejected outright rather than falling through to
      // the decimal rules.
      if (text[index] == '#')
      {
        return (hexadecimal && TryScanHexadecimal(text, index, limit, out scan));
      }

      #region Don't Split EOL Ellipsis

      // A dot that follows another dot never opens a number, so the last dot of '..5' is not read
      // as the start of '.5'.
      if (text[index] == '.' && index > 0 && text[index - 1] == '.')
      {
        return (false);
      }

      #endregion

      // p is the moving cursor; index stays fixed so that Length can be taken as p - index at the
      // end.
      var p = index;
      var notation = NumberNotation.None;

      // The goal is to assemble an integer or double value (as supported by
      // the invariant culture) from the sequence of characters.

      var builder = new StringBuilder();
      var grouped = false;
      // Underscores between digits are dropped from builder but flagged, so '1_000' puts '1000' in
      // builder and sets Grouped.
      var gotDigits = ScanDigits(text, ref p, limit, builder, ref grouped);
      if (gotDigits)
      {
        notation |= NumberNotation.Digits;
        if (grouped) { notation |= NumberNotation.Grouped; }
      }

      // A decimal part needs a digit right after the dot, so '3.' stops before the dot. Example:
      // '.5' gets a leading zero here, builds '0.5' and sets Implied and Separator.
      if (At(text, p, limit) == '.' && IsDigit(At(text, p + 1, limit)))
      {
        if (!gotDigits)
        {
          // Add a leading zero if missing.
          builder.Append('0');
          notation |= NumberNotation.Implied;
          gotDigits = true;
        }
        p++; builder.Append('.'); notation |= NumberNotation.Separator;
        grouped = false;
        ScanDigits(text, ref p, limit, builder, ref grouped);
        if (grouped) { notation |= NumberNotation.Grouped; }
        // A '…' right after the decimal digits is consumed and sets Truncated, which later keeps
        // the value from being treated as exact.
        if (At(text, p, limit) == '…') { p++; notation |= NumberNotation.Truncated; }
      }
      else if (IsFraction(At(text, p, limit)))
      {
        // A vulgar fraction must end the numeral: '¾½' and '2½3' reject the whole scan rather than
        // stopping before the extra character.
        var next = At(text, p + 1, limit);
        if (IsDigit(next) || IsFraction(next)) { return (false); } // ¾½
        if (next == '.') // ²⁵.¹
        {
          var after = At(text, p + 2, limit);
          if (IsDigit(after) || IsFraction(after)) { return (false); }
        }
        if (!gotDigits)
        {
          builder.Append('0');
          notation |= NumberNotation.Implied;
          gotDigits = true;
        }
        // ExpandFraction returns text that starts with '.', so '2½' builds '2.5' and a bare '½'
        // builds '0.5'.
        builder.Append(ExpandFraction(text[p]));
        p++; notation |= NumberNotation.Fraction;
      }

      // If superscript fails, a named constant such as 'pi' or '∞' is tried, optionally raised to
      // a power, so 'π²' gives Math.PI squared.
      if (!gotDigits)
      {
        // Fall back to a number written entirely in superscript, e.g. "³".
        if (TryScanSuperscript(text, index, limit, out scan)) { return (true); }

        // A leading '+' or '-' also ends up here and fails, since signs are only read inside
        // exponents and on the superscript path.
        if (!TryScanConstant(text, ref p, limit, out var constant))
        {
          return (false);
        }

        notation |= NumberNotation.Constant;

        if (TryScanExponent(text, ref p, limit, ref notation, out var cexponent))
        {
          constant = Math.Pow(constant, cexponent);
        }

        // A constant result is never integral, even when it is raised to a whole power.
        scan = new NumberScan
        {
          Length = p - index,
          IsIntegral = false,
          Fractional = constant,
          Notation = notation
        };
        return (true);
      }

      // An 'e'/'E' exponent or a '×10'-style suffix is appended to builder as 'E' plus its digits,
      // so '2×10³' becomes '2E3' and parses to 2000. If no exponent digits follow, nothing is
      // consumed.
      TryScanScientific(text, ref p, limit, builder, ref notation);

      var underlying = builder.ToString();

      // NumberStyles.Float accepts the decimal point and 'E' assembled above; group underscores
      // were already stripped.
      if (!double.TryParse(underlying, NumberStyles.Float, Invariant, out var value))
      {
        return (false);
      }

      var integral = BigInteger.Zero;
      // Only plain digits, grouped or not, can be exact at this point; a decimal part, fraction,
      // implied zero or scientific suffix leaves isIntegral false.
      var isIntegral = (notation & ~NumberNotation.Grouped) == NumberNotation.Digits &&
        BigInteger.TryParse(underlying, NumberStyles.Integer, Invariant, out integral);

      // A '^' or superscript power is read only when no scientific suffix was consumed. For '2^10'
      // the double becomes 1024 and, since 10 is a whole power, the BigInteger is raised exactly
      // as well.
      if (!notation.HasFlag(NumberNotation.Scientific) &&
        TryScanExponent(text, ref p, limit, ref notation, out var exponent))
      {
        value = Math.Pow(value, exponent);
        // Whole powers from 0 to 10000 of an integral base are recomputed with BigInteger.Pow and
        // the double is taken from that result, so '3^40' stays exact. A fractional or negative
        // power such as '4^0.5' or '2^-1' drops integrality.
        if (isIntegral && IsWholePower(exponent))
        {
          integral = BigInteger.Pow(integral, (int)exponent);
          value = (double)integral;
        }
        else
        {
          isIntegral = false;
        }
      }

      // A constant word directly after the number multiplies it, so '2π' gives 2·Math.PI. '3e'
      // gives 3·Math.E, because an 'e' without exponent digits was left unconsumed by
      // TryScanScientific.
      if (TryScanConstant(text, ref p, limit, out var multiple))
      {
        if (TryScanExponent(text, ref p, limit, ref notation, out var mexponent))
        {
          multiple = Math.Pow(multiple, mexponent);
        }

        value *= multiple;
        notation |= NumberNotation.Constant | NumberNotation.Multiplier;
      }

      // IsIntegral and Integral keep their defaults (false and zero) unless one of the branches
      // below sets them.
      scan = new NumberScan
      {
        Length = p - index,
        Fractional = value,
        Notation = notation
      };

      // These are forms that are still an exact whole number: plain or grouped digits, optionally
      // raised to a whole '^' or superscript power.
      const NumberNotation FormsThatStayExact =
        NumberNotation.Exponent | NumberNotation.Superscript |
        NumberNotation.Grouped | NumberNotation.Digits;

      // Scientific forms can be whole even with a decimal mantissa, so Separator and Scientific
      // are allowed here, but only when the double proves whole.
      const NumberNotation FormsThatMayStayExact =
        NumberNotation.Digits | NumberNotation.Grouped | NumberNotation.Separator |
        NumberNotation.Scientific | NumberNotation.Exponent | NumberNotation.Superscript;

      // Example: '1.5E3' carries Digits, Separator and Scientific, so it fails this test and
      // passes the next, giving Integral 1500. '1.5E-1' stays real because 0.15 is not whole.
      if (isIntegral && (notation & ~FormsThatStayExact) == 0)
      {
        // Plain digits, and exponentiations thereof small enough to be
        // computed exactly - "^" and superscript forms both work that way.
        scan.IsIntegral = true;
        scan.Integral = integral;
      }
      else if (notation.HasFlag(NumberNotation.Scientific) &&
        (notation & ~FormsThatMayStayExact) == 0 && IsExactWhole(value))
      {
        // A scientific mantissa or positive exponent can still describe a
        // whole number exactly - provided it survived as a double intact.
        scan.IsIntegral = true;
        scan.Integral = new BigInteger(value);
      }

      return (true);
    }

    private static bool IsExactWhole(double value)
    {
      // Beyond 2^53 not every nearby integer is representable, so a double
      // value can silently become a different whole number - refuse to
      // promote those to integers.

      if (double.IsNaN(value) || double.IsInfinity(value)) { return (false); }
      if (Math.Abs(value) > 9007199254740992d) { return (false); }
      // Within that range Floor leaves a whole value unchanged, so 2000.0 passes and 0.15 fails.
      return (value == Math.Floor(value));
    }

    /// <summary>
    /// Accepts whole exponents from 0 through 10000 only; any other power leaves the result a
    /// double and clears integrality.
    /// </summary>
    private static bool IsWholePower(double exponent) => exponent >= 0 && exponent <= 10000 && exponent == Math.Floor(exponent);

    /// <summary>
    /// Reads '#' followed by hex digits of either case, accumulated in a BigInteger with no length
    /// limit. '#1F' gives 1·16 + 15 = 31 with Length 3, and a lone '#' fails.
    /// </summary>
    private static bool TryScanHexadecimal(string text, int index, int limit, out NumberScan scan)
    {
      scan = default;
      var p = index + 1;
      var value = BigInteger.Zero;
      var digits = 0;

      while (p < limit && TryHexValue(text[p], out var nibble))
      {
        value = value * 16 + nibble;
        digits++;
        p++;
      }

      if (digits == 0)
      {
        return (false);
      }

      scan = new NumberScan
      {
        Length = p - index,
        IsIntegral = true,
        Integral = value,
        Fractional = (double)value,
        Notation = NumberNotation.Digits | NumberNotation.Hexadecimal,
      };
      return (true);
    }

    /// <summary>
    /// Reads an optional superscript sign and then superscript digits, mapping each to ASCII before
    /// parsing, so '⁻¹²' builds '-12'.
    /// </summary>
    private static bool TryScanSuperscript(string text, int index, int limit, out NumberScan scan)
    {
      scan = default;
      var p = index;
      var builder = new StringBuilder();

      if (IsSuperscriptSign(At(text, p, limit)))
      {
        if (text[p] == '⁻') { builder.Append('-'); }
        p++;
      }

      if (!ScanSuperscriptDigits(text, ref p, limit, builder))
      {
        return (false);
      }

      if (!BigInteger.TryParse(builder.ToString(), NumberStyles.Integer, Invariant, out var value))
      {
        return (false);
      }

      scan = new NumberScan
      {
        Length = p - index,
        IsIntegral = true,
        Integral = value,
        Fractional = (double)value,
        Notation = NumberNotation.Digits | NumberNotation.Superscript,
      };
      return (true);
    }

    /// <summary>
    /// Appends consecutive ASCII digits to builder. An underscore is skipped only when a digit came
    /// before it and a digit follows, so '1__2' stops at the first underscore. Returns whether any
    /// digit was read; p is not moved when none was.
    /// </summary>
    private static bool ScanDigits(string text, ref int p, int limit, StringBuilder builder, ref bool grouped)
    {
      var gotDigits = false;

      while (p < limit)
      {
        var c = text[p];

        if (IsDigit(c))
        {
          builder.Append(c);
          p++;
          gotDigits = true;
        }
        else if (c == '_' && gotDigits && IsDigit(At(text, p + 1, limit)))
        {
          grouped = true;
          p++;
        }
        else
        {
          break;
        }
      }

      return (gotDigits);
    }

    /// <summary>
    /// Stops at the first character that is not a superscript digit; callers handle any superscript
    /// sign before calling.
    /// </summary>
    private static bool ScanSuperscriptDigits(string text, ref int p, int limit, StringBuilder builder)
    {
      var gotDigits = false;

      while (p < limit && IsSuperscriptDigit(text[p]))
      {
        builder.Append(NormaliseSuperscript(text[p]));
        p++;
        gotDigits = true;
      }

      return (gotDigits);
    }

    /// <summary>
    /// A '+' is consumed but adds nothing, a '-' is copied, and any other character leaves p alone.
    /// </summary>
    private static void ScanSign(string text, ref int p, int limit, StringBuilder builder)
    {
      var c = At(text, p, limit);

      if (c == '+')
      {
        p++;
      }
      else if (c == '-')
      {
        builder.Append('-');
        p++;
      }
    }

    /// <summary>
    /// Handles two forms: 'e'/'E' with an optional sign and ASCII digits, or '*', '×' or '·'
    /// followed by '10' and then either '^' with ASCII digits or superscript digits. Both write 'E'
    /// and the exponent into mantissa and move p only on success.
    /// </summary>
    private static bool TryScanScientific(string text, ref int p, int limit, StringBuilder mantissa, ref NumberNotation notation)
    {
      var c = At(text, p, limit);

      if (c == 'e' || c == 'E')
      {
        var q = p + 1;
        var builder = new StringBuilder();
        ScanSign(text, ref q, limit, builder);
        var grouped = false;
        if (!ScanDigits(text, ref q, limit, builder, ref grouped))
        {
          return (false);
        }
        mantissa.Append('E').Append(builder);
        p = q;
        notation |= NumberNotation.Scientific;
        return (true);
      }

      // '2×10' with no exponent after it fails, so the '×' is left for the caller and the number
      // ends at '2'.
      if ((c == '*' || c == '×' || c == '·') &&
        At(text, p + 1, limit) == '1' && At(text, p + 2, limit) == '0')
      {
        // ×10³ or ×10^3 or ·10⁻³ and so on.

        var q = p + 3;
        var builder = new StringBuilder();
        var superscript = false;

        if (At(text, q, limit) == '^')
        {
          q++;
          ScanSign(text, ref q, limit, builder);
          var grouped = false;
          if (!ScanDigits(text, ref q, limit, builder, ref grouped))
          {
            return (false);
          }
        }
        else if (IsSuperscriptSign(At(text, q, limit)) || IsSuperscriptDigit(At(text, q, limit)))
        {
          if (IsSuperscriptSign(text[q]))
          {
            if (text[q] == '⁻') { builder.Append('-'); }
            q++;
          }
          if (!ScanSuperscriptDigits(text, ref q, limit, builder))
          {
            return (false);
          }
          superscript = true;
        }
        else
        {
          return (false);
        }

        mantissa.Append('E').Append(builder);
        p = q;
        notation |= NumberNotation.Scientific;
        if (superscript) { notation |= NumberNotation.Superscript; }
        return (true);
      }

      return (false);
    }

    /// <summary>
    /// Reads a power written as '^' with an optional sign, digits and an optional decimal part (so
    /// '^0.5' works), or as a superscript sign and digits, which is always whole. Sets Exponent,
    /// plus Superscript for the raised form, and moves p only on success.
    /// </summary>
    private static bool TryScanExponent(string text, ref int p, int limit, ref NumberNotation notation, out double exponent)
    {
      exponent = 0;
      var c = At(text, p, limit);

      if (c == '^')
      {
        var q = p + 1;
        var builder = new StringBuilder();
        ScanSign(text, ref q, limit, builder);
        var grouped = false;
        if (!ScanDigits(text, ref q, limit, builder, ref grouped))
        {
          return (false);
        }
        // Unlike the main number, the decimal part of a '^' power needs a digit both before and
        // after the dot.
        if (At(text, q, limit) == '.' && IsDigit(At(text, q + 1, limit)))
        {
          q++; builder.Append('.');
          ScanDigits(text, ref q, limit, builder, ref grouped);
        }
        if (!double.TryParse(builder.ToString(), NumberStyles.Float, Invariant, out exponent))
        {
          return (false);
        }
        p = q;
        notation |= NumberNotation.Exponent;
        return (true);
      }

      if (IsSuperscriptSign(c) || IsSuperscriptDigit(c))
      {
        var q = p;
        var builder = new StringBuilder();

        if (IsSuperscriptSign(text[q]))
        {
          if (text[q] == '⁻') { builder.Append('-'); }
          q++;
        }

        if (!ScanSuperscriptDigits(text, ref q, limit, builder))
        {
          return (false);
        }

        if (!double.TryParse(builder.ToString(), NumberStyles.Float, Invariant, out exponent))
        {
          return (false);
        }

        p = q;
        notation |= NumberNotation.Exponent | NumberNotation.Superscript;
        return (true);
      }

      return (false);
    }

    /// <summary>
    /// Matches '∞' on its own, or a whole word of letters, digits and underscores looked up in
    /// Constants. 'PI' matches, but 'pi2' does not, because trailing letters and digits become part
    /// of the word.
    /// </summary>
    private static bool TryScanConstant(string text, ref int p, int limit, out double value)
    {
      value = 0;
      var c = At(text, p, limit);

      // '\0' is what At returns past limit, so this check also covers the end of the range.
      if (c == '\0')
      {
        return (false);
      }

      if (c == '∞')
      {
        value = double.PositiveInfinity;
        p++;
        return (true);
      }

      if (!IsWordStart(c))
      {
        return (false);
      }

      var q = p;
      while (q < limit && IsWordBody(text[q])) { q++; }
      var word = text.Substring(p, q - p);
      if (!Constants.TryGetValue(word, out value))
      {
        return (false);
      }

      p = q;
      return (true);
    }

    /// <summary>
    /// Any position outside 0..limit-1 reads as '\0', which none of the character tests accept, so
    /// scanning can look ahead past the end without its own bounds checks.
    /// </summary>
    private static char At(string text, int index, int limit)
    {
      return ((index < 0 || index >= limit) ? '\0' : text[index]);
    }

    private static bool IsDigit(char c) => c >= '0' && c <= '9';
    private static bool IsWordStart(char c) => char.IsLetter(c) || c == '_';
    private static bool IsWordBody(char c) => char.IsLetterOrDigit(c) || c == '_';

    private static bool TryHexValue(char c, out int value)
    {
      if (c >= '0' && c <= '9') { value = c - '0'; return (true); }
      if (c >= 'a' && c <= 'f') { value = c - 'a' + 10; return (true); }
      if (c >= 'A' && c <= 'F') { value = c - 'A' + 10; return (true); }
      value = 0;
      return (false);
    }

    private static bool IsSuperscriptSign(char c) => c == '⁻' || c == '⁺';

    private static bool IsSuperscriptDigit(char c)
    {
      switch (c)
      {
        case '⁰': case '¹': case '²': case '³': case '⁴':
        case '⁵': case '⁶': case '⁷': case '⁸': case '⁹': return (true);
      }
      return (false);
    }

    /// <summary>
    /// Its only caller is ScanSuperscriptDigits, after IsSuperscriptDigit has passed, so the throw
    /// is not reached from this class.
    /// </summary>
    private static char NormaliseSuperscript(char c)
    {
      switch (c)
      {
        case '⁰': return ('0');
        case '¹': return ('1');
        case '²': return ('2');
        case '³': return ('3');
        case '⁴': return ('4');
        case '⁵': return ('5');
        case '⁶': return ('6');
        case '⁷': return ('7');
        case '⁸': return ('8');
        case '⁹': return ('9');
        case '⁻': return ('-');
        case '⁺': return ('+');
      }
      throw new ArgumentException($"'{c}' is not a supported superscript character.", nameof(c));
    }

    private static bool IsFraction(char c)
    {
      switch (c)
      {
        case '¼': case '½': case '¾':
        case '⅓': case '⅔': case '⅕': case '⅖': case '⅗': case '⅘':
        case '⅙': case '⅚': case '⅛': case '⅜': case '⅝': case '⅞':
          return (true);
      }
      return (false);
    }

    /// <summary>
    /// Its only caller is TryScan, after IsFraction has passed; both methods list the same
    /// characters.
    /// </summary>
    private static string ExpandFraction(char c)
    {
      switch (c)
      {
        case '¼': return (".25");
        case '½': return (".5");
        case '¾': return (".75");
        case '⅓': return (".3333333333333333");
        case '⅔': return (".6666666666666667");
        case '⅕': return (".2");
        case '⅖': return (".4");
        case '⅗': return (".6");
        case '⅘': return (".8");
        case '⅙': return (".1666666666666667");
        case '⅚': return (".8333333333333333");
        case '⅛': return (".125");
        case '⅜': return (".375");
        case '⅝': return (".625");
        case '⅞': return (".875");
      }
      throw new ArgumentException($"'{c}' is not a fraction.", nameof(c));
    }

    #endregion

    #region Static Fields

    /// <summary>
    /// Fixes '.' as the decimal separator whatever the current culture is.
    /// </summary>
    private static readonly NumberFormatInfo Invariant = NumberFormatInfo.InvariantInfo;

    /// <summary>
    /// Lookup ignores case, so 'PI', 'Pi' and 'pi' all match. '∞' is not a letter, so
    /// TryScanConstant handles it separately.
    /// </summary>
    private static readonly Dictionary<string, double> Constants = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
    {
      { "pi", Math.PI }, { "π", Math.PI }, { "tau", Math.PI * 2 }, { "τ", Math.PI * 2 },
      { "phi", (1 + Math.Sqrt(5)) / 2 }, { "φ", (1 + Math.Sqrt(5)) / 2 }, { "ɸ", (1 + Math.Sqrt(5)) / 2 },
      { "e", Math.E },
      { "inf", double.PositiveInfinity }, { "infinity", double.PositiveInfinity },
      { "nan", double.NaN },
    };

    #endregion
  }
}
