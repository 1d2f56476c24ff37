using Rhino;
using Rhino.PlugIns;

namespace RhinoCodePlatform.PriviZa.Projects.Plugin
{
  /// <summary>
  /// The plug-in of a script project built for Rhino 7 hosts, which have no script project server: each command
  /// holds its script and runs it with the host's own script engines (see ProjectCommand_*). The plug-in shows the
  /// project's copyright when it loads.
  /// </summary>
  public sealed class ProjectPlugin : PlugIn
  {
    protected override LoadReturnCode OnLoad(ref string errorMessage)
    {
      const string copyright = "[[COPYRIGHT_MESSAGE]]";
      if (copyright.Length > 0)
        RhinoApp.WriteLine(copyright);
      return LoadReturnCode.Success;
    }
  }
}
