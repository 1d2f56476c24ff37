// Stand-in for the host scripting core (Rhino.Runtime.Code): options of a library build.

namespace Rhino.Runtime.Code.Execution;

public class LibraryBuildOptions : BuildOptions
{
  public LibraryBuildOptions(BuildKind buildKind) : base(buildKind) { }

  public string BuildPath { get; set; }
  public bool HasBuildPath => !string.IsNullOrEmpty(BuildPath);
}
