// Stand-in for the host scripting core (Rhino.Runtime.Code): runs of a code that hand back the diagnosis of a failed
// build or run, its diagnostics on demand, a copy stored elsewhere and the reader of its stored states. No debugger or
// profiler engine runs in the stand-in, so debug and profiled runs are plain runs.
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Execution.Profiling;

namespace Rhino.Runtime.Code;

public abstract partial class Code
{
  /// <summary>Runs the code; false with the diagnosis of the error when it does not build or run.</summary>
  public bool TryRun(RunContext context, out Diagnosis diagnosis)
  {
    diagnosis = Diagnosis.Empty;
    try
    {
      Run(context);
      return true;
    }
    catch (CompileException ex)
    {
      diagnosis = ex.Diagnosis;
      return false;
    }
    catch (Exception ex)
    {
      diagnosis = new Diagnosis(new Diagnostic(DiagnosticSeverity.Error, ex.Message));
      return false;
    }
  }

  public bool TryDebug(DebugContext context, out Diagnosis diagnosis) => TryRun(context, out diagnosis);

  public bool TryProfile(ProfileContext context, out Diagnosis diagnosis) => TryRun(context, out diagnosis);

  /// <summary>The diagnostics of the code's language support (none without support).</summary>
  public Diagnosis Diagnose(DiagnoseOptions options)
  {
    var support = Language?.Support;
    if (support is null || !support.Capabilities.CanDiagnose)
      return Diagnosis.Empty;
    support.BeginSupport(this);
    try { return new Diagnosis(support.Diagnose(new SupportRequest(), this, options).ToArray()); }
    finally { support.EndSupport(this); }
  }

  /// <summary>Writes the code's text to <paramref name="storage"/>, staying attached to its own storage.</summary>
  public void StoreCopy(IStorage storage) => storage.Store(new StorageCharData((string)Text));

  /// <summary>Reads the code that stored states hold.</summary>
  public CodeStateReader Serializer => new CodeStateReader();
}
