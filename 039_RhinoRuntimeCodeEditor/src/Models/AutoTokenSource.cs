namespace Rhino.Runtime.Code.Editor.Models;

/// <summary>
/// Hands out cancellation tokens for a repeated task: each new token cancels the one handed out
/// before it, so only the latest run of the task goes on.
/// </summary>
public class AutoTokenSource : IDisposable
{
  readonly object m_lock = new object();
  CancellationTokenSource m_source = new CancellationTokenSource();

  /// <summary>
  /// The token handed out last.
  /// </summary>
  public CancellationToken Token
  {
    get { lock (m_lock) return m_source.Token; }
  }

  /// <summary>
  /// Cancels the current token and hands out a new one.
  /// </summary>
  public CancellationToken NextToken()
  {
    lock (m_lock)
    {
      m_source.Cancel();
      m_source.Dispose();
      m_source = new CancellationTokenSource();
      return m_source.Token;
    }
  }

  /// <summary>
  /// Cancels the current token.
  /// </summary>
  public void Cancel()
  {
    lock (m_lock) m_source.Cancel();
  }

  public void Dispose()
  {
    lock (m_lock)
    {
      m_source.Cancel();
      m_source.Dispose();
    }
  }
}
