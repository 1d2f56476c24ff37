/*
 * Provides the view model behind the editor's tests panel and a file-search prompt for the
 * Explorer. MainTestsVM builds on TestsAspect, which supplies the test items, and mirrors them
 * into an Eto tree collection: the tree is reloaded when the library expands and reset when it
 * reduces. It also exposes the card's localized strings, its set of commands, and the context
 * menus, which it builds from the optional IMainCommands. The nested TestCardVM turns a hovered
 * item's last result into a kind, a header and traceback text. It shows the card at once when
 * there is a traceback and after a delay otherwise.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Testing;
using Rhino.UI;

using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Models;
using RhinoCodeEditor.UI;
using ICommand = Rhino.Runtime.Code.Editor.Commands.ICommand;

namespace RhinoCodeEditor.Aspects
{
  /// <summary>
  /// Uses TreeTestItem as the item type so the items from TestsAspect can be handed straight to the
  /// Eto tree grid.
  /// </summary>
  public class MainTestsVM : TestsAspect<MainTestsVM.TreeTestItem>, IMainTests
  {
    public IEditorAspectCard Card { get; protected set; } = new AspectCardVM();

    public IMainTestCard TestCard
    {
      get => m_testCardVM;
      protected set => SetField(ref m_testCardVM, value);
    }

    public string SearchPlaceholder { get; protected set; } = Localization.LocalizeString("Search", 1338);

    public string RunManyTooltip { get; protected set; } = Localization.LocalizeString("Run Test Cases", 388);

    public string RunOneTooltip { get; protected set; } = Localization.LocalizeString("Run Test", 389);

    public string CardMessage { get; protected set; } = Localization.LocalizeString("Browse and run test scripts. Each script or subdirectory of scripts with prefix \"test_\" is treated as a single test or a group of tests.", 543);

    public virtual Uri CardUri { get; } = new("https://forum.example/t/regression-testing");

    /// <summary>
    /// Yields only the commands that are set, in this fixed order; unset commands are skipped.
    /// </summary>
    public IEnumerable<ICommand> CardCommands
    {
      get
      {
        if (ChangeDirectoryCommand != null)
          yield return ChangeDirectoryCommand;
        if (RunCommand != null)
          yield return RunCommand;
        if (RunManySelectedCommand != null)
          yield return RunManySelectedCommand;
        if (CancelRunCommand != null)
          yield return CancelRunCommand;
        if (ClearResultsCommand != null)
          yield return ClearResultsCommand;
        if (AddCodeCommand != null)
          yield return AddCodeCommand;
        if (ReloadCommand != null)
          yield return ReloadCommand;
        if (ClearDirectoryCommand != null)
          yield return ClearDirectoryCommand;
      }
    }

    /// <summary>
    /// True only while tips are enabled and no library is loaded; the setter raises a change only
    /// when the stored flag actually changes.
    /// </summary>
    public bool ShowPanelTipDots
    {
      get => m_showTips && !HasLibrary;
      set
      {
        if (m_showTips == value)
          return;

        m_showTips = value;
        OnPropertyChanged();
      }
    }

    public IMainCommands? Commands { get; set; }

    public TreeGridItemCollection Tree => m_tree;

    /// <summary>
    /// Holds the item rows shown by the tree grid; it is filled from m_items on expand and emptied
    /// on reduce, so it only holds rows while a library is expanded.
    /// </summary>
    protected readonly TreeCollection m_tree = [];

    protected IMainTestCard m_testCardVM = new TestCardVM();
    protected bool m_showTips = true;

    public MainTestsVM()
    {
      Title = Localization.LocalizeString("Tests", 542);

      // The getter of ShowPanelTipDots depends on HasLibrary, so a change to HasLibrary must also
      // raise a change for ShowPanelTipDots.
      Bind(() => { OnPropertyChanged(nameof(ShowPanelTipDots)); }, this, nameof(HasLibrary));
    }

    /// <summary>
    /// Returns false with a null menu when there is no library. Otherwise it builds the add
    /// commands for the library's first path; if Commands is null, it still returns true with an
    /// empty menu.
    /// </summary>
    public virtual bool TryGetAddMenu(out IGroupMenu? menu)
    {
      menu = null;

      if (HasLibrary)
      {
        var path = Library!.GetPaths().First();
        CommandGroupMenu parent = new("editor.tests.menu");

        if (Commands?.GetTestsAddCommands(this, path) is { } commands)
          foreach (var command in commands)
            parent.Add(new CommandMenu(command));

        menu = parent;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Items that carry a library path are checked first, then items that carry code; an item with
    /// neither gets no menu.
    /// </summary>
    public virtual bool TryGetMenu(ITestItem item, out IGroupMenu? menu)
    {
      menu = null;

      if (item.TryGet(out ILibraryPath? uri))
        return TryGetMenu(item, uri, out menu);

      if (item.TryGet(out ICode? code))
        return TryGetMenu(item, code, out menu);

      return false;
    }

    public bool TryGetDrag(ITestItem item, out DataObject? data) => item.TrySetDrag(BrowserTray.Tests, out data);

    /// <summary>
    /// Path menus get copy and reveal entries, then the add commands for that path; the result is
    /// true even when every entry is missing.
    /// </summary>
    protected virtual bool TryGetMenu(ITestItem item, ILibraryPath path, out IGroupMenu? menu)
    {
      CommandGroupMenu parent = new("editor.tests.path.menu");
      parent.AddIfNotNull(Commands?.GetTestsCopyPathOneCommand(item));
      parent.AddIfNotNull(Commands?.GetTestsRevealOneCommand(item));
      parent.AddSeparator();
      if (Commands?.GetTestsAddCommands(this, path) is { } commands)
        foreach (var command in commands)
          parent.Add(new CommandMenu(command));
      menu = parent;
      return true;
    }

    /// <summary>
    /// Code menus get open, rename and remove entries, then copy and reveal; AddIfNotNull skips any
    /// command that Commands did not supply.
    /// </summary>
    protected virtual bool TryGetMenu(ITestItem item, ICode code, out IGroupMenu? menu)
    {
      CommandGroupMenu parent = new("editor.tests.code.menu");
      parent.AddIfNotNull(OpenSelectedCommand);
      parent.AddIfNotNull(Commands?.GetTestsRenameOneCommand(item));
      parent.AddIfNotNull(Commands?.GetTestsRemoveOneCommand(item));
      parent.AddSeparator();
      parent.AddIfNotNull(Commands?.GetTestsCopyPathOneCommand(item));
      parent.AddIfNotNull(Commands?.GetTestsRevealOneCommand(item));
      menu = parent;
      return true;
    }

    /// <summary>
    /// The base class runs first, so the tree reloads from the item list it has just prepared.
    /// </summary>
    protected override void OnLibraryExpanded()
    {
      base.OnLibraryExpanded();
      m_tree.Reload(m_items);
    }

    protected override void OnLibraryReduced()
    {
      base.OnLibraryReduced();
      m_tree.Reset();
    }

    /// <summary>
    /// These factories let the base class build items as TreeTestItem; group and test items keep a
    /// reference to this view model.
    /// </summary>
    protected override TreeTestItem CreateItem(Uri uri) => new(uri);
    protected override TreeTestItem CreateItem(StoredTestGroup group) => new(this, group);
    protected override TreeTestItem CreateItem(StoredTest test) => new(this, test);

    /// <summary>
    /// Events raised by the base class are marshalled through the Eto application's Invoke, so
    /// bound UI reads happen on the UI thread.
    /// </summary>
    protected override void InvokeEvent(System.Action action) => Application.Instance.Invoke(action);

    /// <summary>
    /// The tree is disposed before the base class is disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
        m_tree.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// The explicit Expanded and Parent setters discard their values, so the grid cannot change
    /// either one; both stay owned by the base item.
    /// </summary>
    public class TreeTestItem : TestsAspect<TreeTestItem>.TestItem, ITreeGridItem<ITreeGridItem>
    {
      public TreeTestItem(MainTestsVM vm, StoredTestGroup group) : base(vm, group) { }
      public TreeTestItem(MainTestsVM vm, StoredTest test) : base(vm, test) { }
      public TreeTestItem(Uri uri) : base(uri) { }
      protected override string GetExpandErrorMessage() => Localization.LocalizeString("Error expanding path", 381);
      protected override string GetReduceErrorMessage() => Localization.LocalizeString("Error collapsing path", 382);
      #region ITreeItem

      public bool Expandable => IsExpandable;
      /// <summary>
      /// Count and the indexer read the base item's child list directly, so the grid sees the same
      /// children the aspect maintains.
      /// </summary>
      int IDataStore<ITreeGridItem>.Count => m_childs.Count;
      bool ITreeItem<ITreeGridItem>.Expanded { get => Expanded; set => _ = value; }
      ITreeGridItem? ITreeItem<ITreeGridItem>.Parent { get => Parent; set => _ = value; }
      ITreeGridItem IDataStore<ITreeGridItem>.this[int index] => m_childs[index];

      #endregion ITreeItem
    }

    protected class TestCardVM : CardVM, IMainTestCard
    {
      #region Properties

      /// <summary>
      /// Delays passed to ShowCardLater and HideCardLater when a card has no traceback.
      /// </summary>
      protected int m_showdelay = 900;
      protected int m_hidedelay = 300;
      protected string m_itemHeader = Localization.LocalizeString("TEST", 384);
      protected string m_passHeader = Localization.LocalizeString("PASS", 385);
      protected string m_failHeader = Localization.LocalizeString("FAIL", 386);

      protected ITestItem? m_item;
      protected MessageKind m_kind = MessageKind.Ok;
      protected string m_header = string.Empty;
      protected string m_description = string.Empty;
      protected string m_traceback = string.Empty;
      protected bool m_hasTraceback;
      protected Image? m_image;

      public ITestItem? TestItem
      {
        get => m_item;
        protected set => SetField(ref m_item, value);
      }
      public MessageKind Kind
      {
        get => m_kind;
        protected set
        {
          if (m_kind == value) return;
          m_kind = value; OnPropertyChanged();
        }
      }
      public string Header
      {
        get => m_header;
        protected set
        {
          // Null is stored as an empty string, so the bound text is never null.
          var v = value ?? string.Empty;
          if (m_header == v) return;
          m_header = v; OnPropertyChanged();
        }
      }
      public string Description
      {
        get => m_description;
        protected set
        {
          var v = value ?? string.Empty;
          if (m_description == v) return;
          m_description = v; OnPropertyChanged();
        }
      }
      public string Traceback
      {
        get => m_traceback;
        protected set
        {
          var v = value ?? string.Empty;
          if (m_traceback == v) return;
          m_traceback = v; OnPropertyChanged();
        }
      }
      public bool HasTraceback
      {
        get => m_hasTraceback;
        protected set
        {
          if (m_hasTraceback == value) return;
          m_hasTraceback = value; OnPropertyChanged();
        }
      }

      #endregion Properties

      public TestCardVM() { }

      #region Methods

      /// <summary>
      /// The order of steps matters. TestItem is set first because GetKind and GetHeader read
      /// m_item, and Kind is set before Traceback because the traceback is only fetched for errors.
      /// For example, a failed test with an ExecuteException gets Error, FAIL and the exception
      /// text, so it shows at once; a passed test gets Ok, PASS and no traceback, so it shows after
      /// m_showdelay.
      /// </summary>
      public void Show(Point location, ITestItem? item)
      {
        if (item is null)
          return;

        TestItem = item;
        Kind = GetKind();
        Header = GetHeader();
        Description = item.Uri.ToNormPath();
        Traceback = (Kind is MessageKind.Error) ? GetTraceback(item) : string.Empty;
        HasTraceback = !string.IsNullOrWhiteSpace(m_traceback);
        if (m_hasTraceback)
          ShowCard(location);
        else
          ShowCardLater(location, m_showdelay);
      }

      /// <summary>
      /// Mirrors Show: a card with a traceback hides at once, and any other card hides after
      /// m_hidedelay.
      /// </summary>
      public void Hide()
      {
        if (m_hasTraceback)
          HideCard();
        else
          HideCardLater(m_hidedelay);
      }

      /// <summary>
      /// A missing item or a missing result maps to Information, a failed result to Error, and
      /// anything else to Ok.
      /// </summary>
      protected MessageKind GetKind()
      {
        if (m_item is null)
          return MessageKind.Information;

        var result = m_item.LastResult;
        if (!result.HasResult)
          return MessageKind.Information;

        if (!result.Success)
          return MessageKind.Error;

        return MessageKind.Ok;
      }

      /// <summary>
      /// Uses the same branches as GetKind: an item without a result shows the neutral TEST header,
      /// and an item with a result shows FAIL or PASS.
      /// </summary>
      protected string GetHeader()
      {
        if (m_item is null)
          return string.Empty;

        var result = m_item.LastResult;
        if (!result.HasResult)
          return m_itemHeader;

        if (!result.Success)
          return m_failHeader;

        return m_passHeader;
      }

      /// <summary>
      /// An expandable group reports its failed count instead of an exception; for example, with a
      /// count of 3 the localized format receives 3. A single test returns its ExecuteException
      /// text trimmed, or an empty string when there is none.
      /// </summary>
      protected static string GetTraceback(ITestItem item)
      {
        if (item is null)
          return string.Empty;

        if (item.IsExpandable)
        {
          var count = item.GetFailedCount();
          return string.Format(Localization.LocalizeString("{0} tests failed in this group", 387), count);
        }

        if (item.LastResult.TryGetException<ExecuteException>(out var exception))
        {
          return exception.ToString().Trim();
        }

        return string.Empty;
      }

      #endregion Methods
    }
  }

  /// <summary>
  /// Searches the editor's Explorer for files and offers a command to open each match.
  /// </summary>
  public class FilePromptVM<TEditor> : SitePromptAspect<TEditor, IExplorerAspect> where TEditor :IMainEditor
  {
    /// <summary>
    /// Starts with project enumeration excluded; the two toggle commands created here can change
    /// that later.
    /// </summary>
    public FilePromptVM(TEditor editor) : base(editor, editor.Explorer, EnumerateProjectKind.Exclude)
    {
      ToggleEnumerateProjectsCommand = new RhinoCodeEditor.Commands.Main.ToggleEnumProjectsOnlyCommand(this);
      ToggleEnumerateAnyCommand = new RhinoCodeEditor.Commands.Main.ToggleEnumAnyCommand(this);
      Prompt = Localization.LocalizeString("Search for files in Explorer", 390);
    }

    /// <summary>
    /// The label is the code's URI string built against the Explorer library base, or empty when
    /// the Explorer has no library; a command is created for every code item.
    /// </summary>
    protected override bool TryCreateCommand(TEditor editor, ICode code, out ICommand? command)
    {
      var text = m_editor.Explorer.HasLibrary ? CommandHelpers.GetCodeUriString(m_editor.Explorer.Library!.Base, code) : string.Empty;
      command = new RhinoCodeEditor.Commands.Main.CodeOpenOneCommand<TEditor>(editor, code, text);
      return true;
    }

    protected override void InvokeEvent(System.Action action) => Application.Instance.Invoke(action);

    /// <summary>
    /// Disposes the two toggle commands created in the constructor before the base class is
    /// disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        ((IDisposable?)ToggleEnumerateProjectsCommand)?.Dispose();
        ((IDisposable?)ToggleEnumerateAnyCommand)?.Dispose();
      }
      base.Dispose(disposing);
    }
  }
}
