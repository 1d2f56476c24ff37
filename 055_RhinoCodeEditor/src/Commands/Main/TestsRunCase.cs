/*
 * Defines the main editor's test-run commands: run all, run one, run the selected set, cancel a
 * run, and a combined run-or-cancel command. The first four only add localized text to shared base
 * commands. TestsRunOrCancelCommand creates a run command and a cancel command and hands them to
 * the swapper base as main and swap. It copies its identity and text from the run command and
 * binds both inner commands whenever it is bound itself.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using Rhino.UI;

namespace RhinoCodeEditor.Commands.Main
{
    [CommandIdentity("editor.testsRunCases", CommandExposure.Public)]
    public class TestsRunCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.TestsRunCommand<TEditor>
      where TEditor : IMainEditor
    {
        public TestsRunCommand()
        {
            Title = Localization.LocalizeString("Run Tests", 856);
            Description = Localization.LocalizeString("Run all tests and show pass or fail result", 857);
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Running Tests", 858);
    }

    [CommandIdentity("editor.testsRunOneCase", CommandExposure.Public)]
    public class TestsRunSelectedCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.TestsRunSelectedCommand<TEditor>
      where TEditor : IMainEditor
    {
        public TestsRunSelectedCommand()
        {
            Title = Localization.LocalizeString("Run Test", 859);
            Description = Localization.LocalizeString("Run test and show pass or fail result", 860);
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Running Tests", 861);
    }

    [CommandIdentity("editor.testsRunManyCases", CommandExposure.Public)]
    public class TestsRunManySelectedCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.TestsRunManySelectedCommand<TEditor>
      where TEditor : IMainEditor
    {
        public TestsRunManySelectedCommand()
        {
            Title = Localization.LocalizeString("Run Selected Tests", 862);
            Description = Localization.LocalizeString("Run selected tests and show pass or fail result", 863);
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Running Tests", 864);
    }

    [CommandIdentity("editor.testsCancelCases", CommandExposure.Public)]
    public class TestsCancelRunCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.TestsCancelRunCommand<TEditor>
      where TEditor : IMainEditor
    {
        public TestsCancelRunCommand()
        {
            Title = Localization.LocalizeString("Cancel Test Run", 865);
            Description = Localization.LocalizeString("Cancel currently running tests (Enabled only when tests are running)", 866);
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Cancelling Tests", 867);
    }

    /// <summary>
    /// The inner run and cancel commands are created in the constructor rather than passed in, so
    /// the only binding of them shown here is the pair of explicit Bind calls in this class's Bind.
    /// </summary>
    [CommandIdentity("editor.testsRunOrCancelCases", CommandExposure.Public)]
    public class TestsRunOrCancelCommand<TEditor> : EditorCommandSwapperCommand<TEditor>
      where TEditor : IMainEditor
    {
        public TestsRunOrCancelCommand() : base(new TestsRunCommand<TEditor>(), new TestsCancelRunCommand<TEditor>())
        {
            // Id, Title and Description are copied from the run command, so the combined command
            // presents itself with the run command's identity and text rather than its own.
            Id = m_main.Id;
            Title = m_main.Title;
            Description = m_main.Description;
        }

        public override void Bind(TEditor editor)
        {
            // The base binding runs first, then each inner command is bound to the same editor as
            // this one.
            base.Bind(editor);

            ((m_main as TestsRunCommand<TEditor>)!).Bind(editor);
            ((m_swap as TestsCancelRunCommand<TEditor>)!).Bind(editor);
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Running Tests", 858);
    }
}
