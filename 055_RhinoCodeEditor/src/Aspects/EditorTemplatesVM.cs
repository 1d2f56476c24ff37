/*
 * Presents a library of template scripts as an Eto tree grid, driven by the TemplatesAspect base.
 * The base creates items through the CreateItem overloads and stores them in m_items. On library
 * expand the grid is reloaded from those items, and on reduce it is reset. TreeTemplateItem
 * exposes each item's m_childs and Parent through Eto's tree interfaces, while expansion state
 * stays with the base. The panel shows tip dots only while no library is present, and templates
 * drag out tagged with the Templates tray.
 */
using System;
using System.Collections.Generic;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Serialization;
using Rhino.UI;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Models;
using RhinoCodeEditor.UI;
using ICommand = Rhino.Runtime.Code.Editor.Commands.ICommand;

namespace RhinoCodeEditor.Aspects
{
  public class EditorTemplatesVM : TemplatesAspect<EditorTemplatesVM.TreeTemplateItem>, IEditorTemplates
  {
    public IEditorAspectCard Card { get; protected set; } = new AspectCardVM();

    public string SearchPlaceholder { get; protected set; } = Localization.LocalizeString("Search", 33);

    public virtual Uri CardUri => null;

    public string CardMessage { get; protected set; } = Localization.LocalizeString("Browse template scripts.", 34);

    public virtual IEnumerable<ICommand> CardCommands
    {
      get
      {
        // With no filter command the card gets an empty command sequence; otherwise that single
        // command is yielded.
        if (FilterCommand is not null)
          yield return FilterCommand;
      }
    }

    public bool ShowPanelTipDots
    {
      // Tip dots show only while the flag is on and no library exists; once HasLibrary is true
      // they hide whatever m_showTips holds.
      get => m_showTips && !HasLibrary;
      set
      {
        // Guards against redundant notifications: assigning the current value raises nothing.
        if (m_showTips != value)
        {
          m_showTips = value;
          OnPropertyChanged();
        }
      }
    }

    public TreeGridItemCollection Tree
    {
      get { return m_tree; }
    }
    /// <summary>
    /// Eto reads rows from here, not from m_items, so it only reflects the items after a Reload
    /// call.
    /// </summary>
    protected readonly TreeCollection m_tree = new TreeCollection();

    protected string m_defaultTitle = Localization.LocalizeString("Templates", 222);

    protected bool m_showTips = true;

    public EditorTemplatesVM()
    {
      // The title comes from a field, so a subclass can change m_defaultTitle before construction
      // finishes.
      Title = m_defaultTitle;
      // Whenever HasLibrary changes, this callback makes bound views re-read ShowPanelTipDots,
      // which depends on it.
      Bind(() => OnPropertyChanged(nameof(ShowPanelTipDots)), this, nameof(HasLibrary));
    }

    public class TreeTemplateItem : TemplatesItem, ITreeGridItem<ITreeGridItem>
    {
      public TreeTemplateItem(EditorTemplatesVM model, ILibraryPath path) : base(model, path) { }

      public TreeTemplateItem(EditorTemplatesVM model, ICode code) : base(model, code) { }

      public TreeTemplateItem(Uri uri) : base(uri) { }

      public bool Expandable
      {
        get { return IsExpandable; }
      }

      #region ITreeGridItem Implementation

      int Eto.Forms.IDataStore<ITreeGridItem>.Count
      {
        // Count and the indexer share m_childs, so an index from 0 to Count-1 always maps to a
        // loaded child.
        get { return m_childs.Count; }
      }

      bool Eto.Forms.ITreeItem<ITreeGridItem>.Expanded
      {
        get { return base.Expanded; }
        // Setter ignores the grid; expanding or collapsing goes through the base item, which
        // reports the error messages below on failure.
        set { }
      }

      protected override string GetExpandErrorMessage()
      {
        return Localization.LocalizeString("Error expanding path", 31);
      }

      protected override string GetReduceErrorMessage()
      {
        return Localization.LocalizeString("Error collapsing path", 32);
      }

      ITreeGridItem Eto.Forms.ITreeItem<ITreeGridItem>.Parent
      {
        get { return Parent; }
        // The parent is fixed by the base item, so the grid's assignments are dropped.
        set { }
      }

      ITreeGridItem Eto.Forms.IDataStore<ITreeGridItem>.this[int index]
      {
        get { return m_childs[index]; }
      }
      #endregion
    }

    public bool TryGetDrag(ITemplateItem item, out DataObject data)
    {
      // Marks the drag as coming from the Templates tray; whether data can be produced is up to
      // the item.
      return item.TrySetDrag(BrowserTray.Templates, out data);
    }

    protected override void OnLibraryExpanded()
    {
      base.OnLibraryExpanded();
      // Base expansion fills m_items first, so the reload sees the new entries.
      m_tree.Reload(m_items);
    }

    protected override void OnLibraryReduced()
    {
      base.OnLibraryReduced();
      // Empties the grid after the base collapses the library.
      m_tree.Reset();
    }

    protected override TreeTemplateItem CreateItem(Uri uri)
    {
      // The Uri overload builds an item without a model reference, while the path and code
      // overloads pass this view model in.
      return new TreeTemplateItem(uri);
    }

    protected override TreeTemplateItem CreateItem(ILibraryPath path)
    {
      return new TreeTemplateItem(this, path);
    }

    protected override TreeTemplateItem CreateItem(ICode code)
    {
      return new TreeTemplateItem(this, code);
    }

    protected override void InvokeEvent(Action action)
    {
      // Notifications from the base reach the UI through the Eto application's Invoke.
      Eto.Forms.Application.Instance.Invoke(action);
    }

    protected override void Dispose(bool disposing)
    {
      // Managed cleanup of the tree happens only when disposing is true, and the base is always
      // disposed afterwards.
      if (disposing)
      {
        m_tree.Dispose();
      }

      base.Dispose(disposing);
    }
  }
}
