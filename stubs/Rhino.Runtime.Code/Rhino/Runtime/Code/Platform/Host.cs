// Stand-in for the host scripting core (Rhino.Runtime.Code): a host program the editor runs in (name and version).

namespace Rhino.Runtime.Code.Platform;

public class Host
{
  public static Host None { get; } = new Host(string.Empty, new Version(0, 0));

  public Host(string name, Version version)
  {
    Name = name;
    Version = version;
  }

  public string Name { get; }
  public Version Version { get; }

  public override string ToString() => $"{Name} {Version}";
}
