using System.Numerics;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;

namespace Grasshopper2.Expressions;

/// <summary>
/// Represents a recurrently defined infinite integral or real valued sequence.
/// </summary>
public sealed class Sequence
{
  #region constructor

  private Sequence(Expression expression)
  {
    Expression = expression;
  }

  /// <summary>
  /// Tries to create a new sequence given its recurrent expression.
  /// </summary>
  /// <param name="notation">Text notation.</param>
  /// <param name="failure">String to receive a human readable error description or null.</param>
  /// <returns>New sequence instance or null on error.</returns>
  public static Sequence TryCreate(string notation, out string failure)
  {
    Expression expression = Expression.TryCreate(notation, out failure);

    if (expression == null) return null;

    return new Sequence(expression);
  }

  #endregion

  #region properties

  /// <summary>
  /// Gets the actual recurrence expression.
  /// </summary>
  public Expression Expression { get; }

  /// <summary>
  /// Gets a value indicating whether this is a recurrance serie's attractor expression.
  /// This means the expression references the <b>S</b> or <b>Q</b> variable.
  /// </summary>
  public bool IsSelfReferential
  {
    get
    {
      if (Expression == null) return false;

      foreach (string undecl in Expression.Undeclareds)
      {
        if (string.Equals(undecl, "S", StringComparison.Ordinal)) return true;

        if (string.Equals(undecl, "Q", StringComparison.Ordinal)) return true;
      }

      return false;
    }
  }

  #endregion

  /// <summary>
  /// Constructs a sequence of specified length.
  /// </summary>
  /// <param name="initial">Genesis of the sequence.</param>
  /// <param name="count">Number of items to construct.</param>
  /// <returns>An array of numeric values.</returns>
  public Array Construct(Array initial, int count)
  {
    // Slot k-1 holds term k (1-based); any slots the initial terms do not fill start as null.
    object[] seq = new object[count];
    int index = 0;

    if (!initial.IsNullOrEmpty())
    {
      foreach (object instance in initial)
      {
        NumberLikeType type = NumberLikeData.CastOrConvert(
          instance,
          out int iPart,
          out double dPart,
          out Angle angle,
          out Complex _,
          out BigInteger xPart
        );

        switch (type)
        {
          case NumberLikeType.Integer:
            seq[index++] = (BigInteger)iPart;
            break;

          case NumberLikeType.IntegerX:
            seq[index++] = xPart;
            break;

          case NumberLikeType.Decimal:
            seq[index++] = dPart;
            break;

          default:
            throw new ArgumentException(
              "The initial sequence may only contain decimal or integer numbers."
            );
        }
      }
    }

    // Moves index from "terms filled" to the 1-based number of the first term to compute. With 2
    // initial terms and count 5, terms 3, 4 and 5 are evaluated.
    index++;

    Sq s = new Sq(seq);
    Qq q = new Qq(seq);

    // S and Q share the same array as seq, so every term written below is at once visible to later
    // evaluations.
    Resolver resolver = Resolver.Empty.Append("S", s).Append("Q", q);

    for (; index <= count; index++)
    {
      // CurrentN stops S from reading the term being computed or any later term, and limits Q's
      // search to earlier terms.
      s.CurrentN = index;
      q.CurrentN = index;

      object value;

      try { value = Expression.Evaluate(resolver.Append("n", index)); }
      catch (Exception e)
      {
        // If evaluation failed because doubles and BigIntegers were mixed, convert the BigIntegers
        // in the sequence into doubles and evaluate again, otherwise let the exception through.
        if (e.Message.Contains("double") && e.Message.Contains("BigInteger"))
        {
          // The conversion is permanent for the rest of this call, so later terms are evaluated
          // against doubles too.
          for (int i = 0; i < seq.Length; i++)
          {
            object item = seq[i];
            if (item is BigInteger bi) seq[i] = (double)bi;
          }

          value = Expression.Evaluate(resolver.Append("n", index));
        }

        else throw;
      }

      switch (value)
      {
        case int iPart:
          seq[index - 1] = (BigInteger)iPart;
          break;

        case BigInteger xPart:
          seq[index - 1] = xPart;
          break;

        case double dPart:
          // Whole-valued doubles are stored as BigInteger, so 4.0 becomes 4 and later terms stay
          // integral where possible.
          if (dPart.IsInteger64()) seq[index - 1] = (BigInteger)dPart;
          else seq[index - 1] = dPart;
          break;

        default:
          throw new ArgumentException("Sequence must always generate numeric values.");
      }
    }

    return seq;
  }

  #region data storage

  /// <summary>
  /// Provides the head of the sequence.
  /// </summary>
  public sealed class Sq
  {
    private readonly object[] _sequence;

    internal Sq(object[] sequence)
    {
      _sequence = sequence;
    }

    /// <summary>
    /// Gets or sets current element.
    /// </summary>
    public int CurrentN { get; set; }

    /// <summary>
    /// Gets a 1 based indexer to acces the head of the sequence.
    /// </summary>
    /// <param name="index">1-based index of the element to retrieve.</param>
    /// <returns>Element at the specified index.</returns>
    public object this[BigInteger index]
    {
      get
      {
        // Indices at or below zero read as 0, which lets a formula such as S[n-1] run before any
        // initial terms exist.
        if (index <= 0) return 0;

        if (index == CurrentN) throw new IndexOutOfRangeException("The head of a sequence may not be self-referential.");
        if (index > CurrentN) throw new IndexOutOfRangeException("The head of a sequence may not reference upcoming elements.");

        // The checks above keep index below CurrentN, which is at most count, so the narrowing
        // cast fits the array.
        return _sequence[(int)index - 1];
      }
    }

    /// <summary>
    /// Gets a 1 based indexer to acces the head of the sequence.
    /// </summary>
    /// <param name="index">1-based index of the element to retrieve.</param>
    /// <returns>Element at the specified index.</returns>
    public object this[int index]
    {
      get
      {
        if (index <= 0) return 0;

        if (index == CurrentN) throw new IndexOutOfRangeException("The head of a sequence may not be self-referential.");
        if (index > CurrentN) throw new IndexOutOfRangeException("The head of a sequence may not reference upcoming elements.");

        return _sequence[index - 1];
      }
    }
  }

  /// <summary>
  /// Performs membership look-ups on the head of the sequence.
  /// To pass this test the sequence must already have resolved elements for asked for indices.
  /// So for example, if the same is 1, 2, 3, 4, 5, ...
  /// You'll be able to ask for Q[3] because at index 3 there exists a value of 3.
  /// </summary>
  public sealed class Qq
  {
    private readonly object[] _sequence;

    internal Qq(object[] sequence)
    {
      _sequence = sequence;
    }

    /// <summary>
    /// Gets or sets the current serie index.
    /// </summary>
    public int CurrentN { get; set; }

    /// <summary>
    /// Gets true if the value exists inside the resolved serie.
    /// </summary>
    /// <param name="value">Integer or double cast value.</param>
    /// <returns>True if used sequence value is x, otherwise false.</returns>
    public bool this[object value]
    {
      get
      {
        // Searches only terms 1 to CurrentN-1, newest first, and never the term being computed.
        for (int i = CurrentN - 1; i >= 0; i--)
        {
          if (SmartEquals(value, _sequence[i])) return true;
        }

        return false;
      }
    }

    private static bool SmartEquals(object a, object b)
    {
      // int and BigInteger values are compared as BigInteger, so 3 and (BigInteger)3 are equal.
      if (a is int aInt) a = (BigInteger)aInt;
      if (b is int bInt) b = (BigInteger)bInt;

      if (a is BigInteger aX)
      {
        if (b is BigInteger bX) return aX == bX;

        // A double only matches an integer when it lies within 16 representable values
        // of its rounded value.
        if (b is double bD)
        {
          double rounded = Math.Round(bD);
          if (rounded.NumbersBetween(bD) >= 16L) return false;

          return aX == (BigInteger)rounded;
        }

        return false;
      }

      if (a is double aD)
      {
        if (b is BigInteger bX)
        {
          double rounded = Math.Round(aD);
          if (rounded.NumbersBetween(aD) >= 16L) return false;

          return bX == (BigInteger)rounded;
        }

        // Two doubles match when fewer than 16 representable values lie between them, which allows
        // for rounding noise.
        if (b is double bD) return aD.NumbersBetween(bD) < 16L;
      }

      return false;
    }
  }

  #endregion
}
