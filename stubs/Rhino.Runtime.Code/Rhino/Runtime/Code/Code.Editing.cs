// Stand-in for the host scripting core (Rhino.Runtime.Code): what the code editor asks of a code: its storage and stage, its debugger and profiler, runs that report their result, and package restore.
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Execution.Profiling;
using Rhino.Runtime.Code.Storage.Local;

namespace Rhino.Runtime.Code;

public abstract partial class Code
{
  public enum RestoreStatus
  {
    Pending,
    Restored,
    Failed,
  }

  IDebugControls m_debugControls = new DebugControls();
  IProfiler m_profiler;
  CodeDiagnostics m_diagnostics;
  IStorage m_stage;

  #region Debugger and profiler
  public IDebugControls DebugControls
  {
    get => m_debugControls;
    set
    {
      var previous = m_debugControls;
      m_debugControls = value;
      DebugControlsSet?.Invoke(this, new DebugControlsSetEventArgs(previous));
    }
  }

  public bool HasDebugControls => m_debugControls is not null;

  public IProfiler Profiler
  {
    get => m_profiler;
    set
    {
      var previous = m_profiler;
      m_profiler = value;
      ProfilerSet?.Invoke(this, new ProfilerSetEventArgs(previous));
    }
  }

  public bool HasProfiler => m_profiler is not null;

  public CodeDiagnostics Diagnostics => m_diagnostics ??= new CodeDiagnostics(this);
  #endregion

  #region Capabilities
  public virtual bool CanRun => Language.Capabilities.CanExecute;

  /// <summary>True when the code is compiled before it runs.</summary>
  public virtual bool CanBuild => true;

  /// <summary>No debugger engine runs in the stand-in.</summary>
  public virtual bool CanDebug => false;

  /// <summary>No profiler runs in the stand-in.</summary>
  public virtual bool CanProfile => false;
  #endregion

  #region Runs that report their result
  public async Task RunAsync(RunContext context)
  {
    Build(context);
    ContextTracker.CurrentContextId = context.Id;
    BeginStreams(context);
    try
    {
      await ExecuteAsync(context);
    }
    catch (Exception ex)
    {
      throw ParseException(context, ex);
    }
    finally
    {
      EndStreams(context);
    }
  }

  /// <summary>Runs the code under the debugger; without a debugger engine this is a plain run.</summary>
  public void Debug(DebugContext context) => Run(context);

  public Task DebugAsync(DebugContext context) => RunAsync(context);

  public RunResult TryRunGetResult(RunContext context)
  {
    try
    {
      Run(context);
      return RunResult.OK(context.Id, context.BuildKind);
    }
    catch (Exception ex)
    {
      return RunResult.Errored(context.Id, context.BuildKind, ex);
    }
  }

  public async Task<RunResult> TryRunGetResultAsync(RunContext context)
  {
    try
    {
      await RunAsync(context);
      return RunResult.OK(context.Id, context.BuildKind);
    }
    catch (Exception ex)
    {
      return RunResult.Errored(context.Id, context.BuildKind, ex);
    }
  }

  public TimedRunResult TryRunGetTimedResult(RunContext context)
  {
    var watch = System.Diagnostics.Stopwatch.StartNew();
    var result = TryRunGetResult(context);
    return new TimedRunResult(result, watch.Elapsed);
  }

  public async Task<TimedRunResult> TryRunGetTimedResultAsync(RunContext context)
  {
    var watch = System.Diagnostics.Stopwatch.StartNew();
    var result = await TryRunGetResultAsync(context);
    return new TimedRunResult(result, watch.Elapsed);
  }

  public TimedRunResult TryDebugGetTimedResult(DebugContext context) => TryRunGetTimedResult(context);

  public Task<TimedRunResult> TryDebugGetTimedResultAsync(DebugContext context) => TryRunGetTimedResultAsync(context);

  /// <summary>The error a platform reported while the code ran, as the code would throw it.</summary>
  public ExecuteException Throw(RunContext context, Exception exception) => ParseException(context, exception);
  #endregion

  #region Packages
  public RestoreStatus RestoredStatus { get; private set; } = RestoreStatus.Pending;

  /// <summary>Restores the packages the code's text asks for.</summary>
  public void RestorePackages(IProgress<ProgressReport> reporter)
  {
    try
    {
      QueryPackages(new BuildContext());
      RestoredStatus = RestoreStatus.Restored;
    }
    catch
    {
      RestoredStatus = RestoreStatus.Failed;
      throw;
    }
    finally
    {
      reporter?.Report(ProgressReport.Complete);
    }
  }
  #endregion

  #region Storage and stage
  /// <summary>Writes the code's text to its storage.</summary>
  public void Store()
  {
    if (!HasStorage) return;
    Storage.Store(new StorageCharData((string)Text));
  }

  /// <summary>Compiles the code to a binary (for languages that can); false with the diagnosis when it does not compile.</summary>
  public bool TryBuild(BuildContext context, ref SourceBinary binary, ref Diagnosis diagnosis)
  {
    try
    {
      context.ResolveTargetFramework(this);
      binary = CompileSource(context);
      return binary is not null;
    }
    catch (CompileException ex)
    {
      diagnosis = ex.Diagnosis;
      return false;
    }
  }

  /// <summary>Attaches the code to <paramref name="storage"/> and writes its text there.</summary>
  public void Store(IStorage storage)
  {
    var previous = Storage;
    Storage = storage;
    Store();
    if (StorageTitlePrevails)
      Title = System.IO.Path.GetFileName(storage.Uri.IsAbsoluteUri ? storage.Uri.LocalPath : storage.Uri.OriginalString);
    var args = new CodeStorageSetEventArgs(storage, previous);
    OnStorageSet(args);
    StorageSet?.Invoke(this, args);
  }

  /// <summary>Reads the text again from the code's storage (nothing without one).</summary>
  public void Load()
  {
    if (HasStorage)
      Load(Storage);
  }

  /// <summary>Detaches the code from its storage.</summary>
  public void Unstore()
  {
    if (!HasStorage) return;
    var previous = Storage;
    Storage = null;
    var args = new CodeStorageSetEventArgs(null, previous);
    OnStorageSet(args);
    StorageSet?.Invoke(this, args);
  }

  /// <summary>Reads the text from the storage again; false without a storage that exists.</summary>
  public bool TryLoad()
  {
    if (!HasStorage || !Storage.Exists) return false;
    Text.Set(StorageCharData.GetCharacters(Storage.Load().Data));
    return true;
  }

  /// <summary>Sets the text to what the storage held in <paramref name="state"/>.</summary>
  public void Revert(StorageState state) => Text.Set(StorageCharData.GetCharacters(state.Data));

  /// <summary>Sets the text back to what the storage holds (nothing without a storage).</summary>
  public void Revert() => TryLoad();

  /// <summary>The stage: a copy of the code's text kept outside its storage.</summary>
  public IStorage StageStorage
    => m_stage ??= new FileStorage(System.IO.Path.Combine(RhinoCode.Directory, "stage", Id.ToString("N") + ".txt"));

  /// <summary>Writes the code's text to its stage.</summary>
  public void Stage()
  {
    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(StageStorage.Uri.LocalPath));
    StageStorage.Store(new StorageCharData((string)Text));
  }

  public StageStatus StoredStageStatus
    => m_stage is null || !m_stage.Exists ? StageStatus.None
     : StorageCharData.GetCharacters(m_stage.Load().Data) == (string)Text ? StageStatus.UpToDate
     : StageStatus.Outdated;

  /// <summary>How the code stands against its storage; None for a code never stored (the editor's commands tell an
  /// unsaved script by None: it cannot be renamed or reverted).</summary>
  public StorageStatus StoredStatus
  {
    get
    {
      if (!HasStorage) return StorageStatus.None;
      if (Storage.IsDeleted) return StorageStatus.Deleted;
      if (!Storage.Exists) return StorageStatus.NonExistent;
      if (Storage.IsReadOnly) return StorageStatus.ReadOnly;
      if (Storage.IsExpired) return StorageStatus.Expired;
      // The text is compared with the last state read or written (a status query does not load again, which would
      // raise Loaded); IsExpired above tells of a change made outside since then.
      if (StorageCharData.GetCharacters((Storage.States.LastOrDefault() ?? Storage.Load()).Data) == (string)Text) return StorageStatus.UpToDate;
      return StoredStageStatus == StageStatus.UpToDate ? StorageStatus.Staged : StorageStatus.Stored;
    }
  }
  #endregion

  public bool HasEnviron => Environ is not null;

  /// <summary>The language whose syntax the code's text is shown in (the code's own language unless a language says otherwise).</summary>
  public virtual LanguageSpec GetSyntaxLanguageSpec() => Language.Id;

  /// <summary>Takes the title of <paramref name="code"/>.</summary>
  public void SetTitle(ICode code) => Title = code.Title;

  /// <summary>A new code of the same language with the same title and text.</summary>
  public Code Clone()
  {
    var clone = Language.CreateCode((string)Text);
    clone.Title = Title;
    return clone;
  }

  /// <summary>The test cases the code defines (none unless its language reads them).</summary>
  public virtual IEnumerable<TestCase> GetTestCases() => Array.Empty<TestCase>();

  public bool HasTestCases => GetTestCases().Any();

  /// <summary>Tells whether the language gives its own editor of the control type (none unless the language has one).</summary>
  public virtual bool CanEdit<TControl>() => false;

  /// <summary>Opens the code in the language's own editor (none unless the language has one).</summary>
  public virtual IEditContext Edit<TControl>(EditorOptions options, EditorTheme theme) => null;
}
