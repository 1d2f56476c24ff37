using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>
  /// Finds and collects packages that match a package spec.
  /// </summary>
  public abstract class PackageSpecAspect : AspectWithPrefs, IPackageSpecAspect
  {
    /// <summary>
    /// Separate ids let query progress and environ errors be pushed, swapped and popped
    /// independently in the shared message stack.
    /// </summary>
    protected readonly Guid m_queryMsgId = Guid.NewGuid();
    protected readonly Guid m_msgId = Guid.NewGuid();
    /// <summary>
    /// Each query takes a fresh token from here; cancellation checks after every await make a
    /// superseded query drop its results instead of overwriting newer ones.
    /// </summary>
    protected readonly AutoTokenSource m_tokens = new AutoTokenSource();
    protected MessageStack m_messages = new MessageStack();

    protected ITipAspect m_tip;
    protected Code m_code;
    protected readonly ConnectionContext m_connectCtx = new ConnectionContext( );
    protected readonly ChoiceListAspect<EnvironsChoice> m_environs;
    protected IDictionary<string, IEnvironConnection> m_connections;

    protected Result m_termStatus = Result.Ok;
    protected readonly CandidatesAspect m_candidates;
    protected string m_term;
    /// <summary>
    /// Caps how many online results one connection query returns; the locals are listed in full.
    /// </summary>
    protected EnvironQueryOptions m_queryOptions = new EnvironQueryOptions() { Limit = 25 };
    protected QueryState m_queryStatus = QueryState.Ok;
    protected abstract string GetQueryingSpecsMessage();
    protected abstract string GetQueryingLocalsMessage();
    protected abstract string GetQueryingSpecsErrorMessage();
    protected abstract string GetEnvironErrorMessage();

    /// <inheritdoc/>
    public ITipAspect Tip
    {
      get { return m_tip; }
      protected set
      {
        if (m_tip == value)
          return;
        m_tip = value;
        OnPropertyChanged(nameof(Tip));
      }
    }

    /// <inheritdoc/>
    public bool IsValid
    {
      get
      {
        var current = m_environs.Current;
        if (current is null)
          return false;
        return current.Environ.SiteState == PackageSiteState.Ready;
      }
    }

    // IPackageSpecAspect _________________________________________________________
    // Work around to enforce that derived classes can define their own specialized
    // choice lists while still implementing what is enforced by the interface.
    IChoiceListAspect<EnvironsChoice> IPackageSpecAspect.Environs
      => m_environs;

    /// <summary>
    /// Current environment selection list.
    /// </summary>
    public ChoiceListAspect<EnvironsChoice> Environs
      => m_environs;

    IChoiceListAspect<IPackageInfo> IPackageSpecAspect.Candidates => m_candidates;

    /// <summary>
    /// Current package selection list.
    /// </summary>
    public ChoiceListAspect<IPackageInfo> Candidates
      => m_candidates;

    /// <inheritdoc/>
    public bool HasSearchTerm
    {
      get
      {
        return !string.IsNullOrWhiteSpace(m_term)
        && m_termStatus.Success;
      }
    }

    /// <inheritdoc/>
    public string SearchTerm
    {
      get { return m_term; }
      set
      {
        var term = value ?? string.Empty;
        // Null is stored as empty, so setting null after empty is a no-op and raises no change
        // events.
        if (m_term?.Equals(term) == true)
          return;
        m_term = term;
        OnSearchTermChanged();
      }
    }

    /// <inheritdoc/>
    public Result SearchTermStatus
      => m_termStatus;

    /// <inheritdoc/>
    public EnvironQueryOptions QueryOptions
    {
      get
      {
        return m_queryOptions;
      }
      set
      {
        if (!m_queryOptions.Equals(value))
        {
          m_queryOptions = value;
          OnPropertyChanged(nameof(QueryOptions));
        }
      }
    }

    /// <inheritdoc/>
    public QueryState QueryStatus
    {
      get { return m_queryStatus; }
      protected set
      {
        if (!m_queryStatus.Equals(value))
        {
          m_queryStatus = value;
          OnPropertyChanged(nameof(QueryStatus));
        }
      }
    }

    public MessageStack Messages
    {
      get => m_messages;
      set
      {
        if (ReferenceEquals(m_messages, value))
          return;

        // Never left null: assigning null swaps in a fresh empty stack, so the message code can
        // push and pop without null checks.
        m_messages = value ?? new MessageStack();
        OnPropertyChanged(nameof(Messages));
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PackageSpecAspect"/> class.
    /// </summary>
    /// <param name="code">Code instance to bind to.</param>
    /// <param name="tip">A tip aspect instance to be updated.</param>
    public PackageSpecAspect(Code code, ITipAspect tip)
    {
      if (code is null)
        throw new ArgumentNullException(nameof(code));

      m_term = string.Empty;
      m_code = code;
      m_tip = tip;
      // Starts at index 0, so the first collected choice, the code's own environs when it has one,
      // is selected initially.
      m_environs = new ChoiceListAspect<EnvironsChoice>(0, CollectEnvironsChoices());
      m_candidates = new CandidatesAspect();
      m_connections = new Dictionary<string, IEnvironConnection>();
      
      // Re-queries and updates IsValid whenever the selected environs index changes.
      Bind(
        OnCurrentEnvironsChanged, m_environs, 
        nameof(ChoiceListAspect<IPackageInfo>.CurrentIndex)
      );
    }

    /// <summary>
    /// Attempts to get the current environs.
    /// </summary>
    /// <param name="choice">An EnvironsChoice</param>
    /// <returns>True on success; otherwise, false.</returns>
    public bool TryGetCurrentEnvirons(out EnvironsChoice choice)
    {
      choice = null;
      if (m_environs.TryGetCurrent(out var curr))
      {
        choice = curr;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Attempts to get the current environs.
    /// </summary>
    /// <param name="choice">An EnvironsChoice</param>
    /// <returns>True on success; otherwise, false.</returns>
    public bool TryGetCurrentEnvirons(
      out EnvironsChoice choice,
      out PackageSpecDirective[] directives)
    {
      directives = null;
      if (TryGetCurrentEnvirons(out choice))
      {
        // A selected candidate takes priority: directives are built for that exact package rather
        // than parsed from the typed term.
        if (TryGetCurrentCandidate(out var c))
        {
          var cs = Enumerable.Repeat(c, 1);
          directives = choice.Environs.GetDirectives(cs).ToArray();
        }
        else
        {
          directives = GetDirectives(choice);
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Attempts to get the current package candidate.
    /// </summary>
    /// <param name="candidate">An environs candidate.</param>
    /// <returns>True on success; otherwise, false.</returns>
    public bool TryGetCurrentCandidate(out IPackageInfo candidate)
    {
      candidate = null;
      if (m_candidates.TryGetCurrent(out var curr))
      {
        candidate = curr;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Attempts to get the current environs connection.
    /// </summary>
    /// <param name="connection">A connection.</param>
    /// <returns>True on success; otherwise, false.</returns>
    public bool TryGetCurrentConnection(out IEnvironConnection connection)
    {
      connection = null;
      return TryGetCurrentEnvirons(out var choice)
      && TryGetConnection(choice, out connection);
    }

    /// <summary>
    /// Attempts to get the connection for a given choice.
    /// </summary>
    /// <param name="choice">A choice.</param>
    /// <param name="connection">A connection.</param>
    public bool TryGetConnection(EnvironsChoice choice, out IEnvironConnection connection)
    {
      // Throws if choice is null, since Key is read directly.
      return m_connections.TryGetValue(choice.Key, out connection);
    }


    /// <inheritdoc/>
    public Task Query()
    {
      return QueryLocalsAndConnection();
    }

    /// <inheritdoc/>
    public void DropConnections()
    {
      // Connections are owned here: each is disposed before the cache is cleared, and the next
      // query reconnects on demand.
      foreach (var conn in m_connections.Values)
        conn.Dispose();
      m_connections.Clear();
    }

    /// <summary>
    /// Collects unique environ choices.
    /// </summary>
    /// <returns>List of unique environs choices.</returns>
    protected virtual IEnumerable<EnvironsChoice> CollectEnvironsChoices()
    {
      var choices = new List<EnvironsChoice>();
      if(TryGetCodeEnvironsChoice(out var codeChoice))
      {
        choices.Add(codeChoice);
      }

      var pkgEnvirons = CollectPackageEnvirons();
      foreach (var pkg in pkgEnvirons)
      {
        var environ = pkg.QueryEnvirons();
        foreach (var env in environ)
        {
          var choice = new EnvironsChoice(pkg, env);
          // Deduplicates by Key with the first one kept, so the code's own environs wins over an
          // identical one from the package list.
          var contains = choices.Any(e => e.Key == choice.Key);
          if (!contains)
            choices.Add(choice);
        }
      }

      return choices;
    }

    /// <summary>
    /// Collects the package environs.
    /// </summary>
    /// <returns>Package environs.</returns>
    protected virtual IEnumerable<IEnvirons> CollectPackageEnvirons()
    {
      return RhinoCode.PackageEnvirons;
    }

    /// <summary>
    /// Queries local packages and a remote connection.
    /// </summary>
    /// <returns>Task awaiter.</returns>
    protected async Task QueryLocalsAndConnection()
    {
      // We don't want to let people search if there is something
      // wrong with the package spec in the first place.
      if (SearchTermStatus.Failure)
        return;

      // Taken before the environ checks so that even the reset path below supersedes any query
      // still running.
      var token = m_tokens.NextToken();

      // Ensure environs is querying environment packages.
      if (TryGetCurrentEnvirons(out var choice)
      && choice.Environ.SiteState == PackageSiteState.Ready
      && TryGetOrCreateConnection(choice, out var connection))
      {
        try
        {
          var specsArr = GetDirectives(choice)
            .SelectMany(d => d.Specs).ToArray();

          // An empty term yields no specs, which lists only locally installed packages instead of
          // searching online.
          if (specsArr.Length > 0)
            await QuerySetLocalsAndConnection(connection, specsArr, token);
          else
            await QuerySetLocals(connection, token);
        }
        catch (Exception ex)
        {
          // The exception text goes into the log message; the user only sees the generic error
          // from GetQueryingSpecsErrorMessage.
          var msg = $"Error querying packages from  \"{choice.Environs.Id}\" | {ex}";
          QuerySetError(msg, ex, token);
        }
      }
      else
      {
        QueryCancelAndReset();
      }
    }


    /// <summary>
    /// Queries local packages.
    /// </summary>
    /// <returns>Task awaiter.</returns>
    protected async Task QueryLocals()
    {
      var token = m_tokens.NextToken();

      // Ensure environs is querying environment packages.
      if (TryGetCurrentEnvirons(out var choice)
      && choice.Environ.SiteState == PackageSiteState.Ready
      && TryGetOrCreateConnection(choice, out var connection))
      {
        try
        {
          await QuerySetLocals(connection, token);
        }
        catch (Exception ex)
        {
          var msg = $"Error querying local packages "
            + $"from \"{choice.Environs.Id}\" | {ex}";
          QuerySetError(msg, ex, token);
        }
      }
      else
      {
        QueryCancelAndReset();
      }
    }

    /// <summary>
    /// Queries local and connection.
    /// </summary>
    /// <param name="connection">A connection.</param>
    /// <param name="specs">Environs search spec set.</param>
    /// <param name="token">A cancellation token.</param>
    /// <returns>Task awaiter.</returns>
    protected async Task QuerySetLocalsAndConnection(
      IEnvironConnection connection,
      PackageSpec[] specs,
      CancellationToken token)
    {
      // Step 1
      QueryStatus = QueryState.QueryingLocals;
      SetQueryStatusMessage(QueryStatus);
      // Clears the list at once so stale candidates from a previous term never show while the new
      // query runs.
      m_candidates.Reset();

      // Run on the thread pool so a slow local scan does not block the UI thread that awaits it.
      var queryTask = Task.Run(
        () => connection.QueryLocal(specs, token).ToArray()
      );

      var existing = await queryTask;

      // A newer query took over during the await; leave the list and status to it.
      if (token.IsCancellationRequested)
        return;

      // Locals are shown before the online query starts, so installed matches appear first and
      // stay even if the online step is slow.
      m_candidates.Reset(existing);

      // Step 2:
      QueryStatus = QueryState.QueryingConnection;
      SetQueryStatusMessage(QueryStatus);
      var queryConnTask = Task.Run(
        () => connection.Query(specs, m_queryOptions, token).ToArray()
      );

      var results = await queryConnTask;

      if (token.IsCancellationRequested)
        return;

      // Step 3:
      QueryStatus = QueryState.Ok;
      SetQueryStatusMessage(QueryStatus);

      // Step 4: Concatenate and reset
      var newResults = results.Where(q => !existing.Contains(q));
      var concat = existing.Concat(newResults);
      m_candidates.Reset(concat);
    }

    /// <summary>
    /// Queries local packages.
    /// </summary>
    /// <param name="connection">A connection.</param>
    /// <param name="token">A cancellation token.</param>
    /// <returns>Task awaiter.</returns>
    protected async Task QuerySetLocals(IEnvironConnection connection, CancellationToken token)
    {
      QueryStatus = QueryState.QueryingLocals;
      SetQueryStatusMessage(QueryStatus);
      m_candidates.Reset();

      var queryTask = Task.Run(
        () => connection.QueryLocal(token).ToArray()
      );

      var results = await queryTask;

      if (token.IsCancellationRequested)
        return;

      QueryStatus = QueryState.Ok;
      SetQueryStatusMessage(QueryStatus);
      m_candidates.Reset(results);
    }

    /// <summary>
    /// Sets the query error.
    /// </summary>
    /// <param name="error">Error message.</param>
    /// <param name="queryEx">An exception.</param>
    /// <param name="token">A cancellation token.</param>
    protected void QuerySetError(string error, Exception queryEx, CancellationToken token)
    {
      // A cancelled query's failure is neither logged nor shown, so it cannot clobber the state of
      // the query that replaced it.
      if (token.IsCancellationRequested)
        return;

      RhinoCode.Logger.Error(error);
      QueryStatus = QueryState.Fail(queryEx);
      SetQueryStatusMessage(QueryStatus);
      m_candidates.Reset();
    }


    /// <summary>
    /// Resets the state of the aspect and cancels any running query.
    /// </summary>
    protected void QueryCancelAndReset()
    {
      // Cancelling the current token makes any in-flight query return at its next cancellation
      // check.
      m_tokens.Cancel();
      QueryStatus = QueryState.Ok;
      SetQueryStatusMessage(QueryStatus);
      m_candidates.Reset();
    }

    /// <summary>
    /// Maps the query state to one message under m_queryMsgId: failure pushes an error, querying
    /// swaps in or pushes a progress note, and Ok pops it.
    /// </summary>
    protected void SetQueryStatusMessage(QueryState qstate)
    {
      if(qstate.Failure)
      {
        m_messages.Push(new Message(m_queryMsgId,
          GetQueryingSpecsErrorMessage(), MessageKind.Error));
      }
      else if (qstate.QuerySource is QuerySource.Locals 
        or QuerySource.Connection)
      {
        var msgStr = qstate.QuerySource == QuerySource.Connection
          ? GetQueryingSpecsMessage() : GetQueryingLocalsMessage();
        var prog = new ProgressMessage(m_queryMsgId, msgStr,
          ProgressMessageKind.QueryingEnvirons);
        
        // Swapping keeps a single progress entry as the state moves from locals to connection
        // instead of stacking two.
        if (m_messages.TryFind(m_queryMsgId, out var msg))
          m_messages.Swap(msg, prog);
        else
          m_messages.Push(prog);
      }
      else
      {
        m_messages.Pop(m_queryMsgId);
      }
    }

    /// <summary>
    /// Creates the environs choice for the <see cref="Code"/> instance.
    /// </summary>
    /// <param name="choice">Resulting choice.</param>
    /// <returns>True on success; otherwise, false.</returns>
    protected bool TryGetCodeEnvironsChoice(out EnvironsChoice choice)
    {
      choice = null;
      var language = m_code.Language;
      // Only languages that expose an IEnvirons give a choice; without an environ of the code the
      // choice is built from the environs alone.
      if(language.Environs is IEnvirons environs)
      {
        var environ = m_code.Environ;
        if (environ != null)
          choice = new EnvironsChoice(environs, environ);
        else
          choice = new EnvironsChoice(environs);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Collects directives for a given choice.
    /// </summary>
    /// <param name="choice">Target choice.</param>
    /// <returns>Array of directives or an empty array.</returns>
    protected PackageSpecDirective[] GetDirectives(EnvironsChoice choice)
    {
      var term = m_term ?? string.Empty;
      // An empty term means no directives, which sends the query down the locals-only path.
      if (string.IsNullOrEmpty(term))
        return Array.Empty<PackageSpecDirective>();
      return choice.Environs.GetDirectives(term).ToArray();
    }

    /// <summary>
    /// Checks if the given search term is parsable.
    /// </summary>
    /// <returns>Failure status has the exception.</returns>
    protected Result CheckSearchTermValidity()
    {
      // Blank terms are valid; they simply list the installed packages.
      if (string.IsNullOrWhiteSpace(m_term))
        return Result.Ok;

      try
      {
        // Getting the directives must not throw an exception for
        // us to be OK. Get the current environs that receive the
        // candidate to be consistent with what we're going to 
        // rely on later for the session data.
        if (TryGetCurrentEnvirons(out var choice))
          choice.Environs.GetDirectives(m_term).ToArray();

        return Result.Ok;
      }
      catch(Exception ex)
      {
        return Result.Fail(ex.Message, ex);
      }
    }

    // Aspect Events ======================================================
    /// <summary>
    /// Called when current environs changes.
    /// </summary>
    protected virtual void OnCurrentEnvironsChanged()
    {
      OnPropertyChanged(nameof(IsValid));

      if(TryGetCurrentEnvirons(out var choice)
      && choice.Environ.SiteState == PackageSiteState.Ready)
      {
        Messages.Pop(m_msgId);
        // Not awaited; errors are caught inside and stale results are dropped by the token checks.
        QueryLocalsAndConnection();
      }
      else
      {
        // Stays in the stack until a later selection with an Ok site pops it.
        Messages.Push(new Message(m_msgId, GetEnvironErrorMessage(), MessageKind.Error));
        m_candidates.Reset();
      }
    }

    /// <summary>
    /// Called when the search term changes.
    /// </summary>
    protected virtual void OnSearchTermChanged()
    {
      // Validity is computed before notifying, so bindings read the new status with HasSearchTerm
      // and the query returns early on a failed term.
      m_termStatus = CheckSearchTermValidity();
      OnPropertyChanged(nameof(HasSearchTerm));
      OnPropertyChanged(nameof(SearchTerm));
      OnPropertyChanged(nameof(SearchTermStatus));
      QueryLocalsAndConnection();
    }

    /// <summary>
    /// Gets or creates a connection for a given choice.
    /// </summary>
    /// <param name="choice">A choice.</param>
    /// <param name="connection">A connection result.</param>
    protected bool TryGetOrCreateConnection(EnvironsChoice choice, out IEnvironConnection connection)
    {
      connection = null;
      // Connections are cached per choice Key and reused across queries until DropConnections.
      if(m_connections.TryGetValue(choice.Key, out var conn))
      {
        connection = conn;
        return true;
      }
      try
      {
        conn = choice.Environ.Connect(m_connectCtx);
        // A null connection is not cached, so the next query tries to connect again.
        if(conn != null)
        {
          m_connections[choice.Key] = conn;
          connection = conn;
          return true;
        }
      }
      catch(Exception ex)
      {
        // Connection failures are only logged; the caller then cancels and resets the query.
        RhinoCode.Logger.Error(
          $"Error connecting to environ {choice.Key} | {ex}");
      }
      return false;
    }

    #region AspectBinding Lifestyle
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        m_tokens.Dispose();
      }
      base.Dispose(disposing);
    }
    #endregion AspectBinding Lifestyle

    protected class CandidatesAspect : ChoiceListAspect<IPackageInfo>
    {
      /// <summary>
      /// Initializes a new instance of the <see cref="CandidatesAspect"/> class.
      /// </summary>
      public CandidatesAspect() : base(-1) { }

      public void Reset()
      {
        m_items.Reset();
        // Every reset returns selection to none, so a stale index never points into a new list.
        CurrentIndex = m_defaultIndex;
      }

      public void Reset(IPackageInfo pi)
      {
        m_items.Reset(pi);
        CurrentIndex = m_defaultIndex;
      }

      public void Reset(IEnumerable<IPackageInfo> pis)
      {
        m_items.Reset(pis);
        CurrentIndex = m_defaultIndex;
      }
    }
  }
}
