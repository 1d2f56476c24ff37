// Stand-in for the host scripting core (Rhino.Runtime.Code): the options of a code editor (white space, line numbers, completion...). A value not set (null) leaves the one below it; ^ lays options over others.

namespace Rhino.Runtime.Code.Editing;

/// <summary>
/// Holds editor settings where null means not set. The ^ operator builds a new instance in which
/// each value of the right operand wins unless it is null; the nested diagnose and completion
/// options are layered by their own ^. Equality compares every field. Read and Write store each
/// setting under its own flat key, including the nested ones, and only when it is set, so unset
/// values stay unset through a round trip.
/// </summary>
public class EditorOptions : IEquatable<EditorOptions>, ISerializable
{
  /// <summary>Options with nothing set (a new instance each time, so it can be filled in).</summary>
  public static EditorOptions Empty => new EditorOptions();

  public bool? WhiteSpaces { get; set; }
  public bool? WhiteSpaceIndent { get; set; }
  public bool? LineNumbers { get; set; }
  public bool? MiniMap { get; set; }
  public bool? IndentationGuides { get; set; }
  public int? Ruler { get; set; }
  public int? TabSize { get; set; }
  public bool? Formatting { get; set; }
  public bool? Hover { get; set; }
  public bool? Diagnostics { get; set; }
  public DiagnoseOptions DiagnoseOptions { get; set; } = new DiagnoseOptions();
  public bool? Completion { get; set; }
  public CompleteOptions CompleteOptions { get; set; } = new CompleteOptions();

  public static EditorOptions operator ^(EditorOptions a, EditorOptions b)
    => new EditorOptions
    {
      WhiteSpaces = b?.WhiteSpaces ?? a?.WhiteSpaces,
      WhiteSpaceIndent = b?.WhiteSpaceIndent ?? a?.WhiteSpaceIndent,
      LineNumbers = b?.LineNumbers ?? a?.LineNumbers,
      MiniMap = b?.MiniMap ?? a?.MiniMap,
      IndentationGuides = b?.IndentationGuides ?? a?.IndentationGuides,
      Ruler = b?.Ruler ?? a?.Ruler,
      TabSize = b?.TabSize ?? a?.TabSize,
      Formatting = b?.Formatting ?? a?.Formatting,
      Hover = b?.Hover ?? a?.Hover,
      Diagnostics = b?.Diagnostics ?? a?.Diagnostics,
      DiagnoseOptions = a?.DiagnoseOptions ^ b?.DiagnoseOptions,
      Completion = b?.Completion ?? a?.Completion,
      CompleteOptions = a?.CompleteOptions ^ b?.CompleteOptions,
    };

  public bool Equals(EditorOptions other)
    => other is not null
    && WhiteSpaces == other.WhiteSpaces && WhiteSpaceIndent == other.WhiteSpaceIndent
    && LineNumbers == other.LineNumbers && MiniMap == other.MiniMap
    && IndentationGuides == other.IndentationGuides && Ruler == other.Ruler && TabSize == other.TabSize
    && Formatting == other.Formatting && Hover == other.Hover
    && Diagnostics == other.Diagnostics && Equals(DiagnoseOptions, other.DiagnoseOptions)
    && Completion == other.Completion && Equals(CompleteOptions, other.CompleteOptions);

  public override bool Equals(object obj) => Equals(obj as EditorOptions);

  public override int GetHashCode()
    => (WhiteSpaces, WhiteSpaceIndent, LineNumbers, MiniMap, IndentationGuides, Ruler, TabSize, (Formatting, Hover, Diagnostics, DiagnoseOptions, Completion, CompleteOptions)).GetHashCode();

  public static bool operator ==(EditorOptions a, EditorOptions b) => a is null ? b is null : a.Equals(b);
  public static bool operator !=(EditorOptions a, EditorOptions b) => !(a == b);

  public void Read(IReader reader)
  {
    WhiteSpaces = ReadBoolean(reader, "whiteSpaces");
    WhiteSpaceIndent = ReadBoolean(reader, "whiteSpaceIndent");
    LineNumbers = ReadBoolean(reader, "lineNumbers");
    MiniMap = ReadBoolean(reader, "miniMap");
    IndentationGuides = ReadBoolean(reader, "indentationGuides");
    Ruler = reader.TryReadInt32("ruler", out var ruler) ? ruler : null;
    TabSize = reader.TryReadInt32("tabSize", out var tabSize) ? tabSize : null;
    Formatting = ReadBoolean(reader, "formatting");
    Hover = ReadBoolean(reader, "hover");
    Diagnostics = ReadBoolean(reader, "diagnostics");
    DiagnoseOptions = new DiagnoseOptions
    {
      Errors = ReadBoolean(reader, "diagnoseErrors"),
      Warnings = ReadBoolean(reader, "diagnoseWarnings"),
      Infos = ReadBoolean(reader, "diagnoseInfos"),
      Hints = ReadBoolean(reader, "diagnoseHints"),
    };
    Completion = ReadBoolean(reader, "completion");
    CompleteOptions = new CompleteOptions
    {
      WordBased = ReadBoolean(reader, "completeWordBased"),
      Nested = ReadBoolean(reader, "completeNested"),
      Snippets = ReadBoolean(reader, "completeSnippets"),
    };
  }

  public void Write(IWriter writer)
  {
    WriteBoolean(writer, "whiteSpaces", WhiteSpaces);
    WriteBoolean(writer, "whiteSpaceIndent", WhiteSpaceIndent);
    WriteBoolean(writer, "lineNumbers", LineNumbers);
    WriteBoolean(writer, "miniMap", MiniMap);
    WriteBoolean(writer, "indentationGuides", IndentationGuides);
    if (Ruler.HasValue) writer.WriteInt32("ruler", Ruler.Value);
    if (TabSize.HasValue) writer.WriteInt32("tabSize", TabSize.Value);
    WriteBoolean(writer, "formatting", Formatting);
    WriteBoolean(writer, "hover", Hover);
    WriteBoolean(writer, "diagnostics", Diagnostics);
    WriteBoolean(writer, "diagnoseErrors", DiagnoseOptions?.Errors);
    WriteBoolean(writer, "diagnoseWarnings", DiagnoseOptions?.Warnings);
    WriteBoolean(writer, "diagnoseInfos", DiagnoseOptions?.Infos);
    WriteBoolean(writer, "diagnoseHints", DiagnoseOptions?.Hints);
    WriteBoolean(writer, "completion", Completion);
    WriteBoolean(writer, "completeWordBased", CompleteOptions?.WordBased);
    WriteBoolean(writer, "completeNested", CompleteOptions?.Nested);
    WriteBoolean(writer, "completeSnippets", CompleteOptions?.Snippets);
  }

  static bool? ReadBoolean(IReader reader, string name) => reader.TryReadBoolean(name, out var value) ? value : null;

  static void WriteBoolean(IWriter writer, string name, bool? value)
  {
    if (value.HasValue) writer.WriteBoolean(name, value.Value);
  }
}
