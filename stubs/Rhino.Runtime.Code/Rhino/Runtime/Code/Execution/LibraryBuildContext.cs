// Stand-in for the host scripting core (Rhino.Runtime.Code): the context of a library build made for a code's build.

namespace Rhino.Runtime.Code.Execution;

public class LibraryBuildContext : LibraryBuildOptions
{
  public LibraryBuildContext(BuildContext context) : base(context.BuildKind)
  {
    TargetFramework = context.TargetFramework;
  }

  public LibraryBuildContext(TargetFramework framework, BuildKind buildKind) : base(buildKind)
  {
    TargetFramework = framework;
  }

  public TargetFramework TargetFramework { get; }

  /// <summary>Receives the progress of the build (restoring packages).</summary>
  public ProgressReporter ProgressReporter { get; set; }
}
