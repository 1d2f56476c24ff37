/*
 * Opens the test case selected in the Tests panel in the editor, using the inherited GetCode and
 * OpenCode helpers. It refreshes when the browser selection changes.
 */
using System.Threading.Tasks;
 

using Rhino;
using Rhino.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Panels.Browsers;


namespace RhinoCodeEditor.Editor.Commands {
    [CommandId("editor.testsOpenItem", showOnToolbar: false)]
    sealed class TestsOpenItemCommand : WithExplorerCommand {
        public TestsOpenItemCommand() {
            Title = LOC.STR("Open Selected Test Case");
            Description = LOC.STR("Open selected test case script in editor");
        }

        public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.BrowserSelectionChanged;


        public override async Task ExecuteWith(RCE rce) {
            // Nothing opens when there is no selection or when GetCode yields no Code.
            if(
                rce.Browser.Tests.TryGetSelectedCode(out StoredTestCase? storedTestCase) &&
                await GetCode(rce, storedTestCase) is Code code)
            {
                OpenCode(rce, code);
            }
        }


        public override void UpdateState(RCE rce) {
            base.UpdateState(rce);

            // This replaces the base result, so only the selection decides Enabled.
            Enabled = rce.Browser.Tests.HasSelectedCode;
        }
    }
}
