/*
 * Builds the File menu for this editor context in place of the base version: an import command,
 * then the save and revert commands, then four option toggles, then close editor, with separators
 * between the groups.
 */
using Resources = RhinoCodePlatform.GH.Properties.Resources;

using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodePlatform.GH.Context
{
  /// <summary>
  /// Subclass of interface provides menus for interaction component context
  /// </summary>
  public class GHMenuBarVM : MiniMenuBarVM
  {
    // Constructor
    public GHMenuBarVM() : base() { }

    /// <inheritdoc/>
    protected override CommandGroupMenu CreateFileMenu()
    {
      // The leading ampersand in the title marks its first character as the menu access key.
      CommandGroupMenu menu = new CommandGroupMenu("editor.file", string.Format("&{0}", Resources.String_MBar_File));
      menu.Add(m_commands.Get<GHImportFromCommand>());
      menu.AddSeparator();
      menu.Add(m_commands.CodeSaveCommand);
      menu.Add(m_commands.CodeRevertCommand);
      menu.Add(m_commands.CodeRevertToStateCommand);
      menu.AddSeparator();
      // Get resolves each command by its type from m_commands.
      menu.Add(m_commands.Get<GHToggleCloseOnSaveCommand>());
      menu.Add(m_commands.Get<GHToggleReComputeOnSaveCommand>());
      menu.Add(m_commands.Get<GHToggleSaveScriptAndDefinitionCommand>());
      menu.Add(m_commands.Get<GHToggleOpenConsoleOnEditCommand>());
      menu.AddSeparator();
      menu.Add(m_commands.CloseEditorCommand);
      return menu;
    }
  }
}
