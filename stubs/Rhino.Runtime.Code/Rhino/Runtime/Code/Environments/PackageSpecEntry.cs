// Stand-in for the host scripting core (Rhino.Runtime.Code): a package spec read from a script line.

namespace Rhino.Runtime.Code.Environments;

public class PackageSpecEntry
{
  public PackageSpecEntry(int lineNumber, PackageSpec spec)
  {
    LineNumber = lineNumber;
    Spec = spec;
  }

  public int LineNumber { get; }
  public PackageSpec Spec { get; }
}
