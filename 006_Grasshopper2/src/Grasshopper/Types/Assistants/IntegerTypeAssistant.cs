/*
 * Supplies the integer handling used by the type system: equality, ordering, copying, text, binary
 * storage, parsing, size measures and short descriptions. DescribeSecondary tries a fixed sequence
 * of number patterns and returns the first one that matches, so the order of its checks decides
 * which label wins.
 */
using System;
using System.Numerics;
using Grasshopper.Extensions;
using Grasshopper.Types.Assistant;
using GrasshopperIO;
using Prose;

namespace Grasshopper.Types.Assistants
{
  /// <summary>
  /// Type assistant for 32-bit integers.
  /// </summary>
  public sealed class IntegerTypeAssistant : TypeAssistant<int>
  {
    public IntegerTypeAssistant() : base("Integer") { }
    #region Base Implementation
    public override bool Same(int a, int b)
    {
      return a == b;
    }
    public override int Sort(int a, int b)
    {
      return a.CompareTo(b);
    }
    public override Text Text(int instance)
    {
      return Prose.Text.Create(instance);
    }
    public override int Copy(int instance)
    {
      return instance;
    }
    public override bool Write(IWriter writer, Name location, int instance)
    {
      writer.Integer32(location, instance);
      return true;
    }
    /// <summary>
    /// Only an item stored as a 32-bit integer is read; any other or missing entry yields 0 and
    /// false.
    /// </summary>
    public override bool Read(IReader reader, Name location, out int instance)
    {
      if (reader.HasItem(location, GrasshopperIO.DataBase.DataType.Integer32))
      {
        instance = reader.Integer32(location);
        return true;
      }
      instance = 0;
      return false;
    }
    public override string DescribePrimary(Data.Pear<int> pear)
    {
      return pear.Item.ToString();
    }
    /// <summary>
    /// Special values are named first. Then powers of two, powers of ten, squares, cubes, primes
    /// and finally a factor pair are tried, in that order. Example: 64 passes the first test (its
    /// base-2 logarithm is 6 and 2^6 equals 64), so it is labelled as a power of two and never as
    /// 8² or 4³. Negative numbers skip every pattern test and reach the factor loop.
    /// </summary>
    public override string DescribeSecondary(Data.Pear<int> pear)
    {
      int integer = pear.Item;
      if (integer == 0)
        return "zero";
      if (integer == 1)
        return "loneliest";
      if (integer == 2)
        return "as bad as one";
      if (integer == int.MaxValue)
        return "maximum";
      if (integer == int.MinValue)
        return "minimum";

      string description;

      if (integer > 4)
      {
        double squareroot = Math.Log(integer, 2);
        // Rounding the logarithm and raising 2 back to that power confirms the match is exact. For
        // 1000 the logarithm is about 9.97, which rounds to 10, and 1024 fails the comparison.
        int squares = (int)Math.Round(squareroot);
        if ((long)BigInteger.Pow((BigInteger)2, squares) == (long)integer)
          return "2" + (squareroot.ToString().ToSuperscript());
      }

      if (integer > 99)
      {
        double log10 = Math.Log10(integer);
        int log = (int)Math.Round(log10);
        // Example: 1000 gives a logarithm of 3, and 10^3 equals 1000, so the result is 10 with a
        // superscript exponent.
        if ((long)BigInteger.Pow((BigInteger)10, log) == (long)integer)
          return "10" + (log10.ToString().ToSuperscript());
      }

      if (integer > 15)
      {
        double sqrt = Math.Sqrt(integer);
        // Example: 36 is not a power of two or ten, and its root is 6, so it becomes 6².
        if (sqrt.IsInteger32())
          return $"{sqrt}²";
      }

      if (integer > 26)
      {
        double sqrt3 = Math.Pow(integer, 1d / 3);
        if (sqrt3.IsInteger32())
          return $"{sqrt3}³";
      }

      if (integer >= 3 && Maths.IsPrime(integer))
        return "prime";

      description = string.Empty;
      // The label is overwritten on each pair. The loop stops at the first pair whose A is neither
      // 2 nor -2, so a pair starting with ±2 survives only if no other pair follows it. With no
      // pairs the result is an empty string.
      foreach ((int A, int B) in Maths.FindFactors(integer))
      {
        description = $"{A}×{B}";
        if (A != 2 && A != -2)
          break;
      }
      return description;
    }
    public override string Format(int instance)
    {
      return instance.ToString();
    }
    public override bool Parse(string text, out int instance, out ParseFailure failure)
    {
      if (Maths.Parse(text, out instance))
      {
        failure = null;
        return true;
      }
      else
      {
        failure = ParseFromScratchFailure;
        return false;
      }
    }
    /// <summary>
    /// The length is the value itself, sign included.
    /// </summary>
    public override bool Length(int instance, out double length)
    {
      length = instance;
      return true;
    }

    public override bool Area(int instance, out double area)
    {
      // Keeps the sign of the input, e.g. -3 gives -9; the product is computed in double so
      // large magnitudes do not overflow.
      area = Math.Sign(instance) * ((double)instance * instance);
      return true;
    }

    public override bool Volume(int instance, out double volume)
    {
      // Computed in double, so large magnitudes do not overflow; the odd power keeps the sign.
      volume = (double)instance * instance * instance;
      return true;
    }
    #endregion
  }
}
