/*
 * Resets the stored test results. It is enabled only when a tests directory is set and the Tests
 * panel has results, and it refreshes when either changes, such as after a run triggers
 * TestResultsChanged.
 */
using System.Threading.Tasks;

using Rhino;
using Rhino.UI;

using RhinoCodeEditor.Attributes;


namespace RhinoCodeEditor.Editor.Commands {
    [CommandId("editor.clearTestResults")]
    sealed class TestsClearResultsCommand : WithEditorReadyNotEmbeddedCommand {
        public TestsClearResultsCommand() {
            Title = LOC.STR("Clear Test Results");
            Description = LOC.STR("Clear test results in Tests panel");
        }


        public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.TestsDirectoryChanged | StateScope.TestResultsChanged;


        public override Task ExecuteWith(RCE rce) {
            rce.ActiveState.ResetTestResults();
            return Task.CompletedTask;
        }

        public override void UpdateState(RCE rce) {
            base.UpdateState(rce);

            // Both checks are needed, because a directory can be set before any results exist.
            Enabled = Enabled && rce.ActiveState.HasTestsDirectory && rce.Browser.Tests.HasResults;
        }
    }
}
