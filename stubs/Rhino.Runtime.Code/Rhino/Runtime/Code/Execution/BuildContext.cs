// Stand-in for the host scripting core (Rhino.Runtime.Code): the settings of a build.

namespace Rhino.Runtime.Code.Execution;

public class BuildContext : BuildOptions
{
  public BuildContext() : this(BuildKind.Run) { }

  public BuildContext(BuildKind buildKind) : base(buildKind) { }

  public CachePolicy CachePolicy { get; set; } = CachePolicy.All;
  /// <summary>The data of the code's storage that the build reads, when the caller hands it in.</summary>
  public Rhino.Runtime.Code.Storage.StorageState StorageState { get; set; }
  public TargetFramework TargetFramework { get; set; } = RhinoCode.GetPreferredTargetFramework();

  /// <summary>Sets the preferred target framework when the context has none.</summary>
  public void ResolveTargetFramework(Code code)
  {
    TargetFramework ??= RhinoCode.GetPreferredTargetFramework();
  }

  /// <summary>An assembly version from a time stamp (seconds) and a revision.</summary>
  public static Version GetVersionFromTimeStamp(long timeStamp, int revision)
    => new Version(1, 0, (int)(timeStamp / 86400 % 65535), revision);
}
