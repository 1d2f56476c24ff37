/*
 * Registers the clear-test-results command for the main editor under its public command id, adding
 * only a localized title, description and error text, with all clearing behavior inherited from
 * the shared base command.
 */
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using Rhino.UI;

namespace RhinoCodeEditor.Commands.Main
{
    [CommandIdentity("editor.testsClearResults", CommandExposure.Public)]
    public class TestsClearResultsCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.TestsClearResultsCommand<TEditor>
      where TEditor : IMainEditor
    {
        public TestsClearResultsCommand()
        {
            Title = Localization.LocalizeString("Clear Test Results", 850);
            Description = Localization.LocalizeString("Clear test results", 851);
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Clearing Test Results", 852);
    }
}
