/*
 * Drives a script object's editor the way a user would, on a headless Eto platform. Each test
 * opens the editor of a TestScriptObject, types text into its editor control, runs the Save or Run
 * command as the window does, and then checks the object's recorded Calls, its Text and the editor
 * console. Every read or write of editor state goes through OnUI. State that settles
 * asynchronously is awaited by polling with Until rather than by fixed delays. Each test ends the
 * edit session in a finally block so no editor stays open after it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Commands;
using RhinoCodePlatform.GH.Context;
using ICommand = Rhino.Runtime.Code.Editor.Commands.ICommand;

namespace RhinoCodePlatformGHContext.Tests;

// The node editors' script editor (part 051 on part 055's window) as a user works in it: a script component's editor is
// opened, its text typed into the editor control, and the editor's Save and Run commands are used.
public class ScriptEditorTests
{
  // The editor keeps its options in the scripting core's data folder: one of this test run's own.
  static ScriptEditorTests() => Rhino.Runtime.Code.RhinoCode.SetDirectory(Path.Combine(Path.GetTempPath(), $"gh-context-tests-{Guid.NewGuid():N}"));

  /// <summary>
  /// Hands the function to the headless platform's Invoke and returns its result, so callers never
  /// touch editor objects from the test thread.
  /// </summary>
  static T OnUI<T>(Func<T> func) => Eto.Headless.Platform.Start().Invoke(func);

  /// <summary>
  /// Reads the value through OnUI every 50 ms until the check accepts it, for at most 20 seconds;
  /// the check itself runs on the calling thread.
  /// </summary>
  static async Task<T> Until<T>(Func<T> get, Func<T, bool> passes, string what)
  {
    var end = DateTime.UtcNow.AddSeconds(20);
    while (true)
    {
      var value = OnUI(get);
      if (passes(value))
        return value;
      // The deadline is checked only after a failed check, so a value that passes on the last poll
      // still counts; the timeout message carries the last value and the scripting log to show
      // where things stalled.
      if (DateTime.UtcNow > end)
        throw new TimeoutException($"Timed out waiting for {what} (last: {value}); log:\n{Rhino.Runtime.Code.RhinoCode.Logger.Text}");
      await Task.Delay(50);
    }
  }

  // Runs a command as the window's buttons, menus and keys do.
  static Task Execute(TestScriptObject.TestEditor editor, Func<ICommand> command)
  {
    // The command's task is started on the UI side but awaited here: the continuation runs on the
    // default scheduler and sets the result however the command ended, so a failed command shows
    // only through the state asserted afterwards.
    var done = new TaskCompletionSource<bool>();
    OnUI(() => CommandHelpers.ExecuteCommand(command(), editor.Form, CancellationToken.None)
      .ContinueWith(t => done.SetResult(true), TaskScheduler.Default));
    return done.Task;
  }

  // Opens the object's editor and types the text into its editor control.
  static async Task<(TestScriptObject.TestEditor editor, ICodeEditItem item)> OpenAndType(TestScriptObject obj, string text)
  {
    // TestContext.BeginEdit caches the script's code first, so the editor opens on an existing
    // code.
    Assert.True(OnUI(obj.BeginEdit));
    var editor = obj.Context.Editor;
    // The editor fills its model asynchronously, so wait until the current item has an editor
    // attached.
    var item = await Until(() => editor.Model.Codes.Current as ICodeEditItem, i => i?.Editor is not null, "the script in the editor");
    var control = await Until(() => item.Editor.GetWidget<Ed.Eto.Ed>(), c => c is not null, "the editor control");
    await OnUI(() => control.SetTextAsync(text));
    // The code follows the control only after the control pushes its text, and later asserts
    // depend on the code holding exactly the typed text.
    await Until(() => (string)item.Code.Text, t => t == text, "the code to follow the editor control");
    return (editor, item);
  }

  [Fact]
  public async Task EditedScript_Saved_GoesBackToTheObject_WhichComputesIt()
  {
    var obj = new TestScriptObject("first");
    var (editor, item) = await OpenAndType(obj, "second");
    try
    {
      Assert.True(OnUI(() => editor.HasVisibleEditor));
      // The editor works on the very code instance the context holds.
      Assert.Same(obj.Context.Script.GetCode(), item.Code);
      // Typing changes only the code; the object's stored text stays "first" until saved.
      Assert.Equal("first", obj.Text);
      obj.Calls.Clear();

      await Execute(editor, () => editor.Model.Commands.CodeSaveCommand);

      Assert.Equal("second", obj.Text);
      Assert.Equal(StorageStatus.UpToDate, OnUI(() => item.Code.StoredStatus));
      // With the default options, Save records the state, collects parameters and recomputes;
      // "Modify" is filtered out because only its presence is asserted, not its place.
      Assert.Equal(new[] { "Record Save Script", "ParamsCollect", "ReCompute Run" }, obj.Calls.Where(c => c != "Modify"));
      Assert.Contains("Modify", obj.Calls);
      // The echo language writes the code's text, so "second" in the console shows the saved text
      // was run.
      await Until(() => editor.Model.Terminal.Text, t => t?.Contains("second") == true, "the computed output in the editor's console");
      Assert.True(OnUI(() => editor.HasVisibleEditor));
    }
    finally
    {
      OnUI(obj.Context.EndEdit);
    }
  }

  [Fact]
  public async Task RunCommand_ReComputesTheObject_WithTheEditorsText()
  {
    var obj = new TestScriptObject("first");
    var (editor, _) = await OpenAndType(obj, "edited");
    try
    {
      obj.Calls.Clear();
      await Until(() => editor.Model.Commands.CodeRunCommand.CanExecute, c => c, "the run command to be enabled");

      await Execute(editor, () => editor.Model.Commands.CodeRunCommand);

      // Run only recomputes: no record, collect or modify.
      Assert.Equal(new[] { "ReCompute Run" }, obj.Calls);
      await Until(() => editor.Model.Terminal.Text, t => t?.Contains("edited") == true, "the computed output in the editor's console");
      // The console shows "edited" while the object still holds "first", so Run used the editor's
      // code without saving it.
      Assert.Equal("first", obj.Text);
    }
    finally
    {
      OnUI(obj.Context.EndEdit);
    }
  }

  [Fact]
  public async Task SaveOptions_ToggledFromTheFileMenu_CloseTheEditorAndSkipTheReCompute()
  {
    var obj = new TestScriptObject("first");
    var (editor, _) = await OpenAndType(obj, "third");
    var options = OnUI(() => (GHGeneralOptionsVM)editor.Model.Options.GeneralOptionsAspect);
    try
    {
      await Execute(editor, () => editor.Model.Commands.Get<GHToggleCloseOnSaveCommand>());
      await Execute(editor, () => editor.Model.Commands.Get<GHToggleReComputeOnSaveCommand>());
      // After one toggle each, the editor closes on save and skips the recompute.
      Assert.True(OnUI(() => options.CloseEditorOnSave && !options.ReComputeOnSave));
      obj.Calls.Clear();

      await Execute(editor, () => editor.Model.Commands.CodeSaveCommand);

      Assert.Equal("third", obj.Text);
      Assert.DoesNotContain(obj.Calls, c => c.StartsWith("ReCompute"));
      Assert.False(OnUI(() => editor.HasVisibleEditor));
    }
    finally
    {
      OnUI(() =>
      {
        // The options are restored and applied because they are stored in the data folder that
        // every test in this run shares; left toggled, later saves would close the editor and skip
        // the recompute.
        options.CloseEditorOnSaveAspect.Value = false;
        options.ReComputeOnSaveAspect.Value = true;
        options.ApplyChanges();
        return obj.Context.EndEdit();
      });
    }
  }
}
