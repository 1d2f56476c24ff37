/*
 * Provides the main script explorer view model by extending the generic explorer aspect with
 * tree-grid items, so an Eto tree grid can show library paths and code entries. Context menus are
 * built from the IMainCommands provider in Commands. When the base reports the library expanded,
 * the tree reloads from the base item list, and when it is reduced the tree is reset. Menu
 * requests go one way for items holding a library path and another for items holding code. Base
 * callbacks run on the UI thread through Application.Instance.Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Serialization;
using Rhino.UI;

using RhinoCodeEditor.Models;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Aspects
{
  public class MainExplorerVM :

    // Base classes.
    ExplorerAspect<MainExplorerVM.TreeExplorerItem>,

    // Contracts.
    IMainExplorer
  {
    #region Members

    protected string s_defaultTitle = Localization.LocalizeString("Explorer", 541);

    protected bool m_showTips = true;
    #endregion

    #region Properties

    public IEditorAspectCard Card
    {
      get;
      protected set;
    } = new AspectCardVM();

    public string SearchPlaceholder
    {
      get;
      protected set;
    } = Localization.LocalizeString("Search", 1337);

    public virtual Uri CardUri
    {
      get;
    }

    public string CardMessage
    {
      get;
      protected set;
    } = Localization.LocalizeString("Browse scripts.", 380);

    /// <summary>
    /// Yields only the commands that are set, in a fixed order of change directory, filter, clear
    /// directory, so a null command is skipped rather than listed.
    /// </summary>
    public virtual IEnumerable<ICommand> CardCommands
    {
      get
      {
        if (ChangeDirectoryCommand != null)
        {
          yield return ChangeDirectoryCommand;
        }

        if (FilterCommand != null)
        {
          yield return FilterCommand;
        }

        if (ClearDirectoryCommand != null)
        {
          yield return ClearDirectoryCommand;
        }
      }
    }

    protected IOneCommand<Window, ILibraryItem> m_renameOneCmd;
    public IOneCommand<Window, ILibraryItem> RenameOneCommand
    {
      get => m_renameOneCmd;
      set
      {
        // The equality check keeps PropertyChanged from firing when the same command instance is
        // assigned again.
        if (m_renameOneCmd == value)
          return;

        m_renameOneCmd = value;
        OnPropertyChanged(nameof(RenameOneCommand));
      }
    }

    protected IOneCommand<Window, ILibraryItem> m_removeOneCmd;
    public IOneCommand<Window, ILibraryItem> RemoveOneCommand
    {
      get => m_removeOneCmd;
      set
      {
        if (m_removeOneCmd == value)
          return;

        m_removeOneCmd = value;
        OnPropertyChanged(nameof(RemoveOneCommand));
      }
    }

    public bool ShowPanelTipDots
    {
      // Tips show only while enabled and no library is loaded, e.g. m_showTips true with
      // HasLibrary true gives false; the setter changes only the flag, so HasLibrary changes are
      // handled by the binding in the constructor.
      get => m_showTips && !HasLibrary;
      set
      {
        if (m_showTips != value)
        {
          m_showTips = value;
          OnPropertyChanged(nameof(ShowPanelTipDots));
        }
      }
    }

    public IMainCommands Commands
    {
      get;
      set;
    }

    protected readonly TreeCollection m_tree = new TreeCollection();
    public TreeGridItemCollection Tree
    {
      get => m_tree;
    }
    #endregion

    #region Constructor

    public MainExplorerVM()
    {
      Title = s_defaultTitle;

      // ShowPanelTipDots depends on HasLibrary, so this binding raises its change notification
      // whenever HasLibrary changes, keeping bound views in step.
      Bind(() =>
      {
        OnPropertyChanged(nameof(ShowPanelTipDots));
      }, this, nameof(HasLibrary));
    }
    #endregion

    #region Implementations

    public virtual bool TryGetAddMenu(out IGroupMenu menu)
    {
      menu = null;

      if (!HasLibrary)
        return false;

      // The add menu targets the first library path; the library must report at least one path,
      // since First throws on an empty sequence.
      var lPath = Library.GetPaths().First();

      var lMenu = new CommandGroupMenu("editor.explorer.menu");

      foreach (var lCmd in Commands?.GetExplorerAddCommands(this, lPath))
      {
        lMenu.Add(new CommandMenu(lCmd));
      }

      menu = lMenu;
      return true;
    }
    public virtual bool TryGetMenu(IExplorerItem item, out IGroupMenu menu)
    {
      menu = null;

      // A library path wins over code: an item is checked for a path first, then for code, and an
      // item with neither gets no menu and returns false.
      if (item.TryGet(out ILibraryPath path) is false)
      {
        if (item.TryGet(out ICode code) is false)
        {
          return false;
        }
        return TryGetMenu(item, code, out menu);
      }
      return TryGetMenu(item, path, out menu);
    }

    public bool TryGetDrag(IExplorerItem item, out DataObject data)
      => item.TrySetDrag(BrowserTray.Explorer, out data);
    #endregion

    #region Virtuals

    /// <summary>
    /// The folder menu has copy-path and reveal, a separator, then the same add commands as the add
    /// menu but aimed at this path, so new items go into the clicked folder; AddIfNotNull drops
    /// commands the provider does not supply.
    /// </summary>
    protected virtual bool TryGetMenu(IExplorerItem item, ILibraryPath path, out IGroupMenu menu)
    {
      var lMenu = new CommandGroupMenu("editor.explorer.path.menu");

      lMenu.AddIfNotNull(Commands?.GetExplorerCopyPathOneCommand(item));
      lMenu.AddIfNotNull(Commands?.GetExplorerRevealOneCommand(item));
      lMenu.AddSeparator();

      foreach (var lCmd in Commands?.GetExplorerAddCommands(this, path))
      {
        lMenu.Add(new CommandMenu(lCmd));
      }

      menu = lMenu;
      return true;
    }
    /// <summary>
    /// The code menu lists open, rename and remove, then copy-path and reveal, leaving out any
    /// command that is null.
    /// </summary>
    protected virtual bool TryGetMenu(IExplorerItem item, ICode code, out IGroupMenu menu)
    {
      var lMenu = new CommandGroupMenu("editor.explorer.code.menu");

      lMenu.AddIfNotNull(OpenSelectedCommand);
      lMenu.AddIfNotNull(Commands?.GetExplorerRenameOneCommand(item));
      lMenu.AddIfNotNull(Commands?.GetExplorerRemoveOneCommand(item));
      lMenu.AddSeparator();
      lMenu.AddIfNotNull(Commands?.GetExplorerCopyPathOneCommand(item));
      lMenu.AddIfNotNull(Commands?.GetExplorerRevealOneCommand(item));

      menu = lMenu;
      return true;
    }
    #endregion

    #region Overrides

    protected override void OnLibraryExpanded()
    {
      base.OnLibraryExpanded();

      // The tree is rebuilt from the items the base collected for the expanded library.
      m_tree.Reload(m_items);
    }
    protected override void OnLibraryReduced()
    {
      base.OnLibraryReduced();

      // Reducing the library empties the tree so the view shows no stale entries.
      m_tree.Reset();
    }

    protected override TreeExplorerItem CreateItem(Uri uri) => new TreeExplorerItem(uri);

    protected override TreeExplorerItem CreateItem(ILibraryPath path) => new TreeExplorerItem(this, path);

    protected override TreeExplorerItem CreateItem(ICode code) => new TreeExplorerItem(this, code);

    /// <summary>
    /// The base raises its events through this hook, which runs them on the Eto UI thread.
    /// </summary>
    protected override void InvokeEvent(Action action) => Application.Instance.Invoke(action);

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // The tree is released only on explicit disposal; the base is disposed in both cases.
        m_tree.Dispose();
      }

      base.Dispose(disposing);
    }
    #endregion

    #region Model

    /// <summary>
    /// Adapts the base explorer item to Eto's tree grid interfaces, exposing the base child list by
    /// count and index.
    /// </summary>
    public class TreeExplorerItem : ExplorerAspect<TreeExplorerItem>.ExplorerItem, ITreeGridItem<ITreeGridItem>
    {
      public TreeExplorerItem(MainExplorerVM model, ILibraryPath path) :

        // Call base constructor.
        base(model, path)
      { }

      public TreeExplorerItem(MainExplorerVM model, ICode code) :

        // Call base constructor.
        base(model, code)
      { }

      public TreeExplorerItem(Uri uri) :

        // Call base constructor.
        base(uri)
      { }

      protected override string GetExpandErrorMessage() => Localization.LocalizeString("Error expanding path", 375);
      protected override string GetReduceErrorMessage() => Localization.LocalizeString("Error collapsing path", 376);

      #region TreeGridItem

      public bool Expandable => IsExpandable;

      int IDataStore<ITreeGridItem>.Count => m_childs.Count;

      bool ITreeItem<ITreeGridItem>.Expanded
      {
        get => Expanded;
        // Writes from the tree grid are ignored, so expansion and parent stay under the base
        // item's control.
        set { }
      }

      ITreeGridItem ITreeItem<ITreeGridItem>.Parent
      {
        get => Parent as ITreeGridItem;
        set { }
      }
      ITreeGridItem IDataStore<ITreeGridItem>.this[int index]
      {
        // Reads straight from the child list; valid indexes run from 0 to Count minus 1.
        get => m_childs[index];
      }
      #endregion
    }
    #endregion
  }
}
