// Stand-in for the host scripting core (Rhino.Runtime.Code): the packages a build asked for, with their assemblies.

namespace Rhino.Runtime.Code.Execution;

public sealed class CompilePackageSet
{
  public static CompilePackageSet Empty { get; } = new CompilePackageSet(Array.Empty<CompileReference>());

  readonly CompileReference[] m_references;

  public CompilePackageSet(IEnumerable<CompileReference> references) { m_references = references.ToArray(); }

  /// <summary>The packages' assemblies; false when the build asked for no package.</summary>
  public bool TryGetReferences(TargetFramework framework, out IEnumerable<CompileReference> references)
  {
    references = m_references;
    return m_references.Length > 0;
  }
}
