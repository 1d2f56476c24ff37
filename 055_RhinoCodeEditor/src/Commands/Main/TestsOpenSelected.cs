/*
 * Holds two test-opening commands for the main editor that share the same localized title and
 * description. TestsOpenSelectedCommand takes no arguments and leaves choosing the item to its
 * base. TestsOpenOneCommand is built for one specific test item, optionally with an index, and
 * always passes default add options.
 */
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using Rhino.UI;
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Commands.Main
{
    [CommandIdentity("editor.testsOpenSelected", CommandExposure.Public)]
    public class TestsOpenSelectedCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.TestsOpenSelectedCommand<TEditor>
      where TEditor : IMainEditor
    {
        public TestsOpenSelectedCommand()
        {
            Title = Localization.LocalizeString("Open Selected Test Item", 870);
            Description = Localization.LocalizeString("Opens selected test item in script editor", 871);
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Opening Test", 872);
    }

    [CommandIdentity("editor.testsOpenOne", CommandExposure.Public)]
    public class TestsOpenOneCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.TestsOpenOneCommand<TEditor>
      where TEditor : IMainEditor
    {
        /// <summary>
        /// AddOptions.Default() is fixed here, so callers of this command cannot supply their own
        /// add options.
        /// </summary>
        public TestsOpenOneCommand(TEditor editor, ITestItem item) : base(editor, AddOptions.Default(), item)
        {
            Title = Localization.LocalizeString("Open Selected Test Item", 870);
            Description = Localization.LocalizeString("Opens selected test item in script editor", 871);
        }

        /// <summary>
        /// Same as the two-argument form, but also forwards an index to the base alongside the item
        /// and the default add options.
        /// </summary>
        public TestsOpenOneCommand(TEditor editor, ITestItem item, int index) : base(editor, AddOptions.Default(), item, index)
        {
            Title = Localization.LocalizeString("Open Selected Test Item", 870);
            Description = Localization.LocalizeString("Opens selected test item in script editor", 871);
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Opening Test", 872);
    }
}
