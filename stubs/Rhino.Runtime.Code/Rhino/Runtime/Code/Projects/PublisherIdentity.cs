// Stand-in for the host scripting core (Rhino.Runtime.Code): the author (publisher) of a project: email, name and contact details. Serialized by its fields.

namespace Rhino.Runtime.Code.Projects;

public class PublisherIdentity : IEquatable<PublisherIdentity>, ISerializable
{
  public static PublisherIdentity Empty { get; } = new PublisherIdentity();

  [DataConstructor]
  protected PublisherIdentity() { }

  public PublisherIdentity(string email, string name, string company, string phone, string address, string country, Uri url)
  {
    Email = email ?? string.Empty;
    Name = name ?? string.Empty;
    Company = company ?? string.Empty;
    Phone = phone ?? string.Empty;
    Address = address ?? string.Empty;
    Country = country ?? string.Empty;
    Url = url;
  }

  public string Email { get; private set; } = string.Empty;
  public string Name { get; private set; } = string.Empty;
  public string Company { get; private set; } = string.Empty;
  public string Phone { get; private set; } = string.Empty;
  public string Address { get; private set; } = string.Empty;
  public string Country { get; private set; } = string.Empty;
  public Uri Url { get; private set; }

  public bool HasName => !string.IsNullOrWhiteSpace(Name);

  /// <summary>An author has at least an email address.</summary>
  public bool IsValid => !string.IsNullOrWhiteSpace(Email);

  public virtual bool Equals(PublisherIdentity other)
    => other is not null && GetType() == other.GetType()
    && string.Equals(Email, other.Email, StringComparison.OrdinalIgnoreCase)
    && Name == other.Name && Company == other.Company && Phone == other.Phone
    && Address == other.Address && Country == other.Country && Url == other.Url;

  public override bool Equals(object obj) => Equals(obj as PublisherIdentity);
  public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Email);
  public static bool operator ==(PublisherIdentity a, PublisherIdentity b) => a is null ? b is null : a.Equals(b);
  public static bool operator !=(PublisherIdentity a, PublisherIdentity b) => !(a == b);
  public override string ToString() => string.IsNullOrEmpty(Name) ? Email : $"{Name} <{Email}>";

  public virtual void Read(IReader reader)
  {
    if (reader.TryReadString("email", out var email)) Email = email;
    if (reader.TryReadString("name", out var name)) Name = name;
    if (reader.TryReadString("company", out var company)) Company = company;
    if (reader.TryReadString("phone", out var phone)) Phone = phone;
    if (reader.TryReadString("address", out var address)) Address = address;
    if (reader.TryReadString("country", out var country)) Country = country;
    if (reader.TryReadUri("url", out var url)) Url = url;
  }

  public virtual void Write(IWriter writer)
  {
    writer.WriteString("email", Email);
    writer.WriteString("name", Name);
    writer.WriteString("company", Company);
    writer.WriteString("phone", Phone);
    writer.WriteString("address", Address);
    writer.WriteString("country", Country);
    if (Url is not null) writer.WriteUri("url", Url);
  }
}
