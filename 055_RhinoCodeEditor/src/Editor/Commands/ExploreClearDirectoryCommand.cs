/*
 * Clears the explorer directory as an undoable step. It borrows the explorer change-directory
 * command to build the action with a null target, pushes that action, then sets the active
 * directory to null. The command is enabled only while a directory is set.
 */
using System.Threading.Tasks;

using Eto.Forms;

using Rhino.UI;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Commands;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.explorerClearDir", Keys.None, acceptEscape: true, acceptTextBox: true)]
    internal sealed class ExploreClearDirectoryCommand : WithEditorReadyNotEmbeddedCommand
    {
        public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ExplorerDirectoryChanged;

        public ExploreClearDirectoryCommand()
        {
            Title = Localization.LocalizeString("Clear Explorer", 649);
            Description = Localization.LocalizeString("Clears explorer directories", 650);
        }

        public override Task ExecuteWith(RCE rce)
        {
            // Building the action from the existing command means undo and redo go through that
            // command's SwitchTo.
            var action = rce.ActiveCommands.Find<ExplorerChangeDirectoryCommand>().CreateAction(rce,null);
            rce.GetModel().Actions.Push(action);
            rce.ActiveState.ExplorerDirectory = null;

            return Task.CompletedTask;
        }

        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);

            Enabled = Enabled && rce.ActiveState.HasExplorerDirectory;
        }
    }
}
