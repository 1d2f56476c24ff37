/*
 * This view model drives the editor's help panel. It builds help libraries for Python languages
 * and has the base create tree-aware library, path and entry nodes, so every item can be shown in
 * an Eto tree grid. Whenever the base reports changed libraries, it reloads the tree from those
 * items. Libraries are fetched through Task.Run, and errors while loading them are logged and give
 * empty results. Base events are marshaled to the Eto UI thread, and disposing releases the tree
 * before the base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RhinoCodeEditor.Models;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code;
using Eto.Forms;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Aspects
{
  public class EditorHelpVM : HelpAspect, IEditorHelp
  {
    protected IToggleCommand m_toggleTipDotsCmd;
    protected IToggleCommand m_toggleLegacyCmd;

    public IToggleCommand ToggleTipDotsCommand
    {
      get => m_toggleTipDotsCmd;
      set
      {
        // Reassigning the same command returns early, so no PropertyChanged event is raised for
        // it.
        if (m_toggleTipDotsCmd == value) return;
        m_toggleTipDotsCmd = value;
        this.OnPropertyChanged(nameof(ToggleTipDotsCommand));
      }
    }

    public IToggleCommand ToggleLegacyLibrariesCommand
    {
      get => m_toggleLegacyCmd;
      set
      {
        if (m_toggleLegacyCmd == value) return;
        m_toggleLegacyCmd = value;
        this.OnPropertyChanged(nameof(ToggleLegacyLibrariesCommand));
      }
    }

    public IEditorCommands Commands { get; set; }

    public IEditorAspectCard Card { get; protected set; } = new AspectCardVM();
    public string SearchPlaceholder { get; protected set; } = Rhino.UI.Localization.LocalizeString("Search (⇅ for history)", 162);
    public string TabHelpTitle { get; protected set; } = Rhino.UI.Localization.LocalizeString("Help", 101);

    /// <summary>The tree model that stores all the help items.</summary> 
    public TreeGridItemCollection Tree => m_tree;
    /// <summary>
    /// Backs Tree and is refilled from m_items in OnHelpLibrariesChanged, so it only mirrors the
    /// base item list.
    /// </summary>
    protected readonly TreeCollection m_tree = new();

    protected string m_defaultTitle = Rhino.UI.Localization.LocalizeString("Help", 259);

    public EditorHelpVM() : base()
    {
      Title = m_defaultTitle;
    }

    /// <summary>
    /// Because of 'new', callers holding a HelpAspect reference reach the base method, not this
    /// one. This version always returns true. When Commands is null, null is passed to
    /// AddIfNotNull, so the menu can be empty.
    /// </summary>
    public virtual new bool TryGetMenu(IHelpItem item, out IGroupMenu menu)
    {
      var group = new CommandGroupMenu("editor.help.menu", string.Empty);

      group.AddIfNotNull(Commands?.GetHelpOpenOneInBrowserCommand(item), false);

      menu = group;
      return true;
    }


    /// <summary>
    /// These factory overrides make the base build TreeHelpLibrary, TreeHelpPath and TreeHelpEntry
    /// nodes. The Cast to ITreeGridItem in OnHelpLibrariesChanged relies on every item being one of
    /// these types.
    /// </summary>
    protected override HelpLibrary CreateItem(EditorLibrary library) => new TreeHelpLibrary(this, library);
    protected override HelpLibrary CreateItem(EditorLibrary library, string title) => new TreeHelpLibrary(this, library, title);
    protected override HelpLibraryPath CreateItem(EditorLibrary library, EditorLibraryPath path, HelpLibraryPath parent) => new TreeHelpPath(this, library, path, parent);
    protected override HelpEntry CreateItem(EditorLibrary library, EditorLibraryEntry entry, HelpLibraryPath parent) => new TreeHelpEntry(this, library, entry, parent);

    protected override string GetSearchTermErrorMessage() => Rhino.UI.Localization.LocalizeString("Invalid Search Term", 42);
    protected override string GetIsWholeWordErrorMessage() => Rhino.UI.Localization.LocalizeString("Whole Word Invalid for Search", 43);
    protected override string GetIsCaseSensitiveErrorMessage() => Rhino.UI.Localization.LocalizeString("Match Case Invalid for Search", 44);
    protected override string GetIsRegexErrorMessage() => Rhino.UI.Localization.LocalizeString("Invalid Regular Expression", 45);
    /// <summary>
    /// Invoke runs the action on the UI thread and waits for it, while AsyncInvoke only queues it
    /// and returns.
    /// </summary>
    protected override void InvokeEvent(Action action) => Eto.Forms.Application.Instance.Invoke(action);
    protected override void InvokeAsyncEvent(System.Action action) => Eto.Forms.Application.Instance.AsyncInvoke(action);


    /// <summary>
    /// Non-Python languages get no libraries. For Python 3 with Python 2 registered and ready, the
    /// result is the Python 3 library, then the Python 2 library, then up to four shared libraries.
    /// For Python 2 itself, it is its own library followed by the shared libraries.
    /// </summary>
    protected override async Task<HelpLibrary[]> CreateLanguageLibrariesAsync(ILanguage language)
    {
      if (!LanguageSpec.Python.Matches(language.Id))
        return Array.Empty<HelpLibrary>();

      var list = new List<HelpLibrary>();

      // Python 3
      list.AddRange(await CreatePythonLanguageLibsAsync(language));

      // Python 2
      if (language.Id.Version.Major == 3 && RhinoCode.Languages.WherePasses(LanguageSpec.Python2).Any())
      {
        // If m_languages is null or Python 2 never becomes ready, the Python 2 libraries are
        // skipped and only the Python 3 library is returned.
        if (m_languages is { } languages && await languages.WaitLanguageReadyAsync(LanguageSpec.Python2))
        {
          if (RhinoCode.Languages.QueryLatest(LanguageSpec.Python2) is { } python2)
          {
            list.AddRange(await CreatePythonLanguageLibsAsync(python2));
            list.AddRange(await CreatePythonSharedLibsAsync(python2)); // External shared libraries
          }
        }
      }

      // Python 2
      if (language.Id.Version.Major == 2)
        list.AddRange(await CreatePythonSharedLibsAsync(language)); // External shared libraries

      return list.ToArray();
    }

    /// <summary>
    /// Names are looked up in this order, which also sets the order of the shared libraries in the
    /// help list.
    /// </summary>
    protected static readonly string[] s_sharedLibs = new[] { "rhinoscriptsyntax", "rhinoscript", "scriptcontext", "rhinocompat" };

    protected override void OnHelpLibrariesChanged()
    {
      base.OnHelpLibrariesChanged();
      // The base updates m_items first, and then the tree is rebuilt so the grid shows the current
      // libraries.
      m_tree.Reload(m_items.Cast<ITreeGridItem>());
    }

    protected async Task<HelpLibrary[]> CreatePythonLanguageLibsAsync(ILanguage python)
    {
      try
      {
        // GetLibrary runs on a pool thread, and a null result falls through to an empty array.
        if (await Task.Run(() => python.Support.GetLibrary()) is { } lib)
          return new[] { CreateItem(lib) };
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error creating python help ({python.Id}) | {ex}");
      }
      return Array.Empty<HelpLibrary>();

    }

    protected async Task<HelpLibrary[]> CreatePythonSharedLibsAsync(ILanguage python)
    {
      var list = new List<HelpLibrary>();

      try
      {
        // The try covers the whole loop, so a failure on one name drops that name and all later
        // ones but keeps the libraries already added.
        foreach (var sharedLib in s_sharedLibs)
        {
          if (await Task.Run(() => python.Support.GetLibrary(sharedLib)) is { } lib)
            list.Add(CreateItem(lib));
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error creating python help ({python.Id}) | {ex}");
      }

      return list.ToArray();
    }

    /// <summary>
    /// The three node types share the same adapter. Writes to Expanded and Parent are ignored, so
    /// the grid only reads state kept by the base. Count and the indexer expose m_childs, and a
    /// child that is not an ITreeGridItem reads as null.
    /// </summary>
    public class TreeHelpLibrary : HelpLibrary, ITreeGridItem<ITreeGridItem>
    {
      public TreeHelpLibrary(EditorHelpVM model, EditorLibrary library) : base(model, library) { }
      public TreeHelpLibrary(EditorHelpVM model, EditorLibrary library, string title) : base(model, library, title) { }

      bool ITreeItem<ITreeGridItem>.Expanded { get => base.Expanded; set { } }
      ITreeGridItem ITreeItem<ITreeGridItem>.Parent { get => base.Parent as ITreeGridItem; set { } }
      int IDataStore<ITreeGridItem>.Count => m_childs.Count;
      ITreeGridItem IDataStore<ITreeGridItem>.this[int index] => m_childs[index] as ITreeGridItem;
      public bool Expandable => base.IsExpandable;
    }

    public class TreeHelpPath : HelpLibraryPath, ITreeGridItem<ITreeGridItem>
    {
      public TreeHelpPath(EditorHelpVM model, EditorLibrary library, EditorLibraryPath path, HelpLibraryPath parent) : base(model, library, path, parent) { }

      bool ITreeItem<ITreeGridItem>.Expanded { get => base.Expanded; set { } }
      ITreeGridItem ITreeItem<ITreeGridItem>.Parent { get => base.Parent as ITreeGridItem; set { } }
      int IDataStore<ITreeGridItem>.Count => m_childs.Count;
      ITreeGridItem IDataStore<ITreeGridItem>.this[int index] => m_childs[index] as ITreeGridItem;
      public bool Expandable => base.IsExpandable;
    }

    public class TreeHelpEntry : HelpEntry, ITreeGridItem<ITreeGridItem>
    {
      public TreeHelpEntry(EditorHelpVM model, EditorLibrary library, EditorLibraryEntry entry, HelpLibraryPath parent) : base(model, library, entry, parent) { }

      bool ITreeItem<ITreeGridItem>.Expanded { get => base.Expanded; set { } }
      ITreeGridItem ITreeItem<ITreeGridItem>.Parent { get => base.Parent as ITreeGridItem; set { } }
      int IDataStore<ITreeGridItem>.Count => m_childs.Count;
      ITreeGridItem IDataStore<ITreeGridItem>.this[int index] => m_childs[index] as ITreeGridItem;
      public bool Expandable => base.IsExpandable;
    }

    protected override void Dispose(bool disposing)
    {
      // The tree collection is released only on explicit disposal, and before the base cleans up
      // its own state.
      if (disposing)
      {
        m_tree.Dispose();
      }
      base.Dispose(disposing);
    }
  }
}
