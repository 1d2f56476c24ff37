// Stand-in for the host scripting core (Rhino.Runtime.Code): a host program the editor runs in (name and version); a
// project records the host that saved or built it.

namespace Rhino.Runtime.Code.Platform;

public class Host : ISerializable
{
  public static Host None { get; } = new Host(string.Empty, new Version(0, 0));

  [DataConstructor]
  Host() : this(string.Empty, new Version(0, 0)) { }

  public Host(string name, Version version) : this(name, new HostVersion(version)) { }

  /// <summary>A host running inside another (e.g. the node editor inside the CAD host).</summary>
  public Host(string name, string inner, Version version) : this(name, version) { m_inner = inner; }

  readonly string m_inner;

  public Host(string name, HostVersion version)
  {
    Name = name;
    Version = version;
  }

  /// <summary>The processor architecture the host runs on.</summary>
  public static TargetArchitecture Architecture
    => System.Runtime.InteropServices.RuntimeInformation.OSArchitecture == System.Runtime.InteropServices.Architecture.Arm64
      ? TargetArchitecture.Arm64 : TargetArchitecture.X64;

  public string Name { get; private set; }
  public HostVersion Version { get; private set; }

  public void Read(IReader reader)
  {
    if (reader.TryReadString("name", out var name)) Name = name;
    if (reader.TryReadString("version", out var text) && System.Version.TryParse(text, out var version)) Version = new HostVersion(version);
  }

  public void Write(IWriter writer)
  {
    writer.WriteString("name", Name);
    writer.WriteString("version", Version.ToString());
  }

  public override string ToString() => string.IsNullOrEmpty(m_inner) ? $"{Name} {Version}" : $"{Name} ({m_inner}) {Version}";
}
