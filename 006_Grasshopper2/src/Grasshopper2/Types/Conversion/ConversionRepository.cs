/*
 * Gives conversion repositories a way to register their public static methods with
 * ConversionServer, a zero test, and factories for ConversionException with uniform messages. The
 * factories return the exception instead of throwing it, so call sites write throw themselves.
 * Each factory fills blank display names with Naming.Format's lower-case plural form and prefixes
 * the message with the two type names joined by an arrow.
 */
using System;
using System.Reflection;

namespace Grasshopper2.Types.Conversion;

public abstract class ConversionRepository
{
  /// <summary>
  /// Returns how many methods the server accepted, not how many were inspected.
  /// </summary>
  internal int RegisterAllDelegates()
  {
    var n = 0;
    // Uses the runtime type, so a derived repository's methods are found; without
    // FlattenHierarchy, inherited statics such as the factories below are not listed.
    var ms = GetType().GetMethods(BindingFlags.Public | BindingFlags.Static);
    foreach (var m in ms)
    {
      if (ConversionServer.TryAddConversion(m))
        n++;
    }
    return n;
  }

  public const double ZeroTolerance = 1e-16;

  /// <summary>
  /// The bound is inclusive: 1e-16 and -1e-16 count as zero, 2e-16 does not.
  /// </summary>
  protected static bool IsZero(double value) => Math.Abs(value) <= ZeroTolerance;

  public static ConversionException CustomError(Type typeA, Type typeB, string message, string nameA = null, string nameB = null)
  {
    if (string.IsNullOrWhiteSpace(nameA))
      nameA = Naming.Format(typeA, Prose.GrammarNumber.Plural, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower);

    if (string.IsNullOrWhiteSpace(nameB))
      nameB = Naming.Format(typeB, Prose.GrammarNumber.Plural, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower);

    // message is a composite format string: {0} becomes nameA and {1} becomes nameB, so literal
    // braces must be doubled or string.Format throws.
    message = string.Format(message, nameA, nameB);
    // For example, typeof(double), typeof(int) and "Cannot use {0} here" give "Double → Int32.
    // Cannot use <nameA> here."; the final period is appended, so message should not end with one.
    message = typeA.Name + " → " + typeB.Name + ". " + message + ".";
    return new ConversionException(typeA, typeB, message);
  }

  /// <summary>
  /// Like CustomError but with a fixed sentence; the next three factories follow the same pattern
  /// and differ only in wording.
  /// </summary>
  public static ConversionException MissingConversion(Type typeA, Type typeB, string nameA = null, string nameB = null)
  {
    if (string.IsNullOrWhiteSpace(nameA))
      nameA = Naming.Format(typeA, Prose.GrammarNumber.Plural, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower);

    if (string.IsNullOrWhiteSpace(nameB))
      nameB = Naming.Format(typeB, Prose.GrammarNumber.Plural, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower);

    var message = typeA.Name + " → " + typeB.Name + ". " + $"Undefined conversion from {nameA} to {nameB}" + ".";
    return new ConversionException(typeA, typeB, message);
  }

  public static ConversionException InvalidConversion(Type typeA, Type typeB, string nameA = null, string nameB = null)
  {
    if (string.IsNullOrWhiteSpace(nameA))
      nameA = Naming.Format(typeA, Prose.GrammarNumber.Plural, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower);

    if (string.IsNullOrWhiteSpace(nameB))
      nameB = Naming.Format(typeB, Prose.GrammarNumber.Plural, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower);

    var message = typeA.Name + " → " + typeB.Name + ". " + $"Invalid {nameA} cannot be converted to {nameB}" + ".";
    return new ConversionException(typeA, typeB, message);
  }

  public static ConversionException InfiniteConversion(Type typeA, Type typeB, string nameA = null, string nameB = null)
  {
    if (string.IsNullOrWhiteSpace(nameA))
      nameA = Naming.Format(typeA, Prose.GrammarNumber.Plural, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower);

    if (string.IsNullOrWhiteSpace(nameB))
      nameB = Naming.Format(typeB, Prose.GrammarNumber.Plural, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower);

    var message = typeA.Name + " → " + typeB.Name + ". " + $"Infinite or partially infinite {nameA} cannot be converted to {nameB}" + ".";
    return new ConversionException(typeA, typeB, message);
  }

  public static ConversionException OverflowConversion(Type typeA, Type typeB, string nameA = null, string nameB = null)
  {
    if (string.IsNullOrWhiteSpace(nameA))
      nameA = Naming.Format(typeA, Prose.GrammarNumber.Plural, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower);

    if (string.IsNullOrWhiteSpace(nameB))
      nameB = Naming.Format(typeB, Prose.GrammarNumber.Plural, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower);

    var message = typeA.Name + " → " + typeB.Name + ". " + $"Conversion is not possible when {nameA} exceed the valid range of {nameB}" + ".";
    return new ConversionException(typeA, typeB, message);
  }
}
