using Rhino.Runtime.Code.Serialization;

namespace RhinoCodeEditor.Models
{
  /// <summary>
  /// Represents options for an code editor in RhinoCode, containing metadata
  /// used for deserialization.
  /// </summary>
  public class LegacyEditorOptions : LegacyEditorSurrogate
  {
    /// <summary>
    /// Both flags start null, meaning not stored. This is distinct from an explicit false.
    /// </summary>
    static public LegacyEditorOptions Empty() => new LegacyEditorOptions();

    // Serialization.
    /// <inheritdoc />
    public override void Read(IReader reader)
    {
      base.Read(reader);

      if (reader.TryReadBoolean("browser", out var browser))
        ShowBrowser = browser;

      // Newer snapshots store "terminal", older ones store "console". "terminal" is tried first,
      // and "console" is read only if it is absent.
      if (reader.TryReadBoolean("terminal", out var console)
       || reader.TryReadBoolean("console", out console))
        ShowConsole = console;
    }

    /// <summary>
    /// Whether or not to show the browser view.
    /// </summary>
    public bool? ShowBrowser { get; set; }

    /// <summary>
    /// Whether or not to show the console view.
    /// </summary>
    public bool? ShowConsole { get; set; }
  }
}
