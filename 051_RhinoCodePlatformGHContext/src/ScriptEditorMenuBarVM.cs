/*
 * Builds the Grasshopper script editor's File menu. The groups run in order: import, the save and
 * revert commands, four toggle commands, then close, with a separator between each group. Commands
 * come from m_commands, either by type through Get or through named properties.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Aspects;

namespace RhinoCodePlatform.GH.Context
{
    public class ScriptEditorMenuBarVM : MiniMenuBarVM
    {
        protected override CommandGroupMenu CreateFileMenu()
        {
            var fileMenu = new CommandGroupMenu("editor.file", string.Format("&{0}", "File"));

            fileMenu.Add(m_commands.Get<ImportFromCommand>());
            fileMenu.AddSeparator();

            fileMenu.Add(m_commands.CodeSaveCommand);
            fileMenu.Add(m_commands.CodeRevertCommand);
            fileMenu.Add(m_commands.CodeRevertToStateCommand);
            fileMenu.AddSeparator();

            fileMenu.Add(m_commands.Get<ToggleCloseOnSaveCommand>());
            fileMenu.Add(m_commands.Get<ToggleReComputeOnSaveCommand>());
            fileMenu.Add(m_commands.Get<ToggleSaveScriptAndDefinitionCommand>());
            fileMenu.Add(m_commands.Get<ToggleOpenConsoleOnEditCommand>());

            fileMenu.AddSeparator();
            fileMenu.Add(m_commands.CloseEditorCommand);

            return fileMenu;
        }
    }
}
