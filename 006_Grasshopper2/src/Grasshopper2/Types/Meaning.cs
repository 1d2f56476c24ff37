/*
 * Parses values out of a fixed text by moving a caret through it: booleans from literal words,
 * integers as BigInteger, and numbers as double. Integers and numbers accept signs, factorials and
 * exponents, and numbers also accept fraction glyphs and constants such as pi. Every public
 * Consume overload skips whitespace and remembers where it started. It then runs a chain of
 * private step methods that read characters at the caret and fill an IntegerData or NumberData
 * accumulator before converting it. On success the caret stays after the value, so repeated calls
 * read successive values; on failure the caret returns to its start and a ParseFailure says why.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Text;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;

namespace Grasshopper2.Types
{
  /// <summary>
  /// Represents the meaning of a text.
  /// </summary>
  public class Meaning
  {
    /// <summary>
    /// Binary operators recognised by IsOperator; None comes back only when the character at the
    /// offset is not an operator.
    /// </summary>
    private enum Operator
    {
      None,
      Addition,
      Subtraction,
      Multiplication,
      Division,
      Exponentiation,
      Equality,
      Inequality,
      LessThan,
      LargerThan,
      LessThanOrEqual,
      LargerThanOrEqual,
    }

    /// <summary>
    /// Named constants that IsConstant can detect; NumberConstant turns Pi, Phi and Euler into a
    /// multiplier and ImaginaryUnit into a flag. Pi also serves as the out value whenever
    /// IsConstant returns false.
    /// </summary>
    private enum Constant
    {
      Pi,
      Phi,
      Euler,
      ImaginaryUnit
    }

    /// <summary>
    /// Accumulator for one integer parse. The step methods collect characters in Glyphs, flush them
    /// into Mantissa or Exponent, set the sign, factorial and scientific flags, and record a
    /// Failure; ToInteger then combines everything.
    /// </summary>
    private sealed class IntegerData
    {
      public IntegerData(int parseStart, bool allowExponent, bool allowFactorial)
      {
        Start = parseStart;
        AllowExponent = allowExponent;
        AllowFactorial = allowFactorial;
      }

      public int Start { get; }
      public ParseFailure Failure { get; set; }

      public bool AllowExponent { get; }
      public bool AllowFactorial { get; }

      /// <summary>
      /// Buffer of digits for the part being read; it is created on first use, so GlyphCount reads
      /// zero while it is still null.
      /// </summary>
      public StringBuilder Glyphs;
      public int GlyphCount => Glyphs?.Length ?? 0;
      public void AddGlyph(char c)
      {
        Glyphs = Glyphs ?? new StringBuilder();
        Glyphs.Append(c);
      }
      /// <summary>
      /// Parses the buffered digits into Mantissa and clears the buffer so it can collect exponent
      /// digits next; returns false when nothing is buffered or the digits do not parse.
      /// </summary>
      public bool GlyphsToMantissa()
      {
        if (GlyphCount == 0)
          return false;

        if (BigInteger.TryParse(Glyphs.ToString(), out BigInteger value))
          Mantissa = value;
        Glyphs.Clear();
        return Mantissa.HasValue;
      }
      /// <summary>
      /// Same flush for the exponent digits, which must fit an int. The buffer is cleared even when
      /// parsing fails, and the result reports whether Exponent now has a value.
      /// </summary>
      public bool GlyphsToExponent()
      {
        if (GlyphCount == 0)
          return false;

        if (Int32.TryParse(Glyphs.ToString(), out int value))
          Exponent = value;
        Glyphs.Clear();
        return Exponent.HasValue;
      }

      public bool IsNegative { get; set; }
      public bool IsFactorial { get; set; }
      public bool IsScientific { get; set; }
      public BigInteger? Mantissa { get; private set; }
      public int? Exponent { get; private set; }
      
      /// <summary>
      /// Applies the parts in a fixed order: factorial, then sign, then exponent. So "-3!" gives
      /// -(3!) = -6, and "-3^2" gives (-3)^2 = 9 because the sign is already applied when the power
      /// is taken. With scientific notation "5e3" gives 5 · 10^3 = 5000.
      /// </summary>
      public bool ToInteger(out BigInteger integer)
      {
        if (!Mantissa.HasValue)
        {
          Failure = new ParseFailure("No valid integer could be found starting at this location.", Start, Start);
          integer = BigInteger.Zero;
          return false;
        }

        integer = Mantissa.Value;
        if (IsFactorial)
          integer = Maths.Factorial((int)integer);
        if (IsNegative)
          integer = -integer;

        if (Exponent.HasValue)
        {
          if (IsScientific)
            integer = integer * BigInteger.Pow(10, Exponent.Value);
          else
            integer = BigInteger.Pow(integer, Exponent.Value);
        }

        return true;
      }
    }

    /// <summary>
    /// Accumulator for one floating-point parse. MantissaA holds the written digits or a leading
    /// fraction glyph, and MantissaB holds a constant such as pi. ToMantissa multiplies the two, so
    /// "2π" becomes 2 · π. The flags and Exponent are applied afterwards by ToNumber or ToComplex.
    /// </summary>
    private sealed class NumberData
    {
      public NumberData(int parseStart, bool allowFractions, bool allowConstants, bool allowExponent, bool allowFactorial, bool allowImaginary)
      {
        Start = parseStart;

        AllowExponent = allowExponent;
        AllowConstants = allowConstants;
        AllowFractions = allowFractions;
        AllowFactorial = allowFactorial;
        AllowImaginary = allowImaginary;
      }

      public int Start { get; }
      public ParseFailure Failure { get; set; }

      public bool AllowExponent { get; }
      public bool AllowConstants { get; }
      public bool AllowFractions { get; }
      public bool AllowFactorial { get; }
      public bool AllowImaginary { get; }

      public StringBuilder Glyphs;
      public int GlyphCount => Glyphs?.Length ?? 0;
      public void AddGlyph(char c)
      {
        Glyphs = Glyphs ?? new StringBuilder();
        Glyphs.Append(c);
      }
      /// <summary>
      /// Parses the buffered characters with the invariant culture, so only '.' works as decimal
      /// separator. The first parsed value goes into MantissaA; on a parse failure the buffer is
      /// kept and false is returned.
      /// </summary>
      public bool GlyphsToMantissa()
      {
        if (GlyphCount == 0)
          return false;

        if (Double.TryParse(Glyphs.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
        {
          if (!MantissaA.HasValue)
            MantissaA = value;
          else if (MantissaB.HasValue)
            MantissaB = value;
          else
          {
            Failure = new ParseFailure("Mantissa was assigned three times.", Start, Start + 2);
            return false;
          }
          Glyphs.Clear();
          return true;
        }

        return false;
      }
      /// <summary>
      /// Number exponents are parsed as double, so a sign and a decimal part are allowed, as in
      /// "2^0.5". The buffer is cleared whatever the outcome.
      /// </summary>
      public bool GlyphsToExponent()
      {
        if (GlyphCount == 0)
          return false;

        if (Double.TryParse(Glyphs.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
          Exponent = value;
        Glyphs.Clear();
        return Exponent.HasValue;
      }

      public bool IsNegative { get; set; }
      public bool IsFactorial { get; set; }
      public bool IsImaginary { get; set; }
      public bool IsScientific { get; set; }

      public double? MantissaA { get; set; }
      public double? MantissaB { get; set; }
      public double? Exponent { get; private set; }

      /// <summary>
      /// The exponent is applied after the sign: "-2^2" gives (-2)^2 = 4, and the scientific
      /// "1.5e3" gives 1.5 · 10^3 = 1500.
      /// </summary>
      public bool ToNumber(out double number)
      {
        // An imaginary value has no double form; the number Consume overload disallows the
        // imaginary unit, so NumberConstant fails before this point is reached.
        if (IsImaginary)
          throw new InvalidOperationException("This number is imaginary and cannot be converted into a double.");

        if (!ToMantissa(out number))
          return false;

        if (Exponent.HasValue)
        {
          if (IsScientific)
            number = number * Math.Pow(10, Exponent.Value);
          else
            number = Math.Pow(number, Exponent.Value);
        }

        return true;
      }
      /// <summary>
      /// Builds a complex value: the mantissa becomes the imaginary part when the imaginary unit
      /// was read, so "2i" gives 0 + 2i. A non-scientific exponent uses Complex.Pow, so powers of
      /// imaginary values stay complex.
      /// </summary>
      public bool ToComplex(out Complex number)
      {
        if (!ToMantissa(out double mantissa))
        {
          number = default;
          return false;
        }

        if (IsImaginary)
          number = new Complex(0, mantissa);
        else
          number = new Complex(mantissa, 0);

        if (Exponent.HasValue)
        {
          if (IsScientific)
            number = number * Math.Pow(10, Exponent.Value);
          else
            number = Complex.Pow(number, Exponent.Value);
        }

        return true;
      }

      /// <summary>
      /// Shared by ToNumber and ToComplex. A missing MantissaA or MantissaB acts as 1, so "π" alone
      /// gives 1 · π and "3" alone gives 3 · 1; with neither present the parse fails. Factorial is
      /// applied before negation, as in the integer path.
      /// </summary>
      private bool ToMantissa(out double mantissa)
      {
        if (!MantissaA.HasValue && !MantissaB.HasValue)
        {
          Failure = new ParseFailure("No valid number notation could be found at this position.", Start, Start);
          mantissa = 0;
          return false;
        }

        mantissa = 1;
        if (MantissaB.HasValue)
          mantissa = MantissaB.Value;
        if (MantissaA.HasValue)
          mantissa = mantissa * MantissaA.Value;

        if (IsFactorial)
          mantissa = Maths.Factorial(mantissa);
        if (IsNegative)
          mantissa = -mantissa;

        return true;
      }
    }

    /// <summary>
    /// Current read position, kept between -1 and the text length by the Caret setter.
    /// </summary>
    private int _caret;
    private readonly int _length;

    /// <summary>
    /// Empty text is rejected the same way as null, with ArgumentNullException, so _length is
    /// always at least one.
    /// </summary>
    public Meaning(string text)
    {
      if (String.IsNullOrEmpty(text))
        throw new ArgumentNullException(nameof(text));

      Text = text;
      _length = text.Length;
      Caret = 0;
    }

    public string Text { get; }
    public int Caret
    {
      get => _caret;
      // Every value passes through Clip with bounds -1 and the text length, so moving past either
      // end parks the caret on one of the two positions that Before and After detect.
      set => _caret = value.Clip(-1, _length);
    }
    public bool Before => Caret < 0;
    public bool After => Caret >= _length;

    private void Move(int offset = 1)
    {
      Caret = Caret + offset;
    }
    /// <summary>
    /// Lookahead relative to the caret. Outside the text it yields '\0', which IsWhiteSpace treats
    /// as whitespace, so callers can peek past the end without bounds checks and find a break
    /// there.
    /// </summary>
    private char Char(int offset = 0)
    {
      int p = Caret + offset;
      if (p >= _length || p < 0)
        return '\0';
      return Text[p];
    }
    /// <summary>
    /// Upper-cased lookahead, used where letters are matched without regard to case, such as
    /// 'e'/'E' exponents and "pi".
    /// </summary>
    private char CHAR(int offset = 0)
    {
      return char.ToUpperInvariant(Char(offset));
    }
    /// <summary>
    /// Advances first and then reads, so the returned character is the one now under the caret.
    /// </summary>
    private char MoveChar(int offset = 1)
    {
      Move(offset);
      return Char();
    }
    private char MoveCHAR(int offset = 1)
    {
      Move(offset);
      return CHAR();
    }

    /// <summary>
    /// Moves the caret to the first non-whitespace character and returns the position it had
    /// before; the Consume methods use that position to restore the caret on failure.
    /// </summary>
    private int SkipWhiteSpace()
    {
      int start = Caret;
      // The loop includes the text length because Char yields '\0' there, which char.IsWhiteSpace
      // does not count; an all-whitespace tail therefore leaves the caret at the end, making After
      // true.
      for (int p = Caret; p <= _length; p++)
      {
        if (!char.IsWhiteSpace(Char(p - Caret)))
        {
          Caret = p;
          break;
        }
      }
      return start;
    }

    /// <summary>
    /// Lazy iterator that moves the caret as each character is taken, so callers must enumerate it
    /// fully; the caret ends on the first character not yielded. For "1.2.3" it yields "1.2" and
    /// stops on the second dot.
    /// </summary>
    private IEnumerable<char> WalkRegularDigits(bool allowLeadingSign = true, bool allowDecimal = true)
    {
      var c = Char();
      if (allowLeadingSign && IsSign(c))
      {
        yield return c;
        Move();
      }

      bool hasDecimal = false;
      while (true)
      {
        c = Char();
        if (IsDigit(c))
        {
          yield return c;
          MoveChar();
          continue;
        }
        // A dot is taken only when a digit follows it, so a sentence-ending dot after a number is
        // left in place.
        if (allowDecimal && c == '.' && IsDigit(1))
        {
          if (hasDecimal)
            yield break;
          hasDecimal = true;
          yield return c;
          MoveChar();
          continue;
        }
        break;
      }
    }
    /// <summary>
    /// Superscript counterpart of WalkRegularDigits. Each yielded character passes through
    /// DropSuperScript before it reaches the numeric parsers, and no decimal point is accepted.
    /// </summary>
    private IEnumerable<char> WalkSuperDigits(bool allowLeadingSign = true)
    {
      var c = Char();
      if (allowLeadingSign && IsSignSuper(c))
      {
        yield return c.DropSuperScript();
        Move();
      }

      while (true)
      {
        c = Char();
        if (IsDigitSuper(c))
        {
          yield return c.DropSuperScript();
          MoveChar();
          continue;
        }
        break;
      }
    }

    private bool IsWhiteSpace(int offset = 0)
    {
      return IsWhiteSpace(Char(offset));
    }
    private static bool IsWhiteSpace(char c)
    {
      // '\0' is what Char returns beyond the text, so counting it as whitespace makes the end of
      // the text a break.
      return c == '\0' || char.IsWhiteSpace(c);
    }
    private bool IsBracket(int offset = 0)
    {
      return IsBracket(Char(offset));
    }
    private static bool IsBracket(char c)
    {
      switch (c)
      {
        case '(':
        case ')':
        case '[':
        case ']':
        case '{':
        case '}':
          return true;
        default:
          return false;
      }
    }
    private bool IsSign(int offset = 0)
    {
      return IsSign(Char(offset));
    }
    private static bool IsSign(char c)
    {
      return c == '-' || c == '+';
    }
    private bool IsSignSuper(int offset = 0)
    {
      return IsSignSuper(Char(offset));
    }
    private static bool IsSignSuper(char c)
    {
      return
        c == '⁻' || // 8315
        c == '⁺';   // 8314
    }
    private bool IsDigit(int offset = 0)
    {
      return IsDigit(Char(offset));
    }
    private static bool IsDigit(char c)
    {
      return char.IsDigit(c);
    }
    private bool IsDigitSuper(int offset = 0)
    {
      return IsDigitSuper(Char(offset));
    }
    private static bool IsDigitSuper(char c)
    {
      return
        c == '⁰' || // 8304
        c == '¹' || // 185
        c == '²' || // 178
        c == '³' || // 179
        c == '⁴' || // 8308
        c == '⁵' || // 8309
        c == '⁶' || // 8310
        c == '⁷' || // 8311
        c == '⁸' || // 8312
        c == '⁹';   // 8313
    }
    /// <summary>
    /// Text form of the fraction glyphs, appended to integral digits already buffered, so "3½"
    /// becomes the glyphs "3.5".
    /// </summary>
    private static bool IsFraction(char c, out string decimalExpansion)
    {
      switch (c)
      {
        case '½':
          decimalExpansion = ".5";
          return true;
        case '¼':
          decimalExpansion = ".25";
          return true;
        case '¾':
          decimalExpansion = ".75";
          return true;
        case '⅓':
          decimalExpansion = ".3333333333333333";
          return true;
        case '⅔':
          decimalExpansion = ".6666666666666666";
          return true;
        case '⅕':
          decimalExpansion = ".2";
          return true;
        case '⅖':
          decimalExpansion = ".4";
          return true;
        case '⅗':
          decimalExpansion = ".6";
          return true;
        case '⅘':
          decimalExpansion = ".8";
          return true;
        case '⅙':
          decimalExpansion = ".1666666666666666";
          return true;
        case '⅚':
          decimalExpansion = ".8333333333333333";
          return true;
        case '⅛':
          decimalExpansion = ".125";
          return true;
        case '⅜':
          decimalExpansion = ".375";
          return true;
        case '⅝':
          decimalExpansion = ".625";
          return true;
        case '⅞':
          decimalExpansion = ".875";
          return true;
        default:
          decimalExpansion = null;
          return false;
      }
    }
    /// <summary>
    /// Numeric form of the same glyphs, used when a fraction glyph starts the number and there are
    /// no integral digits to append to.
    /// </summary>
    private static bool IsFraction(char c, out double decimalExpansion)
    {
      switch (c)
      {
        case '½':
          decimalExpansion = 0.5;
          return true;
        case '¼':
          decimalExpansion = 0.25;
          return true;
        case '¾':
          decimalExpansion = 0.75;
          return true;
        case '⅓':
          decimalExpansion = 0.3333333333333333;
          return true;
        case '⅔':
          decimalExpansion = 0.6666666666666666;
          return true;
        case '⅕':
          decimalExpansion = 0.2;
          return true;
        case '⅖':
          decimalExpansion = 0.4;
          return true;
        case '⅗':
          decimalExpansion = 0.6;
          return true;
        case '⅘':
          decimalExpansion = 0.8;
          return true;
        case '⅙':
          decimalExpansion = 0.16666666666666666;
          return true;
        case '⅚':
          decimalExpansion = 0.8333333333333334;
          return true;
        case '⅛':
          decimalExpansion = 0.125;
          return true;
        case '⅜':
          decimalExpansion = 0.375;
          return true;
        case '⅝':
          decimalExpansion = 0.625;
          return true;
        case '⅞':
          decimalExpansion = 0.875;
          return true;
        default:
          decimalExpansion = 0;
          return false;
      }
    }
    /// <summary>
    /// An exclamation mark counts as a factorial only when whitespace, the end of the text or a
    /// bracket follows it.
    /// </summary>
    private bool IsFactorial(int offset = 0)
    {
      if (Char(offset) == '!')
      {
        if (IsWhiteSpace(offset + 1) || IsBracket(offset + 1))
          return true;
      }
      return false;
    }
    /// <summary>
    /// Decides whether the character at the offset ends a value. Whitespace, the end of the text,
    /// brackets, ',', ':' and ';' always do; the remaining characters only in the cases below.
    /// </summary>
    private bool IsBreak(int offset = 0)
    {
      char c = Char(offset);
      if (IsWhiteSpace(c) || IsBracket(c))
        return true;

      switch (c)
      {
        case ',':
        case ':':
        case ';':
          return true;
        // A dot or question mark ends a value only before whitespace, a bracket or the end, so
        // "3.5" keeps its decimal point while "3." at the end of a sentence does not.
        case '.':
        case '?':
          return IsWhiteSpace(offset + 1) || IsBracket(offset + 1);
        // "yes!" ends at the exclamation mark, but in "5!" the digit before it makes the mark a
        // factorial, so it is not a break.
        case '!':
          bool isExclamation = IsWhiteSpace(offset + 1) || IsBracket(offset + 1);
          bool serveAsFactorial = IsDigit(offset - 1);
          return isExclamation && !serveAsFactorial;
        default:
          return false;
      }
    }
    private bool IsExponent(out bool scientificNotation)
    {
      return IsExponent(0, out scientificNotation);
    }
    /// <summary>
    /// Recognises an exponent indicator at the offset and, on success, moves the caret onto the
    /// first exponent character. The out flag tells whether the exponent is a power of ten or a
    /// plain power.
    /// </summary>
    private bool IsExponent(int offset, out bool scientificNotation)
    {
      char c1 = CHAR(offset);             // First symbol
      char c2 = Char(offset + 1);         // Second symbol
      char c3 = Char(offset + 2);         // Third symbol

      switch (c1)
      {
        // '^' needs a digit, or a sign followed by a digit, right after it; only the one indicator
        // character is skipped.
        case '^':
          {
            scientificNotation = false;
            if (IsDigit(c2) || (IsSign(c2) && IsDigit(c3)))
            {
              Move();                     // Skip single exponentiation indicator
              return true;
            }
          }
          return false;
        // 'E' is matched case-insensitively through CHAR, so "5e3" and "5E3" both read as 5 ·
        // 10^3.
        case 'E':
          {
            scientificNotation = true;
            if (IsDigit(c2) || (IsSign(c2) && IsDigit(c3)))
            {
              Move();                     // Skip single exponentiation indicator (scientific)
              return true;
            }
          }
          return false;
        // Multiplication signs count only as part of a written power of ten. In "2*10^3" the caret
        // moves four places onto '3'; in "2×10³" it moves three places onto '³'.
        case '*':
        case '·':
        case '×':
          {
            scientificNotation = true;
            // Check for scientific notation (like 2.34*10^3)
            if (c2 == '1' && c3 == '0')
            {
              char c4 = Char(offset + 3);  // Fourth symbol
              if (c4 == '^')
              {
                if (IsDigit(offset + 4))
                {
                  Move(4);                // Skip full exponent indicator
                  return true;
                }
                if (IsSign(offset + 4) && IsDigit(offset + 5))
                {
                  Move(4);                // Skip full exponent indicator with sign
                  return true;
                }
              }
              else
              {
                if (IsDigitSuper(offset + 3))
                {
                  Move(3);                // Skip partial exponent indicator
                  return true;
                }
                if (IsSignSuper(offset + 3) || IsDigitSuper(offset + 4))
                {
                  Move(3);                // Skip partial exponent indicator
                  return true;
                }
              }
            }
          }
          return false;
        default:
          // A superscript digit, or a superscript sign before one, is an exponent by itself, as in
          // "2³"; the caret stays put because the superscript is the exponent's first character.
          if (IsDigitSuper(c1) || (IsSignSuper(c1) && IsDigitSuper(c2)))
          {
            scientificNotation = false;
            return true;
          }
          break;
      }

      scientificNotation = false;
      return false;
    }
    /// <summary>
    /// Recognises a constant at the offset and moves the caret past its symbol on success. Only 'e'
    /// and 'i' look at what follows; otherwise NumberConstant checks for a break or exponent
    /// afterwards.
    /// </summary>
    private bool IsConstant(int offset, out Constant value)
    {
      char c1 = Char(offset);             // First symbol
      switch (c1)
      {
        // Accepts "pi" and "phi" in any letter case after the first letter; any other letter after
        // 'p' is not a constant.
        case 'P':
        case 'p':
          {
            char c2 = CHAR(offset + 1);   // Second symbol
            if (c2 == 'H')
            {
              char c3 = CHAR(offset + 2); // Third symbol
              if (c3 == 'I')
              {
                Move(3);
                value = Constant.Phi;
                return true;
              }
            }
            else if (c2 == 'I')
            {
              Move(2);
              value = Constant.Pi;
              return true;
            }
          }
          value = Constant.Pi;
          return false;
        case 'π':
          {
            Move();
            value = Constant.Pi;
            return true;
          }
        case 'ɸ':
        case 'φ':
        case 'ϕ':
          {
            Move();
            value = Constant.Phi;
            return true;
          }
        // Only lower-case 'e' can mean Euler's number; 'E' is left to exponent notation.
        case 'e':
          {
            char c2 = Char(offset + 1); // Second symbol
            // 'e' followed by a sign or digit is scientific notation, so returning false here lets
            // the caller's later IsExponent check read "2e5" as 2 · 10^5.
            if (IsSign(c2) || IsDigit(c2))
            {
              value = Constant.Pi;
              return false;
            }
            if (char.IsLetter(c2))
            {
              value = Constant.Pi;
              return false;             // This could be "elephant", for example
            }

            // Euler's number is accepted when a break follows, as in "2e", or a superscript
            // exponent, as in "e²".
            if (IsBreak(offset + 1))
            {
              Move();
              value = Constant.Euler;
              return true;
            }
            if (IsDigitSuper(c2))
            {
              Move();
              value = Constant.Euler;
              return true;
            }
            if (IsSignSuper(c2) && IsDigitSuper(offset + 2))
            {
              Move();
              value = Constant.Euler;
              return true;
            }

            value = Constant.Pi;
            return false;
          }
        case 'ℇ':
          {
            Move();
            value = Constant.Euler;
            return true;
          }
        case 'i':
          {
            // 'i' is the imaginary unit when it stands alone, or when it touches a digit on one
            // side with a break on the other, as in "3i" or "i3".
            if (
              (IsDigit(offset + 1) && IsBreak(offset - 1)) ||
              (IsBreak(offset + 1) && IsDigit(offset - 1)) ||
              (IsBreak(offset + 1) && IsBreak(offset - 1)))
            {
              Move();
              value = Constant.ImaginaryUnit;
              return true;
            }
          }
          value = Constant.Pi;
          return false;

        default:
          value = Constant.Pi;
          return false;
      }
    }
    /// <summary>
    /// Maps the character at the offset to an operator without moving the caret. The two-character
    /// forms "!=", "&lt;=", "&lt;&gt;" and "&gt;=" are found by peeking one ahead.
    /// </summary>
    private bool IsOperator(int offset, out Operator op)
    {
      char c = Char(offset);
      switch (c)
      {
        case '+':
          op = Operator.Addition;
          return true;
        case '-':
          op = Operator.Subtraction;
          return true;
        case '*':
        case '·':
        case '×':
          op = Operator.Multiplication;
          return true;
        case '/':
        case '÷':
          op = Operator.Division;
          return true;
        case '^':
          op = Operator.Exponentiation;
          return true;
        case '=':
          op = Operator.Equality;
          return true;
        case '≠':
          op = Operator.Inequality;
          return true;
        // A lone '!' is not an operator; only "!=" is.
        case '!':
          {
            char d = Char(offset + 1);
            if (d == '=')
            {
              op = Operator.Inequality;
              return true;
            }
          }
          op = Operator.None;
          return false;
        case '<':
          {
            char d = Char(offset + 1);
            if (d == '=')
            {
              op = Operator.LessThanOrEqual;
              return true;
            }
            if (d == '>')
            {
              op = Operator.Inequality;
              return true;
            }
            op = Operator.LessThan;
            return true;
          }
        case '>':
          {
            char d = Char(offset + 1);
            if (d == '=')
            {
              op = Operator.LargerThanOrEqual;
              return true;
            }
            op = Operator.LargerThan;
            return true;
          }
        default:
          op = Operator.None;
          return false;
      }
    }

    /// <summary>
    /// Returns the index of the bracket that closes the one under the caret. It returns the caret
    /// itself when the caret is not on an opening bracket, and the text length when nothing closes
    /// it. Text between double quotes is skipped when considerQuotes is set.
    /// </summary>
    private int MatchingBrace(bool considerAllKinds = true, bool considerQuotes = true)
    {
      char open = Char(0);
      char match;
      switch (open)
      {
        case '(':
          match = ')';
          break;
        case '{':
          match = '}';
          break;
        case '[':
          match = ']';
          break;
        default:
          return Caret;
      }

      // The stack starts with the opening bracket. A closer pops only when it matches the top, and
      // a pop that empties the stack can only be of the opening kind, which returns at once, so
      // Peek never runs on an empty stack.
      var identityStack = new Stack<char>();
      identityStack.Push(open);
      bool insidePlaintext = false;
      for (int p = Caret + 1; p < _length; p++)
      {
        char c = Text[p];
        if (c == '"' && considerQuotes)
        {
          insidePlaintext = !insidePlaintext;
          continue;
        }
        if (!insidePlaintext)
        {
          switch (c)
          {
            case '(':
            case '{':
            case '[':
              // With considerAllKinds off, only brackets of the opening kind are tracked, so other
              // kinds neither nest nor close anything.
              if (c == open || considerAllKinds)
                identityStack.Push(c);
              break;
            case ')':
              if (identityStack.Peek() == '(')
                identityStack.Pop();
              break;
            case ']':
              if (identityStack.Peek() == '[')
                identityStack.Pop();
              break;
            case '}':
              if (identityStack.Peek() == '{')
                identityStack.Pop();
              break;
          }
          // In "(a[b)c])" the ')' at index 4 is ignored because '[' is on top, so the match is the
          // ')' at index 7.
          if (c == match && identityStack.Count == 0)
            return p;
        }
      }

      return _length;
    }
    private int MatchLiteral(params string[] literals)
    {
      return MatchLiteral(false, literals);
    }
    /// <summary>
    /// Returns the index of the first literal spelled out at the caret and followed by a break, or
    /// -1. The break requirement keeps "y" from matching the start of "yellow". The caret is not
    /// moved; callers advance by the literal's length.
    /// </summary>
    private int MatchLiteral(bool caseSensitive, params string[] literals)
    {
      bool Matches(char literalChar, char caretChar)
      {
        if (!caseSensitive)
        {
          caretChar = char.ToUpperInvariant(caretChar);
          literalChar = char.ToUpperInvariant(literalChar);
        }

        return literalChar == caretChar;
      }

      for (int i = 0; i < literals.Length; i++)
      {
        string literal = literals[i];
        int length = literal.Length;

        bool matching = true;
        for (int p = 0; p < length; p++)
        {
          if (!Matches(literal[p], Char(p)))
          {
            matching = false;
            break;
          }
        }

        if (matching && IsBreak(length))
          return i;
      }
      return -1;
    }

    #region BOOLEAN

    /// <summary>
    /// Default words accepted by the boolean Consume, compared without regard to case.
    /// </summary>
    private static readonly string[] _trueLiterals = { "true", "yes", "y", "on" };
    private static readonly string[] _falseLiterals = { "false", "no", "n", "off" };

    /// <summary>
    /// Try to interpret the text as presenting a boolean value.
    /// </summary>
    /// <param name="value">Will receive the boolean value.</param>
    public bool Consume(out bool value)
    {
      return Consume(out value, out var _);
    }
    /// <summary>
    /// Try to interpret the text as presenting a boolean value.
    /// </summary>
    /// <param name="value">Will receive the boolean value.</param>
    /// <param name="failure">Will receive failure information if conversion fails.</param>
    /// <param name="trueLiterals">External literal values, or null to use default true-literals.</param>
    /// <param name="falseLiterals">External literal values, or null to use default false-literals.</param>
    public bool Consume(out bool value, out ParseFailure failure, string[] trueLiterals = null, string[] falseLiterals = null)
    {
      // The returned origin is the position before the whitespace, so a failure hands the leading
      // whitespace back as well.
      int origin = SkipWhiteSpace();
      if (After)
      {
        value = false;
        Caret = origin;
        failure = new ParseFailure("Values cannot appear at the end of a text.", Caret, Caret);
        return false;
      }

      // Caller-supplied arrays replace the defaults entirely. True literals are tried first, so a
      // word in both lists reads as true.
      trueLiterals = trueLiterals ?? _trueLiterals;
      int literalId = MatchLiteral(trueLiterals);
      if (literalId >= 0)
      {
        value = true;
        failure = null;
        int length = trueLiterals[literalId].Length;
        Move(length);
        return true;
      }

      falseLiterals = falseLiterals ?? _falseLiterals;
      literalId = MatchLiteral(falseLiterals);
      if (literalId >= 0)
      {
        value = false;
        failure = null;
        int length = falseLiterals[literalId].Length;
        Move(length);
        return true;
      }

      value = false;
      failure = new ParseFailure("Not a recognised boolean constant.", Caret, Caret + ~literalId);
      Caret = origin;
      return false;
    }
    #endregion

    #region INTEGERS

    /// <summary>
    /// Reads the sign and digits, then decides what may follow. A break ends the integer, '!' makes
    /// it a factorial, and an exponent indicator hands over to IntegerExponent. Anything else
    /// records a Failure, which the caller checks instead of the return value.
    /// </summary>
    private bool BeginInteger(IntegerData data)
    {
      foreach (char c in WalkRegularDigits(allowDecimal: false))
      {
        // The walker yields a sign only as its first character; '+' leaves the value positive.
        if (c == '-')
          data.IsNegative = true;
        else if (c == '+')
          data.IsNegative = false;
        else
          data.AddGlyph(c);
      }
      // A bare sign, or any character that is not a digit, leaves no glyphs.
      if (data.GlyphCount == 0)
      {
        data.Failure = new ParseFailure("Integer notation must contain at least a single digit.", data.Start, Caret);
        return false;
      }
      // The mantissa is flushed before any factorial or exponent is examined, so the same buffer
      // can then collect exponent digits.
      data.GlyphsToMantissa();

      if (IsBreak())
        return true;
      // Checked after the break test because IsBreak rejects a '!' that directly follows a digit,
      // as in "5!".
      if (IsFactorial())
      {
        if (data.AllowFactorial)
        {
          Move();
          data.IsFactorial = true;
          return true;
        }
        data.Failure = new ParseFailure("Factorials are not allowed in this context.", Caret, Caret);
        return false;
      }

      // Saved before IsExponent moves the caret, so a disallowed exponent is reported over its
      // whole indicator, such as "*10^".
      int startOfExponent = Caret;
      if (IsExponent(out bool scientificNotation))
      {
        if (data.AllowExponent)
        {
          data.IsScientific = scientificNotation;
          return IntegerExponent(data);
        }
        data.Failure = new ParseFailure("Exponents are not allowed in this context.", startOfExponent, Caret);
        return false;
      }

      data.Failure = new ParseFailure($"The '{Char()}' character is not part of integer notation.", Caret, Caret);
      return false;
    }
    /// <summary>
    /// Chooses the regular or superscript digit walker by the first exponent character; the caret
    /// is already past the indicator.
    /// </summary>
    private bool IntegerExponent(IntegerData data)
    {
      var c = Char();

      if (IsSign(c) || IsDigit(c))
        return IntegerRegularExponent(data);

      if (IsSignSuper(c) || IsDigitSuper(c))
        return IntegerSuperExponent(data);

      data.Failure = new ParseFailure($"Invalid integer exponent notation.", Caret, Caret);
      return false;
    }
    private bool IntegerRegularExponent(IntegerData data)
    {
      int start = Caret;
      foreach (char c in WalkRegularDigits(allowDecimal: false))
        data.AddGlyph(c);

      if (!data.GlyphsToExponent())
      {
        data.Failure = new ParseFailure("Invalid exponent for integer.", start, Caret - 1);
        return false;
      }
      // Integer powers stay integral only with non-negative exponents, and BigInteger.Pow rejects
      // negative ones; this also rules out "12e-2".
      if (data.Exponent < 0)
      {
        data.Failure = new ParseFailure("Negative exponents are not allowed in integer notation.", start, Caret - 1);
        return false;
      }
      
      // The exponent must end in a break, so "2^3x" fails on 'x'.
      if (IsBreak())
        return true;

      data.Failure = new ParseFailure($"The '{Char()}' character is not part of integer exponent notation.", Caret, Caret);
      return false;
    }
    /// <summary>
    /// Superscript exponent, as in "2³" = 8, or scientific "2×10³" = 2 · 10^3 = 2000.
    /// </summary>
    private bool IntegerSuperExponent(IntegerData data)
    {
      int start = Caret;
      foreach (char c in WalkSuperDigits())
        data.AddGlyph(c);

      if (!data.GlyphsToExponent())
      {
        data.Failure = new ParseFailure("Invalid exponent for integer.", start, Caret - 1);
        return false;
      }
      if (data.Exponent < 0)
      {
        data.Failure = new ParseFailure("Negative exponents are not allowed in integer notation.", start, Caret - 1);
        return false;
      }

      if (IsBreak())
        return true;

      data.Failure = new ParseFailure($"The '{Char()}' character is not part of integer exponent notation.", Caret, Caret);
      return false;
    }

    /// <summary>
    /// Try to interpret the text as presenting an integer.
    /// Integers are numbers with an integral structure as follows:
    /// sign? integral-part ('!' | exponent-part)? break
    /// where sign is optional, integral-part is a sequence of digits,
    /// exponent-part is optional and /break/ is a non-digit non-alphanumeric character.
    /// </summary>
    /// <param name="number">Will receive the integer.</param>
    public bool Consume(out BigInteger number)
    {
      return Consume(out number, out var _);
    }
    /// <summary>
    /// Try to interpret the text as presenting an integer.
    /// Integers are numbers with an integral structure as follows:
    /// sign? integral-part ('!' | exponent-part)? break
    /// where sign is optional, integral-part is a sequence of digits,
    /// exponent-part is optional and /break/ is a non-digit non-alphanumeric character.
    /// </summary>
    /// <param name="number">Will receive the integer.</param>
    /// <param name="failure">Will receive failure information if conversion fails.</param>
    /// <param name="allowExponent">False if exponents are not allowed with integers.</param>
    /// <param name="allowFactorial">False if factorials are not allowed with integers.</param>
    public bool Consume(out BigInteger number, out ParseFailure failure, bool allowExponent = true, bool allowFactorial = true)
    {
      number = BigInteger.Zero;
      // Whitespace is skipped before the end-of-text check, so a text with only trailing spaces
      // left reports the end rather than an invalid character.
      int originalCaret = SkipWhiteSpace();

      bool Revert()
      {
        Caret = originalCaret;
        return false;
      }

      if (After)
      {
        failure = new ParseFailure("Integers cannot appear at the end of a text.", Caret, Caret);
        return Revert();
      }

      int start = Caret;
      var data = new IntegerData(start, allowExponent, allowFactorial);
      // The return value is ignored: success is judged by data.Failure, which every failing step
      // sets.
      BeginInteger(data);

      if (data.Failure != null)
      {
        failure = data.Failure;
        return Revert();
      }
      // ToInteger sets its own Failure when no mantissa was parsed; the fallback message covers
      // any other false result.
      if (!data.ToInteger(out number))
      {
        failure = data.Failure ?? new ParseFailure($"The notation does not represent a valid integer.", start, Caret);
        return Revert();
      }

      failure = null;
      return true;
    }
    #endregion

    #region NUMBERS
    /// <summary>
    /// Unlike the integer path, the sign is read here by hand. The first remaining character then
    /// picks the route: digits, a leading decimal point as in "-.5", a fraction glyph as in "½", or
    /// a constant as in "π".
    /// </summary>
    private bool BeginNumber(NumberData data)
    {
      char c = Char();
      if (c == '-')
      {
        data.IsNegative = true;
        c = MoveChar();
      }
      else if (c == '+')
      {
        data.IsNegative = false;
        c = MoveChar();
      }
      else
        data.IsNegative = false;

      if (IsDigit(c))
        return NumberIntegralDigits(data);
      if (c == '.')
        return NumberDecimalPoint(data);
      if (IsFraction(c, out double leadingFraction))
        return NumberLeadingFraction(data, leadingFraction);
      if (IsConstant(offset: 0, out var constant))
        return NumberConstant(data, constant);

      data.Failure = new ParseFailure($"The '{c}' character is not part of valid numeric notation.", Caret, Caret);
      return false;
    }
    /// <summary>
    /// Next glyph is a decimal point. Check if it's valid and continue parsing.
    /// </summary>
    private bool NumberDecimalPoint(NumberData data)
    {
      // Only reached with the caret on '.', which is buffered so that the fractional digits extend
      // the same glyph string, as in "3.25".
      if (IsDigit(Char(1)))
      {
        data.AddGlyph('.');
        Move();
        return NumberFractionalDigits(data);
      }

      data.Failure = new ParseFailure($"Decimal separators must be followed by a digit in number notation.", Caret, Caret + 1);
      return false;
    }
    /// <summary>
    /// Next glyph is an integral digit.
    /// </summary>
    private bool NumberIntegralDigits(NumberData data)
    {
      // Reads the integral digits, then checks what follows in a fixed order; the order matters
      // because IsConstant and IsExponent move the caret when they succeed.
      char c = Char();
      while (IsDigit(c))
      {
        data.AddGlyph(c);
        c = MoveChar();
      }

      // A dot that is not a break is treated as a decimal point, and NumberDecimalPoint then
      // requires a digit after it. A dot at the end of a sentence falls through to the break check
      // and is left unread.
      if (c == '.' && !IsBreak())
        return NumberDecimalPoint(data);
      // Here the factorial mark must be followed by a break; on success the caret moves past it.
      if (c == '!')
      {
        if (IsBreak(1))
        {
          if (!data.AllowFactorial)
          {
            data.Failure = new ParseFailure("Factorials are not a valid part of number notation in this context.", Caret, Caret);
            return false;
          }
          data.GlyphsToMantissa();
          data.IsFactorial = true;
          Move();
          return true;
        }

        data.Failure = new ParseFailure("A factorial operator must be followed by a break.", Caret, Caret + 1);
        return false;
      }
      if (IsBreak())
      {
        data.GlyphsToMantissa();
        return true;
      }

      // A trailing fraction glyph is only possible straight after integral digits, as in "3½".
      if (IsFraction(c, out string trailingFraction))
        return NumberTrailingFraction(data, trailingFraction);
      // Constants are tried before exponents. Because IsConstant rejects 'e' before a sign or
      // digit, "2e5" still reaches the exponent check while "2e" reads as 2 · e.
      if (IsConstant(offset: 0, out var constant))
      {
        data.GlyphsToMantissa();
        return NumberConstant(data, constant);
      }
      if (IsExponent(out var scientificNotation))
      {
        data.GlyphsToMantissa();
        return NumberExponent(data, scientificNotation);
      }

      data.Failure = new ParseFailure($"The '{c}' character is not part of valid number notation.", Caret, Caret);
      return false;
    }
    /// <summary>
    /// Next glyph is a fractional digit.
    /// </summary>
    private bool NumberFractionalDigits(NumberData data)
    {
      char c = Char();
      while (IsDigit(c))
      {
        data.AddGlyph(c);
        c = MoveChar();
      }

      // char.IsWhiteSpace does not count '\0', so this branch needs real whitespace after the dot;
      // a dot at the very end is still accepted by the break check below. In both cases the caret
      // stays on the dot.
      if (c == '.' && char.IsWhiteSpace(Char(1)))
      {
        // This is a special case, like putting a dot at the end of a sentence, like: "Compute 3."
        data.GlyphsToMantissa();
        return true;
      }
      if (c == '!')
      {
        if (IsBreak(1))
        {
          if (!data.AllowFactorial)
          {
            data.Failure = new ParseFailure("Factorials are not a valid part of number notation in this context.", Caret, Caret);
            return false;
          }
          data.GlyphsToMantissa();
          data.IsFactorial = true;
          Move();
          return true;
        }

        data.Failure = new ParseFailure("A factorial operator must be followed by a break.", Caret, Caret + 1);
        return false;
      }
      if (IsBreak())
      {
        data.GlyphsToMantissa();
        return true;
      }

      // After fractional digits a fraction glyph is not accepted, so "3.5½" fails; a constant or
      // exponent may still follow, as in "1.5π" or "1.5e3".
      if (IsConstant(offset: 0, out var constant))
      {
        data.GlyphsToMantissa();
        return NumberConstant(data, constant);
      }
      if (IsExponent(out var scientificNotation))
      {
        data.GlyphsToMantissa();
        return NumberExponent(data, scientificNotation);
      }

      data.Failure = new ParseFailure($"The '{c}' character is not part of valid number notation.", Caret, Caret);
      return false;
    }

    /// <summary>
    /// For "¾π" the fraction becomes MantissaA = 0.75 and the constant becomes MantissaB = π,
    /// giving 0.75 · π.
    /// </summary>
    private bool NumberLeadingFraction(NumberData data, double fraction)
    {
      if (!data.AllowFractions)
      {
        data.Failure = new ParseFailure("Fractions are not a part of valid number notation in this context.", data.Start, Caret);
        return false;
      }

      Move();
      data.MantissaA = fraction;

      return NumberPostFraction(data);
    }
    private bool NumberTrailingFraction(NumberData data, string expansion)
    {
      if (!data.AllowFractions)
      {
        data.Failure = new ParseFailure("Fractions are not a part of valid number notation in this context.", data.Start, Caret);
        return false;
      }

      // Glyphs already holds the integral digits, so "3½" parses "3" + ".5" as 3.5 into MantissaA
      // before the caret moves past the glyph.
      data.Glyphs.Append(expansion);
      if (!data.GlyphsToMantissa())
      {
        data.Failure = new ParseFailure("Number with fraction is not a valid format.", data.Start, Caret);
        return false;
      }

      Move();
      return NumberPostFraction(data);
    }
    /// <summary>
    /// Decides what may follow a fraction glyph. Any character not handled below ends the number
    /// without a Failure, leaving the caret on that character.
    /// </summary>
    private bool NumberPostFraction(NumberData data)
    {
      if (IsBreak())
        return true;
      if (IsConstant(offset: 0, out var constant))
        return NumberConstant(data, constant);
      if (Char() == '!')
        return NumberFactorial(data);
      if (IsExponent(out var scientificNotation))
        return NumberExponent(data, scientificNotation);

      return true;
    }

    /// <summary>
    /// After a fraction glyph, the '!' is accepted only when a bracket follows it directly;
    /// whitespace and the end of the text are not accepted.
    /// </summary>
    private bool NumberFactorial(NumberData data)
    {
      if (!data.AllowFactorial)
      {
        data.Failure = new ParseFailure("Factorials are not a valid part of number notation in this context.", Caret, Caret);
        return false;
      }
      if (IsBracket(1))
      {
        data.IsFactorial = true;
        return true;
      }

      data.Failure = new ParseFailure($"A factorial operator must be followed by a non-alphanumeric character.", Caret, Caret);
      return false;
    }
    /// <summary>
    /// Stores the constant as MantissaB, which ToMantissa multiplies with any digits read before
    /// it, so "2π" yields 2 · π. The constant must then end the number or carry an exponent.
    /// </summary>
    private bool NumberConstant(NumberData data, Constant constant)
    {
      if (!data.AllowConstants)
      {
        data.Failure = new ParseFailure("Mathematical constants are not allowed in number notation in this context.", data.Start, Caret);
        return false;
      }

      switch (constant)
      {
        case Constant.Pi:
          data.MantissaB = Math.PI;
          break;
        case Constant.Phi:
          data.MantissaB = 1.618033988749895;
          break;
        case Constant.Euler:
          data.MantissaB = Math.E;
          break;
        // The imaginary unit sets only a flag; the digits before it, or 1 if there are none,
        // become the imaginary magnitude in ToComplex.
        case Constant.ImaginaryUnit:
          if (!data.AllowImaginary)
          {
            data.Failure = new ParseFailure("Imaginary numbers are not allowed in this context.", data.Start, Caret);
            return false;
          }
          data.IsImaginary = true;
          break;
        default:
          data.Failure = new ParseFailure($"Unrecognised constant.", data.Start, Caret);
          return false;
      }

      if (IsBreak())
        return true;
      // An exponent after a constant applies to the full product, so "2π²" gives (2π)^2 ≈ 39.48 in
      // ToNumber.
      if (IsExponent(out bool scientific))
        return NumberExponent(data, scientific);

      data.Failure = new ParseFailure($"A constant may not be followed by a '{Char(0)}' character.", Caret, Caret);
      return false;
    }
    /// <summary>
    /// Stores whether the indicator was a power of ten, then picks the walker by the first exponent
    /// character; the caret is already past the indicator.
    /// </summary>
    private bool NumberExponent(NumberData data, bool scientific)
    {
      if (!data.AllowExponent)
      {
        data.Failure = new ParseFailure("Exponents are not allowed in this context.", Caret, Caret);
        return false;
      }
      data.IsScientific = scientific;

      var c = Char();

      if (IsSign(c) || IsDigit(c))
        return NumberRegularExponent(data);

      if (IsSignSuper(c) || IsDigitSuper(c))
        return NumberSuperExponent(data);

      data.Failure = new ParseFailure("Exponents must start with a sign or a digit.", Caret, Caret);
      return false;
    }
    private bool NumberRegularExponent(NumberData data)
    {
      int start = Caret;
      // The regular walker allows a sign and a decimal part here, so "2^-0.5" gives about 0.707.
      foreach (char c in WalkRegularDigits())
        data.AddGlyph(c);

      if (!data.GlyphsToExponent())
      {
        data.Failure = new ParseFailure("Invalid exponent for number.", start, Caret - 1);
        return false;
      }
      if (IsBreak())
        return true;

      data.Failure = new ParseFailure($"The '{Char()}' character is not part of number exponent notation.", Caret, Caret);
      return false;
    }
    /// <summary>
    /// Superscript exponents are whole numbers, as their walker accepts no decimal point.
    /// </summary>
    private bool NumberSuperExponent(NumberData data)
    {
      int start = Caret;
      foreach (char c in WalkSuperDigits())
        data.AddGlyph(c);

      if (!data.GlyphsToExponent())
      {
        data.Failure = new ParseFailure("Invalid exponent for number.", start, Caret - 1);
        return false;
      }
      if (IsBreak())
        return true;

      data.Failure = new ParseFailure($"The '{Char()}' character is not part of number exponent notation.", Caret, Caret);
      return false;
    }

    /// <summary>
    /// Try to interpret the text as presenting a number.
    /// Numbers are numeric values with the following structure:
    /// sign? integral-part fractional-part? exponent-part? break
    /// where sign is an optional sign, integral-part is a sequence of
    /// at least one digit, fractional-part is a decimal dot followed
    /// by one or more digits, and exponent-part is either a
    /// scientific notation or an exponent. Fractional
    /// numbers may also appear without integral part. Also,
    /// there exist specific characters that represent fractions, like
    /// '½', and constants like pi.
    /// </summary>
    /// <param name="number">Will receive the resulting floating-point number.</param>
    public bool Consume(out double number)
    {
      return Consume(out number, out var _);
    }
    /// <summary>
    /// Try to interpret the text as presenting a number.
    /// Numbers are numeric values with the following structure:
    /// sign? integral-part fractional-part? exponent-part? break
    /// where sign is an optional sign, integral-part is a sequence of
    /// at least one digit, fractional-part is a decimal dot followed
    /// by one or more digits, and exponent-part is either a
    /// scientific notation or an exponent. Fractional
    /// numbers may also appear without integral part. Also,
    /// there exist specific characters that represent fractions, like
    /// '½', and constants like pi.
    /// </summary>
    /// <param name="number">Will receive the resulting floating-point number.</param>
    /// <param name="failure">Will receive failure information if conversion fails.</param>
    /// <param name="allowExponent">False if exponents are not allowed with numbers.</param>
    /// <param name="allowFactorial">False if factorials are not allowed with numbers.</param>
    /// <param name="allowFractions">True if fractions are allowed.</param>
    /// <param name="allowConstants">True if constants like pi are allowed.</param>
    public bool Consume(out double number, out ParseFailure failure, bool allowExponent = true, bool allowFactorial = true, bool allowFractions = true, bool allowConstants = true)
    {
      number = 0;
      // The origin is taken before whitespace is skipped, so Revert restores the caller's exact
      // position.
      int originalCaret = SkipWhiteSpace();

      bool Revert()
      {
        Caret = originalCaret;
        return false;
      }

      if (After)
      {
        failure = new ParseFailure("Number cannot appear at the end of a text.", Caret, Caret);
        return Revert();
      }

      int start = Caret;
      // Imaginary values are disallowed because ToNumber throws for them; NumberConstant therefore
      // fails on 'i' with a ParseFailure instead.
      var data = new NumberData(start, allowFractions, allowConstants, allowExponent, allowFactorial, allowImaginary: false);
      BeginNumber(data);

      if (data.Failure != null)
      {
        failure = data.Failure;
        return Revert();
      }
      // ToNumber fails only when neither mantissa was set, and in that case it sets its own
      // Failure.
      if (!data.ToNumber(out number))
      {
        failure = data.Failure ?? new ParseFailure($"The notation does not represent a valid number.", start, Caret);
        return Revert();
      }

      failure = null;
      return true;
    }
    #endregion
  }
}
