// Stand-in for the host scripting core (Rhino.Runtime.Code): what to compile with the host's Visual Basic compiler.

namespace Rhino.Runtime.Code.Execution.Roslyn;

public sealed class VBCompileRequest
{
  public VBCompileRequest(BuildContext context, Enum languageVersion, string outputName, IEnumerable<CompileSource> sources,
    IEnumerable<CompileReference> references, IDictionary<string, byte[]> resources, bool optimize)
  {
    Context = context;
    LanguageVersion = languageVersion;
    OutputName = outputName;
    Sources = sources.ToArray();
    References = references.ToArray();
    Resources = resources;
    Optimize = optimize;
  }

  public BuildContext Context { get; }
  public Enum LanguageVersion { get; }
  public string OutputName { get; }
  public CompileSource[] Sources { get; }
  public CompileReference[] References { get; }
  public IDictionary<string, byte[]> Resources { get; }
  public bool Optimize { get; }
}
