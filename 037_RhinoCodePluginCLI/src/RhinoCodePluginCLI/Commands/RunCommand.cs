/*
 * Sends a command line to a running instance as a job request on the "command" endpoint and
 * discards the response.
 */
using System;
using System.Linq;
using System.Text;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Remote.Client;
using Rhino.Runtime.Code.Remote.Requests;

namespace RhinoCodePluginCLI.Commands
{
  [Id("command", "Run given command in PriviZa")]
  sealed class RunCommand : Command
  {
    public override void PrintUsage()
    {
      Console.WriteLine($@"Usage:  rhinocode {Name} <COMMAND>

{Description}

Arguments:
  <COMMAND>                   Rhino command to execute, including any command args

Examples:
  > rhinocode command _circle 0 0 0 20 \
                      _circle 0 0 0 40
");
    }

    public override void Execute(ExecArgs execArgs, string[] args)
    {
      // if missing command
      if (args.Length < 1)
      {
        PrintUsage();
        return;
      }

      // if we can't create a client, we're done.
      if (!TryGetClient(execArgs, out var client))
        return;

      string command = args[0];
      // Arguments are rejoined with single spaces, so ["_circle","0","0","0","20"] becomes
      // "_circle 0 0 0 20"; shell quoting around an argument is lost.
      var builder = new StringBuilder(command);

      if (args.Length > 1)
      {
        string suffix = string.Join(" ", args.Skip(1));
        builder.Append(' ');
        builder.Append(suffix);
      }

      try
      {
        RhinoCode.Logger.Debug("Requesting command exec \"" + command + "\"");
        _ = client.Execute(new JobRequest()
        {
          Endpoint = "command",
          Payload = builder.ToString()
        });
      }
      catch (Exception e)
      {
        // RhinoId is the --rhino value; when the instance was picked automatically it is empty in
        // this message.
        RhinoCode.Logger.Critical($"Failed to connect to rhino with id {execArgs.RhinoId} | {e}");
        return;
      }
    }
  }
}
