using System;
using System.IO;
using System.Runtime.InteropServices;
using Rhino;
using Rhino.Commands;

namespace RhinoCodePlatform.PriviZa.Projects.Plugin
{
  /// <summary>
  /// Command "[[COMMAND-NAME]]" of the project: its RhinoScript (embedded, Base64) is written to a script file
  /// that the host's RhinoScript loads and runs (its LoadScript command).
  /// </summary>
  [Guid("[[COMMAND-ID]]")]
  [CommandStyle(/*[[COMMAND-STYLE]]*/)]
  public sealed class ProjectCommand_/*[[COMMAND-CLASS]]*/ : Command
  {
    const string Script = "[[COMMAND-RHINOSCRIPT-TEXT]]";

    public ProjectCommand_/*[[COMMAND-CLASS]]*/()
    {
      Instance = this;
    }

    public static ProjectCommand_/*[[COMMAND-CLASS]]*/ Instance { get; private set; }

    public override string EnglishName => "[[COMMAND-NAME]]";

    protected override string CommandContextHelpUrl => "[[COMMAND-HELPURL]]";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var file = Path.Combine(Path.GetTempPath(), "[[COMMAND-ID]].rvb");
      File.WriteAllBytes(file, Convert.FromBase64String(Script));
      return RhinoApp.RunScript("_-LoadScript \"" + file + "\"", false) ? Result.Success : Result.Failure;
    }
  }
}
