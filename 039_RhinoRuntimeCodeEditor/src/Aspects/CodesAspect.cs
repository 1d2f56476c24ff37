using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.UI;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Profiling;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Text;
using Rhino.Runtime.Code.Testing;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Platform;

namespace Rhino.Runtime.Code.Editor.Aspects
{
#if OTHER_VERSION // another version, and nothing calls it
  public interface ICodesAspect : IListAspect<ICodeItem>{
    ICode Preview { get; set; }
    ICodesList CodesList { get; }
    bool HasCodes { get; }
    FreezePolicy ReadOnlyOnExecutePolicy { get; set; }
    FreezePolicy LockOnExecutePolicy { get; set; }
    bool SaveOnExecute { get; set; }
    bool RecordUndoOnExecute { get; set; }
    bool PlatformWriteOutputs { get; set; }
    bool PlatformWriteErrors { get; set; }
    bool WatchStorage { get; set; }
    bool PromptExpiredStorage { get; set; }
    bool AutoClearTerminal { get; set; }
    Rhino.Runtime.Code.Execution.BuildKind? RunKind { get; }
    bool IsRunning { get; }
    bool HasRunFailures { get; }
    IRunContextAspect RunContext { get; }
    IDebugControls DebugControls { get; }
    bool HasDebugControls { get; }
    DebugControlsState DebugControlsState { get; }
    bool IsDiagnosing { get; set; }
    IProfiler Profiler { get; }
    bool HasProfiler { get; }
    bool CanTrace { get; }
    bool CanDebug { get; }
    bool CanProfile { get; }

    ILanguagesAspect Languages { get; }
    IPromptsAspect Prompts { get; }

    ITerminalAspect Terminal { get; }

    IProjectsAspect Projects { get; }

    IRecentsAspect Recents { get; }

    ITestsAspect Tests { get; }

    int IndexOf(ICodeItem item);
    bool Contains(Guid codeId);

    bool Contains(ICode code);
    bool Contains(CodeReference reference);
    bool Contains(ExecFrame frame);
    bool Contains(Diagnostics.Diagnostic diagnostic);

    ICodeItem Find(Guid codeId);

    ICodeItem Find(ICode code);
    ICodeItem Find(CodeReference reference);
    ICodeItem Find(Uri uri);
    ICodeItem Find(ExecFrame frame);
    ICodeItem Find(Diagnostics.Diagnostic diagnostic);

    bool IsCurrent(ICodeItem item);
    bool IsCurrent(Guid codeId);
    bool IsCurrent(ICode code);
    bool IsCurrent(CodeReference reference);
    bool IsCurrent(ExecFrame frame);
    bool IsCurrent(Diagnostics.Diagnostic diagnostic);

    bool TrySetCurrent(ICode code);
    bool TrySetCurrent(Guid id);
    bool TrySetCurrent(CodeReference reference);
    bool TrySetCurrent(ExecFrame frame);
    bool TrySetCurrent(Diagnostics.Diagnostic diagnostic);

    bool TryGetCurrent(out ICodeItem item);

    bool TryGet(int index, out ICodeItem item);

    bool TryFind(Guid id, out ICodeItem item);
    bool TryFind(ICode code, out ICodeItem item);
    bool TryFind(CodeReference reference, out ICodeItem item);
    bool TryFind(Uri uri, out ICodeItem item);

    /// <summary>
    /// Reads source text if deferred, picks up language, then tries to add code
    /// to this model after current selected.  If any of those things fails, the
    /// add will fail.  If the code is a storage entry
    /// </summary>
    /// <param name="code">Code item to add</param>
    Task<bool> TryAddAfterCurrent(ICode code);

    Task<bool> TryAddAfterCurrent(ICode code, AddOptions options);

    /// <summary>
    /// Reads source text if deferred, picks up language, then tries to add a 
    /// copy of the code to this model after current selected.  The copy will 
    /// have a new identifier and not be stored.  If any of those things fails,
    /// the add will fail.
    /// </summary>
    /// <param name="code">Code item to add</param>
    Task<bool> TryAddCopyAfterCurrent(ICode code);

    Task<bool> TryAddCopyAfterCurrent(ICode code, AddOptions options);

    /// <summary>
    /// Reads source text if deferred, picks up language, then tries to add code
    /// to the end of this model.  You may want to select it afterwards.
    /// </summary>
    /// <param name="code">Code item to add</param>
    Task<bool> TryAdd(ICode code);

    Task<bool> TryAdd(ICode code, AddOptions options);

    /// <summary>
    /// Reads source text if deferred, picks up language, then tries to add a 
    /// copy of the code to the end of this model.  The copy will have a new id 
    /// and not be stored.
    /// </summary>
    /// <param name="code">Code item to add</param>
    Task<bool> TryAddCopy(ICode code);

    Task<bool> TryAddCopy(ICode code, AddOptions options);

    /// <summary>
    /// Reads source text if deferred, picks up language, then tries to add code
    /// to this model at given index.
    /// </summary>
    /// <param name="index">Index to add code</param>
    /// <param name="code">Code item to add</param>
    Task<bool> TryInsert(int index, ICode code);

    Task<bool> TryInsert(int index, ICode code, AddOptions options);

    /// <summary>
    /// Reads source text if deferred, picks up language, then tries to add a 
    /// copy of the code to this model at given index.  The copy will have a 
    /// new identifier and not be stored.
    /// </summary>
    /// <param name="index">Index to add code</param>
    /// <param name="code">Code item to add</param>
    Task<bool> TryInsertCopy(int index, ICode code);

    Task<bool> TryInsertCopy(int index, ICode code, AddOptions options);

    Task<bool> TryDuplicateCurrent();

    Task<bool> TryDuplicate(ICode code);

    Task<bool> TryDuplicate(Guid id);

    Task<Code> ReadSourceAndCreateCodeAsync(ICode code);
    Task<Code> ReadSourceAndCreateCodeAsync(ICode code, Guid id);

    IEnumerable<ICodeItem> GetItems(bool includeCurrent);

    /// <summary>
    /// Restores given code.
    /// </summary>
    /// <param name="item">Code to restore.</param>
    Task<bool> Restore(ICodeItem item);

    /// <summary>
    /// Restores given code reporting on provider.
    /// </summary>
    /// <param name="item">Code to restore.</param>
    /// <param name="reporter">Restore progress reporter.</param>
    Task<bool> Restore(ICodeItem item, IProgress<ProgressReport> reporter);

    /// <summary>
    /// Reads source text if deferred, picks up language, then restores code.
    /// </summary>
    /// <param name="code">Code to restore.</param>
    Task<bool> Restore(ICode code);

    /// <summary>
    /// Reads source text if deferred, picks up language, then restores code 
    /// reporting on provider.
    /// </summary>
    /// <param name="code">Code to restore.</param>
    /// <param name="reporter">Restore progress reporter.</param>
    Task<bool> Restore(ICode code, IProgress<ProgressReport> reporter);

    /// <summary>
    /// Restores and then runs code.
    /// </summary>
    /// <param name="item">Code to run.</param>
    Task<bool> RestoreAndRun(ICodeItem item);

    /// <summary>
    /// Restores and then runs code reporting code restore progress.
    /// </summary>
    /// <param name="item">Code to restore.</param>
    /// <param name="reporter">Restore progress reporter.</param>
    Task<bool> RestoreAndRun(ICodeItem item, IProgress<ProgressReport> reporter);

    /// <summary>
    /// Reads source text if deferred, picks up language, then restores and 
    /// then runs code.
    /// </summary>
    /// <param name="code">Code to run.</param>
    Task<bool> RestoreAndRun(ICode code);
    
    /// <summary>
    /// Reads source text if deferred, picks up language, restores and then 
    /// runs code reporting restore progess.
    /// </summary>
    /// <param name="code">Code to run.</param>
    /// <param name="reporter">Restore progress reporter.</param>
    Task<bool> RestoreAndRun(ICode code, IProgress<ProgressReport> reporter);

    /// <summary>
    /// Restores and then debugs code.
    /// </summary>
    /// <param name="item">Code to debug.</param>
    Task<bool> RestoreAndDebug(ICodeItem item);

    /// <summary>
    /// Restores and then debugs code reporting code restore progress.
    /// </summary>
    /// <param name="item">Code to restore.</param>
    /// <param name="reporter">Restore progress reporter.</param>
    Task<bool> RestoreAndDebug(ICodeItem item, IProgress<ProgressReport> reporter);

    /// <summary>
    /// Debug the source code of given code.
    /// </summary>
    /// <param name="code">Code to debug</param>
    Task<bool> Debug(ICode code);

    /// <summary>
    ///   Remove the refernced code. If the code does not belong it does nothing.
    /// </summary>
    /// <param name="code">Code to remove.</param>
    void Remove(ICode code);

    void Remove(Guid id);

    /// <summary>
    ///   Removes codes with references not nullable and belonging to this list. 
    /// </summary>
    /// <param name="codes">Codes to remove.</param>
    void Remove(IEnumerable<ICode> codes);

    void Remove(IEnumerable<Guid> ids);

    /// <summary>
    /// Remove all codes from this list and set the current code to null.
    /// </summary>
    void RemoveAll();

    /// <summary>
    /// Move specified code to the given index if belonging to this list.
    /// </summary>
    /// <param name="code">The code to move.</param>
    /// <param name="newIndex">The new code position.</param>
    void Move(ICode code, int newIndex);

    void Move(Guid id, int newIndex);

    void CancelPendingPreviews();

    void SetPauseOnExceptionPolicy(DebugPauseOnExceptionPolicy policy);

    void ResetPauseOnExceptionPolicy();

    /// <summary>
    /// Prompts the user if the debug are running, and then stop if required. 
    /// </summary>
    /// <returns>True, response YES or not running, otherwise false.</returns>
    Task<QuestionResponse> PromptStopDebug();

    /// <summary>
    /// Stops debug all debug running codes in this model. 
    /// </summary>
    void StopDebug();

    void MaybeRemovePreview(ICode code);

    void MaybeRemovePreview(Uri uri);

    // Load and store

    void StorePrefs(IAspectPrefs prefs);

    void LoadPrefs(IAspectPrefs prefs);
  }

  public interface ICodesAspect<TCode> : IListAspect<TCode>, ICodesAspect where TCode : ICodeItem { }

#endif
  public abstract partial class CodesAspect<TItem, TItemOut, TCodesList> : 
    ListAspect<TItem, TItemOut>, ICodesAspect, IChoiceListAspect<ICodeItem>, IAspectWithPrefs where TCodesList : ICodesList
      where TItem : CodesAspect<TItem, TItemOut, TCodesList>.CodeItem, TItemOut
      where TItemOut : ICodeItem
  {
    #region Aspect of the Code proxy

    public class CodesAspectProxy<TModel> : Aspect, ICodesList where TModel : CodesAspect<TItem, TItemOut, TCodesList>
    {
      protected readonly TModel m_model;

      public bool HasCurrent => m_model.HasCurrent;

      public bool TryGetCurrent(out Code code) => m_model.TryGetCurrent(out code);

      public bool HasItems => m_model.HasItems;

      public int Count => m_model.Count;

      public int CurrentIndex => m_model.CurrentIndex;

      public Code Current => ((CodeItem) m_model.Current)?.Code;

      public RunResult CurrentResult => ((CodeItem)m_model.Current)?.LastResult;

      public IRunContextAspect RunContext => m_model.RunContext;

      public IDebugControls DebugControls => m_model.DebugControls;

      public bool IsDiagnosing => m_model.IsDiagnosing;

      public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;

      public CodesAspectProxy(TModel owner)
      {
        m_model = owner;
        Bind(() => OnPropertyChanged(nameof(HasItems)), m_model, nameof(HasItems));
        Bind(() => OnPropertyChanged(nameof(Count)), m_model, nameof(Count));
        Bind(() => OnPropertyChanged(nameof(HasCurrent)), m_model, nameof(HasCurrent));
        Bind(() => OnPropertyChanged(nameof(CurrentIndex)), m_model, nameof(CurrentIndex));
        Bind(() => OnPropertyChanged(nameof(Current)), m_model, nameof(Current));
        Bind(() => OnPropertyChanged(nameof(CurrentResult)), m_model, new string[] { nameof(Current), nameof(CodeItem.LastResult) });
        Bind(() => OnPropertyChanged(nameof(RunContext)), m_model, nameof(RunContext));
        Bind(() => OnPropertyChanged(nameof(DebugControls)), m_model, nameof(DebugControls));
        Bind(() => OnPropertyChanged(nameof(IsDiagnosing)), m_model, nameof(IsDiagnosing));
        m_model.CollectionChanged += OnModelCollectionChanged;
      }

      IEnumerable<Code> IListAspect<Code>.CastEnumerable() => 
        m_model.Select(ci => ci.Code);

      public bool TryFind(ICode code, out Code match) => m_model.TryFind(code, out match);

      public bool TryFind(Guid id, out Code match) => m_model.TryFind(id, out match);

      public bool TryFind(CodeReference reference, out Code match) => m_model.TryFind(reference, out match);

      public IEnumerable<Code> GetItems() =>
        m_model.Select(ci => ci.Code);

      Code IListAspect<Code>.GetItemAt(int index) => GetItemAt(index).Code;

      public TItemOut GetItemAt(int index) => m_model.GetItemAt(index);

      public IEnumerable<object> CastEnumerableOfObject() => m_model.CastEnumerableOfObject();

      protected void OnModelCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
      {
        System.Collections.Specialized.NotifyCollectionChangedEventArgs args;

        switch (e.Action)
        {
          case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
            args = new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
              e.Action, ToCodeList(e.NewItems), e.NewStartingIndex);
            break;
          case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
            args = new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
              e.Action, ToCodeList(e.OldItems), e.OldStartingIndex);
            break;
          case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
            args = new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
              e.Action, ToCodeList(e.NewItems), ToCodeList(e.OldItems), e.OldStartingIndex);
            break;
          case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
            args = new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
              e.Action, ToCodeList(e.NewItems), e.NewStartingIndex, e.OldStartingIndex);
            break;
          case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
          default:
            args = new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
              System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
            break;
        }

        CollectionChanged?.Invoke(this, args);
      }

      protected static System.Collections.IList ToCodeList(System.Collections.IList list)
      {
        if (list != null)
        {
          System.Collections.IList result = new List<Code>();
          foreach (object obj in list)
          {
            result.Add(((CodeItem) (TItem) obj).Code);
          }
          return result;
        }

        return Array.Empty<object>();
      }

      protected override void Dispose(bool disposing)
      {
        if (disposing)
        {
          m_model.CollectionChanged -= OnModelCollectionChanged;
        }
        
        base.Dispose(disposing);
      }
    }

    #endregion Aspect of the Code proxy
    #region Code item

    public abstract class CodeItem : Aspect, ICodeItem, IEquatable<ICodeItem>
    {
      protected readonly CodesAspect<TItem, TItemOut, TCodesList> m_model;
      protected string m_title = String.Empty;
      protected string m_languageDesc = String.Empty;
      protected string m_storageDesc = String.Empty;
      protected string m_description = String.Empty;
      protected bool m_managedReadOnly;
      protected bool m_managedLock;
      protected bool m_readOnly;
      protected bool m_locked;

      protected BuildKind? m_runKind;
      protected RunResult m_lastResult = RunResult.Empty;
      protected StorageSyncPolicy m_syncPolicy;
      protected StorageStatus m_storedstatus = StorageStatus.Unknown;
      protected bool m_attached;
      protected ExecFrame m_debugFrame = ExecFrame.Empty;

      public Code Code { get; }

      public Guid GroupId { get; protected set; } = Guid.Empty;

      public StoredTest Test { get; protected set; }

      /// <summary>
      /// Read-only also follows the text and the storage. The storage is consulted only when the
      /// code has one.
      /// </summary>
      public bool ReadOnly => m_readOnly || Code.Text.IsReadOnly || (Code.HasStorage ? Code.Storage.IsReadOnly : false);

      public bool Locked => m_locked;

      public bool Attached
      {
        get => m_attached;
        protected set
        {
          if (m_attached != value)
          {
            m_attached = value;
            OnPropertyChanged(nameof(Attached));
            OnAttachedChanged();
          }
        }
      }

      public ContextIdentityGroup LockedContexts { get; } = new ContextIdentityGroup();

      public bool IsProjectCode { get; protected set; }

      public bool IsTest => !(Test is null);

      public bool HasResult => LastResult != Rhino.Runtime.Code.Execution.RunResult.Empty;

      public string Title
      {
        get => m_title;
        protected set
        {
          string val = value ?? string.Empty;
          if (m_title?.Equals(val) ?? false) return;
          m_title = val;
          OnPropertyChanged(nameof(Title));
        }
      }

      public string LanguageDescription
      {
        get => m_languageDesc;
        protected set
        {
          string val = value ?? string.Empty;
          if (m_languageDesc?.Equals(val) ?? false) return;
          m_languageDesc = val;
          OnPropertyChanged(nameof(LanguageDescription));
        }
      }

      public string StorageDescription
      {
        get => m_storageDesc;
        protected set
        {
          string val = value ?? string.Empty;
          if (m_storageDesc?.Equals(val) ?? false) return;
          m_storageDesc = val;
          OnPropertyChanged(nameof(StorageDescription));
        }
      }

      public string Description
      {
        get => m_description;
        protected set
        {
          string val = value ?? string.Empty;
          if (m_description?.Equals(val) ?? false) return;
          m_description = val;
          OnPropertyChanged(nameof(Description));
        }
      }

      public StorageStatus StoredStatus
      {
        get => m_storedstatus;
        protected set
        {
          if (m_storedstatus != value)
          {
            m_storedstatus = value;
            OnPropertyChanged(nameof(StoredStatus));
            OnStoredStatusChanged();
          }
        }
      }

      /// <summary>
      /// The code's storage holds its text (it was just stored or loaded).
      /// </summary>
      public bool IsStored => StoredStatus == StorageStatus.UpToDate;

      public StorageSyncPolicy SyncPolicy
      {
        get => m_syncPolicy;
        set
        {
          if (m_syncPolicy != value)
          {
            m_syncPolicy = value;
            OnPropertyChanged(nameof(SyncPolicy));
            OnSyncPolicyChanged();
          }
        }
      }

      public BuildKind? RunKind
      {
        get => m_runKind;
        protected set
        {
          if (m_runKind != value)
          {
            this.m_runKind = value;
            OnPropertyChanged(nameof(RunKind));
          }
        }
      }

      public Rhino.Runtime.Code.Execution.RunResult LastResult
      {
        get => m_lastResult;
        set
        {
          var val = value ?? Rhino.Runtime.Code.Execution.RunResult.Empty;
          if (m_lastResult.Equals(val)) return;
          ResetResult(val);
        }
      }

      public ExecFrame DebugFrame
      {
        get => m_debugFrame;
        protected set
        {
          var val = value ?? ExecFrame.Empty;
          if (m_debugFrame != val)
          {
            m_debugFrame = val;
            OnPropertyChanged(nameof(DebugFrame));
          }
        }
      }

      /// <summary>
      /// Debugger and profiler are assigned only when the code has none, so controls set elsewhere
      /// are kept. Assigning the debugger also takes its current frame.
      /// </summary>
      public CodeItem(CodesAspect<TItem, TItemOut, TCodesList> model, Code code,
        bool locked, bool readOnly, IDebugControls debugger, IProfiler profiler)
      {
        if (model is null)
          throw new ArgumentNullException(nameof(model));

        if (code is null)
          throw new ArgumentNullException(nameof(code));

        m_model = model;
        m_managedReadOnly = readOnly;
        m_readOnly = readOnly;
        m_managedLock = locked;
        m_locked = locked;
        this.m_storedstatus = code.StoredStatus;
        Code = code;
        m_title = code.Title;
        m_languageDesc = GetLanguageDescription();
        m_storageDesc = GetStorageDescription();

        if (!Code.HasDebugControls && debugger != null)
        {
          Code.DebugControls = debugger;
          DebugFrame = debugger.Results.CurrentThread.CurrentFrame;
        }

        if (!Code.HasProfiler && profiler != null)
        {
          Code.Profiler = profiler;
        }

        SetCodeParamsFromServers();
        // Subscriptions come after the controls are assigned, so SubscribeCodeDebuggerControls
        // sees the final debugger.
        SubscribeCode();
        Bind<bool>(OnWatchStorageChanged, m_model, nameof(CodesAspect<TItem, TItemOut, TCodesList>.WatchStorage));
      }

      public Models.Snapshot ToSnapshot() => new Models.Snapshot(Code, GroupId);

      /// <summary>
      /// When the project holds a file with the same URI but another id, the code takes the
      /// project's id, unless that id is already used by another listed item. This lets project
      /// lookups by id match.
      /// </summary>
      public void CheckProjectCode(IProject project)
      {
        if (!(project is null) && project.FindCode(Code.Id) is null)
        {
          var codeFound = project.GetCodes().FirstOrDefault(c => c.HasUri() && c.EqualsUri(Code));
          if(!(codeFound is null) && !m_model.TryFind(codeFound.Id, out TItem item))
          {
            Code.Id = codeFound.Id;
          }
        }
        SetProjectCode(project);
      }

      public void SetProjectCode(IProject project)
      {
        var projCode = project?.FindCode(Code.Id);
        // The title is overwritten only when the code is in the project, or just left it; leaving
        // sets an empty title.
        if (projCode != null || IsProjectCode)
        {
          Code.Title = projCode?.Title ?? string.Empty;
          Title = Code.Title;
        }
        IsProjectCode = projCode != null;
        OnPropertyChanged(nameof(IsProjectCode));
      }
    
      public void SetTest(StoredTest test)
      {
        Test = test;
        OnPropertyChanged(nameof(Test));
        OnPropertyChanged(nameof(IsTest));
      }
    
      public void SetGroupId(Guid id)
      {
        if (GroupId != id)
        {
          GroupId = id;
          OnPropertyChanged(nameof(GroupId));
        }
      }

      /// <summary>
      /// Items created read-only or locked keep that state. m_managedReadOnly and m_managedLock
      /// make these setters no-ops, so execution unlocking cannot clear them.
      /// </summary>
      public void SetReadOnly(bool readOnly)
      {
        if (!m_managedReadOnly)
        {
          if (m_readOnly != readOnly)
          {
            m_readOnly = readOnly;
            OnReadyOnlyChanged();
          }
        }
      }

      public void SetLocked(bool locked)
      {
        if (!m_managedLock)
        {
          if (m_locked != locked)
          {
            m_locked = locked;
            OnLockedChanged();
          }
        }
      }

      public void ResetResult() => ResetResult(Rhino.Runtime.Code.Execution.RunResult.Empty);

      public void ResetResult(Rhino.Runtime.Code.Execution.RunResult result)
      {
        m_lastResult = result ?? Rhino.Runtime.Code.Execution.RunResult.Empty;
        OnPropertyChanged(nameof(LastResult));
        OnPropertyChanged(nameof(HasResult));
        OnLastResultChanged();
      }

      /// <summary>
      /// The handler is detached around Reset so that clearing the set raises no per-item
      /// notification.
      /// </summary>
      public void ResetLockedContexts()
      {
        LockedContexts.CollectionChanged -= OnLockedContextsChanged;
        LockedContexts.Reset();
        LockedContexts.CollectionChanged += OnLockedContextsChanged;
      }

      public void StopDebug()
      {
        if (Attached)
        {
          Code.DebugControls?.Stop();
        }
      }

      public void OnExecuteBegin(BuildKind buildKind)
      {
        RunKind = buildKind;
      }

      public void OnExecuteEnd(BuildKind buildKind)
        => RunKind = null;
    
      protected TModel GetModel<TModel>() where TModel : CodesAspect<TItem, TItemOut, TCodesList> 
        => (TModel) m_model;

      protected void ResetStorageStatus(StorageStatus storedStatus)
      {
        m_storedstatus = storedStatus;
        OnPropertyChanged(nameof(StoredStatus));
        OnStoredStatusChanged();
      }

      protected void SetCodeParamsFromServers() => 
        Code.Inputs.Add(RhinoCode.ProjectServers.GetArguments(Code.Language.Id));

      protected void SubscribeCode()
      {
        Code.TitleSet += OnCodeTitleSet;
        Code.StorageSet += OnCodeStorageSet;
        Code.Diagnostics.Changed += OnCodeDiagnosticsChanged;
        Code.Text.Changed += OnCodeTextChanged;
        Code.Text.ReadOnlySet += OnCodeTextReadOnlyChanged;
        Code.Inputs.Changed += OnCodeParamsChanged;
        Code.Outputs.Changed += OnCodeParamsChanged;
        SubscribeCodeStorage(Code.Storage);
        Code.DebugControlsSet += OnCodeDebuggerSet;
        SubscribeCodeDebuggerControls(Code.DebugControls);
        Code.ProfilerSet += OnCodeProfilerSet;
        SubscribeCodeProfiler(Code.Profiler);
        Code.EnvironSet += OnCodeEnvironSet;
      }

      protected void SubscribeCodeStorage(IStorage storage)
      {
        if (storage is null) return;
        storage.Loaded += OnCodeStorageLoadOrStore;
        storage.Stored += OnCodeStorageLoadOrStore;
        storage.Changed += OnCodeStorageChanged;
        // New storages follow the model's WatchStorage setting. Unsubscribing turns their events
        // off.
        storage.Events = m_model.WatchStorage;
      }

      protected void SubscribeCodeDebuggerControls(IDebugControls controls)
      {
        if (controls is null) return;
        controls.Attached += OnCodeDebuggerAttached;
        controls.Detached += OnCodeDebuggerDetached;
        controls.Paused += OnCodeDebuggerPaused;
        controls.Continued += OnCodeDebuggerChanged;
        controls.SteppedOver += OnCodeDebuggerChanged;
        controls.SteppedIn += OnCodeDebuggerChanged;
        controls.SteppedOut += OnCodeDebuggerChanged;
        controls.Resetted += OnCodeDebuggerReset;
        controls.Breakpoints.Changed += OnCodeDebuggerBreakpointsChanged;
        controls.PauseOnExceptionPolicyChanged += OnCodeDebuggerPausePolicyChanged;
        // LockedContexts is subscribed here and removed with the debugger, so without debug
        // controls its changes do not reach the model.
        LockedContexts.CollectionChanged += OnLockedContextsChanged;
      }

      protected void SubscribeCodeProfiler(IProfiler profiler)
      {
        if (profiler is null) return;
        profiler.Attached += OnCodeProfilerAttached;
        profiler.Detached += OnCodeProfilerDetached;
        profiler.Resetted += OnCodeProfilerReset;
      }

      protected void UnsubscribeCode()
      {
        Code.TitleSet -= OnCodeTitleSet;
        Code.StorageSet -= OnCodeStorageSet;
        Code.Diagnostics.Changed -= OnCodeDiagnosticsChanged;
        Code.Text.Changed -= OnCodeTextChanged;
        Code.Text.ReadOnlySet -= OnCodeTextReadOnlyChanged;
        Code.Inputs.Changed -= OnCodeParamsChanged;
        Code.Outputs.Changed -= OnCodeParamsChanged;
        UnsubscribeCodeStorage(Code.Storage);
        Code.DebugControlsSet -= OnCodeDebuggerSet;
        UnsubscribeCodeDebuggerControls(Code.DebugControls);
        Code.ProfilerSet -= OnCodeProfilerSet;
        UnsubscribeCodeProfiler(Code.Profiler);
        Code.EnvironSet -= OnCodeEnvironSet;
      }

      protected void UnsubscribeCodeStorage(IStorage storage)
      {
        if (storage is null) return;
        storage.Events = false;
        storage.Loaded -= OnCodeStorageLoadOrStore;
        storage.Stored -= OnCodeStorageLoadOrStore;
        storage.Changed -= OnCodeStorageChanged;
      }

      protected void UnsubscribeCodeDebuggerControls(IDebugControls controls)
      {
        if (controls is null) return;
        controls.Attached -= OnCodeDebuggerAttached;
        controls.Detached -= OnCodeDebuggerDetached;
        controls.Paused -= OnCodeDebuggerPaused;
        controls.Continued -= OnCodeDebuggerChanged;
        controls.SteppedOver -= OnCodeDebuggerChanged;
        controls.SteppedIn -= OnCodeDebuggerChanged;
        controls.SteppedOut -= OnCodeDebuggerChanged;
        controls.Resetted -= OnCodeDebuggerReset;
        controls.Breakpoints.Changed -= OnCodeDebuggerBreakpointsChanged;
        controls.PauseOnExceptionPolicyChanged -= OnCodeDebuggerPausePolicyChanged;
        LockedContexts.CollectionChanged -= OnLockedContextsChanged;
      }

      protected void UnsubscribeCodeProfiler(IProfiler profiler)
      {
        if (profiler is null) return;
        profiler.Attached -= OnCodeProfilerAttached;
        profiler.Detached -= OnCodeProfilerDetached;
        profiler.Resetted -= OnCodeProfilerReset;
      }

      #region Aspect of the Code event handlers

      protected virtual string GetLanguageDescription()
      {
        return m_model.GetLanguageDescription(Code.Language.Id);
      }

      protected virtual string GetStorageDescription()
      {
        var uri = Code.Storage?.Uri;

        if (uri != null)
        {
          var sb = new System.Text.StringBuilder();
          sb.Append(uri.IsAbsoluteUri && uri.IsFile ? uri.ToNormPath() : (object) uri);
          if (StorageStatus.Deleted == m_storedstatus)
          {
            sb.Append(' ');
            sb.Append(GetDeletedMessage());
          }

          return sb.ToString();
        }

        return GetNotSavedMessage();
      }

      protected abstract string GetNotSavedMessage();
      protected abstract string GetDeletedMessage();
      protected abstract void InvokeEvent(Action action);

      protected virtual void OnReadyOnlyChanged()
      {
        OnPropertyChanged(nameof(ReadOnly));
        m_model.OnItemReadOnlyChanged((TItem)this);
      }

      protected virtual void OnLockedChanged()
      {
        OnPropertyChanged(nameof(Locked));
        m_model.OnItemLockedChanged((TItem) this);
      }

      protected virtual void OnStoredStatusChanged()
      {
        StorageDescription = GetStorageDescription();
        m_model.OnItemStoredStatusChanged((TItem) this);
      }

      protected virtual void OnSyncPolicyChanged() => m_model.OnItemSyncPolicyChanged((TItem) this);

      protected virtual void OnAttachedChanged() => m_model.OnItemAttachedChanged((TItem)this);

      protected virtual void OnLastResultChanged() => m_model.OnItemLastRunResultChanged((TItem)this);

      protected virtual void OnLockedContextsChanged(object sender,
        System.Collections.Specialized.NotifyCollectionChangedEventArgs args) =>
        m_model.OnItemLockedContextsChanged((TItem) this, args);

      protected virtual void OnCodeTitleSet(Code code, Code.TitleSetEventArgs args) => Title = code.Title;

      protected virtual void OnCodeTextChanged(Code code, Code.TextChangedArgs args)
      {
        StoredStatus = Code.StoredStatus;
        m_model.OnItemTextChanged((TItem) this, args);
      }

      protected virtual void OnCodeTextReadOnlyChanged(Code code, Code.TextReadOnlySetEventArgs args)
      {
        OnReadyOnlyChanged();
        m_model.OnItemTextReadOnlyChanged((TItem) this, args);
      }

      protected virtual void OnCodeParamsChanged(Code code)
      {
        StoredStatus = Code.StoredStatus;
        m_model.OnItemParamsChanged((TItem) this);
      }

      protected virtual void OnCodeDiagnosticsChanged(Code code)
      {
        StoredStatus = Code.StoredStatus;
        m_model.OnItemDiagnosticsChanged((TItem) this);
      }

      /// <summary>
      /// The old storage is released before the new one is hooked, so events from a replaced file
      /// no longer reach this item.
      /// </summary>
      protected virtual void OnCodeStorageSet(Code code, Code.CodeStorageSetEventArgs args)
      {
        UnsubscribeCodeStorage(args.Previous);
        SubscribeCodeStorage(code.Storage);
        StoredStatus = Code.StoredStatus;
        m_model.OnItemStorageSet((TItem) this, args);
      }

      /// <summary>
      /// Load and store events can come from another thread, so they are marshalled with
      /// InvokeEvent. After either, the file text is treated as the one that prevails.
      /// </summary>
      protected virtual void OnCodeStorageLoadOrStore(IStorage storage)
      {
        InvokeEvent(() =>
        {
          ResetStorageStatus(Code.StoredStatus);
          SyncPolicy = StorageSyncPolicy.FileTextPrevails;
        });
      }

      protected virtual void OnCodeStorageChanged(IStorage storage, StorageChangedEventArgs args)
      {
        InvokeEvent(() =>
        {
          ResetStorageStatus(Code.StoredStatus);
          switch (args.Kind)
          {
            case StorageChangeKind.Reloaded: OnReadyOnlyChanged(); break;
            case StorageChangeKind.Renamed:
              var renamedArgs = (StorageRenamedEventArgs) args;
              // On rename the breakpoints are moved to the new URI so they stay attached to this
              // code.
              Code.DebugControls?.Breakpoints.UpdateReferences(renamedArgs.Uri, Code);
              break;
            case StorageChangeKind.Removed: break;
          }
          m_model.OnItemStorageChanged((TItem)this, args);
        });
      }

      protected virtual void OnCodeDebuggerSet(Code code, Code.DebugControlsSetEventArgs args)
      {
        UnsubscribeCodeDebuggerControls(args.Previous);
        SubscribeCodeDebuggerControls(code.DebugControls);
        m_model.OnItemDebuggerSet((TItem) this, args);
      }

      /// <summary>
      /// Every item sharing these controls receives the event, so Attached is true only for the
      /// item whose code id matches.
      /// </summary>
      protected virtual void OnCodeDebuggerAttached(Guid id, IExecTracer tracer)
      {
        Attached = id == Code.Id;
        InvokeEvent(() => m_model.OnItemDebuggerAttached((TItem) this, tracer));
      }

      /// <summary>
      /// Detach clears Attached on every item listening to these controls.
      /// </summary>
      protected virtual void OnCodeDebuggerDetached(IExecTracer tracer)
      {
        if (Attached)
          Attached = false;
        InvokeEvent(() => m_model.OnItemDebuggerDetached((TItem) this, tracer));
      }

      protected virtual void OnCodeDebuggerChanged(IDebugControls controls)
      {
        InvokeEvent(() =>
        {
          OnPropertyChanged(nameof(RunKind));
          m_model.OnItemDebuggerChanged((TItem) this, controls);
        });
      }

      protected virtual void OnCodeDebuggerPaused(IDebugControls controls) => InvokeEvent(() =>
      {
        OnPropertyChanged(nameof(RunKind));
        DebugFrame = controls.Results.CurrentThread.CurrentFrame;
        m_model.OnItemDebuggerPaused((TItem) this, controls);
      });

      protected virtual void OnCodeDebuggerReset(IDebugControls controls) =>
        m_model.OnItemDebuggerReset((TItem) this, controls);

      protected virtual void OnCodeDebuggerBreakpointsChanged(DebugBreakpointSet breakpointSet) =>
        m_model.OnItemDebuggerBreakpointsChanged((TItem) this, breakpointSet);

      protected virtual void OnCodeDebuggerPausePolicyChanged(IDebugControls controls) =>
        m_model.OnItemDebuggerPausePolicyChanged((TItem) this, controls);

      protected virtual void OnCodeProfilerSet(Code code, Code.ProfilerSetEventArgs args)
      {
        UnsubscribeCodeProfiler(args.Previous);
        SubscribeCodeProfiler(code.Profiler);
        m_model.OnItemProfilerSet((TItem) this, args);
      }

      protected virtual void OnCodeProfilerAttached(Guid id, IExecTracer tracer)
      {
        Attached = id == Code.Id;
        InvokeEvent(() => m_model.OnItemProfilerAttached((TItem) this, id, tracer));
      }

      protected virtual void OnCodeProfilerDetached(IExecTracer tracer)
      {
        if (Attached)
          Attached = false;
        InvokeEvent(() => m_model.OnItemProfilerDetached((TItem) this, tracer));
      }

      protected virtual void OnCodeProfilerReset(IProfiler profiler) =>
        m_model.OnItemProfilerReset((TItem) this, profiler);

      protected virtual void OnCodeEnvironSet(Code code, Code.EnvironSetEventArgs args) =>
        m_model.OnItemEnvironSet((TItem) this, args);

      protected virtual  void OnWatchStorageChanged(bool events)
      {
        if (Code.HasStorage)
        {
          Code.Storage.Events = events;
        }
      }

      #endregion Aspect of the Code event handlers

      public static bool operator !=(CodeItem left, CodeItem right) => !(left == right);

      /// <summary>
      /// Equality is by the wrapped Code, and the hash is the code id. Items for equal codes
      /// compare equal even as different objects.
      /// </summary>
      public static bool operator ==(CodeItem left, CodeItem right)
      {
        if (left is null)
        {
          if (right is null) return true;
          return false;
        }

        return left.Equals(right);
      }

      public bool Equals(ICodeItem other)
      {
        if (other is null)
          return false;

        return Code.Equals(other.Code);
      }

      public override bool Equals(object obj)
      {
        if (obj is null)
          return false;

        if (ReferenceEquals(this, obj))
          return true;

        if (obj is ICodeItem other)
          return Equals(other);

        return base.Equals(obj);
      }

      public override int GetHashCode()
      {
        return Code.Id.GetHashCode();
      }

      /// <summary>
      /// Debugging is stopped and events are unsubscribed before the code cache is expired, so no
      /// handler runs on a disposed item.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
        if (disposing)
        {
          StopDebug();
          UnsubscribeCode();
          Code.ExpireCache();
        }

        base.Dispose(disposing);
      }

      public override void Read(IReader reader)
      {

      }

      public override void Write(IWriter writer)
      {

      }
    }

    #endregion Code item
    #region Source of the Code

    /// <summary>
    /// Represents a source code item created out of a code given to the model for preview,
    /// if the code is a already an source code or is not present in the model collection. 
    /// </summary>
    public class PrevSource : SourceCode
    {
      /// <summary>
      /// Swallows any construction failure and reports false. The caller treats that as nothing to
      /// preview.
      /// </summary>
      public static bool TryCreate(ICode code, out PrevSource source)
      {
        source = null;
        try
        {
          source = new PrevSource(code);
          return true;
        }
        catch { }
        return false;
      }

      protected PrevSource(ICode code) : base(code)
      {
        Inputs = code.Inputs;
        Outputs = code.Outputs;
      }

      /// <summary>
      /// Equality for preview sources is by identifier only, so a preview matches the listed code
      /// with the same id even when the text differs.
      /// </summary>
      public override bool Equals(ICode other)
      {
        if (other is null)
          return false;

        return Id == other.Id;
      }
    }

    #endregion Source of the Code

    #region Fileds

    protected readonly LaunchConfigs m_configs;
    protected readonly TCodesList m_codes;
    protected readonly AutoTokenSource m_previewTokens = new AutoTokenSource();
    protected readonly EasyDebouncer m_expDebouncer = new EasyDebouncer(250);

    protected ICode m_preview;
    protected MessageStack m_messages = new MessageStack();
    protected LanguageSpec m_specFilter = LanguageSpec.Any;
    protected int m_previewDelayMs = 500;
    protected int m_prevSelected = -1;
    protected int m_selected = -1;
    protected FreezePolicy m_readOnlyPolicy;
    protected FreezePolicy m_lockPolicy = FreezePolicy.CodeOnly;
    protected bool? m_platformWritesStdout = true;
    protected bool? m_platformWritesStderr = false;
    protected bool m_recordUndoOnExec;
    protected bool m_saveOnExec = true;
    protected bool m_watchStorage;
    protected bool m_autoClearTerm = true;

    /// <summary>
    /// Set prompt to true when the code expired policy is prompt
    /// and until we answer the prompt.  This helps to avoid
    /// showing millions of prompts when in prompt mode.
    /// </summary>
    protected bool m_prompting;
    protected bool m_promptExpiredStorage;

    protected readonly Guid m_readSourceMsgId = Guid.NewGuid();
    protected readonly Guid m_runMsgId = Guid.NewGuid();
    protected readonly Guid m_msgId = Guid.NewGuid();

    protected bool m_isGroupExecuting;

    protected BuildKind? m_groupRunKind;
    protected BuildKind? m_runKind;
    protected bool m_diagnosing;

    protected IDebugControls m_debugControls;
    protected IProfiler m_profiler;

    protected ILanguagesAspect m_languages;
    protected IPromptsAspect m_prompts;
    protected ITerminalAspect m_terminal;
    protected IProjectsAspect m_projects;
    protected IRecentsAspect m_recents;
    protected ITestsAspect m_tests;
    protected bool m_sourcingPreview;

    public event CodeItemHandler<ICodeItem> DebuggerAttached;
    public event CodeItemHandler<ICodeItem> DebuggerDetached;

    protected delegate void GroupBeginExecuteHandler(Guid groupId, BuildKind buildKind);
    protected static event GroupBeginExecuteHandler GroupBeginExecute;

    protected delegate void GroupEndExecuteHandler(Guid groupId);
    protected static event GroupEndExecuteHandler GroupEndExecute;

    #endregion Fields

    #region Constructor

    /// <summary>
    /// The group handlers and platform error hooks attach in the constructor and are released only
    /// in Dispose.
    /// </summary>
    protected CodesAspect(LaunchConfigs configs)
    {
      m_configs = configs;
      m_codes = CreateCodesList();
      RunContext = CreateRunContextAspect();
      GroupBeginExecute += OnGroupExecuteBegin;
      GroupEndExecute += OnGroupExecuteEnd;
      PlatformErrorsBegin();
      Bind<IDebugControls>(c => RunContext.DebugControls = c, this, nameof(DebugControls));
    }

    #endregion Constructor

    #region Abstract members

    protected abstract TCodesList CreateCodesList();

    protected abstract IRunContextAspect CreateRunContextAspect();

    protected abstract TItem CreateCodeItem(Code code, bool locked, bool readOnly);

    protected abstract IProgress<ProgressReport> CreateRestoreProgressReporter();

    protected abstract string GetReadSourceProgressMessage();

    protected abstract string GetReadSourceErrorMessage();

    protected abstract string GetRestoreErrorMessage();

    protected abstract string GetRestoreCorruptEnvironErrorMessage();

    protected abstract string GetContextName(BuildKind buildKind);

    protected abstract string GetCodeLanguageErrorMessage(string name);

    protected abstract string GetCodeReadErrorMessage();

    protected abstract string GetAddReferencedErrorMessage();

    protected abstract string GetStopDebugQuestion();

    protected abstract string GetStopDebugCaption();

    protected abstract string GetReloadScriptQuestion();

    protected abstract string GetReloadScriptCaption();

    protected abstract string GetReloadWarningMessage();

    #endregion Abstract members

    #region Properties

    public bool HasCodes => m_items.Count > 0;

    public bool HasPreview => !(m_preview is null);

    public bool HasCurrent => !(Current is null);

    public int CurrentIndex
    {
      get => m_selected;
      set => SetCurrent(value);
    }

    ICodeItem IChoiceListAspect<ICodeItem>.Current => Current;

    public TItem Current
    {
      // ElementAtOrDefault returns null for -1 or an index out of range.
      get => m_items.ElementAtOrDefault(m_selected);
      set
      {
        if (value != null)
        {
          var index = m_items.IndexOf(value);
          if (m_selected != index)
          {
            SetCurrent(index);
          }
        }
        else
        {
          SetCurrent(-1);
        }
      }
    }

    public ICode Preview
    {
      get => m_preview;
      set
      {
        // Codes that cannot be previewed are turned into a null preview, which clears it. Each set
        // takes a new token, so an older pending preview change sees its token cancelled.
        var code = value != null && !CanPreview(value) ? null : value;
        // The returned task is not awaited, so the setter returns before the preview is sourced,
        // and later sets may overtake this one.
        OnPreviewChanging(code, m_previewTokens.NextToken());
      }
    }

    ICodesList ICodesAspect.CodesList => CodesList;

    public TCodesList CodesList => m_codes;

    public bool IsSourcingPreview
    {
      get => m_sourcingPreview; set
      {
        if (m_sourcingPreview != value)
        {
          m_sourcingPreview = value;
          OnPropertyChanged(nameof(IsSourcingPreview));
        }
      }
    }

    public FreezePolicy ReadOnlyOnExecutePolicy
    {
      get => m_readOnlyPolicy;
      set
      {
        if (m_readOnlyPolicy != value)
        {
          m_readOnlyPolicy = value;
          OnPropertyChanged(nameof(ReadOnlyOnExecutePolicy));
        }
      }
    }

    public FreezePolicy LockOnExecutePolicy
    {
      get => m_lockPolicy;
      set
      {
        if (m_lockPolicy != value)
        {
          m_lockPolicy = value;
          OnPropertyChanged(nameof(LockOnExecutePolicy));
        }
      }
    }

    public bool RecordUndoOnExecute
    {
      get => m_recordUndoOnExec;
      set
      {
        if (m_recordUndoOnExec != value)
        {
          m_recordUndoOnExec = value;
          OnPropertyChanged(nameof(RecordUndoOnExecute));
        }
      }
    }

    public bool SaveOnExecute
    {
      get => m_saveOnExec;
      set
      {
        if (m_saveOnExec != value)
        {
          m_saveOnExec = value;
          OnPropertyChanged(nameof(SaveOnExecute));
        }
      }
    }

    /// <summary>
    /// A value equal to the configured default is stored as null, so the property follows later
    /// changes to the configuration. Only values that differ are kept.
    /// </summary>
    public bool PlatformWriteOutputs
    {
      get => m_platformWritesStdout ?? m_configs.PlatformWriteOutputs;
      set
      {
        // Note: Remove previous set value to default values.
        if (m_configs.PlatformWriteOutputs == value)
        {
          m_platformWritesStdout = null;
          OnPropertyChanged(nameof(PlatformWriteOutputs));
        }
        // Note: Set the value. 
        else if (m_platformWritesStdout != value)
        {
          m_platformWritesStdout = value;
          OnPropertyChanged(nameof(PlatformWriteOutputs));
        }
      }
    }

    public bool PlatformWriteErrors
    {
      get => m_platformWritesStderr ?? m_configs.PlatformWriteErrors;
      set
      {
        // Note: Remove previous set value to default values.
        if (m_configs.PlatformWriteErrors == value)
        {
          m_platformWritesStderr = null;
          OnPropertyChanged(nameof(PlatformWriteErrors));
        }
        // Note: Set the value. 
        else if (m_platformWritesStderr != value)
        {
          m_platformWritesStderr = value;
          OnPropertyChanged(nameof(PlatformWriteErrors));
        }
      }
    }

    public bool WatchStorage
    {
      get => m_watchStorage;
      set
      {
        if (m_watchStorage != value)
        {
          m_watchStorage = value;
          OnPropertyChanged(nameof(WatchStorage));
        }
      }
    }

    public bool PromptExpiredStorage
    {
      get => m_promptExpiredStorage;
      set
      {
        if (m_promptExpiredStorage != value)
        {
          m_promptExpiredStorage = value;
          OnPropertyChanged(nameof(PromptExpiredStorage));
        }
      }
    }

    public bool AutoClearTerminal
    {
      get => m_autoClearTerm;
      set
      {
        if (m_autoClearTerm != value)
        {
          m_autoClearTerm = value;
          OnPropertyChanged(nameof(AutoClearTerminal));
        }
      }
    }

    public bool IsDiagnosing
    {
      get => m_diagnosing;
      set
      {
        if (m_diagnosing != value)
        {
          m_diagnosing = value;
          OnPropertyChanged(nameof(IsDiagnosing));
          OnIsDiagnosingChanged();
        }
      }
    }

    /// <summary>
    /// Running is true while this aspect runs or another aspect of the same group runs.
    /// </summary>
    public bool IsRunning => m_runKind.HasValue || IsGroupRunning;

    public bool IsGroupRunning => m_groupRunKind.HasValue;

    public bool HasRunFailures => m_items.Any(i => i.LastResult.Failure);

    public bool HasDebugControls => !(m_debugControls is null);

    public bool HasProfiler => !(m_profiler is null);

    public bool CanTrace => TryGetTracing(out var item) && item.Code.Language.Capabilities.CanTrace;

    public bool CanDebug => TryGetTracing(out var item) && item.Code.CanDebug;

    public bool CanProfile => TryGetTracing(out var item) && item.Code.CanProfile;

    public BuildKind? RunKind => m_runKind;

    public IRunContextAspect RunContext { get; }

    public IDebugControls DebugControls
    {
      get => m_debugControls;
      protected set
      {
        if (m_debugControls == value)
          return;

        m_debugControls = value;

        OnPropertyChanged(nameof(DebugControls));
        OnPropertyChanged(nameof(HasDebugControls));
      }
    }

    public TracerState DebuggerState => m_debugControls?.TracerState ?? TracerState.Stopped;

    public DebugControlsState DebugControlsState => m_debugControls?.State ?? DebugControlsState.StoppingForever;

    public IProfiler Profiler
    {
      get => m_profiler;
      protected set
      {
        if (m_profiler == value) return;
        m_profiler = value;
        OnPropertyChanged(nameof(Profiler));
        OnPropertyChanged(nameof(HasProfiler));
      }
    }

    public TracerState ProfilerState => m_profiler?.TracerState ?? TracerState.Stopped;

    public DebugPauseOnExceptionPolicy PauseOnExceptionPolicy =>
      DebugControls?.PauseOnExceptionPolicy ?? DebugPauseOnExceptionPolicy.PauseTopCapturesOnly;

    public ILanguagesAspect Languages
    {
      get => m_languages;
      set
      {
        if (m_languages == value)
          return;
        
        m_languages = value;
        OnPropertyChanged(nameof(Languages));
      }
    }

    public IPromptsAspect Prompts
    {
      get => m_prompts;
      set
      {
        if (m_prompts == value)
          return;
        m_prompts = value;
        OnPropertyChanged(nameof(Prompts));
      }
    }

    public ITerminalAspect Terminal
    {
      get => m_terminal;
      set
      {
        if (m_terminal == value)
          return;
        m_terminal = value;
        OnPropertyChanged(nameof(Terminal));
      }
    }

    public IProjectsAspect Projects
    {
      get => m_projects;
      set
      {
        if (m_projects == value)
          return;
        // The old projects are released before the new ones are bound. EndProjects clears project
        // membership on every item.
        EndProjects(m_projects);
        m_projects = value;
        BeginProjects(m_projects);
        OnPropertyChanged(nameof(Projects));
      }
    }

    public IRecentsAspect Recents
    {
      get => m_recents;
      set
      {
        if (m_recents == value)
          return;
        m_recents = value;
        OnPropertyChanged(nameof(Recents));
      }
    }

    public ITestsAspect Tests
    {
      get => m_tests;
      set
      {
        if (m_tests == value)
          return;
        EndTests(m_tests);
        m_tests = value;
        BeginTests(m_tests);
        OnPropertyChanged(nameof(Tests));
      }
    }

    public MessageStack Messages
    {
      get => m_messages;
      set
      {
        if (m_messages == value)
          return;
        m_messages = value ?? new MessageStack();
        OnPropertyChanged(nameof(Messages));
      }
    }

    #endregion Properties

    #region Item getters

    int ICodesAspect.IndexOf(ICodeItem item) => item is TItem i ? IndexOf(i) : -1;

    public int IndexOf(TItem item) => m_items.IndexOf(item);

    public bool Contains(Guid codeId) => this.Any(c => c.Code.Id == codeId);
    
    public bool Contains(ICode code) => this.Any(c => code.Equals(c.Code));
    
    public bool Contains(CodeReference reference) => this.Any(c => reference.References(c.Code.Uri));
    
    public bool Contains(ExecFrame frame) => Contains(frame.Reference);

    public bool Contains(Diagnostics.Diagnostic diagnostic) => Contains(diagnostic.Reference);

    ICodeItem ICodesAspect.Find(Guid codeId) => Find(codeId);

    public TItem Find(Guid codeId) => this.FirstOrDefault(c => c.Code.Id == codeId);
    
    ICodeItem ICodesAspect.Find(ICode code) => Find(code);

    public TItem Find(ICode code) => this.FirstOrDefault(c => code.Equals(c.Code));
    
    ICodeItem ICodesAspect.Find(CodeReference reference) => Find(reference);

    public TItem Find(CodeReference reference) => this.FirstOrDefault(c => reference.References(c.Code.Uri));
    
    ICodeItem ICodesAspect.Find(Uri uri) => Find(uri);

    public TItem Find(Uri uri) => this.FirstOrDefault(c => uri.Equals(c.Code.Uri));

    ICodeItem ICodesAspect.Find(ExecFrame frame) => Find(frame);

    public TItem Find(ExecFrame frame) => Find(frame.Reference);

    ICodeItem ICodesAspect.Find(Diagnostics.Diagnostic diagnostic) => Find(diagnostic);

    public TItem Find(Diagnostics.Diagnostic diagnostic) => Find(diagnostic.Reference);

    bool ICodesAspect.IsCurrent(ICodeItem item) => item is TItem i && IsCurrent(i);

    public bool IsCurrent(TItem item) => ReferenceEquals(Current, item);

    public bool IsCurrent(Guid codeId) => TryGetCurrent(out TItem c) && c.Code.Id == codeId;

    public bool IsCurrent(ICode code) => TryGetCurrent(out TItem c) && code.Equals(c.Code);

    public bool IsCurrent(CodeReference reference) => TryGetCurrent(out TItem c) && reference.References(c.Code.Uri);

    public bool IsCurrent(ExecFrame frame) => IsCurrent(frame.Reference);

    public bool IsCurrent(Diagnostics.Diagnostic diagnostic) => IsCurrent(diagnostic.Reference);

    public bool TrySetCurrent(ICode code)
    {
      if(TryFind(code, out TItem item))
      {
        Current = item;
        return true;
      }
      return false;
    }

    public bool TrySetCurrent(Guid id)
    {
      if (TryFind(id, out TItem item))
      {
        Current = item;
        return true;
      }
      return false;
    }

    public bool TrySetCurrent(CodeReference reference)
    {
      if (TryFind(reference, out TItem item))
      {
        Current = item;
        return true;
      }
      return false;
    }

    public bool TrySetCurrent(ExecFrame frame) => TrySetCurrent(frame.Reference);

    public bool TrySetCurrent(Diagnostics.Diagnostic diagnostic) => TrySetCurrent(diagnostic.Reference);

    public bool TryGetCurrent(out ICodeItem item)
    {
      item = null;
      if (TryGetCurrent(out TItem i)) 
      { 
        item = i;
        return true;
      }
      return false;
    }

    bool IChoiceListAspect<ICodeItem>.TryGetCurrent(out ICodeItem item)
    {
      item = null;
      if (TryGetCurrent(out TItem i))
      {
        item = i;
        return true;
      }
      return false;
    }

    public bool TryGetCurrent(out TItem code)
    {
      code = default;
      if (Current is TItem item)
      {
        code = item;
        return true;
      }
      return false;
    }

    public bool TryGetCurrent(out Code code)
    {
      code = null;
      if (TryGetCurrent(out TItem item))
      {
        code = item.Code;
        return true;
      }
      return false;
    }

    bool ICodesAspect.TryGet(int index, out ICodeItem item)
    {
      item = null;
      if (TryGet(index, out TItem i))
      {
        item = i; 
        return true; 
      }
      return false;
    }

    public bool TryGet(int index, out TItem item)
    {
      return m_items.TryGetItemAt(index, out item);
    }

    public bool TryGet(int index, out Code code)
    {
      code = null;
      if (TryGet(index, out TItem item))
      {
        code = item.Code;
        return true;
      }
      return false;
    }

    bool ICodesAspect.TryFind(ICode code, out ICodeItem match)
    {
      match = null;
      if (TryFind(code, out TItem m)) 
      {
        match = m;
        return true;
      }
      return false;
    }

    public bool TryFind(ICode code, out TItem match)
    {
      match = default;
      foreach (var item in m_items)
      {
        if (code.Equals(item.Code))
        {
          match = item;
          return true;
        }
      }
      return false;
    }

    public bool TryFind(ICode code, out Code match)
    {
      match = null;
      if (TryFind(code, out TItem item))
      {
        match = item.Code;
        return true;
      }
      return false;
    }

    bool ICodesAspect.TryFind(Guid id, out ICodeItem item)
    {
      item = null;
      if (TryFind(id, out TItem i))
      {
        item = i;
        return true;
      }
      return false;
    }

    public bool TryFind(Guid id, out TItem match)
    {
      match = default;
      foreach (var item in m_items)
      {
        if (id.Equals(item.Code.Id))
        {
          match = item;
          return true;
        }
      }
      return false;
    }

    public bool TryFind(Guid id, out Code match)
    {
      match = null;
      if (TryFind(id, out TItem item))
      {
        match = item.Code;
        return true;
      }
      return false;
    }

    bool ICodesAspect.TryFind(CodeReference reference, out ICodeItem item)
    {
      item = null;
      if (TryFind(reference, out TItem i))
      {
        item = i;
        return true;
      }
      return false;
    }

    public bool TryFind(CodeReference reference, out TItem match)
    {
      match = default;
      foreach (var item in m_items)
      {
        if (reference.References(item.Code.Uri))
        {
          match = item;
          return true;
        }
      }
      return false;
    }

    public bool TryFind(CodeReference reference, out Code match)
    {
      match = null;
      if (TryFind(reference, out TItem item))
      {
        match = item.Code;
        return true;
      }
      return false;
    }

    bool ICodesAspect.TryFind(Uri uri, out ICodeItem item)
    {
      item = null;
      if(TryFind(uri, out TItem i))
      {
        item = i;
        return true;
      }
      return false;
    }

    public bool TryFind(Uri uri, out TItem match)
    {
      match = Find(uri);
      return match != null;
    }

    public bool TryFind(Uri uri, out Code match)
    {
      match = null;
      if (TryFind(uri, out TItem item))
      {
        match = item.Code;
        return true;
      }
      return false;
    }

    #endregion Item getters
    #region Item add remove insert

    /// <summary>
    /// Reads source text if deferred, picks up language, then tries to add code
    /// to this model after current selected.  If any of those things fails, the
    /// add will fail.  If the code is a storage entry
    /// </summary>
    /// <param name="code">Code item to add</param>
    public Task<bool> TryAddAfterCurrent(ICode code)
    {
      return TryAddAfterCurrent(code, AddOptions.Default());
    }
    /// <summary>
    /// A code already listed is selected and counted as added without being read again.
    /// </summary>
    public async Task<bool> TryAddAfterCurrent(ICode code, AddOptions options)
    {
      if(TryFind(code, out TItem found))
      {
        Current = found;
        return true;
      }

      try
      {
        var newCode = await ReadSourceAndCreateCodeAsync(code);
        return AddCodeAfterCurrent(newCode, options, out var added);
      }
      catch(Exception exception)
      {
        RhinoCode.Logger.Error($"Error creating code | {exception}");
        throw;
      }
    }

    /// <summary>
    /// Reads source text if deferred, picks up language, then tries to add a 
    /// copy of the code to this model after current selected.  The copy will 
    /// have a new identifier and not be stored.  If any of those things fails,
    /// the add will fail.
    /// </summary>
    /// <param name="code">Code item to add</param>
    public Task<bool> TryAddCopyAfterCurrent(ICode code) => TryAddCopyAfterCurrent(code, AddOptions.Default());

    public async Task<bool> TryAddCopyAfterCurrent(ICode code, AddOptions options)
    {
      // Copies get a new id and lose storage, so they can never match the source file.
      try
      {
        var newCode = await ReadSourceAndCreateCodeAsync(code, Guid.NewGuid());
        newCode.Unstore();
        return AddCodeAfterCurrent(newCode, options, out var added);
      }
      catch (Exception exception)
      {
        RhinoCode.Logger.Error($"Error creating code | {exception}");
        throw;
      }
    }

    /// <summary>
    /// Reads source text if deferred, picks up language, then tries to add code
    /// to the end of this model.  You may want to select it afterwards.
    /// </summary>
    /// <param name="code">Code item to add</param>
    public Task<bool> TryAdd(ICode code) => TryAdd(code, AddOptions.Default());

    public async Task<bool> TryAdd(ICode code, AddOptions options)
    {
      if (TryFind(code, out TItem found))
      {
        Current = found;
        return true;
      }

      try
      {
        var newCode = await ReadSourceAndCreateCodeAsync(code);
        return AddCode(newCode, options, out var added);
      }
      catch (Exception exception)
      {
        RhinoCode.Logger.Error($"Error creating code | {exception}");
        throw;
      }
    }

    /// <summary>
    /// Reads source text if deferred, picks up language, then tries to add a 
    /// copy of the code to the end of this model.  The copy will have a new id 
    /// and not be stored.
    /// </summary>
    /// <param name="code">Code item to add</param>
    public Task<bool> TryAddCopy(ICode code) => TryAddCopy(code, AddOptions.Default());

    public async Task<bool> TryAddCopy(ICode code, AddOptions options)
    {
      try
      {
        var newCode = await ReadSourceAndCreateCodeAsync(code, Guid.NewGuid());
        newCode.Unstore();
        return AddCode(newCode, options, out var added);
      }
      catch (Exception exception)
      {
        RhinoCode.Logger.Error($"Error creating code | {exception}");
        throw;
      }
    }

    /// <summary>
    /// Reads source text if deferred, picks up language, then tries to add code
    /// to this model at given index.
    /// </summary>
    /// <param name="index">Index to add code</param>
    /// <param name="code">Code item to add</param>
    public Task<bool> TryInsert(int index, ICode code) => TryInsert(index, code, AddOptions.Default());

    public async Task<bool> TryInsert(int index, ICode code, AddOptions options)
    {
      if (TryFind(code, out TItem found))
      {
        Current = found;
        return true;
      }

      try
      {
        var newCode = await ReadSourceAndCreateCodeAsync(code);
        return InsertCode(GetSafeIndex(index), newCode, options, out var added);
      }
      catch (Exception exception)
      {
        RhinoCode.Logger.Error($"Error creating code | {exception}");
        throw;
      }
    }

    /// <summary>
    /// Reads source text if deferred, picks up language, then tries to add a 
    /// copy of the code to this model at given index.  The copy will have a 
    /// new identifier and not be stored.
    /// </summary>
    /// <param name="index">Index to add code</param>
    /// <param name="code">Code item to add</param>
    public Task<bool> TryInsertCopy(int index, ICode code) => TryInsertCopy(index, code, AddOptions.Default());

    public async Task<bool> TryInsertCopy(int index, ICode code, AddOptions options)
    {
      try
      {
        var newCode = await ReadSourceAndCreateCodeAsync(code, Guid.NewGuid());
        newCode.Unstore();
        return InsertCode(GetSafeIndex(index), newCode, options, out var added);
      }
      catch (Exception exception)
      {
        RhinoCode.Logger.Error($"Error creating code | {exception}");
        throw;
      }
    }

    public Task<bool> TryDuplicateCurrent()
    {
      if(TryGetCurrent(out TItem current))
      {
        return TryDuplicateItem(current);
      }
      return Task.FromResult(false);
    }

    public Task<bool> TryDuplicate(ICode item)
    {
      if(TryFind(item, out TItem code))
      {
        return TryDuplicateItem(code);
      }
      return Task.FromResult(false);
    }

    public Task<bool> TryDuplicate(Guid id)
    {
      if (TryFind(id, out TItem code))
      {
        return TryDuplicateItem(code);
      }
      return Task.FromResult(false);
    }

    #endregion Item add remove insert
    #region Item source

    /// <summary>
    /// Reads the source code, if the code is deferred, with the project servers
    /// passed in constructor and when the language identifier is known creates the 
    /// <see cref="Code"/> item.
    /// </summary>
    /// <param name="code">ICode item to create code from.</param>
    /// <returns>The Code item.</returns>
    public async Task<Code> ReadSourceAndCreateCodeAsync(ICode code)
    {
      await ReadSourceAndWaitLanguageAsync(code);
      return code.CreateCode();
    }

    /// <summary>
    /// Reads the source code, if the code is deferred, with the project servers
    /// passed in constructor and when the language identifier is known creates the 
    /// <see cref="Code"/> item.
    /// </summary>
    /// <param name="code">ICode item to create code from.</param>
    /// <param name="id">Id for the new code.</param>
    /// <returns>The Code item.</returns>
    public async Task<Code> ReadSourceAndCreateCodeAsync(ICode code, Guid id)
    {
      await ReadSourceAndWaitLanguageAsync(code);
      return code.CreateCode(id);
    }

    #endregion Item source
    #region Get items

    IEnumerable<ICodeItem> IListAspect<ICodeItem>.CastEnumerable() => CastEnumerable();

    IEnumerable<ICodeItem> IListAspect<ICodeItem>.GetItems() => m_items;

    /// <summary>
    /// The current item is excluded by reference when asked.
    /// </summary>
    public IEnumerable<ICodeItem> GetItems(bool includeCurrent)
    {
      return includeCurrent || !TryGetCurrent(out TItem current) ?
        m_items : m_items.Where(c => !ReferenceEquals(current, c));
    }

    ICodeItem IListAspect<ICodeItem>.GetItemAt(int index) => GetItemAt(index);

    #endregion Get items
    #region Restore and run

    Task<bool> ICodesAspect.Restore(ICodeItem item) =>
      item is TItem i ? Restore(i) : Task.FromResult(false);
    public Task<bool> Restore(TItem item) => 
      RestoreItemAsync(item, CreateContextIdentity(BuildKind.Run), BuildKind.Run, CreateRestoreProgressReporter(), false);
    
    Task<bool> ICodesAspect.Restore(ICodeItem item, IProgress<ProgressReport> reporter) => 
      item is TItem i ? Restore(i, reporter) : Task.FromResult(false);
    public Task<bool> Restore(TItem item, IProgress<ProgressReport> reporter) =>
      RestoreItemAsync(item, CreateContextIdentity(BuildKind.Run), BuildKind.Run, reporter, false);

    /// <summary>
    /// Unlisted codes are restored without locking, because they have no item to lock.
    /// </summary>
    public Task<bool> Restore(ICode code) => Restore(code, CreateRestoreProgressReporter());
    public async Task<bool> Restore(ICode code, IProgress<ProgressReport> reporter)
    {
      var csi = await ReadSourceAndCreateCodeAsync(code);
      var contextId = CreateContextIdentity(BuildKind.Run);
      if (TryFind(csi, out TItem item))
      {
        return await RestoreItemAsync(item, contextId, BuildKind.Run, reporter, false);
      }
      return await RestoreCodeAsync(csi, contextId, BuildKind.Run, reporter);
    }

    Task<bool> ICodesAspect.RestoreAndRun(ICodeItem item) => 
      item is TItem i ? RestoreAndRun(i) : Task.FromResult(false);
    public Task<bool> RestoreAndRun(TItem item) => 
      RestoreAndRun(item, CreateRestoreProgressReporter());
    
    Task<bool> ICodesAspect.RestoreAndRun(ICodeItem item, IProgress<ProgressReport> reporter) => 
      item is TItem i ? RestoreAndRun(i, reporter) : Task.FromResult(false);
    public Task<bool> RestoreAndRun(TItem item, IProgress<ProgressReport> reporter)
    {
      var contextId = CreateContextIdentity(BuildKind.Run);
      return RestoreAndRunItemOrTestAsync(item, CreateRunContext(item.Code, contextId), reporter);
    }

    public Task<bool> RestoreAndRun(ICode code) => RestoreAndRun(code, CreateRestoreProgressReporter());
    public async Task<bool> RestoreAndRun(ICode code, IProgress<ProgressReport> reporter)
    {
      var csi = await ReadSourceAndCreateCodeAsync(code);
      var contextId = CreateContextIdentity(BuildKind.Run);
      if (TryFind(csi, out TItem item))
      {
        return await RestoreAndRunItemOrTestAsync(item, CreateRunContext(csi, contextId), reporter);
      }
      return await RestoreAndRunCodeAsync(csi, CreateRunContext(csi, contextId), reporter);
    }

    #endregion Restore and run
    #region Debug and run debbuged

    Task<bool> ICodesAspect.RestoreAndDebug(ICodeItem item) => 
      item is TItem i ? RestoreAndDebug(i) : Task.FromResult(false);
    public Task<bool> RestoreAndDebug(TItem item) => 
      RestoreAndDebug(item, CreateRestoreProgressReporter());
    
    Task<bool> ICodesAspect.RestoreAndDebug(ICodeItem item, IProgress<ProgressReport> reporter) => 
      item is TItem i ? RestoreAndDebug(i, reporter) : Task.FromResult(false);
    public Task<bool> RestoreAndDebug(TItem item, IProgress<ProgressReport> reporter)
    {
      var contextId = CreateContextIdentity(BuildKind.Debug);
      return RestoreAndDebugItemOrTestAsync(item, CreateDebugContext(item.Code, contextId), reporter);
    }

    public async Task<bool> Debug(ICode code)
    {
      var csi = await ReadSourceAndCreateCodeAsync(code);
      // The context identity here is made with BuildKind.Run although the code is debugged.
      var contextId = CreateContextIdentity(BuildKind.Run);
      if (TryFind(csi, out TItem item))
      {
        return await DebugItemOrTestAsync(item, CreateDebugContext(csi, contextId));
      }
      return await DebugCodeAsync(csi, CreateDebugContext(csi, contextId));
    }

    #endregion Debug and run debbuged
    #region Item remove move

    public void Remove(ICode code)
    {
      if (TryFind(code, out TItem item))
      {
        var fe = m_items.IndexOf(item);
        OnRemoving(item);
        m_items.Remove(item);
        OnRemoved(item);
        // The index is read before removal, because fe == m_selected is what tells the selection
        // logic whether the removed item was the selected one.
        SetCurrentAfterRemove(fe, 1, fe == m_selected);
      }
    }

    public void Remove(Guid id)
    {
      if (TryFind(id, out TItem item))
      {
        var fe = m_items.IndexOf(item);
        OnRemoving(item);
        m_items.Remove(item);
        OnRemoved(item);
        SetCurrentAfterRemove(fe, 1, fe == m_selected);
      }
    }

    public void Remove(IEnumerable<ICode> codes)
    {
      var indexes = new List<int>();
      var items = new List<TItem>();
      foreach (var code in codes)
      {
        if(TryFind(code, out TItem item) && !items.Contains(item))
        {
          indexes.Add(m_items.IndexOf(item));
          items.Add(item);
        }
      }
      foreach (var item in items)
      {
        OnRemoving(item);
        m_items.Remove(item);
        OnRemoved(item);
      }
      if (indexes.Count > 0)
      {
        // Batch removal reports the lowest index and the count as if the removed indices were
        // contiguous. Each index is recorded before any removal, so it is a position in the
        // original list.
        var removedSelected = indexes.Contains(m_selected);
        SetCurrentAfterRemove(indexes.Min(), removedSelected ? indexes.Count : indexes.Count(i => i < m_selected), removedSelected);
      }
    }

    public void Remove(IEnumerable<Guid> ids)
    {
      var indexes = new List<int>();
      var items = new List<TItem>();
      foreach (var id in ids)
      {
        if (TryFind(id, out TItem item) && !items.Contains(item))
        {
          indexes.Add(m_items.IndexOf(item));
          items.Add(item);
        }
      }
      foreach (var item in items)
      {
        OnRemoving(item);
        m_items.Remove(item);
        OnRemoved(item);
      }
      if (indexes.Count > 0)
      {
        var removedSelected = indexes.Contains(m_selected);
        SetCurrentAfterRemove(indexes.Min(), removedSelected ? indexes.Count : indexes.Count(i => i < m_selected), removedSelected);
      }
    }

    public void RemoveAll()
    {
      // Iterates a copy, because removing from m_items while enumerating it would throw.
      foreach (var item in m_items.ToArray())
      {
        OnRemoving(item);
        m_items.Remove(item);
        OnRemoved(item);
      }
      Current = null;
    }

    public void Move(ICode code, int newIndex)
    {
      // Moving changes indices, so the previously current item is re-selected by reference
      // afterwards to keep the same item selected.
      var oldItem = Current;
      if (TryFind(code, out TItem item))
      {
        var fi = m_items.IndexOf(item);
        if (fi >= 0)
        {
          OnMoving(item);
          m_items.Move(fi, GetSafeIndex(newIndex));
          OnMoved(item);
          Current = oldItem;
        }
      }
    }

    public void Move(Guid id, int newIndex)
    {
      var oldItem = Current;
      if (TryFind(id, out TItem item))
      {
        var fi = m_items.IndexOf(item);
        if (fi >= 0)
        {
          OnMoving(item);
          m_items.Move(fi, GetSafeIndex(newIndex));
          OnMoved(item);
          Current = oldItem;
        }
      }
    }

    #endregion Item remove move
    #region Aspect methods

    public void CancelPendingPreviews() => m_previewTokens.Cancel();

    public void SetPauseOnExceptionPolicy(DebugPauseOnExceptionPolicy policy)
    {
      if (HasDebugControls)
      {
        DebugControls.SetPauseOnExceptionPolicy(policy);
        OnPauseOnExceptionPolicyChanged();
      }
    }

    public void ResetPauseOnExceptionPolicy()
    {
      if (HasDebugControls)
      {
        DebugControls.ResetPauseOnExceptionPolicy();
        OnPauseOnExceptionPolicyChanged();
      }
    }

    /// <summary>
    /// Prompts the user if the debug are running, and then stop if required. 
    /// </summary>
    /// <returns>True, response YES or not running, otherwise false.</returns>
    public async Task<QuestionResponse> PromptStopDebug()
    {
      // Without a prompts aspect the answer defaults to yes and debugging stops.
      if (IsRunKind(BuildKind.Debug))
      {
        var msg = GetStopDebugQuestion();
        var cap = GetStopDebugCaption();
        var response = await (m_prompts?.PromptQuestionAsync(msg, cap, false, false) ??
          Task.FromResult(QuestionResponse.Yes));
        if (QuestionResponse.Yes == response)
        {
          StopDebug();
        }
        return response;
      }
      return QuestionResponse.Yes;
    }

    public void StopDebug()
    {
      if (IsRunKind(BuildKind.Debug))
      {
        foreach (var code in m_items)
        {
          code.StopDebug();
        }
      }
    }

    public void MaybeRemovePreview(ICode code)
    {
      if (HasPreview && m_preview.Equals(code)) 
        Preview = null;
    }

    public void MaybeRemovePreview(Uri uri)
    {
      if (HasPreview && uri is object && uri.Equals(m_preview.Uri))
        Preview = null;
    }

    #endregion Aspect methods
    #region Store and load

    public virtual void StorePrefs(IAspectPrefs prefs)
    {

    }

    public virtual void LoadPrefs(IAspectPrefs prefs)
    {

    }

    #endregion Store and load
    #region Language issues

    protected virtual string GetLanguageDescription(LanguageIdentity id)
    {
      var result = m_languages?.GetLanguageIdentifier(id) ?? id.GetNameWithVersion();
      var language = RhinoCode.Languages.OfIdentity(id);
      if (language?.Status.IsErrored ?? false)
      {
        return GetCodeLanguageErrorMessage(result);
      }
      return result;
    }

    protected virtual string GetLanguageName(LanguageSpec spec) => m_languages?.GetLanguageName(spec) ?? spec.ToString();

    #endregion Language issues
    #region Item restore, debug or run

    /// <summary>
    /// Only a pending restore does work. Otherwise the reporter is still completed so that progress
    /// views close. keepLocked leaves the item locked after a successful restore, so that a
    /// following run ends the lock itself through OnExecuteEnd.
    /// </summary>
    protected virtual async Task<bool> RestoreItemAsync(TItem item, ContextIdentity contextId,
      BuildKind buildKind, IProgress<ProgressReport> reporter, bool keepLocked)
    {
      if (item.Code.RestoredStatus == Code.RestoreStatus.Pending)
      {
        try
        {
          OnLockBegin(item);
          await Task.Run(() => item.Code.RestorePackages(reporter));
          return true;
        }
        catch (Exception exception)
        {
          RhinoCode.Logger.Error($"Error restoring code | {exception}");
          // This is an error creating the code, not a code error.
          item.ResetResult(RunResult.ErroredOnRestore(contextId, buildKind, exception));
          OnRestoreError(exception);
          keepLocked = false;
          return false;
        }
        finally
        {
          reporter.Report(ProgressReport.Complete);
          if (!keepLocked)
          {
            OnLockEnd(item);
          }
        }
      }
      reporter.Report(ProgressReport.Complete);
      return true;
    }

    protected virtual async Task<bool> RestoreCodeAsync(Code code, ContextIdentity contextId, 
      BuildKind buildKind, IProgress<ProgressReport> reporter)
    {
      if (code.RestoredStatus == Code.RestoreStatus.Pending)
      {
        try
        {
          await Task.Run(() => code.RestorePackages(reporter));
          return true;
        }
        catch (Exception exception)
        {
          RhinoCode.Logger.Error($"Error restoring code | {exception}");
          // The code may not be added, and this is an error creating the code.
          OnRestoreError(exception);
          return false;
        }
        finally
        {
          reporter.Report(ProgressReport.Complete);
        }
      }
      reporter.Report(ProgressReport.Complete);
      return true;
    }

    /// <summary>
    /// OnExecuteBegin comes before the restore so the aspect reports running during package
    /// restore. If the restore fails, the run never starts and the matching end is called here
    /// instead.
    /// </summary>
    protected virtual async Task<bool> RestoreAndRunItemOrTestAsync(TItem item, RunContext context, IProgress<ProgressReport> reporter)
    {
      OnExecuteBegin(BuildKind.Run);
      if(await RestoreItemAsync(item, context.Id, BuildKind.Run, reporter, true))
      {
        return await RunItemOrTestAsync(item, context);
      }
      OnExecuteEnd(BuildKind.Run);
      return false;
    }

    /// <summary>
    /// Tests go through RunTestAsync, which manages its own begin and end. Only non-test items use
    /// the try block below.
    /// </summary>
    protected virtual async Task<bool> RunItemOrTestAsync(TItem item, RunContext context)
    {
      PrepareCodeTerminal(item.Code);

      if (item.IsTest)
      {
        var result = await RunTestAsync(item, item.Test, context);

        if (m_tests is ITestAspectOfCode tests)
        {
          await tests.SetResult(item.Test, result);
        }
        return result.Success;
      }

      try
      {
        OnExecuteBegin(BuildKind.Run, item);
        PrepareCode(item.Code);
        using (var outStream = GetStdout(BuildKind.Run))
        using (var errStream = GetStderr(BuildKind.Run))
        {
          context.OutputStream = outStream;
          context.ErrorStream = errStream;

          var code = item.Code;
          // The code's exec specs decide whether it runs through the async or the blocking entry
          // point. The blocking one runs on the calling thread.
          if (code.Text.GetExecSpecs().GetAsyncOrDefault())
          {
            // Note: Run a try async code.
            await code.RunAsync(context);
          }
          else
          {
            // Note: Run a non-try async code.
            code.Run(context);
          }
        }

        // Note: Run a non terminating code.
        item.ResetResult(RunResult.OK(context.Id, context.BuildKind));

        return true;
      }
      catch (ExecuteException exception)
      {
        RhinoCode.Logger.Error($"Error running code | {exception}");
        item.ResetResult(RunResult.Errored(context.Id, context.BuildKind, exception));

        // A corrupt environment inside the execution error is reported as a restore problem, not
        // as a script error.
        if (exception.InnerException is CorruptEnvironException cee)
        {
          OnRestoreError(cee);
          // No package code related, run exception only.
        }
        else
        {
          OnExecuteError(exception);
        }
      }
      finally
      {
        OnExecuteEnd(BuildKind.Run, item);
      }

      return false;
    }

    protected virtual async Task<bool> RestoreAndRunCodeAsync(Code code, RunContext context, IProgress<ProgressReport> reporter)
    {
      OnExecuteBegin(BuildKind.Run);
      if (await RestoreCodeAsync(code, context.Id, BuildKind.Run, reporter))
      {
        return await RunCodeAsync(code, context);
      }
      OnExecuteEnd(BuildKind.Run);
      return false;
    }

    /// <summary>
    /// Used for codes not in the list, so results are stored only if an equal item is found
    /// afterwards. Errors for unlisted codes are logged but no message is pushed.
    /// </summary>
    protected virtual async Task<bool> RunCodeAsync(Code code, RunContext context)
    {
      try
      {
        OnExecuteBegin(BuildKind.Run);
        PrepareCode(code);
        using (var outStream = GetStdout(BuildKind.Run))
        using (var errStream = GetStderr(BuildKind.Run))
        {
          context.OutputStream = outStream;
          context.ErrorStream = errStream;

          if (code.Text.GetExecSpecs().GetAsyncOrDefault())
          {
            // Note: Run a try async code.
            await code.RunAsync(context);
          }
          else
          {
            // Note: Run a non-try async code.
            code.Run(context);
          }
        }

        // Note: Run a none terminating code.
        if(TryFind(code, out TItem item))
        {
          item.ResetResult(RunResult.OK(context.Id, context.BuildKind));
        }

        return true;
      }
      catch (ExecuteException exception)
      {
        RhinoCode.Logger.Error($"Error running code | {exception}");
        if (TryFind(code, out TItem item))
        {
          RhinoCode.Logger.Error($"Error running code | {exception}");
          item.ResetResult(RunResult.Errored(context.Id, context.BuildKind, exception));

          if (exception.InnerException is CorruptEnvironException cee)
          {
            OnRestoreError(cee);
            // No package code related, run exception only.
          }
          else
          {
            OnExecuteError(exception);
          }
        }
      }
      finally
      {
        OnExecuteEnd(BuildKind.Run);
      }

      return false;
    }

    /// <summary>
    /// Tests turn off saving, package restore and undo, and never reset streams. The language
    /// servers and then the test library prepare the context, in that order. A failed run carrying
    /// an ExecuteException is rethrown so the shared catch below records it.
    /// </summary>
    protected virtual async Task<TimedRunResult> RunTestAsync(TItem item, StoredTest test, RunContext context)
    {
      TimedRunResult result;

      try
      {
        OnExecuteBegin(BuildKind.Run, item);
        OnExecuteBegin(BuildKind.Run, item, test);
        PrepareCode(item.Code);

        using (var outStream = GetStdout(BuildKind.Run))
        using (var errStream = GetStderr(BuildKind.Run))
        {
          context.SaveCode = false;
          context.RestorePackages = false;
          context.RecordDocumentUndo = false;
          context.ResetStreamsPolicy = ResetStreamPolicy.Never;
          context.OutputStream = outStream;
          context.ErrorStream = errStream;

          RhinoCode.ProjectServers.TryPrepareContext(test.LanguageSpec, context);
          // m_tests is dereferenced without a null check. Test items only come from TryFindTest on
          // a non-null m_tests.
          RhinoCode.ProjectServers.TryPrepareContext(m_tests.Library, test, context);
          var code = item.Code;

          if (code.Text.GetExecSpecs().GetAsyncOrDefault())
          {
            // Note: Run a try async code.
            result = await code.TryRunGetTimedResultAsync(context);
          }
          else
          {
            // Note: Run a non-try async code.
            result = code.TryRunGetTimedResult(context);
          }

          if (result.Failure && result.TryGetException<ExecuteException>(out var exception))
          {
            throw exception;
          }

          item.ResetResult(RunResult.OK(context.Id, context.BuildKind));
        }
      }
      catch (ExecuteException exception)
      {
        RhinoCode.Logger.Error($"Error running test code | {exception}");
        item.ResetResult(RunResult.Errored(context.Id, context.BuildKind, exception));

        if (exception.InnerException is CorruptEnvironException cee)
        {
          result = TimedRunResult.Errored(context.Id, BuildKind.Run, cee);
          OnRestoreError(cee);
          // No package code related, run exception only.
        }
        else
        {
          result = TimedRunResult.Errored(context.Id, BuildKind.Run, exception);
          OnExecuteError(exception);
        }
      }
      finally
      {
        OnExecuteEnd(BuildKind.Run, item, test);
        OnExecuteEnd(BuildKind.Run, item);
      }

      return result;
    }


    /// <summary>
    /// This mirrors the run path, with a Debug build kind.
    /// </summary>
    protected virtual async Task<bool> RestoreAndDebugItemOrTestAsync(TItem item, DebugContext context, IProgress<ProgressReport> reporter)
    {
      OnExecuteBegin(BuildKind.Debug);
      if (await RestoreItemAsync(item, context.Id, BuildKind.Debug, reporter, true))
      {
        return await DebugItemOrTestAsync(item, context);
      }
      OnExecuteEnd(BuildKind.Debug);
      return false;
    }

    protected virtual async Task<bool> DebugItemOrTestAsync(TItem item, DebugContext context)
    {
      // Debugging requires debug controls on the code. The constructor of CodeItem assigns the
      // model's controls when the code had none.
      if (!item.Code.HasDebugControls)
        throw new Exception("Code does not have debug controls");

      PrepareCodeTerminal(item.Code);
      
      if (item.IsTest)
      {
        var result = await DebugTestAsync(item, item.Test, context);

        if (m_tests is ITestAspectOfCode tests)
        {
          await tests.SetResult(item.Test, result);
        }
        return result.Success;
      }

      try
      {
        OnExecuteBegin(BuildKind.Debug, item);
        PrepareCode(item.Code);
        using (var outStream = GetStdout(BuildKind.Debug))
        using (var errStream = GetStderr(BuildKind.Debug))
        {
          context.OutputStream = outStream;
          context.ErrorStream = errStream;

          var code = item.Code;
          if (code.Text.GetExecSpecs().GetAsyncOrDefault())
          {
            // Note: Run a try async code.
            await code.DebugAsync(context);
          }
          else
          {
            // Note: Run a non-try async code.
            code.Debug(context);
          }
        }

        // Note: Run a non terminating code.
        item.ResetResult(RunResult.OK(context.Id, context.BuildKind));

        return true;
      }
      catch (DebugStopException)
      {
        return true;
      }
      catch (ExecuteException exception)
      {
        RhinoCode.Logger.Error($"Error debugging code | {exception}");
        item.ResetResult(RunResult.Errored(context.Id, context.BuildKind, exception));

        if (exception.InnerException is CorruptEnvironException cee)
        {
          OnRestoreError(cee);
          // No package code related, run exception only.
        }
        else
        {
          OnExecuteError(exception);
        }
      }
      finally
      {
        OnExecuteEnd(BuildKind.Debug, item);
      }

      return false;
    }

    protected virtual async Task<bool> DebugCodeAsync(Code code, DebugContext context)
    {
      if (!code.HasDebugControls)
        throw new Exception("Code does not have debug controls");

      try
      {
        OnExecuteBegin(BuildKind.Debug);
        PrepareCode(code);
        using (var outStream = GetStdout(BuildKind.Run))
        using (var errStream = GetStderr(BuildKind.Run))
        {
          context.OutputStream = outStream;
          context.ErrorStream = errStream;

          if (code.Text.GetExecSpecs().GetAsyncOrDefault())
          {
            // Note: Run a try async code.
            await code.DebugAsync(context);
          }
          else
          {
            // Note: Run a non-try async code.
            code.Debug(context);
          }
        }

        if (TryFind(code, out TItem item))
        {
          item.ResetResult(RunResult.OK(context.Id, context.BuildKind));
        }

        // Note: Run a none debug terminating code.

        return true;
      }
      catch (ExecuteException exception)
      {
        RhinoCode.Logger.Error($"Error debugging code | {exception}");
        if (TryFind(code, out TItem item))
        {
          RhinoCode.Logger.Error($"Error debugging code | {exception}");
          item.ResetResult(RunResult.Errored(context.Id, context.BuildKind, exception));

          if (exception.InnerException is CorruptEnvironException cee)
          {
            OnRestoreError(cee);
            // No package code related, run exception only.
          }
          else
          {
            OnExecuteError(exception);
          }
        }
      }
      finally
      {
        OnExecuteEnd(BuildKind.Debug);
      }

      return false;
    }

    protected virtual async Task<TimedRunResult> DebugTestAsync(TItem item, StoredTest test, DebugContext context)
    {
      TimedRunResult result;

      try
      {
        OnExecuteBegin(BuildKind.Debug, item);
        OnExecuteBegin(BuildKind.Debug, item, test);
        PrepareCode(item.Code);

        using (var outStream = GetStdout(BuildKind.Debug))
        using (var errStream = GetStderr(BuildKind.Debug))
        {
          context.SaveCode = false;
          context.RestorePackages = false;
          context.RecordDocumentUndo = false;
          context.ResetStreamsPolicy = ResetStreamPolicy.Never;
          context.OutputStream = outStream;
          context.ErrorStream = errStream;

          RhinoCode.ProjectServers.TryPrepareContext(test.LanguageSpec, context);
          RhinoCode.ProjectServers.TryPrepareContext(m_tests.Library, test, context);
          var code = item.Code;

          if (code.Text.GetExecSpecs().GetAsyncOrDefault())
          {
            // Note: Run a try async code.
            result = await code.TryDebugGetTimedResultAsync(context);
          }
          else
          {
            // Note: Run a non-try async code.
            result = code.TryDebugGetTimedResult(context);
          }

          if (result.Failure && result.TryGetException<ExecuteException>(out var exception))
          {
            throw exception;
          }

          item.ResetResult(RunResult.OK(context.Id, context.BuildKind));
        }
      }
      catch (DebugStopException exception)
      {
        return TimedRunResult.Errored(context.Id, BuildKind.Debug, exception);
      }
      catch (ExecuteException exception)
      {
        RhinoCode.Logger.Error($"Error debugging test code | {exception}");
        item.ResetResult(RunResult.Errored(context.Id, context.BuildKind, exception));

        if (exception.InnerException is CorruptEnvironException cee)
        {
          result = TimedRunResult.Errored(context.Id, BuildKind.Debug, cee); 
          OnRestoreError(cee);
          // No package code related, run exception only.
        }
        else
        {
          result = TimedRunResult.Errored(context.Id, BuildKind.Debug, exception); 
          OnExecuteError(exception);
        }
      }
      finally
      {
        OnExecuteEnd(BuildKind.Debug, item, test);
        OnExecuteEnd(BuildKind.Run, item);
      }

      return result;
    }

    #endregion Item restore, debug or run
    #region Item addition

    protected virtual bool AddCodeAfterCurrent(Code code, AddOptions options, out TItem added)
    {
      var item = CreateCodeItem(code, options.Locked ?? false, options.ReadOnly ?? false);
      item.CheckProjectCode(m_projects?.Current);
      StoredTest test = default;
      if (m_tests?.TryFindTest(code, out test) ?? false)
      {
        item.SetTest(test);
      }
      if (options.AppendToRecents ?? false)
      {
        m_recents?.Codes.Touched(code);
      }
      return AddItemAfterCurrent(item, out added);
    }

    protected virtual bool AddItemAfterCurrent(TItem item, out TItem added)
    {
      // If an equal item is already listed, it is returned as added without inserting a duplicate.
      // Equality compares the wrapped Code. The new item created by the caller is then left
      // unused.
      foreach (var m in m_items)
      {
        if (m == item)
        {
          added = m;
          return true;
        }
      }
      // Pending delayed previews are cancelled first, so that a preview still sourcing cannot
      // overwrite the selection of the item being added.
      CancelPendingPreviews();
      OnAdding(item);
      // Inserts right after the selection. With no selection m_selected is -1, so ft is 0 and the
      // item goes first. When ft reaches Count the item is appended.
      var ft = m_selected + 1;
      if (ft < m_items.Count)
      {
        m_items.Insert(ft, item);
      }
      else
      {
        m_items.Add(item);
      }
      OnAdded(item);
      // The preview is cleared before selecting, because an added item replaces any preview shown.
      Preview = null;
      Current = item;
      added = item;
      return true;
    }

    protected virtual bool AddCode(Code code, AddOptions options, out TItem added)
    {
      var item = CreateCodeItem(code, options.Locked ?? false, options.ReadOnly ?? false);
      item.CheckProjectCode(m_projects?.Current);
      StoredTest test = default;
      if (m_tests?.TryFindTest(code, out test) ?? false)
      {
        item.SetTest(test);
      }
      if (options.AppendToRecents ?? false)
      {
        m_recents?.Codes.Touched(code);
      }
      return AddItem(item, out added);
    }

    protected virtual bool AddItem(TItem item, out TItem added)
    {
      foreach (var itm in m_items)
      {
        if (itm == item)
        {
          added = itm;
          return true;
        }
      }
      CancelPendingPreviews();
      OnAdding(item);
      m_items.Add(item);
      OnAdded(item);
      Preview = null;
      Current = item;
      added = item;
      return true;
    }

    protected virtual bool InsertCode(int index, Code code, AddOptions options, out TItem added)
    {
      var item = CreateCodeItem(code, options.Locked ?? false, options.ReadOnly ?? false);
      item.CheckProjectCode(m_projects?.Current);
      StoredTest test = default;
      if (m_tests?.TryFindTest(code, out test) ?? false)
      {
        item.SetTest(test);
      }
      if (options.AppendToRecents ?? false)
      {
        m_recents?.Codes.Touched(code);
      }
      return InsertItem(index, item, out added);
    }

    protected virtual bool InsertItem(int index, TItem item, out TItem added)
    {
      foreach (var m in m_items)
      {
        if (m == item)
        {
          added = m;
          return true;
        }
      }
      CancelPendingPreviews();
      OnAdding(item);
      m_items.Insert(index, item);
      OnAdded(item);
      Preview = null;
      Current = item;
      added = item;
      return true;
    }

    #endregion Item addition
    #region Protected non event methods

    protected virtual bool CanPreview(ICode code) 
    {
      return RhinoCode.Languages.QueryRegistered().TryResolveLanguage(code, out var language) &&
        EditorKind.Code == language.Capabilities.EditorKind;
    }

    /// <summary>
    /// The terminal stream is preferred. The platform stream is used only when this aspect's
    /// setting asks for it, and null means no output stream.
    /// </summary>
    protected virtual Stream GetStdout(BuildKind buildKind)
    {
      var stream = m_terminal?.GetStdout(buildKind, PlatformWriteOutputs);

      if (!(stream is null)) return stream;

      if (PlatformWriteOutputs)
      {
        return PlatformStream.CreateOutput();
      }

      return null;
    }

    protected virtual Stream GetStderr(BuildKind buildKind)
    {
      var stream = m_terminal?.GetStderr(buildKind, PlatformWriteErrors);

      if (!(stream is null)) return stream;

      if (PlatformWriteErrors)
      {
        return PlatformStream.CreateError();
      }

      return null;
    }

    /// <summary>
    /// Both branches currently build the identity the same way. The name comes from GetContextName
    /// for the kind.
    /// </summary>
    protected virtual ContextIdentity CreateContextIdentity(BuildKind buildKind)
    {
      switch (buildKind)
      {
        case BuildKind.Debug:
          return new ContextIdentity(GetContextName(buildKind));
        case BuildKind.Run:
#if OTHER_VERSION // another version, and nothing calls it
        case BuildKind.Restore:
#endif
        default:
          return new ContextIdentity(GetContextName(buildKind));
      }
    }

    protected virtual RunContext CreateRunContext(Code code, ContextIdentity contextId)
    {
      var result = new RunContext(contextId)
      {
        SaveCode = false,
        RestorePackages = false,
        RecordDocumentUndo = this.RecordUndoOnExecute,
        ResetStreamsPolicy = ResetStreamPolicy.Never
      };
      PrepareContextFromProjectServers(code, result);

      return result;
    }

    protected virtual DebugContext CreateDebugContext(Code code, ContextIdentity contextId)
    {
      var result = new DebugContext(contextId)
      {
        SaveCode = false,
        RestorePackages = false,
        RecordDocumentUndo = this.RecordUndoOnExecute,
        ResetStreamsPolicy = ResetStreamPolicy.Never
      };
      PrepareContextFromProjectServers(code, result);
      return result;
    }

    #endregion Protected non event methods
    #region Model event handlers

    protected virtual void OnCurrentChanged()
    {
      OnPropertyChanged(nameof(HasCurrent));
      OnPropertyChanged(nameof(Current));
      OnPropertyChanged(nameof(CurrentIndex));
      OnPropertyChanged(nameof(CanTrace));
      OnPropertyChanged(nameof(CanDebug));

      // Selecting an item re-checks whether its file changed on disk while it was not current.
      if (TryGetCurrent(out TItem current))
      {
        CheckExpiredPolicy(current);
      }
    }
    
    protected virtual Task OnPreviewChanged() 
    {
      OnPropertyChanged(nameof(Preview));
      OnPropertyChanged(nameof(HasPreview));
      return Task.CompletedTask;
    }

    protected virtual void OnPauseOnExceptionPolicyChanged()
    {
      OnPropertyChanged(nameof(PauseOnExceptionPolicy));
    }

    protected virtual void OnDebuggerStateChanged() =>
      OnPropertyChanged(nameof(DebuggerState));

    protected virtual void OnDebugControlsStateChanged() =>
      OnPropertyChanged(nameof(DebugControlsState));

    protected virtual void OnProfilerStateChanged() =>
      OnPropertyChanged(nameof(ProfilerState));

    protected virtual void OnAdding(TItem item) { }

    protected virtual void OnAdded(TItem item)
    {
      OnPropertyChanged(nameof(HasCodes));
    }

    protected virtual void OnRemoving(TItem item) { }

    protected virtual void OnRemoved(TItem item)
    {
      m_debugControls?.Breakpoints.RemoveBreakpoints(item.Code);
      item.Dispose();
      OnPropertyChanged(nameof(HasCodes));
    }

    protected virtual void OnMoving(TItem item) { }

    protected virtual void OnMoved(TItem item) { }

    protected virtual void OnIsDiagnosingChanged() { }
    
    protected virtual void OnItemReadOnlyChanged(TItem item) { }

    protected virtual void OnItemLockedChanged(TItem item) { }

    protected virtual void OnItemStoredStatusChanged(TItem item) { }

    protected virtual void OnItemSyncPolicyChanged(TItem item) { }

    protected virtual void OnItemAttachedChanged(TItem item) { }
    
    protected virtual void OnItemLastRunResultChanged(TItem item) 
    {
      OnPropertyChanged(nameof(HasRunFailures));
    }

    protected virtual void OnItemLockedContextsChanged(TItem item, System.Collections.Specialized.NotifyCollectionChangedEventArgs args) { }

    protected virtual void OnItemTextChanged(TItem item, Code.TextChangedArgs args) { }

    protected virtual void OnItemTextReadOnlyChanged(TItem item, Code.TextReadOnlySetEventArgs args) { }

    protected virtual void OnItemParamsChanged(TItem item) { }

    protected virtual void OnItemDiagnosticsChanged(TItem item) { }

    protected virtual void OnItemStorageSet(TItem item, Code.CodeStorageSetEventArgs args) { }

    /// <summary>
    /// Only the current item is checked for expired storage, and the debouncer drops bursts of
    /// storage events within its window.
    /// </summary>
    protected virtual void OnItemStorageChanged(TItem item, StorageChangedEventArgs args) 
    {
      if (IsCurrent(item) && m_expDebouncer.CanInvoke)
      {
        m_expDebouncer.Invoke(() => CheckExpiredPolicy(item));
      }
    }

    protected virtual void OnItemDebuggerSet(TItem item, Code.DebugControlsSetEventArgs args) { }

    protected virtual void OnItemDebuggerAttached(TItem item, IExecTracer tracer)
    {
      OnDebuggerStateChanged();
      DebuggerAttached?.Invoke(item);
    }

    protected virtual void OnItemDebuggerDetached(TItem item, IExecTracer tracer)
    {
      OnDebuggerStateChanged();
      DebuggerDetached?.Invoke(item);
    }

    protected virtual void OnItemDebuggerChanged(TItem item, IDebugControls controls) =>
      OnDebugControlsStateChanged();

    /// <summary>
    /// Under PauseTopCapturesOnly, a pause on exception handling while this item is attached
    /// disconnects the debugger instead of showing the pause.
    /// </summary>
    protected virtual void OnItemDebuggerPaused(TItem item, IDebugControls controls)
    {
      var frame = item.DebugFrame;
      if (ExecEvent.ExceptionHandling == frame.Event &&
        DebugPauseOnExceptionPolicy.PauseTopCapturesOnly ==
          controls.PauseOnExceptionPolicy && item.Attached)
      {
        controls.Disconnect();
      }
      else
      {
        OnDebugControlsStateChanged();
      }
      // Item does never have the frame code, and we may want to debug the frame code, 
      // we would like to browse the frame code and browse it to see the pause reason, so:
      if (TryFind(frame.Reference, out TItem wf) || TryAddReferencedAfterCurrent(frame) && TryFind(frame.Reference, out wf))
      {
        if (!wf.Attached && TryGetAttached(out var a))
        {
          wf.SetGroupId(a.Code.Id);
        }
        if (!IsCurrent(wf))
        {
          Current = wf;
        }
      }
    }

    protected virtual void OnItemDebuggerReset(TItem item, IDebugControls controls) { }

    protected virtual void OnItemDebuggerBreakpointsChanged(TItem item, DebugBreakpointSet breakpointSet)
    {
      OnPropertyChanged(nameof(CanDebug));
    }

    protected virtual void OnItemDebuggerPausePolicyChanged(TItem item, IDebugControls controls) { }

    protected virtual void OnItemProfilerSet(TItem item, Code.ProfilerSetEventArgs args) { }

    protected virtual void OnItemProfilerAttached(TItem item, Guid id, IExecTracer tracer)
    {
      OnProfilerStateChanged();
    }

    protected virtual void OnItemProfilerDetached(TItem item, IExecTracer tracer)
    {
      OnProfilerStateChanged();
    }

    protected virtual void OnItemProfilerReset(TItem item, IProfiler profiler) { }

    protected virtual void OnItemEnvironSet(TItem item, Code.EnvironSetEventArgs args) { }

    protected virtual void OnCurrentProjectChanged(IProject project) =>
      m_items.ForEach(c => c.SetProjectCode(m_projects?.Current));

    protected virtual void OnCurrentProjectLibrariesChanged(IProject project) { }

    protected virtual void OnRestoreError(Exception exception) =>
      Messages.Push(new Message(m_msgId, exception switch
      {
        CorruptEnvironException _ => GetRestoreCorruptEnvironErrorMessage(),
        _ => GetRestoreErrorMessage()
      }, MessageKind.Error));

    /// <summary>
    /// Order matters. The aspect is marked running before the item is locked, and the
    /// locked-context set is cleared so that only contexts of this run accumulate. OnExecuteEnd for
    /// the item reverses these steps.
    /// </summary>
    protected virtual void OnExecuteBegin(BuildKind buildKind, TItem item)
    {
      OnExecuteBegin(buildKind);
      OnLockBegin(item);
      item.OnExecuteBegin(buildKind);
      item.ResetLockedContexts();
    }

    protected virtual void OnExecuteBegin(BuildKind buildKind, TItem item, StoredTest test)
    {

    }

    protected virtual void OnExecuteBegin(BuildKind buildKind)
    {
      m_runKind = buildKind;
      OnGroupBeginExecute(buildKind);
      OnRunKindChanged();
      OnPropertyChanged(nameof(IsGroupRunning));
      OnPropertyChanged(nameof(IsRunning));
      OnPropertyChanged(nameof(RunKind));
    }

    /// <summary>
    /// The handler is unsubscribed around the raise so that this instance does not receive its own
    /// group notice. The static event reaches every other CodesAspect, and only those with the same
    /// group id react.
    /// </summary>
    protected virtual void OnGroupBeginExecute(BuildKind buildKind)
    {
      m_groupRunKind = buildKind;
      GroupBeginExecute -= OnGroupExecuteBegin;
      GroupBeginExecute?.Invoke(m_configs.GroupId, buildKind);
      GroupBeginExecute += OnGroupExecuteBegin;
    }

    /// <summary>
    /// Freeze policies are compared by their numeric order: any policy at or above CodeOnly freezes
    /// the running item. Items grouped under it (GroupId equal to its code id) freeze only under
    /// CodeAndGroup.
    /// </summary>
    protected virtual void OnLockBegin(TItem item)
    {
      item.SetReadOnly((int)m_readOnlyPolicy >= (int)FreezePolicy.CodeOnly);
      item.SetLocked((int)m_lockPolicy >= (int)FreezePolicy.CodeOnly);
      foreach (var codeItem in m_items)
      {
        if (codeItem.GroupId == item.Code.Id)
        {
          codeItem.SetReadOnly(FreezePolicy.CodeAndGroup == m_readOnlyPolicy);
          codeItem.SetLocked(FreezePolicy.CodeAndGroup == m_lockPolicy);
        }
      }
    }

    /// <summary>
    /// Unlocks the item and its group regardless of policy. SetReadOnly and SetLocked are ignored
    /// for items whose state was fixed when they were created.
    /// </summary>
    protected virtual void OnLockEnd(TItem item)
    {
      item.SetReadOnly(false);
      item.SetLocked(false);
      foreach (var codeItem in m_items)
      {
        if (codeItem.GroupId == item.Code.Id)
        {
          codeItem.SetReadOnly(false);
          codeItem.SetLocked(false);
        }
      }
    }

    protected virtual void OnExecuteError(ExecuteException exception)
    {

    }

    protected virtual void OnRunKindChanged()
    {
      // Note: Add
      if (m_runKind is BuildKind kind)
      {
        Messages.Push(new CodeRunMessage(m_runMsgId, kind));
      }
      // Note: Remove
      else
      {
        Messages.Pop(m_runMsgId);
      }
    }

    protected void SetGroupKind(BuildKind? kind)
    {
      m_groupRunKind = kind;
      OnPropertyChanged(nameof(IsGroupRunning));
      OnPropertyChanged(nameof(IsRunning));
    }

    /// <summary>
    /// Same self-exclusion as the begin notice, then the local group kind is cleared.
    /// </summary>
    protected virtual void OnGroupEndExecute()
    {
      GroupEndExecute -= OnGroupExecuteEnd;
      GroupEndExecute?.Invoke(m_configs.GroupId);
      GroupEndExecute += OnGroupExecuteEnd;
      m_groupRunKind = null;
    }

    protected virtual void OnExecuteEnd(BuildKind buildKind)
    {
      m_runKind = null;
      OnRunKindChanged();
      OnGroupEndExecute();
      OnPropertyChanged(nameof(IsRunning));
      OnPropertyChanged(nameof(RunKind));
    }

    protected virtual void OnExecuteEnd(BuildKind buildKind, TItem item, StoredTest test)
    {
      
    }

    protected virtual void OnExecuteEnd(BuildKind buildKind, TItem item)
    {
      item.ResetLockedContexts();
      item.OnExecuteEnd(buildKind);
      OnLockEnd(item);
      OnExecuteEnd(buildKind);
    }

    protected virtual void OnGroupExecuteBegin(Guid groupId, BuildKind buildKind)
    {
      if (groupId == m_configs.GroupId)
      {
        SetGroupKind(buildKind);
      }
    }

    protected virtual void OnGroupExecuteEnd(Guid groupId)
    {
      if (groupId == m_configs.GroupId)
      {
        SetGroupKind(null);
      }
    }

    protected virtual void OnItemReloaded(TItem item) => 
      Messages.Push(new Message(m_msgId, GetReloadWarningMessage(), MessageKind.Warning));

    #endregion Model event handlers

    /// <summary>
    /// Yields the current item first, then the rest in list order without it.
    /// </summary>
    protected IEnumerable<TItem> GetCurrentFirstAndThenOthers()
    {
      if(TryGetCurrent(out TItem cci))
      {
        yield return cci;
      }
      foreach (var item in m_items.Where(i => !ReferenceEquals(i, cci)))
      {
        yield return item;
      }
    }

    /// <summary>
    /// Clamps into 0..Count inclusive. Count is a valid insert position, the end, so for example
    /// index 9 with 4 items gives 4.
    /// </summary>
    protected int GetSafeIndex(int index)
    {
      if (index < 0)
        return 0;

      if (index > m_items.Count)
        return m_items.Count;

      return index;
    }

    protected bool IsRunKind(BuildKind kind) => 
      kind == m_runKind || kind == m_groupRunKind;

    protected bool TryAddReferencedAfterCurrent(ExecFrame frame)
    {
      try
      {
        // Opens the referenced file as a new item. Read-only and lock follow only the CodeAndGroup
        // policies, because it belongs to the running item's group.
        var code = new StorageEntry(frame.Reference.Uri).CreateCode();
        AddCodeAfterCurrent(code, AddOptions.Default(), out var item);
        item.SetReadOnly(FreezePolicy.CodeAndGroup == m_readOnlyPolicy);
        item.SetLocked(FreezePolicy.CodeAndGroup == m_lockPolicy);
        return true;
      }
      catch (Exception exception)
      {
        RhinoCode.Logger.Error($"Error opening referenced code | {exception}");
        Messages.Push(new Message(m_msgId, GetAddReferencedErrorMessage(), MessageKind.Error));
      }
      return false;
    }

    /// <summary>
    /// The duplicate is inserted right after the original and is selected.
    /// </summary>
    protected Task<bool> TryDuplicateItem(TItem item)
    {
      var code = item.Code.Clone();
      var index = IndexOf(item);
      return TryInsert(index + 1, code, AddOptions.New());
    }

    /// <summary>
    /// m_prompting blocks reentry while a reload question is open, so repeated storage events do
    /// not stack prompts. Expired but deleted storage is not reloaded, and CodeTextPrevails keeps
    /// the editor text. Reloading happens without asking when prompting is off or no prompts aspect
    /// is set.
    /// </summary>
    protected async Task CheckExpiredPolicy(TItem item)
    {
      // Prompt in progress should not relaod code
      if (m_prompting)
        return;

      if (item.Code.HasStorage &&
          item.Code.Storage.IsExpired && !item.Code.Storage.IsDeleted)
      {
        if (StorageSyncPolicy.CodeTextPrevails == item.SyncPolicy)
          return;

        // Note: Reload when no prompt code modified.
        if (!m_promptExpiredStorage || m_prompts is null)
        {
          OnItemReloaded(item);
          item.Code.TryLoad();
        }
        // Note: Reload or modify when prompt code modified.
        else
        {
          m_prompting = true;
          var question = GetReloadScriptQuestion();
          var caption = GetReloadScriptCaption();
          var response = await m_prompts.PromptQuestionAsync(question, caption, true, false);
          if (QuestionResponse.Yes == response)
          {
            item.Code.TryLoad();
          }
          else
          {
            // A "no" answer pins the editor text, so later expiry checks on this item return early
            // instead of asking again.
            item.SyncPolicy = StorageSyncPolicy.CodeTextPrevails;
          }
          m_prompting = false;
        }
      }
    }

    protected async Task OnPreviewChanging(ICode code, CancellationToken token)
    {
      var hasCode = code != null;

      // Note: Delay sourcing the preview to prevent preview spammy sourcing.
      if (hasCode && !HasPreview && m_previewDelayMs > 0)
      {
        await Task.Delay(m_previewDelayMs, CancellationToken.None);
        if (token.IsCancellationRequested) 
          return;
      }

      // Note: Source a storage entry before showing it as a preview.
      if (code is StorageEntry entry)
      {
        m_preview = entry;
        await OnPreviewChanged();
        // Note: Update with and await the entry.
        IsSourcingPreview = true;
        try
        {
          await entry.TryReadAsync();
          if (token.IsCancellationRequested) return;
        }
        catch (Exception e)
        {
          RhinoCode.Logger.Error($"Error getting preview source | {e}");
        }
        finally
        {
          IsSourcingPreview = false;
        }
      }

      // Note: When already added just select it.
      if (hasCode && TryFind(code, out TItem item))
      {
        m_preview = null;
        OnPropertyChanged(nameof(Preview));
        OnPropertyChanged(nameof(HasPreview));
        Current = item;
      }
      // Note: Not already added, preview or remove preview.
      else
      {
        // A copy is previewed. If creating it throws, the preview is cleared rather than failing.
        if (hasCode && PrevSource.TryCreate(code, out var prev))
        {
          m_preview = prev;
        }
        else
        {
          m_preview = null;
        }
        await OnPreviewChanged();
      }
    }

    /// <summary>
    /// Picks the new selection after removal. firstRemovedIndex is the lowest removed index and
    /// removedCount is how many were removed, so positions above the block shift down by that
    /// count. For example, with 5 items, selection at 4 and items 1 and 2 removed, the selection
    /// becomes 4 - 2 = 2.
    /// </summary>
    protected void SetCurrentAfterRemove(int firstRemovedIndex, int removedCount, bool removedSelected)
    {
      if (removedSelected)
      {
        // Note: set previous or near the previous
        var pi = m_prevSelected > firstRemovedIndex ?
          m_prevSelected - removedCount : m_prevSelected;
        if (m_items.ContainsIndex(pi))
        {
          SetCurrent(pi, true);
        }
        // Note: when is below, when null.
        else if (m_items.ContainsIndex(firstRemovedIndex))
        {
          // Note: new item in the position
          SetCurrent(firstRemovedIndex, true);
        }
        else
        {
          var pre = firstRemovedIndex - 1;
          // Note: item if before
          if (m_items.ContainsIndex(pre))
          {
            SetCurrent(pre, true);
          }
          // Note: null if empty
          else
          {
            SetCurrent(-1, true);
          }
        }
      }
      // Note: when is bellow adjust the current position
      else if (m_selected > firstRemovedIndex)
      {
        SetCurrent(m_selected - removedCount, true);
      }
      // Note: force events, to update the UI.
      else
      {
        SetCurrent(m_selected, true);
      }
    }

    /// <summary>
    /// Clamps the index into the list: with items the range is 0..Count-1, with none it is -1. For
    /// example, index 7 with 3 items selects 2, and index 0 on an empty list selects -1. The
    /// previous selection is kept in m_prevSelected only when an event fires, and force raises the
    /// events even when the index is unchanged.
    /// </summary>
    protected void SetCurrent(int index, bool force = false)
    {
      var min = m_items.Count > 0 ? 0 : -1;
      var max = m_items.Count > 0 ? m_items.Count - 1 : -1;
      var valid = ListAspectList<TItem>.Clamp(index, min, max);
      if (force || m_selected != valid)
      {
        m_prevSelected = m_selected;
        m_selected = valid;
        OnCurrentChanged();
      }
    }

    protected void PrepareCodeTerminal(Code code)
    {
      if (m_autoClearTerm)
      {
        m_terminal?.Clear(code.Id);
      }
    }

    /// <summary>
    /// The code is staged on every run, and stored only when saving on execute is on and staging
    /// left it staged.
    /// </summary>
    protected void PrepareCode(Code code)
    {
      // Note: Stage the new code it is not safe to stage for each test.
      code.Stage();
      if (SaveOnExecute && StorageStatus.Staged == code.StoredStatus)
      {
        code.Store();
      }
    }

    /// <summary>
    /// Project codes are prepared by their project's server; other codes by the servers for their
    /// language.
    /// </summary>
    protected void PrepareContextFromProjectServers(Code code, RunContext context)
    {
      if (m_projects?.Current is IProject project && project.ContainsCode(code))
      {
        project.Server.TryPrepareContext(project, code, context);
      }
      else
      {
        RhinoCode.ProjectServers.TryPrepareContext(code.Language.Id, context);
      }
    }

    /// <summary>
    /// A deferred code is read first, with a progress message shown during the read. A failed read
    /// pushes an error but does not stop creation. The language must be ready before a Code is
    /// built.
    /// </summary>
    protected async Task ReadSourceAndWaitLanguageAsync(ICode code)
    {
      if (code is ICodeDeferred deferred)
      {
        m_messages.Push(new ProgressMessage(m_readSourceMsgId, GetReadSourceProgressMessage(),
          ProgressMessageKind.SourcingScript));
        if (!await deferred.TryReadLanguageSpecAsync())
        {
          m_messages.Push(new Message(m_msgId, GetReadSourceErrorMessage(), MessageKind.Error));
        }

        m_messages.Pop(m_readSourceMsgId);
      }

      await (m_languages?.WaitLanguageReadyAsync(code) ?? Task.CompletedTask);
    }

    protected bool TryGetAttached(out TItem item)
    {
      item = default;
      foreach (var csi in m_items)
      {
        if (csi.Attached)
        {
          item = csi;
          return true;
        }
      }
      return false;
    }
    
    /// <summary>
    /// Tracing capabilities come from the group owner when the current item belongs to a group that
    /// is listed; otherwise they come from the current item.
    /// </summary>
    protected bool TryGetTracing(out TItem item)
    {
      item = default;
      if (TryGetCurrent(out TItem current))
      {
        if (TryFind(current.GroupId, out TItem groupOwner))
        {
          item = groupOwner;
        }
        else
        {
          item = current;
        }
        return true;
      }
      return false;
    }

    #region Platform error related methods

    /// <summary>
    /// Only script-sourced platform errors are recorded, and they are always attributed to the
    /// current item.
    /// </summary>
    protected void OnPlatformErrored(IPlatform platform, PlatformErrorArgs args)
    {
      if (PlatformErrorSource.Script == args.Source)
      {
        var context = new RunContext(false, false);
        if (TryGetCurrent(out TItem item) &&
          item.Code.Throw(context, args.Exception) is ExecuteException ee)
        {
          RhinoCode.Logger.Error($"Platform error | {ee}");
          item.ResetResult(RunResult.Errored(ContextIdentity.Empty, BuildKind.Run, ee));
        }
      }
    }

    protected void PlatformErrorsBegin()
    {
      foreach (var platform in RhinoCode.Platforms)
      {
        platform.Unloaded += OnPlatformUnloaded;
        platform.Errored += OnPlatformErrored;
      }
      RhinoCode.Platforms.Registered += OnPlatformRegistered;
    }

    /// <summary>
    /// Unloading a platform stops any debug session.
    /// </summary>
    protected void OnPlatformUnloaded(IPlatform platform) => StopDebug();

    protected void PlatformErrorsEnd()
    {
      RhinoCode.Platforms.Registered -= OnPlatformRegistered;
      foreach (var platform in RhinoCode.Platforms)
      {
        platform.Unloaded -= OnPlatformUnloaded;
        platform.Errored -= OnPlatformErrored;
      }
    }

    protected void OnPlatformRegistered(IPlatform platform) => 
      platform.Errored += OnPlatformErrored;

    #endregion Platform error related methods
    #region Read snapshot

    /// <summary>
    /// Waits for the languages of all snapshots before adding, then restores the selection.
    /// SetCurrent clamps a stale index.
    /// </summary>
    protected async Task TryReadSnapshotsAsync(IEnumerable<Models.Snapshot> snapshots, int selected)
    {
      if(m_languages is ILanguagesAspect langAspect)
      {
        var ids = langAspect.GetResolvedLanguageIds(snapshots.Select(c => c.LanguageSpec)).Select(id => (LanguageSpec)id).ToArray();
        await langAspect.WatchLanguageReadyAsync(ids);
      }
      TryAddSnapshots(snapshots);
      CurrentIndex = selected;
    }

    /// <summary>
    /// A failing snapshot is skipped and logged. Only one error message is pushed for the whole
    /// batch.
    /// </summary>
    protected void TryAddSnapshots(IEnumerable<Models.Snapshot> snapshots)
    {
      var open = false;
      var options = AddOptions.Default();
      foreach (Models.Snapshot sc in snapshots)
      {
        try
        {
          Code code = sc.CreateCode();
          if(sc.Breakpoints.Length != 0)
          {
            m_debugControls?.Breakpoints.Add(sc.Breakpoints);
          }
          if (AddCode(code, options, out var item))
          {
            item.SetGroupId(sc.GroupId);
          }
        }
        catch (Exception exception)
        {
          RhinoCode.Logger.Error($"Error creating code from snapshot | {exception}");
          if (!open)
          {
            Messages.Push(new Message(m_msgId, GetCodeReadErrorMessage(), MessageKind.Error));
            open = true;
          }
        }
      }
    }

    #endregion Read snapshot
    #region Project and tests

    /// <summary>
    /// Project membership is recomputed when the current project changes or its library is
    /// changing.
    /// </summary>
    protected void OnProjectsLibraryChanged(object sender, PropertyChangedEventArgs e)
    {
      // Property names are compared as literal strings, so renaming those properties would
      // silently break this.
      if ("Current" == e.PropertyName ||
        "IsLibraryChanging" == e.PropertyName)
      {
        OnCurrentProjectChanged(m_projects?.Current);
      }
    }

    protected void OnTestsLibraryChanged(object sender, PropertyChangedEventArgs e)
    {
      StoredTest test = default;
      if ("IsLibraryChanging" == e.PropertyName)
      {
        foreach (var csi in m_items)
        {
          if (m_tests?.TryFindTest(csi.Code, out test) ?? false)
          {
            csi.SetTest(test);
          }
        }
      }
    }

    protected void BeginProjects(IProjectsAspect projects)
    {
      if (projects != null)
      {
        var proj = projects; // Note: As PropertyChanged is private.
        OnCurrentProjectChanged(proj.Current);
        proj.PropertyChanged += OnProjectsLibraryChanged;
      }
    }

    protected void EndProjects(IProjectsAspect projects)
    {
      if (projects != null)
      {
        var proj = projects; // Note: As PropertyChanged is private.
        proj.PropertyChanged -= OnProjectsLibraryChanged;
        OnCurrentProjectChanged(null);
      }
    }

    protected void BeginTests(ITestsAspect tests)
    {
      if (tests != null)
      {
        var prvdUi = tests; // Note: As PropertyChanged is private.
        prvdUi.PropertyChanged += OnTestsLibraryChanged;
      }
    }

    protected void EndTests(ITestsAspect tests)
    {
      if (tests != null)
      {
        var prvdUi = tests; // Note: As PropertyChanged is private.
        prvdUi.PropertyChanged -= OnTestsLibraryChanged;
      }
    }

    #endregion Project and tests
    #region Binder aspect overrides

    /// <summary>
    /// Static group events must be unsubscribed, or the static event keeps this instance alive and
    /// notified.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        PlatformErrorsEnd();
        DebugControls = null;
        Profiler = null;
        GroupBeginExecute -= OnGroupExecuteBegin;
        GroupEndExecute -= OnGroupExecuteEnd;
        Languages = null;
        Prompts = null;
        Terminal = null;
        Projects = null;
        Recents = null;
        Tests = null;
        m_items.ForEach(c => c.Dispose());
        m_previewTokens.Dispose();
        m_codes.Dispose();
      }
      base.Dispose(disposing);
    }

    #endregion Binder aspect overrides
    #region Aspect overrides

    public override void Read(IReader reader)
    {
      base.Read(reader);
      if (reader.TryReadArray("snapshots", out Models.Snapshot[] snapshots))
      {
        var selected = reader.ReadInt32("selected");
        // The returned task is not awaited, so items appear after Read returns.
        TryReadSnapshotsAsync(snapshots, selected);
      }
    }

    /// <summary>
    /// Nothing is written when the list is empty, so Read finds no snapshots and leaves the list as
    /// is.
    /// </summary>
    public override void Write(IWriter writer)
    {
      base.Write(writer);
      if (Count > 0)
      {
        var snaps = m_items.Select(c => c.ToSnapshot()).ToArray();
        writer.WriteInt32("selected", m_selected);
        writer.WriteArray("snapshots", snaps);
      }
    }

    #endregion
  }
}
