// Another version of PriviZaScriptEditor's OpenAsync, OpenScriptAsync, OpenTestsAsync and TryOpenFormAsync (moved out of PriviZaScriptEditor.cs; PriviZaScriptEditor.2.cs declares the built ones, for the editor window of part 055).
#pragma warning disable CS0618
using System.Collections.Specialized;
using Eto.Forms;
using RhinoCodeEditor;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Layouts;
using RhinoCodePlatform.PriviZa.Editor;
using Rhino;
using Rhino.IO;
using Rhino.Input;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Layouts;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.UI;

namespace RhinoCodePlatform.PriviZa;
public static partial class PriviZaScriptEditor
{
  /// <summary>
  /// Only one editor exists at a time; a second call brings the open window to front instead of
  /// creating another.
  /// </summary>
  public static async Task OpenAsync()
  {
    if (s_model is not null)
    {
      await Task.Yield();
      s_model.BringToFront(true);
      return;
    }

    Template? template;
    // Prefers the newest local template of the last used language, otherwise the newest of any
    // language.
    if (s_state?.LastLanguage is LanguageIdentity language &&
      RhinoCode.Templates.ListLocalTemplates(language) is IEnumerable<Template> collection)
    {
      template = collection.OrderByDescending(i => i.LastChanged).FirstOrDefault();
    }
    else
    {
      template = RhinoCode.Templates.ListLocalTemplates().OrderByDescending(i => i.LastChanged).FirstOrDefault();
    }
    if (template is not null)
    {
      await OpenScriptAsync(template);
      return;
    }

    s_model = new StandaloneEditorVM();
    // Adds a code from the caret (or an empty one) unless stored codes exist and are not flagged
    // to reset.
    if (s_state?.ModelCodes is not IEnumerable<CodeInspectionCreateArgs> codes ||
      s_state?.ScriptsWillReset is not true)
    {
      var args = CodeInspectionCreateArgs.CreateFromCaret();
      if (args is not null)
        s_model.Codes.Add(args);
      else
        s_model.NewCode();
    }
    // Under unit tests the idle handler is attached even when no window could be opened.
    if (await TryOpenFormAsync(RhinoEtoApp.MainWindow) ||
      RhinoCode.HostServices.RunningInUnitTests)
    {
      RhinoApp.Idle += OnRhinoIdle;
    }
  }

  /// <summary>
  /// On success s_model and s_form are left set; on failure the model is disposed and cleared, and
  /// false is returned.
  /// </summary>
  private static async Task<bool> TryOpenFormAsync(Form? owner)
  {
    // Problems reported while the window is being created are echoed to the Rhino log.
    var errorHandler = (object? sender, ProblemsAspectEventArgs e) =>
    {
      if (e.Payload is not DebugItem item)
        return;

      using var _ = RhinoApp.CaptureLog();
      s_model?.Error(item.Diagnostic);
    };
    try
    {
      if (s_model is not null)
      {
        s_model.Problems!.IssueLoggedToConsole += errorHandler;
        s_model.Problems!.ExitCodeLogged += errorHandler;
      }

      BeginModelEvents(s_model);
      s_form = await s_model!.CreateScriptEditorAsync(s_state,
        s_id, s_title, RhinoEtoApp.MainWindow);
      ScriptEditorOpening?.Invoke(s_model);
      s_form?.Show(owner);
      return true;
    }
    catch (Exception x)
    {
      RhinoApp.WriteLine($"Error creating main window | {x}");
      EndModelEvents(s_model);
      TryClose();
    }
    finally
    {
      // The error handlers are only needed during creation and are always detached afterwards,
      // success or not.
      if (s_model is not null)
      {
        s_model.Problems!.IssueLoggedToConsole -= errorHandler;
        s_model.Problems!.ExitCodeLogged -= errorHandler;
      }
    }
    if (s_model is not null)
    {
      s_model.Dispose();
      s_model = null;
    }
    return false;
  }

  /// <summary>
  /// When the editor is already open the script is opened in it; IsChanged is cleared so a freshly
  /// loaded file is not shown as modified.
  /// </summary>
  public static async Task OpenScriptAsync(Template script)
  {
    if (s_model is not null)
    {
      await Task.Yield();
      s_model.BringToFront(true);
      var file = s_model?.Open(StorageEntry.FromTemplate(script, RhinoCode.ScopeReference), false, true, true, true);
      if (file is not null)
        file.IsChanged = false;
      return;
    }

    s_model = new StandaloneEditorVM();
    var openFile = s_model?.Open(StorageEntry.FromTemplate(script, RhinoCode.ScopeReference), false, true, true, true);
    if (openFile is not null)
      openFile.IsChanged = false;

    // Unit tests are checked first, so no window is created while tests are running.
    if (RhinoCode.HostServices.RunningInUnitTests ||
      await TryOpenFormAsync(RhinoEtoApp.MainWindow))
    {
      RhinoApp.Idle += OnRhinoIdle;
    }
  }

  /// <summary>
  /// With a find alias set, the search and replace patterns and index are sent as a command joined
  /// by '!'; otherwise the tests run directly when runTests is true.
  /// </summary>
  public static async Task OpenTestsAsync(Uri? testsDirectory, bool runTests = true)
  {
    if (s_model is not null)
    {
      await Task.Yield();
      s_model.BringToFront(true);

      if (s_model.Tests is ITestsAspect tests)
      {
        tests.Index.Reset();
        tests.Uri = testsDirectory;
        if (!string.IsNullOrEmpty(tests.FindAlias))
        {
          var search = (tests.SearchRegex ?? Regex.Empty).ToString();
          var replace = (tests.ReplaceRegex ?? Regex.Empty).ToString();
          var command = $"{TestsAspect.Endpoint} {tests.FindAlias}!{search}!{replace}!{tests.FindIndex}";
          _ = RhinoApp.RunScript(command, false);
          return;
        }
      }
      if (runTests)
        s_model.RunTestsCommand.Execute();
      return;
    }

    s_model = new StandaloneEditorVM();
    if (s_model.Tests is TestsAspect testsAspect)
    {
      testsAspect.Uri = testsDirectory;
      if (!string.IsNullOrEmpty(testsAspect.FindAlias))
      {
        var search = (testsAspect.SearchRegex ?? Regex.Empty).ToString();
        var replace = (testsAspect.ReplaceRegex ?? Regex.Empty).ToString();
        var command = $"{TestsAspect.Endpoint} {testsAspect.FindAlias}!{search}!{replace}!{testsAspect.FindIndex}";

        // Hack to let the models' console initialize before we start the test run
        RhinoApp.Idle += OnRhinoIdle;

        // Runs once on the first idle after the form is created, then detaches itself.
        void OnRhinoIdle(object? sender, EventArgs e)
        {
          RhinoApp.Idle -= OnRhinoIdle;
          _ = RhinoApp.RunScript(command, false);
        }
      }
      else if (runTests)
      {
        s_model.RunTestsCommand.Execute();
      }
    }

    // Only the side effect of opening the form matters here; the result is discarded.
    _ = await TryOpenFormAsync(RhinoEtoApp.MainWindow) ||
      RhinoCode.HostServices.RunningInUnitTests ||
      RhinoApp.RunningInHeadlessMode;
  }

}
