/*
 * Turns numbers, intervals and continuous distributions into seeded RandomEngine generators and
 * into uniform continuous or discrete distributions. Wide inputs are narrowed toward int before
 * they reach the int overloads. Seeds are reduced by a remainder so that any value works, whereas
 * discrete distributions reject values outside the int range with an error from CustomError.
 * Doubles that become discrete limits are rounded with Math.Round, while doubles that become seeds
 * are truncated.
 */
using System;
using System.Linq;
using System.Numerics;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Random;
using static Grasshopper2.Maths;
using Rhino.Geometry;

namespace Grasshopper2.Types.ConversionMethods
{
  public class StatisticalConversions : ConversionRepository
  {
    [Merit(Merit.Direct), Explanation("Creates a random number generator seeded with the integer.")]
    public static void Convert(int from, out RandomEngine to)
    {
      to = new RandomEngine(Engine.Xoshiro256, from);
    }

    [Merit(Merit.Direct), Explanation("Creates a random number generator seeded with the integer.")]
    public static void Convert(BigInteger from, out RandomEngine to)
    {
      // The remainder after dividing by int.MaxValue always fits in an int and keeps the
      // dividend's sign; for example, 2147483653 leaves 6, so it seeds exactly like the integer 6.
      BigInteger x = BigInteger.DivRem(from, int.MaxValue, out BigInteger y);
      Convert((int)y, out to);
    }

    [Merit(Merit.Fair), Explanation("Creates a random number generator seeded with the integer.")]
    public static void Convert(double from, out RandomEngine to)
    {
      // Values strictly inside the int range are truncated toward zero by the cast, so 3.7 and 3.2
      // both seed with 3 and -3.7 seeds with -3. Larger values take the BigInteger remainder path,
      // while NaN and infinities fail both comparisons and reach the BigInteger constructor, which
      // throws OverflowException.
      if(from > int.MinValue && from < int.MaxValue)
      {
        Convert((int)from, out to);
      }
      else
      {
        Convert(new BigInteger(from), out to);
      }
    }

    [Merit(Merit.Fair), Explanation("Creates a uniform distribution from zero to the integer value.")]
    public static void Convert(int from, out ContinuousDistribution to)
    {
      // The integer is the upper limit and zero the lower one, so 10 gives a uniform range from 0
      // to 10.
      to = ContinuousDistribution.CreateUniform(0.0, from);
    }

    [Merit(Merit.Fair), Explanation("Creates a uniform distribution from zero to the integer value.")]
    public static void Convert(BigInteger from, out ContinuousDistribution to)
    {
      // The BigInteger is cast to double, so very large values lose precision.
      to = ContinuousDistribution.CreateUniform(0.0, (double)from);
    }

    [Merit(Merit.Fair), Explanation("Creates a uniform distribution from zero to the number value.")]
    public static void Convert(double from, out ContinuousDistribution to)
    {
      to = ContinuousDistribution.CreateUniform(0.0, from);
    }

    [Merit(Merit.Direct), Explanation("Creates a uniform distribution matching the interval range.")]
    public static void Convert(Interval from, out ContinuousDistribution to)
    {
      // Min and Max are used rather than T0 and T1, so a decreasing interval such as (5, 2) yields
      // the same range as (2, 5).
      to = ContinuousDistribution.CreateUniform(from.Min, from.Max);
    }


    [Merit(Merit.Fair), Explanation("Creates a uniform distribution from zero to the integer value.")]
    public static void Convert(int from, out DiscreteDistribution to)
    {
      to = DiscreteDistribution.CreateUniform(0, from);
    }

    [Merit(Merit.Fair), Explanation("Creates a uniform distribution from zero to the integer value.")]
    public static void Convert(BigInteger from, out DiscreteDistribution to)
    {
      // Out-of-range values throw here instead of wrapping, unlike the seed conversion, which
      // reduces them by remainder.
      if (from < int.MinValue || from > int.MaxValue)
        throw CustomError(typeof(BigInteger), typeof(DiscreteDistribution), "Uniform discrete distributions may not exceed extreme values of roughly 2 billion.");
      to = DiscreteDistribution.CreateUniform(0, (int)from);
    }

    [Merit(Merit.Fair), Explanation("Creates a uniform distribution from zero to the number value.")]
    public static void Convert(double from, out DiscreteDistribution to)
    {
      if (from < int.MinValue || from > int.MaxValue)
        throw CustomError(typeof(double), typeof(DiscreteDistribution), "Uniform discrete distributions may not exceed extreme values of roughly 2 billion.");
      // Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5 becomes 4.
      to = DiscreteDistribution.CreateUniform(0, (int)Math.Round(from));
    }

    [Merit(Merit.Direct), Explanation("Creates a uniform distribution matching the interval range.")]
    public static void Convert(Interval from, out DiscreteDistribution to)
    {
      if (from.Min < int.MinValue || from.Max > int.MaxValue)
        throw CustomError(typeof(Interval), typeof(DiscreteDistribution), "Uniform discrete distributions may not exceed extreme values of roughly 2 billion.");
      // Both limits are rounded to the nearest integer, so (1.4, 7.6) gives a discrete range from
      // 1 to 8.
      int min = (int)Math.Round(from.Min);
      int max = (int)Math.Round(from.Max);

      to = DiscreteDistribution.CreateUniform(min, max);
    }

    [Merit(Merit.Direct), Explanation("Rounds the limits of a uniform distribution to integers.")]
    public static void Convert(ContinuousDistribution from, out DiscreteDistribution to)
    {
      // The type check comes first, so a non-uniform distribution reports the type error even when
      // its limits are also out of range.
      if (from.Type != DistributionType.Uniform)
        throw CustomError(typeof(ContinuousDistribution), typeof(DiscreteDistribution), "Only uniform distributions can be converted into discrete ones.");

      if (from.Minimum < int.MinValue || from.Maximum > int.MaxValue)
        throw CustomError(typeof(ContinuousDistribution), typeof(DiscreteDistribution), "Uniform discrete distributions may not exceed extreme values of roughly 2 billion.");

      int min = (int)Math.Round(from.Minimum);
      int max = (int)Math.Round(from.Maximum);

      to = DiscreteDistribution.CreateUniform(min, max);
    }
  }
}
