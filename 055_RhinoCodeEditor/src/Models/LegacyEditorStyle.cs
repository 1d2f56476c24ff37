using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodeEditor.Models
{
  /// <summary>
  /// Represents a session's style for an code editor in RhinoCode, containing metadata
  /// used for deserialization.
  /// </summary>
  public class LegacyEditorStyle : LegacyEditorSurrogate
  {
    /// <summary>
    /// Style with no window bounds.
    /// </summary>
    static public LegacyEditorStyle Empty() => new LegacyEditorStyle();

    /// <summary>
    /// Public constructor for serialization.
    /// </summary>
    [DataConstructor]
    public LegacyEditorStyle()
    { }
    
    /// <summary>
    /// The window bounds in screen coordinates, if available.
    /// </summary>
    public Bounds Window { get; set; }

    // Serialization.
    /// <inheritdoc />
    public override void Read(IReader reader)
    {
      // Style.
      if (reader.TryRead("window", out Bounds window))
        Window = window;
    }
  }
}
