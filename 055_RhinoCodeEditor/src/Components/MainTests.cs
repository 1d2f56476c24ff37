/*
 * Shows a test library as a searchable, multi-select tree with a header of command buttons, all
 * bound to an IMainTests model; the search tray and tree are shown only while the model has a
 * library. When the data context changes, the previous model is released (its tree collection
 * handler unhooked and the data store cleared) before the new one is cached. The test card and
 * tooltip strings then go to the tree's ItemCell, which binds them onto each row's ItemDrawable.
 * Each row paints a result icon, title, last-run duration and, while hovered, a run button;
 * hovering the icon opens ItemCard, which measures and paints the test's header, optional
 * traceback and description. Tree events are forwarded to the model or its items, and failures
 * while expanding, collapsing, opening or running are logged.
 */
using System;
using System.ComponentModel;
using System.Linq;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.UI;
using Rhino.Runtime.Code.Execution;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using PictureProcessor = RhinoCodeEditor.UI.PictureProcessor;

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// m_header, m_tree, m_container, m_boardCard and m_canPreview are used here without being
  /// declared, so they come from the base panel.
  /// </summary>
  public class MainTests : EditorBrowserPanel<IMainTests, ITestItem>
  {
    /// <summary>
    /// The tree's single column cell; it holds the model's test card and tooltips so that every row
    /// drawable it creates can bind to them.
    /// </summary>
    protected readonly ItemCell m_dataCell;
    protected readonly SearchBoxTray m_searchTextTray;
    protected readonly ItemCard m_testCard;

    /// <summary>
    /// The model whose Tree.CollectionChanged is currently hooked; kept so the handler can be
    /// removed later, and so that setting the same model again does nothing.
    /// </summary>
    protected IMainTests m_cachedvm;

    public MainTests()
    {
      m_searchTextTray = new SearchBoxTray(100)
      {
        BorderBottom = 1,
        PaddingBottom = 1
      };

      // Created with no owner window; OnLoadComplete sets the owner once the parent window can be
      // found, and OnUnLoad clears it.
      m_testCard = new ItemCard(null);
      m_testCard.ThemeBinding.Bind(this, c => c.Theme);

      // The tip dot shows the model's title, message, commands, link and card, and is visible only
      // while ShowTipDots is on.
      var tip = new ControlBoardTipDot();
      tip.HeaderBinding.BindDataContext((IMainTests m) => m.Title);
      tip.MessageBinding.BindDataContext((IMainTests m) => m.CardMessage);
      tip.CommandsBinding.BindDataContext((IMainTests m) => m.CardCommands);
      tip.LearnMoreUriBinding.BindDataContext((IMainTests m) => m.CardUri);
      tip.CardBinding.BindDataContext((IMainTests m) => m.Card);
      tip.VisibleBinding.Bind(this, c => c.ShowTipDots);
      tip.ThemeBinding.Bind(this, t => t.Theme);
      m_header.LeftTray.AddToTray(tip, false);

      // The open-errors button and the separator after it are both visible only while the model
      // reports HasErrors.
      var openerrs = new PushButton(true);
      openerrs.CommandBinding.BindDataContext((IMainTests m) => m.OpenErrorsCommand);
      openerrs.VisibleBinding.BindDataContext((IMainTests m) => m.HasErrors);
      openerrs.ThemeBinding.Bind(this, t => t.Theme);
      m_header.RightTray.AddToTray(openerrs, false);

      var errSep = m_header.RightTray.AddSeparatorToTray(true);
      errSep.ThemeBinding.Bind(this, t => t.Theme);
      errSep.VisibleBinding.BindDataContext((IMainTests m) => m.HasErrors);

      var run = new PushButton(true);
      run.CommandBinding.BindDataContext((IMainTests m) => m.RunOrCancelCommand);
      run.ThemeBinding.Bind(this, t => t.Theme);
      m_header.RightTray.AddToTray(run, false);

      var runselect = new PushButton(true);
      runselect.CommandBinding.BindDataContext((IMainTests m) => m.RunManySelectedCommand);
      runselect.ThemeBinding.Bind(this, t => t.Theme);
      m_header.RightTray.AddToTray(runselect, false);

      var clear = new PushButton(true);
      clear.CommandBinding.BindDataContext((IMainTests m) => m.ClearResultsCommand);
      clear.ThemeBinding.Bind(this, t => t.Theme);
      m_header.RightTray.AddToTray(clear, false);

      // Separates the run and clear buttons from the add-code, reload and directory buttons.
      var pack = m_header.RightTray.AddSeparatorToTray(true);
      pack.ThemeBinding.Bind(this, t => t.Theme);

      var addcode = new PushButton(true);
      addcode.CommandBinding.BindDataContext((IMainTests m) => m.AddCodeCommand);
      addcode.ThemeBinding.Bind(this, t => t.Theme);
      m_header.RightTray.AddToTray(addcode, false);

      var reload = new PushButton(true);
      reload.CommandBinding.BindDataContext((IMainTests m) => m.ReloadCommand);
      reload.ThemeBinding.Bind(this, t => t.Theme);
      m_header.RightTray.AddToTray(reload, false);

      var clearpack = new PushButton(true);
      clearpack.CommandBinding.BindDataContext((IMainTests m) => m.ClearDirectoryCommand);
      clearpack.ThemeBinding.Bind(this, t => t.Theme);
      m_header.RightTray.AddToTray(clearpack, false);

      var changepack = new PushButton(true);
      changepack.CommandBinding.BindDataContext((IMainTests m) => m.ChangeDirectoryCommand);
      changepack.ThemeBinding.Bind(this, t => t.Theme);
      m_header.RightTray.AddToTray(changepack, false);

      m_header.MessagesBinding.BindDataContext((IMainTests m) => m.LibraryMessages);

      // Two-way, so typing updates the model's filter term and a change to the term from the model
      // shows up in the box; the box is enabled only while a library exists.
      m_searchTextTray.SearchBox.TextBinding.BindDataContext((IMainTests m) => m.FiltersAspect.SearchTerm, DualBindingMode.TwoWay);
      m_searchTextTray.SearchBox.PlaceholderTextBinding.BindDataContext((IMainTests m) => m.SearchPlaceholder);
      m_searchTextTray.SearchBox.EnabledBinding.BindDataContext((IMainTests m) => m.HasLibrary);

      m_searchTextTray.ClearCommandBinding.BindDataContext((IMainTests m) => m.ClearSearchCommand);
      m_searchTextTray.ThemeBinding.Bind(this, t => t.Theme);

      // The failed-only filter toggle sits on the right of the search tray.
      var filterfailed = new ToggleButton(true);
      filterfailed.CommandBinding.BindDataContext((IMainTests m) => m.ToggleFilterFailedCommand);
      filterfailed.ThemeBinding.Bind(this, t => t.Theme);
      m_searchTextTray.RightTray.AddToTray(filterfailed, false);

      // The cell needs the tree to create its row drawables; multiple selection matters because
      // OnTreeSelection marks every selected item on the model.
      m_dataCell = new ItemCell(m_tree);
      m_tree.Columns.Add(m_dataCell.CreateColumn());
      m_tree.AllowMultipleSelection = true;

      // The data store is bound here and is also set directly in OnDataContextChanged after the
      // old model is dropped.
      m_tree.DataStoreBinding.BindDataContext((IMainTests m) => m.Tree);
      m_tree.Expanded += OnTreeExpanded;
      m_tree.Collapsed += OnTreeReduced;
      m_tree.MouseDoubleClick += OnTreeMouseDouble;
      m_tree.SelectionChanged += OnTreeSelection;

      // The getter is null, so this binding only pushes HasLibrary into SwapContents, which shows
      // or removes the search tray and tree.
      this.BindDataContext(
        Binding.Delegate<MainTests, bool>(null, (p, v) => p.SwapContents(v)),
        Binding.Property((IMainTests m) => m.HasLibrary)
      );

      TitleBinding.BindDataContext((IMainTests m) => m.Title);

      // Two-way, so turning tip dots on or off in the panel writes back to the model's
      // ShowPanelTipDots.
      ShowTipDotsBinding.BindDataContext((IMainTests m) => m.ShowPanelTipDots, DualBindingMode.TwoWay);
    }

    public void FocusSearchBox()
    {
      m_searchTextTray.SearchBox.Focus();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
      base.OnDataContextChanged(e);

      if (DataContext is IMainTests vm)
      {
        // Returning early on the same model keeps OnModelDataExpanded from being hooked twice on
        // its tree.
        if (vm == m_cachedvm)
        {
          return;
        }
        // The old model is released first, which unhooks its tree handler and clears the data
        // store; the new model's tree is then set on the tree again.
        DropVM();
        CacheVM(vm);
        m_tree.DataStore = vm.Tree;

        // The board card shows the model's Card; the popup test card shows its TestCard.
        m_boardCard.DataContext = vm.Card;
        m_testCard.DataContext = vm.TestCard;

        // The cell stores these values, and ItemCell.BindDrawable binds them onto each row
        // drawable.
        m_dataCell.TestCard = vm.TestCard;

        m_dataCell.RunManyTooltip = vm.RunManyTooltip;
        m_dataCell.RunOneTooltip = vm.RunOneTooltip;

        return;
      }
      // Any other context, null included, clears the row values and both cards before the model is
      // dropped.
      m_dataCell.RunManyTooltip = null;
      m_dataCell.RunOneTooltip = null;

      m_dataCell.TestCard = null;
      m_testCard.DataContext = null;
      m_boardCard.DataContext = null;
      DropVM();
    }

    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();
      // Rows paint with the cell's theme, so each theme change is passed on to it.
      m_dataCell.Theme = Theme;
    }

    /// <summary>
    /// Drag data comes from the model; without a model there is no drag and data stays null.
    /// </summary>
    protected override bool TryGetDrag(ITestItem item, out DataObject data)
    {
      data = null;
      IMainTests myvm = GetModel();

      if (myvm is null)
      {
        return false;
      }
      return myvm.TryGetDrag(item, out data);
    }

    protected override void OnTreeMouseDown(object sender, MouseEventArgs e)
    {
      base.OnTreeMouseDown(sender, e);

      // A grab started by TryGrab takes precedence over the context menu.
      if (TryGrab(e))
      {
        return;
      }

      IMainTests model = GetModel();
      if (model is null)
      {
        return;
      }
      // context
      if (!e.Buttons.HasFlag(MouseButtons.Alternate))
      {
        return;
      }
      PointF location = m_tree.PointFromScreen(m_tree.PointToScreen(e.Location));
      var cell = m_tree.GetCellAt(location);

      if (cell?.Item is not ITreeGridItem treeitem)
      {
        return;
      }
      // The row under the pointer is selected before the menu opens.
      m_tree.SelectedItem = treeitem;

      // A menu appears only for test items for which the model supplies one; the EditorMenu is
      // bound to that group's Menus and shown over the parent window.
      if (treeitem is ITestItem testitem && model.TryGetMenu(testitem, out IGroupMenu groupmenu))
      {
        var menu = new EditorMenu();
        menu.DataStoreBinding.Bind(groupmenu, g => g.Menus);
        menu.ThemeBinding.Bind(this, m => m.Theme);
        menu.Show(this.FindParent<Window>());
      }
    }

    /// <summary>
    /// These async void handlers catch and log every exception themselves, because none would reach
    /// a caller.
    /// </summary>
    protected async virtual void OnTreeMouseDouble(object sender, MouseEventArgs e)
    {
      try
      {
        if (GetModel() is ISiteAspect site)
        {
          await site.OpenSelectedCommand?.Execute();
        }
      }
      catch (Exception x)
      {
        RhinoCode.Logger.Error($"Error when opening test tree item | {x}");
      }
    }

    protected async virtual void OnTreeExpanded(object sender, TreeGridViewItemEventArgs e)
    {
      try
      {
        // Only expandable test items are asked to expand; the item's own TryExpand is awaited.
        if (e.Item is ITestItem group && group.IsExpandable)
        {
          await group.TryExpand();
        }
      }
      catch (Exception x)
      {
        RhinoCode.Logger.Error($"Error expanding test tree item | {x}");
      }
    }

    protected async virtual void OnTreeReduced(object sender, TreeGridViewItemEventArgs e)
    {
      try
      {
        // Only items that are currently Expanded are asked to reduce.
        if (e.Item is ITestItem code && code.Expanded)
        {
          await code.TryReduce();
        }
      }
      catch (Exception x)
      {
        RhinoCode.Logger.Error($"Error reducing test tree item | {x}");
      }
    }

    /// <summary>
    /// When WaitMaybeDragAsync returns true, the model's selection is cleared and rebuilt from the
    /// tree's selected test items, and a preview is asked for if m_canPreview is set. m_canPreview
    /// is set to true after every call, so clearing it beforehand suppresses the preview for one
    /// selection change only.
    /// </summary>
    protected async virtual void OnTreeSelection(object sender, EventArgs e)
    {
      if (await WaitMaybeDragAsync())
      {
        if (GetModel() is IMainTests vm)
        {
          vm.UnSelect();
          foreach (var item in m_tree.SelectedItems)
          {
            if (item is ITestItem code)
            {
              code.IsSelected = true;
            }
          }

          if (m_canPreview)
          {
            vm.TryPreviewSelected();
          }
        }
      }

      m_canPreview = true;
    }

    protected void SwapContents(bool hasLibrary)
    {
      if (hasLibrary)
      {
        // The search tray keeps its own height and the tree takes the remaining height; a new
        // layout is built on each switch.
        m_container.Content = new TableLayout()
        {
          Rows =
          {
            new TableRow(m_searchTextTray) { ScaleHeight = false },
            new TableRow(m_tree) { ScaleHeight = true }
          }
        };
        return;
      }
      // Without a library the container is left empty.
      m_container.Content = null;
    }

    protected override void OnShown(EventArgs e)
    {
      // On showing, a model that is also an ISiteAspect is asked to open.
      base.OnShown(e);
      (GetModel() as ISiteAspect)?.Open();
    }

    protected override void OnLoadComplete(EventArgs e)
    {
      base.OnLoadComplete(e);
      // The popup card needs the parent window as owner; FormatDescription and FormatTraceBack
      // wrap text to the owner's width.
      m_testCard.Owner = this.FindParent<Window>();
    }

    protected override void OnUnLoad(EventArgs e)
    {
      m_testCard.Owner = null;
      base.OnUnLoad(e);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Removes the four tree handlers hooked in the constructor, then releases the test card.
        m_tree.SelectionChanged -= OnTreeSelection;
        m_tree.MouseDoubleClick -= OnTreeMouseDouble;
        m_tree.Expanded -= OnTreeExpanded;
        m_tree.Collapsed -= OnTreeReduced;
        m_testCard.Owner = null;
        m_testCard.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Hooks the model's tree changes; DropVM must run before this for another model so the earlier
    /// hook is removed.
    /// </summary>
    private void CacheVM(IMainTests vm)
    {
      m_cachedvm = vm;
      m_cachedvm.Tree.CollectionChanged += OnModelDataExpanded;
    }

    /// <summary>
    /// Does nothing when no model is cached; otherwise it unhooks the tree handler, forgets the
    /// model and empties the tree's data store.
    /// </summary>
    private void DropVM()
    {
      if (m_cachedvm != null)
      {
        m_cachedvm.Tree.CollectionChanged -= OnModelDataExpanded;
        m_cachedvm = null;

        m_tree.DataStore = null;
      }
    }

    /// <summary>
    /// The popup card for a hovered test: a coloured header band, an optional traceback with a
    /// separator line under it, and the description with the item's icon.
    /// </summary>
    protected class ItemCard : MessageCard<IMainTestCard, MessageCardLayout>
    {
      /// <summary>
      /// The card model whose PropertyChanged is hooked; it is unhooked when the context becomes
      /// something other than a card model.
      /// </summary>
      protected IMainTestCard m_testCardVM;
      /// <summary>
      /// Border width in pixels, used for the separator pen and, doubled, as the margin added to
      /// the card's size.
      /// </summary>
      protected int m_border = 1;
      protected Font m_headerFont = SystemFonts.Default();
      protected Font m_tipFont = SystemFonts.Default();

      public ItemCard(Window owner) : base(owner)
      {
        // 8 pixels left and right, 5 pixels top and bottom, around each text area.
        m_padding = new Padding(8, 5);
      }

      protected override void OnDataContextChanged(EventArgs e)
      {
        base.OnDataContextChanged(e);

        if (DataContext is IMainTestCard vm)
        {
          m_testCardVM = vm;
          m_testCardVM.PropertyChanged += OnTestCardChanged;
          return;
        }

        if (m_testCardVM != null)
        {
          m_testCardVM.PropertyChanged -= OnTestCardChanged;
          m_testCardVM = null;
        }
      }

      protected void OnTestCardChanged(object sender, PropertyChangedEventArgs e)
      {
        // Only these six properties lead to OnCardChanged; changes to any other property are
        // ignored.
        switch (e.PropertyName)
        {
          case nameof(IMainTestCard.TestItem):
          case nameof(IMainTestCard.Kind):
          case nameof(IMainTestCard.Header):
          case nameof(IMainTestCard.Description):
          case nameof(IMainTestCard.Traceback):
          case nameof(IMainTestCard.HasTraceback):
            OnCardChanged();
            return;
        }
      }

      protected override void OnThemeChanged()
      {
        base.OnThemeChanged();

        // Until the first theme change, both fonts stay the system default.
        m_headerFont = Theme.FontPrimary.WithStyle(FontStyle.Bold);
        m_tipFont = Theme.FontMedium;
      }

      /// <summary>
      /// Adds the areas from top to bottom. Example: a header of 100 by 16, no traceback, no icon
      /// and a description of 200 by 30 give height 5+16+5 = 26, then 26 + 5+30+5 + 2 = 68; width
      /// is the widest part, 200, so the size is 8+200+8+2 = 218 by 68. A 40-tall traceback would
      /// add 5+40+5 and one more pixel for the separator.
      /// </summary>
      protected override Eto.Drawing.Size ComputeSize()
      {
        IMainTestCard model = GetModel();
        if (model is null)
        {
          return Eto.Drawing.Size.Empty;
        }
        string header = model.Header;

        Size headersize = (Size)m_headerFont.MeasureString(header);
        int totalheight = m_padding.Top + headersize.Height + m_padding.Bottom;
        int totalwidth = headersize.Width;

        int totalBorderMargin = m_border * 2;

        using (var formattedDescription = FormatDescription(model.Description))
        {
          if (model.HasTraceback)
          {
            using (var formattedTraceBack = FormatTraceBack(model.Traceback))
            {
              Size tracesize = (Size)formattedTraceBack.Measure();
              totalheight += m_padding.Top + tracesize.Height + m_padding.Bottom;
              totalwidth = tracesize.Width > totalwidth ? tracesize.Width : totalwidth;
            }
          }

          // -1 marks "no icon"; with an icon, the icon's height replaces the description's height
          // instead of the larger of the two being taken.
          int iconwidth = -1, iconheigth = -1;
          if (TryGetIcon(model.TestItem, out Icon icon))
          {
            iconwidth = icon.Width;
            iconheigth = icon.Height;
          }

          Size descsize = (Size)formattedDescription.Measure();
          int totalDescWidth = (iconwidth > -1 ? iconwidth + m_spacing.Width : 0) + descsize.Width;
          totalwidth = totalDescWidth > totalwidth ? totalDescWidth : totalwidth;

          totalheight += m_padding.Top +
            (iconheigth > -1 ? iconheigth : descsize.Height)
            + m_padding.Bottom + (model.HasTraceback ? m_border : 0) + totalBorderMargin;
        }
        return new Size(m_padding.Left + totalwidth + m_padding.Right + totalBorderMargin, totalheight);
      }

      protected override MessageCardLayout LayoutCard(Rectangle bounds)
      {
        return new MessageCardLayout(bounds);
      }

      /// <summary>
      /// Paints in the same order that ComputeSize measures: background, header band and text,
      /// optional traceback with a separator line, then icon and description, then the border in
      /// the message colour.
      /// </summary>
      protected override void DrawCard(Graphics g, MessageCardLayout layout)
      {
        IMainTestCard model = GetModel();
        if (model is null)
        {
          return;
        }
        string header = model.Header;
        var messagecolor = Theme.GetMessageColor(model.Kind);
        using (var cardBorderPen = new Pen(Theme.TipCardBorderColor, m_border))
        using (var cardTextBrush = new SolidBrush(Theme.TipCardTextColor))
        using (var headerTextBrush = new SolidBrush(Theme.MessageTextColor))
        using (var headerFieldBrush = new SolidBrush(messagecolor))
        using (var formattedDescription = FormatDescription(model.Description))
        using (var formattedTraceBack = FormatTraceBack(model.Traceback))
        {
          // reset colors
          formattedDescription.ForegroundBrush = cardTextBrush;
          formattedTraceBack.ForegroundBrush = cardTextBrush;

          // The band uses the same height formula as ComputeSize, so the content below it lines up
          // with the measured size.
          int headerHeight = m_padding.Top + ((Size)m_headerFont.MeasureString(header)).Height + m_padding.Bottom;

          g.FillRectangle(Theme.TipCardFieldColor, layout.Bounds);
          g.FillRectangle(headerFieldBrush, new Rectangle(0, 0, Size.Width, headerHeight));
          
          // header area
          int paddedLeft = m_padding.Left;
          int paddedTop = m_padding.Top;
          g.DrawText(m_headerFont, headerTextBrush, paddedLeft, paddedTop, header);

          // Everything after the header starts at the bottom edge of the band.
          paddedTop = headerHeight;

          if (model.HasTraceback)
          {
            // traceback area
            paddedTop += m_padding.Top;
            Size tracebacksize = (Size)formattedTraceBack.Measure();
            g.DrawText(formattedTraceBack, new Point(paddedLeft, paddedTop));

            // height of text area plus padding        
            paddedTop += tracebacksize.Height + m_padding.Bottom;
            // separater between tracebacks and decsriptions
            g.DrawLine(cardBorderPen, 0, paddedTop, layout.Bounds.Width, paddedTop);
          }

          // The description's top padding is applied whether or not a traceback was drawn above
          // it.
          paddedTop += m_padding.Top;
          // description area
          if (TryGetIcon(model.TestItem, out Icon icon))
          {
            g.DrawImage(icon, paddedLeft, paddedTop);
            paddedLeft += icon.Width + m_spacing.Width;
          }

          g.DrawText(formattedDescription, new Point(paddedLeft, paddedTop));

          // border
          g.DrawRectangle(messagecolor, new Rectangle(layout.Bounds.TopLeft, layout.Bounds.BottomRight - m_border * 2));
        }
      }

      /// <summary>
      /// The caller owns the result and disposes it (both callers use using); the text wraps at
      /// word boundaries to the owner's width, and with no owner MaximumWidth is 0.
      /// </summary>
      protected FormattedText FormatDescription(string description)
      {
        return new FormattedText()
        {
          Text = description,
          MaximumWidth = Owner?.Width ?? 0,
          Wrap = FormattedTextWrapMode.Word,
          Font = m_tipFont
        };
      }

      protected FormattedText FormatTraceBack(string traceback)
      {
        return new FormattedText()
        {
          Text = traceback,
          MaximumWidth = Owner?.Width ?? 0,
          Wrap = FormattedTextWrapMode.Word,
          Font = m_tipFont
        };
      }

      /// <summary>
      /// A library path gets the test folder icon and code gets its language icon, checked in that
      /// order; a null item or any other item has no icon.
      /// </summary>
      protected bool TryGetIcon(ITestItem item, out Icon icon)
      {
        icon = null;
        if (item is null)
        {
          return false;
        }

        if (item.TryGet(out ILibraryPath _))
        {
          return Theme.TryGetIcon(Icons.TestFolder, out icon, IconStyle.Default);
        }

        if (item.TryGet(out ICode code))
        {
          return Theme.TryGetIcon(code.LanguageSpec, out icon, IconStyle.Default);
        }

        return false;
      }
    }

    /// <summary>
    /// A pong tween that bounces pingCount times, then rests for pingDelay before bouncing again.
    /// With (2, 1000, 100, 0, 4), the first call waits until GetElapsed reaches 1000, since
    /// m_elapsed starts at 0. Then two 100-long pongs between 0 and 4 run, and OnPinged starts
    /// another 1000-long rest from the time recorded then.
    /// </summary>
    protected class ItemImageBounce : Tween1F_Pong<float, Ease>
    {
      protected readonly int m_pingCount;
      protected readonly ulong m_pingDelay;

      protected ulong m_elapsed;
      protected int m_pings;
      protected bool m_delay = true;

      public ItemImageBounce(int pingCount, ulong delay, ulong duration, float min, float max) :
        base(new Ease(3, false, duration, min, max))
      {
        m_pingCount = pingCount;
        m_pingDelay = delay;
      }

      /// <summary>
      /// While resting, this returns the tween's start value and leaves the rest once pingDelay has
      /// passed since m_elapsed; the ping count is reset during the rest.
      /// </summary>
      public override float NextStep()
      {
        if (m_delay)
        {
          ulong delay = GetElapsed() - m_elapsed;
          m_delay = delay < m_pingDelay;
          m_pings = 0;
          return m_func.Compute(0);
        }
        return base.NextStep();
      }

      /// <summary>
      /// After the last ping of a burst, the current time is recorded so the next rest is measured
      /// from it.
      /// </summary>
      protected override void OnPinged()
      {
        base.OnPinged();
        m_pings++;
        m_delay = m_pings >= m_pingCount;
        m_elapsed = (ulong)(m_delay ? GetElapsed() : 0);
      }
    }

    /// <summary>
    /// One tree row. It implements IPicture so that PictureProcessor can drive the bounce:
    /// HasFrames is true only while the animation has steps, and NextFrame repaints the row when it
    /// has an item.
    /// </summary>
    protected class ItemDrawable : SiteItemDrawable<ITestItem>, IPicture
    {
      #region bindings

      bool IPicture.HasFrames => m_imageAnim?.HasSteps ?? false;

      void IPicture.NextFrame()
      {
        if (HasItem)
        {
          Invalidate();
        }
      }

      protected IMainTestCard m_testCardVM;
      /// <summary>
      /// Each access creates a new binding to TestCard; ItemCell binds it to its own TestCard.
      /// </summary>
      public BindableBinding<ItemDrawable, IMainTestCard> TestCardBinding =>
        new BindableBinding<ItemDrawable, IMainTestCard>(this, Binding.Property((ItemDrawable c) => c.TestCard));

      public IMainTestCard TestCard
      {
        get => m_testCardVM;
        set
        {
          if (m_testCardVM ==  value)
          {
            return;
          }
          m_testCardVM = value;
          OnPropertyChanged(nameof(TestCard));
        }
      }

      protected string m_runManyTooltip;
      public BindableBinding<ItemDrawable, string> RunManyTooltipBinding =>
        new BindableBinding<ItemDrawable, string>(this, Binding.Property((ItemDrawable c) => c.RunManyTooltip));

      /// <summary>
      /// A null value is stored as an empty string; only a real change raises the notification and
      /// repaints.
      /// </summary>
      public string RunManyTooltip
      {
        get => m_runManyTooltip;
        set
        {
          string tooltip = value ?? string.Empty;
          if (m_runManyTooltip != tooltip)
          {
            m_runManyTooltip = tooltip;
            OnPropertyChanged(nameof(RunManyTooltip));
            Invalidate();
          }
        }
      }

      protected string m_runOneTooltip;
      public BindableBinding<ItemDrawable, string> RunOneTooltipBinding =>
        new BindableBinding<ItemDrawable, string>(this, Binding.Property((ItemDrawable c) => c.RunOneTooltip));

      public string RunOneTooltip
      {
        get => m_runOneTooltip;
        set
        {
          string tooltip = value ?? string.Empty;
          if (m_runOneTooltip != tooltip)
          {
            m_runOneTooltip = tooltip;
            OnPropertyChanged(nameof(RunOneTooltip));
            Invalidate();
          }
        }
      }
      #endregion

      /// <summary>
      /// Rebuilt on every paint by DrawTestItem; it stays empty while the row isn't hovered, so
      /// run-button hit tests fail then.
      /// </summary>
      protected RectangleF m_runButtonHitbox = RectangleF.Empty;
      protected bool m_runButtonHover;
      protected Color m_durationTextColor = Colors.Black;

      /// <summary>
      /// Null means no bounce; DrawItem then draws the icon with no offset.
      /// </summary>
      protected ItemImageBounce m_imageAnim;

      public ItemDrawable(TreeGridView tree) : base(tree)
      {
        // These delegate bindings have no getter; they only repaint the row when the item's
        // LastResult or CanRun changes.
        this.BindDataContext(
          Binding.Delegate<ItemDrawable, TimedRunResult>(null, (d, _) => Invalidate()),
          Binding.Property((ITestItem m) => m.LastResult)
        );

        this.BindDataContext(
          Binding.Delegate<ItemDrawable, bool>(null, (d, _) => Invalidate()),
          Binding.Property((ITestItem m) => m.CanRun)
        );
      }

      protected override void OnThemeChanged()
      {
        base.OnThemeChanged();

        m_durationTextColor = Theme.TextColor;
      }

      protected override void OnSizeChanged(EventArgs e)
      {
        base.OnSizeChanged(e);

        // A row with no area keeps its previous hover state.
        if (Size.Width <= 0 || Size.Height <= 0)
        {
          return;
        }
        if (DataContext is null)
        {
          m_runButtonHover = false;
          m_itemHover = false;
          return;
        }
        // A row can change size under a pointer that hasn't moved, so hover is recomputed from the
        // current mouse position.
        var mouseScreen = Mouse.Position;
        var mouselocal = PointFromScreen(mouseScreen);
        var mousePoint = (Point)mouselocal;

        m_runButtonHover = m_runButtonHitbox.Contains(mousePoint);
        m_itemHover = Bounds.Contains(mousePoint);
      }

      protected override void OnMouseMove(MouseEventArgs e)
      {
        base.OnMouseMove(e);
        m_itemHover = true;
        m_runButtonHover = m_runButtonHitbox.Contains(e.Location);

        // Inside the row's inset area and off the run button, hovering the icon opens the test
        // card; hovering elsewhere hides it and may start the bounce. Outside that area, the card
        // is hidden and the bounce stops.
        if (Enabled && !m_runButtonHover && IsOverItem(e.Location))
        {
          if (m_iconHitbox.Contains(e.Location) && HasItem)
          {
            m_imageAnim = null;
            // The card is placed at the icon's left edge, 5 pixels below the bottom of the row, in
            // screen coordinates.
            Point next = (Point)PointToScreen(new PointF(m_iconHitbox.X, Size.Height + 5));
            m_testCardVM?.Show(next, Item);
          }
          else
          {
            m_testCardVM?.Hide();
            // Item.LastResult is read only when the row has an item.
            if (m_imageAnim is null && HasItem && Item.LastResult.Failure)
            {
              // Two bounces of 100 each, moving the icon up to 4 pixels upward (DrawItem subtracts
              // the offset from y), with a 1000 rest between bursts; PictureProcessor is then
              // asked to draw this row.
              m_imageAnim = new ItemImageBounce(2, 1000, 100, 0, 4);
              PictureProcessor.Instance.Draw(this);
            }
          }
        }
        else
        {
          m_imageAnim = null;
          m_testCardVM?.Hide();
        }

        bool isGroup = Item?.IsGroup ?? false;
        // The tooltip appears only over the run button: groups show the run-many text and single
        // tests show the run-one text.
        ToolTip = m_runButtonHover ? (isGroup ? m_runManyTooltip : m_runOneTooltip) : null;

        Invalidate();
      }

      protected override void OnMouseLeave(MouseEventArgs e)
      {
        base.OnMouseLeave(e);
        ToolTip = null;
        m_testCardVM?.Hide();
        m_imageAnim = null;
        m_itemHover = false;
        m_runButtonHover = false;
        Invalidate();
      }

      protected override void OnMouseDown(MouseEventArgs e)
      {
        // A press on the run button is marked handled so it doesn't reach the base handling; the
        // run itself happens on mouse up.
        if (m_runButtonHover)
        {
          e.Handled = true;
          return;
        }
        base.OnMouseDown(e);
      }

      protected async override void OnMouseUp(MouseEventArgs e)
      {
        try
        {
          base.OnMouseUp(e);

          // The test runs only if the pointer is still over the run button and the item can run.
          if (m_runButtonHover && Item.CanRun)
          {
            await Item?.Run(null);
          }
        }
        catch (Exception x)
        {
          RhinoCode.Logger.Error($"Error running test from tree item | {x}");
        }
      }

      /// <summary>
      /// The row inset by 1 pixel on each side: a 200 by 24 row accepts points from 1 to 199 across
      /// and from 1 to 23 down.
      /// </summary>
      protected bool IsOverItem(PointF mouseLocation)
      {
        if (Width <= 0 || Height <= 0)
        {
          return false;
        }
        var bounds = new RectangleF(1, 1, Width - 2, Height - 2);
        return bounds.Contains(mouseLocation);
      }

      protected override void OnPaint(PaintEventArgs e)
      {
        if (Theme is null || Item is null)
        {
          return;
        }
        
        Size full = GetBounds();

        // Groups get the run-group icon and single tests get the run-case icon; the hover style is
        // added while the run button is hovered.
        Icons icon = Item?.IsGroup ?? false ? Icons.TestRunGroup : Icons.TestRunCase;
        IconStyle style  = IconStyle.Default;      
        style |= m_runButtonHover ? IconStyle.Hover : style;

        // Without CanRun, or if the run icon can't be found, the row is drawn without a run
        // button.
        if (Item.CanRun && Theme.TryGetIcon(icon, out Icon playSHhape, style))
        {  
          DrawTestItem(e, full, GetResultIcon(), playSHhape);
        }
        else
        {
          DrawItem(e, full, GetResultIcon());
        }
      }

      /// <summary>
      /// The row with the run button at its right edge while it is hovered (its rectangle is the button's hit area).
      /// </summary>
      protected void DrawTestItem(PaintEventArgs e, Size maxSize, Image icon, Image runIcon)
      {
        m_runButtonHitbox = RectangleF.Empty;
        if (m_itemHover)
        {
          // Example: in a 300-wide row with a 16-pixel icon, the button's left edge is at 284
          // minus Ruler.Padding, centred vertically, and the rest of the row is cut to end
          // Ruler.Padding before that edge.
          int runX = maxSize.Width - runIcon.Width - Ruler.Padding;
          int runY = (maxSize.Height - runIcon.Height) / 2;
          m_runButtonHitbox = new RectangleF(runX, runY, runIcon.Width, runIcon.Height);
          e.Graphics.DrawImage(runIcon, m_runButtonHitbox);
          maxSize = new Size(runX - Ruler.Padding, maxSize.Height);
        }
        DrawItem(e, maxSize, icon);
      }

      /// <summary>
      /// The result icon (bouncing while its animation runs; its rectangle opens the test card), the title and the
      /// duration of the last run, each drawn only while it fits.
      /// </summary>
      protected void DrawItem(PaintEventArgs e, Size maxSize, Image icon)
      {
        // Lays out left to right from Ruler.Spacing and stops as soon as x reaches the available
        // width.
        var g = e.Graphics;
        int x = Ruler.Spacing;
        if (x >= maxSize.Width)
          return;

        if (icon is not null)
        {
          float offset = m_imageAnim?.NextStep() ?? 0;
          int y = (maxSize.Height - icon.Height) / 2;
          g.DrawImage(icon, x, y - offset);
          // The icon's hit area is 2 pixels wider on each side and spans the row's full height;
          // hovering it opens the test card.
          m_iconHitbox = new RectangleF(x - 2, 0, icon.Width + 4, maxSize.Height);
          x += icon.Width + Ruler.Spacing;
        }
        if (x >= maxSize.Width)
          return;

        var font = Theme.FontPrimary;
        var title = Item?.Title ?? string.Empty;
        var color = IsSelected ? Theme.TextAccentActiveColor : Theme.TextActiveColor;
        var titleSize = (Size)g.MeasureString(font, title);
        // The drawn title is trimmed to the remaining width, but x still moves past the title's
        // full measured width, so the duration is drawn only if it fits after the whole title.
        g.DrawText(font, color, x, (maxSize.Height - titleSize.Height) / 2, title.FitText(font, maxSize.Width - x));
        x += titleSize.Width + Ruler.Spacing;

        var duration = Item?.LastResult?.Duration ?? TimeSpan.Zero;
        // Zero or negative durations, including items with no result, show no duration text.
        if (duration.TotalMilliseconds <= 0)
          return;
        // Rounded to whole milliseconds, so 12.6 ms shows as "13 ms".
        var text = $"{duration.TotalMilliseconds:0} ms";
        var size = (Size)g.MeasureString(font, text);
        if (x + size.Width <= maxSize.Width)
          g.DrawText(font, m_durationTextColor, x, (maxSize.Height - size.Height) / 2, text);
      }

      protected Image GetResultIcon()
      {
        // The clear icon is the default; once a result exists it is replaced by the passed or
        // failed icon. If the clear icon can't be found, the result icons aren't looked up, and a
        // null image makes DrawItem skip the icon.
        if (Theme.TryGetIcon(Icons.TestCaseClear, out Icon clear, m_itemHover ? IconStyle.Hover : IconStyle.Default) && Item.LastResult.HasResult)
        {
          Icons icon = Item.LastResult.Success ? Icons.TestCasePassed : Icons.TestCaseFailed;
          Theme.TryGetIcon(icon, out clear, m_itemHover ? IconStyle.Hover : IconStyle.Default);
        }
        return clear;
      }
    }

    /// <summary>
    /// Creates an ItemDrawable for each row and binds the cell's test card, tooltips and commands
    /// onto it; these setters only notify, and the drawables repaint when the values reach them.
    /// </summary>
    protected class ItemCell(TreeGridView tree)
      : SiteItemCell<ItemDrawable, ITestItem>(tree)
    {
      #region bindings

      protected IMainTestCard m_testCardVM;
      public IMainTestCard TestCard
      {
        get => m_testCardVM;
        set
        {
          if (m_testCardVM ==  value)
          {
            return;
          }
          m_testCardVM = value;
          OnPropertyChanged(nameof(TestCard));
        }
      }

      protected string m_runManyTooltip;
      public string RunManyTooltip
      {
        get => m_runManyTooltip;
        set
        {
          string tooltip = value ?? string.Empty;
          if (m_runManyTooltip != tooltip)
          {
            m_runManyTooltip = tooltip;
            OnPropertyChanged(nameof(RunManyTooltip));
          }
        }
      }

      protected string m_runOneTooltip;
      public string RunOneTooltip
      {
        get => m_runOneTooltip;
        set
        {
          string tooltip = value ?? string.Empty;
          if (m_runOneTooltip != tooltip)
          {
            m_runOneTooltip = tooltip;
            OnPropertyChanged(nameof(RunOneTooltip));
          }
        }
      }

      #endregion

      protected override ItemDrawable CreateDrawable()
      {
        return new ItemDrawable(m_tree);
      }

      protected override void BindDrawable(ItemDrawable drawable, CellEventArgs args)
      {
        base.BindDrawable(drawable, args);
        drawable.TestCardBinding.Bind(this, c => c.TestCard);
        drawable.RunManyTooltipBinding.Bind(this, c => c.RunManyTooltip);
        drawable.RunOneTooltipBinding.Bind(this, c => c.RunOneTooltip);
        // The drawable's edit command is bound to the cell's rename command.
        drawable.Bind(d => d.EditOneCommand, this, c => c.RenameOneCommand);
        drawable.Bind(d => d.RemoveOneCommand, this, c => c.RemoveOneCommand);
      }
    }
  }
}
