// Stand-in for the host SDK: Rhino.Commands.CommandEventArgs, sent when a command begins or ends.
using System;

namespace Rhino.Commands
{
  public class CommandEventArgs : EventArgs
  {
    internal CommandEventArgs(Command command, RhinoDoc doc, Result result)
    {
      CommandId = command.Id;
      CommandEnglishName = command.EnglishName;
      Document = doc;
      CommandResult = result;
    }

    public Guid CommandId { get; }
    public string CommandEnglishName { get; }
    public Result CommandResult { get; }
    public RhinoDoc Document { get; }
    public uint DocumentRuntimeSerialNumber => Document?.RuntimeSerialNumber ?? 0;
  }
}
