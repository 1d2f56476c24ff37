using Grasshopper2.Data;
using Grasshopper2.UI;
using System;
using System.Reflection;


#nullable enable

namespace Grasshopper2.Types.Assistant
{
  /// <summary>
  /// Some helpful extension methods.
  /// </summary>
  public static class TypeAssistantExtensionMethods
  {
    /// <summary>
    /// Describes the primary aspect of an instance.
    /// </summary>
    /// <param name="pear">Pear to describe.</param>
    /// <param name="prefix">Optional prefix. Empty or null string is acceptable.</param>
    /// <param name="suffix">Optional suffix. Empty or null string is acceptable.</param>
    /// <returns>A lazy string.</returns>
    public static LazyString DescribeLazyPrimary(this ITypeAssistant assistant, IPear pear, string? prefix = null, string? suffix = null)
    {
      // Null affixes are normalised to empty here, which also keeps the lazy delegate below free
      // of null checks.
      prefix = prefix ?? string.Empty;
      suffix = suffix ?? string.Empty;

      // Empty pears never reach DescribePrimary. They are described from the type name alone, for
      // example "Null point". The suffix is not added.
      if (pear is null)
        return new LazyString(prefix + "Null " + assistant.Name.ToLowerInvariant());

      // If assistant has the [SlowDescription] attribute set, don't attempt to format procedurally.
      var attr = assistant
        .GetType()
        .GetCustomAttribute<SlowDescriptionAttribute>();

      // Without the attribute the text is computed now. With it, a placeholder is shown until the
      // delegate is evaluated.
      if (attr == null)
        return new LazyString(prefix + assistant.DescribePrimary(pear) + suffix);
      else
        return new LazyString(prefix + "formatting..." + suffix,
          delegate
          {
            return prefix + assistant.DescribePrimary(pear) + suffix;
          });
    }

    /// <summary>
    /// Describes the secondary aspect of an instance, which is commonly shown in a tooltip
    /// or as the second line of a description.
    /// </summary>
    /// <param name="pear">Pear to describe.</param>
    /// <returns>A lazy string, which is empty if there are no secondary details.</returns>
    public static LazyString DescribeLazySecondary(this ITypeAssistant assistant, IPear pear)
    {
      if (pear is null)
        return new LazyString(string.Empty);

      // If assistant has the [SlowDescription] attribute set, don't attempt to format procedurally.
      var attr = assistant
        .GetType()
        .GetCustomAttribute<SlowDescriptionAttribute>();

      // Null results are turned into empty strings, because "empty" is the convention for "no
      // secondary details".
      if (attr == null)
        return new LazyString(assistant.DescribeSecondary(pear) ?? string.Empty);
      else
        return new LazyString(string.Empty,
          delegate
          {
            return assistant.DescribeSecondary(pear) ?? string.Empty;
          });
    }

    /// <summary>
    /// Describes both the primary and the secondary aspect of an instance.
    /// </summary>
    /// <param name="pear">Pear to describe.</param>
    /// <param name="prefix">Optional prefix. Empty or null string is acceptable.</param>
    /// <param name="suffix">Optional suffix. Empty or null string is acceptable.</param>
    /// <returns>A pair of lazy strings.</returns>
    public static LazyStrings DescribeLazyBoth(this ITypeAssistant assistant, IPear pear, string? prefix = null, string? suffix = null)
    {
      // prefix may be null here. String concatenation treats null as empty, so "Null " is still
      // produced.
      if (pear is null)
        return new LazyStrings(prefix + "Null " + assistant.Name.ToLowerInvariant());

      // If assistant has the [SlowDescription] attribute set, don't attempt to format procedurally.
      var attr = assistant
        .GetType()
        .GetCustomAttribute<SlowDescriptionAttribute>();

      if (attr == null)
      {
        string primary = prefix + assistant.DescribePrimary(pear) + suffix;
        string? secondary = assistant.DescribeSecondary(pear) ?? string.Empty;
        // A secondary text identical to the primary one is dropped, so the same line is not shown
        // twice. The prefix and suffix are part of the primary text, so they usually prevent a
        // match.
        if (string.Equals(primary, secondary))
          secondary = null;
        return new LazyStrings(primary, secondary);
      }
      else
        return new LazyStrings(assistant.DescribeLazyPrimary(pear, prefix, suffix), assistant.DescribeLazySecondary(pear));
    }

    /// <summary>
    /// Shapes a description of the given type and instance with as much detail
    /// as possible.
    /// </summary>
    public static string ToStringWithFallback(this ITypeAssistant assistant, IPear pear)
    {
      // A null or empty pear gives an empty string. It is not described as "Null …" as the lazy
      // helpers do.
      if (pear is null)
        return string.Empty;

      if (assistant.ZupportsRoundTripping)
        return assistant.Format(pear.Item) ?? string.Empty;

      // With no round tripping, the prose description is used. This description may be unsuitable
      // for parsing back.
      return assistant.DescribePrimary(pear) ?? string.Empty;
    }
  }
}
