// Stand-in for the host scripting core (Rhino.Runtime.Code): the outcome of running a code (succeeded, failed or skipped), with the run's context and build kind and the error when it failed.

namespace Rhino.Runtime.Code.Execution;

public class RunResult
{
  public static RunResult Empty { get; } = new RunResult();

  public static RunResult OK(ContextIdentity contextId, BuildKind buildKind) => new RunResult(true, contextId, buildKind, null, false);
  public static RunResult Errored(ContextIdentity contextId, BuildKind buildKind, Exception exception) => new RunResult(false, contextId, buildKind, exception, false);
  public static RunResult ErroredOnRestore(ContextIdentity contextId, BuildKind buildKind, Exception exception) => new RunResult(false, contextId, buildKind, exception, true);

  readonly bool? m_success;

  protected RunResult() : this(null, ContextIdentity.Empty, BuildKind.Run, null, false) { }

  protected RunResult(RunResult other) : this(other.m_success, other.ContextId, other.BuildKind, other.Exception, other.IsRestoreError) { }

  protected RunResult(bool? success, ContextIdentity contextId, BuildKind buildKind, Exception exception, bool isRestoreError)
  {
    m_success = success;
    ContextId = contextId ?? ContextIdentity.Empty;
    BuildKind = buildKind;
    Exception = exception;
    IsRestoreError = isRestoreError;
  }

  public ContextIdentity ContextId { get; }
  public BuildKind BuildKind { get; }
  public Exception Exception { get; }
  public bool Success => m_success == true;
  public bool Failure => m_success == false;
  public bool Skipped => m_success is null;

  /// <summary>The run succeeded or failed (it was not skipped).</summary>
  public bool HasResult => m_success is not null;

  /// <summary>The run failed restoring the code's packages.</summary>
  public bool IsRestoreError { get; }

  public bool TryGetException<T>(out T exception) where T : Exception
  {
    exception = Exception as T;
    return exception is not null;
  }

  public bool TryGetCompileException(out CompileException exception) => TryGetException(out exception);

  /// <summary>The first exception of type <typeparamref name="T"/> inside the error; <paramref name="exception"/> is left as is when there is none.</summary>
  public bool TryGetInnerException<T>(ref T exception) where T : Exception
  {
    for (var inner = Exception?.InnerException; inner is not null; inner = inner.InnerException)
    {
      if (inner is T found)
      {
        exception = found;
        return true;
      }
    }
    return false;
  }

  /// <summary>Both succeeded: the first failure wins, else the first success, else skipped.</summary>
  public static RunResult operator &(RunResult left, RunResult right)
    => left.Failure ? left : right.Failure ? right : left.Success ? left : right;

  public override string ToString() => Success ? "Success" : Skipped ? "Skipped" : Exception?.Message ?? "Failure";
}
