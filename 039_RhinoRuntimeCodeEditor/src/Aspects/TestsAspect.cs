using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Testing;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Provides a base tests aspect.
/// </summary>
public abstract class TestsAspect<TItem> : SiteAspect<IStoredTestsLibrary, TestsFilterAspect, TItem, ITestItem, StoredTestShelf, StoredTestGroup, StoredTest>,
    ITestsAspect, ILibraryAspect<ITestItem>, ITestAspectOfCode
    where TItem : TestsAspect<TItem>.TestItem
{
    /// <summary>
    /// Holds an instance of an <see cref="ILanguagesAspect"/> using in this aspect.
    /// </summary>
    protected ILanguagesAspect m_languages;

    /// <inheritdoc />
    public ILanguagesAspect Languages
    {
        get => m_languages;
        set
        {
            if (m_languages == value)
                return;
            m_languages = value;

            OnPropertyChanged();
        }
    }

    /// <summary>
    /// This is the job being executed or cancelled.
    /// </summary>
    /// <remarks> It is <see langword="null"/> when no job is executing. </remarks>
    protected CancellationTokenSource m_job;

    /// <summary>
    /// Holds what kind of filter is currently being used to select the visible results or
    /// <see langword="null"/> if all of them are visible.
    /// </summary>
    protected TestsFilterKind? m_resultFilter;

    /// <summary>
    /// Holds a value indicating if the aspect is waiting for the cancellation to complete.
    /// </summary>
    protected bool m_cancelling;

    protected TestingState m_status = TestingState.Idle;

    /// <summary>
    /// Holds a value indicating if the model is owner of the busy state (<see cref="TestingState.Running"/> or <see cref="TestingState.Cancelling"/>).
    /// </summary>
    /// <remarks>
    /// This property is <see langword="null"/> when not running or cancelling the tests.
    /// </remarks>
    protected bool? m_modelOwnsBusy;

    /// <summary>
    /// Provides a base constructor for the tests aspect.
    /// </summary>
    protected TestsAspect()
    {
        m_eventFilter = LibraryEventFilter.Codes;
        Bind(() => OnPropertyChanged(nameof(Status)), this, nameof(IsLibraryChanging));
        Bind(() => OnPropertyChanged(nameof(Status)), this, nameof(HasLibrary));
        Bind(() => OnPropertyChanged(nameof(IsMutable)), this, nameof(HasLibrary));
        Bind(() => OnPropertyChanged("CanOrHasLibrary"), this, nameof(HasLibrary));
        Bind(() => OnPropertyChanged("CanChangeDirectory"), this, nameof(HasLibrary));
        Bind(() => OnPropertyChanged("CanChangeDirectory"), this, nameof(IsLibraryChanging));
        Bind(OnResultsChanged, this, nameof(HasLibrary));
        Bind(() => RefreshLibrary(), m_filters, "Kind");
    }

    /// <inheritdoc/>
    public TestingState Status
    {
        // Empty wins over every other state when no library is loaded, and Refreshing wins over
        // the stored status while the library changes, so m_status only shows once a library is
        // present and stable.
        get => HasLibrary switch
        {
            false => TestingState.Empty,
            true when IsLibraryChanging => TestingState.Refreshing,
            _ => m_status,
        };
        protected set
        {
            if (m_status == value)
                return;
            m_status = value;
            // Every non-idle state pushes a progress message under the same id, so Running
            // followed by Cancelling replaces the message rather than stacking a second one; going
            // back to Idle pops it.
            if (m_status != TestingState.Idle)
                LibraryMessages.Push(new ProgressMessage(m_statusMsgId, (ProgressMessageKind)m_status));
            else
                LibraryMessages.Pop(m_statusMsgId);

            OnPropertyChanged();
        }
    }

    /// <inheritdoc />
    public virtual async Task Run(ProgressReporter reporter)
    {
        if (TestingState.Idle != Status)
            return;

        // The source is stored in m_job so that Cancel can reach it; it is disposed when this
        // method returns, which is why m_job is cleared before that happens.
        using var ts = new CancellationTokenSource();
        m_job = ts;
        await RunTests(reporter, ts.Token);
        m_job = null;
    }

    /// <inheritdoc />
    public virtual async Task Run(ProgressReporter reporter, CancellationToken token)
    {
        if (TestingState.Idle != Status)
            return;

        // The registration is discarded and never disposed, so the callback stays attached to the
        // caller's token after the run ends; a later cancel of that token calls Cancel, which
        // returns at once unless the status is Running.
        _ = token.Register(() => Cancel());
        await RunTests(reporter, token);
    }

    /// <inheritdoc />
    public virtual async Task Cancel()
    {
        if (TestingState.Running != Status)
            return;

        // The status is set before the cancel is signalled, so any item that checks for Running
        // during the cancel already sees Cancelling and does not start a nested cancel of its own.
        Status = TestingState.Cancelling;
        m_job?.Cancel();
        m_job = null;

        // The items are copied first because CancelCurrent awaits, and the live list may change
        // while each item is being cancelled.
        var arr_items = m_items.ToArray();
        foreach (TItem i in arr_items)
            await ((IParentOnly)i).CancelCurrent();
    }

    /// <inheritdoc />
    public virtual Task Clear()
    {
        DropResults();
        OnResultsChanged();
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public override async Task<bool> Reload()
    {
        // Unselect comes first so that no selected item outlives the tree being replaced; the
        // results are cleared before the base reload so that stale results are not shown against
        // the new tree.
        m_items.UnSelect();
        await Clear();
        return await base.Reload();
    }

    /// <inheritdoc />
    public override IEnumerable<LanguageRegistryEntry> GetAddLanguages()
    {
        return IsMutable
             ? RhinoCode.Languages.QueryRegisteredExecutableWithTextEditor()
            : [];
    }

    /// <inheritdoc />
    public virtual IEnumerable<IScriptTemplate> GetAddTemplates(LanguageIdentity identity) => [];

    /// <inheritdoc />
    public override async Task<ILibraryShelf> GetBaseShelf()
    {
        // Open is awaited first so that the base queries run against a loaded library rather than
        // an empty one.
        await Open();
        return await base.GetBaseShelf();
    }

    /// <inheritdoc />
    public override async Task<ILibraryPath[]> GetPaths()
    {
        await Open();
        return await base.GetPaths();
    }

    /// <inheritdoc />
    public override async Task<ICode[]> GetCodes()
    {
        await Open();
        return await base.GetCodes();
    }

    /// <summary>
    /// Try to find an instance of a <see cref="StoredTest"/> matching the specified code.
    /// </summary>
    /// <param name="code">The code being searched.</param>
    /// <param name="test">On success it contains the instance of the script found.</param>
    /// <returns><see langword="true"/> if the code was found; otherwise, <see langword="false"/>.</returns>
    public bool TryFindTest(Code code, out StoredTest test)
    {
        test = null;
        if (!HasLibrary)
            return false;

        var c = m_library.FindCode(code);
        if (c is null)
            return false;

        test = c;
        return true;
    }

    /// <summary>
    /// Try to get the cached result of a test.
    /// </summary>
    /// <param name="test">The test to get the cached result.</param>
    /// <param name="result">On success it will contain the result cached store against the <paramref name="test"/>.</param>
    /// <returns><see langword="true"/> if there was a cached result; otherwise, <see langword="false"/>.</returns>
    public bool TryGetResult(StoredTest test, out TimedRunResult result) => TryGetCachedResult(test, out result);

    /// <summary>
    /// The item may not exist until its branch is expanded, so the tree is navigated to the test
    /// first. If the item still cannot be found, the result is not cached.
    /// </summary>
    async Task ITestAspectOfCode.SetResult(StoredTest test, TimedRunResult result)
    {
        await NavigateTo(test);
        if (TryFind(test, out TItem item))
            ((IParentOnly)item).SetResult(result);
    }

    /// <inheritdoc/>
    protected override TestsFilterAspect CreateFilterAspect() => new(this);

    /// <inheritdoc/>
    protected override async Task<IStoredTestsLibrary> CreateLibraryAsync(IStorageSite site, Uri directory)
    {
        // Testable languages are made ready before the site is queried so the library can
        // recognise test scripts in those languages.
        await PreloadTestingLanguages();

        var lib = site.Query(directory, LanguageSpec.Any);

        // A mutable storage library gets the mutable tests wrapper; any other library gets a
        // read-only one, and the choice decides IsMutable.
        return lib is IStorageSiteLibraryMutable mut
             ? new StoredTestsLibraryMutable(mut)
             : new StoredTestsLibrary(lib);
    }

    /// <summary>
    /// Runs the selected tests in the tree.
    /// </summary>
    /// <param name="reporter">An optional progress reporter that will publish progress messages to the observers.</param>
    /// <param name="token">The token to monitor for cancellation.</param>
    protected async Task RunTests(ProgressReporter reporter, CancellationToken token)
    {
        // The model takes ownership of the busy state first, so the per-item Begin/End calls made
        // during this run leave Status alone until the whole sequence has finished.
        m_modelOwnsBusy = true;
        Status = TestingState.Running;
        // Results from earlier runs are dropped so the tree only reflects this run.
        await Clear();

        // A snapshot is used because the awaited runs can change the item list.
        var arr = m_items.ToArray();
        foreach (TItem i in arr)
        {
            if (token.IsCancellationRequested)
                break;

            await ((IParentOnly)i).RunTests(reporter, token);
        }

        // Ownership is released before going back to Idle. This runs even after a cancel, so a
        // Cancelling status also ends as Idle here.
        m_modelOwnsBusy = null;
        Status = TestingState.Idle;
    }

    /// <summary>
    /// Gets a value indicating whether the library has any results cached.
    /// </summary>
    public bool HasResults => HasLibrary && m_testCache.Any();

    /// <summary>
    /// Gets a value indicating whether the library has any failed result cached.
    /// </summary>
    public bool HasFailedResults => HasLibrary && m_testCache.Any(p => p.Value.Failure);

    /// <inheritdoc/>
    protected override void OnLibraryExpanded()
    {
        (m_root as IParentOnly)?.SetResults();

        base.OnLibraryExpanded();
    }

    /// <inheritdoc/>
    protected override void OnLibraryChanged(ILibrary library)
    {
        // This relies on the declared order of TestingState: any state after Cancelling skips the
        // base reaction to a library change.
        if (Status > TestingState.Cancelling)
            return;

        base.OnLibraryChanged(library);
    }

    /// <inheritdoc cref="ILibraryAspect.TryGetSelected(out IEnumerable{ILibraryItem})"/>
    public bool TryGetSelected(out IEnumerable<TItem> selected)
    {
        selected = null;
        if (!HasLibrary)
            return false;

        var arr = m_items.TryGetSelected(out var sel) ? sel!.ToArray() : Array.Empty<TItem>();
        // An empty selection is reported as failure, so callers never get an empty sequence.
        if (arr.Length <= 0)
            return false;

        selected = arr;
        return true;
    }

    /// <inheritdoc/>
    IListAspect<ITestItem> ILibraryAspect<ITestItem>.Items => m_items;

    /// <inheritdoc/>
    bool ILibraryAspect<ITestItem>.TryGetFirstSelected(out ITestItem selected)
    {
        selected = null;
        if (TryGetFirstSelected(out var local))
        {
            selected = local;
            return true;
        }

        return false;
    }

    /// <inheritdoc/>
    bool ILibraryAspect<ITestItem>.TryGetSelected(out IEnumerable<ITestItem> selected)
    {
        selected = null;
        if (TryGetSelected(out var local))
        {
            selected = local;
            return true;
        }

        return false;
    }

    /// <inheritdoc/>
    bool ILibraryAspect<ITestItem>.TryFind(ILibraryPath path, out ITestItem item)
    {
        item = null;
        if (TryFind(path, out TItem found))
        {
            item = found;
            return true;
        }

        return false;
    }

    /// <inheritdoc/>
    bool ILibraryAspect<ITestItem>.TryFind(ICode code, out ITestItem item)
    {
        item = null;
        if (TryFind(code, out TItem found))
        {
            item = found;
            return true;
        }

        return false;
    }

    /// <inheritdoc/>
    ITestsFiltersAspect ITestsAspect.FiltersAspect => m_filters;

    /// <summary>
    /// Holds all results already been runned.
    /// </summary>
    protected readonly Dictionary<StoredTest, TimedRunResult> m_testCache = [];

    /// <summary>
    /// Try to get a cached result for a specified test.
    /// </summary>
    /// <param name="test">The test to get the result.</param>
    /// <param name="result">If result was founf, it will contains the cached result.</param>
    /// <returns><see langword="true"/> if the result was found; otherwise, <see langword="false"/>.</returns>
    protected bool TryGetCachedResult(StoredTest test, out TimedRunResult result) => m_testCache.TryGetValue(test, out result);

    /// <summary>
    /// Creates an cache an result for a specified <paramref name="test"/>.
    /// </summary>
    /// <param name="test">The test to work.</param>
    /// <param name="result">The result to cache against the test.</param>
    protected void CacheResult(StoredTest test, TimedRunResult result)
    {
        // The indexer overwrites, so running the same test twice keeps only the latest result.
        m_testCache[test] = result;
    }

    /// <summary>
    /// Erase the cached result for a specified test.
    /// </summary>
    /// <param name="test">The test to drop the result.</param>
    protected void DropResult(StoredTest test)
    {
        _ = m_testCache.Remove(test);
    }

    /// <summary>
    /// Performs a preload of all the registered testable languages.
    /// </summary>
    protected async Task PreloadTestingLanguages()
    {
        var arr = RhinoCode.Languages
            .QueryRegistered()
            .WhereTestCapable()
            .Select(e => (LanguageSpec)e.Id).ToArray();

        // With no languages aspect set, the preload does nothing and completes at once.
        await (m_languages?.WaitLanguageReadyAsync(arr) ?? Task.CompletedTask);
    }

    /// <summary>
    /// Raise the property changed events of the cache properties.
    /// </summary>
    protected void OnResultsChanged()
    {
        OnPropertyChanged("HasResults");
        OnPropertyChanged("HasFailedResults");
    }

    /// <summary>
    /// Set the tests model status as busy if the model does not own the busy state.
    /// </summary>
    protected void BeginItemBusy()
    {
        // When m_modelOwnsBusy is null or false, a single item run drives Status; while the model
        // owns the run, it is the only one that changes Status.
        if (!(m_modelOwnsBusy ?? false))
            Status = TestingState.Running;
    }

    /// <summary>
    /// Set the tests model status as not busy if the model does not own the busy state.
    /// </summary>
    protected void EndItemBusy()
    {
        if (!(m_modelOwnsBusy ?? false))
            Status = TestingState.Idle;
    }

    /// <summary>
    /// Set the tests model status as cancelling if the model does not own the busy state.
    /// </summary>
    protected void BeginItemCancel()
    {
        if (!(m_modelOwnsBusy ?? false))
            Status = TestingState.Cancelling;
    }

    /// <summary>
    /// Set the tests model status as not cancelling if the model does not own the busy state.
    /// </summary>
    protected void EndItemCancel()
    {
        if (!(m_modelOwnsBusy ?? false))
            Status = TestingState.Idle;
    }

    /// <summary>
    /// Erase the results cached and the tree nodes for a refresh.
    /// </summary>
    protected void DropResults()
    {
        // The cache is cleared even when there is no library; only the tree walk needs one.
        m_testCache.Clear();

        if (!HasLibrary)
            return;

        foreach (TItem i in m_items)
            ((IParentOnly)i).ClearResults();
    }

    /// <summary>
    /// Holds the guid bind to the status publish messages.
    /// </summary>
    protected readonly Guid m_statusMsgId = Guid.NewGuid();

#pragma warning disable IDE1006 // Naming Styles

    /// <summary>
    /// Holds the <see cref="ReloadCommand"/>.
    /// </summary>
    protected Rhino.Runtime.Code.Editor.Commands.ICommand m_reloadCmd;

    /// <summary>
    /// Holds the <see cref="RunOrCancelCommand"/>.
    /// </summary>
    protected Rhino.Runtime.Code.Editor.Commands.ICommand m_runOrCancelCmd;

    /// <summary>
    /// Holds the <see cref="RunCommand"/>.
    /// </summary>
    protected ICommand m_runCmd;

    /// <summary>
    /// Holds the <see cref="RunSelectedCommand"/>.
    /// </summary>
    protected ICommand m_runSelectedCmd;

    /// <summary>
    /// Holds the <see cref="RunManySelectedCommand"/>.
    /// </summary>
    protected ICommand m_runManySelectedCmd;

    /// <summary>
    /// Holds the <see cref="FilterResultsCommand"/>.
    /// </summary>
    protected ICommand m_filterResultsCmd;

    /// <summary>
    /// Holds the <see cref="ToggleFilterFailedCommand"/>.
    /// </summary>
    protected IToggleCommand m_filterFailedCmd;

    /// <summary>
    /// Holds the <see cref="CancelRunCommand"/>.
    /// </summary>
    protected ICommand m_cancelCmd;

    /// <summary>
    /// Holds the <see cref="ClearResultsCommand"/>.
    /// </summary>
    protected ICommand m_clearResultsCmd;

    /// <summary>
    /// Gets or sets a command that reloads the library from the directory.
    /// The command executes the <see cref="Reload"/> function.
    /// </summary>
    public ICommand ReloadCommand { get => m_reloadCmd; set { if (m_reloadCmd == value) return; m_reloadCmd = value; OnPropertyChanged(); } }

    /// <summary>
    /// Gets or sets a command that toggles tests running or current busy process canceling.
    /// This command executes both the Run() and Cancel() functions.
    /// </summary>
    public ICommand RunOrCancelCommand { get => m_runOrCancelCmd; set { if (m_runOrCancelCmd == value) return; m_runOrCancelCmd = value; OnPropertyChanged(); } }

    /// <summary>
    /// Gets or sets a command that runs the shelf tests.
    /// </summary>
    public ICommand RunCommand { get => m_runCmd; set { if (m_runCmd == value) return; m_runCmd = value; OnPropertyChanged(); } }

    /// <summary>
    /// Gets or sets a command that runs the selected shelves items.
    /// </summary>
    public ICommand RunSelectedCommand { get => m_runSelectedCmd; set { if (m_runSelectedCmd == value) return; m_runSelectedCmd = value; OnPropertyChanged(); } }

    /// <summary>
    /// Gets or sets a command that executes the tests related to specific items as selection.
    /// </summary>
    public ICommand RunManySelectedCommand { get => m_runManySelectedCmd; set { if (m_runManySelectedCmd == value) return; m_runManySelectedCmd = value; OnPropertyChanged(); } }

    /// <summary>
    /// Gets or sets a command that filters the visible results.
    /// </summary>
    public ICommand FilterResultsCommand { get => m_filterResultsCmd; set { if (m_filterResultsCmd == value) return; m_filterResultsCmd = value; OnPropertyChanged(); } }

    /// <summary>
    /// Gets or sets a command that toggles filtering of the failed results.
    /// </summary>
    public IToggleCommand ToggleFilterFailedCommand { get => m_filterFailedCmd; set { if (m_filterFailedCmd == value) return; m_filterFailedCmd = value; OnPropertyChanged(); } }

    /// <summary>
    /// Gets or sets a command that cancels any running tests job.
    /// </summary>
    public ICommand CancelRunCommand { get => m_cancelCmd; set { if (m_cancelCmd == value) return; m_cancelCmd = value; OnPropertyChanged(); } }

    /// <summary>
    /// Gets or sets a command that clears the testing results.
    /// </summary>
    public ICommand ClearResultsCommand { get => m_clearResultsCmd; set { if (m_clearResultsCmd == value) return; m_clearResultsCmd = value; OnPropertyChanged(); } }

    /// <summary>
    /// Provides a base class for a testable items in this aspect.
    /// </summary>
    public abstract class TestItem : SiteItem, ITestItem, IParentOnly
    {
        /// <summary>
        /// Holds a job being ran.
        /// </summary>
        protected CancellationTokenSource m_job;

        /// <inheritdoc/>
        public bool IsGroup { get; }

        /// <summary>
        /// Gets or sets the result of the last test run. This impacts the icon visible on each item and their images.
        /// </summary>
        public TimedRunResult LastResult { get => m_result;
            protected set {
                // Equals is used so that setting an equal result raises no change event and does
                // not redraw the icon.
                if (m_result.Equals(value))
                    return;

                m_result = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the testing aspect is free to run a test. or it has a test running.
        /// </summary>
        public bool CanRun
        {
            get => m_canrun;
            protected set
            {
                if (m_canrun == value)
                    return;

                m_canrun = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the value of <see cref="CanRun"/>.
        /// </summary>
        protected bool m_canrun;

        /// <summary>
        /// Holds a value indicating whether the testing aspect is busy and can be cancelled.
        /// </summary>
        protected bool m_cancancel;

        /// <inheritdoc />
        public Task Run(ProgressReporter reporter) => Run(CreateContext(reporter));

        /// <inheritdoc />
        public Task Run(ProgressReporter reporter, CancellationToken token) => Run(CreateContext(reporter), token);

        /// <inheritdoc />
        public Task Cancel() => this.TryGetModel<TestsAspect<TItem>>(out var m) && TestingState.Running == m.Status
                 ? ((IParentOnly)this).CancelCurrent()
                 : Task.CompletedTask;

        /// <inheritdoc />
        public Task Clear()
        {
            DropLastResultsDown();
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public int GetFailedCount()
        {
            // An item that is detached from its model reports no failures.
            if (!this.TryGetModel(out TestsAspect<TItem> model))
                return 0;

            var result = 0;

            // A test with test cases counts failed cases. A group counts failed tests among its
            // direct codes only, not those in nested groups. Tests with no cached result are not
            // counted.
            if (TryGet(out StoredTest test) && test.HasTestCases)
            {
                foreach (StoredTest item in test.GetTestCases())
                    if (model.TryGetCachedResult(item, out TimedRunResult r) && !r.Success)
                        result++;
            }
            else if (TryGet(out StoredTestGroup group))
            {
                foreach (StoredTest item in model.Library.GetCodes(group))
                    if (model.TryGetCachedResult(item, out TimedRunResult r) && !r.Success)
                        result++;
            }

            return result;
        }

        /// <inheritdoc />
        public override async Task TryExpand()
        {
            await base.TryExpand();
            if (Expanded)
                UpdateLastResultsDown();
        }

        /// <inheritdoc />
        public override async Task<bool> TryExpandItem(CancellationToken token, ILibraryFilter filter)
        {
            // Suite tests build their children from their test cases on each expand, dropping any
            // earlier children. Other items fall through to the base expansion.
            if (this.TryGetModel<TestsAspect<TItem>>(out var model) && TryGet(out StoredTest test) && IsExpandable)
            {
                DropChildren();
                foreach (StoredTestCase suite_test in test.GetTestCases())
                {
                    var testitem = model.CreateItem(suite_test);
                    AdoptChild(testitem);
                }

                SetExpanded(true);
                return true;
            }

            return await base.TryExpandItem(token, filter);
        }

        void IParentOnly.SetResult(TimedRunResult result)
        {
            if (this.TryGetModel<TestsAspect<TItem>>(out var model) && TryGet(out StoredTest test))
            {
                model.CacheResult(test, result);
                // The whole tree is recomputed from its topmost parent, because one changed result
                // affects every ancestor's rolled-up result.
                GetTopMostParent().UpdateLastResultsDown();
            }
        }

        void IParentOnly.SetResults() => UpdateLastResultsDown();

        Task IParentOnly.RunTests(ProgressReporter reporter, CancellationToken token)
            => RunTestGroupOrFixture(CreateContext(reporter), token);

        Task IParentOnly.CancelCurrent()
        {
            if (this.TryGetModel<TestsAspect<TItem>>(out var model))
            {
                // When the model owns the busy state, BeginItemCancel does nothing and the model
                // has already set Cancelling.
                model.BeginItemCancel();
                m_job?.Cancel();
                m_job = null;
                foreach (TItem child in m_childs)
                    ((IParentOnly)child).CancelCurrent();
            }

            return Task.CompletedTask;
        }

        Task IParentOnly.ClearResults()
        {
            foreach (TItem item in m_childs)
                ((IParentOnly)item).ClearResults();

            LastResult = TimedRunResult.Empty;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets or sets the result of the last test run. This impacts the icon visible on each item and their images.
        /// </summary>
        protected TimedRunResult m_result = TimedRunResult.Empty;

        /// <summary>
        /// Determines the success of all tests in this group and children groups.
        /// </summary>
        protected void UpdateLastResultsDown()
        {
            if (!this.TryGetModel<TestsAspect<TItem>>(out var model))
                return;

            // The rollup starts at Empty and is combined with &=, so a group with no cached
            // results stays Empty. This relies on the &= operator of TimedRunResult to merge each
            // result.
            var result = TimedRunResult.Empty;

            if (TryGet(out StoredTestGroup group))
            {
                //  Loops the child items only and load their properties as well.
                foreach (TItem item in m_childs.Where(i => i.IsExpandable))
                {
                    item.UpdateLastResultsDown();
                    result &= item.LastResult;
                }

                // plus the loaded items.
                var shelf = model.Library.Traverse(group);
                // Suite tests are left out here because their result already arrived through the
                // expandable child loop; including them would count them twice.
                result &= SumTestResults(shelf.GetCodes().Where(t => !t.HasTestCases));
            }
            else if (TryGet(out StoredTest test))
            {
                // A suite test merges its own cached result with the results of its cases.
                if (model.TryGetCachedResult(test, out var r))
                    result &= r;

                // test cases results.
                result &= SumTestResults(test.GetTestCases());
            }

            LastResult = result;
            // Each recomputation raises HasResults and HasFailedResults, so a full tree update
            // raises them once per visited item.
            model.OnResultsChanged();
        }

        /// <summary>
        /// Drops the results of all tests in this group and in children groups.
        /// </summary>
        protected void DropLastResultsDown()
        {
            if (!this.TryGetModel<TestsAspect<TItem>>(out var model))
                return;

            // Children are cleared before this item, so cached entries for the whole subtree are
            // gone before the change notification is raised.
            foreach (TItem item in m_childs)
                item.DropLastResultsDown();

            if (TryGet(out StoredTest test))
                model.DropResult(test);

            LastResult = TimedRunResult.Empty;
            model.OnResultsChanged();
        }

        /// <summary>
        /// Creates a context for executing a test.
        /// </summary>
        /// <param name="reporter">An optional reporter to be set.</param>
        /// <returns>A new instance of the <see cref="RunContext"/> class.</returns>
        protected RunContext CreateContext(ProgressReporter reporter = null)
        {
            // Each test run gets exclusive output streams, records no document undo, reloads
            // cached code, restores packages and never saves the code.
            return new(false, false)
            {
                ExclusiveStreams = true,
                RecordDocumentUndo = false,
                CachePolicy = CachePolicy.None,
                RestorePackages = true,
                SaveCode = false,
                ProgressReporter = reporter,
            };
        }

        /// <summary>
        /// Executes the test(s) found in this item or container.
        /// </summary>
        /// <param name="context">Configures the context where the test will be executed.</param>
        protected async Task Run(RunContext context)
        {
            if (!CanRun)
                return;

            // Like the model's Run, the source lives only for this call, and m_job is cleared
            // before it is disposed.
            using var ts = new CancellationTokenSource();
            m_job = ts;
            await RunTests(context, ts.Token);
            m_job = null;
        }

        /// <summary>
        /// Executes the test(s) found in this item or container. This method accpet a cancellation token that cancels the job after it has been started.
        /// </summary>
        /// <param name="context">Configures the context where the test will be executed.</param>
        /// <param name="token">The cancellation token to monitor.</param>
        protected async Task Run(RunContext context, CancellationToken token)
        {
            if (!CanRun)
                return;

            _ = token.Register(() => Cancel());
            await RunTests(context, token);
        }

        /// <summary>
        /// Run the test(s) found in this item or container.
        /// </summary>
        /// <param name="context">Configures the context where the test will be executed.</param>
        /// <param name="token">The cancellation token to monitor.</param>
        protected async Task RunTests(RunContext context, CancellationToken token)
        {
            if (!this.TryGetModel(out TestsAspect<TItem> model))
                return;

            model.BeginItemBusy();
            // Old results for this subtree are dropped before running, so tests that are skipped
            // or cancelled show no stale pass or fail.
            DropLastResultsDown();
            await RunTestGroupOrFixture(context, token);
            // EndItemCancel comes before EndItemBusy. Both only set Idle when the model does not
            // own the busy state, so the order only matters if one of them is changed.
            model.EndItemCancel();
            model.EndItemBusy();
        }

        /// <summary>
        /// Runs the test or the group of tests held by this item.
        /// </summary>
        /// <param name="context">Configures the context where the test will be executed.</param>
        /// <param name="token">The cancellation token to monitor.</param>
        protected async Task RunTestGroupOrFixture(RunContext context, CancellationToken token)
        {
            if (TryGet(out StoredTest test))
            {
                // Errors are logged per item so that a throwing test does not stop the model's
                // loop over the remaining items.
                try
                {
                    await RunTest(test, context, token);
                }
                catch (Exception ex)
                {
                    RhinoCode.Logger.Error($"Error running test \"{Title}\" | {ex}");
                }
            }
            else if (TryGet(out StoredTestGroup group))
            {
                try
                {
                    await RunTestGroupRecursive(group, context, token);
                }
                catch (Exception ex)
                {
                    RhinoCode.Logger.Error($"Error running test group \"{Title}\" | {ex}");
                }
            }

            // After a cancel the rollup is skipped, so partial results stay unmerged until the
            // next refresh.
            if (!token.IsCancellationRequested)
                GetTopMostParent().UpdateLastResultsDown();
        }

        /// <summary>
        /// Run tests found in the specified <paramref name="group"/> in a recursive order.
        /// </summary>
        protected async Task RunTestGroupRecursive(StoredTestGroup group, RunContext context, CancellationToken token)
        {
            if (!this.TryGetModel(out TestsAspect<TItem> model))
                return;

            // In order to be fast we use a shelf.
            await model.ExpandFastLibrary(group, token);

            if (token.IsCancellationRequested)
                return;

            var shelf = model.Library.Traverse(group);

            // we recursive down
            foreach (var t in shelf.GetPaths())
            {
                if (token.IsCancellationRequested)
                    return;

                await RunTestGroupRecursive(t, context, token);
            }

            // than with the file tests
            foreach (var t in shelf.GetCodes())
            {
                if (token.IsCancellationRequested)
                    return;

                await RunTest(t, context, token);
            }
        }

        /// <summary>
        /// Executes a test or a suite test from a <see cref="StoredTest"/>. This is after
        /// the script file has been detected.
        /// </summary>
        /// <param name="test">The library test item.</param>
        protected async Task RunTest(StoredTest test, RunContext context, CancellationToken token)
        {
            if (this.TryGetModel(out TestsAspect<TItem> model))
            {
                var langs = model.Languages;
                // The run returns early only when the languages aspect exists, the language became
                // ready, and cancellation was requested; a language that is not ready still lets
                // the test run.
                if (langs is not null
                 && await langs.WaitLanguageReadyAsync(test)
                 && token.IsCancellationRequested)
                    return;
            }

            if (test.HasTestCases)
            {
                foreach (var kase in test.GetTestCases())
                {
                    if (token.IsCancellationRequested)
                        break;

                    await RunTestCase(kase, context, token);
                }
            }
            else
            {
                await RunTestCase(test, context, token);
            }
        }

        /// <summary>
        /// Run the specified test.
        /// </summary>
        /// <param name="test">The testcase to run.</param>
        /// <param name="context">Configures the context where the test will be executed.</param>
        protected async Task RunTestCase(StoredTest test, RunContext context, CancellationToken token)
        {
            if (!this.TryGetModel(out TestsAspect<TItem> model))
                return;

            // A copy is made so that per-test preparation and AutoApplyParams do not leak into the
            // shared context used by sibling tests.
            var ctx = new RunContext(context);
            // The result of preparation is ignored; the test runs with the copied context either
            // way.
            _ = RhinoCode.ProjectServers.TryPrepareContext(model.Library, test, ctx);
            ctx.AutoApplyParams = true;

            var result = await test.TryRunTestAsync(ctx);
            // A result that arrives after cancellation is neither logged nor cached, so the test
            // shows no result.
            if (token.IsCancellationRequested)
                return;

            if (result.Success)
            {
                // Passes are logged through Error as well, so every outcome appears in the same
                // log.
                RhinoCode.Logger.Error($"[PASS] {test.Title}");
            }
            else if (result.TryGetException(out Exception ex))
            {
                RhinoCode.Logger.Error($"[FAIL] {test.Title} | {ex}");
            }
            else
            {
                RhinoCode.Logger.Error($"[FAIL] {test.Title}");
            }

            model.CacheResult(test, new TimedRunResult(result, result.Duration));
        }

        /// <summary>
        /// Gets the base item of this item.
        /// </summary>
        /// <returns>The topmost parent of this item.</returns>
        protected TestItem GetTopMostParent()
        {
            var result = this;
            // The loop climbs until Parent is null; a root built from a Uri ends the walk.
            TItem item = result.Parent;
            while (item is not null)
            {
                result = item;
                item = result.Parent;
            }

            return result;
        }

        /// <summary>
        /// Sum the result of all tests in the collection. This is used by groups.
        /// </summary>
        /// <param name="tests">The collection of tests to get the results.</param>
        /// <returns>The combined result of the tests.</returns>
        protected TimedRunResult SumTestResults(IEnumerable<StoredTest> tests)
        {
            var result = TimedRunResult.Empty;
            foreach (var test in tests)
            {
                // Tests without a cached result do not affect the sum, so a partly run group
                // combines only the tests that ran.
                if (this.TryGetModel<TestsAspect<TItem>>(out var model)
                 && model.TryGetCachedResult(test, out var r))
                {
                    // Only non-expandable direct children are matched by test equality; if no item
                    // matches, the result is still included in the sum.
                    var item = m_childs.Where(i => !i.IsExpandable).FirstOrDefault(i => i.TryGet(out StoredTest t) && t.Equals(test));
                    if (item is not null)
                        item.LastResult = r;

                    result &= r;
                }
            }

            return result;
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Bindings.Unbind();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Provides a base constructor for a test group parent item.
        /// </summary>
        /// <param name="testing">The model that owns this instance.</param>
        /// <param name="group">The library item.</param>
        public TestItem(TestsAspect<TItem> testing, StoredTestGroup group) : base(testing, group)
        {
            IsGroup = true;
            m_isExpandable = true;
            // Items can only run while the model is Idle, so starting one run disables every Run
            // action until Status returns to Idle.
            this.Bind<TestingState>(v => CanRun = v == TestingState.Idle, testing, nameof(Status));
        }

        /// <summary>
        /// Provides a base constructor for either a group or test item.
        /// </summary>
        /// <param name="testing">The model that owns this instance.</param>
        /// <param name="test">The library item.</param>
        public TestItem(TestsAspect<TItem> testing, StoredTest test) : base(testing, test)
        {
            IsGroup = test.HasTestCases;
            m_isExpandable = IsGroup;
            this.Bind<TestingState>(v => CanRun = v == TestingState.Idle, testing, nameof(Status));
            // A new item picks up a result that was cached before it was created, so results
            // survive collapsing and re-expanding a branch.
            if (testing.TryGetCachedResult(test, out var r))
                LastResult = r;
        }

        /// <summary>
        /// Creates the root item with the specified uri.
        /// </summary>
        /// <param name="uri"></param>
        public TestItem(Uri uri) : base(uri)
        {
            // The root binds no CanRun, so m_canrun keeps its default of false and Run on the root
            // returns at once.
            IsGroup = true;
            m_isExpandable = true;
        }
    }

    /// <summary>
    /// Provides a set of common methods for a <see cref="TestsAspect{TItem}"/> and <see cref="TestsAspect{TItem}.TestItem"/> classes.
    /// </summary>
    protected interface IParentOnly
    {
        /// <summary>
        /// Caches the result of this test and updates the results of the tree.
        /// </summary>
        void SetResult(TimedRunResult result);

        /// <summary>
        /// Updates the results of this item and its children from the cache.
        /// </summary>
        void SetResults();

        /// <summary>
        /// Run the tests from this item, it can be a group of tests or
        /// the test itself.
        /// </summary>
        Task RunTests(ProgressReporter reporter, CancellationToken token);

        /// <summary>
        /// Cancels all the current jobs.
        /// </summary>
        Task CancelCurrent();

        /// <summary>
        /// Clears all results of test ran.
        /// </summary>
        Task ClearResults();
    }
}
