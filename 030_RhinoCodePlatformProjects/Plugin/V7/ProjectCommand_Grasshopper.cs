using System;
using System.IO;
using System.Runtime.InteropServices;
using Rhino;
using Rhino.Commands;

namespace RhinoCodePlatform.PriviZa.Projects.Plugin
{
  /// <summary>
  /// Command "[[COMMAND-NAME]]" of the project: its node editor definition (embedded, Base64) is written to a
  /// definition file that the host's GrasshopperPlayer runs, asking for the definition's context inputs.
  /// </summary>
  [Guid("[[COMMAND-ID]]")]
  [CommandStyle(/*[[COMMAND-STYLE]]*/)]
  public sealed class ProjectCommand_/*[[COMMAND-CLASS]]*/ : Command
  {
    const bool IsBinary = /*[[COMMAND-GH-BINARY-SOURCE]]*/;

    const string Definition = "[[COMMAND-GH-DEFINITION-TEXT]]";

    public ProjectCommand_/*[[COMMAND-CLASS]]*/()
    {
      Instance = this;
    }

    public static ProjectCommand_/*[[COMMAND-CLASS]]*/ Instance { get; private set; }

    public override string EnglishName => "[[COMMAND-NAME]]";

    protected override string CommandContextHelpUrl => "[[COMMAND-HELPURL]]";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var file = Path.Combine(Path.GetTempPath(), "[[COMMAND-ID]]" + (IsBinary ? ".gh" : ".ghx"));
      File.WriteAllBytes(file, Convert.FromBase64String(Definition));
      return RhinoApp.RunScript("_-GrasshopperPlayer \"" + file + "\"", false) ? Result.Success : Result.Failure;
    }
  }
}
