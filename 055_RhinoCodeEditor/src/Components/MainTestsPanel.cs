/*
 * Shows a tree of tests and their last results, with header buttons and a search box all bound
 * through data-context bindings to an IMainTesting model. When the model's HasLibrary changes,
 * SwapContents either puts the search tray and tree into the container or empties it. The panel
 * caches the current MainTestingVM so it can subscribe to that model's Tree collection, reload the
 * tree on every change, and unsubscribe when the data context moves on. ItemCell creates one
 * ItemDrawable per row, and each one paints the result icon, title, duration and, on hover, a run
 * button. Every drawable shares one ItemCard, which pops up with the pass or fail header and the
 * traceback when the icon is hovered, while ItemImageBounce makes a failed item's icon bounce.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.UI;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Testing;
using Rhino.UI;
using TextAlignment = Eto.Drawing.TextAlignment;
using PictureProcessor = RhinoCodeEditor.UI.PictureProcessor;
#pragma warning disable CS1591

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// Every control is bound to IMainTesting through the data context, so whichever model is
  /// assigned as DataContext drives the whole panel.
  /// </summary>
  internal class MainTestsPanel : BaseBrowserPanelWithTree
  {
    /// <summary>
    /// This is the only cell of the tree's single column, and it passes the theme on to the row
    /// drawables (see OnThemeChanged).
    /// </summary>
    protected readonly ItemCell m_dataCell;
    protected readonly SearchBoxTray m_searchTextTray;
    protected readonly ControlBoardTipCard m_tipCard;
    /// <summary>
    /// A single hover card is shared by every row drawable; the panel owns it and disposes it.
    /// </summary>
    protected readonly ItemCard m_failCard;
    /// <summary>
    /// The subscribed model is kept apart from DataContext so its Tree handler can still be removed
    /// after DataContext has already changed.
    /// </summary>
    protected MainTestingVM? m_cachedvm;

    /// <summary> Initialize a new instance of the <see cref="MainTestsPanel"/> class. </summary>
    public MainTestsPanel(Window owner)
    {
      m_searchTextTray = new SearchBoxTray();
      m_tipCard = new ControlBoardTipCard(owner);

      m_tipCard.ThemeBinding.Bind(this, t => t.Theme);

      var tipButton = new ControlBoardTipDot(m_tipCard);
      tipButton.HeaderBinding.BindDataContext<IMainTesting>(m => m.Title);
      tipButton.MessageBinding.BindDataContext<IMainTesting>(m => m.HelpMessage);
      tipButton.CommandsBinding.BindDataContext<IMainTesting>(m => m.HelpCommands);
      tipButton.LearnMoreUriBinding.BindDataContext<IMainTesting>(m => m.HelpUri);
      // Inverse binding: the tip dot is visible only while the model has no library, so help is
      // offered in the empty state.
      tipButton.VisibleBinding.Inverse().BindDataContext<IMainTesting>(m => m.HasLibrary);
      tipButton.ThemeBinding.Bind(this, t => t.Theme);
      m_header.LeftTray.AddToTray(tipButton);

      // Each header button takes its command from the model through a data-context binding and
      // follows the panel theme.
      var runOrCancel = new PushButton(true);
      runOrCancel.CommandBinding.BindDataContext<IMainTesting>(m => m.RunOrCancelCommand);
      runOrCancel.ThemeBinding.Bind(this, t => t.Theme);
      m_header.RightTray.AddToTray(runOrCancel);

      var runManySelected = new PushButton(true);
      runManySelected.CommandBinding.BindDataContext<IMainTesting>(m => m.RunManySelectedCommand);
      runManySelected.ThemeBinding.Bind(this, t => t.Theme);
      m_header.RightTray.AddToTray(runManySelected);

      var clearTests = new PushButton(true);
      clearTests.CommandBinding.BindDataContext<IMainTesting>(m => m.ClearResultsCommand);
      clearTests.ThemeBinding.Bind(this, t => t.Theme);
      m_header.RightTray.AddToTray(clearTests);

      var reload = new PushButton(true);
      reload.CommandBinding.BindDataContext<IMainTesting>(m => m.ReloadCommand);
      reload.ThemeBinding.Bind(this, t => t.Theme);
      m_header.RightTray.AddToTray(reload);

      // The separator divides the run, clear and reload buttons from the directory buttons.
      m_header.RightTray.AddSeparatorToTray();

      var clearDir = new PushButton(true);
      clearDir.CommandBinding.BindDataContext<IMainTesting>(m => m.ClearDirectoryCommand);
      clearDir.ThemeBinding.Bind(this, t => t.Theme);
      m_header.RightTray.AddToTray(clearDir);

      var changeDir = new PushButton(true);
      changeDir.CommandBinding.BindDataContext<IMainTesting>(m => m.ChangeDirectoryCommand);
      changeDir.ThemeBinding.Bind(this, t => t.Theme);
      m_header.RightTray.AddToTray(changeDir);

      m_header.MessagesBinding.BindDataContext<IMainTesting>(m => m.Messages);

      // Two-way binding: typing writes SearchTerm back to the model, and any change the model
      // makes to SearchTerm appears in the box.
      m_searchTextTray.SearchBox.TextBinding.BindDataContext<IMainTesting>(m => m.SearchTerm, DualBindingMode.TwoWay);
      m_searchTextTray.SearchBox.PlaceholderTextBinding.BindDataContext<IMainTesting>(m => m.FilterPlaceHolderText);
      // Searching is disabled while no library is loaded.
      m_searchTextTray.SearchBox.EnabledBinding.BindDataContext<IMainTesting>(m => m.HasLibrary);
      m_searchTextTray.ClearCommandBinding.BindDataContext<IMainTesting>(m => m.ClearSearchCommand);
      m_searchTextTray.ThemeBinding.Bind(this, t => t.Theme);

      m_failCard = new ItemCard(owner);
      m_failCard.ThemeBinding.Bind(this, c => c.Theme);
      // The cell receives the card so that every drawable it creates can show that same card.
      m_dataCell = new ItemCell(m_failCard);

      // Multiple selection feeds OnTreeSelectionChanged, which flags each selected row on the
      // model.
      m_treeControl.AllowMultipleSelection = true;
      // The tree is disabled whenever the model reports CanChange as false, and its rows come
      // straight from the model's Tree collection.
      m_treeControl.BindDataContext(c => c.Enabled, (IMainTesting m) => m.CanChange);
      m_treeControl.BindDataContext(c => c.DataStore, (IMainTesting m) => m.Tree);
      m_treeControl.Columns.Add(new GridColumn
      {
        DataCell = m_dataCell,
        AutoSize = true,
        Resizable = false,
        Editable = false,
        Expand = true,
      });

      m_treeControl.Expanded += OnTreeItemExpanded;
      m_treeControl.Collapsed += OnTreeItemCollapsed;
      // A double-click runs the model's TestOpenItemCommand instead of acting on the clicked row
      // itself.
      m_treeControl.MouseDoubleClick += OnTreeDoubleClick;

      // when the testing library changes we need to swap out what we're binding to within the tree
      var contentBinding = Binding.Delegate<MainTestsPanel, bool>(
        null,
        (p, v) =>
        {
          // The getter is null, so this binding only pushes values from the model into the panel.
          p.SwapContents(v);
        });

      var testBinding = Binding.Property<IMainTesting, bool>(m => m.HasLibrary);
      // The model's HasLibrary drives SwapContents through the delegate binding; for example,
      // false empties the container.
      this.BindDataContext(contentBinding, testBinding);
      TitleBinding.BindDataContext<IMainTesting>(m => m.Title);
    }

    public void FocusSearchBox() => m_searchTextTray.SearchBox.Focus();

    /// <summary>
    /// Returns null when DataContext is not a MainTestingVM, so every caller checks for null.
    /// </summary>
    protected MainTestingVM? GetModel() => DataContext as MainTestingVM;

    protected override void OnDataContextChanged(EventArgs e)
    {
      base.OnDataContextChanged(e);

      // The identity check skips unsubscribing, resubscribing and DropVM's reload when the same
      // model is assigned again.
      if (DataContext is MainTestingVM vm)
      {
        if (ReferenceEquals(vm, m_cachedvm))
          return;

        CacheVM(vm);
      }
      else
      {
        // Any other context, null included, drops the cached model and its handler.
        DropVM();
      }
    }

    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();
      // The shared cell has no theme binding, so the theme is pushed to it here.
      m_dataCell.Theme = Theme;
    }

    protected override void OnTreeSelectionChanged(object? sender, EventArgs e)
    {
      MainTestingVM? model = GetModel();
      if (model is not null)
      {
        // Clearing the model's selection before flagging rows makes the model match the tree
        // exactly, including when nothing is selected.
        model.UnSelect();

        foreach (object item in m_treeControl.SelectedItems)
        {
          if (item is MainTestingVM.TestTreeItem tvTreeItem)
            tvTreeItem.IsSelected = true;
        }
      }
    }

    /// <summary>
    /// Async void handler: the try/catch keeps failures from escaping into the UI loop, and they
    /// are logged instead.
    /// </summary>
    protected async void OnTreeItemExpanded(object? sender, TreeGridViewItemEventArgs e)
    {
      try
      {
        if (e.Item is MainTestingVM.TestTreeItem libraryItem)
        {
          // With no model, awaiting the null result throws and the catch logs it; on success the
          // row is reloaded so its newly loaded children appear.
          if ((await GetModel()?.ExpandItem(libraryItem)!).Success)
          {
            m_treeControl.ReloadItem(e.Item);
          }
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error expanding test tree item | {ex}");
      }
    }

    protected async void OnTreeItemCollapsed(object? sender, TreeGridViewItemEventArgs e)
    {
      try
      {
        if (e.Item is MainTestingVM.TestTreeItem libraryItem)
        {
          // This mirrors expansion: a successful reduce reloads the row so that its children are
          // redrawn.
          if ((await GetModel()?.ReduceItem(libraryItem)!).Success)
          {
            m_treeControl.ReloadItem(e.Item);
          }
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error reducing test tree item | {ex}");
      }
    }

    protected async void OnTreeDoubleClick(object? sender, MouseEventArgs e)
    {
      try
      {
        // With no model or no command, awaiting the null result throws and the catch below logs
        // it.
        await (GetModel()?.TestOpenItemCommand?.Execute()!);
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error when opening test tree item | {ex}");
      }
    }

    /// <summary>
    /// A fresh table holds the tray above the tree each time a library appears; with no library the
    /// container is left with no content.
    /// </summary>
    protected void SwapContents(bool hasLibrary)
    {
      if (hasLibrary)
      {
        m_container.Content = new TableLayout
        {
          Rows =
          {
            m_searchTextTray,
            m_treeControl,
          },
        };
      }
      else
      {
        m_container.Content = null;
      }
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
      // Both cards were created by this panel, so they are disposed only on explicit disposal.
      if (disposing)
      {
        m_failCard.Dispose();
        m_tipCard.Dispose();
      }

      base.Dispose(disposing);
    }

    private void CacheVM(MainTestingVM vm)
    {
      // DropVM runs first so a previous model's handler is never left attached.
      DropVM();
      m_cachedvm = vm;
      // Any change to the model's tree collection triggers a full reload through
      // OnModelDataExpanded.
      m_cachedvm.Tree.CollectionChanged += OnModelDataExpanded;
    }

    private void DropVM()
    {
      if (m_cachedvm is not null)
      {
        // The handler is removed before the reference is forgotten, because after this line the
        // old model can no longer be reached.
        m_cachedvm.Tree.CollectionChanged -= OnModelDataExpanded;
        m_cachedvm = null;
        // Unless a new model already supplies the store, it is cleared, and the tree is reloaded so
        // that no rows from the dropped model remain on screen.
        if (DataContext is not MainTestingVM)
          m_treeControl.DataStore = null;
        m_treeControl.ReloadData();
      }
    }

    /// <summary>
    /// Runs for every kind of collection change, not only expansion.
    /// </summary>
    private void OnModelDataExpanded(object? sender,
      System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      // turn off interaction so data isn't touched while we work
      m_treeControl.Enabled = false;
      // require the drawing cache be reset
      m_treeControl.ReloadData();
      // Return interaction to the tree
      m_treeControl.Enabled = true;
    }

    /// <summary>
    /// The hover card shows a coloured header reading TEST, PASS or FAIL, an optional traceback or
    /// group failure count, and then the item's path beside its icon.
    /// </summary>
    protected class ItemCard : MessageCard
    {
      protected Image? m_image;
      protected Font m_headerFont = null!;
      protected Font m_tipFont = null!;
      protected bool m_hasTraceback;
      /// <summary>
      /// These delays are used only when there is no traceback; a card with a traceback shows and
      /// hides immediately.
      /// </summary>
      protected int m_showdelay = 900;
      protected int m_hidedelay = 300;
      protected string m_itemHeader = Localization.LocalizeString("TEST", 899);
      protected string m_passHeader = Localization.LocalizeString("PASS", 900);
      protected string m_failHeader = Localization.LocalizeString("FAIL", 901);
      /// <summary>
      /// The border width is counted twice in the size math, once for each side.
      /// </summary>
      protected int m_border = 1;
      protected StoredTestResult m_result = StoredTestResult.Empty;
      protected string m_description = string.Empty;
      protected string m_traceback = string.Empty;

      public ItemCard(Window owner)
        : base(owner) => m_padding = new Padding(8, 5);

      public void ShowInfo(
        Point position,
        MainTestingVM.TestTreeItem item,
        Image? image)
      {
        if (item is null)
          return;

        m_result = item.LastResult;
        m_image = image;
        m_description = item.Uri.ToPath();
        // GetCardKind reads m_result, so m_result must be set first; a traceback is looked up only
        // for failed results.
        m_traceback = GetCardKind() == MessageKind.Error ? GetTraceback(item) : string.Empty;
        m_hasTraceback = !string.IsNullOrWhiteSpace(m_traceback);

        // A failure with text appears at once; anything else waits m_showdelay (900).
        if (m_hasTraceback)
        {
          ShowCard(position);
        }
        else
        {
          ShowCardLater(position, m_showdelay);
        }
      }

      public void Hide()
      {
        // Hiding follows the same rule, using the state left by the last ShowInfo.
        if (m_hasTraceback)
        {
          HideCard();
        }
        else
        {
          HideCardLater(m_hidedelay);
        }
      }

      protected override void OnThemeChanged()
      {
        base.OnThemeChanged();
        // The fonts start as null! and are set only here, so ComputeSize and DrawCard depend on a
        // theme having been applied.
        m_headerFont = Theme.FontPrimary.WithStyle(FontStyle.Bold);
        m_tipFont = Theme.FontMedium;
      }

      /// <summary>
      /// No result gives Default, a failed result gives Error, and a passed result gives Info;
      /// GetHeader follows the same three cases.
      /// </summary>
      protected MessageKind GetCardKind()
      {
        if (!m_result.HasResult)
        {
          return MessageKind.Default;
        }

        if (!m_result.Success)
        {
          return MessageKind.Error;
        }

        return MessageKind.Info;
      }

      protected string GetHeader()
      {
        if (!m_result.HasResult)
        {
          return m_itemHeader;
        }

        if (!m_result.Success)
        {
          return m_failHeader;
        }

        return m_passHeader;
      }

      /// <summary>
      /// Worked example: with padding 5/5, a header 16 tall, no traceback, a 16-pixel image and
      /// border 1, the height is 26 + 5 + 16 + 5 + 0 + 2 = 54. The width is the larger of the
      /// header width and image plus spacing plus description, then adds 8 + 8 + 2.
      /// </summary>
      protected override Size ComputeSize()
      {
        string header = GetHeader();
        Size headerSize = m_headerFont.MeasureString(header);
        int height = m_padding.Top + headerSize.Height + m_padding.Bottom;
        int width = headerSize.Width;
        int border = m_border * 2;

        using (FormattedText description = FormatDescription())
        {
          if (m_hasTraceback)
          {
            using (FormattedText traceback = FormatTraceBack())
            {
              Size textSize = traceback.Measure();
              height += m_padding.Top + textSize.Height + m_padding.Bottom;
              // The width becomes the wider of the header and the traceback.
              width = textSize.Width > width ? textSize.Width : width;
            }
          }

          Size size = description.Measure();
          // The image and spacing sit before the description on the same row.
          int w = m_image is not null ? m_image.Width + m_spacing.Width : 0;
          w += size.Width;
          width = w > width ? w : width;
          // When there is an image, its height is used even if the description is taller; the
          // extra m_border makes room for the divider under a traceback.
          height += m_padding.Top + (m_image?.Height ?? size.Height) + m_padding.Bottom + (m_hasTraceback ? m_border : 0) + border;
        }

        return new Size
        (
          m_padding.Left + width + m_padding.Right + border,
          height
        );
      }

      /// <summary>
      /// The drawing order follows ComputeSize: a header strip, an optional traceback with a
      /// divider, then the image and description.
      /// </summary>
      protected override void DrawCard(Graphics g, MessageCardLayout layout)
      {
        string header = GetHeader();
        Color backColor = Theme.GetMessageColor(GetCardKind());

        using (Pen border = new Pen(Theme.TipCardBorderColor, m_border))
        using (SolidBrush foreBrush = new SolidBrush(Theme.TipCardTextColor))
        using (SolidBrush msgBrush = new SolidBrush(Theme.MessageTextColor))
        using (SolidBrush backBrush = new SolidBrush(backColor))
        using (FormattedText description = FormatDescription())
        using (FormattedText traceback = FormatTraceBack())
        {
          description.ForegroundBrush = foreBrush;
          traceback.ForegroundBrush = foreBrush;

          Size headerSize = m_headerFont.MeasureString(header);

          // The whole card is filled with the field colour first, then a full-width header strip
          // is painted in the message colour.
          g.FillRectangle(Theme.TipCardFieldColor, layout.Bounds);
          g.FillRectangle(backBrush, new RectangleF(0, 0, Size.Width, m_padding.Top + headerSize.Height + m_padding.Bottom));

          int x = m_padding.Left;
          int y = m_padding.Top;
          g.DrawText(m_headerFont, msgBrush, x, y, header);

          y += headerSize.Height + m_padding.Bottom;

          if (m_hasTraceback)
          {
            y += m_padding.Top;
            Size size = traceback.Measure();
            g.DrawText(traceback, new Point(x, y));
            y += size.Height + m_padding.Bottom;
            // The divider spans the full card width, directly under the traceback's bottom
            // padding.
            g.DrawLine(border, 0, y, layout.Bounds.Width, y);
          }

          y += m_padding.Top;

          if (m_image is not null)
          {
            g.DrawImage(m_image, x, y);
            // The description moves right past the image and spacing, matching w in ComputeSize.
            x += m_image.Width + m_spacing.Width;
          }

          g.DrawText(description, new Point(x, y));
          // The outline uses the message colour, and its bottom-right corner is pulled in by twice
          // the border.
          g.DrawRectangle(backColor, new RectangleF(layout.Bounds.TopLeft, layout.Bounds.BottomRight - (m_border * 2)));
        }
      }

      /// <summary>
      /// The wrap width is the owner window's width, or 0 with no owner; the measurements in
      /// ComputeSize depend on it.
      /// </summary>
      protected FormattedText FormatDescription() => new FormattedText
      {
        Text = m_description,
        MaximumWidth = Owner?.Width ?? 0,
        Wrap = FormattedTextWrapMode.Word,
        Font = m_tipFont,
      };

      protected FormattedText FormatTraceBack() => new FormattedText
      {
        Text = m_traceback,
        MaximumWidth = Owner?.Width ?? 0,
        Wrap = FormattedTextWrapMode.Word,
        Font = m_tipFont,
      };

      /// <summary>
      /// A group reports how many tests failed in it, a leaf reports its exception text, and
      /// anything else gives an empty string, which suppresses the traceback block.
      /// </summary>
      protected static string GetTraceback(MainTestingVM.TestTreeItem? item)
      {
        if (item is null)
          return string.Empty;
        else if (item.IsExpandable)
        {
          int failCount = item.GetFailedCount();
          // For example, a failCount of 3 produces "3 tests failed in this group".
          return string.Format(Localization.LocalizeString("{0} tests failed in this group", 902), failCount);
        }
        else if (item.LastResult.TryGetException(out ExecuteException? ex))
          return ex.ToString().Trim();

        return string.Empty;
      }
    }

    /// <summary>
    /// The tween alternates between bouncing and resting: after m_pingCount pings it holds still
    /// for m_pingDelay, then bounces again, starting in the resting phase.
    /// </summary>
    protected class ItemImageBounce : Tween1F_Pong<float, EaseTween>
    {
      protected readonly int m_pingCount;
      protected readonly ulong m_pingDelay;
      protected ulong m_elapsed;
      protected int m_pings;
      protected bool m_delay = true;

      public ItemImageBounce(
        int pingCount,
        ulong delay,
        ulong duration,
        float min,
        float max)
        : base(new EaseTween(3, false, duration, min, max))
      {
        m_pingCount = pingCount;
        m_pingDelay = delay;
      }

      public override float NextStep()
      {
        if (m_delay)
        {
          // This is the time since the rest began; once it reaches m_pingDelay, the next call runs
          // the pong tween.
          ulong elapse = GetElapsed() - m_elapsed;
          m_delay = elapse < m_pingDelay;
          m_pings = 0;
          // While resting, the ping counter is reset and the curve is held at its start input.
          return m_func.Compute(0);
        }

        return base.NextStep();
      }

      protected override void OnPinged()
      {
        base.OnPinged();
        m_pings++;
        // For example, with pingCount 2, the second ping switches to resting and records the
        // current time as the rest's start.
        m_delay = m_pings >= m_pingCount;
        m_elapsed = m_delay ? GetElapsed() : 0;
      }
    }

    /// <summary>
    /// Each row control binds to its TestTreeItem, paints it, and tracks hover over the icon and
    /// run button; as an IPicture it lets PictureProcessor animate the bounce.
    /// </summary>
    protected class ItemDrawable :
      LibraryItemDrawable<MainTestingVM.TestTreeItem>,
      IPicture
    {
      protected readonly ItemCard m_card;
      protected readonly IconSet m_runGroupIcon = new IconSet("editor.browsers.tests.runGroup", IconSize.Compact);
      protected readonly IconSet m_runCaseIcon = new IconSet("editor.browsers.tests.runCase", IconSize.Compact);
      protected readonly IconSet m_testIcon = new IconSet("editor.browsers.tests.test", IconSize.Compact);
      protected readonly IconSet m_passIcon = new IconSet("editor.browsers.tests.testPassed", IconSize.Compact);
      protected readonly IconSet m_failIcon = new IconSet("editor.browsers.tests.testFailed", IconSize.Compact);

      private static readonly string s_runManyTooltip = Localization.LocalizeString("Run Test Cases", 903);
      private static readonly string s_runOneTooltip = Localization.LocalizeString("Run Test", 904);

      protected StoredTestResult m_result = StoredTestResult.Empty;
      protected bool m_canrun;
      protected bool m_itemHover;
      protected bool m_runButtonHover;
      protected RectangleF m_runButtonRect = RectangleF.Empty;
      protected Color m_durationTextColor = Colors.Black;

      protected RectangleF m_imageHitbox = Rectangle.Empty;
      protected ItemImageBounce? m_imageAnim;

      /// <summary>
      /// Frames are reported only while a bounce exists and still has steps; NextFrame only
      /// repaints, and DrawItem advances the tween.
      /// </summary>
      bool IPicture.HasFrames => m_imageAnim?.HasSteps ?? false;

      void IPicture.NextFrame()
      {
        if (HasItem)
          Invalidate();
      }

      public StoredTestResult LastResult
      {
        get => m_result;
        set
        {
          // Equal results, even when their durations differ, do not trigger a repaint.
          if (ReferenceEquals(m_result, value))
            return;

          // there's a lot of DeepEquals that will make TestResults equal.
          // So we'll ignore duration here for now.
          if (m_result?.Equals(value) ?? false)
            return;

          // A null value becomes Empty, so drawing code never has to handle a null result.
          m_result = value ?? StoredTestResult.Empty;
          OnPropertyChanged(nameof(LastResult));
          Invalidate();
        }
      }

      public bool CanRunTests
      {
        get => m_canrun;
        set
        {
          if (m_canrun != value)
          {
            m_canrun = value;
            OnPropertyChanged(nameof(CanRunTests));
            Invalidate();
          }
        }
      }

      public ItemDrawable(ItemCard card)
      {
        m_card = card;
        BindDataContext(c => c.LastResult, (MainTestingVM.TestTreeItem m) => m.LastResult);
        // These bindings copy the bound item's result and runnable state into the properties
        // above, and each change repaints the row.
        BindDataContext(c => c.CanRunTests, (MainTestingVM.TestTreeItem m) => m.CanRun);
      }

      protected override void OnThemeChanged()
      {
        base.OnThemeChanged();
        m_runGroupIcon.UpdateTheme(Theme);
        m_runCaseIcon.UpdateTheme(Theme);
        m_testIcon.UpdateTheme(Theme);
        m_passIcon.UpdateTheme(Theme);
        m_failIcon.UpdateTheme(Theme);
        m_durationTextColor = Theme.TextColor;
      }

      protected override void OnMouseMove(MouseEventArgs e)
      {
        base.OnMouseMove(e);
        m_itemHover = true;
        // The run button rectangle comes from the last hovered paint and stays empty until then.
        m_runButtonHover = m_runButtonRect.Contains(e.Location);

        // Hovering the icon shows the card; elsewhere in the row the card hides and a failed
        // result starts one bounce, which restarts only after the animation is cleared.
        if (Enabled && !m_runButtonHover && IsOverItem(e.Location))
        {
          if (m_imageHitbox.Contains(e.Location) && HasItem)
          {
            m_imageAnim = null;
            // The card is placed 5 pixels below the row's bottom-left corner, in screen
            // coordinates.
            Point imgPosition = PointToScreen(new Point(0, Size.Height + 5));
            m_card.ShowInfo(imgPosition, Item!, GetItemImage(IconStyle.Default));
          }
          else
          {
            m_card.Hide();

            if (m_imageAnim is null && LastResult.Failure)
            {
              // The bounce does 2 pings, rests for 1000, and runs each ping over 100 with an
              // offset from 0 to 4 that DrawItem subtracts to lift the icon.
              m_imageAnim = new ItemImageBounce(2, 1000, 100, 0f, 4f);
              // Registering with the processor is what drives the repeated frames.
              PictureProcessor.Instance.Draw(this);
            }
          }
        }
        else
        {
          m_imageAnim = null;
          m_card.Hide();
        }

        if (m_itemHover || m_runButtonHover)
          Invalidate();
      }

      protected override void OnMouseLeave(MouseEventArgs e)
      {
        base.OnMouseLeave(e);
        ToolTip = null;
        m_card.Hide();
        m_imageAnim = null;
        m_itemHover = false;
        m_runButtonHover = false;
        Invalidate();
      }

      protected override void OnMouseDown(MouseEventArgs e)
      {
        base.OnMouseDown(e);

        if (m_runButtonHover)
        {
          // The press on the run button is marked handled so that it is not processed further as
          // an ordinary row press.
          e.Handled = true;
        }
      }

      protected override async void OnMouseUp(MouseEventArgs e)
      {
        try
        {
          base.OnMouseUp(e);

          if (m_runButtonHover && CanRunTests)
          {
            // The test runs only on release over the button; with no item, awaiting null throws
            // and the catch logs it.
            await Item?.Run(null)!;
          }
        }
        catch (Exception ex)
        {
          RhinoCode.Logger.Error($"Error running test from tree item | {ex}");
        }
      }

      protected bool IsOverItem(PointF mouseLocation)
      {
        if (Width <= 0 || Height <= 0)
          return false;

        // The rectangle is inset by one pixel on each side; for example, a 200×24 row tests
        // against 198×22 at (1,1).
        RectangleF rect = new RectangleF(1, 1, Width - 2, Height - 2);
        return rect.Contains(mouseLocation);
      }

      protected override void OnPaint(PaintEventArgs e)
      {
        Size maxSize = Size;
        DrawTestItem(e, maxSize);
      }

      protected void DrawTestItem(
        PaintEventArgs e,
        Size maxSize)
      {
        // The tooltip appears only over the run button, with different text for a group and a
        // single test.
        ToolTip = m_runButtonHover
          ? IsExpandable
          ? s_runManyTooltip
          : s_runOneTooltip
          : null;

        IconSet icnSet = IsExpandable ? m_runGroupIcon : m_runCaseIcon;

        IconStyle style = IconStyle.Default;
        // When the run button isn't hovered, this ORs style with itself, leaving it at Default.
        style |= m_runButtonHover ? IconStyle.Hover : style;

        // The run button is drawn only when the item can run and the icon set has a matching icon.
        if (CanRunTests && icnSet.TryGetIcon(style, out Icon? runIcon))
        {
          DrawTestItem(
            e,
            maxSize,
            GetResultIcon(),
            runIcon);
        }
        else
        {
          DrawItem
          (
            e,
            maxSize,
            GetResultIcon()
          );
        }
      }

      protected void DrawTestItem(
        PaintEventArgs e,
        Size maxSize,
        Image icon,
        Image runIcon)
      {
        if (m_itemHover)
        {
          Graphics g = e.Graphics;

          // The run icon is right-aligned and vertically centred; for example, width 300, icon 16
          // and padding 4 give runX 280 and shrink the item area to 276.
          int runX = maxSize.Width - runIcon.Size.Width - Theme.LayoutPadding;
          int runY = (maxSize.Height - runIcon.Size.Height) / 2;
          maxSize = new Size(runX - Theme.LayoutPadding, maxSize.Height);

          DrawItem(e, maxSize, icon);

          // The rectangle is stored for hit-testing in OnMouseMove and only changes while the row
          // is hovered.
          m_runButtonRect = new RectangleF(runX, runY, runIcon.Size.Width, runIcon.Size.Height);
          g.DrawImage(runIcon, m_runButtonRect);
        }
        else
        {
          DrawItem(e, maxSize, icon);
        }
      }

      protected void DrawItem(
        PaintEventArgs e,
        Size maxSize,
        Image? image)
      {
        Graphics g = e.Graphics;
        int x = Theme.LayoutSpacing;

        // Each of these early returns stops drawing once no horizontal room is left.
        if (x >= maxSize.Width)
          return;

        if (image is not null)
        {
          float offset = m_imageAnim?.NextStep() ?? 0;
          int y = (int)Math.Round((maxSize.Height - image.Height) / 2.0);
          g.DrawImage(image, x, y - offset);
          // The hitbox is 2 pixels wider than the image on each side and covers the full row
          // height.
          m_imageHitbox = new RectangleF(x - 2, y, image.Width + 4, maxSize.Height);
          x += image.Width;
        }

        x += Theme.LayoutSpacing;

        if (x >= maxSize.Width)
          return;

        Font font = Theme.FontPrimary;
        Size nameSize = g.MeasureString(font, Title);
        Color textColor = IsSelected ? Theme.AccentActiveTextColor : Theme.ActiveTextColor;

        int ty = (int)Math.Round((maxSize.Height - nameSize.Height) / 2.0);
        // The title is shortened with "..." to fit the width that remains.
        g.DrawText(font, textColor, x, ty, Title.FitText(font, maxSize.Width - x, 3, "..."));
        // x advances by the full measured title width, so a shortened title usually leaves no room
        // for the duration.
        x += nameSize.Width;
        x += Theme.LayoutSpacing;

        if (x >= maxSize.Width)
          return;

        // The duration is drawn only when it is positive, and it is dropped entirely if it doesn't
        // fit.
        if (LastResult.Duration.TotalMilliseconds > 0)
        {
          string duration = LastResult.GetDuration();
          font = Theme.FontPrimary;
          Size durationSize = g.MeasureString(font, duration);

          if (x + durationSize.Width > maxSize.Width)
            return;

          int y = (maxSize.Height - durationSize.Height) / 2;
          g.DrawText(font, m_durationTextColor, x, y, duration);
        }
      }

      protected Image GetResultIcon()
      {
        // The plain test icon is the default, replaced by the pass or fail icon once a result
        // exists; hovering anywhere in the row switches to the hover style.
        Image icon = m_testIcon.GetIcon(m_itemHover ? IconStyle.Hover : IconStyle.Default);

        if (LastResult.HasResult)
        {
          icon = LastResult.Success
            ? m_passIcon.GetIcon(m_itemHover ? IconStyle.Hover : IconStyle.Default)
            : m_failIcon.GetIcon(m_itemHover ? IconStyle.Hover : IconStyle.Default);
        }

        return icon;
      }
    }

    protected class ItemCell :
      LibraryItemCell<ItemDrawable, MainTestingVM.TestTreeItem>
    {
      protected readonly ItemCard m_card;
      protected string? m_runGroupIconId;
      protected string? m_runCaseIconId;

      public ItemCell(ItemCard card) => m_card = card;

      /// <summary>
      /// Each drawable the cell creates receives the same shared card.
      /// </summary>
      protected override ItemDrawable CreateDrawable() => new ItemDrawable(m_card);
    }
  }
}
