/*
 * Builds the right-click menu for the editor's text area from commands found in rce's
 * ActiveCommands. Clipboard commands come first, followed by the same tab commands as the code tab
 * menu in a slightly different order.
 */
using Eto.Forms;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Menus;

namespace RhinoCodeEditor.Editor.Panels.Codes.Menus;

internal class EditorContextMenu : CommandContextMenu
{
  public EditorContextMenu(RCE rce)
  {
    var commands = rce.ActiveCommands;

    // Cut, copy and paste act on the current selection and appear in embedded mode too.
    Items.Add(commands.Find<SelectedCutCommand>()!);
    Items.Add(commands.Find<SelectedCopyCommand>()!);
    Items.Add(commands.Find<SelectedPasteCommand>()!);

    Items.Add(new SeparatorMenuItem());

    Items.Add(commands.Find<CodeSaveCommand>()!);
    Items.Add(commands.Find<CodeCloseCommand>()!);
    Items.Add(commands.Find<CodeRevertCommand>()!);

    // Items in this block and in the final block are left out when the editor runs embedded.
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
      Items.Add(commands.Find<ProjectAddCodeCommand>()!);
    }
  }
}
