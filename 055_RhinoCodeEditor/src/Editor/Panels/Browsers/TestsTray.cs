/*
 * Lists stored test groups and test cases in a browser tree, runs them, and shows each one's pass
 * or fail icon, duration and exception. Expanding a tree item traverses the StoredTestsLibrary and
 * builds group and case items, seeded with the library's last results. The run button drawn on a
 * hovered row calls RunTestCase(BaseBrowserItem), which hands the collected cases to the run
 * commands. A result goes through SetResults into the library first, then into the matching tree
 * item and its ancestor groups. Their Result setters raise PropertyChanged, so bound drawables
 * repaint. The _isRunningTests flag holds the tree in refresh mode for the length of a run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;
using Rhino.UI;

using RhinoCodeEditor.Components;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor.Panels.Browsers
{
  using BaseBrowserItem = BaseBrowserTreeTray<TestsTray>.BrowserTreeItem;
  using BaseBrowserLibraryTray = BaseBrowserLibraryTray<TestsTray, StoredTestsLibrary, StoredTestGroup, StoredTestCase>;
  using BaseBrowserTray = BaseBrowserTray<TestsTray>;
  using BaseBrowserTreeTray = BaseBrowserTreeTray<TestsTray>;

  internal sealed class TestsTray : BaseExplorerTray<TestsChangeDirectoryCommand, TestsOpenItemCommand,
    TemplatesAddItemCommand, TemplatesRenameItemCommand, TemplatesRemoveItemCommand>
  {
    private readonly RunTestCasesCommand _runTestCasesCommand;
    private readonly RunTestCaseCommand _runTestCaseCommand;
    private readonly TestsClearResultsCommand _clearTestResultsCommand;
    /// <summary>
    /// True only between the start of a run and its finally block; EndRefresh reads it to keep the
    /// refresh open.
    /// </summary>
    private bool _isRunningTests = false;

    public override BrowsersTray TrayType => BrowsersTray.Tests;
    /// <summary>
    /// False when no library is loaded or the library is not a StoredTestsLibrary.
    /// </summary>
    public bool HasResults => (m_library as StoredTestsLibrary)?.HasResults ?? false;

    /// <summary>
    /// UpdateState reacts to two of these scopes: TestsDirectoryChanged and TestResultsReset.
    /// </summary>
    public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange
      | StateScope.TestsDirectoryChanged | StateScope.LanguageSpecChanged | StateScope.TestResultsReset;

    private static readonly string s_runTestGroupTooltip = LOC.STR("Run Test Cases");
    private static readonly string s_runTestTooltip = LOC.STR("Run Test");

    public TestsTray(RCE rce, bool allowDirChange)
      : base(
        rce, LOC.STR("Tests"),
        rce.ActiveCommands.Find<TestsOpenItemCommand>(),
        rce.ActiveCommands.Find<TemplatesAddItemCommand>(),
        rce.ActiveCommands.Find<TemplatesRenameItemCommand>(),
        rce.ActiveCommands.Find<TemplatesRemoveItemCommand>(),
        allowDirChange ? rce.ActiveCommands.Find<TestsChangeDirectoryCommand>() : null, false)
    {
      StateScope |= StateScope.TestsDirectoryChanged;
      _runTestCasesCommand = rce.ActiveCommands.Find<RunTestCasesCommand>();
      _runTestCaseCommand = rce.ActiveCommands.Find<RunTestCaseCommand>();
      _clearTestResultsCommand = rce.ActiveCommands.Find<TestsClearResultsCommand>();

      // Each insert goes to index 0, so the calls run in reverse. The separator goes in first,
      // then clear pushes it to index 1, then run takes index 0, giving run, clear, separator at
      // the front. Both trays get them, so tests can be run and cleared in read-only mode too.
      m_fullTray.InsertSeparatorToTray(0, true);
      m_fullTray.InsertToTray(0, _clearTestResultsCommand.CreateButton(true), false);
      m_fullTray.InsertToTray(0, _runTestCasesCommand.CreateButton(true), false);

      m_readOnlyTray.InsertSeparatorToTray(0, true);
      m_readOnlyTray.InsertToTray(0, _clearTestResultsCommand.CreateButton(true), false);
      m_readOnlyTray.InsertToTray(0, _runTestCasesCommand.CreateButton(true), false);

      m_eventFilter = LibraryEventFilter.Setup;
    }

    /// <summary>
    /// Uses only the library's first path, so the library must be loaded and hold at least one
    /// path; First throws InvalidOperationException on an empty sequence.
    /// </summary>
    public Task<StoredTestCase[]> GetTestCasesAsync()
    {
      var library = (StoredTestsLibrary)m_library;
      var firstPath = library.GetPaths().First();

      return GetTestCasesAsync(firstPath);
    }

    /// <summary>
    /// Returns an empty array when no library is loaded; otherwise collects every case under the
    /// group, recursively.
    /// </summary>
    public async Task<StoredTestCase[]> GetTestCasesAsync(StoredTestGroup path)
    {
      if (HasLibrary)
      {
        var library = (StoredTestsLibrary)m_library;
        return await GetTestCases(library, path);
      }

      return [];
    }

    /// <summary>
    /// Cases run one after another, each awaited before the next. Every case is first reset to
    /// TestResult.Empty, so its row drops back to the plain icon with no duration until its new
    /// result arrives.
    /// </summary>
    public async Task RunTestCases(IEnumerable<StoredTestCase> testCases)
    {
      _isRunningTests = true;
      BeginRefresh();
      try
      {
        foreach (var testCase in testCases)
        {
          SetResults(testCase, TestResult.Empty);

          var testResult = await testCase.TryRunTestAsync();

          SetResults(testCase, testResult);
        }
      }
      finally
      {
        // The flag must be cleared before EndRefresh. Otherwise the override would just reopen the
        // refresh, and the base EndRefresh would never run.
        _isRunningTests = false;
        EndRefresh();
      }
    }

    public async Task RunTestCase(StoredTestCase testCase)
    {
      _isRunningTests = true;
      BeginRefresh();
      try
      {
        SetResults(testCase, TestResult.Empty);

        var testResult = await testCase.TryRunTestAsync();

        SetResults(testCase, testResult);
      }
      finally
      {
        _isRunningTests = false;
        EndRefresh();
      }
    }

    /// <summary>
    /// The library is updated first. The tree walk below reads group results back from the library,
    /// so they must already include this case.
    /// </summary>
    public void SetResults(StoredTestCase testCase, TestResult result)
    {
      var library = (StoredTestsLibrary)m_library;
      library.SetResults(testCase, result);

      SetResultsFromTestCase(m_root.Children.OfType<BaseBrowserItem>(), library, testCase, result);
    }

    /// <summary>
    /// RefreshAsync rebuilds the tree items, and ExpandShelfAsync reads each item's result from the
    /// now-cleared library.
    /// </summary>
    public Task ClearResultsAsync()
    {
      ((StoredTestsLibrary)m_library).ClearResults();

      return RefreshAsync();
    }

    /// <summary>
    /// Each cell gets RunTestCase as the callback for its run button.
    /// </summary>
    protected override BaseBrowserLibraryTray.LibraryCell CreateCell() => new ItemCell(RunTestCase);
    protected override ILibrary CreateLibrary(IStorageSite site, Uri directory, LanguageSpec languageSpec)
      => new StoredTestsLibrary(site, directory, languageSpec);

    protected override bool TryGetLibraryFilter(out ILibraryFilter filter)
    {
      filter = null;
      // No criteria, or ExplorerTrayCriteria.Any, returns false with a null filter.
      if (TryGetCriteria(out var criteria) && criteria != ExplorerTrayCriteria.Any)
      {
        filter = new SearchCriteriaLibraryFilter(criteria);
        return true;
      }

      return false;
    }

    protected override void EndRefresh()
    {
      // During a run, an EndRefresh call reopens the refresh instead of ending it. The refresh
      // stays open until RunTestCases or RunTestCase clears the flag in its finally block.
      if (_isRunningTests)
      {
        BeginRefresh();
        return;
      }

      base.EndRefresh();
    }
    /// <summary>
    /// Errors are logged and returned as a failed Result in a completed task instead of being
    /// thrown. The filtered overload below does the same.
    /// </summary>
    protected override Task<Result> ExpandPathItemAsync(BaseBrowserLibraryTray.LibraryPathItem item)
    {
      try
      {
        var library = (StoredTestsLibrary)m_library;
        var path = (StoredTestGroup)item.Path;
        var shelf = library.Traverse(path);

        return ExpandShelfAsync(item, shelf);
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error refreshing library item: {item} | {e}");

        return Task.FromResult(Result.Fail(e.Message, e));
      }
    }

    protected override Task<Result> ExpandPathItemAsync(BaseBrowserLibraryTray.LibraryPathItem item,
      ILibraryFilter filter)
    {
      try
      {
        var library = (StoredTestsLibrary)m_library;
        var path = (StoredTestGroup)item.Path;
        var shelf = library.Traverse(path, filter);

        return ExpandShelfAsync(item, shelf);
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error refreshing library item: {item} | {e}");

        return Task.FromResult(Result.Fail(e.Message, e));
      }
    }

    /// <summary>
    /// Replaces the item's children: all group items first, then all case items, each filtered by
    /// the base tray. An item gets a result only if the library has one stored; otherwise it keeps
    /// TestResult.Empty. The work is synchronous, so the task is already complete.
    /// </summary>
    private Task<Result> ExpandShelfAsync(BaseBrowserLibraryTray.LibraryPathItem item,
      LibraryShelf<StoredTestGroup, StoredTestCase> shelf)
    {
      item.Children.Clear();
      var library = (StoredTestsLibrary)m_library;

      foreach (var testGroup in FilterPaths(shelf.Paths))
      {
        var testItem = new TestGroupOrFixtureItem(testGroup);
        if (library.TryGetLastResults(testGroup, out var results))
          testItem.Result = results;

        item.Children.Add(testItem);
      }

      foreach (var testCase in FilterCodes(shelf.Codes))
      {
        var codeItem = new TestCaseItem(testCase);
        if (library.TryGetLastResults(testCase, out var results))
          codeItem.Result = results;

        item.Children.Add(codeItem);
      }

      return Task.FromResult(Result.Ok);
    }

    public override void UpdateState(RCE rce)
    {
      base.UpdateState(rce);

      // An embedded launch skips both reactions below.
      if (rce.LaunchOptions.Embedded)
        return;

      // A directory change takes precedence, so a results reset in the same change is not handled
      // separately. Neither task is awaited, so this method returns before they finish.
      if (rce.ActiveState.CurrentChange.TestsDirectoryChanged)
        ExploreAsync(rce, rce.ActiveState.TestsDirectory);
      else if (rce.ActiveState.CurrentChange.TestResultsReset)
        ClearResultsAsync();
    }

    public override void UpdateStyle(RCE rce)
    {
      base.UpdateStyle(rce);

      // The two command IDs serve as the icon IDs of the group and case run buttons. The theme is
      // rebuilt on every style update, so icons follow the active theme.
      m_dataCell.ItemTheme = new ItemTheme(_runTestCasesCommand.ID, _runTestCaseCommand.ID);
    }

    /// <summary>
    /// Called when a run button is released. A group runs every case found beneath it; a case runs
    /// alone; any other item does nothing. Exceptions are caught and logged here, because an async
    /// void method gives its caller no task to observe them.
    /// </summary>
    private async void RunTestCase(BaseBrowserItem item)
    {
      try
      {
        switch (item)
        {
          case TestGroupOrFixtureItem testGroupItem:
            var testCases = await GetTestCasesAsync(testGroupItem.Path);
            _runTestCasesCommand.Execute(new TestCasesCommandArgs(testCases));
            break;

          case TestCaseItem testCaseItem:
            _runTestCaseCommand.Execute(new TestCaseCommandArgs(testCaseItem.Code));
            break;

          default: return;
        }
      }
      catch (Exception e) { RhinoCode.Logger.Error($"Error collecting test cases to run | {e}"); }
    }

    /// <summary>
    /// The HashSet removes duplicates, so the array's order is not fixed. For example, group A
    /// holding case x and subgroup B holding x and y yields {x, y}.
    /// </summary>
    private async Task<StoredTestCase[]> GetTestCases(StoredTestsLibrary library, StoredTestGroup path)
    {
      var shelf = library.Traverse(path);
      var testCases = new HashSet<StoredTestCase>(shelf.Codes);
      foreach (var subPath in shelf.Paths)
        testCases.UnionWith(await GetTestCases(library, subPath));

      return [.. testCases];
    }

    /// <summary>
    /// Depth-first search for the first item whose Code equals testCase. On a match, it sets that
    /// item's result, refreshes its ancestor groups from the library, and returns true to stop the
    /// search. Groups passed without a match still get their result recomputed from the library.
    /// </summary>
    private bool SetResultsFromTestCase(IEnumerable<BaseBrowserItem> items, StoredTestsLibrary testsLibrary, StoredTestCase testCase, TestResult result)
    {
      foreach (var item in items)
      {
        switch (item)
        {
          case TestCaseItem testCaseItem:
            if (!testCaseItem.Code.Equals(testCase)) continue;

            testCaseItem.Result = result;

            if (testCaseItem.Parent is TestGroupOrFixtureItem parentGroupItem)
              UpdateGroupResult(parentGroupItem, testsLibrary);

            return true;

          case TestGroupOrFixtureItem testGroupItem:
            if (SetResultsFromTestCase(testGroupItem.Children.OfType<BaseBrowserItem>(), testsLibrary, testCase, result))
              return true;

            testGroupItem.Result = GetGroupResult(testsLibrary, testGroupItem);
            break;
        }
      }

      return false;
    }

    /// <summary>
    /// Walks up the parent chain, recomputing each enclosing group's result until the parent is no
    /// longer a group item.
    /// </summary>
    private static void UpdateGroupResult(TestGroupOrFixtureItem testGroupItem, StoredTestsLibrary testsLibrary)
    {
      testGroupItem.Result = GetGroupResult(testsLibrary, testGroupItem);
      if (testGroupItem.Parent is TestGroupOrFixtureItem parentGroupItem)
        UpdateGroupResult(parentGroupItem, testsLibrary);
    }

    /// <summary>
    /// Falls back to TestResult.Empty when the library has no stored result for the group's path.
    /// </summary>
    private static TestResult GetGroupResult(StoredTestsLibrary testsLibrary, TestGroupOrFixtureItem testGroupItem)
    {
      if (testGroupItem.Path is StoredTestGroup path && testsLibrary.TryGetLastResults(path, out var results))
        return results;

      return TestResult.Empty;
    }

    #region Models
    enum ResultItemState
    {
      Waiting,
      Running,
      Passed,
      Errored,
    }

    /// <summary>
    /// Lets ItemDrawable bind to Result changes whether the row is a group or a case.
    /// </summary>
    interface IResultItem : INotifyPropertyChanged
    {
      TestResult Result { get; set; }
    }

    sealed class TestGroupOrFixtureItem : BaseBrowserLibraryTray.LibraryPathItem<StoredTestGroup>,
      IResultItem
    {
      private TestResult _result = TestResult.Empty;
      public TestResult Result
      {
        get => _result;
        // Raises PropertyChanged on every assignment, even when the value is unchanged, so the
        // bound drawable always invalidates.
        set { _result = value; OnPropertyChanged(); }
      }

      public TestGroupOrFixtureItem(StoredTestGroup path) : base(path, false) { }

      public event PropertyChangedEventHandler PropertyChanged;

      private void OnPropertyChanged([CallerMemberName] string memberName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }

    sealed class TestCaseItem : BaseBrowserLibraryTray.LibraryScriptItem<StoredTestCase>,
      IResultItem
    {
      private TestResult _result = TestResult.Empty;
      public TestResult Result
      {
        get => _result;
        set { _result = value; OnPropertyChanged(); }
      }

      public TestCaseItem(StoredTestCase code) : base(code)
      {
        // The icon is set only when the active theme has it; either way Values holds Image and
        // Title.
        if (ThemeRegistry.ActiveTheme.TryGetIcon("controls.tests.test", out var icon)) Image = icon;

        Values = [Image, Title];
      }

      public event PropertyChangedEventHandler PropertyChanged;

      private void OnPropertyChanged([CallerMemberName] string memberName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }

    /// <summary>
    /// Icons the active theme lacks stay null. DrawItem then skips the image, and TestIcon stays
    /// null too.
    /// </summary>
    sealed class ItemTheme : BaseBrowserLibraryTray.LibraryItemTheme
    {
      public readonly IconSet RunTestGroupIcon;
      public readonly IconSet RunTestIcon;
      public readonly Icon TestIcon;
      public readonly Icon PassedTestIcon;
      public readonly Icon FailedTestIcon;

      public readonly Color DurationTextColor = Colors.Black;

      public ItemTheme(string runGroupIconId, string runIconId)
      {
        var theme = ThemeRegistry.ActiveTheme;

        RunTestGroupIcon = new IconSet(runGroupIconId, IconSize.Compact);
        RunTestGroupIcon.UpdateTheme();

        RunTestIcon = new IconSet(runIconId, IconSize.Compact);
        RunTestIcon.UpdateTheme();

        if (theme.TryGetIcon("controls.tests.test", out var icon)) TestIcon = icon;
        if (theme.TryGetIcon("controls.tests.testPassed", out icon)) PassedTestIcon = icon;
        if (theme.TryGetIcon("controls.tests.testFailed", out icon)) FailedTestIcon = icon;

        // Replaces the black default with the theme's text color.
        DurationTextColor = theme.TextColor;
      }
    }

    /// <summary>
    /// Paints one row: result icon, title, duration and, while hovered, a run button.
    /// _runButtonRect is written during paint and read by the mouse handlers for hit testing, so
    /// clicks match the button's last drawn position.
    /// </summary>
    sealed class ItemDrawable : BaseBrowserLibraryTray.LibraryItemDrawable<BaseBrowserItem, ItemTheme>
    {
      private DualBinding<TestResult> _itemHasResultBinding;
      private readonly Action<BaseBrowserItem> _action;

      private bool _itemHover;
      private bool _runButtonHover;
      private RectangleF _runButtonRect = RectangleF.Empty;

      public ItemDrawable(Action<BaseBrowserItem> action) : base() { _action = action; }

      protected override void OnItemSet()
      {
        // The old binding is removed first, so Result changes on the previous item no longer
        // invalidate this drawable.
        if (_itemHasResultBinding is not null)
        {
          Bindings.Remove(_itemHasResultBinding);
          _itemHasResultBinding.Unbind();
        }
        // Any Result change on the item calls Invalidate, which repaints the row with the new
        // icon, duration and tooltip.
        if (m_item is IResultItem resultItem)
          _itemHasResultBinding = this.Bind(
            Binding.Delegate<ItemDrawable, TestResult>(
            null,
            (item, _) => item.Invalidate()),
            Binding.Property(resultItem, (IResultItem i) => i.Result), DualBindingMode.TwoWay);

        // Clearing the run button's rectangle and hover state stops a hit area from the previous
        // item matching before the next paint.
        _runButtonRect = RectangleF.Empty;
        _runButtonHover = false;

        base.OnItemSet();
      }

      protected override void OnMouseMove(MouseEventArgs e)
      {
        base.OnMouseMove(e);

        _itemHover = true;
        // Tests the rectangle from the last paint.
        _runButtonHover = _runButtonRect.Contains(e.Location);

        Invalidate();
      }
      protected override void OnMouseLeave(MouseEventArgs e)
      {
        base.OnMouseLeave(e);

        _itemHover = false;
        _runButtonHover = false;
        ToolTip = null;

        Invalidate();
      }
      protected override void OnMouseDown(MouseEventArgs e)
      {
        base.OnMouseDown(e);

        // A press on the run button is marked handled, so it is not treated as a normal press on
        // the row.
        if (_runButtonHover)
          e.Handled = true;
      }
      protected override void OnMouseUp(MouseEventArgs e)
      {
        base.OnMouseUp(e);

        // The action fires on release whenever the pointer is over the button, wherever the press
        // began.
        if (_runButtonHover)
          _action(Item);
      }

      protected override void OnPaint(PaintEventArgs e)
      {
        var maxSize = Size;

        switch (Item)
        {
          case TestGroupOrFixtureItem pathItem when pathItem.Path is StoredTestGroup path:
            // While over the run button, the tooltip shows the run text; otherwise it shows the
            // description plus any exception. Groups use an empty prefix.
            ToolTip = _runButtonHover ? s_runTestGroupTooltip : GetDescription(pathItem.Result, string.Empty);
            DrawTestGroup(e, maxSize, pathItem.Result, path.Title);
            break;

          case TestCaseItem codeItem when codeItem.Code is StoredTestCase code:
            ToolTip = _runButtonHover ? s_runTestTooltip : GetDescription(codeItem.Result, code.Description);
            DrawTestCase(e, maxSize, codeItem.Result, code.Title);
            break;

          default:
            ToolTip = string.Empty;
            DrawItem(e, maxSize);
            break;
        }
      }

      private void DrawTestGroup(PaintEventArgs e, Size maxSize, TestResult result, string title)
      {
        var styles = IconStyle.Default;
        // When not hovering, this ORs Default with itself and leaves it unchanged.
        styles |= _runButtonHover ? IconStyle.Hover : styles;
        // If the run icon set has no image for these styles, the row falls back to the base
        // drawing, without the run button or the duration.
        if (m_theme.RunTestGroupIcon.TryGetIcon(styles, out var image))
          DrawTestItem(e, maxSize, GetResultIcon(result), title, image, result);
        else
          DrawItem(e, maxSize, GetResultIcon(result), title);
      }

      private void DrawTestCase(PaintEventArgs e, Size maxSize, TestResult result, string title)
      {
        var styles = IconStyle.Default;
        styles |= _runButtonHover ? IconStyle.Hover : styles;
        if (m_theme.RunTestIcon.TryGetIcon(styles, out var image))
          DrawTestItem(e, maxSize, GetResultIcon(result), title, image, result);
        else
          DrawItem(e, maxSize, GetResultIcon(result), title);
      }

      private void DrawTestItem(PaintEventArgs e, Size maxSize, Image icon, string title,
        Image runIcon, TestResult result)
      {
        // The run button is drawn only while the row is hovered. The text area then shrinks so the
        // text cannot overlap the button. For example, a width of 200, a 16-pixel icon and a
        // padding of 4 give runX 180, leaving 176 for the text.
        if (_itemHover)
        {
          var graphics = e.Graphics;
          var runX = maxSize.Width - runIcon.Size.Width - Theme.LayoutPadding;
          // Integer division: a height of 24 and a 16-pixel icon give a y of 4.
          var runY = Convert.ToInt32((maxSize.Height - runIcon.Size.Height) / 2);

          maxSize = new Size(runX - Theme.LayoutPadding, maxSize.Height);

          DrawItem(e, maxSize, icon, title, result.Duration);

          _runButtonRect = new RectangleF(runX, runY, runIcon.Size.Width, runIcon.Size.Height);
          graphics.DrawImage(runIcon, _runButtonRect);
        }
        else { DrawItem(e, maxSize, icon, title, result.Duration); }
      }

      /// <summary>
      /// Lays out left to right: spacing, image, spacing, text, spacing, duration. It stops as soon
      /// as the next start would reach the available width.
      /// </summary>
      private void DrawItem(PaintEventArgs e, Size maxSize, Image image, string name, TimeSpan duration)
      {
        var graphics = e.Graphics;
        var index = Theme.LayoutSpacing;
        if (index >= maxSize.Width) return;

        if (image is not null)
        {
          var startY = Convert.ToInt32((maxSize.Height - image.Height) / 2F);
          graphics.DrawImage(image, index, startY);
          index += image.Width;
        }
        index += Theme.LayoutSpacing;
        if (index >= maxSize.Width) return;

        var font = SystemFonts.Default();
        var textSize = (Size)graphics.MeasureString(font, name);
        var textY = Convert.ToInt32((maxSize.Height - textSize.Height) / 2F);
        var brush = IsSelected ? ItemTheme.AccentActiveTextBrush : ItemTheme.ActiveTextBrush;
        // The text is cut to the remaining width with "...". The index below still advances by the
        // full measured width, so a cut title leaves no room and the duration is skipped.
        graphics.DrawText(font, brush, index, textY, name.FitText(font, maxSize.Width - index, "..."));
        index += textSize.Width;
        index += Theme.LayoutSpacing;
        if (index >= maxSize.Width) return;

        // A zero duration, as in TestResult.Empty, is never drawn, and a duration that does not
        // fit entirely is left out.
        if (duration.TotalMilliseconds > 0d)
        {
          var durationText = GetDuration(duration);
          var durationFont = SystemFonts.Default();
          var durationSize = (Size)graphics.MeasureString(durationFont, durationText);
          if ((index + durationSize.Width) > maxSize.Width) return;

          var durationY = Convert.ToInt32((maxSize.Height - durationSize.Height) / 2);
          graphics.DrawText(durationFont, m_theme.DurationTextColor, index, durationY, durationText);
        }
      }

      private Image GetResultIcon(TestResult result)
      {
        Image image = m_theme.TestIcon;
        // Empty shows the plain test icon; any other result shows the passed or failed icon.
        if (result != TestResult.Empty) image = result.Success ? m_theme.PassedTestIcon : m_theme.FailedTestIcon;

        return image;
      }

      /// <summary>
      /// Whole minutes, then seconds only when nonzero, then milliseconds always. For example,
      /// 125.5 s gives "2m 5s 500ms", 0.75 s gives "750ms", and exactly 60 s gives "1m 0ms".
      /// </summary>
      private static string GetDuration(TimeSpan timeSpan)
      {
        var builder = new StringBuilder();

        if (timeSpan.TotalMinutes >= 1)
        {
          builder.Append((int)timeSpan.TotalMinutes);
          builder.Append("m ");
        }
        if (timeSpan.Seconds > 0)
        {
          builder.Append(timeSpan.Seconds);
          builder.Append("s ");
        }

        builder.Append(timeSpan.Milliseconds);
        builder.Append("ms");

        return builder.ToString();
      }

      private static string GetDescription(TestResult result, string prefix)
      {
        var builder = new StringBuilder();
        builder.Append(prefix);

        // When the result holds an exception, its full text follows the prefix on a new line.
        if (result.TryGetException(out var exception))
        {
          builder.AppendLine();
          builder.Append(exception.ToString());
        }

        return builder.ToString();
      }
    }

    sealed class ItemCell : BaseBrowserLibraryTray.LibraryItemCell<ItemDrawable, BaseBrowserItem, ItemTheme>
    {
      private readonly Action<BaseBrowserItem> _action;

      /// <summary>
      /// Every drawable this cell creates gets the same run callback.
      /// </summary>
      public ItemCell(Action<BaseBrowserItem> action) : base() { _action = action; }

      protected override ItemDrawable CreateDrawable() => new ItemDrawable(_action);
    }
    #endregion
  }
}
