/*
 * Base for the CLI subcommands, each taking its name and description from an Id attribute on its
 * own type. TryGetClient gives subclasses a pipe client, choosing the first discovered running
 * instance when no id was given.
 */
using System;
using System.Linq;
using System.Reflection;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Remote.Client;

namespace RhinoCodePluginCLI
{
  abstract class Command
  {
    public string Name { get; }
    public string Description { get; }

    /// <summary>
    /// Every subclass must carry [Id]; without it id is null and construction throws.
    /// </summary>
    public Command()
    {
      var id = GetType().GetCustomAttribute<IdAttribute>();

      Name = id.Name;
      Description = id.Description;
    }

    public abstract void Execute(ExecArgs execArgs, string[] args);

    public virtual void PrintUsage()
    {
      Console.WriteLine($"Usage: rhinocode {Name}");
    }

    protected static bool TryGetClient(ExecArgs execArgs, out IRemoteClient client)
    {
      client = null;

      string rhinoid = execArgs.RhinoId;

      PipeClient.Logger = RhinoCode.Logger;

      if (string.IsNullOrEmpty(rhinoid))
      {
        var instance = PipeClient.GetServerInstances().FirstOrDefault();

        if (instance != null)
          rhinoid = instance.Id;
        else
        {
          RhinoCode.Logger.Critical("Can not determine target Rhino. --rhino is not provided and no running instance of Rhino detected.");
          return false;
        }
      }

      client = new PipeClient(rhinoid);
      return true;
    }
  }
}
