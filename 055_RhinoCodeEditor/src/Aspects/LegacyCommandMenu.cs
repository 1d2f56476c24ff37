using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Commands;

namespace RhinoCodeEditor.Aspects;

/// <summary>
/// A command menu that wraps legacy commands like <see cref="InspectLogsCommand"/>.
/// </summary>
public class LegacyCommandMenu : CommandMenu<BaseCommand>
{
  /// <summary>
  /// The command's ID doubles as the menu ID, so the command must not be null here.
  /// </summary>
  public LegacyCommandMenu(BaseCommand command) : base(command.ID, command)
  {
  }
}
