using System;

using Grasshopper2.Extensions;

namespace Grasshopper2.Data.Mapping
{
  /// <summary>
  /// Mapping is a simple 'wrapper' around a source-map and target-map, but it allows (through its description)
  /// to take decoration symbols.
  /// Presently, we don't support nested lists illusions.
  /// </summary>
  public sealed class Mapping
  {
    /// <summary>
    /// The syntax for a mapping is purposefully made super simple. Square brackets are appropriated from Jagged Path
    /// notation. Dashes are reserved for other purposes.
    /// [] for wildcard item selection - but only for target,
    /// @ var item selection,
    /// 1-2-3-4 or $1-2-3-4 for paths,
    /// [1-2-3-4] as an item in path 1-2-3, only available targetside.
    /// </summary>
    public Mapping(Map source, Map target)
    {
      Source = source ?? throw new ArgumentNullException(nameof(source));
      Target = target ?? throw new ArgumentNullException(nameof(target));
    }

    public Mapping(string description)
    {
      if (string.IsNullOrWhiteSpace(description))
        throw new ArgumentNullException(nameof(description));

      // The mask keeps arrow characters inside C# code from counting as operators.
      var mask = Prose.MaskCsCode(description);

      var arrows = description.Find(MappingOperatorShort, mask);
      // The single-character arrow is tried first; exactly one must appear outside masked code.
      if (arrows.Length == 1)
      {
        string[] parts = description.SplitAtIndex(arrows, SplitOptions.SegmentsBetweenIndices);
        if (parts.Length == 2)
        {
          Source = new Map(parts[0]);
          Target = new Map(parts[1]);
          return;
        }
      }

      arrows = description.Find(MappingOperatorLong[0], mask);
      // For the two-character arrow only '-' is searched, so the next character must be '>';
      // dashes also appear inside paths, so any second unmasked dash makes this form fail.
      if (arrows.Length == 1 && arrows[0] + 1 < description.Length && description[arrows[0] + 1] == MappingOperatorLong[1])
      {
        string[] parts = description.SplitAtIndex(arrows, SplitOptions.SegmentsBetweenIndices);
        if (parts.Length == 2)
        {
          Source = new Map(parts[0]);
          // The target part still starts with the '>' of the operator, which is stripped here.
          Target = new Map(parts[1].Substring(1));
          return;
        }
      }

      throw new MappingException("Mapping description could not be parsed");
    }

    public Map Source { get; }
    public Map Target { get; }

    public const string MappingOperatorLong = "->";
    public const char MappingOperatorShort = '\u2192';

    public override string? ToString()
      => Source?.ToString() + " \u2192 " + Target?.ToString();
  }
}
