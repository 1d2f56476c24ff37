/*
 * Holds an immutable set of options for rendering twigs as text: a style, optional index, null and
 * meta-data format strings, and whitespace and size limits. Static factories build the topology,
 * array, list and full presets. Each With or Without method returns a new instance with one
 * setting replaced, so callers chain them from a preset. A null or empty format string switches
 * its feature off, which the Include properties report.
 */
namespace Grasshopper2.Data
{
  public sealed class TwigFormatting
  {
    public const string DefaultMetaHintFormat = "¹";
    public const string DefaultMetaCountFormat = " (meta: {0})";

    public const string DefaultIndexFormat = "{0}. ";

    public const string DefaultNullShortFormat = "ₓ";
    public const string DefaultNullWithTypeFormat = "null {0}";

    /// <summary>
    /// The constructor is private, so instances come only from the factories and With methods. It
    /// clamps leading spaces and indentation to at least 0, and width and line limits to at least
    /// 1, so a maximumWidth of -5 becomes 1. The maximumHeight argument is stored as MaximumLines.
    /// </summary>
    TwigFormatting(TwigFormatStyle style, string indexFormat, string nullFormat, string metaFormat, int leadingSpaces = 0, int indentation = 2, int maximumWidth = 120, int maximumHeight = 1000)
    {
      Style = style;

      IndexFormat = indexFormat;
      NullFormat = nullFormat;
      MetaFormat = metaFormat;

      LeadingSpaces = System.Math.Max(0, leadingSpaces);
      Indentation = System.Math.Max(0, indentation);

      MaximumWidth = System.Math.Max(1, maximumWidth);
      MaximumLines = System.Math.Max(1, maximumHeight);
    }

    /// <summary>
    /// All three formats are null here, so indices, nulls and meta data all report as excluded.
    /// </summary>
    public static TwigFormatting CreateTopologicalFormatting() => new
    (
      style: TwigFormatStyle.Topology,
      indexFormat: null,
      nullFormat: null,
      metaFormat: null
    );

    /// <summary>
    /// The parameterless overload includes both nulls and meta data.
    /// </summary>
    public static TwigFormatting CreateArrayFormatting() => CreateArrayFormatting(true, true);
    /// <summary>
    /// The array preset never shows indices; when requested, nulls use the short marker and meta
    /// data the hint marker.
    /// </summary>
    public static TwigFormatting CreateArrayFormatting(bool includeNulls, bool includeMetaData) => new
    (
      style: TwigFormatStyle.Array,
      indexFormat: null,
      nullFormat: includeNulls ? DefaultNullShortFormat : null,
      metaFormat: includeMetaData ? DefaultMetaHintFormat : null
    );

    public static TwigFormatting CreateListFormatting() => CreateListFormatting(true, true);
    /// <summary>
    /// The list preset always numbers items with DefaultIndexFormat; when requested, it uses the
    /// type-bearing null format and the meta count format.
    /// </summary>
    public static TwigFormatting CreateListFormatting(bool includeNulls, bool includeMetaData) => new
    (
      style: TwigFormatStyle.List,
      indexFormat: DefaultIndexFormat,
      nullFormat: includeNulls ? DefaultNullWithTypeFormat : null,
      metaFormat: includeMetaData ? DefaultMetaCountFormat : null
    );

    /// <summary>
    /// Starts from the list preset with nulls and meta data on, then replaces its meta format with
    /// the composite format "{2}".
    /// </summary>
    public static TwigFormatting CreateFullFormatting() => CreateListFormatting().WithMetaData("{2}");

    public TwigFormatStyle Style { get; }

    public string IndexFormat { get; }
    public string NullFormat { get; }
    public string MetaFormat { get; }

    /// <summary>
    /// Each Include flag is true only for a non-null, non-empty format, so passing null or an empty
    /// string to a With method disables that feature.
    /// </summary>
    public bool IncludeIndices => !string.IsNullOrEmpty(IndexFormat);
    public bool IncludeNullItems => !string.IsNullOrEmpty(NullFormat);
    public bool IncludeMetaData => !string.IsNullOrEmpty(MetaFormat);

    public int LeadingSpaces { get; }
    public int Indentation { get; }

    public int MaximumWidth { get; }
    public int MaximumLines { get; }

    public TwigFormatting WithWhitespace(int leadingSpaces, int indentation) => new
    (
      style: Style,
      indexFormat: IndexFormat,
      nullFormat: NullFormat,
      metaFormat: MetaFormat,
      leadingSpaces: leadingSpaces,
      indentation: indentation,
      maximumWidth: MaximumWidth,
      maximumHeight: MaximumLines
    );

    public TwigFormatting WithMaximumWidth(int maximumWidth) => new
    (
      style: Style,
      indexFormat: IndexFormat,
      nullFormat: NullFormat,
      metaFormat: MetaFormat,
      leadingSpaces: LeadingSpaces,
      indentation: Indentation,
      maximumWidth: maximumWidth,
      maximumHeight: MaximumLines
    );

    public TwigFormatting WithMaximumLines(int maximumLines) => new
    (
      style: Style,
      indexFormat: IndexFormat,
      nullFormat: NullFormat,
      metaFormat: MetaFormat,
      leadingSpaces: LeadingSpaces,
      indentation: Indentation,
      maximumWidth: MaximumWidth,
      maximumHeight: maximumLines
    );

    public TwigFormatting WithIndexing(string indexFormat) => new
    (
      style: Style,
      indexFormat: indexFormat,
      nullFormat: NullFormat,
      metaFormat: MetaFormat,
      leadingSpaces: LeadingSpaces,
      indentation: Indentation,
      maximumWidth: MaximumWidth,
      maximumHeight: MaximumLines
    );

    /// <summary>
    /// Returns the same instance when indices are already off; otherwise returns a copy with a null
    /// index format. WithoutNulls and WithoutMetaData follow the same rule.
    /// </summary>
    public TwigFormatting WithoutIndexing() => IncludeIndices ? WithIndexing(null) : this;

    public TwigFormatting WithNulls(string nullFormat) => new
    (
      style: Style,
      indexFormat: IndexFormat,
      nullFormat: nullFormat,
      metaFormat: MetaFormat,
      leadingSpaces: LeadingSpaces,
      indentation: Indentation,
      maximumWidth: MaximumWidth,
      maximumHeight: MaximumLines
    );

    public TwigFormatting WithoutNulls() => IncludeNullItems ? WithNulls(null) : this;

    public TwigFormatting WithMetaData(string metaFormat) => new
    (
      style: Style,
      indexFormat: IndexFormat,
      nullFormat: NullFormat,
      metaFormat: metaFormat,
      leadingSpaces: LeadingSpaces,
      indentation: Indentation,
      maximumWidth: MaximumWidth,
      maximumHeight: MaximumLines
    );

    public TwigFormatting WithoutMetaData() => IncludeMetaData ? WithMetaData(null) : this;

    public TwigFormatting WithAdditionalIndent() => WithAdditionalIndent(1);

    /// <summary>
    /// Shifts LeadingSpaces by whole indentation steps: with 2 leading spaces and Indentation 4, an
    /// amount of 3 gives 2 + 3 * 4 = 14. A negative amount steps back, and a result below zero is
    /// clamped to 0 by the constructor.
    /// </summary>
    public TwigFormatting WithAdditionalIndent(int amount)
    {
      // A zero amount or zero indentation would change nothing, so the current instance is
      // returned as is.
      if (amount == 0) return this;
      if (Indentation == 0) return this;

      int leadingSpaces = LeadingSpaces + amount * Indentation;

      return new TwigFormatting
      (
        style: Style,
        indexFormat: IndexFormat,
        nullFormat: NullFormat,
        metaFormat: MetaFormat,
        leadingSpaces: leadingSpaces,
        indentation: Indentation,
        maximumWidth: MaximumWidth,
        maximumHeight: MaximumLines
      );
    }
  }
}
