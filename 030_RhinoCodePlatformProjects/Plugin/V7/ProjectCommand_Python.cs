using System;
using System.Runtime.InteropServices;
using System.Text;
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;

namespace RhinoCodePlatform.PriviZa.Projects.Plugin
{
  /// <summary>
  /// Command "[[COMMAND-NAME]]" of the project: runs its Python 2 script (embedded, Base64) with the host's Python,
  /// which finds the project's libraries.
  /// </summary>
  [Guid("[[COMMAND-ID]]")]
  [CommandStyle(/*[[COMMAND-STYLE]]*/)]
  public sealed class ProjectCommand_/*[[COMMAND-CLASS]]*/ : Command
  {
    const string Script = "[[COMMAND-PYTHON-TEXT]]";

    public ProjectCommand_/*[[COMMAND-CLASS]]*/()
    {
      // Instance is always the instance constructed last.
      Instance = this;
    }

    public static ProjectCommand_/*[[COMMAND-CLASS]]*/ Instance { get; private set; }

    public override string EnglishName => "[[COMMAND-NAME]]";

    protected override string CommandContextHelpUrl => "[[COMMAND-HELPURL]]";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // Without the host's Python, the command reports this and fails without running anything.
      var python = PythonScript.Create();
      if (python == null)
      {
        RhinoApp.WriteLine("Command \"" + EnglishName + "\" can not run: the host has no Python");
        return Result.Failure;
      }
      // The project's libraries join the search paths before the script runs, so its imports find
      // them.
      python.SearchPaths = ProjectLibs.AddTo(python.SearchPaths);
      // The script is decoded from Base64 and then read as UTF-8; text that is not Base64 throws
      // FormatException. The result follows ExecuteScript's outcome.
      return python.ExecuteScript(Encoding.UTF8.GetString(Convert.FromBase64String(Script))) ? Result.Success : Result.Failure;
    }
  }
}
