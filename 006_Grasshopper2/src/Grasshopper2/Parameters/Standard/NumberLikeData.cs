using System;
using System.Collections;
using System.Collections.Generic;
using System.Numerics;
using Grasshopper2.Extensions;
using Grasshopper2.Types;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Numeric;

namespace Grasshopper2.Parameters.Standard
{
  /// <summary>
  /// This type basically bundles everything that was once handled with a collection
  /// of independent but similar methods, into a single coherent APIs.
  /// </summary>
  public static class NumberLikeData
  {
    /// <summary>
    /// Check if <paramref name="data"/> is a number-like type.
    /// </summary>
    /// <param name="data">Data to check. This may be anything, even null.</param>
    /// <returns>
    /// <para>NumberLikeType.None if <paramref name="data"/> is not number-like at all.</para>
    /// <para>NumberLikeType.XXX if <paramref name="data"/> is an instance of type XXX.</para>
    /// </returns>
    public static NumberLikeType IsNumeric(object data)
    {
      // Matching is on the exact runtime type only, so a boxed long, float or string returns None
      // here even though Convert accepts it.
      if (data == null)
        return NumberLikeType.None;

      // The tests are independent type checks, so their order does not change the result.
      if (data is int) return NumberLikeType.Integer;
      if (data is double) return NumberLikeType.Decimal;
      if (data is Angle) return NumberLikeType.Angle;
      if (data is System.Numerics.Complex) return NumberLikeType.Complex;
      if (data is BigInteger) return NumberLikeType.IntegerX;

      return NumberLikeType.None;
    }

    /// <summary>
    /// Attempts to cast a single object to one of the number-like types.
    /// </summary>
    public static NumberLikeType Cast(
      object data,
      out int integer,
      out double number,
      out Angle angle,
      out System.Numerics.Complex complex,
      out BigInteger integerX)
    {
      // Every out value is reset first, so callers may read the unused ones and get default
      // values.
      integer = default(int);
      number = default(double);
      angle = default(Angle);
      complex = default(System.Numerics.Complex);
      integerX = default(BigInteger);

      // Only exact number-like runtime types succeed here; everything else goes to Convert through
      // CastOrConvert.
      switch (data)
      {
        case int i1:
          // An integer also fills the decimal out value, so callers reading only the number still
          // get it.
          number = integer = i1;
          return NumberLikeType.Integer;

        case double d:
          number = d;
          return NumberLikeType.Decimal;

        case Angle a:
          angle = a;
          // An angle also exposes its radians as the decimal out value.
          number = a.Radians;
          return NumberLikeType.Angle;

        case System.Numerics.Complex c:
          complex = c;
          return NumberLikeType.Complex;

        case BigInteger b:
          // A BigInteger that fits in 32 bits is reported as Integer, with both integer and
          // integerX filled. For example 7 gives Integer, but 2^40 gives IntegerX.
          if (b >= int.MinValue && b <= int.MaxValue)
          {
            integer = (int) b;
            integerX = b;
            return NumberLikeType.Integer;
          }
          integerX = b;
          return NumberLikeType.IntegerX;

        default:
          return NumberLikeType.None;
      }
    }

    /// <summary>
    /// Convert any numeric type into a number-like type.
    /// This conversion is more flexible than <see cref="Cast"/>.
    /// Casting will never succeed unless the actual computer representation
    /// of <paramref name="data"/> is a number-like type. However,
    /// conversion also accepts bytes, shorts, floats, decimals, bool and
    /// even decimal strings. Conversion to sets of numbers may fail if three
    /// types are needed to capture the complete range of values. For instance,
    /// integers, decimals and complex numbers cannot be combined into a single set.
    /// </summary>
    public static NumberLikeType Convert(
      object data,
      out int integer,
      out double number,
      out Angle angle,
      out System.Numerics.Complex complex,
      out BigInteger integerX)
    {
      integer = default(int);
      number = default(double);
      angle = default(Angle);
      complex = default(System.Numerics.Complex);
      integerX = default(BigInteger);
      
      switch (data)
      {
        case float f:
          number = f;
          return NumberLikeType.Decimal;
        case decimal m:
          number = (double) m;
          return NumberLikeType.Decimal;
        case bool b:
          integer = b ? 1 : 0;
          return NumberLikeType.Integer;
        case byte o:
          integer = o;
          return NumberLikeType.Integer;
        case short o:
          integer = o;
          return NumberLikeType.Integer;
        case ushort o:
          integer = o;
          return NumberLikeType.Integer;
        case uint o:
          // Unsigned and 64-bit values that do not fit in an int become IntegerX rather than being
          // truncated.
          if (o <= int.MaxValue)
          {
            integer = (int) o;
            return NumberLikeType.Integer;
          }
          integerX = (BigInteger) o;
          return NumberLikeType.IntegerX;
        case long o:
          if (o >= int.MinValue && o <= int.MaxValue)
          {
            integer = (int) o;
            return NumberLikeType.Integer;
          }
          integerX = (BigInteger) o;
          return NumberLikeType.IntegerX;
        case ulong o:
          if (o <= int.MaxValue)
          {
            integer = (int) o;
            return NumberLikeType.Integer;
          }
          integerX = (BigInteger) o;
          return NumberLikeType.IntegerX;
        case string str:
          {
            // Integer parsing is tried before decimal parsing, so "12" stays a whole number and
            // "12.5" falls through to Decimal. Angle parsing comes last.
            if (Maths.Parse(str, out integerX))
            {
              return integerX.Simplify(out integer) ? NumberLikeType.Integer : NumberLikeType.IntegerX;
            }
            if(Maths.Parse(str, out number))
              return NumberLikeType.Decimal;

            return Angle.TryParse(str, out angle) ? NumberLikeType.Angle : NumberLikeType.None;
          }
        default:
          {
            // Each candidate type is accepted straight away only if its conversion cost is 2 or
            // less, checked in the order decimal, integer, angle, complex.
            var decimalPassed = ConversionServer.Convert(data, out double num64, out var decimalCost, out _);
            // If we pass on decimal conversion
            if (decimalPassed && ((int)decimalCost) <= 2)
            {
              number = num64;
              return NumberLikeType.Decimal;
            }

            var integerPassed = ConversionServer.Convert(data, out int int32, out var integerCost, out _);
            // If we pass integer conversion
            if (integerPassed && ((int)integerCost) <= 2)
            {
              integer = int32;
              return NumberLikeType.Integer;
            }

            var anglePassed = ConversionServer.Convert(data, out Angle ang, out var angleCost, out var angleReport);
            // If we pass angle conversion
            if (anglePassed && ((int)angleCost) <= 2)
            {
              angle = ang;
              return NumberLikeType.Angle;
            }

            var complexPassed = ConversionServer.Convert(data, out System.Numerics.Complex comp, out var complexCost, out var complexReport);
            // If we pass complex conversion
            if (complexPassed && ((int)complexCost) <= 2)
            {
              complex = comp;
              return NumberLikeType.Complex;
            }

            // Now for the hard decision; as most costs will be the same... which one to make?
            if (integerPassed && ((int)integerCost) <= ((int)decimalCost) && ((int)integerCost) <= ((int) complexCost) && ((int)integerCost) <= ((int)angleCost))
            {
              integer = int32;
              return NumberLikeType.Integer;
            }

            if (decimalPassed && ((int)decimalCost) <= ((int)complexCost) && ((int)decimalCost) <= ((int)angleCost))
            {
              number = num64;
              return NumberLikeType.Decimal;
            }

            if (anglePassed && ((int)angleCost) <= ((int)complexCost))
            {
              angle = ang;
              return NumberLikeType.Angle;
            }

            if (complexPassed)
            {
              complex = comp;
              return NumberLikeType.Complex;
            }

            return NumberLikeType.None;
          }
      }
    }

    /// <summary>
    /// Cast is tried first so exact types keep their own kind. Convert handles only the rest, and
    /// it resets every out value again.
    /// </summary>
    public static NumberLikeType CastOrConvert(
      object data,
      out int integer,
      out double number,
      out Angle angle,
      out System.Numerics.Complex complex,
      out BigInteger integerX)
    {
      var type = Cast(data, out integer, out number, out angle, out complex, out integerX);
      if (type != NumberLikeType.None)
        return type;
      return Convert(data, out integer, out number, out angle, out complex, out integerX);
    }

    /// <summary>
    /// Nulls and non-numeric items are only counted and are left out of the array, so the array can
    /// be shorter than the input. If nothing is number-like, the result is None with a null array.
    /// </summary>
    public static NumberLikeType CastOrConvert(IEnumerable data,
      out Array array,
      out int nullCount,
      out int nonNumericCount)
    {
      nullCount = 0;
      nonNumericCount = 0;
      var commonType = NumberLikeType.None;

      var conformedData = new List<object>();
      foreach (var datum in data)
      {
        // First, record nulliness
        if (datum == null)
        {
          ++nullCount; continue;
        }

        // Second, try to cast or convert
        var datumType = CastOrConvert(datum, out int int32, out double number,
          out Angle angle, out System.Numerics.Complex complex, out BigInteger intXx);

        if (datumType == NumberLikeType.None)
        {
          ++nonNumericCount; continue;
        }

        // Third, select the new number type
        var conformedDatum = SelectDatum(datumType, int32, number, angle, complex, intXx);
        // Mixing relies on the declared order of NumberLikeType, where a greater value is treated
        // as the wider kind.
        if (commonType == NumberLikeType.None)
        {   // This is the first number we're seeing, trivial conform.
          commonType = datumType;
          conformedData.Add(conformedDatum);
        }
        else
        {
          if (datumType == commonType) // Homogenous data sequence
          { conformedData.Add(conformedDatum); }
          else if (datumType < commonType) // Datum type is smaller than the result type so far.
          { conformedData.Add(UpCastValue(conformedDatum, datumType, commonType)); }
          else if (datumType > commonType) // We need to promote all the previous results.
          {
            // When a wider kind appears, everything gathered so far is re-cast. For example ints
            // 1, 2 followed by 2.5 give doubles 1.0, 2.0, 2.5.
            conformedData = conformedData.ConvertAll(obj => UpCastValue(obj, commonType, datumType));
            conformedData.Add(conformedDatum);
            commonType = datumType;
          }
        }
      }

      switch (commonType)
      {
        case NumberLikeType.None:
          array = null;
          return commonType; // No need to return a data structure if no number-like values were found.
        case NumberLikeType.Integer:
          array = conformedData.ToArray().Convert(o => (int)o);
          return commonType;
        case NumberLikeType.Decimal:
          array = conformedData.ToArray().Convert(o => (double)o);
          return commonType;
        case NumberLikeType.Angle:
          array = conformedData.ToArray().Convert(o => (Angle)o);
          return commonType;
        case NumberLikeType.Complex:
          array = conformedData.ToArray().Convert(o => (System.Numerics.Complex)o);
          return commonType;
        case NumberLikeType.IntegerX:
          array = conformedData.ToArray().Convert(o => (BigInteger) o);
          return commonType;
        default:
          throw new ArgumentException();
      }
    }

    /// <summary>
    /// This picks the out value that matches the reported kind. Any other kind throws.
    /// </summary>
    private static object SelectDatum(NumberLikeType type,
      int int32, double num64, Angle angle, System.Numerics.Complex complex, BigInteger intXx)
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
    /// Try to convert data to a single decimal number, with best effort.
    /// </summary>
    public static bool ToDouble(object value, out double number)
    {
      switch (CastOrConvert(value, out int int32, out double num64,
        out Angle angle, out System.Numerics.Complex complex, out BigInteger intXx))
      {
        case NumberLikeType.Integer: 
          number = int32;
          return true;
        case NumberLikeType.IntegerX:
          number = (double)intXx;
          return true;
        case NumberLikeType.Decimal:
          number = num64;
          return true;
        case NumberLikeType.Angle:
          // An angle gives its AngleValue and a complex number gives only its real part, so a
          // value that converts is never rejected.
          number = angle.AngleValue;
          return true;
        case NumberLikeType.Complex:
          number = complex.Real;
          return true;
        default:
          // On failure the number is NaN, not zero.
          number = double.NaN;
          return false;
      }
    }

    public static System.Numerics.Complex ToComplex(NumberLikeType type,
      int integer, double number, Angle angle, System.Numerics.Complex complex, BigInteger integerX)
    {
      switch (type)
      {
        // An angle becomes the unit complex number at that angle. For example 90° gives roughly
        // (0, 1).
        case NumberLikeType.Angle: return System.Numerics.Complex.FromPolarCoordinates(1.0, angle.Radians);
        case NumberLikeType.Decimal: return new System.Numerics.Complex(number, 0.0);
        case NumberLikeType.Integer: return new System.Numerics.Complex(integer, 0.0);
        case NumberLikeType.IntegerX: return new System.Numerics.Complex((double)integerX, 0.0);
        default:
          // Complex is handled here rather than as a case. Any unknown kind gives NaN in both
          // parts.
          if (type == NumberLikeType.Complex) return complex;
          return new System.Numerics.Complex(double.NaN, double.NaN);
      }
    }


    /// <summary>
    /// Ensure that two objects are the same numeric type.
    /// This will always cast towards the larger data type.
    /// (Meaning that typecast "floats to ints" are ignored).
    /// </summary>
    /// <param name="a">Object A</param>
    /// <param name="b">Object B</param>
    /// <param name="aʹ">Object A converted to the same type as B, or <paramref name="a"/> if no conversion was needed.</param>
    /// <param name="bʹ">Object B converted to the same type as A, or <paramref name="b"/> if no conversion was needed.</param>
    /// <param name="type">The type to which both objects may now safely be casted.</param>
    /// <returns>True on success, false on failure.</returns>
    public static bool UnifyTypes(object a, object b, out object aʹ, out object bʹ, out NumberLikeType type)
    {
      aʹ = a;
      bʹ = b;

      // Only exact number-like runtime types are accepted, because IsNumeric is used rather than
      // Convert.
      var aType = NumberLikeData.IsNumeric(a);
      var bType = NumberLikeData.IsNumeric(b);
      if (aType == NumberLikeType.None || bType == NumberLikeType.None)
      {
        type = NumberLikeType.None;
        return false;
      }

      if (aType == bType) // The easy case, both objects are of the same type.
      {
        type = aType;
        return true;
      }

      // Only the narrower operand is re-cast. The wider one keeps its original object.
      if (aType < bType) // Object A is smaller than B, so upcast A.
      {
        aʹ = UpCastValue(a, aType, bType);
        type = bType;
      }
      else // Object B is smaller than A, so upcast B.
      {
        bʹ = UpCastValue(b, bType, aType);
        type = aType;
      }
      return true;
    }
    /// <summary>
    /// Ensure that three objects are the same numeric type.
    /// This will always cast towards the largest data type.
    /// (Meaning that typecast "floats to ints" are ignored).
    /// </summary>
    /// <param name="a">Object A</param>
    /// <param name="b">Object B</param>
    /// <param name="c">Object C</param>
    /// <param name="aʹ">Object A converted to the same type as B, or <paramref name="a"/> if no conversion was needed.</param>
    /// <param name="bʹ">Object B converted to the same type as A, or <paramref name="b"/> if no conversion was needed.</param>
    /// <param name="cʹ">Object C converted to the same type as A, or <paramref name="c"/> if no conversion was needed.</param>
    /// <param name="type">The type to which both objects may now safely be casted.</param>
    /// <returns>True on success, false on failure.</returns>
    public static bool UnifyTypes(object a, object b, object c, out object aʹ, out object bʹ, out object cʹ, out NumberLikeType type)
    {
      aʹ = a;
      bʹ = b;
      cʹ = c;

      var aType = NumberLikeData.IsNumeric(a);
      var bType = NumberLikeData.IsNumeric(b);
      var cType = NumberLikeData.IsNumeric(c);
      if (aType == NumberLikeType.None || bType == NumberLikeType.None || cType == NumberLikeType.None)
      {
        type = NumberLikeType.None;
        return false;
      }

      if (aType == bType && aType == cType) // Trivial case
      {
        type = aType;
        return true;
      }

      // Find the largest type
      if (aType >= bType && aType >= cType)
      {
        bʹ = UpCastValue(b, bType, aType);
        cʹ = UpCastValue(c, cType, aType);
        type = aType;
        return true;
      }

      if (bType >= aType && bType >= cType)
      {
        aʹ = UpCastValue(a, aType, bType);
        cʹ = UpCastValue(c, cType, bType);
        type = bType;
        return true;
      }

      if (cType >= aType && cType >= bType)
      {
        aʹ = UpCastValue(a, aType, cType);
        bʹ = UpCastValue(b, bType, cType);
        type = cType;
        return true;
      }

      // If we arrive here, we have violated trichotomy. This should be impossible
      // when a, b and c are all numeric types (> or < checks are fully transitive)
      type = NumberLikeType.None;
      return false;
    }

    /// <summary>
    /// A Complex source has no case here, so it throws.
    /// </summary>
    private static object UpCastValue(object value, NumberLikeType source, NumberLikeType target)
    {
      switch (source)
      {
        case NumberLikeType.Integer: return UpCastInteger((int)value, target);
        case NumberLikeType.IntegerX: return UpCastIntegerX((BigInteger)value, target);
        case NumberLikeType.Angle: return UpCastAngle((Angle)value, target);
        case NumberLikeType.Decimal: return UpCastDecimal((double)value, target);
        default:
          throw new ArgumentOutOfRangeException($"The '{source}' type is not handled by {nameof(UpCastValue)}().");
      }
    }

    private static object UpCastInteger(int value, NumberLikeType target)
    {
      switch (target)
      {
        case NumberLikeType.IntegerX:
          return new BigInteger(value);
        case NumberLikeType.Angle:
          // An integer turned into an angle is read as radians.
          return Angle.FromRadians(value);
        case NumberLikeType.Decimal:
          return (double) value;
        case NumberLikeType.Complex:
          return new System.Numerics.Complex(value, 0);

        default:
          throw new ArgumentOutOfRangeException($"The '{target}' type is not handled by {nameof(UpCastInteger)}().");
      }
    }

    private static object UpCastIntegerX(BigInteger value, NumberLikeType target)
    {
      switch (target)
      {
        case NumberLikeType.Angle:
          // Very large BigIntegers lose precision when they pass through double.
          return Angle.FromRadians((double)value);
        case NumberLikeType.Decimal:
          return (double)value;
        case NumberLikeType.Complex:
          return new System.Numerics.Complex((double)value, 0);

        default:
          throw new ArgumentOutOfRangeException($"The '{target}' type is not handled by {nameof(UpCastIntegerX)}().");
      }
    }

    private static object UpCastAngle(Angle value, NumberLikeType target)
    {
      switch (target)
      {
        case NumberLikeType.Decimal:
          return value.Radians;
        case NumberLikeType.Complex:
          return System.Numerics.Complex.FromPolarCoordinates(1.0, value.Radians);

        default:
          throw new ArgumentOutOfRangeException($"The '{target}' type is not handled by {nameof(UpCastAngle)}().");
      }
    }

    private static object UpCastDecimal(double value, NumberLikeType target)
    {
      if (target == NumberLikeType.Complex)
        return new System.Numerics.Complex(value, 0.0);
      throw new ArgumentOutOfRangeException($"The '{target}' type is not handled by {nameof(UpCastDecimal)}().");
    }
  }
}
