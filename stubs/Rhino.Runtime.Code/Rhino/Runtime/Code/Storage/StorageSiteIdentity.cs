// Stand-in for the host scripting core (Rhino.Runtime.Code): the identity of a storage site, by its id.

namespace Rhino.Runtime.Code.Storage;

public sealed class StorageSiteIdentity : IEquatable<StorageSiteIdentity>, ISerializable
{
  [DataConstructor]
  StorageSiteIdentity() { }

  public StorageSiteIdentity(string id) { Id = id ?? string.Empty; }
  public StorageSiteIdentity(string name, string id) : this(id) { m_name = name; }

  public string Id { get; private set; } = string.Empty;

  readonly string m_name;

  /// <summary>The name shown for the site (its id unless it was given one).</summary>
  public string Name => string.IsNullOrEmpty(m_name) ? Id : m_name;

  public bool Equals(StorageSiteIdentity other) => other is not null && Id == other.Id;
  public override bool Equals(object obj) => Equals(obj as StorageSiteIdentity);
  public override int GetHashCode() => Id.GetHashCode();
  public override string ToString() => Id;

  public void Read(IReader reader) { if (reader.TryReadString("id", out var id)) Id = id; }
  public void Write(IWriter writer) => writer.WriteString("id", Id);
}
