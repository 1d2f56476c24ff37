// Stand-in for the host scripting core (Rhino.Runtime.Code): what to compile with the host's C# compiler.

namespace Rhino.Runtime.Code.Execution.Roslyn;

public sealed class CSharpCompileRequest
{
  public CSharpCompileRequest(BuildContext context, Enum languageVersion, string outputName, IEnumerable<CompileSource> sources,
    IEnumerable<CompileReference> references, IDictionary<string, byte[]> resources, bool optimize, bool allowUnsafe)
  {
    Context = context;
    LanguageVersion = languageVersion;
    OutputName = outputName;
    Sources = sources.ToArray();
    References = references.ToArray();
    Resources = resources;
    Optimize = optimize;
    AllowUnsafe = allowUnsafe;
  }

  /// <summary>A request to compile an assembly with the latest language version, embedding <paramref name="resources"/>.</summary>
  public CSharpCompileRequest(BuildOptions options, string outputName, IEnumerable<CompileSource> sources,
    IEnumerable<CompileReference> references, IEnumerable<CompileResource> resources, bool optimize, bool allowUnsafe)
    : this(new BuildContext(options.BuildKind), Microsoft.CodeAnalysis.CSharp.LanguageVersion.Latest, outputName, sources, references,
        resources.GroupBy(r => r.Name).ToDictionary(g => g.Key, g => g.First().Bytes), optimize, allowUnsafe) { }

  public BuildContext Context { get; }
  public Enum LanguageVersion { get; }
  public string OutputName { get; }
  public CompileSource[] Sources { get; }
  public CompileReference[] References { get; }
  public IDictionary<string, byte[]> Resources { get; }
  public bool Optimize { get; }
  public bool AllowUnsafe { get; }
}
