/*
 * Stores mixed numeric values and, after each solution, rewrites every item so that only the
 * numeric kinds allowed by the exotic filter remain. Integers and decimals always pass; limitless
 * integers, angles and complex numbers are either kept or reduced to plainer numbers. Items that
 * are not yet numeric are first converted by NumberLikeData.Convert and then filtered the same
 * way; items that cannot be converted become null.
 */
using System.Numerics;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Assistants;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Parameters.Standard
{
  /// <summary>
  /// Represents a sequence of numeric values of various kinds, such as integers,
  /// decimals, limitless integers, angles and complex numbers. The exotic filter
  /// determines which of the less common kinds are kept as they are.
  /// </summary>
  [Author("JaneQ"), IoId("00000000-5BF5-4661-829C-98CF44FCA74B")]
  public class NumericParameter : Parameter
  {
    public NumericParameter() : base(new Nomen("Numeric", $"Numeric value. This parameter supports many " +
      $"different kinds of numbers, including decimals, limitless integers, angles and complex numbers.",
      StandardCategories.Params, StandardCategories.Numeric,
      0, Rank.Obscure))
    {
      // Only this constructor enables every exotic kind; the other constructors leave the filter
      // at its default value.
      this.ExoticFilter = NumericFilter.All;
    }
    
    public NumericParameter(Nomen nomen, Access access = Access.Tree) : base(nomen, access)
    {}
    public NumericParameter(string name, string userName, string info, Access access = Access.Tree) :
      base(name, userName, info, access)
    {}

    public NumericParameter(IReader reader) : base(reader)
    {
      if (reader.HasItem("ExoticFilter"))
      {
        this.ExoticFilter = (NumericFilter) reader.Integer32("ExoticFilter");
      }
      else
      {
        // Files without a stored filter load with no exotic kinds allowed.
        this.ExoticFilter = NumericFilter.None;
      }
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Integer32("ExoticFilter", (int) this.ExoticFilter);
    }

    public NumericFilter ExoticFilter { get; set; }

    public override ITypeAssistant? TypeAssistantWeak => new NumericTypeAssistant(this.ExoticFilter);

    protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
    {
      // Take all items and ensure they conform to our exotic filter.
      var intermediateStructure = intermediateResult.Tree();
      if (intermediateStructure != null && intermediateStructure.PathCount > 0)
      {
        var checker = new TypeChecker(this.ExoticFilter);
        // The solution token is passed to the tree conversion.
        intermediateStructure = intermediateStructure.ConvertItems(checker.Convert, null, solution.Token);
        intermediateResult.SetTree(intermediateStructure);
      }

      return intermediateResult;
    }

    private class TypeChecker
    {
      private readonly bool _allowAngles, _allowComplex, _allowBigInteger;

      public TypeChecker(NumericFilter filter)
      {
        _allowAngles = filter.HasFlag(NumericFilter.Angle);
        _allowComplex = filter.HasFlag(NumericFilter.Complex);
        _allowBigInteger = filter.HasFlag(NumericFilter.BigInteger);
      }

      public object Convert(object item)
      {
        switch (NumberLikeData.IsNumeric(item))
        {
          case NumberLikeType.Integer: return item;
          case NumberLikeType.Decimal: return item;
          case NumberLikeType.IntegerX:
            {
              var bigint = (BigInteger) item;
              // A limitless integer that fits in 32 bits always becomes an int, even when
              // limitless integers are allowed.
              if (bigint >= int.MinValue && bigint <= int.MaxValue)
                return (int) bigint;

              // Outside the int range and not allowed, it becomes a double, e.g. 2^40 gives
              // 1099511627776.0, with precision loss beyond about 16 digits.
              if (!_allowBigInteger)
                return (double)bigint;

              return item;
            }
          case NumberLikeType.Complex:
            {
              if (_allowComplex) return item;
              var cpx = (System.Numerics.Complex) item;
              // The imaginary part is dropped, e.g. 3+4i becomes 3.
              return cpx.Real;
            }
          case NumberLikeType.Angle:
            {
              if (_allowAngles) return item;
              var ang = (Angle) item;
              // Angles are reduced to degrees, not radians, e.g. an angle of π/2 radians becomes
              // 90.
              return ang.Degrees;
            }
          default:
            {
              switch (NumberLikeData.Convert(item, out int int32, out var f64, out Angle ang, out System.Numerics.Complex cpx, out BigInteger bigint))
              {
                case NumberLikeType.Integer: return int32;
                case NumberLikeType.Decimal: return f64;
                // Exotic results are passed back through Convert so the filter still applies; they
                // are now number-like, so the recursion ends after one step.
                case NumberLikeType.IntegerX: return Convert(bigint);
                case NumberLikeType.Complex: return Convert(cpx);
                case NumberLikeType.Angle: return Convert(ang);
                default: return null;
              }
            }
        }
      }
    }

    protected override IIcon IconInternal => StandardIcons.Parameters.Numeric;

    public NumericParameter Set(params int[] integers)
    {
      // Replaces all persistent data with one branch at Path.Zero and returns this for chaining.
      this.PersistentDataWeak = Tree<int>.Empty.Add(Path.Zero, integers);
      return this;
    }

    public NumericParameter Set(params double[] numbers)
    {
      this.PersistentDataWeak = Tree<double>.Empty.Add(Path.Zero, numbers);
      return this;
    }
  }
}
