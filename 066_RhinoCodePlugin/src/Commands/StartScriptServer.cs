/*
 * Starts the scripting platform with Registrar.StartPlatform(true) and reports readiness on the
 * command line; the constructor keeps the command object in the static Instance property.
 */
using Rhino;
using Rhino.Commands;
using Rhino.UI;

using RhinoCodePlatform.PriviZa;

namespace RhinoCodePlugin.Commands
{
  ///<summary>
  ///The only instance of the StartScriptServer command.
  ///</summary>
  public sealed class StartScriptServer : Command
  {
    public static StartScriptServer Instance
    {
      get; private set;
    }

    public StartScriptServer()
    {
      Instance = this;
    }

    public override string EnglishName => LOC.COMMANDNAME("StartScriptServer");

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      Registrar.StartPlatform(true);
      RhinoApp.WriteLine("Script server is ready");
      return Result.Success;
    }
  }
}
