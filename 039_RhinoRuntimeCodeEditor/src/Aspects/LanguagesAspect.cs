/*
 * Tracks which scripting languages are loaded and ready, keeping the ready ones in the inherited
 * item list and reporting load failures through HasErrors and Messages. The Watch methods resolve
 * specs to registered languages, add those not yet ready to a watching list and wait for each to
 * become ready. The Wait methods await the registry's status tasks for a project, code, spec or
 * spec set and then check readiness. The final wait-and-check step of both paths runs under a
 * one-slot semaphore, so those steps never overlap. WithResponder installs a query responder on an
 * aspect for the lifetime of a disposable scope.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Registry;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  public abstract class LanguagesAspect :
    ListAspect<ILanguage>,
    ILanguagesAspect
  {
    protected readonly LaunchConfigs m_configs;
    /// <summary>
    /// Held for the whole of WatchReadyAsync and WaitReadyAsync, including their awaits, so the
    /// item and watching lists are changed by one of them at a time.
    /// </summary>
    protected readonly SemaphoreSlim m_lock = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Languages found not yet ready during the current watch; filled and cleared within one
    /// WatchReadyAsync call.
    /// </summary>
    protected readonly List<ILanguage> m_watching = new List<ILanguage>();
    /// <summary>
    /// One id per aspect instance, shared by every load error message this aspect pushes.
    /// </summary>
    protected readonly Guid m_msgId = Guid.NewGuid();
    protected bool m_hasErrors;
    protected MessageStack m_messages = new MessageStack();

    #region constructor

    public LanguagesAspect(
      LaunchConfigs configs)
    {
      m_configs = configs;
    }
    #endregion
    
    #region properties

    public bool HasErrors
    {
      get => m_hasErrors;
      protected set
      {
        // Raises the change notice only on a real change; this class only ever sets it to true.
        if (m_hasErrors == value)
          return;
        m_hasErrors = value;
        OnPropertyChanged(nameof(HasErrors));
      }
    }

    public bool IsWatchingLanguages => m_watching.Count > 0;
    
    protected ILanguageQueryResponderAsync? m_queryResponder;
    public ILanguageQueryResponderAsync? LanguageQueryResponder
    {
      get => m_queryResponder;
      set
      {
        if (m_queryResponder == value)
          return;
        m_queryResponder = value;
        OnPropertyChanged(nameof(LanguageQueryResponder));
      }
    }

    public WithResponder WithLanguageQueryResponder(ILanguageQueryResponderAsync responder)
    {
      return new WithResponder(this, responder);
    }
    
    public MessageStack Messages
    {
      get => m_messages;
      set
      {
        if (m_messages == value)
          return;
        // A null assignment is replaced by a fresh empty stack, so Messages is never null.
        m_messages = value ?? new MessageStack();
        OnPropertyChanged(nameof(Messages));
      }
    }
    
    #endregion

    #region abstract
    protected abstract ILanguageQueryResponderAsync CreateLanguageQueryResponder();
    protected abstract ILanguageQueryResponderAsync CreateLanguageQueryResponder(LanguageSpec spec);
    #endregion

    #region virtual
    protected abstract string GetLanguageLoadErrorMessage();
    protected abstract string GetLanguageLoadErrorMessage(LanguageSpec spec);

    #endregion
    
    #region methods

    public virtual IComparer<LanguageSpec> GetLanguageComparer()
    {
      return new LanguageComparer();
    }
    
    public IEnumerable<LanguageIdentity> GetResolvedLanguageIds(IEnumerable<LanguageSpec> specs)
    {
      // Queried once when enumeration starts, since the method is a lazy iterator; specs that
      // resolve to no registered language are skipped, so the result may be shorter than the
      // input.
      var languages = RhinoCode.Languages.QueryRegistered();
      foreach (var spec in specs)
        if (languages.TryResolveLanguage(
          spec, out var value))
          yield return value.Id;
    }

    public virtual IEnumerable<LanguageSpec> GetKnownLanguageSpecs()
    {
      yield return LanguageSpec.Python3;
      yield return LanguageSpec.Python2;
      yield return LanguageSpec.CSharp;
    }
    
    public virtual Task<bool> WatchLanguageReadyAsync(IEnumerable<LanguageSpec> specs)
    {
      // Duplicate specs are dropped before watching; the explicit responder, when set, wins over a
      // freshly created one.
      var traceMe = specs.Distinct().ToArray();
      var responder = LanguageQueryResponder
                      ?? CreateLanguageQueryResponder();
      return WatchReadyAsync(traceMe, responder);
    }

    public virtual Task<bool> WatchLanguageReadyAsync(IEnumerable<LanguageSpec> specs, ILanguageQueryResponderAsync responder)
    {
      var traceMe = specs.Distinct().ToArray();
      return WatchReadyAsync(traceMe, responder);
    }
    
    public virtual Task<bool> WaitLanguageReadyAsync(
      IProject project)
    {
      var responder = LanguageQueryResponder
                      ?? CreateLanguageQueryResponder();
      return WaitLanguageReadyAsync(project, responder);
    }

    public virtual async Task<bool> WaitLanguageReadyAsync(IProject project, ILanguageQueryResponderAsync responder)
    {
      var tasks = new List<Task>();
      // Project specs that resolve to no registered language are dropped here, so they are neither
      // waited on nor counted as failures; each resolved id is cast back to a spec.
      var traceMe = GetResolvedLanguageIds(project.QueryLanguageSpecs()).Select(id => (LanguageSpec)id).ToArray();
      foreach (LanguageSpec spec in traceMe)
      {
        var task = WaitLanguageReadyAsync(spec, responder);
        tasks.Add(task);
      }

      // Awaits the per-spec tasks and then rechecks every spec; each per-spec call may already
      // have pushed its own error, and a failure here pushes one more general message.
      var ready = await WaitReadyAsync(tasks, traceMe);
      if (!ready)
      {
        HasErrors = true;
        Messages.Push(
          new Message(
            m_msgId,
            GetLanguageLoadErrorMessage(),
            MessageKind.Error));
      }

      return ready;
    }

    public virtual Task<bool> WaitLanguageReadyAsync(ICode icode)
    {
      var responder = LanguageQueryResponder
                      ?? CreateLanguageQueryResponder();
      return WaitLanguageReadyAsync(icode, responder);
    }

    public virtual Task<bool> WaitLanguageReadyAsync(ICode icode, ILanguageQueryResponderAsync responder)
    {
      if (icode is Code)
      {
        return Task.FromResult(true); // blank always ready.
      }

      if (RhinoCode.Languages.QueryRegistered().TryResolveLanguage(
        icode, out var e))
        return WaitLanguageReadyAsync(e.Id, responder);

      // Code that resolves to no registered language returns false without setting HasErrors or
      // pushing a message.
      return Task.FromResult(false);
    }

    public virtual Task<bool> WaitLanguageReadyAsync(LanguageSpec spec)
    {
      var responder = LanguageQueryResponder
                      ?? CreateLanguageQueryResponder(spec);
      return WaitLanguageReadyAsync(spec, responder);
    }

    public virtual async Task<bool> WaitLanguageReadyAsync(LanguageSpec spec, ILanguageQueryResponderAsync responder)
    {
      var tasks = new List<Task>();
      // No status task is awaited for the Any spec or when nothing for this spec is still pending;
      // the readiness check below then decides the result from the current status alone.
      if (spec != LanguageSpec.Any
          && RhinoCode.Languages.QueryRegistered().QueryAwaiting(
            spec).Any())
      {
        var task = RhinoCode.Languages.WaitStatusCompleteAsync(spec, responder);
        tasks.Add(task);
      }

      var ready = await WaitReadyAsync(tasks, new[] { spec });
      if (!ready)
      {
        HasErrors = true;
        Messages.Push(
          new Message(
            m_msgId,
            GetLanguageLoadErrorMessage(spec),
            MessageKind.Error));
      }

      return ready;
    }

    public virtual Task<bool> WaitLanguageReadyAsync(IEnumerable<LanguageSpec> specs)
    {
      var responder = LanguageQueryResponder
                      ?? CreateLanguageQueryResponder();
      return WaitLanguageReadyAsync(specs, responder);
    }

    public virtual async Task<bool> WaitLanguageReadyAsync(IEnumerable<LanguageSpec> specs, ILanguageQueryResponderAsync responder)
    {
      var tasks = new List<Task>();
      // A single registry task covers the whole set, started only if at least one spec still has
      // something pending.
      if (specs.Any(s =>
        RhinoCode.Languages.QueryRegistered().QueryAwaiting(
          s).Any()))
      {
        var task = RhinoCode.Languages.WaitStatusCompleteAsync(specs, responder);
        tasks.Add(task);
      }

      var ready = await WaitReadyAsync(tasks, specs.ToArray());
      if (!ready)
      {
        HasErrors = true;
        Messages.Push(
          new Message(
            m_msgId,
            GetLanguageLoadErrorMessage(),
            MessageKind.Error));
      }

      return ready;
    }
    
    #endregion
    
    #region formatters

    public virtual string GetLanguageIdentifier(LanguageIdentity id)
    {
      return id.GetNameWithVersion();
    }

    public virtual string GetLanguageName(LanguageSpec spec)
    {
      return spec.ToString();
    }

    #endregion

    #region interface ILanguagesMenuAspect
    
    public IEnumerable<ILanguage> GetKnownLanguages()
    {
      // enumerate languages from the known specs.
      foreach (var spec in GetKnownLanguageSpecs())
      {
        // Picks the newest registered language that passes each known spec; specs with no match
        // are skipped, so the default specs yield at most three languages.
        var language = RhinoCode.Languages
          .WherePasses(spec)
          .QueryLatest();

        if (language != null)
          yield return language;
      }
    }
    
    #endregion
    
    #region watching languages

    public IEnumerable<ILanguage> GetWatchingLanguages()
    {
      // OrderBy is deferred, so the order and contents reflect the watching list when the caller
      // enumerates, not when this is called.
      return m_watching
        .OrderBy(l => l.Id, new LanguageComparer()).AsEnumerable();
    }

    #endregion

    #region storing prefs

    public virtual void StorePrefs(IAspectPrefs prefs)
    {
    }

    #endregion
    
    #region loading prefs

    public virtual void LoadPrefs(IAspectPrefs prefs)
    {
    }

    #endregion

    #region watch language ready

    protected virtual void OnBeginWatchingLanguages(
      IEnumerable<LanguageSpec> specs)
    {
    }

    protected virtual void OnEndWatchingLanguages(
      IEnumerable<LanguageSpec> specs)
    {
    }

    protected async Task<bool> WatchReadyAsync(
      LanguageSpec[] specs, ILanguageQueryResponderAsync? responder)
    {
      await m_lock.WaitAsync();
      try
      {
        OnBeginWatchingLanguages(specs);

        // need to track all the languages
        if (responder == null)
          RhinoCode.Languages.WaitLoadComplete(specs);
        else
          RhinoCode.Languages.WaitLoadComplete(specs, responder);

        var watching = new List<Task<bool>>();
        // Every registered language that passes any of the specs, with duplicates by Id removed,
        // so two specs matching the same language leave a single entry.
        var unique = specs
          .SelectMany(spec =>
            RhinoCode.Languages.WherePasses(spec))
          .Distinct(new LanguageEqualityComparer())
          .ToArray();
        foreach (var language in unique)
        {
          // Ready languages go straight into the item list; only the rest are watched, each with a
          // task that waits for readiness and then appends it.
          if (!AppendReady(language))
          {
            m_watching.Add(language);
            watching.Add(WaitReadyAndAppendAsync(language));
          }
        }

        OnPropertyChanged(nameof(IsWatchingLanguages));

        if (responder == null)
          RhinoCode.Languages.WaitStatusCompleteAsync(specs);
        else
          RhinoCode.Languages.WaitStatusCompleteAsync(specs, responder);

        // The result is true only if every watched language became ready and was appended; an
        // empty watch list gives true.
        var results = await Task.WhenAll(watching);
        var ready = results.All(r => r);
        // Cleared before the finally block raises IsWatchingLanguages, so observers see false
        // there.
        m_watching.Clear();

        // failure to load is an actual failure that we notice.
        if (!ready)
        {
          HasErrors = true;
        }

        return ready;
      }
      catch (Exception error)
      {
        // Any exception is logged and reported as a load error message, and the method returns
        // false after the finally block runs.
        HasErrors = true;
        RhinoCode.Logger.Error(
          $"Error while waiting language ready | {error}");
        Messages.Push(
          new Message(
            m_msgId,
            GetLanguageLoadErrorMessage(),
            MessageKind.Error));
      }
      finally
      {
        // Runs on success and failure alike, always ending the watch and releasing the semaphore
        // taken at entry.
        OnPropertyChanged(nameof(IsWatchingLanguages));
        OnEndWatchingLanguages(specs);
        m_lock.Release();
      }

      return false;
    }

    protected async Task<bool> WaitReadyAsync(List<Task> tasks, IEnumerable<LanguageSpec> specs)
    {
      await m_lock.WaitAsync();
      try
      {
        await Task.WhenAll(tasks);

        var result = true;
        // &= evaluates every spec even after a failure, so every ready spec is still appended; for
        // Python3 ready and CSharp unresolved, true & false gives false while Python3 is added.
        foreach (var spec in specs)
          result &= AppendReady(spec);
        return result;
      }
      finally
      {
        m_lock.Release();
      }
    }

    protected bool AppendReady(LanguageSpec spec)
    {
      // Uses the newest registered language for the spec; with none, the spec counts as not ready.
      var language = RhinoCode.Languages.QueryLatest(spec);
      if (language == null)
        return false;

      return AppendReady(language);
    }

    protected bool AppendReady(ILanguage language)
    {
      // A language already listed counts as ready without rechecking its status, and this check
      // keeps the item list free of duplicates added here.
      var exists = m_items.Contains(language);
      if (exists)
      {
        return true;
      }

      if (language.Status.IsReady)
      {
        m_items.Add(language);
        return true;
      }

      return false;
    }

    /// <summary>
    /// Awaits a task and discards any exception it ends with, cancellation or otherwise, so the
    /// caller never sees the fault.
    /// </summary>
    protected static async Task AwaitCancel(Task task)
    {
      try
      {
        await task.ConfigureAwait(false);
      }
      catch (OperationCanceledException)
      {
      }
      catch
      {
      }
    }

    private async Task<bool> WaitReadyAndAppendAsync(ILanguage language)
    {
      // Short-circuits: a language whose wait reports false is not appended.
      return await language.Status.WaitReadyAsync()
             && AppendReady(language);
    }

    protected class LanguageEqualityComparer : IEqualityComparer<ILanguage>
    {
      public bool Equals(ILanguage? x, ILanguage? y)
      {
        // Null on either side, even both, counts as unequal.
        if (x == null || y == null)
          return false;
        return x.Id.Equals(y.Id);
      }

      public int GetHashCode(ILanguage obj)
      {
        return obj.Id.GetHashCode();
      }
    }

    #endregion
  }

  
  /// <summary>
  /// Installs a responder on the aspect on construction and removes it on dispose, so Wait and
  /// Watch overloads that take no responder use it in between.
  /// </summary>
  public class WithResponder : Binder
  {
    protected readonly ILanguagesAspect m_aspect;
    protected readonly ILanguageQueryResponderAsync m_responder;
    public WithResponder(
      ILanguagesAspect aspect,
      ILanguageQueryResponderAsync responder)
    {
      m_aspect = aspect;
      m_responder = responder;
      m_aspect.LanguageQueryResponder = responder;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Cleared only if the aspect still holds this responder, so a responder set later by
        // another scope or caller is left in place.
        if (m_aspect.LanguageQueryResponder == m_responder)
        {
          m_aspect.LanguageQueryResponder = null;
        }
      }
      base.Dispose(disposing);
    }
  }
}
