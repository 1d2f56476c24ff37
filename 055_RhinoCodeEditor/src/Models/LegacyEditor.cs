using System;
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodeEditor.Models
{
  /// <summary>
  /// Represents a legacy code editor in RhinoCode, containing metadata
  /// used for deserialization of editor preferences snapshots.
  /// </summary>
  public class LegacyEditor : LegacyEditorSurrogate
  {
    /// <summary>
    /// Editor with Guid.Empty as its id, used when no editor was saved.
    /// </summary>
    static public LegacyEditor Empty() => new LegacyEditor();

    /// <summary>
    /// The unique Id for the editor.
    /// </summary>
    public Guid Id { get; protected set; } = Guid.Empty;

    /// <summary>
    /// Public constructor for serialization.
    /// </summary>
    [DataConstructor]
    public LegacyEditor()
    { }

    /// <summary>
    /// Constructor that allows specifying the editor GUID.
    /// </summary>
    public LegacyEditor(Guid editorId)
    {
      Id = editorId;
    }

    // Serialization.
    /// <inheritdoc />
    public override void Read(IReader reader)
    {
      // A missing or unreadable "id" leaves the current id unchanged, Guid.Empty for an empty
      // editor.
      if (reader.TryReadGuid("id", out var editorId))
        Id = editorId;
    }
  }
}
