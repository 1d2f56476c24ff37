using Rhino.Runtime.Code.Projects;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Argument object for server commands. It provides an IProjectServer interface
/// </summary>
internal readonly struct ProjectServerCommandArgs
{
  public IProjectServer Server { get; }

  public ProjectServerCommandArgs(IProjectServer server)
  {
    Server = server;
  }

  /// <summary>
  /// Returns false with server null when the command was run without arguments.
  /// </summary>
  public static bool TryGetPlatform(ICommandWithArgs<ProjectServerCommandArgs> command, out IProjectServer? server)
  {
    server = default;

    if (command.Arguments is {} args)
    {
      server = args.Server;
      return true;
    }

    return false;
  }
}
