using System;

using Grasshopper.Extensions;

namespace Grasshopper.Data.Mapping
{
  /// <summary>
  /// Provides a mapping from a source <see cref="Map"/> to a target <see cref="Map"/>.
  /// </summary>
  public sealed class Mapping
  {
    #region [constants  ]
    public const string MappingOperatorLong = "->";
    public const char MappingOperatorShort = '→';
    #endregion
    #region [constructor]
    /// <summary>
    /// Mapping constructor. Both arguments must be non-null.
    /// </summary>
    /// <param name="source">The source map declaration.</param>
    /// <param name="target">The target map declaration.</param>
    /// <exception cref="System.ArgumentNullException">Thrown whenever either <paramref name="source"/>
    /// or <paramref name="target"/> is a null reference.</exception>
    public Mapping(Map source, Map target)
    {
      Source = source ?? throw new ArgumentNullException(nameof(source));
      Target = target ?? throw new ArgumentNullException(nameof(target));
    }
    /// <summary>
    /// Mapping constructor.
    /// </summary>
    /// <param name="description">The description to parse into source and target.</param>
    /// <exception cref="System.ArgumentNullException">Thrown whenever <paramref name="description"/> is either null or empty.</exception>
    /// <exception cref="MappingException">Thrown whenever <paramref name="description"/> could not be
    /// split into valid source and target members.</exception>
    public Mapping(string description)
    {
      // Whitespace-only text is reported as a null argument, not as a MappingException.
      if (string.IsNullOrWhiteSpace(description)) { throw new ArgumentNullException(nameof(description)); }

      // Find the mask over the description.
      var mask = Prose.MaskCsCode(description);

      // Split and parse source and target.
      int[] separators = description.Find(MappingOperatorShort, mask);
      // The arrow character is tried first; exactly one unmasked occurrence is required, so
      // "a→b→c" falls through to the "->" form.
      if (separators.Length == 1)
      {
        // The separator index itself is excluded from both segments, leaving only source and
        // target text.
        string[] components = description.Split(separators, SplitOptions.SegmentsBetweenIndices);
        if (components.Length == 2)
        {
          // Either Map constructor may throw a MappingException for a blank side, for example
          // "{0}→".
          Source = new Map(components[0]);
          Target = new Map(components[1]);
          return;
        }
      }

      // Split and parse source and target.
      separators = description.Find(MappingOperatorLong[0], mask);
      // Only '-' is searched, so a lone '-' must be followed by '>' to count; the bounds test
      // guards against a trailing '-'.
      if (separators.Length == 1 && separators[0] + 1 < description.Length && description[separators[0] + 1] == '>')
      {
        string[] components = description.Split(separators, SplitOptions.SegmentsBetweenIndices);
        if (components.Length == 2)
        {
          Source = new Map(components[0]);
          // The '>' still leads the second segment and is stripped here; "{0}->{1}" gives "{0}"
          // and ">{1}".
          Target = new Map(components[1].Substring(1));
          return;
        }
      }

      // We're throwing an exception if we could not parse the input string.
      throw new MappingException("Mapping description could not be parsed");
    }
    #endregion
    #region [properties ]
    /// <summary>
    /// Gets the source map of this Mapping.
    /// </summary>
    public Map Source { get; }
    /// <summary>
    /// Gets the target map of this Mapping.
    /// </summary>
    public Map Target { get; }
    #endregion
    #region [methods    ]
    /// <summary>
    /// Returns a String that represents the current Object.
    /// </summary>
    /// <returns>Returns a String that represents the current Object.</returns>
    public override string ToString()
    {
      // Always prints the short arrow, so a mapping parsed from "->" does not round-trip to its
      // input text.
      return Source?.ToString() + " → " + Target?.ToString();
    }
    #endregion
  }
}
