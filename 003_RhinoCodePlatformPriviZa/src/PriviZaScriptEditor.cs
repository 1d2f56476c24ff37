#pragma warning disable CS0618
using System.Collections.Specialized;
using Eto.Forms;
using RhinoCodeEditor;
using RhinoCodeEditor.Aspects;
using RhinoCodePlatform.PriviZa.Editor;
using Rhino;
using Rhino.Input;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.UI;

namespace RhinoCodePlatform.PriviZa;

/// <summary>
/// Represents an event handler for the PriviZa script editor events.
/// </summary>
public delegate void PriviZaScriptEditorHandler(StandaloneEditorVM editor);

/// <summary>
/// Provides script editor for Rhino 3D documents.
/// </summary>
public static partial class PriviZaScriptEditor
{
  /// <summary>
  /// Fixed window identity passed to CreateScriptEditorAsync together with the saved state;
  /// changing it detaches the window from what was stored under the old id.
  /// </summary>
  private static readonly Guid s_id = new("E4E07551-BF52-42BC-8E78-B36A3BEB4865");
  private static readonly string s_title = Localization.LocalizeString("Script Editor", 124);

  private static readonly MainEditorState<StandaloneEditorVM> s_state;

  static PriviZaScriptEditor()
  {
    s_state = new MainEditorState<StandaloneEditorVM>(EditorPrefs.Shared, RhinoApp.Version);
  }

  private static StandaloneEditorVM? s_model = null;
  private static MainEditor? s_form = null;

  /// <summary>
  /// Raised when the <see cref="PriviZaScriptEditor"/> is opening.
  /// </summary>
  public static event PriviZaScriptEditorHandler? ScriptEditorOpening;
  /// <summary>
  /// Raised when the <see cref="PriviZaScriptEditor"/> is closing.
  /// </summary>
  public static event PriviZaScriptEditorHandler? ScriptEditorClosing;

  /// <summary>
  /// Returns false, with script left null, when no local storage site exists or the user cancels
  /// the dialog.
  /// </summary>
  public static bool PromptOpenScript(string prompt, out Template? script, bool executablesOnly)
  {
    script = null;
    var site = RhinoCode.StorageSites.LocalSite<Form>();
    if (site is not null)
    {
      using var context = site.Open(RhinoEtoApp.MainWindow as Form, StorageSiteTheme.Empty);
      var languages = executablesOnly
        ? RhinoCode.Languages.QueryRegisteredExecutableWithTextEditor()
        : RhinoCode.Languages.QueryRegisteredWithTextEditor();

      // The first filter accepts every listed language at once, followed by one filter per
      // language.
      var filters = new IStorageFilter[]
      {
        StorageExtensionFilter.AnyOfLanguages(languages,
          Localization.LocalizeString("Any Language (*.*)", 141)),
      }.Concat(StorageExtensionFilter.OfLanguages(languages));
      if (context.Load(filters, prompt) is IStorage storage)
      {
        script = new StorageEntry(storage.Uri);
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Returns false, with uri left null, when no local storage site exists or no path is chosen.
  /// </summary>
  public static bool PromptOpenUri(string prompt, out Uri? uri)
  {
    uri = null;
    var site = RhinoCode.StorageSites.LocalSite<Form>();
    if (site is not null)
    {
      using var context = site.Open(RhinoEtoApp.MainWindow as Form, StorageSiteTheme.Empty);
      if (context.GetPath(prompt) is Uri path)
      {
        uri = path;
        return true;
      }
    }
    return false;
  }

  public static bool TryGetModel(out StandaloneEditorVM? model)
  {
    model = s_model;
    return model is not null;
  }

  public static bool TryGetForm(out MainEditor? form)
  {
    form = s_form;
    return form is not null;
  }

#if OTHER_VERSION // another version, and nothing calls it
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
      s_state?.ScriptsWillReset is true)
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

#endif
  public static bool TryStore()
  {
    if (s_model is null)
      return false;

    s_state?.TryStore(s_model);
    return true;
  }

  /// <summary>
  /// On failure the fields are still reset to null, so a later OpenAsync builds a fresh editor.
  /// </summary>
  public static bool TryClose()
  {
    try
    {
      ScriptEditorClosing?.Invoke(s_model);

      // Stop prefs updates, they will be unstable during this process
      EditorPrefs.Shared.Stored -= OnPrefsStored;
      EditorPrefs.Shared.TryStore();
      EndModelEvents(s_model);

      // State is stored before the model is detached and disposed, because storing reads the live
      // model.
      s_state!.TryStore(s_model);
      s_model!.HostWindow = null!;
      s_model!.Window = null!;
      s_form?.EndEdit();
      s_form?.Dispose();
      s_form = null;
      s_model?.Dispose();
      s_model = null;

      return true;
    }
    catch (Exception x)
    {
      RhinoApp.WriteLine($"Error closing script editor | {x}");
      s_model = null;
      s_form = null;
#if OTHER_VERSION // another version, and nothing calls it
    }
    return false;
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
#endif
    }
    return false;
  }

  /// <summary>
  /// BeginModelEvents and EndModelEvents must stay balanced, or a changed option or code would be
  /// stored more than once.
  /// </summary>
  private static void BeginModelEvents(StandaloneEditorVM model)
  {
    if (model is null)
      return;

    model.Options.Changed += OnModelOptionsChanged;
    model.Codes.CollectionChanged += OnModelCodesChanged;
  }

  private static void EndModelEvents(StandaloneEditorVM model)
  {
    if (model is null)
      return;

    model.Codes.CollectionChanged -= OnModelCodesChanged;
    model.Options.Changed -= OnModelOptionsChanged;
  }

  #region Events
  private static void OnModelCodesChanged(object? _1, NotifyCollectionChangedEventArgs _2)
  {
    s_state!.TryStore(s_model!);
  }

  /// <summary>
  /// Only applied changes are written; the model's prefs have to be written before the shared prefs
  /// are stored.
  /// </summary>
  private static void OnModelOptionsChanged(IOptionsAspect _1, OptionsChangedArgs args)
  {
    if (!args.IsApplied)
      return;

    // Order matters here
    s_model!.StorePrefs(EditorPrefs.Shared);

    // Stop prefs updates, they may be unstable during this process
    EditorPrefs.Shared.Stored -= OnPrefsStored;
    EditorPrefs.Shared.TryStore();
    // Reattached after the store so this own write does not reload prefs back into the model.
    EditorPrefs.Shared.Stored += OnPrefsStored;
  }

  /// <summary>
  /// Model events are paused while prefs load, so loading does not trigger another store.
  /// </summary>
  private static void OnPrefsStored(EditorPrefs prefs)
  {
    EndModelEvents(s_model!);
    s_model!.LoadPrefs(prefs);
    BeginModelEvents(s_model);
  }
  #endregion
}
#pragma warning restore CS0618
