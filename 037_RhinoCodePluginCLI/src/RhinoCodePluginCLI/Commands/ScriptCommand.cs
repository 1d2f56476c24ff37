/*
 * Asks a running instance to execute a script file by sending a ScriptExecRequest with the path,
 * then logs the job id from the response.
 */
using System;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Remote.Client;
using Rhino.Runtime.Code.Remote.Requests;

namespace RhinoCodePluginCLI.Commands
{
  [Id("script", "Run given script in PriviZa")]
  sealed class ScriptCommand : Command
  {
    public override void PrintUsage()
    {
      Console.WriteLine($@"Usage:  rhinocode {Name} <PATH>

{Description}

Arguments:
  <PATH>                   Full path of script to be executed

Examples:
  > rhinocode script /path/to/script.py
");
    }

    public override void Execute(ExecArgs execArgs, string[] args)
    {
      // We expect the script-path.
      if (args.Length != 1)
      {
        PrintUsage();
        return;
      }

      // if we can't create a client, we're done.
      if (!TryGetClient(execArgs, out var client))
        return;

      string script = args[0];

      try
      {
        RhinoCode.Logger.Debug("Requesting script exec \"" + script + "\"");
        // The path is sent exactly as typed; unlike the project command, it is not resolved
        // against the current directory here.
        var request = new ScriptExecRequest()
        {
          Location = script
        };

        var response = client.Execute(request);

        RhinoCode.Logger.Info("Script exec submittted with id -> " + response.JobId);
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Critical($"Failed to connect to rhino with id {execArgs.RhinoId} | {e}");
        return;
      }
    }
  }
}
