// Stand-in for the host scripting core (Rhino.Runtime.Code): a pair of uris, for the light and the dark look.

namespace Rhino.Runtime.Code.Display;

public sealed class UriSet : ISerializable, IEquatable<UriSet>
{
  /// <summary>No uris (both empty).</summary>
  public static UriSet Empty { get; } = new UriSet(new Uri(string.Empty, UriKind.Relative), new Uri(string.Empty, UriKind.Relative));

  [DataConstructor]
  UriSet() : this(Empty.Light, Empty.Dark) { }

  public UriSet(Uri light, Uri dark)
  {
    Light = light;
    Dark = dark;
  }

  public Uri Light { get; private set; }
  public Uri Dark { get; private set; }

  /// <summary>The uri of <paramref name="appearance"/>.</summary>
  public Uri GetUri(Appearance appearance) => appearance == Appearance.Dark ? Dark : Light;

  public bool Equals(UriSet other) => other is not null && Equals(Light, other.Light) && Equals(Dark, other.Dark);
  public override bool Equals(object obj) => Equals(obj as UriSet);
  public override int GetHashCode() => (Light, Dark).GetHashCode();
  public static bool operator ==(UriSet a, UriSet b) => a is null ? b is null : a.Equals(b);
  public static bool operator !=(UriSet a, UriSet b) => !(a == b);

  public void Read(IReader reader)
  {
    if (reader.TryReadUri("light", out var light)) Light = light;
    if (reader.TryReadUri("dark", out var dark)) Dark = dark;
  }

  public void Write(IWriter writer)
  {
    writer.WriteUri("light", Light);
    writer.WriteUri("dark", Dark);
  }
}
