// Stand-in for the host scripting core (Rhino.Runtime.Code): the host a build is for: program name, versions,
// operating system and processor.

namespace Rhino.Runtime.Code.Platform;

public sealed class HostSpec : ISerializable
{
  [DataConstructor]
  HostSpec() : this(string.Empty, new HostVersionSpec(-1), TargetOS.Any, TargetArchitecture.Any) { }

  public HostSpec(string name, HostVersionSpec version, TargetOS os, TargetArchitecture arch)
  {
    Name = name ?? string.Empty;
    Version = version;
    OS = os;
    Architecture = arch;
  }

  public string Name { get; private set; }
  public HostVersionSpec Version { get; private set; }
  public TargetOS OS { get; private set; }
  public TargetArchitecture Architecture { get; private set; }

  public void Read(IReader reader)
  {
    if (reader.TryReadString("name", out var name)) Name = name;
    if (reader.TryRead<HostVersionSpec>("version", out var version)) Version = version;
    if (reader.TryReadEnum<TargetOS>("os", out var os)) OS = os;
    if (reader.TryReadEnum<TargetArchitecture>("arch", out var arch)) Architecture = arch;
  }

  public void Write(IWriter writer)
  {
    writer.WriteString("name", Name);
    writer.Write("version", Version);
    writer.WriteEnum("os", OS);
    writer.WriteEnum("arch", Architecture);
  }

  public override string ToString() => $"{Name} {Version}";
}
