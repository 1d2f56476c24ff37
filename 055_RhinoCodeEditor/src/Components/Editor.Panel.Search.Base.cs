/*
 * Shows a search-and-replace panel for an IEditor data context: three toggle buttons in the
 * header, a search tray, a replace tray and a tree of results, all tied to the model through
 * data-context bindings. When the model's CanSearch value changes, SwapContents either builds the
 * layout or clears it. The panel remembers the current model so it can attach to that model's
 * Search.Tree and reload the tree whenever the collection changes. The tree's single ItemCell
 * passes the replace commands down to each ItemDrawable. Each drawable paints either a code row or
 * a match row, draws a replace button on hover, and runs the matching command on mouse up.
 */
using System.Collections.Specialized;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Text;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.UI;
using ICommand = Rhino.Runtime.Code.Editor.Commands.ICommand;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Abstract, so only subclasses are created; the constructor sets up every binding, so a subclass
/// works once its DataContext is an IEditor.
/// </summary>
internal abstract class EditorSearchPanel : BaseBrowserPanelWithTree
{
  #region [ fields ]

  /// <summary>
  /// The cell of the tree's only column; the data-context bindings below assign the replace
  /// commands to it, and it forwards them to each row drawable.
  /// </summary>
  protected readonly ItemCell m_dataCell;
  protected readonly SearchBoxTray m_searchTextTray;
  protected readonly ReplaceBoxTray m_replaceTextTray;
  /// <summary>
  /// The model whose Search.Tree currently has OnModelDataExpanded attached; OnDataContextChanged
  /// compares against it by reference.
  /// </summary>
  protected IEditor? m_cachedvm;

  #endregion

  #region [ constructors ]

  public EditorSearchPanel() : base()
  {
    m_searchTextTray = new SearchBoxTray();
    m_replaceTextTray = new ReplaceBoxTray();

    // The case, whole-word and regex toggles are added to the header's right tray in that order,
    // and each is visible only while the model has codes.
    var caseBtn = new ToggleButton(true);
    caseBtn.CommandBinding.BindDataContext<IEditor>(m => m.Commands.SearchToggleMatchCaseCommand);
    caseBtn.VisibleBinding.BindDataContext<IEditor>(m => m.Codes.HasCodes);
    caseBtn.ThemeBinding.Bind(this, t => t.Theme);
    m_header.RightTray.AddToTray(caseBtn, false);

    var wholeBtn = new ToggleButton(true);
    wholeBtn.CommandBinding.BindDataContext<IEditor>(m => m.Commands.SearchToggleWholeCommand);
    wholeBtn.VisibleBinding.BindDataContext<IEditor>(m => m.Codes.HasCodes);
    wholeBtn.ThemeBinding.Bind(this, t => t.Theme);
    m_header.RightTray.AddToTray(wholeBtn, false);

    var regexBtn = new ToggleButton(true);
    regexBtn.CommandBinding.BindDataContext<IEditor>(m => m.Commands.SearchToggleRegexCommand);
    regexBtn.VisibleBinding.BindDataContext<IEditor>(m => m.Codes.HasCodes);
    regexBtn.ThemeBinding.Bind(this, t => t.Theme);
    m_header.RightTray.AddToTray(regexBtn, false);

    m_header.MessagesBinding.BindDataContext<IEditor>(m => m.Search.Messages);
    // Two-way, so typing updates Search.SearchTerm and a term set on the model shows in the box.
    m_searchTextTray.SearchBox.TextBinding.BindDataContext<IEditor>(m => m.Search.SearchTerm, DualBindingMode.TwoWay);
    m_searchTextTray.SearchBox.PlaceholderTextBinding.BindDataContext<IEditor>(m => m.Search.SearchPlaceholder);
    m_searchTextTray.SearchBox.SearchTermStatusBinding.BindDataContext<IEditor>(m => m.Search.SearchTermStatus);
    m_searchTextTray.SearchBox.EnabledBinding.BindDataContext<IEditor>(m => m.Codes.HasCodes);
    m_searchTextTray.ClearCommandBinding.BindDataContext<IEditor>(m => m.Commands.SearchClearCommand);
    m_searchTextTray.PrevTermCommandBinding.BindDataContext<IEditor>(m => m.Commands.SearchPrevTermCommand);
    m_searchTextTray.NextTermCommandBinding.BindDataContext<IEditor>(m => m.Commands.SearchNextTermCommand);
    m_searchTextTray.ThemeBinding.Bind(this, t => t.Theme);

    m_replaceTextTray.ReplaceBox.TextBinding.BindDataContext<IEditor>(m => m.Search.ReplaceTerm, DualBindingMode.TwoWay);
    m_replaceTextTray.ReplaceBox.PlaceholderTextBinding.BindDataContext<IEditor>(m => m.Search.ReplacePlaceholder);
    m_replaceTextTray.ReplaceBox.EnabledBinding.BindDataContext<IEditor>(m => m.Codes.HasCodes);
    m_replaceTextTray.ReplaceNextCommandBinding.BindDataContext<IEditor>(m => m.Commands.SearchReplaceNextCommand);
    m_replaceTextTray.ReplaceAllCommandBinding.BindDataContext<IEditor>(m => m.Commands.SearchReplaceAllCommand);
    // The whole replace tray is hidden unless Search.CanReplace is true.
    m_replaceTextTray.VisibleBinding.BindDataContext<IEditor>(m => m.Search.CanReplace);
    m_replaceTextTray.ThemeBinding.Bind(this, t => t.Theme);

    m_dataCell = new ItemCell();
    // Single selection is set, though OnTreeSelectionChanged still walks the SelectedItems
    // collection.
    m_treeControl.AllowMultipleSelection = false;
    m_treeControl.BindDataContext(c => c.Enabled, (IEditor m) => m.Codes.HasCodes);
    m_treeControl.BindDataContext(c => c.DataStore, (IEditor m) => m.Search.Tree);
    m_treeControl
      .Columns
      .Add(new GridColumn()
      {
        DataCell = m_dataCell,
        AutoSize = true,
        Resizable = false,
        Editable = false,
        Expand = true
      });

    // The getter is null, so this binding only flows from model to panel; the setter assigns the
    // cell's command only when it implements ICommand<ISearchCodesItem>, and otherwise leaves the
    // earlier value in place.
    this.BindDataContext
    (
      Binding.Delegate<EditorSearchPanel, ICommand?>
        (null,
          (p, c) =>
          {
            if (c is ICommand<ISearchCodesItem> m_cmd0) p.m_dataCell.ReplaceMatchesCommand = m_cmd0;
          }),
      Binding.Property((IEditor m) => m.Commands.SearchReplaceAllCommand)
      );

    this.BindDataContext
      (
        Binding.Delegate<EditorSearchPanel, ICommand?>
          (null,
            (p, c) =>
            {
              if (c is ICommand<ISearchMatchItem> m_cmd1) p.m_dataCell.ReplaceMatchCommand = m_cmd1;
            }),
        Binding.Property((IEditor m) => m.Commands.SearchReplaceNextCommand)
      );

    // Each change in Search.CanSearch rebuilds or clears the panel body through SwapContents.
    this.BindDataContext
      (
       Binding.Delegate<EditorSearchPanel, bool>
         (null, (p, v) => p.SwapContents(v)),
       Binding.Property((IEditor m) => m.Search.CanSearch)
      );

    TitleBinding.BindDataContext<IEditor>(m => m.Search.Title);
    // Starts empty until the binding reports CanSearch as true.
    SwapContents(false);
  }
  #endregion

  #region [ methods ]

  public void FocusSearchBox()
  {
    m_searchTextTray.SearchBox.Focus();
  }

  protected IEditor? GetModel()
  {
    return DataContext as IEditor;
  }

  /// <summary>
  /// A context that is the same model reference returns early, so the handler is not detached and
  /// reattached; a null or non-IEditor context drops the cached model.
  /// </summary>
  protected override void OnDataContextChanged(EventArgs e)
  {
    base.OnDataContextChanged(e);

    if (DataContext is IEditor vm)
    {
      if (vm == m_cachedvm) return;
      CacheVM(vm);
      return;
    }

    DropVM();
  }

  protected override void OnThemeChanged()
  {
    base.OnThemeChanged();
    // The panel's theme is copied into the cell here, while the trays and buttons follow it
    // through ThemeBinding.
    m_dataCell.Theme = Theme;
  }

  protected override void OnTreeSelectionChanged(object sender, EventArgs e)
  {
    var vm = GetModel();

    if (vm is not null)
    {
      // Clears the model's selection first so that only the rows now selected in the tree end up
      // marked IsSelected.
      vm.Search.UnSelect();

      foreach (var item in m_treeControl.SelectedItems)
      {
        if (item is ISearchTreeItem vmi)
        {
          vmi.IsSelected = true;
        }
      }
    }
  }

  /// <summary>
  /// True builds a new TableLayout each call, with rows in the order search tray, replace tray,
  /// tree, reusing the same control instances; false removes all content.
  /// </summary>
  protected void SwapContents(bool canSearch)
  {
    if (canSearch)
    {
      var p = m_container;
      var tl = new TableLayout();
      tl.BackgroundColor = Colors.Transparent;
      tl.Rows.Add(m_searchTextTray); tl.Rows.Add(m_replaceTextTray); tl.Rows.Add(m_treeControl);
      p.Content = tl;
      return;
    }

    m_container.Content = null;
  }

  void CacheVM(IEditor vm)
  {
    if (m_cachedvm is not null) m_cachedvm.Search.Tree.CollectionChanged -= OnModelDataExpanded;
    m_cachedvm = vm;
    // Subscribed once per model; a previous model's handler is always detached first so the
    // panel never holds two subscriptions.
    m_cachedvm.Search.Tree.CollectionChanged += OnModelDataExpanded;
  }

  void DropVM()
  {
    // Does nothing when no model is cached; otherwise it detaches, then clears and reloads the
    // tree so no results from the old model stay visible.
    if (m_cachedvm is not null)
    {
      m_cachedvm.Search.Tree.CollectionChanged -= OnModelDataExpanded;
      m_cachedvm = null;
      m_treeControl.DataStore = null;
      m_treeControl.ReloadData();
    }
  }

  /// <summary>
  /// Runs on any change to Search.Tree and reloads the whole tree; because Enabled is set to true
  /// afterward, the tree always ends enabled.
  /// </summary>
  void OnModelDataExpanded(object? sender, NotifyCollectionChangedEventArgs e)
  {
    m_treeControl.Enabled = false;
    m_treeControl.ReloadData();
    m_treeControl.Enabled = true;
  }
  #endregion

  #region [ subclasses ]

  /// <summary>
  /// Paints one tree row whose DataContext is either an ISearchCodesItem or an ISearchMatchItem;
  /// hover flags and the button rectangle are shared between painting and the mouse handlers.
  /// </summary>
  protected class ItemDrawable : TreeItemDrawable
  {
    #region [ fields ]

    protected readonly IconSet m_replaceAllIcon = new IconSet("editor.browsers.search.replaceAll", IconSize.Compact);
    protected readonly IconSet m_replaceMatchIcon = new IconSet("editor.browsers.search.replaceMatch", IconSize.Compact);
    protected ICommand<ISearchCodesItem>? m_replaceMatchesCmd;
    protected ICommand<ISearchMatchItem>? m_replaceMatchCmd;
    /// <summary>
    /// Set only during a paint that draws the replace icon; the mouse handlers hit-test against the
    /// rectangle from the last paint, so the first move over a fresh row may not register until
    /// after the repaint it triggers.
    /// </summary>
    protected RectangleF m_replaceButtonRect = RectangleF.Empty;
    protected bool m_replaceButtonHover;
    protected bool m_itemHover;

    #endregion

    #region [ properties ]

    public ICommand<ISearchCodesItem>? ReplaceMatchesCommand
    {
      get => m_replaceMatchesCmd;
      set
      {
        // The reference check skips PropertyChanged when the same command is assigned again.
        if (m_replaceMatchesCmd == value) return;
        m_replaceMatchesCmd = value;
        OnPropertyChanged();
      }
    }

    public ICommand<ISearchMatchItem>? ReplaceMatchCommand
    {
      get => m_replaceMatchCmd;
      set
      {
        if (m_replaceMatchCmd == value) return;
        m_replaceMatchCmd = value;
        OnPropertyChanged();
      }
    }
    #endregion

    #region [ helpers ]

    /// <summary>
    /// The out value is null when false is returned; callers read it only on true.
    /// </summary>
    public bool TryGetCodesItem(out ISearchCodesItem item)
    {
      item = null!;
      if (DataContext is ISearchCodesItem ci)
      {
        item = ci;
        return true;
      }
      return false;
    }

    public bool TryGetMatchItem(out ISearchMatchItem item)
    {
      item = null!;
      if (DataContext is ISearchMatchItem mi)
      {
        item = mi;
        return true;
      }
      return false;
    }

    #endregion

    #region [ overrides ]

    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();
      m_replaceAllIcon.UpdateTheme(Theme);
      m_replaceMatchIcon.UpdateTheme(Theme);
    }

    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);

      // After a resize to a nonzero size, hover is recomputed from the current screen mouse
      // position converted to local coordinates, so a row that appears under the pointer shows its
      // hover state; a row without a DataContext clears both flags.
      if (Size.Width > 0 && Size.Height > 0)
      {
        if (DataContext is not null)
        {
          var mx = Mouse.Position;
          var mp = (Point)PointFromScreen(mx);
          m_replaceButtonHover = m_replaceButtonRect.Contains(mp);
          m_itemHover = Bounds.Contains(mp);
          return;
        }

        m_replaceButtonHover = false;
        m_itemHover = false;
      }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      // Nothing is drawn without a theme, because every size, font and color comes from it.
      if (Theme is null) return;

      // Code rows are checked first; a DataContext of any other type paints nothing.
      if (TryGetCodesItem(out var ci))
      {
        DrawCodesItem(e, ci, Size.Width, Size.Height);
        return;
      }

      if (TryGetMatchItem(out var mi))
      {
        DrawMatchItem(e, mi, Size.Width, Size.Height);
      }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      m_itemHover = true;
      // Tests against the rectangle from the last paint, then Invalidate repaints with the new
      // hover style.
      m_replaceButtonHover = m_replaceButtonRect.Contains(e.Location);
      Invalidate();
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      base.OnMouseLeave(e);
      m_replaceButtonHover = false;
      m_itemHover = false;
      Invalidate();
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      // Marks the press handled when it lands on the replace button, so default handling of that
      // press is skipped.
      if (m_replaceButtonHover) e.Handled = true;
    }

    /// <summary>
    /// async void cannot pass exceptions to its caller, so any failure from the command is caught
    /// and logged; the command runs only if the button hover flag from the last move is still set.
    /// </summary>
    protected override async void OnMouseUp(MouseEventArgs e)
    {
      try
      {
        base.OnMouseUp(e);

        if (m_replaceButtonHover)
        {
          if (TryGetCodesItem(out var ci))
          {
            // A code row runs the replace-all command for that code and a match row runs the
            // single-match replace, both without cancellation.
            await m_replaceMatchesCmd?.Execute(ci, CancellationToken.None)!;
            return;
          }

          if (TryGetMatchItem(out var mi))
          {
            await m_replaceMatchCmd?.Execute(mi, CancellationToken.None)!;
          }
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error replacing match from tree item | {ex}");
      }
    }

    #endregion

    #region [ drawing ]

    /// <summary>
    /// l is the left drawing cursor and width the right limit. Example: padding 4, width 200, icon
    /// 16, spacing 4 gives l=4 and limit 196; after the code icon l=24; the hover icon sits at
    /// x=180 and the limit drops to 176; the title is fitted into 152.
    /// </summary>
    protected void DrawCodesItem(PaintEventArgs e, ISearchCodesItem ci, int width, int height)
    {
      int l, t;
      l = Theme.LayoutPadding;
      width -= Theme.LayoutPadding;
      if (l >= width)
      {
        return;
      }

      var g = e.Graphics;
      if (Theme.TryGetIcon(ci.Code, out var ico))
      {
        // Centers vertically; a 24-high row with a 16-high icon gives t=4.
        t = Convert.ToInt32((height - ico.Height) / 2.0f);
        g.DrawImage(ico, l, t);
        l += ico.Width + Theme.LayoutSpacing;
        if (l >= width)
        {
          return;
        }
      }

      var style = IconStyle.Default;
      // Adds the Hover flag only while the pointer is over the button itself, not just the row.
      style |= m_replaceButtonHover ? IconStyle.Hover : style;

      // The replace-all button is right-aligned and drawn only while the row is hovered.
      if (m_itemHover && m_replaceAllIcon.TryGetIcon(style, out ico))
      {
        var l1 = width - ico.Size.Width;
        var t1 = Convert.ToInt32((height - ico.Size.Height) / 2);
        m_replaceButtonRect = new RectangleF(l1, t1, ico.Size.Width, ico.Size.Height);
        g.DrawImage(ico, m_replaceButtonRect);
        width -= ico.Size.Width + Theme.LayoutPadding;
      }

      var title = ci.Code.Title ?? string.Empty;
      var ft = Theme.FontPrimary;
      var ts = g.MeasureString(ft, title);
      var tc = IsSelected ? Theme.AccentActiveTextColor : Theme.ActiveTextColor;
      t = Convert.ToInt32((height - ts.Height) / 2.0f);
      // FitText trims the title to the space between the cursor and the right limit.
      g.DrawText(ft, tc, l, t, title.FitText(ft, width - l));
    }

    /// <summary>
    /// Draws, from left to right, the line number, the text before the match, the highlighted match
    /// and the text after it; each piece is fitted to the remaining width, and drawing stops once
    /// the cursor reaches the right limit.
    /// </summary>
    protected void DrawMatchItem(PaintEventArgs e, ISearchMatchItem mi, int width, int height)
    {
      int l, t;
      l = Theme.LayoutPadding;
      width -= Theme.LayoutPadding;
      if (l >= width)
      {
        return;
      }

      var g = e.Graphics;
      var f = Theme.FontMedium;
      var fn = Theme.FontSmallMono;
      var st = IconStyle.Default;
      st |= m_replaceButtonHover ? IconStyle.Hover : st;

      if (m_itemHover && m_replaceMatchIcon.TryGetIcon(st, out Icon? ico))
      {
        var l1 = width - ico.Size.Width;
        var t1 = Convert.ToInt32((height - ico.Size.Height) / 2);
        m_replaceButtonRect = new RectangleF(l1, t1, ico.Size.Width, ico.Size.Height);
        g.DrawImage(ico, m_replaceButtonRect);
        width -= ico.Size.Width + Theme.LayoutSpacing;
        if (l >= width)
        {
          return;
        }
      }

      var ft_m = IsSelected ? Theme.AccentActiveTextColor : Theme.ActiveTextColor;
      var ft_t = IsSelected ? Theme.AccentTextMatchColor : Theme.TextMatchColor;
      var bg_t = IsSelected ? Theme.AccentTextMatchBackgroundColor : Theme.TextMatchBackgroundColor;
      using var ba = new SolidBrush(ft_m);
      using var bt = new SolidBrush(ft_t);
      using var bg = new SolidBrush(bg_t);
      using var bl = new SolidBrush(Theme.TextColor);

      // The line number is drawn in the small mono font using the theme's plain text color.
      var l_str = mi.Match.Range.Start.LineNumber.ToString();
      var l_size = g.MeasureString(fn, l_str);
      t = Convert.ToInt32((height - l_size.Height) / 2.0f);
      g.DrawText(fn, bl, l, t, l_str);
      l += Math.Max(l_size.Width, l_size.Width) + Theme.LayoutSpacing;
      if (l >= width)
      {
        return;
      }

      var f0_str = mi.Match.Before.FitText(f, width - l);
      var f0_size = g.MeasureString(f, f0_str);
      t = Convert.ToInt32((height - f0_size.Height) / 2.0f);
      g.DrawText(f, ba, l, t, f0_str);
      l += f0_size.Width;
      if (l >= width)
      {
        return;
      }

      var f1_str = mi.Match.Text.FitText(f, width - l);
      var f1_size = g.MeasureString(f, f1_str);
      t = Convert.ToInt32((height - f1_size.Height) / 2.0f);
      // The match background fills the full row height starting at y=0, behind the match text.
      var b = new Rectangle(l, 0, f1_size.Width, height);
      g.FillRectangle(bg, b);
      g.DrawText(f, bt, l, t, f1_str);
      l += f1_size.Width;
      if (l >= width)
      {
        return;
      }

      var f2_str = mi.Match.After.FitText(f, width - l);
      var f2_size = g.MeasureString(f, f2_str);
      t = Convert.ToInt32((height - f2_size.Height) / 2.0f);
      g.DrawText(f, ba, l, t, f2_str);
    }
    #endregion
  }

  /// <summary>
  /// Holds the two replace commands for all rows; BindDrawable binds each drawable's properties to
  /// the cell, so later command changes reach drawables that already exist.
  /// </summary>
  protected class ItemCell : TreeItemCell<ItemDrawable>
  {
    #region [ fields ]

    protected ICommand<ISearchCodesItem>? m_replaceMatchesCmd;
    protected ICommand<ISearchMatchItem>? m_replaceMatchCmd;
    #endregion

    #region [ properties ]

    public ICommand<ISearchCodesItem>? ReplaceMatchesCommand
    {
      get => m_replaceMatchesCmd;
      set
      {
        if (m_replaceMatchesCmd == value) return;
        m_replaceMatchesCmd = value;
        OnPropertyChanged();
      }
    }

    public ICommand<ISearchMatchItem>? ReplaceMatchCommand
    {
      get => m_replaceMatchCmd;
      set
      {
        if (m_replaceMatchCmd == value) return;
        m_replaceMatchCmd = value;
        OnPropertyChanged();
      }
    }
    #endregion

    #region [ overrides ]

    /// <summary>
    /// A new drawable is created on each call and then wired up in BindDrawable.
    /// </summary>
    protected override ItemDrawable CreateDrawable() => new ItemDrawable();
    protected override void BindDrawable(ItemDrawable drawable, CellEventArgs args)
    {
      base.BindDrawable(drawable, args);
      drawable.Bind(d => d.ReplaceMatchesCommand, this, c => c.ReplaceMatchesCommand);
      drawable.Bind(d => d.ReplaceMatchCommand, this, c => c.ReplaceMatchCommand);
    }
    #endregion

  }
  #endregion
}
