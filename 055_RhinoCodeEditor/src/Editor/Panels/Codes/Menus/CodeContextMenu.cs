/*
 * Builds the context menu for a code tab from commands already registered in rce's ActiveCommands.
 * Save, revert, close and option commands are always present, and file, project and explorer
 * commands are added only when the editor is not launched embedded.
 */
using Eto.Forms;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Menus;

namespace RhinoCodeEditor.Editor.Panels.Codes.Menus;

internal class CodeContextMenu : CommandContextMenu
{
  public CodeContextMenu(RCE rce)
  {
    var commands = rce.ActiveCommands;

    Items.Add(commands.Find<CodeSaveCommand>()!);
    Items.Add(commands.Find<CodeRevertCommand>()!);
    Items.Add(commands.Find<CodeCloseCommand>()!);
    Items.Add(commands.Find<CodeCloseOtherCommand>()!);

    // Embedded launches leave out every command that touches files, projects or the explorer,
    // along with the separator that groups them.
    if (!rce.LaunchOptions.Embedded)
    {
      Items.Add(commands.Find<CodeDuplicateCommand>()!);
      Items.Add(commands.Find<ProjectAddCodeCommand>()!);

      Items.Add(new SeparatorMenuItem());

      Items.Add(commands.Find<ExplorerChangeDirectoryToActiveCodeCommand>()!);
      Items.Add(commands.Find<CopyCodePathCommand>()!);
      Items.Add(commands.Find<CodeRevealCommand>()!);
    }

    Items.Add(new SeparatorMenuItem());

    Items.Add(commands.Find<CodeOptionsCommand>()!);
    Items.Add(commands.Find<FormatCodeCommand>()!);

    if (!rce.LaunchOptions.Embedded)
    {
      Items.Add(new SeparatorMenuItem());

      Items.Add(commands.Find<CodeRenameCommand>()!);
      Items.Add(commands.Find<CodeDeleteCommand>()!);
    }
  }
}
