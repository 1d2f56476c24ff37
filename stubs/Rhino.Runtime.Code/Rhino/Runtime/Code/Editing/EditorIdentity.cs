// Stand-in for the host scripting core (Rhino.Runtime.Code): the identity of an editor (its name and id).

namespace Rhino.Runtime.Code.Editing;

public sealed class EditorIdentity : IEquatable<EditorIdentity>
{
  public EditorIdentity(string name, string id)
  {
    Name = name ?? string.Empty;
    Id = id ?? string.Empty;
  }

  public string Name { get; }
  public string Id { get; }

  public bool Equals(EditorIdentity other) => other is not null && Id == other.Id;
  public override bool Equals(object obj) => Equals(obj as EditorIdentity);
  public override int GetHashCode() => Id.GetHashCode();
  public override string ToString() => Name;
}
