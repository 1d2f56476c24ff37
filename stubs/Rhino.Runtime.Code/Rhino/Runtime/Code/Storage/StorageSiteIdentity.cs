// Stand-in for the host scripting core (Rhino.Runtime.Code): the identity of a storage site, by its id.

namespace Rhino.Runtime.Code.Storage;

public sealed class StorageSiteIdentity : IEquatable<StorageSiteIdentity>, ISerializable
{
  [DataConstructor]
  StorageSiteIdentity() { }

  public StorageSiteIdentity(string id) { Id = id ?? string.Empty; }

  public string Id { get; private set; } = string.Empty;

  /// <summary>The name shown for the site (its id).</summary>
  public string Name => Id;

  public bool Equals(StorageSiteIdentity other) => other is not null && Id == other.Id;
  public override bool Equals(object obj) => Equals(obj as StorageSiteIdentity);
  public override int GetHashCode() => Id.GetHashCode();
  public override string ToString() => Id;

  public void Read(IReader reader) { if (reader.TryReadString("id", out var id)) Id = id; }
  public void Write(IWriter writer) => writer.WriteString("id", Id);
}
