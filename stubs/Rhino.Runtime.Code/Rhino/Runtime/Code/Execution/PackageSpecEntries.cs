// Stand-in for the host scripting core (Rhino.Runtime.Code): the package specs read from a code's text.
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Environments;

namespace Rhino.Runtime.Code.Execution;

public sealed class PackageSpecEntries
{
  public static PackageSpecEntries Empty { get; } = new PackageSpecEntries(Array.Empty<PackageSpecEntry>(), Diagnosis.Empty);

  public PackageSpecEntries(IEnumerable<PackageSpecEntry> entries, IEnumerable<Diagnostic> diagnostics)
  {
    Entries = entries.ToArray();
    Diagnostics = diagnostics.ToArray();
  }

  public PackageSpecEntry[] Entries { get; }
  public Diagnostic[] Diagnostics { get; }

  /// <summary>The packages of the entries that are installed; the stand-in installs none, so their assemblies are not found.</summary>
  public CompilePackageSet QueryPackages(ICode code, IPathResolver resolver) => CompilePackageSet.Empty;
}
