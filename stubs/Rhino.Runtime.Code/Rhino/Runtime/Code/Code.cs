// Stand-in for the host scripting core (Rhino.Runtime.Code): base class of the codes the languages create: builds and runs through the language's overrides.
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code;

public abstract partial class Code : ICode
{
  public static string DefaultTitle { get; } = "untitled";

  TextContainer m_text;
  string m_title = DefaultTitle;
  ThisCode m_this;
  CompileReferences m_references;

  /// <summary>True between <see cref="BeginRunGroup"/> and <see cref="EndRunGroup"/>.</summary>
  protected bool m_inRunGroup;

  /// <summary>Reads the code from its storage when it is not plain text (null: the storage holds the text).</summary>
  protected ICodeStorageSerializer m_storageSerializer;

  protected Code(ILanguage language)
  {
    Language = language;
    Inputs = new ParamSet<Param>(ConvertDirection.Incoming) { Owner = this };
    Outputs = new ParamSet<Param>(ConvertDirection.Outgoing) { Owner = this };
  }

  public Guid Id { get; set; } = Guid.NewGuid();
  public ILanguage Language { get; }
  public LanguageSpec LanguageSpec => Language.Id;

  public string Description { get; set; } = string.Empty;

  public string Title
  {
    get => m_title;
    set
    {
      var previous = m_title;
      m_title = value ?? DefaultTitle;
      TitleSet?.Invoke(this, new TitleSetEventArgs(previous));
    }
  }

  public TextContainer Text => m_text ??= CreateTextContainer();
  string ICode.Text => Text;

  public ParamSet<Param> Inputs { get; }
  public ParamSet<Param> Outputs { get; }

  /// <summary>Takes the inputs and outputs of <paramref name="source"/> (such as a script that declares them).</summary>
  public void SetParams(ICode source)
  {
    Inputs.Set(source.Inputs);
    Outputs.Set(source.Outputs);
  }
  IEnumerable<Param> ICode.Inputs => Inputs;
  IEnumerable<Param> ICode.Outputs => Outputs;

  public CompileReferences References => m_references ??= new CompileReferences(this);

  /// <summary>What this code may do with its storage; code built from a packaged plug-in may neither stage nor store.</summary>
  public CodePermissions Permissions { get; } = new CodePermissions();
  public CodeLibraries Libraries { get; } = new CodeLibraries();

  /// <summary>The package environment the code runs with (none unless set).</summary>
  public IEnviron Environ { get; set; }

  /// <summary>The script's view of this code.</summary>
  public IThisCode This => m_this ??= new ThisCode(this);

  public ContextTracker ContextTracker { get; } = new ContextTracker();

  public Code CreateCode() => this;

  public override string ToString() => Title;

  #region Storage
  public IStorage Storage { get; private set; }

  public bool HasStorage => Storage is not null;

  /// <summary>When true, <see cref="Load"/> takes the title from the storage's name.</summary>
  public bool StorageTitlePrevails { get; set; } = true;

  public Uri Uri => Storage?.Uri ?? StorageExtensions.EmptyUri;

  /// <summary>Binds the code to <paramref name="storage"/> and reads its text from there.</summary>
  public void Load(IStorage storage)
  {
    var previous = Storage;
    Storage = storage;
    if (m_storageSerializer is not null)
      m_storageSerializer.Read(this, storage.Load());
    else
      Text.Set(StorageCharData.GetCharacters(storage.Load().Data));
    if (StorageTitlePrevails)
      Title = System.IO.Path.GetFileName(storage.Uri.IsAbsoluteUri ? storage.Uri.LocalPath : storage.Uri.OriginalString);
    var args = new CodeStorageSetEventArgs(storage, previous);
    OnStorageSet(args);
    StorageSet?.Invoke(this, args);
  }

  /// <summary>Reads the code's text from <paramref name="state"/> (the code is not bound to a storage).</summary>
  public void Load(StorageState state)
  {
    Text.Set(StorageCharData.GetCharacters(state.Data));
    if (StorageTitlePrevails)
      Title = state.Uri.GetName();
  }

  protected virtual void OnStorageSet(CodeStorageSetEventArgs args) { }

  /// <summary>The file path of the storage, else the title.</summary>
  public string GetAbsoluteStoragePath() => HasStorage && Uri.IsAbsoluteUri && Uri.IsFile ? Uri.LocalPath : Title;

  /// <summary>The folder of the storage, else the current folder.</summary>
  public string GetStorageDirectory()
    => HasStorage && Uri.IsAbsoluteUri && Uri.IsFile ? System.IO.Path.GetDirectoryName(Uri.LocalPath) : System.IO.Directory.GetCurrentDirectory();
  #endregion

  #region Text, references and packages
  protected virtual TextContainer CreateTextContainer() => new TextContainer(this);

  public virtual ReadOnlyContextOptions GetContextOptionsDefaults() => new ReadOnlyContextOptions();

  /// <summary>The code's text after the transformers of the context's build.</summary>
  protected string TransformText(BuildContext context)
    => Text.Transformers.Transform(context, this, Text, out var transformed) ? transformed : (string)Text;

  /// <summary>The sources the code's text loads (none unless overridden).</summary>
  protected virtual IEnumerable<SourceCode> GetReferencedSources() => Array.Empty<SourceCode>();

  protected virtual void OnReferenceAdded(CompileReference item) { }
  protected virtual void OnReferenceRemoved(CompileReference item) { }
  protected virtual void OnReferencesReset() { }

  /// <summary>The text of the code was set.</summary>
  protected virtual void OnTextChanged(TextChange args) { }
  internal void RaiseTextChanged(TextChange args) => OnTextChanged(args);

  internal void RaiseReferenceAdded(CompileReference item) => OnReferenceAdded(item);
  internal void RaiseReferenceRemoved(CompileReference item) => OnReferenceRemoved(item);
  internal void RaiseReferencesReset() => OnReferencesReset();

  protected PackageSpecEntries QueryPackageSpecEntries() => Text.QueryPackageSpecs();

  /// <summary>The packages the code's text asks for, with their assemblies.</summary>
  protected CompilePackageSet QueryPackages(BuildContext context)
    => QueryPackageSpecEntries().QueryPackages(this, new SearchPathResolver(GetStorageDirectory()));

  /// <summary>Forgets the packages restored for the code (nothing is cached in the stand-in).</summary>
  protected void ExpireRestoreCache() { }
  #endregion

  #region Marshalling
  public virtual bool CanMarsh => false;
  public virtual bool CanMarshLists => false;
  public virtual object Marsh(ConvertDirection direction, object data) => data;
  public virtual IParamValueMarshaller CreateListMarshaller() => null;
  public virtual IParamValueMarshaller CreateListMarshaller(IParamValueConverter itemConverter) => null;
  #endregion

  #region Build and run
  /// <summary>The framework builds of this code target.</summary>
  public TargetFramework GetTargetFramework() => RhinoCode.GetPreferredTargetFramework();

  public virtual bool IsCached() => false;
  public virtual bool IsCached(BuildContext context) => IsCached();
  public virtual void ExpireCache() { }

  protected virtual void Compile(BuildContext context) { }
  protected virtual SourceBinary CompileSource(BuildContext context) => throw new NotSupportedException($"{Language.Id.Name} can not compile to a binary");
  protected virtual void Execute(RunContext context) { }
  protected virtual Task ExecuteAsync(RunContext context)
  {
    Execute(context);
    return Task.CompletedTask;
  }

  protected virtual void BeginStreams(RunContext context) { }
  protected virtual void EndStreams(RunContext context) { }
  protected virtual void BeginTrace(IExecTracer tracer) { }
  protected virtual void EndTrace() { }

  protected virtual void BeginRunGroup(RunGroup runGroup) { m_inRunGroup = true; }
  protected virtual void EndRunGroup(RunGroup runGroup) { m_inRunGroup = false; }

  protected virtual ExecuteException ParseException(RunContext context, Exception exception)
    => TryParseKnownException(context, exception, out var known) ? known : new ExecuteException(exception.Message, exception);

  /// <summary>True for errors the code raised on purpose (an exit or another execute exception).</summary>
  protected bool TryParseKnownException(RunContext context, Exception exception, out ExecuteException known)
  {
    known = exception as ExecuteException ?? exception?.InnerException as ExecuteException;
    return known is not null;
  }

  /// <summary>Builds the code unless a build for this context is cached.</summary>
  public bool TryBuild(RunContext context, out Diagnosis diagnosis)
  {
    diagnosis = Diagnosis.Empty;
    try
    {
      Build(context);
      return true;
    }
    catch (CompileException ex)
    {
      diagnosis = ex.Diagnosis;
      return false;
    }
  }

  void Build(BuildContext context)
  {
    context.ResolveTargetFramework(this);
    if (!IsCached(context))
      Compile(context);
  }

  int? m_lastExitCode;

  /// <summary>The exit code the last run ended with (a script that called exit), if it did.</summary>
  public bool TryGetLastExitCode(out int exitCode)
  {
    exitCode = m_lastExitCode ?? 0;
    return m_lastExitCode.HasValue;
  }

  /// <summary>Builds the code if needed and runs it with the context's inputs and outputs, converted by the converters the
  /// context gives them (the inputs before the run, the outputs after it).</summary>
  public void Run(RunContext context)
  {
    var watch = System.Diagnostics.Stopwatch.StartNew();
    Build(context);
    context.Inputs.ConvertAndMarsh(this);
    context.LastBuildTimeSpan = watch.Elapsed;
    ContextTracker.CurrentContextId = context.Id;
    var self = (ThisCode)This;
    self.Context = context;
    BeginStreams(context);
    var executing = System.Diagnostics.Stopwatch.StartNew();
    m_lastExitCode = null;
    try
    {
      Execute(context);
      context.Outputs.ConvertAndMarsh(this);
    }
    catch (Exception ex)
    {
      var parsed = ParseException(context, ex);
      if (parsed is ExitException exit) m_lastExitCode = exit.ExitCode;
      throw parsed;
    }
    finally
    {
      context.LastExecuteTimeSpan = executing.Elapsed;
      EndStreams(context);
      self.Context = null;
      context.LastRunTimeSpan = watch.Elapsed;
    }
  }

  /// <summary>Runs the code; an error is written to the log and answers false.</summary>
  public bool TryRun(RunContext context)
  {
    try
    {
      Run(context);
      return true;
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error running {Title} | {ex.Message}");
      return false;
    }
  }
  #endregion

  sealed class ThisCode : IThisCode
  {
    readonly Code m_code;

    public ThisCode(Code code) { m_code = code; }

    public Guid Id => m_code.Id;
    public RunContext Context { get; set; }

    public bool TryGetContext(out RunContext context)
    {
      context = Context;
      return context is not null;
    }
  }
}
