/*
 * Groups a workspace's id, last editor, recent codes, options, state and style for serialization
 * and comparison. Equality ignores Id, LastEditor and RecentCodes. Two workspaces bound to the
 * same project are equal outright; otherwise their options, state and style must all match.
 */
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodeEditor.Models;

public class Workspace : IEquatable<Workspace>, ISerializable
{
  public Guid Id { get; set; } = Guid.NewGuid();

  public WorkspaceEditor LastEditor { get; set; } = new();

  public WorkspaceRecentCodes RecentCodes { get; set; } = new();

  public WorkspaceOptions Options { get; set; } = new();

  public WorkspaceState State { get; set; } = new();

  public WorkspaceStyle Style { get; set; } = new();


  /// <summary>
  /// A workspace with no recorded editor (Guid.Empty) counts as edited by any editor.
  /// </summary>
  public bool IsEditedBy(Guid editorId)
  {
    return LastEditor.Id == editorId || LastEditor.Id == Guid.Empty;
  }

  // comparisons
  public bool Equals(Workspace? other)
  {
    if (other is null)
      return false;
    
    // If both are bound to a project, just compare the project
    if (State.Project is { } project 
      && other.State.Project is { } otherProject
      && project == otherProject)
      return true;

    if (Options != other.Options)
      return false;

    if (State != other.State)
      return false;

    if (Style != other.Style)
      return false;

    return true;
  }

  public override bool Equals(object? obj)
    => Equals(obj as Workspace);

  public override int GetHashCode()
    => State.GetHashCode();

  public void Read(IReader reader)
  {
    // Id is read as required. Every other section is optional and keeps the value set at
    // construction when its key is missing.
    Id = reader.ReadGuid("id");
    if (reader.TryRead("lastEditor", out WorkspaceEditor? value))
      LastEditor = value;
    if (reader.TryRead("recent", out WorkspaceRecentCodes? recent))
      RecentCodes = recent;
    if (reader.TryRead("options", out WorkspaceOptions? options))
      Options = options;
    if (reader.TryRead("state", out WorkspaceState? state))
      State = state;
    if (reader.TryRead("style", out WorkspaceStyle? style))
      Style = style;
  }

  public void Write(IWriter writer)
  {
    writer.WriteGuid("id", Id);
    writer.Write("lastEditor", LastEditor);
    // The recents section is left out when it is empty, and the other sections are left out when
    // they equal their Empty values.
    if (RecentCodes.Any())
      writer.Write("recent", RecentCodes);
    if (Options != WorkspaceOptions.Empty)
      writer.Write("options", Options);
    if (State != WorkspaceState.Empty)
      writer.Write("state", State);
    if (Style != WorkspaceStyle.Empty)
      writer.Write("style", Style);
  }
}
