/*
 * Sets the directory the Tests panel explores, as an action that CreateAction builds from the
 * current and the new directory. Switching stores the directory in the state and shows the browser
 * only when a directory is set.
 */
using System;
using System.Threading.Tasks;
 
using Rhino;
using Rhino.UI;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Panels.Browsers;


namespace RhinoCodeEditor.Editor.Commands {
    [CommandId("editor.testsChangeDir")]
    internal sealed class TestsChangeDirectoryCommand : ChangeDirectoryCommand {
        public TestsChangeDirectoryCommand() {
            Title = LOC.STR("Change Tests Directory");
            Description = LOC.STR("Change tests directory");
        }


        public override ChangeDirectoryCommandAction CreateAction(RCE rce, Uri? directoryUri) {
            return new Action(this, rce.ActiveState.TestsDirectory, directoryUri);
        }


        protected override Task SwitchTo(RCE rce, Uri? directoryUri) {
            rce.ActiveState.TestsDirectory = directoryUri;
            // A null directory clears the tests and hides the browser, and any directory shows it.
            rce.ActiveOptions.ShowBrowser = directoryUri != null;
            return Task.CompletedTask;
        }

        protected override string GetSiteOpenPrompt() {
            return LOC.STR("Select Tests Directory");
        }


        /// <summary>
        /// Holds the localized labels for naming and clearing tests directory actions.
        /// </summary>
        public sealed class Action : ChangeDirectoryCommandAction {
            static readonly string s_name = LOC.STR("Explore Tests {0}");
            static readonly string s_clear = LOC.STR("Clear Tests");
        }
    }
}
