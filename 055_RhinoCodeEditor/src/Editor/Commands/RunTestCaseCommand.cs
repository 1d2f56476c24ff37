/*
 * Runs one stored test case passed in as arguments. It waits for the test case's language, then
 * signals TestResultsChanged. When Arguments is not set, ExecuteWith returns at once without doing
 * anything. Exceptions from the run are logged and shown as an error notice. The command is
 * enabled only when the base conditions hold and the active state has a tests directory.
 */
using RhinoCodeEditor.Attributes;
using Rhino.UI;
using RhinoCodeEditor.Editor.Panels.Browsers;
using RhinoCodeEditor.Commands;
using System.Threading.Tasks;
using System;

namespace RhinoCodeEditor.Editor.Commands
{
  /// <summary>
  /// Carries the test case to run; because it is a struct, it fits the nullable Arguments property
  /// as a value.
  /// </summary>
  internal readonly struct TestCaseCommandArgs
  {
    public StoredTestCase TestCase { get; }

    public TestCaseCommandArgs(StoredTestCase testCase)
    {
      TestCase = testCase;
    }
  }

  [CommandId("editor.runTestCase")]
  internal sealed class RunTestCaseCommand : WithEditorReadyNotEmbeddedCommand, ICommandWithArgs<TestCaseCommandArgs>
  {
    TestCaseCommandArgs? ICommandWithArgs<TestCaseCommandArgs>.Arguments { get; set; }

    public void Execute(TestCaseCommandArgs args)
    {
      using var _ = new ArgsProvider<TestCaseCommandArgs>(this, args);
      base.Execute();
    }

    public override StateScope StateScope { get; protected set; } = 
      StateScope.CurrentStateChange | StateScope.TestsDirectoryChanged;

    public RunTestCaseCommand()
    {
      Title = LOC.STR("Run Selected Test Case");
      Description = LOC.STR("Run selected test case in Tests panel");
    }

    public async override Task ExecuteWith(RCE rce)
    {
      if (!TryGetTestCaseFromArgs(out var testCase)) return;

      await rce.WaitLanguageReadyAsync(testCase);

      try
      {
        await rce.Browser.Tests.RunTestCase(testCase);
        // This is reached only when RunTestCase completes without throwing, so a failed run raises
        // no results change.
        rce.ActiveState.Trigger(StateScope.TestResultsChanged);
      }
      catch (Exception ex)
      {
        Rhino.Runtime.Code.RhinoCode.Logger.Error($"Unknown error running test case | {ex}");
        rce.NotifyError(LOC.STR("Error Running Test Case"));
      }
    }

    public override void UpdateState(RCE rce)
    {
      base.UpdateState(rce);

      // The &= keeps the base editor-ready checks and adds the tests directory requirement.
      Enabled &= rce.ActiveState.HasTestsDirectory;
    }

    /// <summary>
    /// Gets the test case from the command args.
    /// </summary>
    /// <param name="testCase"></param>
    /// <returns>True if the test case was retrieved; otherwise false.</returns>
    private bool TryGetTestCaseFromArgs(out StoredTestCase? testCase)
    {
      // Set before the check so that testCase is null whenever false is returned.
      testCase = null;

      if (((ICommandWithArgs<TestCaseCommandArgs>)this).Arguments is { } args)
      {
        testCase = args.TestCase;
        return true;
      }
      return false;
    }
  }
}
