/*
 * Computes the digit sum and digit root of one numeric input and writes them to two integer
 * outputs. Process coerces the input to a BigInteger, rounding non-whole decimals with a warning.
 * It then strips the sign, sums the decimal digits, and keeps re-summing until one digit remains.
 * The sign is put back on both results.
 */
using System;
using System.Numerics;

using Grasshopper2.Components;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using GrasshopperIO;

using Grasshopper2.Extensions;

namespace MathsComponents.NumberTheory
{
  [IoId("00000000-3239-4c18-865c-0deadfebe06f")]
  [Author("ObleDor")]
  public sealed class DigitSum : Component
  {
    public DigitSum()
      : base(new Grasshopper2.UI.Nomen("Digit Sum", "Compute the digit sum of an integer.", "Maths", "Special", 2, Grasshopper2.UI.Rank.Obscure, "ccc"))
    { }
    public DigitSum(IReader reader) : base(reader) { }

    #region Inputs and Outputs
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddNumeric("Integer", "In", "Integer for digit summation.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MayBeNull)
            .Set(12345).ExoticFilter = NumericFilter.Complex;
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInteger("Digit Sum", "Ds", "Sum of all the digits of the input value.", Grasshopper2.Parameters.Access.Item);
      outputs.AddInteger("Digit Root", "Dr", "Recursive sum of all the digits of the input value with only remaining digit.", Grasshopper2.Parameters.Access.Item);
    }
    #endregion
    protected override void Process(Grasshopper2.Components.IDataAccess access)
    {
      #region Inputs
      if (!access.GetItem(0, out object value)) return;

      // Convert any numerically coercible input to an integer.
      var type = NumberLikeData.CastOrConvert(value, out int @int, out double dbl, out Angle _, out Complex _, out BigInteger bi);

      BigInteger number;

      // Only whole values go on; any kind of number-like input not listed here throws.
      switch(type)
      {
        case NumberLikeType.Integer:
        case NumberLikeType.IntegerX:
          // IntegerX is the big-integer case, so its value comes from bi rather than the 32-bit
          // @int.
          number = type == NumberLikeType.Integer ? @int : bi;
          break;

        case NumberLikeType.Decimal:
          if (dbl.IsInteger64()) number = (BigInteger)dbl;
          else
          {
            access.AddWarning("Decimal input.", "Digit sums can only be computed for integer values.");
            // Math.Round uses banker's rounding, so 2.5 becomes 2 and 3.5 becomes 4, while 3.7
            // becomes 4.
            number = (BigInteger)Math.Round(dbl);
          }
          break;

        case NumberLikeType.None:
          return;

        default: throw new ArgumentOutOfRangeException();
      }
      #endregion
      // By convention, the digit sum of a negative number carries the minus sign.
      int sign = 1;
      // For -12345 the sign is kept as -1 and the digits of 12345 are summed; zero stays positive.
      if(number < 0)
      {
        sign = -1;
        number = BigInteger.Abs(number);
      }

      #region Outputs
      // The digit string must hold only decimal digits, which is why the sign was removed first;
      // 12345 gives 1+2+3+4+5 = 15.
      int ds = Sum(number.ToStringCancellable(access.Solution.Token));
      access.SetItem(0, sign * ds);

      // The digit root is the recursive digit sum, which is the integer between 0 and 9 that a number is congruent to modulo 9.
      int dr = ds;
      while (dr.ToString().Length > 1) dr = Sum(dr.ToString());

      // Continuing the example, 15 is re-summed to 6, so -12345 yields -15 and -6.
      access.SetItem(1, sign * dr);
      #endregion

      #region Local methods
      // Each character's offset from '0' is its digit value, so "907" sums to 16.
      static int Sum(string digits)
      {
        int sum = 0;

        foreach (char digit in digits)
          sum += digit - '0';

        return sum;
      }
      #endregion
    }
  }
}
