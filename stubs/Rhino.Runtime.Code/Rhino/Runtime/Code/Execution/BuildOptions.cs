// Stand-in for the host scripting core (Rhino.Runtime.Code): the options every build has: its kind and preprocessor symbols.

namespace Rhino.Runtime.Code.Execution;

public class BuildOptions
{
  public BuildOptions() : this(BuildKind.Run) { }

  public BuildOptions(BuildKind buildKind) { BuildKind = buildKind; }

  public BuildKind BuildKind { get; set; }
  public ContextOptions Options { get; } = new ContextOptions();

  /// <summary>Preprocessor symbols of the build: DEBUG for debug and profile builds.</summary>
  public IEnumerable<CompileGuard> CompileGuards
    => BuildKind == BuildKind.Run ? Array.Empty<CompileGuard>() : new[] { new CompileGuard("DEBUG") };
}
