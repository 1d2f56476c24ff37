using System;

namespace Grasshopper2.Types.Conversion
{
  /// <summary>
  /// Provides conversions between objects.
  /// </summary>
  public abstract class ConversionAction
  {
    const string NoDetailsMessage = "No details are known about this conversion.";

    /// <summary>
    /// Perform the actual conversion.
    /// </summary>
    public abstract void ConvertWeak(object value, out object result);

    /// <summary>
    /// Constructs a new instance.
    /// </summary>
    /// <param name="source">Source data type.</param>
    /// <param name="target">Target data type.</param>
    /// <param name="merit">Score value, higher score values are better used.</param>
    /// <param name="explanation">Additional information.</param>
    protected ConversionAction(Type source, Type target, Merit merit, string explanation)
    {
      SourceType = source;
      TargetType = target;
      Merit = merit;
      // A blank explanation is replaced with the standard message, and any other explanation is
      // trimmed.
      if (string.IsNullOrWhiteSpace(explanation))
        Explanation = NoDetailsMessage;
      else
        Explanation = explanation.Trim();
    }

    /// <summary>
    /// Gets information about the typical use case for this method.
    /// </summary>
    public Merit Merit { get; }
    /// <summary>
    /// Gets additional information about the conversion. Best used for debugging.
    /// </summary>
    public string Explanation { get; }

    /// <summary>
    /// Gets the type of values which are valid sources for this conversion method.
    /// </summary>
    public Type SourceType { get; }
    /// <summary>
    /// Gets the type of values which this method produces.
    /// </summary>
    public Type TargetType { get; }

    /// <summary>
    /// True if this conversion was inferred from type parameters.
    /// </summary>
    public bool Derived { get; internal set; }

    /// <summary>
    /// Perform a weakly typed conversion.
    /// </summary>
    public bool TryConvertWeak(object source, out object target)
    {
      // Any exception becomes a false result with a null target.
      try
      {
        ConvertWeak(source, out target);
        return true;
      }
      catch
      {
        target = null;
        return false;
      }
    }

    /// <summary>
    /// Perform a weakly typed converstion.
    /// </summary>
    public bool TryConvertWeak(object source, out object target, out string failure)
    {
      try
      {
        ConvertWeak(source, out target);
        failure = null;
        return true;
      }
      catch (Exception e)
      {
        // The exception message is passed out as the failure text.
        failure = e.Message;
        target = null;
        return false;
      }
    }

    /// <summary>
    /// Perform a conversion using a corresponding method.
    /// </summary>
    public static bool TryDelegate<TSource, TTarget>(ConversionDelegate<TSource, TTarget> method, TSource source, out TTarget target)
    {
      try
      {
        method(source, out target);
        return true;
      }
      catch
      {
        target = default;
        return false;
      }
    }

    /// <summary>
    /// Performs a conversion using a corresponding method, also returns merit and explanation.
    /// </summary>
    public static bool TryDelegate<TSource, TTarget>(ConversionDelegate<TSource, TTarget> method, TSource source, out TTarget target, out Merit merit, out string explanation)
    {
      try
      {
        method(source, out target);
        // A Merit attribute is required. Without one the result is false even though the
        // conversion already ran and target is set.
        if (Attribute.GetCustomAttribute(method.Method, typeof(MeritAttribute)) is MeritAttribute m)
          merit = m.Merit;
        else
        {
          merit = Merit.Zilch;
          explanation = "Conversion method lacks a Merit attribute.";
          return false;
        }

        // The Explanation attribute is optional, and a blank value falls back to the standard
        // message.
        if (Attribute.GetCustomAttribute(method.Method, typeof(ExplanationAttribute)) is ExplanationAttribute e)
          explanation = e.Explanation;
        else
          explanation = default;

        if (string.IsNullOrWhiteSpace(explanation))
          explanation = NoDetailsMessage;
        return true;
      }
      catch (Exception e)
      {
        // If the delegate throws, the result is false, merit is Zilch and the explanation is the
        // exception message.
        target = default;
        merit = Merit.Zilch;
        explanation = e.Message;
        return false;
      }
    }

  }
}
