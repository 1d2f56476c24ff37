// Stand-in for the host scripting core (Rhino.Runtime.Code): the settings of a run, with the values of its inputs and outputs and its streams.

namespace Rhino.Runtime.Code.Execution;

public class RunContext : BuildContext
{
  public RunContext() : this(false, false) { }

  public RunContext(bool saveDocument, bool createDebugLog)
  {
    SaveDocument = saveDocument;
    CreateDebugLog = createDebugLog;
  }

  /// <summary>A context with the given identity.</summary>
  public RunContext(ContextIdentity id) : this(false, false) { Id = id ?? Id; }

  public RunContext(ContextIdentity id, bool saveDocument, bool createDebugLog) : this(saveDocument, createDebugLog) { Id = id ?? Id; }

  /// <summary>A context named <paramref name="name"/> (a new identity; the default one when null).</summary>
  public RunContext(string name, bool saveDocument, bool createDebugLog) : this(name is null ? null : new ContextIdentity(name), saveDocument, createDebugLog) { }

  /// <summary>A copy of the settings of <paramref name="other"/> (same identity, streams and test case; new input and output values).</summary>
  public RunContext(RunContext other) : this(other.SaveDocument, other.CreateDebugLog)
  {
    Id = other.Id;
    BuildKind = other.BuildKind;
    CachePolicy = other.CachePolicy;
    TargetFramework = other.TargetFramework;
    OutputStream = other.OutputStream;
    ErrorStream = other.ErrorStream;
    ExclusiveStreams = other.ExclusiveStreams;
    ResetStreamsPolicy = other.ResetStreamsPolicy;
    RecordDocumentUndo = other.RecordDocumentUndo;
    AutoApplyParams = other.AutoApplyParams;
    RestorePackages = other.RestorePackages;
    SaveCode = other.SaveCode;
    ProgressReporter = other.ProgressReporter;
    TestCase = other.TestCase;
  }

  public ContextIdentity Id { get; private set; } = new ContextIdentity(Guid.NewGuid());

  /// <summary>Gives the context another identity (the name its runs are reported under).</summary>
  public void Rename(ContextIdentity id) => Id = id ?? Id;

  /// <summary>The state of the code's storage the run is for (null when the code is not stored).</summary>
  public StorageState StorageState { get; set; }

  /// <summary>How long the last build, run (build and execution) and execution with this context took.</summary>
  public TimeSpan LastBuildTimeSpan { get; internal set; }
  public TimeSpan LastRunTimeSpan { get; internal set; }
  public TimeSpan LastExecuteTimeSpan { get; internal set; }
  public bool SaveDocument { get; }
  public bool CreateDebugLog { get; }

  /// <summary>Finds the files a run names by relative path (none: paths are taken as they are).</summary>
  public IPathResolver PathResolver { get; set; }

  public RunParams Inputs { get; } = new RunParams(ConvertDirection.Incoming);
  public RunParams Outputs { get; } = new RunParams(ConvertDirection.Outgoing);

  public Stream OutputStream { get; set; }
  public Stream ErrorStream { get; set; }
  public bool HasOutputStream => OutputStream is not null;
  public bool HasErrorStream => ErrorStream is not null;
  public bool ExclusiveStreams { get; set; }
  public ResetStreamPolicy ResetStreamsPolicy { get; set; }
  public bool RecordDocumentUndo { get; set; }
  public bool AutoApplyParams { get; set; } = true;

  /// <summary>Restores the code's packages before the build.</summary>
  public bool RestorePackages { get; set; } = true;

  /// <summary>Stores the code before running it.</summary>
  public bool SaveCode { get; set; }

  /// <summary>Receives the progress of restoring packages.</summary>
  public ProgressReporter ProgressReporter { get; set; }

  /// <summary>The inputs of a test case the run is for.</summary>
  public TestCase TestCase { get; private set; }

  /// <summary>The context, set to run <paramref name="testCase"/>.</summary>
  public RunContext WithTestCase(TestCase testCase)
  {
    TestCase = testCase;
    return this;
  }

  /// <summary>Writes to the output stream; false without one.</summary>
  public bool TryWrite(string text)
  {
    if (!HasOutputStream) return false;
    var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
    OutputStream.Write(bytes, 0, bytes.Length);
    OutputStream.Flush();
    return true;
  }

  /// <summary>Writes the error to the error stream; false without one.</summary>
  public bool TryWriteException(Exception exception)
  {
    if (!HasErrorStream) return false;
    var bytes = Encoding.UTF8.GetBytes((exception?.Message ?? string.Empty) + Environment.NewLine);
    ErrorStream.Write(bytes, 0, bytes.Length);
    ErrorStream.Flush();
    return true;
  }

  /// <summary>What a script writes with Console.Write and WriteLine: to the output stream, else to the console.</summary>
  public void Write(object value)
  {
    if (!TryWrite(value?.ToString()))
      Console.Write(value);
  }

  public void WriteLine() => Write(Environment.NewLine);
  public void WriteLine(object value) => Write(value + Environment.NewLine);
}
