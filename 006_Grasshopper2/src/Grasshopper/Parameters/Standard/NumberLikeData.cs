using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Grasshopper.Data;
using Grasshopper.Extensions;
using Grasshopper.Parameters.Dupes;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Numeric;
using Grasshopper.UI;
using Grasshopper.UI.Hints;
using GrasshopperIO;
using Convert = System.Convert;

namespace Grasshopper.Parameters.Standard
{
  /// <summary>
  /// Keeps track of the underlying type of a number-like object.
  /// </summary>
  public static class NumberLikeData
  {
    /// <summary>
    /// Gets the underlying data type of an object.
    /// </summary>
    /// <param name="data">
    /// Data to inspect.
    /// </param>
    /// <returns>
    /// NumberLikeType.Decimal if the object is a <see cref="double"/>.
    /// NumberLikeType.Integer if the object is an <see cref="int"/>.
    /// NumberLikeType.Complex if the object is a <see cref="Complex"/>.
    /// NumberLikeType.Angle if the object is an <see cref="Angle"/>.
    /// NumberLikeType.IntegerX if the object is a <see cref="BigInteger"/>.
    /// NumberLikeType.None otherwise.
    /// </returns>
    public static NumberLikeType IsNumeric(object data)
    {
      // Null is classified as None, so callers can pass unchecked values.
      if (data == null) return NumberLikeType.None;
      // Each test is an exact boxed-type match, so a boxed long or float gives None here; only
      // Convert handles those.
      if (data is int) return NumberLikeType.Integer;
      if (data is double) return NumberLikeType.Decimal;
      if (data is Angle) return NumberLikeType.Angle;
      if (data is Complex) return NumberLikeType.Complex;
      if (data is BigInteger) return NumberLikeType.IntegerX;
      return NumberLikeType.None;
    }

    /// <summary>
    /// Tries to cast an object into a supported number-like data type.
    /// More generic conversions are not supported. If the object cannot be cast into any
    /// of the supported types, you can use <see cref="Convert"/> to attempt conversion instead.
    /// </summary>
    /// <param name="data">
    /// Object to convert.
    /// </param>
    /// <param name="integer">
    /// Defined if return value is <see cref="NumberLikeType.Integer"/>.
    /// </param>
    /// <param name="number">
    /// Defined if return value is <see cref="NumberLikeType.Decimal"/>.
    /// </param>
    /// <param name="angle">
    /// Defined if return value is <see cref="NumberLikeType.Angle"/>.
    /// </param>
    /// <param name="complex">
    /// Defined if return value is <see cref="NumberLikeType.Complex"/>.
    /// </param>
    /// <param name="integerX">
    /// Defined if return value is <see cref="NumberLikeType.IntegerX"/>.
    /// </param>
    /// <returns>
    /// The type of the value that is stored in the output values.
    /// </returns>
    public static NumberLikeType Cast(object data, out int integer, out double number, out Angle angle, out Complex complex, out BigInteger integerX)
    {
      // Every out value is reset first, so slots that do not match the returned type always hold
      // zero or default values.
      integer = 0;
      number = 0;
      angle = new Angle();
      complex = new Complex();
      integerX = new BigInteger();
      if (data is int)
      {
        int cast = (int)data;
        // An int fills both integer and number, so a caller reading number after an Integer result
        // gets the same value, e.g. 7 gives 7.0.
        number = cast;
        integer = cast;
        return NumberLikeType.Integer;
      }
      if (data is double)
      {
        double cast = (double)data;
        number = cast;
        return NumberLikeType.Decimal;
      }
      if (data is Angle)
      {
        Angle cast = (Angle)data;
        angle = cast;
        // The angle's radians are also written to number, so Angle results have a scalar fallback.
        number = cast.Radians;
        return NumberLikeType.Angle;
      }
      if (data is Complex)
      {
        Complex cast = (Complex)data;
        complex = cast;
        // For Complex, number stays 0; only complex carries the value.
        return NumberLikeType.Complex;
      }
      if (data is BigInteger)
      {
        BigInteger cast = (BigInteger)data;
        // A BigInteger within int range is reported as Integer, e.g. 42 gives integer 42, so small
        // big integers behave like ordinary integers.
        if (cast >= (long)int.MinValue && cast <= (long)int.MaxValue)
        {
          integer = (int)cast;
          integerX = cast;
          return NumberLikeType.Integer;
        }
        integerX = cast;
        return NumberLikeType.IntegerX;
      }
      return NumberLikeType.None;
    }

    /// <summary>
    /// Tries to convert an object into a supported number-like data type.
    /// </summary>
    /// <param name="data">
    /// Object to convert.
    /// </param>
    /// <param name="integer">
    /// Defined if return value is <see cref="NumberLikeType.Integer"/>.
    /// </param>
    /// <param name="number">
    /// Defined if return value is <see cref="NumberLikeType.Decimal"/>.
    /// </param>
    /// <param name="angle">
    /// Defined if return value is <see cref="NumberLikeType.Angle"/>.
    /// </param>
    /// <param name="complex">
    /// Defined if return value is <see cref="NumberLikeType.Complex"/>.
    /// </param>
    /// <param name="integerX">
    /// Defined if return value is <see cref="NumberLikeType.IntegerX"/>.
    /// </param>
    /// <returns>
    /// The type of the value that is stored in the output values.
    /// </returns>
    public static NumberLikeType Convert(object data, out int integer, out double number, out Angle angle, out Complex complex, out BigInteger integerX)
    {
      integer = 0;
      number = 0;
      angle = new Angle();
      complex = new Complex();
      integerX = new BigInteger();

      // Each primitive is tried before the general conversion server, so these common types never
      // depend on merit ranking.
      if (data is float)
      {
        float float32 = (float)data;
        number = float32;
        return NumberLikeType.Decimal;
      }
      if (data is decimal)
      {
        decimal dec = (decimal)data;
        // Decimal to double can lose precision beyond about 16 significant digits.
        number = (double)dec;
        return NumberLikeType.Decimal;
      }
      if (data is bool)
      {
        bool bln = (bool)data;
        // A bool maps to 1 or 0 as an Integer.
        integer = bln ? 1 : 0;
        return NumberLikeType.Integer;
      }
      if (data is byte)
      {
        byte num8 = (byte)data;
        integer = num8;
        return NumberLikeType.Integer;
      }
      if (data is short)
      {
        short num16 = (short)data;
        integer = num16;
        return NumberLikeType.Integer;
      }
      if (data is ushort)
      {
        ushort num16u = (ushort)data;
        integer = num16u;
        return NumberLikeType.Integer;
      }
      if (data is uint)
      {
        uint num32u = (uint)data;

        // A uint above int.MaxValue, e.g. 3000000000, becomes IntegerX because it cannot fit in
        // int.
        if (num32u <= int.MaxValue)
        {
          integer = (int)num32u;
          return NumberLikeType.Integer;
        }
        else
        {
          integerX = num32u;
          return NumberLikeType.IntegerX;
        }
      }
      if (data is long)
      {
        long num64 = (long)data;

        // A long within int range narrows to Integer; outside it, the value is kept whole as
        // IntegerX.
        if (num64 >= int.MinValue && num64 <= int.MaxValue)
        {
          integer = (int)num64;
          return NumberLikeType.Integer;
        }
        else
        {
          integerX = num64;
          return NumberLikeType.IntegerX;
        }
      }
      if (data is ulong)
      {
        ulong num64u = (ulong)data;

        // A ulong is unsigned, so only the upper bound needs testing.
        if (num64u <= int.MaxValue)
        {
          integer = (int)num64u;
          return NumberLikeType.Integer;
        }
        else
        {
          integerX = num64u;
          return NumberLikeType.IntegerX;
        }
      }
      if (data is string)
      {
        string str = (string)data;

        // Integer parsing is tried before decimal, so "12" becomes an integer and not 12.0.
        if (Maths.Parse(str, out integerX))
        {
          // Simplify reports whether the parsed value fits an int; when it does, the narrower
          // Integer type is returned.
          return integerX.Simplify(out integer) ? NumberLikeType.Integer : NumberLikeType.IntegerX;
        }
        if (Maths.Parse(str, out number))
        {
          return NumberLikeType.Decimal;
        }
        // Angle parsing comes last, so text that parses as a plain number is never read as an
        // angle.
        if (Angle.TryParse(str, out angle))
        {
          return NumberLikeType.Angle;
        }
        return NumberLikeType.None;
      }

      Merit imerit, nmerit, cmerit;
      int i;
      double n;
      Complex c;
      string hint;

      // All three conversions are attempted, and the lowest merit value wins; ties prefer integer,
      // then decimal, then complex.
      imerit = ConversionServer.Convert(data, out i, out hint);
      nmerit = ConversionServer.Convert(data, out n, out hint);
      cmerit = ConversionServer.Convert(data, out c, out hint);

      // Zilch marks a failed conversion. An integer result needs a merit no greater than both
      // other merits.
      if (imerit != Merit.Zilch && (int)imerit <= (int)nmerit && (int)imerit <= (int)cmerit)
      {
        integer = i;
        return NumberLikeType.Integer;
      }

      if (nmerit != Merit.Zilch && (int)nmerit <= (int)cmerit)
      {
        number = n;
        return NumberLikeType.Decimal;
      }

      if (cmerit != Merit.Zilch)
      {
        complex = c;
        return NumberLikeType.Complex;
      }

      // Reached when no conversion succeeded at any merit.
      return NumberLikeType.None;
    }

    /// <summary>
    /// Tries a cast first, followed by a conversion if the cast fails.
    /// </summary>
    public static NumberLikeType CastOrConvert(object data, out int integer, out double number, out Angle angle, out Complex complex, out BigInteger integerX)
    {
      // The cheap exact cast runs first; the conversion server is used only when that cast yields
      // None.
      NumberLikeType result = Cast(data, out integer, out number, out angle, out complex, out integerX);
      if (result != NumberLikeType.None) return result;
      return Convert(data, out integer, out number, out angle, out complex, out integerX);
    }

    /// <summary>
    /// Cast or convert all members of a collection to a number-like type, and ensure that the
    /// result is unique.
    /// For example, all integers wins over a mixed collection of integers and doubles.
    /// All doubles wins over a mixed collection of doubles and complex numbers.
    /// </summary>
    public static NumberLikeType CastOrConvert(IEnumerable data, out Array array, out int nullCount, out int nonNumericCount)
    {
      // Nulls and non-numeric items are counted and dropped, not stored, so the returned array can
      // be shorter than the input.
      nullCount = 0;
      nonNumericCount = 0;
      var commonType = NumberLikeType.None;
      var list = new List<object>();

      foreach (var obj in data)
      {
        if (obj == null)
        {
          nullCount++;
          continue;
        }

        int integer;
        double number;
        Angle angle;
        Complex complex;
        BigInteger bigInteger;
        NumberLikeType datumType = CastOrConvert(obj, out integer, out number, out angle, out complex, out bigInteger);

        if (datumType == NumberLikeType.None)
        {
          nonNumericCount++;
          continue;
        }

        // Each item is boxed as its own type so the promotion below can upcast it.
        object datum = SelectDatum(datumType, integer, number, angle, complex, bigInteger);

        if (commonType == NumberLikeType.None)
        {
          // This should only ever run once
          commonType = datumType;
          list.Add(datum);
        }
        else if (datumType == commonType)
        {
          // This will hit in the the vast majority of cases
          list.Add(datum);
        }
        else if (datumType < commonType)
        {
          // Up-cast the new datum to the common type
          list.Add(UpCastValue(datum, datumType, commonType));
        }
        else if (datumType > commonType)
        {
          // Up-cast existing data and add,
          // make sure to update our common type.
          list = list.ConvertAll(delegate (object obj2) { return UpCastValue(obj2, commonType, datumType); });
          list.Add(datum);
          commonType = datumType;
        }
      }

      // With only nulls or non-numeric items, or an empty input, the result type is None and array
      // is null.
      switch (commonType)
      {
        case NumberLikeType.None:
          array = null; return commonType;
        case NumberLikeType.Integer:
          // The list is unboxed into a strongly typed array that matches the common type.
          array = list.ToArray().Convert(delegate (object o) { return (int)o; }); return commonType;
        case NumberLikeType.Decimal:
          array = list.ToArray().Convert(delegate (object o) { return (double)o; }); return commonType;
        case NumberLikeType.Angle:
          array = list.ToArray().Convert(delegate (object o) { return (Angle)o; }); return commonType;
        case NumberLikeType.Complex:
          array = list.ToArray().Convert(delegate (object o) { return (Complex)o; }); return commonType;
        case NumberLikeType.IntegerX:
          array = list.ToArray().Convert(delegate (object o) { return (BigInteger)o; }); return commonType;
        default:
          throw new ArgumentException();
      }
    }

    /// <summary>
    /// Picks the out slot that matches the type. A None type throws, so callers must filter None
    /// out first.
    /// </summary>
    private static object SelectDatum(NumberLikeType type, int int32, double num64, Angle angle, Complex complex, BigInteger intXx)
    {
      switch (type)
      {
        case NumberLikeType.Integer:
          return int32;
        case NumberLikeType.Decimal:
          return num64;
        case NumberLikeType.Angle:
          return angle;
        case NumberLikeType.Complex:
          return complex;
        case NumberLikeType.IntegerX:
          return intXx;
        default:
          throw new ArgumentException();
      }
    }

    /// <summary>
    /// Converts scalar numeric-like data into a double.
    /// </summary>
    public static bool ToDouble(object value, out double number)
    {
      int i;
      double n;
      Angle a;
      Complex c;
      BigInteger x;
      // Integer-range big integers come back as Integer, so the IntegerX case only handles
      // out-of-range values.
      var type = CastOrConvert(value, out i, out n, out a, out c, out x);

      switch (type)
      {
        case NumberLikeType.Integer:
          number = i; return true;
        case NumberLikeType.IntegerX:
          number = (double)x; return true;
        case NumberLikeType.Decimal:
          number = n; return true;
        case NumberLikeType.Angle:
          // Angles use AngleValue here, while the other conversions use Radians.
          number = a.AngleValue; return true;
        case NumberLikeType.Complex:
          // The imaginary part of a complex value is discarded.
          number = c.Real; return true;
      }

      // On failure number is NaN and false is returned.
      number = Double.NaN;
      return false;
    }

    /// <summary>
    /// Converts scalar numeric-like data into its complex-valued representation.
    /// Angles are converted to their complex-phasor representation.
    /// </summary>
    public static Complex ToComplex(NumberLikeType type, int integer, double number, Angle angle, Complex complex, BigInteger integerX)
    {
      switch (type)
      {
        case NumberLikeType.Angle:
          // An angle becomes a unit phasor, e.g. 90 degrees gives roughly 0+1i.
          return Complex.FromPolarCoordinates(1, angle.Radians);
        case NumberLikeType.Decimal:
          return new Complex(number, 0);
        case NumberLikeType.Integer:
          return new Complex(integer, 0);
        case NumberLikeType.IntegerX:
          return new Complex((double)integerX, 0);
        case NumberLikeType.Complex:
          return complex;
      }

      // An unknown type gives NaN for both the real and imaginary parts.
      return new Complex(double.NaN, double.NaN);
    }

    /// <summary>
    /// Makes sure two objects are of the same number-like type.
    /// Parameters will be modified and a new type returned.
    /// If successful, <paramref name="aʹ"/> and <paramref name="bʹ"/> will have type <paramref name="type"/>.
    /// </summary>
    public static bool UnifyTypes(object a, object b, out object aʹ, out object bʹ, out NumberLikeType type)
    {
      aʹ = a;
      bʹ = b;

      // IsNumeric does exact type matching only, so for example a boxed long cannot be unified.
      var atype = IsNumeric(a);
      var btype = IsNumeric(b);

      if (atype == NumberLikeType.None || btype == NumberLikeType.None)
      {
        type = NumberLikeType.None;
        return false;
      }

      if (atype == btype)
      {
        type = atype;
        return true;
      }

      // The lower type in the promotion order is widened. The inputs themselves are untouched;
      // only the outputs change.
      if (atype < btype)
      {
        aʹ = UpCastValue(a, atype, btype);
        type = btype;
      }
      else
      {
        bʹ = UpCastValue(b, btype, atype);
        type = atype;
      }

      return true;
    }

    /// <summary>
    /// Makes sure three objects are of the same number-like type.
    /// Parameters will be modified and a new type returned.
    /// If successful, <paramref name="aʹ"/>, <paramref name="bʹ"/>
    /// and <paramref name="cʹ"/> will have type <paramref name="type"/>.
    /// </summary>
    public static bool UnifyTypes(object a, object b, object c, out object aʹ, out object bʹ, out object cʹ, out NumberLikeType type)
    {
      aʹ = a;
      bʹ = b;
      cʹ = c;

      var atype = IsNumeric(a);
      var btype = IsNumeric(b);
      var ctype = IsNumeric(c);

      if (atype == NumberLikeType.None || btype == NumberLikeType.None || ctype == NumberLikeType.None)
      {
        type = NumberLikeType.None;
        return false;
      }

      if (atype == btype && atype == ctype)
      {
        type = atype;
        return true;
      }

      // Ties use >=, so the first operand holding the highest type is the target.
      if (atype >= btype && atype >= ctype)
      {
        bʹ = UpCastValue(b, btype, atype);
        cʹ = UpCastValue(c, ctype, atype);
        type = atype;
        return true;
      }

      if (btype >= atype && btype >= ctype)
      {
        aʹ = UpCastValue(a, atype, btype);
        cʹ = UpCastValue(c, ctype, btype);
        type = btype;
        return true;
      }

      if (ctype >= atype && ctype >= btype)
      {
        aʹ = UpCastValue(a, atype, ctype);
        bʹ = UpCastValue(b, btype, ctype);
        type = ctype;
        return true;
      }

      // Unreachable in practice, because one of the three operands always holds the maximum type.
      type = NumberLikeType.None;
      return false;
    }

    /// <summary>
    /// Complex is the highest type, so it never needs upcasting and is not handled as a source.
    /// </summary>
    private static object UpCastValue(object value, NumberLikeType source, NumberLikeType target)
    {
      switch (source)
      {
        case NumberLikeType.Integer:
          return UpCastInteger((int)value, target);
        case NumberLikeType.IntegerX:
          return UpCastIntegerX((BigInteger)value, target);
        case NumberLikeType.Angle:
          return UpCastAngle((Angle)value, target);
        case NumberLikeType.Decimal:
          return UpCastDecimal((double)value, target);
        default:
          throw new ArgumentOutOfRangeException(string.Format("The '{0}' type is not handled by {1}().", source, "UpCastValue"));
      }
    }

    private static object UpCastInteger(int value, NumberLikeType target)
    {
      switch (target)
      {
        case NumberLikeType.IntegerX:
          return new BigInteger(value);
        case NumberLikeType.Angle:
          // An integer upcast to an angle is read as radians, e.g. 2 gives 2 rad.
          return Angle.FromRadians(value);
        case NumberLikeType.Decimal:
          return (double)value;
        case NumberLikeType.Complex:
          return new Complex(value, 0);
        default:
          throw new ArgumentOutOfRangeException(string.Format("The '{0}' type is not handled by {1}().", target, "UpCastInteger"));
      }
    }

    private static object UpCastIntegerX(BigInteger value, NumberLikeType target)
    {
      switch (target)
      {
        case NumberLikeType.Angle:
          // A BigInteger is converted to double, which loses precision beyond about 16 significant
          // digits.
          return Angle.FromRadians((double)value);
        case NumberLikeType.Decimal:
          return (double)value;
        case NumberLikeType.Complex:
          return new Complex((double)value, 0);
        default:
          throw new ArgumentOutOfRangeException(string.Format("The '{0}' type is not handled by {1}().", target, "UpCastIntegerX"));
      }
    }

    private static object UpCastAngle(Angle value, NumberLikeType target)
    {
      switch (target)
      {
        case NumberLikeType.Decimal:
          return value.Radians;
        case NumberLikeType.Complex:
          return Complex.FromPolarCoordinates(1, value.Radians);
        default:
          throw new ArgumentOutOfRangeException(string.Format("The '{0}' type is not handled by {1}().", target, "UpCastAngle"));
      }
    }

    /// <summary>
    /// Only Complex lies above Decimal in the promotion order.
    /// </summary>
    private static object UpCastDecimal(double value, NumberLikeType target)
    {
      if (target == NumberLikeType.Complex)
        return new Complex(value, 0);

      throw new ArgumentOutOfRangeException(string.Format("The '{0}' type is not handled by {1}().", target, "UpCastDecimal"));
    }
  }
}
