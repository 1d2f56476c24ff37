// Stand-in for the host scripting core (Rhino.Runtime.Code): writes the assembly attributes of a compiled code as a source.

namespace Rhino.Runtime.Code.Execution.Roslyn;

public sealed class CompileAssemblyInfoBuilder
{
  readonly string m_title;
  readonly Version m_version;
  readonly Guid m_sourceId;

  internal CompileAssemblyInfoBuilder(string title, Version version, Guid sourceId)
  {
    m_title = title;
    m_version = version;
    m_sourceId = sourceId;
  }

  public CompileSource GetCompileSource()
    => new CompileSource(
      $"[assembly: System.Reflection.AssemblyTitle(\"{m_title}\")]\n" +
      $"[assembly: System.Reflection.AssemblyVersion(\"{m_version}\")]\n" +
      $"[assembly: Rhino.Runtime.Code.Execution.SourceIdentity(\"{m_sourceId}\")]\n");
}
