/*
 * A generic examples browser panel that binds a header tip-dot card, a search box and a tree to
 * whatever IEditorExamples view model is the data context. When the model's HasLibrary is true,
 * SwapContents places the search tray above the tree; when it is false the container is emptied.
 * OnDataContextChanged tracks one cached view model at a time, detaching from the previous model's
 * Tree collection before attaching to the new one. Tree selection is mirrored onto the model's
 * items, and the model may then preview them.
 */
namespace RhinoCodeEditor.Components
{
  using System;
  using Eto.Forms;
  using Rhino.Runtime.Code.Editor.Aspects;
  using RhinoCodeEditor.Aspects;

  public abstract class EditorExamples<TModel> : EditorBrowserPanel<TModel, IExampleItem> where TModel : class, IEditorExamples
  {
    #region Properties

    /// <summary>
    /// Built once in the constructor and reused by every SwapContents call, so its bindings survive
    /// each content swap.
    /// </summary>
    protected readonly SearchBoxTray m_searchTextTray;
    /// <summary>
    /// The view model whose Tree collection currently has OnModelDataExpanded attached, or null
    /// when none is attached; OnDataContextChanged compares against it to avoid subscribing twice.
    /// </summary>
    protected IEditorExamples? m_cachedvm;

    #endregion

    #region Constructors

    public EditorExamples()
    {
      m_searchTextTray = new(100)
      {
        BorderBottom = 1,
        PaddingBottom = 1
      };

      var cardTipDot = new ControlBoardTipDot();

      cardTipDot.HeaderBinding.BindDataContext(
          (IEditorExamples m) => m.Title);
      cardTipDot.MessageBinding.BindDataContext(
          (IEditorExamples m) => m.CardMessage);
      cardTipDot.CommandsBinding.BindDataContext(
        (IEditorExamples m) => m.CardCommands);
      cardTipDot.LearnMoreUriBinding.BindDataContext(
        (IEditorExamples m) => m.CardUri);
      cardTipDot.CardBinding.BindDataContext(
        (IEditorExamples m) => m.Card);
      // The panel's ShowTipDots is itself two-way bound to the model's ShowPanelTipDots further
      // down, so the dot follows the model through the panel.
      cardTipDot.VisibleBinding.Bind(this,
        c => c.ShowTipDots);
      cardTipDot.ThemeBinding.Bind(this,
          t => t.Theme);

      m_header.MessagesBinding.BindDataContext(
          (IEditorExamples m) => m.LibraryMessages);
      m_header.LeftTray.AddToTray(cardTipDot);

      // Two-way, so typing updates the model's search term, and a term cleared by the model flows
      // back into the box.
      m_searchTextTray.SearchBox.TextBinding.BindDataContext(
        (IEditorExamples m) => m.FiltersAspect.SearchTerm, DualBindingMode.TwoWay);
      m_searchTextTray.SearchBox.PlaceholderTextBinding.BindDataContext(
        (IEditorExamples m) => m.SearchPlaceholder);
      m_searchTextTray.SearchBox.EnabledBinding.BindDataContext(
        (IEditorExamples m) => m.HasLibrary);
      m_searchTextTray.ClearCommandBinding.BindDataContext(
        (IEditorExamples m) => m.ClearSearchCommand);
      m_searchTextTray.ThemeBinding.Bind(this,
          t => t.Theme);

      // Detached again in Dispose.
      m_tree.SelectionChanged += OnTreeSelection;
      m_tree.DataStoreBinding.BindDataContext(
        (IEditorExamples m) => m.Tree);

      // Each time the model's HasLibrary changes, its value is passed to SwapContents; the null
      // getter means nothing flows back to the model.
      this.BindDataContext(Binding.Delegate(null,
        (EditorExamples<TModel> p, bool v) => p.SwapContents(v))
      ,
        Binding.Property(
          (IEditorExamples m) => m.HasLibrary));
      TitleBinding.BindDataContext(
        (IEditorExamples m) => m.Title);
      ShowTipDotsBinding.BindDataContext(
        (IEditorExamples m) => m.ShowPanelTipDots, DualBindingMode.TwoWay);
    }

    #endregion

    #region Methods

    public void FocusSearchBox()
    {
      m_searchTextTray.SearchBox.Focus();
    }

    /// <inheritdoc />
    protected override void OnDataContextChanged(EventArgs e)
    {
      base.OnDataContextChanged(e);

      if (DataContext is IEditorExamples vm)
      {
        // The same model reassigned returns early, so the Tree handler is not attached a second
        // time and the card's data context is left alone.
        if (vm == m_cachedvm) return;

        // The old model is dropped before the new one is cached, so only one Tree collection ever
        // carries the handler.
        DropVM();
        CacheVM(vm);

        m_boardCard.DataContext = vm.Card;
      }
      else
      {
        m_boardCard.DataContext = null;
        DropVM();
      }
    }

    /// <inheritdoc />
    protected override bool TryGetDrag(IExampleItem item,
      out DataObject? data)
    {
      // The out value must be assigned before the early false return.
      data = null;

      var model = GetModel();
      if (model is null) return false;

      return model.TryGetDrag(item, out data);
    }

    /// <summary>
    /// Async void event handler: the model's selection is only rewritten when WaitMaybeDragAsync
    /// yields true.
    /// </summary>
    protected virtual async void OnTreeSelection(object? sender, EventArgs e)
    {
      if (await WaitMaybeDragAsync())
      {
        IEditorExamples? model = (IEditorExamples?)GetModel();
        if (model is not null)
        {
          // The model's previous selection is cleared first, so afterwards only the tree's current
          // selection is marked; entries that are not IExampleItem are skipped.
          model.UnSelect();
          foreach (var item in m_tree.SelectedItems)
          {
            if (item is not IExampleItem example) continue;
            example.IsSelected = true;
          }

          // Auto preview if the model allows it.
          if (m_canPreview)
          {
            model.TryPreviewSelected();
          }
        }
      }
      // Set after every selection event, whichever branch ran, so a selection that arrives while
      // previewing is off still lets the next one preview.
      m_canPreview = true;
    }

    /// <summary>
    /// Builds a fresh TableLayout on each true value: the search row keeps its natural height and
    /// the tree row takes the remaining space.
    /// </summary>
    protected void SwapContents(bool hasLibrary)
    {
      // Swap the contents panel.
      if (hasLibrary)
      {
        m_container.Content = new TableLayout
        {
          Rows =
          {
            new TableRow
            {
              Cells =
              {
                m_searchTextTray
              },
              ScaleHeight = false
            },
            new TableRow
            {
              Cells =
              {
                m_tree
              },
              ScaleHeight = true
            }
          }
        };
      }
      else
      {
        // Hides both the search tray and the tree while there is no library.
        m_container.Content = null;
      }
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        m_tree.SelectionChanged -= OnTreeSelection;
      }
      base.Dispose(disposing);
    }

    private void CacheVM(IEditorExamples vm)
    {
      m_cachedvm = vm;
      // Paired with the removal in DropVM; without it, a replaced model would keep calling back
      // into this panel.
      m_cachedvm.Tree.CollectionChanged += OnModelDataExpanded;
    }

    private void DropVM()
    {
      if (m_cachedvm is null) return;

      m_cachedvm.Tree.CollectionChanged -= OnModelDataExpanded;
      // base.OnDataContextChanged runs first, so the DataStore binding may already point at the
      // new model's Tree; the reference check keeps that from being nulled.
      if (ReferenceEquals(m_tree.DataStore, m_cachedvm.Tree))
        m_tree.DataStore = null;
      m_cachedvm = null;
    }

    #endregion
  }
}
