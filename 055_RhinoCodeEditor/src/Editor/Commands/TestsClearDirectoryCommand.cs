/*
 * Clears the tests directory in two steps. It first pushes an action from the change-directory
 * command with a null target, then sets the directory to null. The command is enabled only when
 * the base rules allow it and a directory is set.
 */
using System.Threading.Tasks;
 
using Rhino;
using Rhino.UI;

using RhinoCodeEditor.Attributes;


namespace RhinoCodeEditor.Editor.Commands {
    [CommandId("editor.testsClearDir")]
    sealed class TestsClearDirectoryCommand : WithEditorReadyNotEmbeddedCommand {
        public TestsClearDirectoryCommand() {
            Title = LOC.STR("Clear Tests Explorer");
            Description = LOC.STR("Clears tests directories");
        }


        public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.TestsDirectoryChanged;


        public override Task ExecuteWith(RCE rce) {
            var dir_change = rce.ActiveCommands.Find<TestsChangeDirectoryCommand>();
            // The action is created before clearing, so CreateAction still reads the current
            // directory as its starting point.
            var action = dir_change.CreateAction(rce, null);
            rce.Actions.Push(action);
            rce.ActiveState.TestsDirectory = null;
            return Task.CompletedTask;
        }

        public override void UpdateState(RCE rce) {
            base.UpdateState(rce);

            Enabled = Enabled && rce.ActiveState.HasTestsDirectory;
        }
    }
}
