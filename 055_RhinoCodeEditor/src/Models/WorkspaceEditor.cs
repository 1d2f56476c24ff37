/*
 * Records which editor last used a workspace and when. Equality and hashing use the Id alone, so
 * TimeStamp is ignored.
 */
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodeEditor.Models;

public class WorkspaceEditor : IEquatable<WorkspaceEditor>, ISerializable
{
  public Guid Id { get; set; } = Guid.Empty;

  public DateTime TimeStamp { get; set; } = DateTime.UtcNow;


  [DataConstructor]
  public WorkspaceEditor() { }

  public WorkspaceEditor(Guid editorId) => Id = editorId;

  // comparisons
  public bool Equals(WorkspaceEditor? other)
  {
    if (other is null)
      return false;
    return Id == other.Id;
  }

  public override bool Equals(object? obj)
    => Equals(obj as WorkspaceEditor);

  public override int GetHashCode()
    => Id.GetHashCode();

  public void Read(IReader reader)
  {
    // "id" is optional and Write omits it when it is Empty, but "timestamp" is read as required
    // and is always written.
    if (reader.TryReadGuid("id", out var id))
      Id = id;
    TimeStamp = reader.ReadDateTime("timestamp");
  }

  public void Write(IWriter writer)
  {
    if (Id != Guid.Empty)
      writer.WriteGuid("id", Id);
    writer.WriteDateTime("timestamp", TimeStamp);
  }
}
