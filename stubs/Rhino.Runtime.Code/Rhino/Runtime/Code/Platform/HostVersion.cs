// Stand-in for the host scripting core (Rhino.Runtime.Code): the version of a running host program (major.minor).

namespace Rhino.Runtime.Code.Platform;

public sealed class HostVersion
{
  public HostVersion(Version version)
  {
    Major = version?.Major ?? 0;
    Minor = version?.Minor ?? 0;
    Patch = Math.Max(0, version?.Build ?? 0);
  }

  public int Major { get; }
  public int Minor { get; }
  public int Patch { get; }

  public override string ToString() => $"{Major}.{Minor}";
}
