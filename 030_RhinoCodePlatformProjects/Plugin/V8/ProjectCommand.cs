using System;
using System.Runtime.InteropServices;
using Rhino;
using Rhino.Commands;

namespace RhinoCodePlatform.PriviZa.Projects.Plugin
{
  /// <summary>
  /// Command "[[COMMAND-NAME]]" of the project: runs its script through the plug-in.
  /// </summary>
  [Guid("[[COMMAND-ID]]")]
  [CommandStyle(/*[[COMMAND-STYLE]]*/)]
  public sealed class ProjectCommand_/*[[COMMAND-CLASS]]*/ : Command
  {
    public Guid CommandId { get; }

    public ProjectCommand_/*[[COMMAND-CLASS]]*/()
    {
      // The id handed to the plug-in is parsed from the same text as the Guid attribute, so the
      // two always agree.
      CommandId = new Guid("[[COMMAND-ID]]");
      // Each construction overwrites Instance, so it always refers to the most recently created
      // command object.
      Instance = this;
    }

    public static ProjectCommand_/*[[COMMAND-CLASS]]*/ Instance { get; private set; }

    public override string EnglishName => "[[COMMAND-NAME]]";

    protected override string CommandContextHelpUrl => "[[COMMAND-HELPURL]]";

    /// <summary>
    /// The command does no work of its own; the id lets the plug-in tell which of its commands is
    /// running.
    /// </summary>
    protected override Result RunCommand(RhinoDoc doc, RunMode mode) => ProjectPlugin.RunCommand(this, CommandId, doc, mode);
  }
}
