/*
 * Holds an immutable dash pattern of up to four dash and gap pairs, built from numbers, number
 * arrays, text or another pattern. The factory methods return shared preset instances for solid,
 * short, medium and long when the input matches them, and otherwise construct a new pattern. The
 * constructor clamps each length and derives Count from the first zero argument, and both the
 * indexer and ToArray expose only the first Count values. ToArray turns the pattern into a scaled
 * float array and keeps the last result for reuse.
 */
using Grasshopper2.Extensions;

namespace Grasshopper2.Display;

/// <summary>
/// Represents a dash pattern in a DisplayPen. Allows this dash pattern to be
/// expressed as a 4-deep 2-level tuple, which allows us to implement value semantics,
/// as well as be as fast as possible in the creation of its corresponding float[] pattern format.
/// </summary>
public sealed class Dash8 {
  readonly float _dash1;
  readonly float _gap1;
  readonly float _dash2;
  readonly float _gap2;
  readonly float _dash3;
  readonly float _gap3;
  readonly float _dash4;
  readonly float _gap4;
  float[] _array;

  /// <summary>
  /// Zero or negative sizes give the solid preset, and a size equal to a preset's first dash
  /// returns that preset, so 3 yields Short. Any other size n gives an equal dash and gap of n.
  /// </summary>
  internal static Dash8 FromSize(float number) {
    if (number <= 0) {
      return _solid;
    } else if (number == _short[0]) {
      return _short;
    } else if (number == _medium[0]) {
      return _medium;
    } else if (number == _long[0]) {
      return _long;
    }

    return new Dash8(number, number);
  }

  /// <summary>
  /// Arrays longer than eight values use only the first eight. A two-value array matches a preset
  /// only when both values equal its dash length, so [6, 6] yields Medium but [6, 3] a new pattern.
  /// </summary>
  internal static Dash8 FromSizes(float[] numbers) {
    switch (numbers.Length) {
      case 0: {
          return _solid;
        }
      case 1: {
          return FromSize(numbers[0]);
        }
      case 2: {
          if (numbers[0] == numbers[1] && numbers[0] == _short[0]) {
            return _short;
          } else if (numbers[0] == numbers[1] && numbers[0] == _medium[0]) {
            return _medium;
          } else if (numbers[0] == numbers[1] && numbers[0] == _long[0]) {
            return _long;
          }

          return new Dash8(numbers[0], numbers[1]);
        }
      case 3: {
          return new Dash8(numbers[0], numbers[1], numbers[2]);
        }
      case 4: {
          return new Dash8(numbers[0], numbers[1], numbers[2], numbers[3]);
        }
      case 5: {
          return new Dash8(numbers[0], numbers[1], numbers[2], numbers[3], numbers[4]);
        }
      case 6: {
          return new Dash8(numbers[0], numbers[1], numbers[2], numbers[3], numbers[4], numbers[5]);
        }
      case 7: {
          return new Dash8(numbers[0], numbers[1], numbers[2], numbers[3], numbers[4], numbers[5], numbers[6]);
        }
      default: {
          return new Dash8(numbers[0], numbers[1], numbers[2], numbers[3], numbers[4], numbers[5], numbers[6], numbers[7]);
        }
    }
  }

  /// <summary>
  /// Accepts single numbers, arrays of int, float or double, text and existing patterns, and
  /// doubles are narrowed to float. Anything else fails with a message naming the value's type.
  /// </summary>
  public static bool TryConstruct(object value, out Dash8 pattern, out string failure) {
    if (value == null) {
      pattern = null;
      failure = "Null values cannot be converted into dash patterns.";
      return false;
    } else if (value is int x0) {
      pattern = FromSize(x0);
      failure = null;
      return true;
    } else if (value is float x1) {
      pattern = FromSize(x1);
      failure = null;
      return true;
    } else if (value is double x2) {
      pattern = FromSize((float)x2);
      failure = null;
      return true;
    } else if (value is int[] x3) {
      pattern = FromSizes(x3.Convert(x => (float)x));
      failure = null;
      return true;
    } else if (value is float[] x4) {
      pattern = FromSizes(x4);
      failure = null;
      return true;
    } else if (value is double[] x5) {
      pattern = FromSizes(x5.Convert(x => (float)x));
      failure = null;
      return true;
    } else if (value is string x6) {

      var result = TryParse(x6);
      if (!result.Success) {
        pattern = null;
        failure = result.Error;
      } else {
        pattern = result.Value;
        failure = null;
      }

      return result.Success;
    } else if (value is Dash8 x7) {
      pattern = x7;
      failure = null;
      return true;
    }

    pattern = null;
    failure = '\'' + Types.Naming.Format(value.GetType(), Prose.GrammarNumber.Plural, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower) + "' cannot be converted into dash patterns.";
    return false;
  }

  /// <summary>
  /// Preset names match regardless of case.
  /// </summary>
  public static Parsing.Result<Dash8> TryParse(string notation) {
    switch (notation.ToLowerInvariant()) {
      case "solid": {
          return Parsing.Result<Dash8>.Succeed(_solid, notation);
        }
      case "short": {
          return Parsing.Result<Dash8>.Succeed(_short, notation);
        }
      case "medium": {
          return Parsing.Result<Dash8>.Succeed(_medium, notation);
        }
      case "long": {
          return Parsing.Result<Dash8>.Succeed(_long, notation);
        }
      case "varying": {
          return Parsing.Result<Dash8>.Succeed(_varying, notation);
        }
    }

    // Otherwise the text is split on spaces, commas, hyphens and slashes. Parts that do not parse
    // as invariant-culture floats are skipped and only the first eight numbers are kept, so
    // "4/2/x" gives 4 and 2.
    var parts = notation.Split([' ', ',', '-', '/'], System.StringSplitOptions.RemoveEmptyEntries);
    var numbers = new float[8];

    int count = 0;
    foreach (var part in parts) {
      if (count < numbers.Length && float.TryParse(part, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out float val)) {
        numbers[count++] = val;
      }
    }

    if (count == 0) {
      return Parsing.Result<Dash8>.Fail("Text contains no dash or gap sizes.", notation);
    } else if (count == 1) {
      numbers[count++] = numbers[0];
    }

    return Parsing.Result<Dash8>.Succeed(new Dash8(numbers[0], numbers[1], numbers[2], numbers[3], numbers[4], numbers[5], numbers[6], numbers[7]), notation);
  }

  static readonly Dash8 _solid = new Dash8(0, 0, 0, 0, 0, 0, 0, 0);
  static readonly Dash8 _short = new Dash8(3, 3, 0, 0, 0, 0, 0, 0);
  static readonly Dash8 _medium = new Dash8(6, 6, 0, 0, 0, 0, 0, 0);
  static readonly Dash8 _long = new Dash8(12, 12, 0, 0, 0, 0, 0, 0);
  static readonly Dash8 _varying = new Dash8(12, 3, 3, 3, 0, 0, 0, 0);

  /// <summary>
  /// A default solid dash pattern.
  /// </summary>
  public static Dash8 Solid => _solid;

  /// <summary>
  /// A default short-dashed pattern.
  /// </summary>
  public static Dash8 Short => _short;

  /// <summary>
  /// A default medium-dashed pattern.
  /// </summary>
  public static Dash8 Medium => _medium;

  /// <summary>
  /// A default long-dashed pattern.
  /// </summary>
  public static Dash8 Long => _long;

  /// <summary>
  /// A default varying-dashed pattern.
  /// </summary>
  public static Dash8 Varying => _varying;

  /// <summary>
  /// Count is the position of the first argument exactly equal to zero; the checks run from the
  /// last argument back, so the earliest zero wins. For 12, 3, 0, 5 Count is 2 and the trailing 5
  /// is never exposed, and a zero first dash makes the pattern solid.
  /// </summary>
  public Dash8(float dash1, float gap1, float dash2 = 0, float gap2 = 0, float dash3 = 0, float gap3 = 0, float dash4 = 0, float gap4 = 0) {
    _dash1 = Repair(dash1);
    _gap1 = Repair(gap1);
    _dash2 = Repair(dash2);
    _gap2 = Repair(gap2);
    _dash3 = Repair(dash3);
    _gap3 = Repair(gap3);
    _dash4 = Repair(dash4);
    _gap4 = Repair(gap4);
    Count = 8;

    if (gap4 == 0) {
      Count = 7;
    }

    if (dash4 == 0) {
      Count = 6;
    }

    if (gap3 == 0) {
      Count = 5;
    }

    if (dash3 == 0) {
      Count = 4;
    }

    if (gap2 == 0) {
      Count = 3;
    }

    if (dash2 == 0) {
      Count = 2;
    }

    if (gap1 == 0) {
      Count = 1;
    }

    if (dash1 == 0) {
      Count = 0;
    }

    IsSolid = Count == 0;
  }

  /// <summary>
  /// NaN, infinite and negative values, and any value below 0.0001, are stored as zero.
  /// </summary>
  static float Repair(float value) {
    if (float.IsNaN(value) || float.IsInfinity(value) || value < 0.0001) {
      return 0f;
    }

    return value;
  }

  public int Count { get; }

  /// <summary>
  /// Any index at or beyond Count throws, even when it is below eight.
  /// </summary>
  public float this[int index] {
    get {
      if (index >= Count) {
        throw new System.IndexOutOfRangeException();
      }

      switch (index) {
        case 0: return _dash1;
        case 1: return _gap1;
        case 2: return _dash2;
        case 3: return _gap2;
        case 4: return _dash3;
        case 5: return _gap3;
        case 6: return _dash4;
        case 7: return _gap4;
        default:
          throw new System.IndexOutOfRangeException();
      }
    }
  }

  public bool IsSolid { get; }

  /// <summary>
  /// Solid patterns return null. The last array built is kept and is rebuilt only when it is
  /// missing or its first element differs from the first dash times factor, which is how a change
  /// of factor is detected. Short with factor 2 gives [6, 6], the same array again for factor 2,
  /// and a new [3, 3] for factor 1. Callers receive the kept array itself, not a copy.
  /// </summary>
  public float[] ToArray(float factor) {
    if (IsSolid) {
      return null;
    }

    var arr = _array;
    if (arr == null || arr[0] != _dash1 * factor) {
      arr = new float[Count];
      arr[0] = _dash1 * factor;

      if (Count >= 2) {
        arr[1] = _gap1 * factor;
      }

      if (Count >= 3) {
        arr[2] = _dash2 * factor;
      }

      if (Count >= 4) {
        arr[3] = _gap2 * factor;
      }

      if (Count >= 5) {
        arr[4] = _dash3 * factor;
      }

      if (Count >= 6) {
        arr[5] = _gap3 * factor;
      }

      if (Count >= 7) {
        arr[6] = _dash4 * factor;
      }

      if (Count >= 8) {
        arr[7] = _gap4 * factor;
      }

      _array = arr;
    }

    return arr;
  }
}
