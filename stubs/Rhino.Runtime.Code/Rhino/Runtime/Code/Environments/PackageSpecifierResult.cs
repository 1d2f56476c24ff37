// Stand-in for the host scripting core (Rhino.Runtime.Code): the packages a code's text asks for.

namespace Rhino.Runtime.Code.Environments;

public sealed class PackageSpecifierResult
{
  public PackageSpecifierResult(ICode code, PackageSpecEntries entries)
  {
    Code = code;
    Entries = entries;
  }

  public ICode Code { get; }
  public PackageSpecEntries Entries { get; }
}
