using Rhino;
using Rhino.Commands;

namespace RhinoCodePlugin.Commands
{
  ///<summary>
  ///The only instance of the RhinoCodeLogsCommand command.
  ///</summary>
  [CommandStyle(Style.Hidden)]
  public class RhinoCodeLogsCommand : Command
  {
    /// <summary>
    /// Hidden command that writes the scripting platform's log to the command line. It keeps its own
    /// singleton like the other commands.
    /// </summary>
    public RhinoCodeLogsCommand()
    {
      Instance = this;
    }

    public static RhinoCodeLogsCommand Instance
    {
      get; private set;
    }

    public override string EnglishName => "RhinoCodeLogs";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      RhinoApp.WriteLine(Rhino.Runtime.Code.RhinoCode.Logger.Text);
      return Result.Success;
    }
  }
}
