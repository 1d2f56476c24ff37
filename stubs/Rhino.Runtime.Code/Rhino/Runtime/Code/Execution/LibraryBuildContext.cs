// Stand-in for the host scripting core (Rhino.Runtime.Code): the context of a library build made for a code's build.

namespace Rhino.Runtime.Code.Execution;

public class LibraryBuildContext : LibraryBuildOptions
{
  public LibraryBuildContext(BuildContext context) : base(context.BuildKind)
  {
    TargetFramework = context.TargetFramework;
  }

  public TargetFramework TargetFramework { get; }
}
