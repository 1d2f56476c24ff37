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
    /// Hidden command with no RunCommand override. It keeps its own singleton like the other
    /// commands.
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
  }
}
