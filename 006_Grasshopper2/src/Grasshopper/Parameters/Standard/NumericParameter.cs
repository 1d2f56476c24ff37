using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Types.Numeric.Data;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Extensions.IO;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Numeric;
using GrasshopperIO;
using Grasshopper.Parameters.Hierarchies;
using System;
using System.Numerics;
using System.Threading;
using Grasshopper.UI.Icon;

namespace Grasshopper.Parameters.Standard
{
  /// <summary>
  /// Represents a universal numeric parameter. (int, decimal, angle, complex, bigintegerX, mixed)
  /// </summary>
  [IoId("00000000-5BF5-4661-829C-98CF44FCA74B")]
  public class NumericParameter : Parameter
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="NumericParameter"/> class.
    /// </summary>
    public NumericParameter()
      : base(new UI.Nomen("Numeric", "Numeric value. This parameter supports many different kinds of numbers, including decimals, limitless integers, angles and complex numbers.", "Params", "Numeric", 0, UI.Rank.Obscure),
             Grasshopper.Parameters.Access.Tree)
    {
      // Only new instances allow every kind of number; the other constructors leave the filter at
      // its default.
      ExoticFilter = NumericFilter.All;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="NumericParameter"/> class.
    /// </summary>
    public NumericParameter(UI.Nomen nomen, Access access = Grasshopper.Parameters.Access.Tree)
      : base(nomen, access)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="NumericParameter"/> class.
    /// </summary>
    public NumericParameter(string name, string userName, string info, Access access = Grasshopper.Parameters.Access.Tree)
      : base(name, userName, info, access)
    {
    }

    /// <summary>
    /// For de-serialization purposes only.
    /// </summary>
    public NumericParameter(GrasshopperIO.IReader reader)
      : base(reader)
    {
      // Files saved without this item load with the None filter, so exotic types are narrowed.
      if (reader.HasItem("ExoticFilter"))
        ExoticFilter = (NumericFilter)reader.Integer32("ExoticFilter");
      else
        ExoticFilter = NumericFilter.None;
    }

    /// <inheritdoc />
    public override void Store(GrasshopperIO.IWriter writer)
    {
      base.Store(writer);
      writer.Integer32("ExoticFilter", (int)ExoticFilter);
    }

    /// <summary>
    /// Gets or sets a value that determines the scope of numeric data.
    /// </summary>
    public NumericFilter ExoticFilter { get; set; }

    /// <summary>
    /// Decides which tree items need converting, then narrows them to the kinds the filter allows.
    /// </summary>
    private class TypeChecker
    {
      private readonly bool _allowAngles;
      private readonly bool _allowComplex;
      private readonly bool _allowBigInteger;

      public TypeChecker(NumericFilter filter)
      {
        _allowAngles = filter.HasFlag(NumericFilter.Angle);
        _allowComplex = filter.HasFlag(NumericFilter.Complex);
        _allowBigInteger = filter.HasFlag(NumericFilter.BigInteger);
      }

      /// <summary>
      /// Returns true when an item must pass through Convert. Plain ints and doubles never do.
      /// </summary>
      public bool Predicate(object item)
      {
        switch (NumberLikeData.IsNumeric(item))
        {
          case NumberLikeType.Integer:
            // Bypass Convert()
            return false;
          case NumberLikeType.Decimal:
            // Bypass Convert()
            return false;
          case NumberLikeType.IntegerX:
            if (_allowBigInteger)
            {
              BigInteger cast = (BigInteger)item;
              // An in-range big integer is still converted so that it shrinks to an int.
              if (cast >= int.MinValue && cast <= int.MaxValue)
                return true;
              return false;
            }
            return true;
          case NumberLikeType.Complex:
            if (_allowComplex)
              return false;
            return true;
          case NumberLikeType.Angle:
            if (_allowAngles)
              return false;
            return true;
          case NumberLikeType.None:
            return true;
        }

        return true;
      }

      public object Convert(object item)
      {
        if (!_allowAngles && item is Angle)
        {
          Angle cast = (Angle)item;
          return cast.Radians;
        }

        if (!_allowComplex && item is Complex)
        {
          Complex cast = (Complex)item;
          return cast.Real;
        }

        // An in-range big integer always becomes an int. An out-of-range one becomes a double, or
        // stays whole when big integers are allowed.
        if (item is BigInteger)
        {
          BigInteger cast = (BigInteger)item;
          if (cast >= int.MinValue && cast <= int.MaxValue)
            return (int)cast;
          if (!_allowBigInteger)
            return (double)cast;
        }

        int integer;
        double number;
        Angle angle;
        Complex complex;
        BigInteger integerX;

        var type = NumberLikeData.Convert(item, out integer, out number, out angle, out complex, out integerX);

        switch (type)
        {
          case NumberLikeType.None:
            // Non-numeric items become a null pear instead of throwing.
            return Pear<object>.Null;
          case NumberLikeType.Integer:
            return integer;
          case NumberLikeType.Decimal:
            return number;
          case NumberLikeType.IntegerX:
            // IntegerX reaches here only from the conversion server or string parsing; when big
            // integers are not allowed, this recursion turns it into a double.
            return _allowBigInteger ? integerX : Convert(integerX);
          case NumberLikeType.Complex:
            return _allowComplex ? (object)complex : complex.Real;
          case NumberLikeType.Angle:
            return _allowAngles ? (object)angle : angle.Radians;
          default:
            throw new ArgumentOutOfRangeException();
        }
      }
    }

    /// <inheritdoc />
    protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
    {
      // Trees that are not typed as object pass through unchanged.
      Grasshopper.Data.Tree<object> t = intermediateResult.Tree() as Data.Tree<object>;
      if (t == null) return base.ProcessResult(solution, intermediateResult);

      var checker = new TypeChecker(ExoticFilter);

      t = t.ModifyItems((Func<object, bool>)null, checker.Predicate, checker.Convert, null, CancellationToken.None);
      intermediateResult.SetTree(t);
      return base.ProcessResult(solution, intermediateResult);
    }

    /// <inheritdoc />
    protected override UI.Icon.IIcon IconInternal
    {
      get { return UI.Icon.StandardIcons.Parameters.Numeric(); }
    }

    /// <summary>
    /// Replace this parameter's persistent data with a list of contiguous whole numbers.
    /// </summary>
    /// <remarks>
    /// Note that the list will not be wrapped in a branch.
    /// </remarks>
    public NumericParameter Set(params int[] integers)
    {
      // Items go under path zero; Tree<int> is stored through the weakly typed setter.
      PersistentDataWeak = Data.Tree<int>.Empty.Add(Data.Path.Zero, integers);
      return this;
    }

    /// <summary>
    /// Replace this parameter's persistent data with a list of contiguous decimal numbers.
    /// </summary>
    /// <remarks>
    /// Note that the list will not be wrapped in a branch.
    /// </remarks>
    public NumericParameter Set(params double[] numbers)
    {
      PersistentDataWeak = Data.Tree<double>.Empty.Add(Data.Path.Zero, numbers);
      return this;
    }
  }
}
