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
