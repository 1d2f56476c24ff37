using Grasshopper2.Types.Conversion;
using static Grasshopper2.Prose;
using System;

namespace Grasshopper2.Types.Conversion
{
  /// <summary>
  /// Provides conversions between objects of strong types.
  /// </summary>
  public sealed class ConversionAction<TSource, TTarget> : ConversionAction
  {
    /// <summary>
    /// Constructs a new instance.
    /// </summary>
    /// <param name="source">Source data type.</param>
    /// <param name="target">Target data type.</param>
    /// <param name="merit">Score value, higher score values are preferred.</param>
    /// <param name="explanation">Additional information.</param>
    /// <param name="method">Method to convert TSource to TTarget.</param>
    public ConversionAction(Type source, Type target, Merit merit, string explanation, ConversionDelegate<TSource, TTarget> method) : base(source, target, merit, explanation)
    {
      // A null method is rejected here, so Method is never null.
      Method = method ?? throw new ArgumentNullException("method");
    }

    /// <summary>
    /// Gets the internal delegate used to perform the conversion.
    /// </summary>
    public ConversionDelegate<TSource, TTarget> Method { get; }
    /// <summary>
    /// Performs the actual conversion.
    /// </summary>
    public override void ConvertWeak(object from, out object to)
    {
      // The cast throws if the value is not a TSource. TryConvertWeak turns that exception into
      // false.
      Method((TSource)from, out TTarget t);
      to = t;
    }

    /// <summary>
    /// Performs the strongly typed conversion.
    /// </summary>
    public void Convert(TSource from, out TTarget to) => Method(from, out to);

    /// <summary>
    /// Performs the strongly typed conversion.
    /// </summary>
    public bool TryConvert(TSource source, out TTarget target)
    {
      try
      {
        Convert(source, out target);
        return true;
      }
      catch
      {
        target = default;
        return false;
      }
    }

    /// <summary>
    /// Performs the strongly typed conversion.
    /// </summary>
    public bool TryConvert(TSource source, out TTarget target, out string failure)
    {
      try
      {
        Convert(source, out target);
        failure = null;
        return true;
      }
      catch (Exception e)
      {
        failure = e.Message;
        target = default;
        return false;
      }
    }

    internal static ConversionAction<TSource, TTarget> CreateDirectCast()
    {
      // Both type names are formatted first so they can appear in the error and in the
      // explanation.
      string n1 = Naming.Format<TSource>(GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower);
      string n2 = Naming.Format<TTarget>(GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower);

      // A direct cast is only allowed when TSource is assignable to TTarget, for example a string
      // to object.
      if (!typeof(TTarget).IsAssignableFrom(typeof(TSource)))
        throw new ArgumentException("Values of type '" + n1 + "' are not compatible with the '" + n2 + "' type.");

      // Going through object lets the generic cast compile. A value type is boxed and then unboxed
      // or kept boxed to match TTarget.
      return new ConversionAction<TSource, TTarget>(typeof(TSource), typeof(TTarget), Merit.Direct, "Direct conversion from " + n1 + " to " + n2 + ".", (TSource from, out TTarget to) => to = (TTarget)(object)from);
    }

  }
}
