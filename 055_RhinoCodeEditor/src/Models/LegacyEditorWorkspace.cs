using System;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodeEditor.Models
{
  /// <summary>
  /// Represents a workspace for a legacy code editor in RhinoCode, containing metadata
  /// and state information related to a triplet of code codes and UI tray settings.
  /// </summary>
  public class LegacyEditorWorkspace : LegacyEditorSurrogate,
    IEquatable<LegacyEditorWorkspace>
  {
    /// <summary>
    /// Workspace unique Id.
    /// </summary>
    public Guid Id { get; protected set; } = Guid.NewGuid();

    /// <summary>
    /// The last editor shown in the surroundings.
    /// </summary>
    public LegacyEditor LastEditor { get; protected set; } = LegacyEditor.Empty();

    /// <summary>
    /// The collection of recent codes
    /// </summary>
    public RecentCodes RecentCodes { get; protected set; } = new RecentCodes();

    /// <summary>
    /// The set of persistent options across all workspaces.
    /// </summary>
    public LegacyEditorOptions Options { get; protected set; } = LegacyEditorOptions.Empty();

    /// <summary>
    /// The set of persistent state across all workspaces.
    /// </summary>
    public LegacyEditorState State { get; protected set; } = LegacyEditorState.Empty();

    /// <summary>
    /// The set of persistent style across all workspaces.
    /// </summary>
    public LegacyEditorStyle Style { get; protected set; } = LegacyEditorStyle.Empty();

    /// <inheritdoc />
    public bool Equals(LegacyEditorWorkspace other)
    {
      // Workspaces are equal when their ids match. Editor, options, state and style are ignored.
      if (other is null)
      {
        return false;
      }

      return Id.Equals(other.Id);
    }

    /// <inheritdoc />
    public override bool Equals(object obj) => Equals(obj as LegacyEditorWorkspace);

    /// <inheritdoc />
    public override int GetHashCode() => Id.GetHashCode();
    
    // Serialization.
    /// <inheritdoc />
    public override void Read(IReader reader)
    {
      // "id" and "lastEditor" are read without a Try, so they are treated as required keys. The
      // other sections keep their empty defaults when missing.
      Id = reader.ReadGuid("id");
      LastEditor = reader.Read<LegacyEditor>("lastEditor");
      
      // Each optional section replaces its default only when the key is present and reads
      // successfully.
      if (reader.TryRead<RecentCodes>("recent", out var recent))
        RecentCodes = recent;

      if (reader.TryRead<LegacyEditorOptions>("options", out var options))
        Options = options;
      
      if (reader.TryRead<LegacyEditorState>("state", out var state))
        State = state;
      
      if (reader.TryRead<LegacyEditorStyle>("style", out var style))
        Style = style;
    }
  }
}
