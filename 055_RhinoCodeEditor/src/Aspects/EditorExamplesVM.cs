/*
 * Presents a script example library as an Eto tree grid and keeps that grid in step with the item
 * list held by the ExamplesAspect base. The base builds items through the three CreateItem
 * overloads and keeps them in m_items; TreeExampleItem lets the Eto tree grid read each item's
 * children and parent directly. When the library expands, m_tree is refilled from m_items, and
 * when it is reduced, m_tree is reset. Change notifications from the base go through InvokeEvent,
 * which hands them to the Eto application's Invoke. The card and tip-dot properties drive the
 * panel shown around the tree.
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
public class EditorExamplesVM : ExamplesAspect<EditorExamplesVM.TreeExampleItem>, IEditorExamples
  {
    public IEditorAspectCard Card { get; protected set; } = new AspectCardVM();

    public string SearchPlaceholder { get; protected set; } = Localization.LocalizeString("Search", 57);

    public virtual Uri CardUri => null;

    public string CardMessage { get; protected set; } = Localization.LocalizeString("Browse examples scripts.", 258);

    public virtual IEnumerable<ICommand> CardCommands
    {
      get
      {
        // Yields the filter command only when the base has one; otherwise the card shows no
        // commands and the sequence is empty.
        if (FilterCommand is not null)
          yield return FilterCommand;
      }
    }

    public bool ShowPanelTipDots
    {
      // Tip dots need both the flag and an empty library: with m_showTips true and HasLibrary true
      // this returns false.
      get => m_showTips && !HasLibrary;
      set
      {
        // Notifies only on a real change, so setting the same value twice raises a single
        // PropertyChanged.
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
    /// Holds the rows the grid shows; it is rebuilt from m_items rather than edited item by item,
    /// so it can lag m_items until the next expand or reduce.
    /// </summary>
    protected readonly TreeCollection m_tree = new TreeCollection();

    protected bool m_showTips = true;

    public EditorExamplesVM()
    {
      Title = Localization.LocalizeString("Examples", 256);
      // ShowPanelTipDots depends on HasLibrary, so this registers a callback against HasLibrary
      // that re-raises ShowPanelTipDots.
      Bind(() => OnPropertyChanged(nameof(ShowPanelTipDots)), this, nameof(HasLibrary));
    }

    /// <summary>
    /// Adapts a base example item to Eto's tree interfaces; the child count and indexer both read
    /// m_childs, so the grid sees the same children the base loaded.
    /// </summary>
    public class TreeExampleItem : ExampleItem, ITreeGridItem<ITreeGridItem>
    {
      public TreeExampleItem(EditorExamplesVM model, ILibraryPath path) : base(model, path) { }

      public TreeExampleItem(EditorExamplesVM model, ICode code) : base(model, code) { }

      public TreeExampleItem(Uri uri) : base(uri) { }

      public bool Expandable
      {
        get { return IsExpandable; }
      }

      #region ITreeGridItem Implementation

      int Eto.Forms.IDataStore<ITreeGridItem>.Count
      {
        get { return m_childs.Count; }
      }

      /// <summary>
      /// The grid's writes are dropped: expansion state stays owned by the base item and is only
      /// read back here.
      /// </summary>
      bool Eto.Forms.ITreeItem<ITreeGridItem>.Expanded
      {
        get { return base.Expanded; }
        set { }
      }

      protected override string GetExpandErrorMessage()
      {
        return Localization.LocalizeString("Error expanding path", 36);
      }

      protected override string GetReduceErrorMessage()
      {
        return Localization.LocalizeString("Error collapsing path", 38);
      }

      ITreeGridItem Eto.Forms.ITreeItem<ITreeGridItem>.Parent
      {
        get { return Parent; }
        set { }
      }

      ITreeGridItem Eto.Forms.IDataStore<ITreeGridItem>.this[int index]
      {
        get { return m_childs[index]; }
      }
      #endregion
    }

    /// <summary>
    /// Packages the item for dragging, tagged with the Examples tray so a drop target can tell
    /// where it came from.
    /// </summary>
    public bool TryGetDrag(IExampleItem item, out DataObject data)
    {
      return item.TrySetDrag(BrowserTray.Examples, out data);
    }

    protected override void OnLibraryExpanded()
    {
      base.OnLibraryExpanded();
      // Runs after the base has finished expanding, so m_items already holds the loaded entries
      // when the tree is refilled.
      m_tree.Reload(m_items);
    }

    protected override void OnLibraryReduced()
    {
      base.OnLibraryReduced();
      // Clears the grid's rows once the base has collapsed the library.
      m_tree.Reset();
    }

    /// <summary>
    /// Items built from a Uri get no model reference, unlike the path and code overloads below,
    /// which pass this view model.
    /// </summary>
    protected override TreeExampleItem CreateItem(Uri uri)
    {
      return new TreeExampleItem(uri);
    }

    protected override TreeExampleItem CreateItem(ILibraryPath path)
    {
      return new TreeExampleItem(this, path);
    }

    protected override TreeExampleItem CreateItem(ICode code)
    {
      return new TreeExampleItem(this, code);
    }

    protected override void InvokeEvent(Action action)
    {
      // Runs the action through the Eto application's Invoke, the usual route for touching
      // UI-bound state from other threads.
      Eto.Forms.Application.Instance.Invoke(action);
    }

    protected override void Dispose(bool disposing)
    {
      // Only on an explicit Dispose is the tree released; the base is disposed in both cases.
      if (disposing)
      {
        m_tree.Dispose();
      }

      base.Dispose(disposing);
    }
  }
}
