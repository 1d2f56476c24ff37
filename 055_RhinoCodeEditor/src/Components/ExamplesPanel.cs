/*
 * Builds a browser panel whose search tray, help tip dot, header messages, title and tree are all
 * bound to an IEditorExamples data context. HasLibrary drives the layout: when true the search
 * tray and tree fill the container, and when false the container is emptied and the tip dot is
 * shown. When the data context is a MainExamplesVM, the panel keeps it and reloads the tree
 * whenever its Tree collection changes. Any other data context drops that model and clears the
 * tree. Subclasses decide how to react to tree expand and collapse.
 */
using System;
using System.Linq;
using System.Collections.Specialized;
using System.Linq.Expressions;

using Eto.Forms;
using Eto.Drawing;

using RhinoCodeEditor.Aspects;

using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;

namespace RhinoCodeEditor.Components
{
  internal abstract class ExamplesPanel : BaseBrowserPanelWithTree
  {
    protected readonly SearchBoxTray m_searchTextTray;
    protected readonly ControlBoardTipCard m_tipCard;

    /// <summary>
    /// Model whose Tree.CollectionChanged this panel is subscribed to; null when no MainExamplesVM
    /// is attached.
    /// </summary>
    protected IEditorExamples m_cachedvm;

    #region Construction

    public ExamplesPanel(Window owner) : base()
    {
      m_searchTextTray = new(100);

      // Help
      m_tipCard = new ControlBoardTipCard(owner);
      m_tipCard.ThemeBinding.Bind(this, (t) => t.Theme);

      var tip_dot = new ControlBoardTipDot(m_tipCard);
      tip_dot.HeaderBinding.BindDataContext(
        (IEditorExamples m) => m.Title);

      tip_dot.MessageBinding.BindDataContext(
        (IEditorExamples m) => m.HelpMessage);

      tip_dot.CommandsBinding.BindDataContext(
        (IEditorExamples m) => m.HelpCommands);

      tip_dot.LearnMoreUriBinding.BindDataContext(
        (IEditorExamples m) => m.HelpUri);

      // Inverse binding, so the tip dot shows only while there is no library to browse.
      tip_dot.VisibleBinding.Inverse().BindDataContext(
        (IEditorExamples m) => m.HasLibrary);

      tip_dot.ThemeBinding.Bind(this, (t) => t.Theme);

      m_header.MessagesBinding.BindDataContext(
        (IEditorExamples m) => m.Messages);

      m_header.LeftTray.AddToTray(tip_dot);

      m_searchTextTray.SearchBox.TextBinding.BindDataContext(
        (IEditorExamples m) => m.SearchTerm, DualBindingMode.TwoWay);

      m_searchTextTray.SearchBox.PlaceholderTextBinding.BindDataContext(
        (IEditorExamples m) => m.FilterPlaceHolderText);

      m_searchTextTray.SearchBox.EnabledBinding.BindDataContext(
        (IEditorExamples m) => m.HasLibrary);

      m_searchTextTray.ClearCommandBinding.BindDataContext(
        (IEditorExamples m) => m.ClearSearchCommand);

      m_searchTextTray.ThemeBinding.Bind(this, (t) => t.Theme);

      m_treeControl.Expanded += OnTreeItemExpanded;
      m_treeControl.Collapsed += OnTreeItemCollapsed;
      m_treeControl.MouseDoubleClick += OnTreeDoubleClick;

      m_treeControl.BindDataContext(
        (ControlTree c) => c.Enabled, (IEditorExamples m) => m.CanChange);

      m_treeControl.BindDataContext(
        (ControlTree c) => c.DataStore, (IEditorExamples m) => m.Tree);

      // Write-only delegate binding: the getter is null, so each change of HasLibrary only calls
      // SwapContents with the new value.
      this.BindDataContext(
        Binding.Delegate<ExamplesPanel, bool>(null, (p, v) => p.SwapContents(v)),
        Binding.Property((IEditorExamples m) => m.HasLibrary));

      TitleBinding.BindDataContext(
        (IEditorExamples m) => m.Title);
    }

    #endregion

    #region Methods

    public void FocusSearchBox()
    {
      m_searchTextTray.SearchBox.Focus();
    }

    #region Event handlers

    // Invokes on Expanded/Collapsed events from ControlTree
    protected abstract void OnTreeItemExpanded(object sender, TreeGridViewItemEventArgs e);

    protected abstract void OnTreeItemCollapsed(object sender, TreeGridViewItemEventArgs e);

    protected override void OnDataContextChanged(EventArgs e)
    {
      base.OnDataContextChanged(e);

      // Only MainExamplesVM contexts are cached. The ReferenceEquals check stops a repeated
      // assignment of the same model from subscribing to its Tree a second time.
      if (DataContext is MainExamplesVM m)
      {
        if (ReferenceEquals(m, m_cachedvm))
          return;
        CacheVM(m);
      }
      else DropVM();
    }

    // Invokes on ControlTree double click event to open an Example code
    protected async void OnTreeDoubleClick(object sender, MouseEventArgs e)
    {
      try
      {
        // Exceptions are logged here because one leaving an async void handler cannot be caught by
        // whoever raised the event.
        await (DataContext as IEditorExamples)?.OpenItemCommand?.Execute();
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error when opening example tree item | {ex}");
      }
    }

    #endregion

    protected void SwapContents(bool hasLibrary)
    {
      if (hasLibrary)
      {
        m_container.Content = new TableLayout
        {
          Rows =
          {
            m_searchTextTray,
            m_treeControl
          }
        };
      }
      else
      {
        m_container.Content = null;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // The tip card is disposed only on explicit disposal, before the base class releases its
        // own resources.
        m_tipCard.Dispose();
      }

      base.Dispose(disposing);
    }

    #region Cache

    private void CacheVM(MainExamplesVM vm)
    {
      // Unsubscribe from the previous model first, so a replaced model no longer triggers tree
      // reloads.
      if (m_cachedvm != null)
        m_cachedvm.Tree.CollectionChanged -= OnModelDataExpanded;
      m_cachedvm = vm;

      m_cachedvm.Tree.CollectionChanged += OnModelDataExpanded;
    }

    private void DropVM()
    {
      if (m_cachedvm != null)
      {
        m_cachedvm.Tree.CollectionChanged -= OnModelDataExpanded;
        m_cachedvm = null;

        // Clearing DataStore and reloading empties the visible tree once no examples model is
        // attached; nothing happens if none was cached.
        m_treeControl.DataStore = null;
        m_treeControl.ReloadData();
      }
    }

    private void OnModelDataExpanded(object sender,
      NotifyCollectionChangedEventArgs e)
    {
      // Any change to the model's Tree collection reloads the whole tree, which is disabled during
      // the reload and enabled afterward.
      m_treeControl.Enabled = false;
      m_treeControl.ReloadData();
      m_treeControl.Enabled = true;
    }

    #endregion

    #endregion
  }
}
