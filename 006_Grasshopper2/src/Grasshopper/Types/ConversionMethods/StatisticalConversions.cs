/*
 * Converts plain numbers and intervals into random engines and into uniform continuous or discrete
 * distributions, each overload returning a Merit grade and an out message. The BigInteger and
 * double engine overloads funnel into the int overload, which seeds an Xoshiro256 engine; the
 * double overload then overwrites the message and grades the result Fair. Distribution overloads
 * build a range from zero to the number or span the interval. The discrete overloads reject values
 * outside the int range with Merit.Zilch and a default result.
 */
using System;
using System.Numerics;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Random;
using Maths;
using Rhino.Geometry;

namespace Grasshopper.Types.ConversionMethods
{
  public class StatisticalConversions : ConversionRepository
  {
    // Random Engine

    private static readonly string NumberDistributionMessage = FormatMessage("Number", "Distribution", "A uniform distribution between zero and x is created.");

    /// <summary>
    /// The int is used unchanged as the seed, which is why this case is graded Direct.
    /// </summary>
    public static Merit Convert(int from, out RandomEngine to, out string message)
    {
      message = null;
      to = new RandomEngine(Engine.Xoshiro256, from);
      return Merit.Direct;
    }

    public static Merit Convert(BigInteger from, out RandomEngine to, out string message)
    {
      // Only the remainder is kept, and it always lies strictly between -int.MaxValue and
      // int.MaxValue, so the cast cannot overflow; for example int.MaxValue + 5 yields seed 5, and
      // -7 yields -7 because the remainder takes the dividend's sign.
      _ = BigInteger.DivRem(from, int.MaxValue, out var integer);
      return Convert((int)integer, out to, out message);
    }

    public static Merit Convert(double from, out RandomEngine to, out string message)
    {
      // Values inside the int range are cast directly, and larger magnitudes go through BigInteger
      // remainder folding; the message and grade from either branch are replaced below.
      if (from > int.MinValue && from < int.MaxValue)
        Convert((int)from, out to, out message);
      else
        Convert(new BigInteger(from), out to, out message);

      message = "The number will be rounded to the nearest integer and used as the seed value.";
      return Merit.Fair;
    }

    // Uniform Representation

    public static Merit Convert(int from, out ContinuousDistribution to, out string message)
    {
      to = ContinuousDistribution.CreateUniform(0.0, from);
      message = NumberDistributionMessage;
      return Merit.Fair;
    }

    public static Merit Convert(BigInteger from, out ContinuousDistribution to, out string message)
    {
      to = ContinuousDistribution.CreateUniform(0.0, (double)from);
      message = NumberDistributionMessage;
      return Merit.Fair;
    }

    public static Merit Convert(double from, out ContinuousDistribution to, out string message)
    {
      to = ContinuousDistribution.CreateUniform(0.0, from);
      message = NumberDistributionMessage;
      return Merit.Fair;
    }

    public static Merit Convert(Interval from, out ContinuousDistribution to, out string message)
    {
      // Min and Max are used rather than the interval ends, so a reversed interval from 5 to 2
      // still gives a uniform range from 2 to 5.
      to = ContinuousDistribution.CreateUniform(from.Min, from.Max);
      message = null;
      return Merit.Direct;
    }

    // Discrete Representation

    public static Merit Convert(int from, out DiscreteDistribution to, out string message)
    {
      to = DiscreteDistribution.CreateUniform(0, from);
      message = NumberDistributionMessage;
      return Merit.Fair;
    }

    public static Merit Convert(BigInteger from, out DiscreteDistribution to, out string message)
    {
      // The range test runs before the cast, so the cast below never wraps around.
      if (from < int.MinValue || from > int.MaxValue)
      {
        message = "Uniform discrete distributions may not exceed extreme values of roughly 2 billion.";
        to = default;
        return Merit.Zilch;
      }

      to = DiscreteDistribution.CreateUniform(0, (int)from);
      message = NumberDistributionMessage;
      return Merit.Fair;
    }

    public static Merit Convert(double from, out DiscreteDistribution to, out string message)
    {
      if (from < int.MinValue || from > int.MaxValue)
      {
        message = "Uniform discrete distributions may not exceed extreme values of roughly 2 billion.";
        to = default;
        return Merit.Zilch;
      }

      to = DiscreteDistribution.CreateUniform(0, (int)Math.Round(from));
      message = NumberDistributionMessage;
      return Merit.Fair;
    }

    public static Merit Convert(Interval from, out DiscreteDistribution to, out string message)
    {
      // T0 and T1 are tested and passed in their own order, unlike the continuous overload, so the
      // interval from 5 to 2 gives CreateUniform(5, 2).
      if (from.T0 < int.MinValue || from.T0 > int.MaxValue || from.T1 < int.MinValue || from.T1 > int.MaxValue)
      {
        message = "Uniform discrete distributions may not exceed extreme values of roughly 2 billion.";
        to = default;
        return Merit.Zilch;
      }

      // Each end is rounded on its own, so 1.4 and 7.6 give 1 and 8; Math.Round defaults to
      // round-half-to-even, so 2.5 gives 2.
      var left = (int)Math.Round(from.T0);
      var right = (int)Math.Round(from.T1);

      to = DiscreteDistribution.CreateUniform(left, right);
      message = null;
      return Merit.Direct;
    }
  }
}
