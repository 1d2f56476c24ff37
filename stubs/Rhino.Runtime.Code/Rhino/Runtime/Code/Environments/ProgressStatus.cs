// Stand-in for the host scripting core (Rhino.Runtime.Code): ProgressStatus<T>, the initialisation progress of a language or runtime.

namespace Rhino.Runtime.Code.Environments;

public sealed class ProgressStatus<T> : Languages.ILanguageStatus
{
  readonly object m_lock = new object();
  bool m_initializing;

  /// <summary>True unless initialisation is under way or failed.</summary>
  public bool IsReady { get { lock (m_lock) return !m_initializing && Error is null; } }

  /// <summary>True once initialisation ended (ready or failed).</summary>
  public bool IsComplete { get { lock (m_lock) return !m_initializing; } }

  /// <summary>True when initialisation failed.</summary>
  public bool IsErrored => Error is not null;

  /// <summary>Raised when the status changes.</summary>
  public event Action<T, ProgressChangedEventArgs> StatusChanged;

  /// <summary>Completes when initialisation ended; true when it is ready.</summary>
  public async Task<bool> WaitReadyAsync()
  {
    while (!IsComplete)
      await Task.Delay(10).ConfigureAwait(false);
    return IsReady;
  }

  public string Message { get; private set; } = string.Empty;
  public ProgressReport Progress { get; private set; } = new ProgressReport(0f, string.Empty);
  public Exception Error { get; private set; }

  /// <summary>The question initialisation waits on (nobody answers it in the stand-in).</summary>
  public object Query { get; private set; }

  public void BeginQuery<TChoice>(Query<TChoice> query)
  {
    lock (m_lock) { m_initializing = true; Query = query; Message = query.Message; }
  }

  public void BeginStep(string message, float progress)
  {
    lock (m_lock) { m_initializing = true; Message = message; Progress = new ProgressReport(progress, message); }
  }

  public void BeginInit()
  {
    lock (m_lock) { m_initializing = true; Error = null; }
  }

  public void EndInit(string message, Diagnostics.Diagnostic diagnostic)
    => EndInit(message, new Exception(diagnostic?.Message ?? message));

  public void EndInit()
  {
    lock (m_lock) { m_initializing = false; Query = null; Error = null; Message = string.Empty; Progress = ProgressReport.Complete; }
  }

  public void EndInit(string message, Exception error)
  {
    lock (m_lock) { m_initializing = false; Query = null; Error = error; Message = message; Progress = new ProgressReport(1f, message); }
  }
}
