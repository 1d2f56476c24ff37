/*
 * Provides the shared base for editor commands. Each command starts disabled, can mirror another
 * command's title, tooltip and enabled state through bindings, and declares the option and state
 * scopes and the update and execute methods that derived commands supply. Static helpers open a
 * storage site, let the user pick one or many scripts or resource files filtered by registered
 * languages, and wrap each pick in a StorageEntry. Other helpers open projects in the main editor.
 * Failures inside their try blocks are logged and reported through the RCE, and the helper then
 * returns false or skips that item.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Controls;
using RhinoCodeEditor.Menus;
using RhinoCodeEditor.Project;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Projects.Proxies;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

abstract class BaseCommand : RhinoCodeEditor.Commands.BaseCommand, IOptionsControl, IStatedControl
{
  /// <summary>
  /// Holds only the bindings made by BindCommand, so RemoveBoundCommand can drop exactly those from
  /// Bindings without touching any other binding.
  /// </summary>
  readonly List<Binding> _boundBindings = new();

  protected BaseCommand()
  {
    // Commands begin disabled until UpdateState or a bound command's Enabled value sets Enabled.
    Enabled = false;
  }

  public override MenuItem CreateMenuItem()
  {
    return new CommandMenuItem(this);
  }

  public override RhinoCodeEditor.Controls.CommandButton CreateButton(bool compact = false)
  {
    return new Controls.CommandButton(this, compact);
  }

  #region Bound command handling

  /// <summary>
  /// Set by derived commands; nothing in this class reads it.
  /// </summary>
  public bool HandlesBoundCommand { get; protected set; }

  public bool HasBoundCommand => BoundCommand is not null;

  public BoundCommand? BoundCommand { get; private set; }

  /// <summary>
  /// Any previous binding is always removed first, so passing null simply unbinds. Otherwise Title,
  /// ToolTip and Enabled then follow the given command's Title, Description and Enabled.
  /// </summary>
  public void BindCommand(BoundCommand? boundCommand)
  {
    RemoveBoundCommand();

    if (boundCommand is null)
      return;

    BoundCommand = boundCommand;

    _boundBindings.Add(this.Bind(b => b.Title, boundCommand, c => c.Title));
    _boundBindings.Add(this.Bind(b => b.ToolTip, boundCommand, c => c.Description));
    _boundBindings.Add(this.Bind(b => b.Enabled, boundCommand, c => c.Enabled));
  }

  public void RemoveBoundCommand()
  {
    // Does nothing when no command is bound, so calling it repeatedly is harmless.
    if (BoundCommand is not null)
    {
      _boundBindings.ForEach(b =>
      {
        Bindings.Remove(b);
      });
      // Clearing the list keeps a later call from trying to remove bindings that are already gone.
      _boundBindings.Clear();
      BoundCommand = null;
    }
  }

  #endregion

  #region Option handling

  public abstract OptionsScope OptionsScope { get; protected set; }

  public abstract void UpdateOptions(RCE rce);

  #endregion

  #region State handling

  public abstract StateScope StateScope { get; protected set; }

  public abstract void UpdateState(RCE rce);

  #endregion

  public abstract Task ExecuteWith(RCE rce);

  /// <summary>
  /// Resource dialogs accept any extension, whereas script dialogs use GetStorageFilters.
  /// </summary>
  protected static IStorageFilter[] s_anyFilters = [StorageExtensionFilter.Any];

  /// <summary>
  /// Returns false with no message when the site returns no storage. It also returns false after
  /// logging and notifying the user if opening or loading throws. The using declaration disposes
  /// the context on every path.
  /// </summary>
  protected static bool TryLoadCode(RCE rce, IStorageSite site, [NotNullWhen(true)] out StorageEntry? entry)
  {
    entry = null;

    try
    {
      using var ctx = site.Open(rce, ThemeRegistry.StorageSiteTheme);
      var storage = ctx.Load(GetStorageFilters(), Localization.LocalizeString("Open Script", 43));
      if (storage is not null)
      {
        entry = new StorageEntry(storage);
        return true;
      }
    }
    catch (Exception e)
    {
      RhinoCode.Logger.Error($"Error loading code | {e}");
      rce.NotifyError(Localization.LocalizeString("Error loading script", 45));
    }

    return false;
  }

  /// <summary>
  /// Works like the overload above, but offers only languages passing spec, tags the entry with
  /// spec and names spec in the error message.
  /// </summary>
  protected static bool TryLoadCode(RCE rce, IStorageSite site, LanguageSpec spec, [NotNullWhen(true)] out StorageEntry? entry)
  {
    entry = null;

    try
    {
      using var ctx = site.Open(rce, ThemeRegistry.StorageSiteTheme);
      var storage = ctx.Load(GetStorageFilters(spec), Localization.LocalizeString("Open Script", 80));
      if (storage is not null)
      {
        entry = new StorageEntry(storage, spec);
        return true;
      }
    }
    catch (Exception e)
    {
      RhinoCode.Logger.Error($"Error loading code of {spec}  | {e}");
      rce.NotifyError(string.Format(Localization.LocalizeString("Error loading \"{0}\" script", 47), spec));
    }

    return false;
  }

  /// <summary>
  /// Works like TryLoadCode but accepts any file and uses resource wording in the title and error.
  /// </summary>
  protected static bool TryLoadResource(RCE rce, IStorageSite site, [NotNullWhen(true)] out StorageEntry? entry)
  {
    entry = null;

    try
    {
      using var ctx = site.Open(rce, ThemeRegistry.StorageSiteTheme);
      var storage = ctx.Load(s_anyFilters, Localization.LocalizeString("Open Resource", 83));
      if (storage is not null)
      {
        entry = new StorageEntry(storage);
        return true;
      }
    }
    catch (Exception e)
    {
      RhinoCode.Logger.Error($"Error loading file  | {e}");
      rce.NotifyError(Localization.LocalizeString("Error loading file", 48));
    }

    return false;
  }

  /// <summary>
  /// This is an iterator, so nothing opens until the caller enumerates, and the site context stays
  /// open until enumeration ends or the enumerator is disposed. Exceptions from Open or LoadMany
  /// reach the caller. Only a failing StorageEntry is logged, reported and skipped, so the
  /// remaining picks still load.
  /// </summary>
  protected static IEnumerable<StorageEntry> LoadManyCode(RCE rce, IStorageSite site)
  {
    using var ctx = site.Open(rce, ThemeRegistry.StorageSiteTheme);
    foreach (var storage in ctx.LoadMany(GetStorageFilters(), Localization.LocalizeString("Open Script(s)", 84)))
    {
      StorageEntry? entry = null;
      try
      {
        entry = new StorageEntry(storage);
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error loading code | {e}");
        rce.NotifyError(Localization.LocalizeString("Error loading script", 45));
      }

      // For example, if two files are picked and the second fails to wrap, one entry is yielded.
      if (entry is not null)
        yield return entry;
    }
  }

  /// <summary>
  /// This is the spec-filtered form of the method above, and it tags each entry with spec.
  /// </summary>
  protected static IEnumerable<StorageEntry> LoadManyCode(RCE rce, IStorageSite site, LanguageSpec spec)
  {
    using var ctx = site.Open(rce, ThemeRegistry.StorageSiteTheme);
    foreach (var storage in ctx.LoadMany(GetStorageFilters(spec), Localization.LocalizeString("Open Script(s)", 320)))
    {
      StorageEntry? entry = null;
      try
      {
        entry = new StorageEntry(storage, spec);
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error loading code | {e}");
        rce.NotifyError(Localization.LocalizeString("Error loading script", 45));
      }

      if (entry is not null)
        yield return entry;
    }
  }

  protected static IEnumerable<StorageEntry> LoadManyResource(RCE rce, IStorageSite site)
  {
    using var ctx = site.Open(rce, ThemeRegistry.StorageSiteTheme);
    foreach (var storage in ctx.LoadMany(s_anyFilters, Localization.LocalizeString("Open Resource", 446)))
    {
      StorageEntry? entry = null;
      try
      {
        entry = new StorageEntry(storage);
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error loading resource file  | {e}");
        rce.NotifyError(Localization.LocalizeString("Error loading file", 48));
      }

      if (entry is not null)
        yield return entry;
    }
  }

  /// <summary>
  /// A model that is not an IMainEditor makes the cast throw. That is logged and reported like any
  /// other failure to open.
  /// </summary>
  protected static void OpenProject(RCE rce, IProject project)
  {
    try
    {
      var main = (IMainEditor)rce.GetModel();
      main.Projects.OpenProject(project, false);
    }
    catch (Exception e)
    {
      RhinoCode.Logger.Error($"Error opening project | {e}");
      rce.NotifyError(Localization.LocalizeString("Error opening project", 92));
    }
  }

  protected static void OpenProject(RCE rce, Uri uri)
  {
    try
    {
      // Project creation sits inside the try, so an exception from it is reported the same way as
      // one from opening.
      var project = RhinoCode.ProjectServers.CreateProject(uri);

      var main = (IMainEditor)rce.GetModel();
      main.Projects.OpenProject(project, false);
    }
    catch (Exception e)
    {
      RhinoCode.Logger.Error($"Error opening project | {e}");
      rce.NotifyError(Localization.LocalizeString("Error opening project", 92));
    }
  }

  protected static IEnumerable<IStorageFilter> GetStorageFilters()
  {
    // The any-language filter comes first, followed by every specifier of each registered
    // executable language with an editor. For example, two languages with two specifiers each give
    // five filters.
    return [StorageExtensionFilter.AnyLanguage(), .. RhinoCode.Languages.QueryRegisteredExecutableWithAnyEditor().SelectMany(e => e.Specifiers)];
  }

  protected static IEnumerable<IStorageFilter> GetStorageFilters(LanguageSpec spec)
  {
    // q is enumerated twice, once for the combined filter and once for the specifiers.
    var q = RhinoCode.Languages.QueryRegisteredExecutableWithAnyEditor().WherePasses(spec);
    return [StorageExtensionFilter.AnyOfLanguage(q), .. q.SelectMany(e => e.Specifiers)];
  }
}
