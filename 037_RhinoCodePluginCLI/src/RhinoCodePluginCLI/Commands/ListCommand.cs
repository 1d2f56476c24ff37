/*
 * Prints the running instances found by PipeClient discovery, either as an aligned text table or,
 * with --json, as the serialized instance list.
 */
using System;
using System.Text.Json;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Remote.Client;

namespace RhinoCodePluginCLI.Commands
{
  [Id("list", "List all running instances of PriviZa")]
  sealed class ListCommand : Command
  {
    public override void PrintUsage()
    {
      Console.WriteLine($@"Usage:  rhinocode {Name} [--json]

{Description}

Options:
  --json                      JSON output for robots
");
    }

    public override void Execute(ExecArgs execArgs, string[] args)
    {
      PipeClient.Logger = RhinoCode.Logger;

      // Support "--json" with no other args, otherwise print usage.
      if (args.Length > 1)
      {
        PrintUsage();
        return;
      }

      bool json = false;

      if (args.Length == 1)
      {
        if (args[0] != "--json")
        {
          PrintUsage();
          return;
        }

        json = true;
      }

      if (json)
      {
        Console.WriteLine(JsonSerializer.Serialize(
          PipeClient.GetServerInstances()));
        return;
      }

      // PID is right-aligned in 10 characters, ID and DOC are left-aligned in 30 and 20, and PATH
      // is unpadded; longer values are not cut and push later columns right.
      Console.WriteLine($"{"PID",10} {"ID", -30} {"DOC",-20} {"PATH"}");

      foreach (var instance in PipeClient.GetServerInstances())
      {
        // With no active document, ?. yields null, which formats as blank padding.
        Console.WriteLine(
          $"{instance.ProcessId, 10} " +
          $"{instance.Id, -30} " +
          $"{instance.ActiveDocument?.Title, -20} " +
          $"{instance.ActiveDocument?.Location}");
      }
    }
  }
}
