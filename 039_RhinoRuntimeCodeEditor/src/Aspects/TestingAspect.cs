/*
 * Manages a browsable library of stored tests. It opens a test directory through a storage site,
 * runs tests for the whole library or for single items, cancels runs and caches each test's
 * result. TestingAspect holds the shared state: the result cache keyed by StoredTest, the overall
 * Status and the cancellation source of a library-wide run. Each TestItem runs its own group,
 * fixture or test cases and writes the results into that cache through its model. After a run,
 * LastResult values are rebuilt by walking down from the topmost parent and combining cached
 * results with &=. Status changes push or pop one progress message, and m_modelOwnsBusy decides
 * whether an item's own run may change Status.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Testing;

using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  public abstract class TestingAspect<TItem> :

    LibraryAspect<StoredTestsLibrary,TItem,ITestItem,StoredTestShelf,StoredTestGroup, StoredTest>, ITestingAspect

    where TItem : TestingAspect<TItem>.TestItem
  {

    #region Public API
    /// <summary>
    /// Reports Refreshing while the library is changing and Empty when there is no library, so the
    /// stored m_status only shows once a library is loaded and stable.
    /// </summary>
    public TestingState Status
    {
      get
      {
        if (HasLibrary && !IsLibraryChanging)
          return m_status;
        else if (HasLibrary) return TestingState.Refreshing;
        else return TestingState.Empty;

      }
      protected set
      {
        // All busy states use the single id m_busyMsgId, so returning to Idle or below pops
        // whatever message was pushed for it.
        if (m_status != value)
        {
          m_status = value;
          if (m_status > TestingState.Idle)
          {
            // Any busy state other than Running or Cancelling falls back to the Refreshing
            // message.
            var msgKind = ProgressMessageKind.Refreshing;
            switch (m_status)
            {
              case TestingState.Running: msgKind = ProgressMessageKind.RunningTests; break;
              case TestingState.Cancelling: msgKind = ProgressMessageKind.CancellingTests; break;
            }
            m_messages.Push(new ProgressMessage(m_busyMsgId, msgKind));
          }
          else m_messages.Pop(m_busyMsgId);

          OnPropertyChanged();
        }
      }
    }


    public bool HasResults
    {
      // True only when a library is loaded and at least one result is cached.
      get 
      {
        return HasLibrary && m_testCache.Any();
      }
      // The assigned value is ignored. Setting this only raises the change notification, so
      // bindings re-read the computed getter.
      protected set
      {
        OnPropertyChanged("HasResults");
      }
    }

    public IStorageSite Site
    {
      get => m_site;
      protected set
      {
        if (m_site == value)
          return;
        m_site = value;
        OnPropertyChanged();
      }
    }

    #endregion

    #region Protected members
    /// <summary>
    /// Identifies this aspect's busy message in the progress stack, for both push and pop.
    /// </summary>
    protected readonly Guid m_busyMsgId = Guid.NewGuid();

    /// <summary>
    /// Holds results keyed by test and shared by all items, which read it to count failures and to
    /// rebuild LastResult.
    /// </summary>
    protected readonly Dictionary<StoredTest, StoredTestResult> m_testCache = new Dictionary<StoredTest, StoredTestResult>();
    protected TestingState m_status = TestingState.Idle;
    /// <summary>
    /// Cancellation source of a whole-library Run, or null when no such run is in progress.
    /// </summary>
    protected CancellationTokenSource m_job;
    protected bool m_cancelling;
    /// <summary>
    /// True while a whole-library Run is in progress, so the per-item Begin and End helpers leave
    /// Status alone. Null otherwise.
    /// </summary>
    protected bool? m_modelOwnsBusy;
    protected IStorageSite m_site;
    #endregion

    #region Constructors
    protected TestingAspect()
    {
      m_eventFilter = LibraryEventFilter.Selection;
      // Status and HasResults are computed from library state, so their notifications are
      // re-raised whenever the properties they depend on change.
      Bind(() => OnPropertyChanged(nameof(Status)), this, nameof(IsLibraryChanging));
      Bind(() => OnPropertyChanged(nameof(Status)), this, nameof(HasLibrary));
      Bind(() => OnPropertyChanged(nameof(HasResults)), this, nameof(HasLibrary));
    }
    #endregion

    #region Public methods

    public virtual Task Open(Uri directory)
    {
      // Uses the first storage site that claims the URI. If none does, nothing is opened and a
      // completed task is returned.
      var site = RhinoCode.StorageSites.OfUri(directory).FirstOrDefault();
      if(site != null)
        return Open(site, directory);
      else
        return Task.CompletedTask;
    }
    public virtual async Task Open(IStorageSite site, Uri directory)
    {
      // A missing directory is silently ignored. Failures while adopting the library are logged
      // rather than thrown, and Site is set only after adoption succeeds.
      if (site.Exists(directory))
      {
        try
        {
          await AdoptLibrary(new StoredTestsLibrary(site, directory, Languages.LanguageSpec.Any));
          Site = site;
        }
        catch (Exception e)
        {
          RhinoCode.Logger.Error($"Error exploring tests directory | {e}");
        }
      }
    }

    public virtual async Task Run(ContextProgressReporter reporter)
    {
      // Starts only from Idle, which also rules out running with no library, while the library is
      // changing, or during another run or cancel.
      if (TestingState.Idle != Status)
        return;

      // Taking busy ownership first keeps the items' own Begin and End calls from changing Status
      // during the run.
      m_modelOwnsBusy = true;

      Status = TestingState.Running;
      using (var ts = new CancellationTokenSource())
      {
        m_job = ts;
        // Takes a snapshot of the top-level items. Cancel cancels ts through m_job, which stops
        // the loop before the next item.
        var items = Items.ToArray();
        foreach (var item in items)
        {
          if (ts.Token.IsCancellationRequested)
            break;
          // Goes through INested.RunTests because the public item Run checks CanRun, which is
          // false here: Status is already Running.
          await ((INested)item).RunTests(ts.Token, reporter);
        }
        m_job = null;
        m_modelOwnsBusy = null;

        // Reached whether the loop ended or broke on cancellation. Status returns to Idle, so
        // CanRun becomes true again.
        Status = TestingState.Idle;
      }
    }
    public virtual async Task Cancel()
    {
      // Only a running aspect can be cancelled. Status stays Cancelling until the run that owns it
      // sets it back to Idle.
      if (TestingState.Running != Status)
        return;

      Status = TestingState.Cancelling;
      m_job?.Cancel();
      m_job = null;
      var items = Items.ToArray();
      if (items != null)
      {
        foreach (var item in items)
        {
          // Each item cancels its own job and its children's, which also covers runs started from
          // a single item.
          await ((INested)item).CancelCurrent();
        }
      }

    }

    public virtual Task Clear()
    {
      DropResults();
      OnPropertyChanged("HasResults");
      return Task.CompletedTask;
    }

    public virtual async Task Close()
    {
      // Results are dropped before the library so that DropResults can still clear each item while
      // HasLibrary is true.
      DropResults();
      await DropLibrary();
      OnPropertyChanged("HasResults");
    }

    public override async Task<Result> Reload()
    {
      // Selection is cleared and results are dropped before the base reload rebuilds the items.
      m_items.UnSelect();
      await Clear();
      return await base.Reload();
    }
    #endregion



    #region Protected methods

    /// <summary>
    /// Implemented by subclasses. A false result makes RunTest skip the test without caching a
    /// result.
    /// </summary>
    protected abstract Task<bool> WaitLanguageReadyAsync(Languages.LanguageSpec spec);

    protected bool HasTestCache => m_testCache.Any();
    protected bool TryGetCachedResult(StoredTest test, out StoredTestResult result)
    {
      return m_testCache.TryGetValue(test, out result);
    }

    protected void CacheResult(StoredTest test, StoredTestResult result)
    {
      // Overwrites any earlier result for the same test, so each test keeps only its latest run.
      m_testCache[test] = result;
    }

    protected void ItemLastResultChanged(TestItem a)
    {
      // Any change to an item's LastResult raises the HasResults notification, but the getter
      // still takes its value from the cache.
      HasResults = true;
    }

    protected void BeginItemBusy()
    {
      // These four helpers change Status only for runs started from a single item. During a
      // whole-library Run, m_modelOwnsBusy is true and they do nothing.
      if (!(m_modelOwnsBusy ?? false))
        Status = TestingState.Running;
    }

    protected void EndItemBusy()
    {
      if (!(m_modelOwnsBusy ?? false))
        Status = TestingState.Idle;
    }

    protected void BeginItemCancel()
    {
      if (!(m_modelOwnsBusy ?? false))
        Status = TestingState.Cancelling;
    }

    protected void EndItemCancel()
    {
      if (!(m_modelOwnsBusy ?? false))
        Status = TestingState.Idle;
    }

    protected override async Task<Result> ExpandLibraryItem(TItem item, CancellationToken token, ILibraryFilter filter)
    {
      // A test with test cases expands into one child item per case. Groups and plain tests fall
      // through to the base expansion.
      if(item.TryGetCode(out var test) && item.IsExpandable) // Test has test cases to expand into test cases items
      {
        // IsLibraryChanging makes Status report Refreshing while the children are rebuilt.
        IsLibraryChanging = true;
        item.Reduce();
        foreach (var @case in test.GetTestCases())
        {
          var titem = CreateItem((StoredTest)@case);
          item.AddChildItem(titem);
          titem.SetParent(item);
        }
        // TestItem overrides Expand to refresh LastResult from the cache before the base expansion
        // runs.
        item.Expand();
        IsLibraryChanging = false;
        return Result.Ok;
      }
      return await base.ExpandLibraryItem(item, token, filter);
    }




    #endregion

    #region Events
    protected override void OnLibraryChanged(ILibrary a)
    {
      // Library change events are forwarded only while Status is Cancelling or earlier in enum
      // order.
      if (Status <= TestingState.Cancelling )
        base.OnLibraryChanged(a);
    }

    #endregion

    #region Helpers

    protected void DropResults()
    {
      // Clears the shared cache first. Each item's Clear then resets its own LastResult and its
      // children's to Empty.
      m_testCache.Clear();
      if (HasLibrary)
      {
        foreach (var i in Items)
        {
          i.Clear();
        }
      }
    }

    #endregion

    #region Nested types
    /// <summary>
    /// Entry points the aspect calls on items during a whole-library run or cancel, bypassing the
    /// item's public CanRun check and busy handling.
    /// </summary>
    protected interface INested
    {
      Task RunTests(CancellationToken token, ContextProgressReporter reporter);
      Task CancelCurrent();
    }

    /// <summary>
    /// A library item for a group or a stored test, possibly a single test case. It runs tests,
    /// writes results into the model's cache and shows a combined LastResult.
    /// </summary>
    public abstract class TestItem :
    LibraryAspect<StoredTestsLibrary, TItem, ITestItem, StoredTestShelf, StoredTestGroup, StoredTest>.LibraryItem, ITestItem, TestingAspect<TItem>.INested

    {
      #region Public API
      public StoredTestResult LastResult
      {
        get => m_result;
        protected set
        {
          // Uses Equals, so assigning an equal result raises no notification and does not touch
          // the model.
          if (m_result.Equals(value))
            return;
          m_result = value;
          OnPropertyChanged();
          GetModel().ItemLastResultChanged(this);
        }
      }
      public bool CanRun
      {
        get => m_canrun;
        protected set
        {
          if (m_canrun != value)
          {
            m_canrun = value;
            OnPropertyChanged();
          }
        }
      }
      #endregion

      #region Protected members
      protected StoredTestResult m_result = StoredTestResult.Empty;
      protected CancellationTokenSource m_job;
      protected bool m_canrun;
      protected bool m_cancancel;
      #endregion

      #region Constructors

      public TestItem(TestingAspect<TItem> testing, StoredTestGroup group) : base(testing, group)
      {
        // CanRun follows the model's Status and is true only while Status is Idle.
        Bind<TestingState>((v) =>
        {
          CanRun = v == TestingState.Idle;
        }, testing, nameof(Status));
      }
      public TestItem(TestingAspect<TItem> testing, StoredTest test) : base(testing, test)
      {
        // A stored test is expandable only when it has test cases, which ExpandLibraryItem turns
        // into child items.
        m_isExpandable = test.HasTestCases;
        Bind<TestingState>((v) =>
        {
          CanRun = v == TestingState.Idle;
        }, testing, nameof(Status));
      }
      #endregion

      #region ILibraryItem<StoredTestsLibrary, TItem, ITestItem, StoredTestShelf, StoredTestGroup, StoredTest>.Api members
      public Task Run(ContextProgressReporter reporter)
      {
        return Run(CreateContext(reporter));
      }
      public async Task Run(RunContext context)
      {
        if (!CanRun)
          return;

        var model = GetModel();
        // Marks the model Running unless a whole-library run already owns Status.
        model.BeginItemBusy();
        using (var ts = new CancellationTokenSource())
        {
          m_job = ts;
          await RunTestGroupOrFixture(context, ts.Token);

          // Both end calls set Idle for an item-started run, so Status recovers whether the run
          // finished or was cancelled.
          model.EndItemCancel();
          model.EndItemBusy();
          m_job = null;
        }

      }

      public Task Cancel()
      {
        // Cancels only while the model is Running; otherwise nothing happens.
        if(TestingState.Running == GetModel().Status)
          return ((INested)this).CancelCurrent();
        return Task.CompletedTask;
      }

      public Task Clear()
      {
        foreach (var item in m_childs)
          item.Clear();

        LastResult = StoredTestResult.Empty;
        return Task.CompletedTask;
      }

      public int GetFailedCount()
      {
        var m = GetModel();
        int count = 0;
        // Counts only cached results that failed, so tests that never ran are not counted. A test
        // with cases counts its cases; a group counts the codes the library returns for its path.
        if(TryGetCode(out var t) && t.HasTestCases)
        {
          foreach (var test in t.GetTestCases())
          {
            if (m.TryGetCachedResult(test, out var result) && !result.Success)
              count++;
          }
        }
        else if(TryGetPath(out var path))
        {
          foreach (var test in m.Library.GetCodes(path))
          {
            if (m.TryGetCachedResult(test, out var result) && !result.Success)
              count++;
          }
        }
        return count;
      }
      #endregion

      public override void Expand()
      {
        UpdateLastResultsDown();
        base.Expand();
      }

      public void UpdateLastResultsDown()
      {
        //Refreshes LastResult traversing recursively inside
        var m = GetModel();
        var sum = StoredTestResult.Empty;
        // A group first refreshes every expandable child, whether subgroup or test with cases, so
        // those sums exist before they are combined with &=.
        if(TryGetPath(out var group))
        {
          foreach (var folder in m_childs.Where(i => i.IsExpandable))
          {
            folder.UpdateLastResultsDown();
            sum &= folder.LastResult;
          }


          var shelf = m.Library.Traverse(group);
          // Tests without cases in this group are summed straight from the cache. SumTestResults
          // also pushes each result into the matching child item.
          sum &= SumTestResults(shelf.GetCodes().Where(t => !t.HasTestCases));
        }
        else if(TryGetCode(out var test)) //Expandable test
        {
          // An expandable test combines its own cached result, if there is one, with those of its
          // cases.
          if (m.TryGetCachedResult(test, out var tresult))
            sum &= tresult;
          sum &= SumTestResults(test.GetTestCases());
        }
        // The sum starts from Empty, so an item with no cached results beneath it ends with an
        // Empty LastResult.
        LastResult = sum;
      }




      /// <summary>
      /// Builds the run settings shared by one run. RunTestCase builds a separate context from this
      /// one for each case.
      /// </summary>
      protected virtual RunContext CreateContext(ContextProgressReporter reporter = null)
      {
        return new RunContext(false, false)
        {
          ExclusiveStreams = true,
          RecordDocumentUndo = false,
          CachePolicy = CachePolicy.None,
          RestorePackages = true,
          SaveCode = false,
          ProgressReporter = reporter
        };
      }


      /// <summary>
      /// Called by the model's Run. It skips CanRun and BeginItemBusy because the model has already
      /// set Status to Running.
      /// </summary>
      Task INested.RunTests(CancellationToken token, ContextProgressReporter reporter)
      {
        return RunTestGroupOrFixture(CreateContext(reporter), token);
      }

      Task INested.CancelCurrent()
      {
        // During a whole-library run this leaves Status unchanged. It then cancels this item's job
        // and, recursively, the jobs of its children.
        GetModel().BeginItemCancel();
        m_job?.Cancel();
        m_job = null;
        foreach (var child in m_childs)
          ((INested)child).CancelCurrent();

        return Task.CompletedTask;
      }

      // Can be Group, Fixture or Expandable test
      private async Task RunTestGroupOrFixture(RunContext context, CancellationToken token)
      {
        // A test, with or without cases, runs through RunTest; otherwise a group runs recursively.
        // Errors are logged and not rethrown.
        if (TryGetCode(out var test))
        {
          try
          {
            await RunTest(test, context, token);
          }
          catch (Exception e)
          {
            RhinoCode.Logger.Error($"Error running test \"{Title}\" | {e}");
          }
        }
        else if (TryGetPath(out var group))
        {
          try
          {
            await RunTestGroupRecursive(group, context, token);
          }
          catch (Exception e)
          {
            RhinoCode.Logger.Error($"Error running test group \"{Title}\" | {e}");
          }
        }
        // Results are rebuilt from the topmost ancestor, so every level's combined LastResult
        // reflects the new cache. This is skipped after cancellation.
        if (!token.IsCancellationRequested)
          GetTopMostParent().UpdateLastResultsDown();
      }

      private async Task RunTestGroupRecursive(StoredTestGroup group, RunContext context, CancellationToken token)
      {
        var m = GetModel();
        // Subgroups run depth-first before the group's own tests, and cancellation is checked
        // before each step.
        await m.ExpandFastLibrary(group);
        if (token.IsCancellationRequested)
          return;
        var shelf = m.Library.Traverse(group);
        if (shelf != null)
        {
          foreach (var subGroup in shelf.GetPaths())
          {
            if (token.IsCancellationRequested)
              return;
            await RunTestGroupRecursive(subGroup, context, token);
          }
          foreach (var test in shelf.GetCodes())
          {
            if (token.IsCancellationRequested)
              return;
            await RunTest(test, context, token);
          }

        }
      }

      private async Task RunTest(StoredTest test, RunContext context, CancellationToken token)
      {
        var m = GetModel();
        // If the language never becomes ready, the test is skipped and no result is cached.
        if(await m.WaitLanguageReadyAsync(test.LanguageSpec))
        {
          if (token.IsCancellationRequested)
            return;
          if (test.HasTestCases)
          {
            foreach (var testCase in test.GetTestCases())
            {
              if (token.IsCancellationRequested)
                break;
              // Each case is run and cached on its own; the parent test itself is not run.
              await RunTestCase(testCase, context, token);
            }
          }
          else
          {
            await RunTestCase(test, context, token);
          }
        }
      }

      
      private async Task RunTestCase(StoredTest test, RunContext context, CancellationToken token)
      {
        var m = GetModel();
        // Each case gets its own RunContext, built from the shared one, before project preparation
        // and parameter settings are applied to it.
        var execCtx = new RunContext(context);

        RhinoCode.ProjectServers.TryPrepareContext(m.Library, test, execCtx);

        execCtx.AutoApplyParams = true;
        var result = await test.TryRunTestAsync(execCtx);
        // A result that finishes after cancellation is discarded rather than cached.
        if (token.IsCancellationRequested)
          return;
        m.CacheResult(test, result);

         
      }

      private TestingAspect<TItem>.TestItem GetTopMostParent()
      {
        // Walks the Parent links up to the root item.
        TestingAspect<TItem>.TestItem t = this;
        var p = t.Parent;
        while (p != null)
        {
          t = p;
          p = t.Parent;
        }
        return t;
      }

      private StoredTestResult SumTestResults(IEnumerable<StoredTest> tests)
      {
        var sum = StoredTestResult.Empty;
        foreach (var test in tests)
        {
          // Tests with no cached result are skipped and leave the sum unchanged.
          if (!GetModel().TryGetCachedResult(test, out var result))
            continue;

          // Only leaf children are updated here. Expandable ones get their LastResult from their
          // own UpdateLastResultsDown.
          var item = m_childs
            .Where(i => !i.IsExpandable)
            .FirstOrDefault(i => i.TryGetCode(out var t) && t.Equals(test));
          if (item != null)
            item.LastResult = result;
          sum &= result;
        }

        return sum;
      }


      private TestingAspect<TItem> GetModel() => base.GetModel<TestingAspect<TItem>>();

      public override bool Equals(ILibraryItem other)
      {
      
        // Two items are equal when both are groups with equal paths. Otherwise, for example when
        // only one is a group, both must hold equal codes.
        if(other is TestingAspect<TItem>.TestItem titem)
        {
          if (TryGetPath(out var path1) && titem.TryGetPath(out var path2))
            return path1.Equals(path2);
          return TryGetCode(out var code1) && titem.TryGetCode(out var code2) && code1.Equals(code2);
        }
        return base.Equals(other);
      }


      #region Disposable
      protected override void Dispose(bool disposing)
      {
        if (disposing)
        {
          // Unbinds this item's bindings, including the Status binding set up in the constructor.
          Bindings.Unbind();
        }

        base.Dispose(disposing);
      }
      #endregion
    }


    #endregion
  }
}
