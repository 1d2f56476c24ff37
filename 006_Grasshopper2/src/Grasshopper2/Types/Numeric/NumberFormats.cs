/*
 * Turns numbers into display strings under an immutable set of options, and writes and reads those
 * options through IWriter and IReader. Format(double) wraps the value in a NumericIntent and tries
 * a fixed chain of producers in order: non-finite, near zero, scientific, integers and fractions,
 * constant multiples and sine or cosine angles, then integral roots. The first non-null result is
 * returned, and plain decimal text is the fallback. NumericIntent caches its fraction and root
 * analysis in its own fields; being a struct, each producer gets its own copy, so the cache lasts
 * only within that copy. Options change only through Modify, which builds a new instance that the
 * constructor validates again.
 */
using System;
using System.Numerics;
using System.Globalization;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Extensions;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Numeric
{
  /// <summary>
  /// A number format defines how a number will be represented as a string of characters.
  /// </summary>
  public sealed class NumberFormat : IStorable
  {
    #region io keys
    /// <summary>
    /// Keys shared by Store and the reader constructor, so each setting is read back under the key
    /// it was written with; changing a key string stops existing stored data from loading that
    /// setting.
    /// </summary>
    private const string IoSpecialCaseIntegersKey = "DetectIntegers";
    private const string IoSpecialCaseRationalsKey = "DetectRationals";
    private const string IoSpecialCaseIntegralPiKey = "DetectIntegralConstants";
    private const string IoSpecialCaseRationalPiKey = "DetectRationalConstants";
    private const string IoSpecialCaseIntegralRootKey = "DetectIntegralRoots";
    private const string IoMinimumDecimalsKey = "MinimumDecimals";
    private const string IoMaximumDecimalsKey = "MaximumDecimals";
    private const string IoRoundLastDecimalKey = "RoundLastDecimal";
    private const string IoMantissaMinimumDecimalsKey = "EMinimumDecimals";
    private const string IoMantissaMaximumDecimalsKey = "EMaximumDecimals";
    private const string IoScientificNotationUpperThresholdKey = "EUpperThreshold";
    private const string IoScientificNotationLowerThresholdKey = "ELowerThreshold";
    private const string IoScientificNotationSuperscript = "ESuperscript";
    #endregion

    #region minimal format
    /// <summary>
    /// Get the minimal default number format for Grasshopper2.
    /// </summary>
    public static NumberFormat Minimal { get; } = new NumberFormat
    (
      specialCaseIntegers: false, specialCaseRationals: false,
      specialCaseIntegralConstants: false, specialCaseRationalConstants: false, specialCaseIntegralRoots: false,
      minimumDecimals: 1, maximumDecimals: 6, roundLastDecimal: true,
      mantissaMinimumDecimals: 1, mantissaMaximumDecimals: 6,
      eNotationLowerLimit: -4, eNotationUpperLimit: 6, eNotationSuperscript: true
    );

    /// <summary>
    /// Get a honest number format for Grasshopper2. Honest formats faithfully represent the computed value.
    /// </summary>
    public static NumberFormat Honest { get; } = new NumberFormat
    (
      specialCaseIntegers: false, specialCaseRationals: false,
      specialCaseIntegralConstants: false, specialCaseRationalConstants: false, specialCaseIntegralRoots: false,
      minimumDecimals: 1, maximumDecimals: 6, roundLastDecimal: false,
      mantissaMinimumDecimals: 1, mantissaMaximumDecimals: 6,
      eNotationLowerLimit: -4, eNotationUpperLimit: 6, eNotationSuperscript: true
    );

    /// <summary>
    /// Get a intent number format for Grasshopper2. Intent formats try to display when values are intended as exact values.
    /// </summary>
    public static NumberFormat Intent { get; } = new NumberFormat
    (
      specialCaseIntegers: true, specialCaseRationals: true,
      specialCaseIntegralConstants: true, specialCaseRationalConstants: true, specialCaseIntegralRoots: true,
      minimumDecimals: 1, maximumDecimals: 6, roundLastDecimal: false,
      mantissaMinimumDecimals: 1, mantissaMaximumDecimals: 6,
      eNotationLowerLimit: -4, eNotationUpperLimit: 6, eNotationSuperscript: true
    );
    #endregion

    /// <summary>
    /// Symbol and value pairs tried in this order by Format when SpecialCaseIntegralConstants is
    /// set; the first entry that matches supplies the text.
    /// </summary>
    private static readonly (string, double)[] _constants =
    {
      ("π", Math.PI),
      ("π²", Math.PI * Math.PI),
      ("e", Math.E),
      ("φ", 1.618033988749895),
      ("√2", 1.4142135623730951),
      ("√3", 1.7320508075688772),
      ("√5", 2.23606797749979),
      ("ln(2)", Math.Log(2.0)),
    };

    /// <summary>
    /// Assigns every option and then validates, so an out-of-range combination throws
    /// ArgumentException instead of producing an instance. The lower limit comes before the upper
    /// limit here, while Modify lists them the other way round, so named arguments avoid mixing
    /// them up.
    /// </summary>
    public NumberFormat
    (
      bool specialCaseIntegers, bool specialCaseRationals,
      bool specialCaseIntegralConstants, bool specialCaseRationalConstants, bool specialCaseIntegralRoots,
      int minimumDecimals, int maximumDecimals, bool roundLastDecimal,
      int mantissaMinimumDecimals, int mantissaMaximumDecimals,
      int eNotationLowerLimit, int eNotationUpperLimit, bool eNotationSuperscript
    )
    {
      this.SpecialCaseIntegers = specialCaseIntegers;
      this.SpecialCaseRationals = specialCaseRationals;
      this.SpecialCaseIntegralConstants = specialCaseIntegralConstants;
      this.SpecialCaseRationalConstants = specialCaseRationalConstants;
      this.SpecialCaseIntegralRoots = specialCaseIntegralRoots;
      this.MinimumDecimals = minimumDecimals;
      this.MaximumDecimals = maximumDecimals;
      this.RoundLastDecimal = roundLastDecimal;
      this.MantissaMinimumDecimals = mantissaMinimumDecimals;
      this.MantissaMaximumDecimals = mantissaMaximumDecimals;
      this.ScientificNotationLowerThreshold = eNotationLowerLimit;
      this.ScientificNotationUpperThreshold = eNotationUpperLimit;
      this.ScientificNotationSuperscript = eNotationSuperscript;
      ValidateFormat();
    }

    /// <summary>
    /// Allowed ranges: decimals 0 to 16 with maximum at least minimum, mantissa decimals 0 to 10
    /// with the same ordering, upper threshold 0 to 100 and lower threshold -100 to 0. Both
    /// constructors call this after assigning, so the thresholds also keep their expected signs.
    /// </summary>
    private void ValidateFormat()
    {
      if (MinimumDecimals < 0) throw new ArgumentException("Minimum decimal count may not be negative.");
      if (MinimumDecimals > 16) throw new ArgumentException("Minimum decimal count may not be larger than sixteen.");
      if (MaximumDecimals < MinimumDecimals) throw new ArgumentException("Maximum decimal count may not be smaller than the minimum decimal count.");
      if (MaximumDecimals > 16) throw new ArgumentException("Maximum decimal count may not be larger than sixteen.");
      if (MantissaMinimumDecimals < 0) throw new ArgumentException("Minimum mantissa decimal count may not be negative.");
      if (MantissaMinimumDecimals > 10) throw new ArgumentException("Minimum mantissa decimal count may not be larger than ten.");
      if (MantissaMaximumDecimals < MantissaMinimumDecimals) throw new ArgumentException("Maximum mantissa decimal count may not be smaller than the minimum mantissa decimal count.");
      if (MantissaMaximumDecimals > 10) throw new ArgumentException("Maximum mantissa decimal count may not be larger than ten.");
      if (ScientificNotationUpperThreshold < 0) throw new ArgumentException("Scientific notation upper threshold may not be negative.");
      if (ScientificNotationUpperThreshold > 100) throw new ArgumentException("Scientific notation upper threshold may not be larger than 100.");
      if (ScientificNotationLowerThreshold > 0) throw new ArgumentException("Scientific notation lower threshold may not be positive.");
      if (ScientificNotationLowerThreshold < -100) throw new ArgumentException("Scientific notation lower threshold may not be less than -100.");
    }

    public bool SpecialCaseIntegers { get; }
    public bool SpecialCaseRationals { get; }
    public bool SpecialCaseIntegralRoots { get; }
    public bool SpecialCaseIntegralConstants { get; }
    public bool SpecialCaseRationalConstants { get; }

    public int MinimumDecimals { get; }
    public int MaximumDecimals { get; }
    public bool RoundLastDecimal { get; }

    public int MantissaMinimumDecimals { get; }
    public int MantissaMaximumDecimals { get; }

    /// <summary>
    /// Exponents of ten used by FormatScientific, not digit counts; upper 6 and lower -4 mean 10^6
    /// and 10^-4.
    /// </summary>
    public int ScientificNotationUpperThreshold { get; }
    public int ScientificNotationLowerThreshold { get; }
    public bool ScientificNotationSuperscript { get; }

    /// <summary>
    /// .NET custom pattern where '0' forces a digit and '#' shows one only when non-zero; minimum 1
    /// and maximum 6 give "0.0#####", so 12.5 prints "12.5" and 1.23456789 prints "1.234568".
    /// </summary>
    public string DecimalFormat => "0."
      + new string('0', MinimumDecimals)
      + new string('#', MaximumDecimals - MinimumDecimals);

    /// <summary>
    /// Same idea for the mantissa with an exponent suffix; mantissa 1 to 6 gives "0.0#####e+0".
    /// </summary>
    public string ScientificFormat => "0."
      + new string('0', MantissaMinimumDecimals)
      + new string('#', MantissaMaximumDecimals - MantissaMinimumDecimals)
      + "e+0";

    public string Format(int value) => Format(new BigInteger(value));

    public string Format(long value) => Format(new BigInteger(value));

    /// <summary>
    /// The invariant culture keeps the output free of culture-specific signs or separators,
    /// whatever the machine's locale.
    /// </summary>
    public string Format(BigInteger value) => value.ToString(NumberFormatInfo.InvariantInfo);

    /// <summary>
    /// Convert any <see cref="double">value</see> to a meaningful <see cref="string">string representation</see>.
    /// </summary>
    public string Format(double value)
    {
      // The chain order decides the result. Scientific comes before rationals, so with upper
      // threshold 6 the integer 12345678 prints in E notation even when integers are
      // special-cased. Near zero comes before scientific, so 1e-70 gives the near-zero text and
      // not an exponent.
      var intent = new NumericIntent(value);

      //Special case NaN and friends.
      var nan = FormatNonNumber(intent);
      if (nan is not null) return nan;

      //Special case very small numbers.
      var nnear0 = FormatNearZero(intent);
      if (nnear0 is not null) return nnear0;

      //Special case very large or very small values.
      var sci = FormatScientific(intent);
      if (sci is not null) return sci;

      //Special case rational numbers, including integers.
      var frac = FormatRationals(intent);
      if (frac is not null) return frac;

      //Special case irrational integral multiples of π, π², e, φ, √2,3,5, etc.
      if (SpecialCaseIntegralConstants)
      {
        // Each constant is tried in table order until one produces text; sine and cosine are tried
        // only after every constant has failed.
        foreach (var (s, v) in _constants)
        {
          var scr = FormatMultiplesOfAConstant(intent, v, s);
          if (scr is not null) return scr;
        }

        //Special case numbers between -1 and +1 are angle sines.
        if (intent.Number > -1 && intent.Number < 1)
        {
          //Sin function.
          var sn = (180.0 / Math.PI) * Maths.Asin(intent.Number);
          // Converts the arcsine to degrees and rounds it. For about 0.342, sn is about 20.0 and
          // snrnded is 20; if sn lies within 32 by NumbersBetween of 20, the result is "sin(20°)".
          // Rejecting 0 stops tiny values from becoming sin(0°).
          var snrnded = (int)Math.Round(sn);
          if (snrnded != 0 && sn.NumbersBetween(snrnded) < 32) return $"sin({snrnded}°)";

          //Cos function.
          var cn = (180.0 / Math.PI) * Maths.Acos(intent.Number);
          // Cosine is tried only when the sine form did not match; the same rounding and 32-step
          // tolerance apply to the arccosine in degrees.
          var cnrnded = (int)Math.Round(cn);
          if (cnrnded != 0 && cn.NumbersBetween(cnrnded) < 32) return $"cos({cnrnded}°)";
        }
      }

      //Special case numbers like √10 to ⁴√512
      var roots = FormatIntegralRoots(intent);
      if (roots is not null) return roots;

      // Reached when every special case declined, or when the flags turned them all off.
      return FormatNatural(value);
    }

    /// <summary>
    /// Format a pattern in which one or more numbers can be inserted.
    /// </summary>
    /// <param name="pattern">A composite pattern to use in <see cref="string.Format(string, object[])"/> method.</param>
    /// <param name="numbers">A list of numbers to format.</param>
    /// <returns>A formatted string conforming to pattern.</returns>
    public string Format(string pattern, params double[] numbers)
    {
      // Each number is formatted on its own with this format, and the strings fill the pattern's
      // placeholders by index.
      var formatted = numbers.Convert(x => Format(x));
      return string.Format(pattern, formatted);
    }

    /// <summary>
    /// Progressively format a pattern in which one or more numbers can be inserted, while the number sof decimals is reduced within a maximum width.
    /// </summary>
    /// <param name="pattern">A composite pattern to use in <see cref="string.Format(string, object[])"/> method.</param>
    /// <param name="font">A font used for measurement.</param>
    /// <param name="maximum">A maximum width within which the string should fit.</param>
    /// <param name="numbers">A list of numbers to format.</param>
    /// <returns>A formatted string conforming to pattern.</returns>
    public string Format(string pattern, Font font, float maximum, params double[] numbers)
    {
      // Each pass formats, measures with the given font and returns as soon as the width fits.
      // Otherwise it retries with one fewer maximum decimal and clamps the minimum so that
      // Modify's max ≥ min check passes. From min 4, max 6 the steps are (4,5), (4,4) and then
      // (3,3). Only decimal digits shrink, so scientific or special-case text may never fit. The
      // loop still ends because the maximum falls on each pass, and once a measured attempt at one
      // decimal or fewer is still too wide, that string is returned as is.
      var format = this;
      while (true)
      {
        var formatted = numbers.Convert(x => format.Format(x));
        var str = string.Format(pattern, formatted);
        var sz = font.MeasureString(str);

        if (sz.Width <= maximum) return str;

        var decs = format.MaximumDecimals;
        if (decs <= 1) return str;

        format = format.Modify(maximumDecimals: decs - 1, minimumDecimals: Math.Min(format.MinimumDecimals, decs - 1));
      }
    }

    #region producers
    /// <summary>
    /// With rounding on, .NET rounds to DecimalFormat; otherwise the FormatHonest extension
    /// receives the same minimum and maximum counts.
    /// </summary>
    private string FormatNatural(double x)
    {
      if (RoundLastDecimal) return x.ToString(DecimalFormat, NumberFormatInfo.InvariantInfo);
      else return x.FormatHonest(MinimumDecimals, MaximumDecimals);
    }

    /// <summary>
    /// Null means the value is finite and the next producer should run; NaN, +∞ and -∞ each get
    /// fixed text.
    /// </summary>
    private string FormatNonNumber(NumericIntent value)
    {
      if (value.IsFinite) return null;
      if (!value.IsValid) return "NaN";
      if (value.IsPositive) return "+∞";
      if (value.IsNegative) return "-∞";
      return null;
    }

    /// <summary>
    /// Applies below 1e-64 in magnitude. With integers special-cased, the result is simply "0".
    /// Exact zero, including negative zero because Equals compares by value, gives "0." plus
    /// MinimumDecimals zeros, such as "0.0". Any other tiny value keeps its sign and shows
    /// MaximumDecimals-1 zeros plus an ellipsis: with maximum 6, -1e-70 prints "-0.00000…".
    /// </summary>
    private string FormatNearZero(NumericIntent value)
    {
      if (!value.IsNearZero) return null;
      if (SpecialCaseIntegers) return "0";
      if (value.Number.Equals(0)) return "0." + new string('0', MinimumDecimals);

      var sign = string.Empty;
      if (value.Number < 0) sign = "-";
      return sign + "0." + new string('0', MaximumDecimals - 1) + "…";
    }


    /// <summary>
    /// Zero is excluded first because it is below 10^lower and would otherwise be flagged. The
    /// tests are strict: with thresholds 6 and -4, 1000000 stays decimal, 1000001 and 0.00005 go to
    /// E notation, and 0.0001 stays decimal.
    /// </summary>
    private string FormatScientific(NumericIntent value)
    {
      if (value.Number.Equals(0)) return null;

      var tenUp = Math.Pow(10, ScientificNotationUpperThreshold);
      var tenLo = Math.Pow(10, ScientificNotationLowerThreshold);

      var needsUpper = value.Number > tenUp || value.Number < -tenUp;
      var needsLower = value.Number < tenLo && value.Number > -tenLo;

      if (needsUpper || needsLower) return value.Number.FormatScientific(MantissaMinimumDecimals, MantissaMaximumDecimals, ScientificNotationSuperscript);

      return null;
    }

    /// <summary>
    /// Integers need only SpecialCaseIntegers, but fractions need both flags. An integer prints
    /// through the BigInteger overload as plain invariant digits.
    /// </summary>
    private string FormatRationals(NumericIntent value)
    {
      if (!SpecialCaseIntegers) return null;

      if (value.IsInteger) return Format((long)Math.Round(value.Number));

      if (!SpecialCaseRationals) return null;

      if (value.IsFraction) return value.AsFraction.ToString(true, true);

      // For values between 0 and 1 that did not rationalise directly, the complement 1-x is tried,
      // and a match prints as "1-" followed by that fraction.
      if (value.Number > 0 && value.Number < 1)
      {
        var cmpl = new NumericIntent(1 - value.Number);
        if (cmpl.IsFraction) return "1-" + cmpl.AsFraction.ToString(true, true);
      }

      return null;
    }

    /// <summary>
    /// An integer multiple wins over a rational one: a value coinciding with 2π gives "2π", and a
    /// multiple of exactly 1 prints the bare symbol. Rational multiples require the second flag,
    /// and the 1-x complement form is tried last for values between 0 and 1.
    /// </summary>
    private string FormatMultiplesOfAConstant(NumericIntent value, double constant, string symbol)
    {
      if (!SpecialCaseIntegralConstants) return null;

      if (value.IsIntegerMultipleOfConstant(constant, out var integralMultiple))
      {
        if (integralMultiple == 1) return symbol;
        return integralMultiple.ToString() + symbol;
      }

      if (!SpecialCaseRationalConstants) return null;

      if (value.IsRationalMultipleOfConstant(constant, out var rationalMultiple))
      {
        return rationalMultiple.ToString(true, true) + symbol;
      }

      if (value.Number > 0 && value.Number < 1)
      {
        var cmpl = new NumericIntent(1 - value.Number);
        if (cmpl.IsRationalMultipleOfConstant(constant, out var rtnlmltpl))
        {
          return "1-" + rtnlmltpl.ToString(true, true) + symbol;
        }
      }

      return null;
    }

    /// <summary>
    /// Maps the order found by AsIntegralRoot to a radical prefix; order 0 means no root was found,
    /// so null is returned.
    /// </summary>
    private string FormatIntegralRoots(NumericIntent value)
    {
      if (!SpecialCaseIntegralRoots) return null;

      var (b, p) = value.AsIntegralRoot;

      return p switch
      {
        2 => "√" + b.ToString(),
        3 => "³√" + b.ToString(),
        4 => "⁴√" + b.ToString(),
        _ => null,
      };
    }
    #endregion

    /// <summary>
    /// Every null argument keeps this instance's current value. The result is a new instance that
    /// the constructor validates, so lowering maximumDecimals below MinimumDecimals throws unless
    /// the minimum is lowered in the same call.
    /// </summary>
    public NumberFormat Modify
    (
      bool? specialCaseIntegers = default,
      bool? specialCaseRationals = default,
      bool? specialCaseIntegralConstants = default,
      bool? specialCaseRationalConstants = default,
      bool? specialCaseIntegralRoots = default,

      int? minimumDecimals = default,
      int? maximumDecimals = default,
      bool? roundLastDecimal = default,

      int? mantissaMinimumDecimals = default,
      int? mantissaMaximumDecimals = default,

      int? eNotationUpperLimit = default,
      int? eNotationLowerLimit = default,
      bool? eNotationSuperscript = default
    )
    {
      specialCaseIntegers ??= SpecialCaseIntegers;
      specialCaseRationals ??= SpecialCaseRationals;
      specialCaseIntegralConstants ??= SpecialCaseIntegralConstants;
      specialCaseRationalConstants ??= SpecialCaseRationalConstants;
      specialCaseIntegralRoots ??= SpecialCaseIntegralRoots;

      minimumDecimals ??= MinimumDecimals;
      maximumDecimals ??= MaximumDecimals;
      roundLastDecimal ??= RoundLastDecimal;

      mantissaMinimumDecimals ??= MantissaMinimumDecimals;
      mantissaMaximumDecimals ??= MantissaMaximumDecimals;

      eNotationLowerLimit ??= ScientificNotationLowerThreshold;
      eNotationUpperLimit ??= ScientificNotationUpperThreshold;
      eNotationSuperscript ??= ScientificNotationSuperscript;

      return new NumberFormat
      (
        specialCaseIntegers.Value, specialCaseRationals.Value,
        specialCaseIntegralConstants.Value, specialCaseRationalConstants.Value, specialCaseIntegralRoots.Value,

        minimumDecimals.Value, maximumDecimals.Value, roundLastDecimal.Value,

        mantissaMinimumDecimals.Value, mantissaMaximumDecimals.Value,
        eNotationLowerLimit.Value, eNotationUpperLimit.Value, eNotationSuperscript.Value
      );
    }

    /// <summary>
    /// Returns this same instance when rounding is already on, which is possible because instances
    /// cannot change after construction.
    /// </summary>
    public NumberFormat WithRounding()
    {
      if (RoundLastDecimal) return this;
      return Modify(roundLastDecimal: true);
    }

    /// <summary>
    /// Mirror of WithRounding: when rounding is already off, the same instance is returned and no
    /// new object is built.
    /// </summary>
    public NumberFormat WithoutRounding()
    {
      if (!RoundLastDecimal) return this;
      return Modify(roundLastDecimal: false);
    }

    #region de/serialization
    /// <summary>
    /// Reads the same keys that Store writes. RoundLastDecimal is read only when its key is present
    /// and otherwise stays false, so stored data without it loads as a non-rounding format.
    /// Validation at the end rejects out-of-range stored values with ArgumentException.
    /// </summary>
    private NumberFormat(IReader reader)
    {
      SpecialCaseIntegers = reader.Boolean(IoSpecialCaseIntegersKey);
      SpecialCaseRationals = reader.Boolean(IoSpecialCaseRationalsKey);
      SpecialCaseIntegralConstants = reader.Boolean(IoSpecialCaseIntegralPiKey);
      SpecialCaseRationalConstants = reader.Boolean(IoSpecialCaseRationalPiKey);
      SpecialCaseIntegralRoots = reader.Boolean(IoSpecialCaseIntegralRootKey);

      MinimumDecimals = reader.Integer32(IoMinimumDecimalsKey);
      MaximumDecimals = reader.Integer32(IoMaximumDecimalsKey);
      if (reader.HasItem(IoRoundLastDecimalKey)) RoundLastDecimal = reader.Boolean(IoRoundLastDecimalKey);

      MantissaMinimumDecimals = reader.Integer32(IoMantissaMinimumDecimalsKey);
      MantissaMaximumDecimals = reader.Integer32(IoMantissaMaximumDecimalsKey);
      ScientificNotationUpperThreshold = reader.Integer32(IoScientificNotationUpperThresholdKey);
      ScientificNotationLowerThreshold = reader.Integer32(IoScientificNotationLowerThresholdKey);
      ScientificNotationSuperscript = reader.Boolean(IoScientificNotationSuperscript);

      ValidateFormat();
    }

    /// <summary>
    /// Writes all thirteen options under the keys the reader constructor expects.
    /// </summary>
    public void Store(IWriter writer)
    {
      writer.Boolean(IoSpecialCaseIntegersKey, SpecialCaseIntegers);
      writer.Boolean(IoSpecialCaseRationalsKey, SpecialCaseRationals);
      writer.Boolean(IoSpecialCaseIntegralPiKey, SpecialCaseIntegralConstants);
      writer.Boolean(IoSpecialCaseRationalPiKey, SpecialCaseRationalConstants);
      writer.Boolean(IoSpecialCaseIntegralRootKey, SpecialCaseIntegralRoots);

      writer.Integer32(IoMinimumDecimalsKey, MinimumDecimals);
      writer.Integer32(IoMaximumDecimalsKey, MaximumDecimals);
      writer.Boolean(IoRoundLastDecimalKey, RoundLastDecimal);

      writer.Integer32(IoMantissaMinimumDecimalsKey, MantissaMinimumDecimals);
      writer.Integer32(IoMantissaMaximumDecimalsKey, MantissaMaximumDecimals);
      writer.Integer32(IoScientificNotationUpperThresholdKey, ScientificNotationUpperThreshold);
      writer.Integer32(IoScientificNotationLowerThresholdKey, ScientificNotationLowerThreshold);
      writer.Boolean(IoScientificNotationSuperscript, ScientificNotationSuperscript);
    }
    #endregion
  }

  /// <summary>
  /// Lazily classifies a single double. AsFraction and AsIntegralRoot store their results in the
  /// struct's own fields, so the cache survives only while the same variable is used; a copy or a
  /// readonly holder starts its analysis again.
  /// </summary>
  public struct NumericIntent
  {
    private readonly double _number;
    /// <summary>
    /// Known flags mark that the matching analysis has run, so a cached "no result" is not
    /// recomputed.
    /// </summary>
    private bool _fracKnown;
    private Fraction _fraction;
    private bool _rootKnown;
    private long _rootBase;
    private byte _rootOrder;

    public NumericIntent(double number)
    {
      this._number = number;
      this._fracKnown = false;
      this._rootKnown = false;
      this._fraction = Fraction.Unset;
      this._rootBase = 0;
      this._rootOrder = 0;
    }

    public readonly double Number => _number;

    public bool IsValid => !double.IsNaN(Number);
    public bool IsFinite => IsValid && !double.IsInfinity(Number);
    public bool IsPositive => Number > 0;
    public bool IsNegative => Number < 0;
    /// <summary>
    /// Matches FormatNearZero's cut-off; anything below 1e-64 in magnitude counts as zero.
    /// </summary>
    public bool IsNearZero => Math.Abs(Number) < 1e-64;
    public bool IsInteger
    {
      get
      {
        if (!IsFinite) return false;
        // Beyond ±4503599627370496 the value counts as an integer at once, with no call to
        // IsInteger64; for example, 1e16 returns true.
        if (Number < -4503599627370496 || Number > 4503599627370496) return true;

        return Number.IsInteger64();
      }
    }
    public bool IsNearInteger
    {
      get
      {
        if (!IsFinite) return false;
        // Below 1e-72 in magnitude the value counts as an integer; otherwise it must lie within 64
        // of its rounded value by NumbersBetween.
        if (Math.Abs(Number) < 1e-72) return true;
        return AreCoincident(Number, Math.Round(Number));
      }
    }
    /// <summary>
    /// Reading this runs and caches the fraction analysis on this copy.
    /// </summary>
    public bool IsFraction => !AsFraction.IsUndefined;
    public bool IsIntegralRoot => AsIntegralRoot.Item1 != 0;

    /// <summary>
    /// The known flag is set before computing, so the early returns also mark the result as cached.
    /// Fraction.Rationalise receives the value and the integers 0 to 20 and 100. A defined result
    /// is kept only if converting it back to double lands within 64 of Number; otherwise it becomes
    /// Unset.
    /// </summary>
    public Fraction AsFraction
    {
      get
      {
        if (!_fracKnown)
        {
          _fracKnown = true;

          if (!IsFinite) return _fraction;
          _fraction = Fraction.Rationalise(Number, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 100);

          if (_fraction.IsUndefined) return _fraction;
          if (!AreCoincident(_fraction.ToDouble(), Number)) _fraction = Fraction.Unset;
        }

        return _fraction;
      }
    }

    /// <summary>
    /// Values within 1e-5 of an integer return (0, 0) without caching. Squares are tried before
    /// cubes and cubes before fourth powers, so √2 prints as "√2" rather than "⁴√4". Each check
    /// rounds the power and needs coincidence within 64. For example, √10 squares to about 10,
    /// giving (10, 2); ∛2 squares to a non-integer but cubes to 2, giving (2, 3).
    /// </summary>
    public (long b, byte p) AsIntegralRoot
    {
      get
      {
        if (_rootKnown) return (_rootBase, _rootOrder);

        if (Math.Abs(Math.Round(Number) - Number) < 1e-5)
        {
          return (0, 0);
        }

        if (!IsFinite)
        {
          _rootKnown = true;
          return (0, 0);
        }

        if (Number != 2.0 && Number != 3.0 && Number < 10_000)
        {
          var sqr = Number * Number;
          var nsqrd = Math.Round(sqr);

          if (AreCoincident(sqr, nsqrd))
          {
            _rootBase = (long)nsqrd;
            _rootOrder = 2;
            _rootKnown = true;
            return (_rootBase, _rootOrder);
          }
        }

        if (Number > -1000 && Number < 1000)
        {
          var cub = Number * Number * Number;
          var ncub = Math.Round(cub);
          if (AreCoincident(cub, ncub))
          {
            _rootBase = (long)ncub;
            _rootOrder = 3;
            _rootKnown = true;
            return (_rootBase, _rootOrder);
          }
        }

        if (Number < 100)
        {
          var fth = Number * Number * Number * Number;
          var nfth = Math.Round(fth);

          if (AreCoincident(fth, nfth))
          {
            _rootBase = (long)nfth;
            _rootOrder = 4;
            _rootKnown = true;
            return (_rootBase, _rootOrder);
          }
        }

        _rootKnown = true;
        return (0, 0);
      }
    }

    /// <summary>
    /// The default tolerance is 64 by NumbersBetween. The int.MaxValue guard lets distances too
    /// large for an int count as not coincident before the cast.
    /// </summary>
    private static bool AreCoincident(double a, double b) => AreCoincident(a, b, 64);
    private static bool AreCoincident(double a, double b, int threshold)
    {
      var diff = a.NumbersBetween(b);
      if (diff > int.MaxValue) return false;
      return (int)diff <= threshold;
    }

    /// <summary>
    /// The multiple is always set to the rounded quotient, even when the result is false. For
    /// example, 2π divided by π gives 2, which coincides with its rounding, so the result is true
    /// with multiple 2.
    /// </summary>
    public bool IsIntegerMultipleOfConstant(double constant, out int multiple)
    {
      var quo = Number / constant;
      var rnd = Math.Round(quo);
      multiple = (int)rnd;
      return AreCoincident(quo, Math.Round(quo));
    }

    /// <summary>
    /// The integer list here is shorter than in AsFraction, with no 11 or 13 to 20. Any defined
    /// Fraction counts as a match, with no separate 64-step check back against the quotient.
    /// </summary>
    public bool IsRationalMultipleOfConstant(double constant, out Fraction multiple)
    {
      var quo = Number / constant;
      multiple = Fraction.Rationalise(quo, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 12, 100);
      return !multiple.IsUndefined;
    }
  }
}
